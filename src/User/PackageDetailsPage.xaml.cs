/*
 * Collects an order's pickup and delivery addresses, contact numbers, category, optional
 * cash-on-delivery amount and optional pickup time, then submits it through ApiService and opens
 * PaymentPage with the result. Tapping an address slot records which slot is being edited and
 * swaps the rows to show the map. Each time the map camera stops, the handler reverse-geocodes its
 * centre into the shared Lat, Long and Address fields. Button_Clicked copies those fields into the
 * chosen slot and swaps the rows back. The category list must load in OnAppearing before
 * CategoryPopup can offer choices, and both popups report back through MessagingCenter
 * subscriptions set up in the constructor.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using MiviFen.Models;
using MiviFen.Models.Entities;
using MiviFen.Popups;
using Newtonsoft.Json;
using Rg.Plugins.Popup.Extensions;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.GoogleMaps;
using Xamarin.Forms.Xaml;

namespace MiviFen.User
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PackageDetailsPage : ContentPage
    {
        /// <summary>
        /// Chooses where the next confirmed map address goes. 0 is pickup, 1 is delivery and 100
        /// appends an extra drop point. Any other value only updates the labels named addressN and
        /// mobileN. It is parsed from the tapped StackLayout's StyleId or set to 100 by
        /// TapGestureRecognizer_Tapped_1.
        /// </summary>
        public int AddressPoint;
        /// <summary>
        /// The order, address and model objects are created once per page and refilled in place on
        /// every submit attempt, so values from a failed attempt carry over into the next one.
        /// </summary>
        CustomerOrder customerOrder = new CustomerOrder();
        CustomerAddress pickup = new CustomerAddress();
        CustomerAddress delivery = new CustomerAddress();
        Customer customer = new Customer();
        ApiService service = new ApiService();
        CustomerOrderModel customerOrderModel = new CustomerOrderModel();
        CustomerOrderDetailsModel customerOrderDetail = new CustomerOrderDetailsModel();
        /// <summary>
        /// Filled by Button_Clicked with a new CustomerAddress each time a slot-100 address is
        /// confirmed.
        /// </summary>
        List<CustomerAddress> dropPoints = new List<CustomerAddress>();
        Category category;
        /// <summary>
        /// Stays null until GetCategoryList succeeds. It is replaced on every appearance and is
        /// both handed to CategoryPopup and searched when a category id comes back.
        /// </summary>
        List<Category> categorylist;
        // CategoryPopup sets it; 2 is sent when no category is picked.
        int categoryId = 2;
        /// <summary>
        /// Mirrors the COD checkbox; when true, submission requires a numeric amount.
        /// </summary>
        bool isCOD = false;
        /// <summary>
        /// Flipped on every time-switch toggle; when true, submission stores the picker time as
        /// PickupTime.
        /// </summary>
        bool isSchedule = false;
        /// <summary>
        /// Lat, Long and Address hold the last successfully geocoded map centre. They are written
        /// by Map_CameraIdled1 and read by Button_Clicked. Address is cleared whenever a slot is
        /// opened, but Lat and Long keep their last values.
        /// </summary>
        string Lat = "";
        string Long = "";
        string Address = "";
        /// <summary>
        /// Set to 1 in the constructor and raised by one for each extra drop point added.
        /// </summary>
        public int DropCount = 0;

        public PackageDetailsPage()
        {
            // The stored UserData entry must exist before this page is built, because the
            // Properties indexer throws for a missing key. The navigation-bar casts also require
            // MainPage to be a NavigationPage.
            InitializeComponent();
            ((NavigationPage)Application.Current.MainPage).BarBackgroundColor = Color.White;
            ((NavigationPage)Application.Current.MainPage).BarTextColor = Color.Black;
            DropCount = 1;
            string JsonTransferData = Application.Current.Properties["UserData"].ToString();
            customer = JsonConvert.DeserializeObject<Customer>(JsonTransferData);
            // Defaults the scheduling picker to the current time of day, so an untouched picker
            // schedules for "now".
            timePkr.Time = DateTime.Now.TimeOfDay;
            // CategoryPopup sends back a category id. The label shows the matching name, or empty
            // when no category has that id. SingleOrDefault throws if two categories share the id.
            MessagingCenter.Subscribe<CategoryPopup, int>(this, "", (sender, item) =>
             {
                 categoryId = item;
                 lblCategory.Text = categorylist.SingleOrDefault(obj => obj.CategoryId == item)?.CategoryName;
             });
            // SearchAddressPopup sends a place whose Lat and Long strings are parsed with the
            // current culture. Moving the map there also fires CameraIdled, so the address is
            // geocoded if a slot is open.
            MessagingCenter.Subscribe<SearchAddressPopup, CustomerAddress>(this, "", (sender, selectedPlace) =>
            {
                SelectAddressOnMap(Convert.ToDouble(selectedPlace.Lat), Convert.ToDouble(selectedPlace.Long));
            });
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Runs on every appearance, so the category list is refetched each time the page is
            // shown.
            GetCategoryList();
        }

        async void GetCategoryList()
        {
            // As an async void method, any error must be handled here; on failure categorylist
            // keeps its previous value, which is null on first load.
            try
            {
                ResponseObj<List<Category>> response = await service.GetAllCategory();
                if (response.isSuccess)
                {
                    categorylist = response.Data;
                    
                }
                
                else
                {
                    await DisplayAlert("Alert !", response.Message, "Ok");
                }
            }
            catch (Exception ex)
            {
                // A missing connection gets a plain message. Any other exception is first sent to
                // the crash report and then shown.
                if (!service.InternetStatus())
                {
                    await DisplayAlert("Alert !", "Please Check Internet Connectivity", "Ok");
                }
                else
                {
                    await service.PushCrashReport(ex);
                    await DisplayAlert("Alert !", ex.Message, "Ok");
                }
            }
        }

        async void SelectAddressOnMap(double latitutde, double longitude)
        {
            // The loader stays up through the location request, which waits up to 10 seconds. The
            // map is then centred on the passed coordinates with a one-mile radius.
            Loader loader = new Loader();
            await Navigation.PushPopupAsync(loader);
            var request = new GeolocationRequest(GeolocationAccuracy.Medium, TimeSpan.FromSeconds(10));
            var cancellationTokenSource = new CancellationTokenSource();
            var location = await Geolocation.GetLocationAsync(request, cancellationTokenSource.Token);
            googleMap.MoveToRegion(MapSpan.FromCenterAndRadius(new Position(latitutde, longitude), Distance.FromMiles(1.0)), true);
            await Navigation.RemovePopupPageAsync(loader);
        }

        async void loadmap()
        {
            // Centres on fixed coordinates at a 0.1-mile radius. The camera stop this causes
            // triggers geocoding of that point.
            googleMap.MoveToRegion(MapSpan.FromCenterAndRadius(new Position(Convert.ToDouble("17.387140"),Convert.ToDouble("78.491684")), Distance.FromMiles(.1)),true);
        }

        async void TapGestureRecognizer_Tapped(object sender, EventArgs e)
        {
            // StyleId must hold an integer; "1", for example, edits the delivery slot. A null
            // StyleId converts to 0, the pickup slot, while non-numeric text throws.
            var item = (StackLayout)sender;
            AddressPoint = Convert.ToInt32(item.StyleId);
            googleMap.MyLocationEnabled = true;
            lblMapAddress.Text = "";
            // Clearing Address means that confirming before any geocode finishes stores an empty
            // address for the slot.
            Address = "";
            txtDMobile.Text = "";
            // Hides the summary and confirm rows and shows the map row used for picking a point.
            FirstRow.IsVisible = false;
            SecondRow.IsVisible = true;
            ThirdRow.IsVisible = false;
            // Gives the newly visible map row 100 ms before the camera is moved.
            await Task.Delay(100);
            loadmap();
            // Removing the handler before adding it keeps exactly one subscription, so repeated
            // slot taps do not trigger several geocode requests per camera stop.
            googleMap.CameraIdled -= Map_CameraIdled1;
            googleMap.CameraIdled += Map_CameraIdled1;
        }

        private async void Map_CameraIdled1(object sender, CameraIdledEventArgs e)
        {
            try
            {
                HttpClient client = new HttpClient();
                // Coordinates are formatted with the invariant culture so the latlng pair always
                // uses dots. A comma-decimal culture would otherwise turn 12.5,77.25 into an
                // unparseable "12,5,77,25".
                var url = $"{service.mapsUrl}maps/api/geocode/json?latlng={e.Position.Target.Latitude.ToString(CultureInfo.InvariantCulture)},{e.Position.Target.Longitude.ToString(CultureInfo.InvariantCulture)}&key={service.apikey}";
                var response = await client.GetAsync(url);
                if (response.IsSuccessStatusCode)
                {
                    var json = await response.Content.ReadAsStringAsync();
                    var geocodeResponse = JsonConvert.DeserializeObject<MiviFen.Models.LocationModel.RootObject>(json);
                    MiviFen.Models.LocationModel.Result firstResult = geocodeResponse.results?.FirstOrDefault();
                    // Case-sensitive substring test on the first geocode result only. If the
                    // results are empty, firstResult is null, and the exception is swallowed by the
                    // empty catch below. Lat, Long and Address then stay as cleared by the slot
                    // tap.
                    if (!firstResult.formatted_address.Contains("Hyderabad"))
                    {
                        await DisplayAlert("Sorry", "Currently Delivery Service available in Hyderabad Only", "Ok");
                        return;
                    }
                    // The stored address comes from a place-details lookup on the first result's
                    // place_id, not from the geocode formatted_address itself.
                    var locationData = await SearchModel.Places.GetPlace(firstResult.place_id, service.apikey);
                    // Unlike the URL, Lat and Long are stored with the current culture's number
                    // format.
                    Lat = e.Position.Target.Latitude.ToString();
                    Long = e.Position.Target.Longitude.ToString();
                    Address = locationData.FormattedAddress;
                    lblMapAddress.Text = Address;
                }
            }
            catch (Exception)
            {
                
            }
        }

        void TapGestureRecognizer_Tapped_2(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// When a slot is open, re-centring on the device position also fires CameraIdled, so that
        /// position's address is geocoded.
        /// </summary>
        async void TapGestureRecognizer_Tapped_3(object sender, EventArgs e)
        {
            Loader loader = new Loader();
            await Navigation.PushPopupAsync(loader);
            var request = new GeolocationRequest(GeolocationAccuracy.Medium, TimeSpan.FromSeconds(10));
            var cancellationTokenSource = new CancellationTokenSource();
            var location = await Geolocation.GetLocationAsync(request, cancellationTokenSource.Token);
            // Centres the map on the device's current position at medium accuracy, waiting at most
            // 10 seconds; with no fix (null) the map stays where it is.
            if (location != null)
            {
                googleMap.MoveToRegion(MapSpan.FromCenterAndRadius(new Position(location.Latitude, location.Longitude), Distance.FromMiles(1.0)), true);
            }
            await Navigation.RemovePopupPageAsync(loader);
        }

        private async void Button_Clicked(object sender, EventArgs e)
        {
            // The mobile number is checked for presence and then for length only. "98765" fails
            // the length check, while any ten characters pass. The alerts are not awaited, so the
            // method returns while they show.
            if (String.IsNullOrEmpty(txtDMobile.Text))
            {
                DisplayAlert("Alert", "Please Enter Mobile No", "Ok");
                return;
            }
            if (txtDMobile.Text.Length < 10)
            {
                DisplayAlert("Alert", "Please Check Mobile No", "Ok");
                return;
            }
            Loader loader = new Loader();
            await Navigation.PushPopupAsync(loader);
            try
            {
                // Slot 100 appends a new drop point. Every other slot writes to that slot's
                // labels, and only slots 0 and 1 also update the pickup or delivery object sent
                // with the order.
                if (AddressPoint == 100)
                {
                    DropCount = DropCount + 1;
                    CustomerAddress drop = new CustomerAddress();
                    drop.Address = Address;
                    drop.Mobile = txtDMobile.Text;
                    drop.Lat = Lat;
                    drop.Long = Long;
                    dropPoints.Add(drop);
                }
                else
                {
                    // FindByName returns null when no label has that name, and the resulting
                    // exception is caught below. In that case the rows are not switched back and
                    // the map stays visible.
                    this.FindByName<Label>("address" + AddressPoint.ToString()).Text = Address;
                    this.FindByName<Label>("mobile" + AddressPoint.ToString()).Text = txtDMobile.Text;
                    if (AddressPoint == 0)
                    {
                        pickup.Address = Address;
                        pickup.Mobile = txtDMobile.Text;
                        pickup.Lat = Lat;
                        pickup.Long = Long;
                    }
                    else if (AddressPoint == 1)
                    {
                        delivery.Address = Address;
                        delivery.Mobile = txtDMobile.Text;
                        delivery.Lat = Lat;
                        delivery.Long = Long;
                    }
                }
                // Returns to the summary view only after the slot has been stored.
                FirstRow.IsVisible = true;
                SecondRow.IsVisible = false;
                ThirdRow.IsVisible = true;
            }
            catch (Exception)
            {

            }
            await Navigation.RemovePopupPageAsync(loader);
        }

        private void TapGestureRecognizer_Tapped_4(object sender, EventArgs e)
        {
            // Leaves the map view without storing anything. The shared Lat, Long and Address keep
            // whatever the last geocode set.
            FirstRow.IsVisible = true;
            SecondRow.IsVisible = false;
            ThirdRow.IsVisible = true;
        }

        /// <summary>
        /// Submits the full order. Checks run in this order: COD amount, schedule, pickup and
        /// delivery. The loader appears only once all of them pass.
        /// </summary>
        async void TapGestureRecognizer_Tapped_5(object sender, EventArgs e)
        {
            // COD is validated before the address checks, so a missing amount is reported first.
            // Empty text or text that is not a number fails here, while null is tested separately
            // because the entry may never have been edited.
            if (isCOD)
            {
                var amt = txtAmount.Text;
                if (amt != null && amt != String.Empty && double.TryParse(amt, out double codAmount))
                {
                    customerOrder.CODAmount = codAmount;
                }
                else
                {
                    await DisplayAlert("Alert", "Please enter COD Amount", "Ok");
                    return;
                }
            }
            if (isSchedule)
            {
                // The picker time is added to today's date and formatted as 12-hour time, so 14:05
                // becomes "02:05 PM" in an English culture. Without scheduling, PickupTime keeps
                // whatever value it already had.
                var tsTime = new TimeSpan(timePkr.Time.Ticks);
                DateTime scheduleTime = DateTime.Today.Add(tsTime);
                var schedule = scheduleTime.ToString("hh:mm tt");
                customerOrder.PickupTime = schedule;
            }
            if (String.IsNullOrEmpty(pickup.Address))
            {
                await DisplayAlert("Elneto", "Please Select Pickup Address", "OK");
                return;
            }
            if (String.IsNullOrEmpty(delivery.Address))
            {
                await DisplayAlert("Elneto", "Please Select Drop Address", "OK");
                return;
            }
                Loader loader = new Loader();
            await Navigation.PushPopupAsync(loader);
            try
            {
                // Only this submit path sets OrderFrom and the order notes.
                customerOrder.OrderFrom = "Mobile";
                customerOrder.FromNumber = pickup.Mobile;
                customerOrder.ToNumber = delivery.Mobile;
                customerOrder.isCOD = isCOD;
                customerOrder.CategoryId = categoryId;
                customerOrder.CustomerId = customer.CustomerId;
                customerOrder.OrderDetailText = txtNotes.Text;
                customerOrderModel.Customer = customer;
                customerOrderModel.PickupPoint = pickup;
                customerOrderModel.DeliveryPoint = delivery;
                customerOrderModel.CustomerOrder = customerOrder;
                // The same model instance is reused on every attempt, with the pickup and delivery
                // objects attached by reference.
                ResponseObj<CustomerOrderDetailsModel> response = await service.CreateOrder(customerOrderModel);
                // On success the server's order details go straight to PaymentPage. On failure
                // with no connection the loader is removed and the method returns. Otherwise the
                // message is shown and HomePage is pushed.
                if (response.isSuccess)
                {
                    customerOrderDetail = response.Data;
                    await Navigation.PushAsync(new PaymentPage(customerOrderDetail));
                }
                else
                {
                    if (!service.InternetStatus())
                    {
                        await DisplayAlert("Alert !", "Please Check Internet Connectivity", "Ok");
                        await Navigation.RemovePopupPageAsync(loader);
                        return;
                    }
                    else
                    {
                        await DisplayAlert("MiviFen!", response.Message, "Ok");
                    }
                    await Navigation.PushAsync(new HomePage());
                }
            }
            catch (Exception ex)
            {
                if (!service.InternetStatus())
                {
                    await DisplayAlert("Alert !", "Please Check Internet Connectivity", "Ok");
                }
                else
                {
                    await service.PushCrashReport(ex);
                    await DisplayAlert("Alert !", ex.Message, "Ok");
                }
            }
            // Runs after any navigation pushed above, so the loader is removed even once
            // PaymentPage or HomePage is showing.
            await Navigation.RemovePopupPageAsync(loader);
        }

        /// <summary>
        /// Reads the checkbox state directly rather than the event args and keeps the amount
        /// frame's visibility in step with isCOD.
        /// </summary>
        private void CheckBox_CheckedChanged(object sender, CheckedChangedEventArgs e)
        {
            if (ChekBox.IsChecked)
            {
                isCOD = true;
                frameAmouont.IsVisible = true;
            }
            else
            {
                isCOD = false;
                frameAmouont.IsVisible = false;
            }
            
        }

        /// <summary>
        /// A shorter submit path than TapGestureRecognizer_Tapped_5. It skips the COD amount,
        /// scheduled time, OrderFrom and notes, and sends whatever values those fields already
        /// hold. Because the loader is pushed before validation, each early return must remove it
        /// explicitly.
        /// </summary>
        private async void Btnconfirm_Clicked(object sender, EventArgs e)
        {
            Loader loader = new Loader();
            await Navigation.PushPopupAsync(loader);
            try
            {
                if (String.IsNullOrEmpty(pickup.Address))
                {
                    await DisplayAlert("Elneto", "Please Select Pickup Address", "OK");
                    await Navigation.RemovePopupPageAsync(loader);
                    return;
                }
                if (String.IsNullOrEmpty(delivery.Address))
                {
                    await DisplayAlert("Elneto", "Please Select Drop Address", "OK");
                    await Navigation.RemovePopupPageAsync(loader);
                    return;
                }
                customerOrder.FromNumber = pickup.Mobile;
                customerOrder.ToNumber = delivery.Mobile;
                customerOrder.isCOD = isCOD;
                customerOrder.CategoryId = categoryId;
                customerOrder.CustomerId = customer.CustomerId;
                customerOrderModel.Customer = customer;
                customerOrderModel.PickupPoint = pickup;
                customerOrderModel.DeliveryPoint = delivery;
                customerOrderModel.CustomerOrder = customerOrder;
                ResponseObj<CustomerOrderDetailsModel> response = await service.CreateOrder(customerOrderModel);
                if (response.isSuccess)
                {
                    customerOrderDetail = response.Data;
                    await Navigation.PushAsync(new PaymentPage(customerOrderDetail));
                }
                else
                {
                    if (!service.InternetStatus())
                    {
                        await DisplayAlert("Alert !", "Please Check Internet Connectivity", "Ok");
                        await Navigation.RemovePopupPageAsync(loader);
                        return;
                    }
                    else
                    {
                        await DisplayAlert("MiviFen!", response.Message, "Ok");
                    }
                    await Navigation.PushAsync(new HomePage());
                }
            }
            catch (Exception ex)
            {
                if (!service.InternetStatus())
                {
                    await DisplayAlert("Alert !", "Please Check Internet Connectivity", "Ok");
                }
                else
                {
                    await service.PushCrashReport(ex);
                    await DisplayAlert("Alert !", ex.Message, "Ok");
                }
            }
            await Navigation.RemovePopupPageAsync(loader);
        }
        async void TapGestureRecognizer_Tapped_6(object sender, EventArgs e)
        {            
            // Passes categorylist as it stands, so the popup receives null if the category load
            // has not yet succeeded.
            await Navigation.PushPopupAsync(new CategoryPopup(categorylist));
        }

        async void TapGestureRecognizer_Tapped_7(object sender, EventArgs e)
        {
            Loader loader = new Loader();
            // The loader covers the creation of the terms popup and is then removed, leaving the
            // terms popup on top.
            await Navigation.PushPopupAsync(loader);
            await Navigation.PushPopupAsync(new TermsConditionsPopup());
            await Navigation.RemovePopupPageAsync(loader);
        }
        async void TapGestureRecognizer_Tapped_8(object sender, EventArgs e)
        {
            await Navigation.PushPopupAsync(new SearchAddressPopup());
        }

        protected override bool OnBackButtonPressed()
        {
            // Returning true swallows the hardware back button, so the page can only be left
            // through the tap handler that pops it.
            return true;
        }

        void TapGestureRecognizer_Tapped_9(object sender, EventArgs e)
        {
            // The pop is not awaited, so the handler returns before the navigation finishes.
            Navigation.PopAsync();
        }

        /// <summary>
        /// Works like the numbered-slot tap, but sets AddressPoint to 100 so the confirmed address
        /// is appended as an extra drop point.
        /// </summary>
        async void TapGestureRecognizer_Tapped_1(object sender, EventArgs e)
        {
            AddressPoint = 100;
            googleMap.MyLocationEnabled = true;
            lblMapAddress.Text = "";
            Address = "";
            txtDMobile.Text = "";
            FirstRow.IsVisible = false;
            SecondRow.IsVisible = true;
            ThirdRow.IsVisible = false;
            await Task.Delay(100);
            loadmap();
            googleMap.CameraIdled -= Map_CameraIdled1;
            googleMap.CameraIdled += Map_CameraIdled1;
        }

        private void timeSwitch_Toggled(object sender, ToggledEventArgs e)
        {
            // Flips the flag instead of reading e.Value. It stays in step with the switch only
            // while each toggle event produces exactly one flip from a matching starting state.
            if (isSchedule)
            {
                isSchedule = false;
                frametime.IsVisible = false;
            }
            else
            {
                isSchedule = true;
                frametime.IsVisible = true;
            }
        }
    }
}
