/*
 * Shows the signed-in customer's orders as two tabs, rides and item orders. The constructor starts
 * GetAllMyOrders, which reads the stored customer JSON, asks ApiService for that customer's orders
 * and keeps those with status above 2 in orderList. ShowRides and ShowItems each filter orderList,
 * by whether CartItems holds data, and bind the result to one of two lists while hiding the other.
 * Each load and tab switch shows a Loader popup.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Newtonsoft.Json;
using MiviFen.Models;
using MiviFen.Models.Entities;
using MiviFen.Popups;
using Rg.Plugins.Popup.Extensions;

namespace MiviFen.User
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MyOrdersPage : ContentPage
    {
        ApiService service = new ApiService();
        List<CustomerOrderDetailsModel> orderList = new List<CustomerOrderDetailsModel>();
        public MyOrdersPage()
        {
            InitializeComponent();
            // The returned task is not awaited, so the page can appear before the list is filled.
            GetAllMyOrders();
        }
        async System.Threading.Tasks.Task<bool> GetAllMyOrders(bool retry = true)
        {
            Loader loader = new Loader();
            await Navigation.PushPopupAsync(loader);
            try
            {
                // The indexer throws if the key is missing, and that lands in the catch below like
                // any other failure.
                var userData = Application.Current.Properties["UserData"].ToString();
                Customer cData = JsonConvert.DeserializeObject<Customer>(userData);
                var response = await service.GetCustomerOrderListByCustomerId(cData.CustomerId);
                if (response.isSuccess)
                {
                    // orderList is replaced here and is the shared source for both tabs; an order
                    // with status 3 is kept, one with status 2 is dropped.
                    orderList = response.Data.Where(x => x.OrderStatusId > 2).ToList();
                    // After every successful load the Rides tab is the one shown.
                    ShowRides();
                }
                else
                {
                    await DisplayAlert("Alert !", response.Message, "Ok");
                }

            }
            catch (Exception e)
            {
                // With no connection only a message is shown; otherwise the crash is reported
                // before the retry.
                if (!service.InternetStatus())
                {
                    await DisplayAlert("Alert !", "Please Check Internet Connectivity", "Ok");
                }
                else
                {
                    await service.PushCrashReport(e);
                    await DisplayAlert("Alert !", e.Message, "Ok");
                    // This retries once by calling the whole load again, which pushes another
                    // loader; the retry does not retry again.
                    if (retry)
                    {
                        await GetAllMyOrders(false);
                    }
                }
            }
            // The loader is only removed after the retry and the alerts return, so the retry
            // closes its own loader.
            await Navigation.RemovePopupPageAsync(loader);
            return true;
        }
        void ShowRides()
        {
            // The active tab gets white text on light green and the other tab the reverse,
            // mirrored in ShowItems.
            btnRides.TextColor = Color.White;
            btnRides.BackgroundColor = Color.LightGreen;
            btnItems.TextColor = Color.LightGreen;
            btnItems.BackgroundColor = Color.White;
            itemsListView.IsVisible = true;
            itemsListView1.IsVisible = false;
            // Rides are orders whose CartItems is null or the literal text "null". This is the
            // exact complement of the filter in ShowItems, so each order appears on one tab.
            List<CustomerOrderDetailsModel> rides = orderList.Where(x => x.CartItems == null || x.CartItems == "null").ToList();
            BindableLayout.SetItemsSource(itemsListView, rides);
        }
        void ShowItems()
        {
            btnItems.TextColor = Color.White;
            btnItems.BackgroundColor = Color.LightGreen;
            btnRides.TextColor = Color.LightGreen;
            btnRides.BackgroundColor = Color.White;
            itemsListView.IsVisible = false;
            itemsListView1.IsVisible = true;
            List<CustomerOrderDetailsModel> itemOrders = orderList.Where(x => x.CartItems != null && x.CartItems != "null").ToList();
            // CartItems is parsed again on every switch to this tab, overwriting Items each time.
            foreach(CustomerOrderDetailsModel o in itemOrders)
            {
                List<Item> iList = JsonConvert.DeserializeObject<List<Item>>(o.CartItems);
                o.Items = iList;
            }
            BindableLayout.SetItemsSource(itemsListView1, itemOrders);
        }



        async void TapGestureRecognizer_Tapped(System.Object sender, System.EventArgs e)
        {
            Loader loader = new Loader();
            await Navigation.PushPopupAsync(loader);
            // The tapped Frame's ClassId holds an integer as text, which is passed to
            // OrderTracking.
            int tag = Convert.ToInt32(((Frame)sender).ClassId);
            await Navigation.PushAsync(new OrderTracking(tag));
            // The loader is removed only after the tracking page has been pushed.
            await Navigation.RemovePopupPageAsync(loader);
        }
        void TapGestureRecognizer_Tapped_1(System.Object sender, System.EventArgs e)
        {

        }

        async void btnItems_Clicked(System.Object sender, System.EventArgs e)
        {
            Loader loader = new Loader();
            // ShowItems runs synchronously, so the loader stays up only while the list is rebuilt.
            await Navigation.PushPopupAsync(loader);
            ShowItems();
            await Navigation.RemovePopupPageAsync(loader);
        }

        async void btnRides_Clicked(System.Object sender, System.EventArgs e)
        {
            Loader loader = new Loader();
            await Navigation.PushPopupAsync(loader);
            ShowRides();
            await Navigation.RemovePopupPageAsync(loader);
        }

        void ImageButton_Clicked(System.Object sender, System.EventArgs e)
        {
            // Pops this page; the returned task is not awaited.
            Navigation.PopAsync();
        }
    }
}
