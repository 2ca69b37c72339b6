/*
 * Loads the signed-in customer's wallet balance and log entries when the page is built, shows them
 * in a label and list, and closes the page on tap. A loader popup covers the load, which reads the
 * customer from stored JSON, calls the API and reports failures by alert.
 */
using MiviFen.Models;
using MiviFen.Models.Entities;
using MiviFen.Popups;
using Newtonsoft.Json;
using Rg.Plugins.Popup.Extensions;
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MiviFen.User
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class WalletPage : ContentPage
    {
        ApiService service = new ApiService();
        CustomerWalletLogModel walletModel = new CustomerWalletLogModel();
        public WalletPage()
        {
            InitializeComponent();
            // Not awaited, so the page appears before the data arrives and the returned value is
            // ignored.
            GetAllWalletLogs();
        }

        private async Task<bool> GetAllWalletLogs()
        {
            Loader loader = new Loader();
            await Navigation.PushPopupAsync(loader);
            try
            {
                // A missing "UserData" key throws here and is handled by the catch below.
                string userStr = Application.Current.Properties["UserData"].ToString();
                Customer data = JsonConvert.DeserializeObject<Customer>(userStr);
         
                ResponseObj<CustomerWalletLogModel> response = await service.GetCustomerWalletLogs(data.CustomerId);
                if (response.isSuccess)
                {
                    walletModel = response.Data;
                    lblAmount.Text = walletModel.WalletAmount;
                    itemsListView.ItemsSource= walletModel.WalletLogs;
                }
                else
                {
                    await DisplayAlert("Alert !", response.Message, "Ok");
                }
            }
            catch (Exception ex)
            {
                // Crash reports are sent only when a connection exists; offline failures get a
                // generic connectivity message instead.
                if (service.InternetStatus() == false)
                {
                    await DisplayAlert("Alert !", "Please Check Internet Connectivity", "Ok");

                }
                else
                {
                    await service.PushCrashReport(ex);
                    await DisplayAlert("Alert !", ex.Message, "Ok");
                }
            }
            // Runs after both the success and error paths, so the loader is dismissed either way.
            await Navigation.RemovePopupPageAsync(loader);

            // Returns true on every path.
            return true;
        }

        void TapGestureRecognizer_Tapped(System.Object sender, System.EventArgs e)
        {
         
            Navigation.PopAsync();
        }
    }
}
