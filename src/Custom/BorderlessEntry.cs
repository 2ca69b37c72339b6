using Xamarin.Forms;

namespace MiviFen.Custom
{
    /// <summary>
    /// An Entry that the platform renderer draws without its underline.
    /// </summary>
    public class BorderlessEntry : Entry
    {
    }
}
