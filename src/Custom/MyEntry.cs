using Xamarin.Forms;

namespace MiviFen.Custom
{
    /// <summary>
    /// An Entry with a border colour for the platform renderer to draw.
    /// </summary>
    public class MyEntry : Entry
    {
        public static readonly BindableProperty BorderColorProperty =
            BindableProperty.Create(nameof(BorderColor), typeof(Color), typeof(MyEntry), Color.Default);

        public Color BorderColor
        {
            get { return (Color)GetValue(BorderColorProperty); }
            set { SetValue(BorderColorProperty, value); }
        }
    }
}
