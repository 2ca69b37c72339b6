/*
 * Shows the cart kept in the local SQLite store, lets the user change item quantities, pick a
 * delivery point on a map, get a delivery charge and place the order. loadData reads the store,
 * binds the rows to ItemsListStack and recomputes the totals, and each quantity tap writes to the
 * store before calling loadData again. When the map camera stops, the handler reverse-geocodes the
 * centre into the shared Lat, Long and Address fields. Button_Clicked sends those fields with
 * vendorId to get the delivery price, and the order handlers copy the same fields into the
 * delivery point passed to CreateOrderForItem. A successful order opens PaymentPage and then
 * clears the store.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using MiviFen.Models.Entities;
using MiviFen.Models;
using Newtonsoft.Json;
using Xamarin.Forms.GoogleMaps;
using Xamarin.Essentials;
using MiviFen.SearchModel;
using MiviFen.Popups;
using MiviFen.User;
using Rg.Plugins.Popup.Extensions;

namespace MiviFen.Vendor
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MyCartPage : ContentPage
    {
        /// <summary>
        /// Running totals shared by loadData, Button_Clicked and bindData, where grandtotalprice is
        /// totalprice plus deliveryprice (items 250 plus delivery 40 gives 290); deliveryprice
        /// stays 0 until a price is fetched.
        /// </summary>
        double totalprice = 0;
        double deliveryprice = 0;
        double grandtotalprice = 0;
        double payPrice = 0;
        /// <summary>
        /// Taken from the first cart row by FillList and sent with the delivery price request.
        /// </summary>
        int vendorId;
        VendorRegistration vendor = new VendorRegistration();
        /// <summary>
        /// Field copy of the cart, filled by FillList and by the order handlers; TapAdd and
        /// TapMinus read each item's unit price from it, while loadData works on its own local list
        /// and never updates this field.
        /// </summary>
        List<Item> cartItemList = new List<Item>();
        ApiService service = new ApiService();
        CustomerOrderDetailsModel customerOrderDetail = new CustomerOrderDetailsModel();
        CustomerOrderModel customerOrderModel = new CustomerOrderModel();
        CustomerOrder customerOrder = new CustomerOrder();
        CustomerAddress pickup = new CustomerAddress();
        /// <summary>
        /// Delivery point sent with the order; Button_Clicked puts the vendor's PLat and PLong
        /// here, but both order handlers overwrite Lat and Long with the map values before sending.
        /// </summary>
        CustomerAddress delivery = new CustomerAddress();
        Customer customer = new Customer();
        /// <summary>
        /// loadData and FillList are async void, so both start here and finish later without being
        /// awaited. Properties must already hold "UserData", because the indexer throws when the
        /// key is absent. An address chosen in SearchAddressPopup arrives through the subscription
        /// and moves the map, which raises CameraIdled and so updates the address fields.
        /// </summary>
        public MyCartPage()
        {
            InitializeComponent();
            loadData();
            var user = Xamarin.Forms.Application.Current.Properties["UserData"].ToString();
            customer = JsonConvert.DeserializeObject<Customer>(user);
            FillList();
            MessagingCenter.Subscribe<SearchAddressPopup, CustomerAddress>(this, "", (sender, selectedPlace) =>
            {
                SelectAddressOnMap(Convert.ToDouble(selectedPlace.Lat), Convert.ToDouble(selectedPlace.Long));
            });
        }
        /// <summary>
        /// The loader popup covers only the camera move; the address fields change later, in
        /// Map_CameraIdled1.
        /// </summary>
        private async void SelectAddressOnMap(double latitutde, double longitude)
        {
            Loader loader = new Loader();
            await Navigation.PushPopupAsync(loader);
            googleMap.MoveToRegion (MapSpan.FromCenterAndRadius(new Xamarin.Forms.GoogleMaps.Position(latitutde, longitude), Xamarin.Forms.GoogleMaps.Distance.FromMiles(1)));
            await Navigation.RemovePopupPageAsync(loader);
        }
        /// <summary>
        /// The first cart row decides the vendor, so every row is expected to share one VendorId.
        /// </summary>
        private async void FillList()
        {
            cartItemList = await App.SQLiteDb.GetItemsListAsync();
            vendorId = cartItemList.FirstOrDefault().VendorId;
        }
        /// <summary>
        /// Centres the map on a fixed start point at a 0.1-mile radius; the move itself can raise
        /// CameraIdled once the handler is attached.
        /// </summary>
        private async void loadmap()
        {
            googleMap.MoveToRegion(MapSpan.FromCenterAndRadius(new Xamarin.Forms.GoogleMaps.Position(Convert.ToDouble("17.387140"),Convert.ToDouble("78.491684")), Xamarin.Forms.GoogleMaps.Distance.FromMiles(0.1)));
            // Runs each time the map view is opened, so the handler is taken off first to stay
            // subscribed once.
            googleMap.CameraIdled -= Map_CameraIdled1;
            googleMap.CameraIdled += Map_CameraIdled1;
        }
        /// <summary>
        /// Last camera position accepted by the geocoding check, empty until the first success; Lat
        /// and Long are formatted with the current culture here, unlike the invariant culture used
        /// in the request URL.
        /// </summary>
        string Lat = "",Long = "",Address = "";
        /// <summary>
        /// Filled by Button_Clicked from the map fields and the typed mobile number.
        /// </summary>
        CustomerAddress deliveryAdd = new CustomerAddress();
        /// <summary>
        /// Builds the reverse-geocode URL with invariant-culture numbers so the decimal separator
        /// is always a dot, then takes the first result. If the formatted address lacks
        /// "Hyderabad", an alert is shown and the previous Lat, Long and Address stay in place.
        /// Otherwise the place details looked up by place_id supply the displayed address. Any
        /// exception, an empty result list included, is swallowed and the earlier values are kept.
        /// </summary>
        async void Map_CameraIdled1(object sender, CameraIdledEventArgs e)
        {
            try
            {
                HttpClient httpClient = new HttpClient();
                var url = service.mapsUrl + "maps/api/geocode/json?latlng=" + e.Position.Target.Latitude.ToString(CultureInfo.InvariantCulture) + "," + e.Position.Target.Longitude.ToString(CultureInfo.InvariantCulture) + "&key=" + service.apikey;
                var response = await httpClient.GetAsync(url);
                if (response.IsSuccessStatusCode)
                {
                    var responseContent = await response.Content.ReadAsStringAsync();

                    LocationModel.RootObject ro = JsonConvert.DeserializeObject<LocationModel.RootObject>(responseContent);
                    LocationModel.Result result = ro.results?.FirstOrDefault();

                    if (!(result.formatted_address.Contains("Hyderabad")))
                    {
                        await DisplayAlert("Sorry", "Currently Delivery Service available in Hyderabad Only", "Ok");
                        return;
                    }
                    var place = await Places.GetPlace(result.place_id, service.apikey);
                    Lat = e.Position.Target.Latitude.ToString();
                    Long = e.Position.Target.Longitude.ToString();
                    Address = place.FormattedAddress;
                    lblMapAddress.Text = Address;
                }
            }
            catch (Exception)
            {

            }
        }
        /// <summary>
        /// Sums Tprice over the stored rows; rows with Tprice 100 and 30 give 130, and with
        /// deliveryprice 40 the grand total is 170. The delivery label is left as it is.
        /// </summary>
        private async void loadData()
        {
             List<Item> cartItemList = await App.SQLiteDb.GetItemsListAsync();
            BindableLayout.SetItemsSource(ItemsListStack, cartItemList);
            totalprice = cartItemList.Select(x => x.Tprice).Sum();
             grandtotalprice = totalprice+ deliveryprice;
            lblTotalPrice.Text = "Rs "+ totalprice.ToString();
            lblGrandTotal.Text = "Rs "+ grandtotalprice.ToString();
        }
        /// <summary>
        /// Only writes the three fields to their labels without recomputing anything, so callers
        /// must set grandtotalprice first.
        /// </summary>
        private void bindData()
        {
            lblDeliveryPrice.Text = "Rs " + deliveryprice.ToString();
            lblTotalPrice.Text = "Rs " + totalprice.ToString();
            lblGrandTotal.Text = "Rs " + grandtotalprice.ToString();
        }
        private void TapGestureRecognizer_Tapped(object sender, EventArgs e)
        {
            Navigation.PopAsync();
        }
        /// <summary>
        /// Empties the whole cart store, then pushes a new HomePage rather than popping this page;
        /// the loader comes off afterwards.
        /// </summary>
        private async void TapGestureRecognizer_Tapped_1(object sender, EventArgs e)
        {
            Loader loader = new Loader();
            await Navigation.PushPopupAsync(loader);
            await App.SQLiteDb.ClearAllAsync();

            await Navigation.PushAsync(new HomePage());
            await Navigation.RemovePopupPageAsync(loader);
        }
        /// <summary>
        /// Rereads the store and refreshes the list and totals.
        /// </summary>
        private async void TapGestureRecognizer_Tapped_2(object sender, EventArgs e)
        {
            loadData();
        }
        private async void TapGestureRecognizer_Tapped_3(object sender, EventArgs e)
        {
            Loader loader = new Loader();
            await Navigation.PushPopupAsync(loader);
            // A fix older or slower than the 10 second timeout yields null, and the map then stays
            // where it is.
            var request = new GeolocationRequest(GeolocationAccuracy.Medium, TimeSpan.FromSeconds(10));
            // The token is never cancelled, so the wait is bounded only by the request timeout.
            var cts = new System.Threading.CancellationTokenSource();
            var location = await Geolocation.GetLocationAsync(request, cts.Token);
            if (location != null)
            {
                googleMap.MoveToRegion(MapSpan.FromCenterAndRadius(new Xamarin.Forms.GoogleMaps.Position(location.Latitude,location.Longitude), Xamarin.Forms.GoogleMaps.Distance.FromMiles(1)));
            }
            await Navigation.RemovePopupPageAsync(loader);
        }
        /// <summary>
        /// Switches from the cart panel to the map panel and waits 100 ms before centring the map
        /// and attaching the CameraIdled handler.
        /// </summary>
        private async void Entry_Focused(object sender, FocusEventArgs e)
        {
            secondStk.IsVisible = true;
            firstStack.IsVisible = false;

            await Task.Delay(100);
            loadmap();
        }

        /// <summary>
        /// Returns to the cart panel without touching the address fields or the price.
        /// </summary>
        private void TapGestureRecognizer_Tapped_4(object sender, EventArgs e)
        {
            secondStk.IsVisible = false;
            firstStack.IsVisible = true;
        }

        /// <summary>
        /// A number counts as valid once it has at least 10 characters. The alerts are not awaited,
        /// so the method returns at once. The map panel is hidden before the request, even when the
        /// request fails. On success the address and number move onto the cart panel and the grand
        /// total is recomputed (130 plus a price of 40 gives 170) before the pay button is shown. A
        /// failed result or an exception changes nothing else, and the loader is removed in every
        /// case that passes validation.
        /// </summary>
        private async void Button_Clicked(object sender, EventArgs e)
        {
            if(string.IsNullOrEmpty(txtDMobile.Text))
            {
                DisplayAlert("Alert", "Please Enter Mobile No", "Ok");
                return;
            }
            else if(txtDMobile.Text.Length < 10)
            {
                DisplayAlert("Alert", "Please Check Mobile No", "Ok");
                return;
            }
            Loader loader = new Loader();
            await Navigation.PushPopupAsync(loader);
            try
            {
                secondStk.IsVisible = false;
                firstStack.IsVisible = true;
                deliveryAdd.Address = Address;
                deliveryAdd.Mobile = txtDMobile.Text;
                deliveryAdd.Lat = Lat;
                deliveryAdd.Long = Long;
                var result = await service.GetPriceFromVendor(vendorId, Lat, Long);
                if (result.isSuccess)
                {
                    txtAdddress.Text = Address;
                    MobileNo.Text = txtDMobile.Text;
                    delivery.Lat = result.Data.PLat;
                    delivery.Long = result.Data.PLong;
                    deliveryprice = result.Data.Price;
                    grandtotalprice = totalprice + deliveryprice;
                    bindData();
                    stkPayBtn.IsVisible = true;
                }

            }
            catch (Exception)
            {

            }
            await Navigation.RemovePopupPageAsync(loader);


        }
        /// <summary>
        /// Builds the same order as stkPayBtn_Clicked but sets no OrderFrom and no notes; because
        /// customerOrder and customerOrderModel are fields, values left by an earlier call stay on
        /// them. The cart is reread from the store so the order carries current quantities.
        /// PaymentPage is pushed before the store is cleared. A failed result while online shows
        /// the server message and goes to HomePage.
        /// </summary>
        private async void TapGestureRecognizer_Tapped_5(object sender, EventArgs e)
        {

            if (string.IsNullOrEmpty(MobileNo.Text))
            {
                DisplayAlert("Alert", "Please Enter Mobile No", "Ok");
                return;
            }
            else if(MobileNo.Text.Length < 10)
            {
                DisplayAlert("Alert", "Please Check Mobile No", "Ok");
                return;
            }
            Loader loader = new Loader();
            await Navigation.PushPopupAsync(loader);
            try
            {
              
                    cartItemList = await App.SQLiteDb.GetItemsListAsync();
                    delivery.Lat = Lat;
                    delivery.Long = Long;
                    delivery.Address = Address;
                    delivery.Mobile = MobileNo.Text;

                customerOrder.FromNumber = vendor.MobileNo;
                customerOrder.ToNumber = delivery.Mobile;
                customerOrder.CategoryId = 2;
                customerOrder.CustomerId = customer.CustomerId;
                customerOrderModel.Customer = customer;
                customerOrderModel.PickupPoint = null;
                customerOrderModel.DeliveryPoint = delivery;
                customerOrderModel.CustomerOrder = customerOrder;
                customerOrderModel.Items = cartItemList;
                ResponseObj<CustomerOrderDetailsModel> orderResult = await service.CreateOrderForItem(customerOrderModel);
                if (orderResult.isSuccess)
                {
                    customerOrderDetail = orderResult.Data;
                    await Navigation.PushAsync(new PaymentPage(customerOrderDetail));
                    await App.SQLiteDb.ClearAllAsync();
                }
                else
                {
                    // A failed result is first checked against connectivity. When offline, the
                    // method removes the loader popup and returns.
                    if (!service.InternetStatus())
                    {
                        await DisplayAlert("Alert !", "Please Check Internet Connectivity", "Ok");
                        await Navigation.RemovePopupPageAsync(loader);
                        return;
                    }
                    await DisplayAlert("MiviFen!", orderResult.Message, "Ok");
                    await Navigation.PushAsync(new HomePage());
                }
            }
            catch (Exception)
            {

            }
            await Navigation.RemovePopupPageAsync(loader);
        }
        /// <summary>
        /// Rebinds the rows from the store without touching the totals.
        /// </summary>
        private async void BindListView()

        {
            var cartItemList = await App.SQLiteDb.GetItemsListAsync();
            BindableLayout.SetItemsSource(ItemsListStack, cartItemList);
        }
        /// <summary>
        /// The item id comes from the tapped Frame's ClassId, and the unit price comes from the
        /// field list while the quantity comes from the store. At price 50 a quantity of 2 becomes
        /// 3 and Tprice 150. A missing id or Frame raises an exception that is swallowed, leaving
        /// the cart unchanged.
        /// </summary>
        private async void TapAdd(object sender, EventArgs e)
        {
            Loader loader = new Loader();
            await Navigation.PushPopupAsync(loader);
            try
            {
                Frame frame = sender as Frame;
                var itemid = Convert.ToInt32(frame.ClassId);
                var price = cartItemList.Where(x => x.ItemId == itemid).FirstOrDefault().price;
                var items = await App.SQLiteDb.GetItemsListAsync();
                var vendoritem = items.Where(x => x.ItemId == itemid).FirstOrDefault();
                vendoritem.Quantity++;
                vendoritem.Tprice = vendoritem.Quantity * price;
                await App.SQLiteDb.UpdateItemAsync(vendoritem);
                loadData();
            }
            catch (Exception)
            {

            }
            await Navigation.RemovePopupPageAsync(loader);
        }
        /// <summary>
        /// At quantity 1 the row is deleted rather than set to 0. Otherwise the quantity drops by
        /// one and Tprice is recomputed, so 3 at price 50 becomes 2 and 100.
        /// </summary>
        private async void TapMinus(object sender, EventArgs e)
        {
            Loader loader = new Loader();
            await Navigation.PushPopupAsync(loader);
            try
            {
                Frame frame = sender as Frame;
                var itemid = Convert.ToInt32(frame.ClassId);
                var price = cartItemList.Where(x => x.ItemId == itemid).FirstOrDefault().price;
                var items = await App.SQLiteDb.GetItemsListAsync();
                var vendoritem = items.Where(x => x.ItemId == itemid).FirstOrDefault();
                if (vendoritem.Quantity == 1)
                {
                    await App.SQLiteDb.DeleteItemAsync(vendoritem);
                    loadData();
                    // The store is read again after the delete; once it is empty it is cleared and
                    // HomePage is pushed.
                    var data = await App.SQLiteDb.GetItemsListAsync();
                    if(data.Count==0)
                    {
                        await App.SQLiteDb.ClearAllAsync();
                        await Navigation.PushAsync(new HomePage());
                    }
                }
                else
                {
                    vendoritem.Quantity--;
                    vendoritem.Tprice = vendoritem.Quantity * price;
                    await App.SQLiteDb.UpdateItemAsync(vendoritem);
                    loadData();
                }
            }
            catch (Exception)
            {

            }
            await Navigation.RemovePopupPageAsync(loader);
        }
        /// <summary>
        /// The chosen address comes back through the MessagingCenter subscription set up in the
        /// constructor.
        /// </summary>
        private async void TapGestureRecognizer_Tapped_6(object sender, EventArgs e)
        {
            await Navigation.PushPopupAsync(new SearchAddressPopup());
        }

        /// <summary>
        /// Same flow as TapGestureRecognizer_Tapped_5, but it also marks the order as coming from
        /// "Mobile" and sends the notes text. The category is fixed at 2 and there is no pickup
        /// point, so only the delivery point and the stored items describe the order.
        /// </summary>
        private async void stkPayBtn_Clicked(object sender, EventArgs e)
        {
            if (string.IsNullOrEmpty(MobileNo.Text))
            {
                DisplayAlert("Alert", "Please Enter Mobile No", "Ok");
                return;
            }
            else if (MobileNo.Text.Length < 10)
            {
                DisplayAlert("Alert", "Please Check Mobile No", "Ok");
                return;
            }
            Loader loader = new Loader();
            await Navigation.PushPopupAsync(loader);
            try

            {
               
                    cartItemList = await App.SQLiteDb.GetItemsListAsync();
                    delivery.Lat = Lat;
                    delivery.Long = Long;
                    delivery.Address = Address;
                    delivery.Mobile = MobileNo.Text;
                    customerOrder.OrderFrom = "Mobile";
                    customerOrder.FromNumber = vendor.MobileNo;
                    customerOrder.ToNumber = delivery.Mobile;
                    customerOrder.CategoryId = 2;
                    customerOrder.CustomerId = customer.CustomerId;
                    customerOrder.OrderDetailText = txtNotes.Text;

                    customerOrderModel.Customer = customer;
                    customerOrderModel.PickupPoint = null;
                    customerOrderModel.DeliveryPoint = delivery;
                    customerOrderModel.CustomerOrder = customerOrder;
                    customerOrderModel.Items = cartItemList;
                ResponseObj<CustomerOrderDetailsModel> orderResult = await service.CreateOrderForItem(customerOrderModel);
                if (orderResult.isSuccess)
                {
                    customerOrderDetail = orderResult.Data;
                    await Navigation.PushAsync(new PaymentPage(customerOrderDetail));
                    await App.SQLiteDb.ClearAllAsync();
                }
                else
                {
                    if (!service.InternetStatus())
                    {
                        await DisplayAlert("Alert !", "Please Check Internet Connectivity", "Ok");
                        await Navigation.RemovePopupPageAsync(loader);
                        return;
                    }
                    await DisplayAlert("MiviFen!", orderResult.Message, "Ok");
                    await Navigation.PushAsync(new HomePage());
                }
                

            }
            catch (Exception)
            {

            }
            await Navigation.RemovePopupPageAsync(loader);
        }
    }
}
