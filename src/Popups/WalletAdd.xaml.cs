/*
 * Popup page whose tap handler dismisses popups through the popup plugin's navigation extension.
 */
using System;
using Rg.Plugins.Popup.Extensions;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MiviFen.Popups
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class WalletAdd : Rg.Plugins.Popup.Pages.PopupPage
    {
        public WalletAdd()
        {
            InitializeComponent();
           
        }

        private void TapGestureRecognizer_Tapped(object sender, EventArgs e)
        {
            // Clears the whole popup stack, so popups opened beneath this one close as well.
            Navigation.PopAllPopupAsync();
        }
    }
}
