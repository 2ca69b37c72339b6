/*
 * Home screen for a signed-in customer. It reads the stored customer JSON, then loads business
 * categories, all active vendors and the vendors nearest the device, in that order, and binds each
 * list to its view. The vendorList and businesstypesList fields are filled while loading and are
 * shared by the tap handlers that filter vendors by category, open a vendor page and open search.
 * Opening a vendor checks the local SQLite cart, which holds items from one store at a time. The
 * package-send tap turns a GPS fix into a street address, caches it as "UserLocation", and each
 * appearance refreshes the cart badge and checks the app version.
 */
using MiviFen.Models;
using MiviFen.Models.Entities;
using MiviFen.Popups;
using MiviFen.SearchModel;
using MiviFen.Vendor;
using Newtonsoft.Json;
using Plugin.FirebasePushNotification;
using Plugin.Permissions;
using Plugin.Permissions.Abstractions;
using Rg.Plugins.Popup.Extensions;
using System;
using System.Globalization;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MiviFen.User
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class HomePage : ContentPage
    {
        private Customer customer;
        private int CustomerAddressId;
        private ApiService service = new ApiService();
        /// <summary>
        /// Filled by GetUserLocation from the JSON stored under "UserLocation" in application
        /// properties, when location permission is granted.
        /// </summary>
        CustomerAddress Pickup = new CustomerAddress();
        List<Marketing> Adslist = new List<Marketing>();
        /// <summary>
        /// Full list from GetAllVendors; the tap handlers filter it or look vendors up in it by id,
        /// so it stays unfiltered when the category view changes.
        /// </summary>
        List<VendorRegistration> vendorList = new List<VendorRegistration>();
        /// <summary>
        /// Categories from GetCategory, looked up by BusinessTypeId when a category is tapped.
        /// </summary>
        List<Lookup_BuisnessTypes> businesstypesList = new List<Lookup_BuisnessTypes>();

        public HomePage()
        {
            InitializeComponent();
            // Application properties must already hold "UserData" (a serialized Customer) before
            // this page is built; the page reads it and does not create it.
            var userdata = Application.Current.Properties["UserData"].ToString();
            customer = JsonConvert.DeserializeObject<Customer>(userdata);
            // Not awaited, so the constructor returns while data loads in the background.
            LoadMethods();
        }
        private async void LoadMethods()
        {            
            // The three loads run one after another, not in parallel. Each catches its own
            // exceptions, so a failed category load still lets the vendor and nearby-store loads
            // run.
            await GetCategory();
            await GetAllVendors();
            await GetNearbyStores();
        }
        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Runs on every appearance, not just the first, so the badge and version check stay
            // current after returning from the cart or vendor pages.
            GetItemsCount();
            GetAppVersion();
        }

        /// <summary>
        /// Shows the number of rows in the local cart table on the badge and hides the badge when
        /// the cart is empty. If the read fails, the badge keeps whatever state it had.
        /// </summary>
        private async void GetItemsCount()
        {
            try
            {
                var cart = await App.SQLiteDb.GetItemsListAsync();
                if (cart.Count > 0)
                {
                    lblCount.Text = cart.Count.ToString();
                    frameCount.IsVisible = true;
                }
                else
                    frameCount.IsVisible = false;
            }
            catch (Exception)
            {

                return;
            }
        }
        #region Category
        async Task GetCategory()
        {
            try
            {
                var response = await service.GetAllBuisnessTypesByVendorRegistration();
                // An empty or null result leaves the previous category list and ItemsSource
                // unchanged.
                if (response.Data != null && response.Data.Count > 0)
                {
                    businesstypesList = response.Data;
                    categorycollectionList.ItemsSource = response.Data;
                }
            }
            catch (Exception)
            {
                return;
            }
        }
        #endregion
        #region Nearby Vendors
        async Task GetAllVendors()
        {
            try
            {
                var vendors = await service.GetAllActiveVendor();
                if (vendors.Data != null && vendors.Data.Count > 0)
                {
                    // The heading over the vendor list is shown only once at least one vendor has
                    // loaded; a category tap later reuses it to show the chosen type's name.
                    lblStoresType.IsVisible = true;
                    vendorList = vendors.Data;
                    BindableLayout.SetItemsSource(VendorsListStack, vendorList);
                }
            }
            catch (Exception ex)
            {
                await DisplayAlert("Elneto", ex.Message, "Ok");
            }
        }
        #endregion
        #region Nearby Stores
        async Task GetNearbyStores()
        {
            try
            {
                // Asks for a medium-accuracy fix and waits up to 10 seconds; a timeout or missing
                // fix surfaces as an exception and shows an alert.
                var request = new GeolocationRequest(GeolocationAccuracy.Medium, TimeSpan.FromSeconds(10));
                var cancellationToken = new CancellationTokenSource();
                var location = await Geolocation.GetLocationAsync(request, cancellationToken.Token);
                // Coordinates are sent using the device's current culture formatting, unlike the
                // reverse-geocode request, which uses the invariant culture.
                var list = await service.GetNearestVendorList(location.Latitude.ToString(), location.Longitude.ToString());
                if (list.Data != null && list.Data.Count > 0)
                {
                    collectionList.ItemsSource = list.Data;
                    // The nearby-stores section stays hidden unless the server returns at least
                    // one vendor.
                    stkNearbyStores.IsVisible = true;
                }
            }
            catch (Exception ex)
            {
                await DisplayAlert("Elneto", ex.Message, "Ok");
            }
        }
        #endregion

        #region MyRegion
        protected override bool OnBackButtonPressed()
        {
            // Returning true consumes the hardware back press, so the page is not popped from the
            // navigation stack.
            return true;
        }
        /// <summary>
        /// Restores the cached pickup address only when location permission is already granted; it
        /// never prompts the user.
        /// </summary>
        private async void GetUserLocation()
        {
            var status = await CrossPermissions.Current.CheckPermissionStatusAsync(Permission.Location);
            if (status == PermissionStatus.Granted)
            {
                if (Application.Current.Properties.ContainsKey("UserLocation"))
                {
                    string location = Application.Current.Properties["UserLocation"] as string;
                    Pickup = JsonConvert.DeserializeObject<CustomerAddress>(location);
                }
            }
        }
        #endregion
        #region Tapped Event
        /// <summary>
        /// Opens the tapped vendor's page, where the vendor id comes from the Grid's ClassId. A
        /// loader popup covers the work and is removed after the try/catch, so it also closes after
        /// a caught error.
        /// </summary>
        private async void TapGestureRecognizer_Tapped_3(object sender, EventArgs e)
        {
            Loader loaders = new Loader();
            await Navigation.PushPopupAsync(loaders);
            try
            {
                var currentCell = (Grid)sender;
                int vendorid = Convert.ToInt32(currentCell.ClassId);
                var items = await App.SQLiteDb.GetItemsListAsync();
                if (items.Count > 0)
                {
                    // The cart holds one store's items, so the vendor of the first item with
                    // ItemId > 0 stands for the whole cart. For example, cart vendor 7 and tapped
                    // vendor 7 go straight to that store's page.
                    int id = items.Where(x => x.ItemId > 0).FirstOrDefault().VendorId;
                    if (id == vendorid)
                    {
                        var result2 = vendorList.Where(x => x.VendorRegistrationId == vendorid).FirstOrDefault();
                        await Navigation.PushAsync(new VendorPage(result2));
                    }
                    else
                    {
                        // A different store needs confirmation. Yes empties the whole cart before
                        // opening the new store; No stays on this page with the cart intact.
                        var result = await DisplayAlert("Alert", "Cart Contains Items From Different Stores , Do you want to clear?", "Yes", "No");
                        if (result)
                        {
                            await App.SQLiteDb.ClearAllAsync();
                            var result1 = vendorList.Where(x => x.VendorRegistrationId == vendorid).FirstOrDefault();
                            await Navigation.PushAsync(new VendorPage(result1));
                        }
                    }
                }
                else
                {
                    var result = vendorList.Where(x => x.VendorRegistrationId == vendorid).FirstOrDefault();
                    await Navigation.PushAsync(new VendorPage(result));
                }
            }
            catch (Exception x)
            {
                DisplayAlert("Elneto", x.Message, "OK");
            }
            await Navigation.RemovePopupPageAsync(loaders);
        }
        /// <summary>
        /// Category tap: the id comes from the StackLayout's ClassId. The vendor list is filtered
        /// in memory with no new request, and the heading is set to the category's name.
        /// </summary>
        private void TapGestureRecognizer_Tapped_4(object sender, EventArgs e)
        {
            var currentCell = (StackLayout)sender;
            int id = Convert.ToInt32(currentCell.ClassId);
            var selectedtype = businesstypesList.Where(x => x.BusinessTypeId == id).FirstOrDefault();
            lblStoresType.Text = selectedtype.BusinessType;
            var result = vendorList.Where(x => x.BusinessTypeId == id).ToList();
            BindableLayout.SetItemsSource(VendorsListStack, result);
        }
        #endregion
        /// <summary>
        /// Opens the package details page. A cached "UserLocation" is used when present; otherwise
        /// the address is built from GPS and then cached.
        /// </summary>
        private async void PackageSend_Tapped(object sender, EventArgs e)
        {
            Loader loaders = new Loader();
            await Navigation.PushPopupAsync(loaders);
            try
            {
                if (Application.Current.Properties.ContainsKey("UserLocation"))
                {
                    await Navigation.PushAsync(new PackageDetailsPage());
                }
                else
                if (await GetLocationPermission())
                {
                    var request = new GeolocationRequest(GeolocationAccuracy.Medium, TimeSpan.FromSeconds(10));
                    var cancellationToken = new CancellationTokenSource();
                    var location = await Geolocation.GetLocationAsync(request, cancellationToken.Token);

                    HttpClient client = new HttpClient();
                    // Reverse-geocodes through the Google Maps geocode endpoint. The invariant
                    // culture keeps a '.' decimal separator on any locale, so 12.5 is sent as
                    // "12.5" rather than "12,5".
                    var geoResponse = await client.GetAsync(service.mapsUrl + "maps/api/geocode/json?latlng="
                    + location.Latitude.ToString(CultureInfo.InvariantCulture) + "," + location.Longitude.ToString(CultureInfo.InvariantCulture) + "&key=" + service.apikey);
                    if (geoResponse.IsSuccessStatusCode)
                    {
                        var geoData = await geoResponse.Content.ReadAsStringAsync();
                        // Only the first geocode result is used; its place_id is then resolved
                        // through Places.GetPlace to get the formatted address and coordinates
                        // stored below.
                        LocationModel.Result obj = JsonConvert.DeserializeObject<LocationModel.RootObject>(geoData).results?.FirstOrDefault();

                        Place place = await Places.GetPlace(obj.place_id, service.apikey);
                        CustomerAddress ca = new CustomerAddress()
                        {
                            Lat = place.Latitude.ToString(),
                            Long = place.Longitude.ToString(),
                            Address = place.FormattedAddress,
                            Mobile = customer.MobileNo,
                            CustomerAddressId = CustomerAddressId
                        };
                        var result = JsonConvert.SerializeObject(ca);
                        // Reached only when the key was absent at the check above, so Add does not
                        // meet an existing "UserLocation" within this call.
                        Application.Current.Properties.Add("UserLocation", result);
                        await Navigation.PushAsync(new PackageDetailsPage());
                    }
                }
                else
                    await GetLocationPermission();
            }
            catch (Exception ex)
            {
                // A failure with no internet shows a connectivity message only. Any other failure
                // is sent to the crash report service before its message is shown.
                if (!service.InternetStatus())
                    await DisplayAlert("Alert !", "Please Check Internet Connectivity", "Ok");
                else
                {
                    await service.PushCrashReport(ex);
                    await DisplayAlert("Alert !", ex.Message, "Ok");
                }
            }
            await Navigation.RemovePopupPageAsync(loaders);
        }
        /// <summary>
        /// Returns true only when location services are on and permission was already granted. Any
        /// path that opens settings or requests permission returns false, so the caller needs
        /// another tap after the user grants access.
        /// </summary>
        private async Task<bool> GetLocationPermission()
        {
            bool response = false;
            var locationEnabled = DependencyService.Get<ICheckLocationEnabled>().CheckLocationEnabled();
            if (!locationEnabled)
            {
                bool answer = await DisplayAlert("Location", "Please Turn On Location with High Accuracy", "OK", "CANCEL");
                if (answer)
                {
                    // Opening location settings is done only on Android; other platforms get an
                    // alert instead.
                    if (Device.RuntimePlatform == "Android")
                    {
                        DependencyService.Get<ILocSettings>().OpenSettings();
                        var status = await CrossPermissions.Current.CheckPermissionStatusAsync(Permission.Location);
                        if (status != PermissionStatus.Granted)
                        {
                            try
                            {
                                await CrossPermissions.Current.RequestPermissionsAsync(Permission.Location);
                            }
                            catch (TaskCanceledException) { }
                        }
                    }
                    else
                    {
                        await DisplayAlert("Alert!", "Platform Error ", "OK");
                    }
                }
                else
                    await DisplayAlert("Alert", "Location is mandatory", "OK");
            }
            else
            {
                var status = await CrossPermissions.Current.CheckPermissionStatusAsync(Permission.Location);
                if (status != PermissionStatus.Granted)
                {
                    try
                    {
                        await CrossPermissions.Current.RequestPermissionsAsync(Permission.Location);
                    }
                    catch (TaskCanceledException) { }
                }
                else
                    response = true;
            }
            return response;
        }

        /// <summary>
        /// Compares the installed version string with the server's latest version for this
        /// platform. Any difference, not only a newer one, triggers the prompt.
        /// </summary>
        private async void GetAppVersion()
        {
            try
            {
                string platForm = DeviceInfo.Platform.ToString();
                var oldVersion = AppInfo.VersionString;
                var response = await service.GetAppVersion(platForm);
                if (response.isSuccess && oldVersion != response.Data.LatestVersion)
                {
                    var confirm = await DisplayAlert("Alert!", "Please Update new Version " + response.Data.LatestVersion, "Yes", "No");
                    if (confirm)
                        Device.OpenUri(new Uri(response.Data.URL));
                    else
                        GetAppVersion();
                }
            }
            catch (Exception ex)
            {
                if (!service.InternetStatus())
                    await DisplayAlert("Alert !", "Please Check Internet Connectivity", "Ok");
                else
                {
                    await service.PushCrashReport(ex);
                    await DisplayAlert("Alert !", ex.Message, "Ok");
                }
            }
        }

        private async void TapGestureRecognizer_Tapped(object sender, EventArgs e)
        {
            await Navigation.PushAsync(new OffersPage());
        }

        private async void TapGestureRecognizer_Tapped_1(object sender, EventArgs e)
        {
            await Navigation.PushAsync(new ProfilePage());
        }

        /// <summary>
        /// Opens the cart only when the local cart has rows, showing a loader while the page is
        /// pushed; an empty cart gets a message instead.
        /// </summary>
        private async void TapGestureRecognizer_Tapped_2(object sender, EventArgs e)
        {
            var items = await App.SQLiteDb.GetItemsListAsync();
            if (items.Count > 0)
            {
                Loader loaders = new Loader();
                await Navigation.PushPopupAsync(loaders);
                await Navigation.PushAsync(new MyCartPage());
                await Navigation.RemovePopupPageAsync(loaders);
            }
            else
                await DisplayAlert("Elneto", "Your Cart is Empty", "Ok");
        }

        private async void TapGestureRecognizer_Tapped_5(object sender, EventArgs e)
        {
            // Search receives the full vendor list, even when a category filter is applied on this
            // page.
            await Navigation.PushAsync(new SearchPage(vendorList));
        }
    }
}
