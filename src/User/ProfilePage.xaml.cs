/*
 * Shows the signed-in customer's profile by reading the customer saved as JSON under the
 * "UserData" application property and filling the name and mobile labels. Tap handlers push the
 * wallet, orders, terms, notification or login pages, and the login route first wipes the
 * persisted properties.
 */
using MiviFen.Models.Entities;
using Newtonsoft.Json;
using System;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MiviFen.User
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ProfilePage : ContentPage
    {
        Customer customer;
        public ProfilePage()
        {
            ((NavigationPage)(Application.Current.MainPage)).BarBackgroundColor = Color.White;
            ((NavigationPage)(Application.Current.MainPage)).BarTextColor = Color.Black;
            // The indexer throws KeyNotFoundException when "UserData" was never stored.
            var str = Application.Current.Properties["UserData"].ToString();
            customer = JsonConvert.DeserializeObject<Customer>(str);
            // The labels exist only after InitializeComponent, so the assignments must follow it.
            this.InitializeComponent();
            lblMobile.Text = customer.MobileNo;
            lblName.Text = customer.Name;
        }
        async void TapGestureRecognizer_Tapped(System.Object sender, System.EventArgs e)
        {
            await Navigation.PushAsync(new WalletPage());
        }

        void TapGestureRecognizer_Tapped_1(System.Object sender, System.EventArgs e)
        {
            Navigation.PushAsync(new MyOrdersPage());
        }
        async void TapGestureRecognizer_Tapped_2(System.Object sender, System.EventArgs e)
        {
            await Navigation.PushAsync(new TermsConditions());
        }

        void TapGestureRecognizer_Tapped_3(System.Object sender, System.EventArgs e)
        {
            // Removes every stored property, not only "UserData".
            Application.Current.Properties.Clear();
            Application.Current.SavePropertiesAsync();
            Navigation.PushAsync(new LoginPage());

        }
        async void TapGestureRecognizer_Tapped_4(System.Object sender, System.EventArgs e)
        {
            await Navigation.PushAsync(new NotificationPage());
        }
    }
}
