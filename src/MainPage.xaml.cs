/*
 * Button handlers that push the packages page, open a pickup search popup, or start a payment
 * through the platform's IAppPaymentService with GooglePay, PhonePay or BhimPay. Each payment call
 * passes the string "1".
 */
using MiviFen.Models.Entities;
using MiviFen.Popups;
using MiviFen.Services;
using MiviFen.Vendor;
using Rg.Plugins.Popup.Extensions;
using System;
using Xamarin.Forms;

namespace MiviFen
{
    public partial class MainPage : ContentPage
    {
        public MainPage()
        {
            InitializeComponent();
        }

        private void Button_Clicked(object sender, EventArgs e)
        {

        }

        private void Button_Clicked_1(object sender, EventArgs e)
        {
        }
        private void Button_Clicked_2(object sender, EventArgs e)
        {
            // PushAsync is not awaited, so the handler returns before the navigation completes.
            Navigation.PushAsync(new Packages());
        }

        private void Button_Clicked_3(object sender, EventArgs e)
        {
            CustomerAddressModel customerAddress = new CustomerAddressModel();
            // The popup receives a new, empty CustomerAddressModel rather than any stored address.
            Navigation.PushPopupAsync(new PickUpSearchPopup(customerAddress));
        }
        private void Button_Clicked_4(object sender, EventArgs e)
        {
            // DependencyService returns the implementation registered for the running platform,
            // and it is looked up again on each click.
            IAppPaymentService client = DependencyService.Get<IAppPaymentService>();
            client.GooglePay("1");
        }

        private void Button_Clicked_5(object sender, EventArgs e)
        {
            IAppPaymentService client = DependencyService.Get<IAppPaymentService>();
            client.PhonePay("1");

        }

        private void Button_Clicked_6(object sender, EventArgs e)
        {
            IAppPaymentService client = DependencyService.Get<IAppPaymentService>();
            client.BhimPay("1");
        }
    }
}
