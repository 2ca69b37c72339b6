/*
 * A page where the user picks a pickup point on a map, adds house, landmark and mobile details,
 * and then passes one CustomerAddress on to DeliveryAddressPage. All paths write to the shared
 * pickUpAddresss field. The constructor seeds fixed coordinates and runs LoadContent, which
 * centres the map, hooks CameraIdled and loads the customer's saved addresses into addressModel.
 * Focusing the address entry opens PickUpSearchPopup with that model, and the chosen place comes
 * back through MessagingCenter and re-runs LoadContent. Camera moves and the location tap
 * reverse-geocode coordinates and keep only results inside Hyderabad.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Net.Http;
using System.Text.RegularExpressions;
using MiviFen.Custom;
using MiviFen.Models;
using MiviFen.Models.Entities;
using MiviFen.Popups;
using MiviFen.SearchModel;
using Newtonsoft.Json;
using Plugin.Geolocator;
using Plugin.Permissions;
using Plugin.Permissions.Abstractions;
using Rg.Plugins.Popup.Extensions;
using Xamarin.Forms;
using Xamarin.Forms.GoogleMaps;
using Xamarin.Forms.Xaml;

namespace MiviFen.User
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PickUpAddressPage : ContentPage
    {
        /// <summary>
        /// Handles API calls, the connectivity check and crash reports, and supplies the maps base
        /// URL and the API key used in the geocode requests.
        /// </summary>
        private ApiService service = new ApiService();
        private Customer customer;
        /// <summary>
        /// Written by the search selection, the camera handler, the location tap and submit, so
        /// whichever runs last decides the values that are sent on.
        /// </summary>
        private CustomerAddress pickUpAddresss = new CustomerAddress();
        /// <summary>
        /// Starts empty and is replaced only when GetSavedAddress succeeds, so a search popup
        /// opened before that receives the empty model.
        /// </summary>
        private CustomerAddressModel addressModel = new CustomerAddressModel();
        private string address;

        public PickUpAddressPage() {
            InitializeComponent();

            // GetLocationAddress awaits nothing, so it reaches LoadContent before the subscription
            // below is added.
            GetLocationAddress();
            // The message name must match the one PickUpSearchPopup sends with. The selected
            // place's coordinates are turned into strings in the current culture.
            MessagingCenter.Subscribe<PickUpSearchPopup, CustomerAddress>(this, "", (sender, selectedPlace) =>
            {
                pickUpAddresss.Lat = selectedPlace.Lat.ToString();
                pickUpAddresss.Long = selectedPlace.Long.ToString();
                pickUpAddresss.Address = selectedPlace.Address;
                // Each selection recentres the map, re-attaches the camera handler and fetches the
                // saved addresses again.
                LoadContent();
            });
        }

        /// <summary>
        /// Reads the serialized customer from Application.Current.Properties. If the "UserData" key
        /// is missing, the dictionary indexer throws and the catch below handles it.
        /// </summary>
        private async void GetSavedAddress() {
            Loader loader = new Loader();
            await this.Navigation.PushPopupAsync(loader);
            try
            {
                var data = Application.Current.Properties["UserData"].ToString();

                Customer customer = JsonConvert.DeserializeObject<Customer>(data);

                var response = await service.GetCustomerAddressByCustomerId(customer.CustomerId);

                // On failure addressModel keeps its previous value.
                if (response.isSuccess) {

                    addressModel = response.Data;

                } else {

                    await DisplayAlert("Alert !", response.Message, "Ok");
                }

            }
            catch (Exception ex)
            {
                // Offline errors only show a message. All other errors are also sent as crash
                // reports.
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
            // Runs on both paths, because the catch does not return.
            await Navigation.RemovePopupPageAsync(loader);
        }

        private async void GetLocationAddress()
        {
            // Fixed starting coordinates, stored as strings like the rest of the address. The
            // empty address leaves the entry blank until a geocode fills it.
            pickUpAddresss.Lat = "17.385044";
            pickUpAddresss.Long = "78.486671";
            pickUpAddresss.Address = "";

            LoadContent();

        }

        private async void GetPermissionis()
        {
            var status = await CrossPermissions.Current.CheckPermissionStatusAsync(Permission.Location);
            if (status != PermissionStatus.Granted)
            {
                await CrossPermissions.Current.RequestPermissionsAsync(new[] { Permission.Location });
                var status1 = await CrossPermissions.Current.CheckPermissionStatusAsync(Permission.Location);
                if (status1 == PermissionStatus.Granted)
                {
                    LoadContent();
                }
            }
            else if (status == PermissionStatus.Granted)
            {
               LoadContent();
            }
        }

        /// <summary>
        /// This method is async void, so callers do not wait for it, and its loader can overlap the
        /// one in GetSavedAddress.
        /// </summary>
        private async void LoadContent() {

            Loader loader = new Loader();
            await this.Navigation.PushPopupAsync(loader);
            try
            {
                addressEntry.Text = pickUpAddresss.Address;
                // Parses Lat and Long in the current culture, matching how the handlers write them
                // with ToString(). A radius of 0.1 miles is about 161 metres.
                map.MoveToRegion(MapSpan.FromCenterAndRadius(new Position(Convert.ToDouble(pickUpAddresss.Lat), Convert.ToDouble(pickUpAddresss.Long)), Distance.FromMiles(0.1)));
                // Any later camera move, including the MoveToRegion after a search or after the
                // location tap, raises CameraIdled. That handler then re-runs the city check and
                // can replace the address text. LoadContent runs again for each search selection,
                // so the handler is removed before it is added, as PackageDetailsPage does.
                map.CameraIdled -= Map_CameraIdled;
                map.CameraIdled += Map_CameraIdled;
                map.MyLocationEnabled = true;

                // Not awaited, so the loader below can close before the saved addresses arrive.
                GetSavedAddress();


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

                // The loader is removed here, so the removal below is skipped.
                await Navigation.RemovePopupPageAsync(loader);
                return;

            }
            await Navigation.RemovePopupPageAsync(loader);
        }

        private async void Map_CameraIdled(object sender, CameraIdledEventArgs e)
        {
            try
            {
                var client = new HttpClient();

                // Invariant culture keeps '.' as the decimal point, so a target of 17.385044,
                // 78.486671 gives "latlng=17.385044,78.486671" in any device locale.
                var url = service.mapsUrl + "maps/api/geocode/json?latlng="
                    + e.Position.Target.Latitude.ToString(CultureInfo.InvariantCulture) + "," + e.Position.Target.Longitude.ToString(CultureInfo.InvariantCulture)
                    + "&key=" + service.apikey;

                var response = await client.GetAsync(url);

                if (response.IsSuccessStatusCode)
                {
                    var data = await response.Content.ReadAsStringAsync();

                    var rootObject = JsonConvert.DeserializeObject<LocationModel.RootObject>(data);

                    // Only the first geocode result is used.
                    var firstResult = rootObject.results?.FirstOrDefault();

                    // A plain substring test on the formatted address. On rejection, neither
                    // pickUpAddresss nor the entry is changed.
                    if (!firstResult.formatted_address.Contains("Hyderabad")) {
                        await DisplayAlert("Sorry", "Currently Delivery Service available in Hyderabad Only", "Ok");
                        return;
                    }

                    // A second lookup by place_id. Its FormattedAddress, not the geocode text, is
                    // what gets stored.
                    Place place = await Places.GetPlace(firstResult.place_id, service.apikey);

                    // Stores the camera target itself, not the location of the geocoded result.
                    pickUpAddresss.Lat = e.Position.Target.Latitude.ToString();
                    pickUpAddresss.Long = e.Position.Target.Longitude.ToString();
                    pickUpAddresss.Address = place.FormattedAddress;

                    addressEntry.Text = pickUpAddresss.Address;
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


        }

        /// <summary>
        /// Whatever is in addressEntry at submit time replaces the geocoded address, so manual
        /// edits are kept.
        /// </summary>
        private async void BtnSubmit_Clicked(object sender, EventArgs e)
        {
            try
            {
                pickUpAddresss.Address = addressEntry.Text;
                pickUpAddresss.Building_Flat_No = pickHouse.Text;
                pickUpAddresss.LandMark = pickLandmark.Text;
                pickUpAddresss.Mobile = pickMobile.Text;

                // Count() counts characters, so length is checked before content. "12345-6789" has
                // 10 characters and passes here, but fails the digit test below.
                if (pickUpAddresss.Mobile == null || pickUpAddresss.Mobile == "" || pickUpAddresss.Mobile.Count() != 10)
                {
                    await DisplayAlert("Alert", "Mobile Number is Incorrect", "Ok");
                    return;
                }
                else if (pickUpAddresss.Address == null || pickUpAddresss.Address == "")
                {
                    await DisplayAlert("Alert", "PickUp Address is Mandatory", "Ok");
                    return;
                }
                // In .NET, \d also matches non-ASCII Unicode digits.
                bool match = Regex.IsMatch(pickUpAddresss.Mobile, @"^\d+$");

                if (!match) {
                    await DisplayAlert("Alert", "Mobile Number is Incorrect", "Ok");
                    return;
                }


                // Passes the same CustomerAddress instance that this page keeps editing.
                await this.Navigation.PushAsync(new DeliveryAddressPage(pickUpAddresss));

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

        }

        private void ImageButton_Clicked(object sender, EventArgs e)
        {
            this.Navigation.PopAsync();
        }

        /// <summary>
        /// Each of the three focus and tap handlers opens the search popup with whatever
        /// addressModel holds at that moment.
        /// </summary>
        private void Entry_Focused(object sender, FocusEventArgs e)
        {
            this.Navigation.PushPopupAsync(new PickUpSearchPopup(addressModel));
        }

        private void ImageButton_Clicked_1(object sender, EventArgs e)
        {
            this.Navigation.PushPopupAsync(new PickUpSearchPopup(addressModel));
        }

        private void AddressEntry_Focused(object sender, FocusEventArgs e)
        {
            this.Navigation.PushPopupAsync(new PickUpSearchPopup(addressModel));
        }

        /// <summary>
        /// Returning true stops the default back handling. The page pops itself instead.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            this.Navigation.PopAsync();
            return true;
        }

        /// <summary>
        /// Uses the device position with the same geocode and city check as the camera handler. It
        /// does not write addressEntry; the move below raises CameraIdled, and that handler fills
        /// it.
        /// </summary>
        private async void TapGestureRecognizer_Tapped(object sender, EventArgs e)
        {
            Loader loader = new Loader();
            await this.Navigation.PushPopupAsync(loader);
            try
            {

                var location = await CrossGeolocator.Current.GetPositionAsync();


                var client = new HttpClient();

                var url = service.mapsUrl + "maps/api/geocode/json?latlng="
                    + location.Latitude.ToString(CultureInfo.InvariantCulture) + "," + location.Longitude.ToString(CultureInfo.InvariantCulture)
                    + "&key=" + service.apikey;

                var response = await client.GetAsync(url);

                if (response.IsSuccessStatusCode)
                {
                    var data = await response.Content.ReadAsStringAsync();

                    var rootObject = JsonConvert.DeserializeObject<LocationModel.RootObject>(data);

                    var firstResult = rootObject.results?.FirstOrDefault();

                    if (!firstResult.formatted_address.Contains("Hyderabad"))
                    {
                        await DisplayAlert("Sorry", "Currently Delivery Service available in Hyderabad Only", "Ok");
                        // Removed here because the early return skips the removal at the end.
                        await Navigation.RemovePopupPageAsync(loader);
                        return;
                    }


                    Place place = await Places.GetPlace(firstResult.place_id, service.apikey);

                    pickUpAddresss.Lat = location.Latitude.ToString();
                    pickUpAddresss.Long = location.Longitude.ToString();
                    pickUpAddresss.Address = place.FormattedAddress;


                    // Recentres the map on the stored coordinates, parsed back from their
                    // current-culture strings.
                    map.MoveToRegion(MapSpan.FromCenterAndRadius(new Position(Convert.ToDouble(pickUpAddresss.Lat), Convert.ToDouble(pickUpAddresss.Long)), Distance.FromMiles(0.1)));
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

            // Reached after both success and handled errors.
            await Navigation.RemovePopupPageAsync(loader);
        }

        private void Map_MyLocationButtonClicked(object sender, MyLocationButtonClickedEventArgs e)
        {
        }
    }
}
