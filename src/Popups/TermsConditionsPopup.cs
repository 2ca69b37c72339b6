/*
 * Code-behind for a popup page whose layout comes from compiled XAML.
 */
using Rg.Plugins.Popup.Pages;
using Xamarin.Forms.Xaml;

namespace MiviFen.Popups
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TermsConditionsPopup : PopupPage
    {
        public TermsConditionsPopup()
        {
            // Builds the controls declared in the XAML before anything can use them.
            InitializeComponent();
        }
    }
}
