/*
 * A popup page whose visual content comes entirely from its compiled XAML.
 */
using Xamarin.Forms.Xaml;

namespace MiviFen.Popups {

    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Ads : Rg.Plugins.Popup.Pages.PopupPage {

        public Ads() {
            // Loads the XAML-defined content; without this call the popup shows nothing.
            InitializeComponent();
        }
    }
}
