/*
 * Popup page that switches between a sign-in panel and a sign-up panel, with each tap handler
 * showing one panel and the label that leads to the other.
 */
using Rg.Plugins.Popup.Extensions;
using Rg.Plugins.Popup.Pages;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MiviFen.Popups
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SignPopup : PopupPage
    {
        public SignPopup()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Shows the sign-in panel and hides sign-up, while lblSignUp becomes visible so the user
        /// can switch back.
        /// </summary>
        private void TapGestureRecognizer_Tapped(object sender, EventArgs e)
        {
            stkSignIn.IsVisible = true;
            stkSignUp.IsVisible = false;
            lblSignIn.IsVisible = false;
            lblSignUp.IsVisible = true;
        }

        /// <summary>
        /// Mirror of the handler above: setting all four flags together keeps just one panel and
        /// its opposite link label visible.
        /// </summary>
        private void TapGestureRecognizer_Tapped_1(object sender, EventArgs e)
        {
            stkSignIn.IsVisible = false;
            stkSignUp.IsVisible = true;
            lblSignIn.IsVisible = true;
            lblSignUp.IsVisible = false;
        }

        private void TapGestureRecognizer_Tapped_2(object sender, EventArgs e)
        {
           
        }
    }
}
