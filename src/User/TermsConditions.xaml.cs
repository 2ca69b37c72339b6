/*
 * Builds the terms and conditions page and restyles the app's navigation bar to black text on
 * white.
 */
namespace MiviFen.User {
    using Xamarin.Forms;
    using Xamarin.Forms.Xaml;
    
    
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TermsConditions : ContentPage {
        
        public TermsConditions() {
            // Later lines cast the app's main page, so it must be a NavigationPage or the cast
            // throws; the bar colours stay after leaving this page.
            this.InitializeComponent();
            ((NavigationPage)(Application.Current.MainPage)).BarBackgroundColor = Color.White;
            ((NavigationPage)(Application.Current.MainPage)).BarTextColor = Color.Black;
        }
    }
}
