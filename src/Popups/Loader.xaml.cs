/*
 * Popup page whose visual content is declared in XAML compiled at build time.
 */
using Rg.Plugins.Popup.Pages;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MiviFen.Popups
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Loader : PopupPage
    {
        public Loader()
        {
            // Builds the XAML-declared content; named elements are unset before this runs.
            InitializeComponent();
        }
    }
}
