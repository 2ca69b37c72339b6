/*
 * Lets a customer pick a delivery location on a map and enter contact details, then hands the
 * caller's pickup address and the built delivery address to the order summary page. The
 * constructor sets starting coordinates, loads the customer's saved addresses for the search
 * popup, and subscribes to places chosen in that popup; each choice recentres the map through
 * LoadContent. When the camera settles, Map_CameraIdled reverse geocodes the map centre and writes
 * the result into the shared deliveryAddress and the address entry. BtnSubmit_Clicked copies the
 * form fields into deliveryAddress, checks them and navigates on.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using System.Net.Http;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using MiviFen.Models;
using Xamarin.Forms.GoogleMaps;
using MiviFen.Popups;
using MiviFen.Models.Entities;
using Newtonsoft.Json;
using Rg.Plugins.Popup.Extensions;
namespace MiviFen.User
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DeliveryAddressPage : ContentPage
    {
        Customer customer;
        ApiService service = new ApiService();
        /// <summary>
        /// Pickup comes from the caller unchanged; deliveryAddress is the single object that search
        /// selections, camera moves and submit all write into before it is passed on.
        /// </summary>
        CustomerAddress pickup = new CustomerAddress();
        CustomerAddress deliveryAddress = new CustomerAddress();
        CustomerAddressModel addressModel = new CustomerAddressModel();
        /// <summary>
        /// Stays false until the first CameraIdled event, which is ignored; every later idle,
        /// including those after a search recentres the map, is geocoded.
        /// </summary>
        bool firstCameraIdlePassed;
        public DeliveryAddressPage(CustomerAddress _pickup)
        {
            InitializeComponent();
            pickup = _pickup;
            // Starting coordinates for the first map centring, since loading saved addresses does
            // not touch deliveryAddress.
            deliveryAddress.Lat = "17.385044";
            deliveryAddress.Long = "78.486671";
            GetSavedAddress();

            // A place chosen in SearchPopup replaces the coordinates and address, then LoadContent
            // moves the map to it.
            MessagingCenter.Subscribe<SearchPopup, CustomerAddress>(this, "", (sender, selectedPlace) =>
            {
                deliveryAddress.Lat = selectedPlace.Lat.ToString();
                deliveryAddress.Long = selectedPlace.Long.ToString();
                deliveryAddress.Address = selectedPlace.Address;
                LoadContent();
            });
        }

        async void GetSavedAddress()
        {
            var loader = new Loader();
            await Navigation.PushPopupAsync(loader, true);
            try
            {
                // If the UserData property is absent this throws, and the catch below reports it
                // like any other failure.
                string customerdata = Application.Current.Properties["UserData"].ToString();
                Customer customer = JsonConvert.DeserializeObject<Customer>(customerdata);
                // The returned model only feeds the search popup opened from the address entry.
                ResponseObj<CustomerAddressModel> response = await service.GetCustomerAddressByCustomerId(customer.CustomerId);
                if (response.isSuccess)
                {
                    addressModel = response.Data;
                    LoadContent();
                }
                else
                {
                    await DisplayAlert("Alert !", response.Message, "Ok");
                }
            }
            catch (Exception ex)
            {
                // Failures are split: with no connection only a connectivity alert is shown,
                // otherwise the exception is sent as a crash report and its message is shown.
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
            // Runs after the try/catch, so the loader popup is removed on success and on a caught
            // failure.
            await Navigation.RemovePopupPageAsync(loader, true);
        }

        async void LoadContent()
        {
            var loader = new Loader();
            await Navigation.PushPopupAsync(loader, true);
            try
            {

                map.MoveToRegion(MapSpan.FromCenterAndRadius(new Position(Convert.ToDouble(deliveryAddress.Lat), Convert.ToDouble(deliveryAddress.Long)), Distance.FromMiles(0.1)), true);
                // LoadContent runs again for each search selection, so the handler is removed
                // before it is added, as PackageDetailsPage does.
                map.CameraIdled -= Map_CameraIdled;
                map.CameraIdled += Map_CameraIdled;
                map.MyLocationEnabled = true;
                // Cleared here because the camera idle after this move refills it from the
                // geocoded centre.
                addressEntry.Text = "";
            }
            catch (Exception ex)
            {
                if(!service.InternetStatus())
                {
                    await DisplayAlert("Alert !", "Please Check Internet Connectivity", "Ok");
                }
                else
                {
                    await service.PushCrashReport(ex);
                    await DisplayAlert("Alert !", ex.Message, "Ok"); 
                }
            }
            await Navigation.RemovePopupPageAsync(loader, true);
        }
        private void AddressEntry_Focused(object sender, FocusEventArgs e)
        {
            // Opens the search popup with the saved addresses so the user can pick one or search
            // for a place.
            Navigation.PushPopupAsync(new SearchPopup(addressModel), true);


        }

        private async void Map_CameraIdled(object sender, CameraIdledEventArgs e)
        {
            if (firstCameraIdlePassed)
            {
                try
                {
                    HttpClient httpClient = new HttpClient();
                    // Coordinates are written with the invariant culture so the query always uses
                    // a dot as decimal separator, whatever the device culture.
                    string url = service.mapsUrl + "maps/api/geocode/json?latlng=" + e.Position.Target.Latitude.ToString(CultureInfo.InvariantCulture) + "," + e.Position.Target.Longitude.ToString(CultureInfo.InvariantCulture) + "&key=" + service.apikey;
                    var getLocationsResponse = await httpClient.GetAsync(url);
                    if (getLocationsResponse.IsSuccessStatusCode)
                    {
                        var result = await getLocationsResponse.Content.ReadAsStringAsync();
                        LocationModel.RootObject placeobj = JsonConvert.DeserializeObject<LocationModel.RootObject>(result);
                        LocationModel.Result finalAddr = placeobj.results?.FirstOrDefault();
                        // Only addresses whose formatted text contains Hyderabad are accepted;
                        // otherwise an alert is shown and deliveryAddress keeps its previous
                        // values.
                        if (!finalAddr.formatted_address.Contains("Hyderabad"))
                        {
                            await DisplayAlert("Sorry", "Currently Delivery Service available in Hyderabad Only", "Ok");
                            return;
                        }
                        // A second lookup by place_id supplies the formatted address that is
                        // stored and shown.
                        var place = await SearchModel.Places.GetPlace(finalAddr.place_id, service.apikey, null);

                        // The map centre, not the geocoded point, becomes the stored location,
                        // written with the current culture so LoadContent can parse it back.
                        deliveryAddress.Lat = e.Position.Target.Latitude.ToString();
                        deliveryAddress.Long = e.Position.Target.Longitude.ToString();
                        deliveryAddress.Address = place.FormattedAddress;
                        addressEntry.Text = deliveryAddress.Address;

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
            else
            {
                firstCameraIdlePassed = true;
            }
        }

        async void BtnSubmit_Clicked(object sender, EventArgs e)
        {
            try
            {
                // The entry text wins over any address set by search or geocoding, so a user edit
                // is kept.
                deliveryAddress.Address = addressEntry.Text;
                deliveryAddress.Building_Flat_No = delveryHouse.Text;
                deliveryAddress.LandMark = deliveryLandmark.Text;
                deliveryAddress.Mobile = deliveryMobile.Text;

                // Length is checked first and digits second: "98765 4321" has 10 characters and
                // passes here, but the regex below rejects it for the space.
                if (deliveryAddress.Mobile == null || deliveryAddress.Mobile == "" || deliveryAddress.Mobile.Count() != 10)
                {
                    await DisplayAlert("Alert", "Mobile Number is Incorrect", "Ok");
                    return;
                }
                // An empty address blocks navigation even when a valid mobile number was given.
                if (deliveryAddress.Address == null || deliveryAddress.Address == "")
                {
                    await DisplayAlert("Alert", "Delivery Address is Mandatory", "Ok");
                    return;
                }
                if (!Regex.IsMatch(deliveryAddress.Mobile, @"^\d+$"))
                {
                    await DisplayAlert("Alert", "Mobile Number is Incorrect", "Ok");
                    return;
                }
                await Navigation.PushAsync(new OrderSummaryPage(pickup, deliveryAddress));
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
            Navigation.PopAsync();
        }
        /// <summary>
        /// Wraps a view in a white, borderless-shadow frame with a light border, 3 corner radius
        /// and 8 padding.
        /// </summary>
        Frame stackFram(View content)
        {
            Frame stkfram = new Frame
            {
                CornerRadius = 3,
                BackgroundColor = Color.White,
                Content = content,
                HasShadow=false,
                BorderColor=Color.FromHex("#efefef"),
                Padding = 8
            };
            return stkfram;
        }
        private void Entry_Focused(object sender, FocusEventArgs e)
        {
            Navigation.PushPopupAsync(new SearchPopup(addressModel), true);
        }

        /// <summary>
        /// Returning true marks the back press as handled, so only the PopAsync call above closes
        /// the page.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            Navigation.PopAsync();
            return true;
        }

        private void TapGestureRecognizer_Tapped(object sender, EventArgs e)
        {
        }
    }
}
