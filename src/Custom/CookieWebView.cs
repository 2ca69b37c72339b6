using Xamarin.Forms;

namespace MiviFen.Custom
{
    /// <summary>
    /// A WebView whose platform renderer keeps the payment site's cookies.
    /// </summary>
    public class CookieWebView : WebView
    {
    }
}
