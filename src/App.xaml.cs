/*
 * Chooses the start page from a stored user entry, wires push-notification handlers, and checks
 * the installed app version against the one returned by the API service. The database helper is
 * created lazily on first read of SQLiteDb and then kept in the static field. GetAppVersion runs
 * only after MainPage is set, because it shows a loader popup and alerts on that page. Opening a
 * notification that carries an OrderId pushes an order tracking page onto the same navigation
 * stack.
 */
using System;
using System.Net.Http;
using MiviFen.Models;
using MiviFen.Models.Entities;
using MiviFen.Popups;
using MiviFen.Sql;
using MiviFen.Vendor;
using MiviFen.User;
using Plugin.FirebasePushNotification;
using Rg.Plugins.Popup.Extensions;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Newtonsoft.Json;
using System.Collections.Generic;

[assembly: XamlCompilation(XamlCompilationOptions.Compile)]
namespace MiviFen
{
    public partial class App : Application
    {
        static SQLiteHelper db;

        //Create the static property SQLiteDb and the code for initializing the database
        public static SQLiteHelper SQLiteDb
        {
            get
            {
                // Builds the helper once, with its file under local application data; every later
                // read returns that same instance.
                if (db == null)
                {
                    db = new SQLiteHelper(System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "elneto.db3"));
                }

                return db;
            }
        }

        public class Data
        {
            public string Action { get; set; }
            public string Id { get; set; }
        }

        CustomerOrderDetailsModel _customerOrder = new CustomerOrderDetailsModel();
        ApiService service = new ApiService();

        public App()
        {
            InitializeComponent();
            // A saved "UserData" property sends the user straight to HomePage. Both branches wrap
            // their page in a NavigationPage, so later PushAsync calls have a stack to push onto.
            if (Application.Current.Properties.ContainsKey("UserData"))
            {
                MainPage = new NavigationPage(new HomePage());
            }
            else
            {
                MainPage = new NavigationPage(new LoginPage());
            }
            GetAppVersion();

            CrossFirebasePushNotification.Current.OnTokenRefresh += (s, p) =>
            {
            };

            // Only broadcasts a "GetBadgeCount" message from the current App; the notification
            // payload is not read.
            CrossFirebasePushNotification.Current.OnNotificationReceived += async (s, p) =>
            {
                MessagingCenter.Send<App>((App)Application.Current, "GetBadgeCount");
            };

            CrossFirebasePushNotification.Current.OnNotificationOpened += (s, p) =>
            {
                if (p.Data.ContainsKey("OrderId"))
                {
                    var id = p.Data["OrderId"];
                    // Convert.ToInt32 turns the string value into a number (for example, "42"
                    // becomes 42) and throws if the value is not a whole number.
                    int orderId = Convert.ToInt32(id);
                    // The push runs through the main thread, because navigation changes the UI.
                    Device.BeginInvokeOnMainThread(async () =>
                    {
                        await MainPage.Navigation.PushAsync(new User.OrderTracking(orderId));
                    });
                } 
            };

            CrossFirebasePushNotification.Current.OnNotificationDeleted += (s, p) =>
            {
            };
        }

        /// <summary>
        /// Because it is async void, the constructor does not wait for it, and the loader and any
        /// alert appear after the constructor has returned.
        /// </summary>
        async void GetAppVersion()
        {
            Loader loader = new Loader();
            try
            {

                await MainPage.Navigation.PushPopupAsync(loader);

                string platform = Xamarin.Essentials.DeviceInfo.Platform.ToString();
                string oldVersion = Xamarin.Essentials.AppInfo.VersionString;

                ResponseObj<VersionApp> response = await service.GetAppVersion(platform);
                if (response.isSuccess)
                {
                    // This is a plain string comparison, so any difference prompts an update,
                    // including a server value lower than the installed one, or "1.2" against
                    // "1.2.0".
                    if (oldVersion != response.Data.LatestVersion)
                    {
                        bool answer = await MainPage.DisplayAlert("Alert!", "Please Update new Version " + response.Data.LatestVersion, "Yes", "No");
                        if (answer == true)
                        {
                            // The update URL comes from the server response and opens outside the
                            // app.
                            Device.OpenUri(new Uri(response.Data.URL));
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // With no connection, only a connectivity alert is shown. Otherwise, the exception
                // is sent as a crash report and its message is displayed.
                if (!service.InternetStatus())
                {
                    await MainPage.DisplayAlert("Alert !", "Please Check Internet Connectivity", "Ok");
                }
                else
                {
                    await service.PushCrashReport(ex);
                    await MainPage.DisplayAlert("Alert !", ex.Message, "Ok");
                }
            }
            // Placed after the try/catch so that the loader is removed on both the success path
            // and the handled-error path.
            await MainPage.Navigation.RemovePopupPageAsync(loader);

        }


        protected override async void OnStart()
        {
        }
        /// <summary>
        /// Loads every stored item and deletes the items one by one, awaiting each delete before
        /// the next.
        /// </summary>
        private static async void DeleteAllData()
        {
            List<Item> items = await db.GetItemsListAsync();
            if (items.Count > 0)
            {
                foreach (Item item in items)
                {
                    await db.DeleteItemAsync(item);
                }
            }

        }

        protected override void OnSleep()
        {
            // Handle when your app sleeps
        }
        protected override void OnResume()
        {
            // Handle when your app resumes
        }
    }
}
