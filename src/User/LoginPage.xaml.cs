/*
 * Implements a login screen that signs a customer in by mobile number and then may capture their
 * location. The constructor reads the platform name and the Firebase push token, builds views in
 * code and starts a location-permission check. On submit, the number is checked for ten characters
 * and sent to the API service with the token and platform, and on success the customer is saved as
 * JSON under the "UserData" application property before moving to the home page. GetLocation reads
 * the `customer` field set by a successful login, reverse-geocodes the device position and stores
 * the address under "UserLocation".
 */
using System;
using System.Globalization;
using System.Linq;
using System.Net.Http;
using MiviFen.Custom;
using MiviFen.Models;
using MiviFen.Models.Entities;
using MiviFen.Popups;
using Newtonsoft.Json;
using Plugin.FirebasePushNotification;
using Plugin.Permissions;
using Plugin.Permissions.Abstractions;
using Rg.Plugins.Popup.Extensions;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MiviFen.User
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LoginPage : ContentPage
    {
        /// <summary>
        /// Set from the login response in BtnSubmit_Clicked; GetLocation reads its MobileNo, so
        /// that method depends on a successful login having run first.
        /// </summary>
        Customer customer;
        /// <summary>
        /// Firebase push token read once in the constructor and sent with every login attempt from
        /// this page.
        /// </summary>
        string token;
        string DeviceType;
        int CustomerAddressId;

        /// <summary>
        /// Shared by login, the internet check, crash reporting, and the maps base URL and key used
        /// for geocoding.
        /// </summary>
        ApiService service = new ApiService();
        public LoginPage()
        {
            InitializeComponent();

            // RuntimePlatform is, for example, "Android" or "iOS". This value is sent as the device
            // type on login.
            DeviceType = Device.RuntimePlatform;

            // The token is read before any login can happen, so whatever value the plugin holds at
            // construction time is the one sent to the server.
            token = CrossFirebasePushNotification.Current.Token;
            LoadContent();
            // The returned task is not awaited, so the constructor finishes while the location
            // alerts may still be pending.
            GetLocationPermission();

        }

        /// <summary>
        /// Returns true only on one path: location services are already on and permission is
        /// already granted when checked. Every other path returns false, even when the user accepts
        /// a permission request here, so callers get true only on a later call.
        /// </summary>
        async System.Threading.Tasks.Task<bool> GetLocationPermission()
        {
            bool response = false;
            // Platform-specific service resolved through DependencyService; it reports whether
            // device location services are switched on.
            bool status = DependencyService.Get<ICheckLocationEnabled>().CheckLocationEnabled();

            if (status == false)
            {
                bool status1 = await DisplayAlert("Location", "Please Turn On Location", "OK", "CANCEL");
                if (status1 == true)
                {
                    // Only Android can open location settings here; other platforms get an error
                    // alert and the method returns false.
                    if (Device.RuntimePlatform == "Android")
                    {
                        DependencyService.Get<ILocSettings>().OpenSettings();
                        // Permission is checked straight after opening settings without waiting
                        // for the user to come back, so this check sees the state from before any
                        // change made there.
                        var permissionStatus = await CrossPermissions.Current.CheckPermissionStatusAsync(Permission.Location);
                        if (permissionStatus != PermissionStatus.Granted)
                        {
                            try
                            {
                                await CrossPermissions.Current.RequestPermissionsAsync(Permission.Location);
                            }
                            catch (System.Threading.Tasks.TaskCanceledException)
                            {
                            }
                        }
                    }
                    else
                    {
                       await DisplayAlert("Alert!", "Platform Error ", "OK");
                    }
                }
                else
                {
                    await DisplayAlert("Alert", "Location is mandatory", "OK");
                }
            }
            else
            {
                var permissionStatus = await CrossPermissions.Current.CheckPermissionStatusAsync(Permission.Location);
                if (permissionStatus != PermissionStatus.Granted)
                {
                    try
                    {
                        await CrossPermissions.Current.RequestPermissionsAsync(Permission.Location);
                    }
                    catch (System.Threading.Tasks.TaskCanceledException)
                    {
                    }
                }
                else
                {
                    response = true;
                }
            }

            return response;

        }

        /// <summary>
        /// Builds views in code: a 150×150 logo, a numeric mobile-number entry and a "Sign Up"
        /// label that opens SignUpPage when tapped.
        /// </summary>
        void LoadContent()
        {

            var Logo = new Image
            {
                Source = "ezylogo.png",
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                HeightRequest = 150,
                WidthRequest=150,
                Margin=new Thickness(0,30,0,30),
            };
            var stack = new StackLayout
            {
                Children =
                {
                    Logo,
                }
            };

            var label = new Label()
            {
                Text = "Login",
                FontSize = 30,
                TextColor = Color.FromHex("#4BC25A"),
                FontAttributes = FontAttributes.Bold,
            };
            var usernameTxt = new MyEntry()
            {
                Placeholder = "Moblie Number",
                PlaceholderColor = Color.FromHex("#4BC25A"),
                TextColor = Color.FromHex("#4BC25A"),
                HorizontalTextAlignment = TextAlignment.Center,
               
                MaxLength = 10,
                Keyboard = Keyboard.Numeric
            };
            var otpTxt = new MyEntry()
            {
                Placeholder = "    Otp    ",
                HorizontalOptions = LayoutOptions.Center,
                PlaceholderColor = Color.FromHex("#4BC25A"),
                TextColor = Color.FromHex("#4BC25A"),
                HorizontalTextAlignment = TextAlignment.Center,
                Keyboard = Keyboard.Numeric,
                BackgroundColor = Color.Transparent
            };
            var btnSubmit = new Button()
            {
                Text = "   Submit  ",
                TextColor = Color.White,
                HorizontalOptions = LayoutOptions.Center,
                CornerRadius = 4,
                BackgroundColor = Color.FromHex("#4BC25A"),
                HeightRequest = 35,
                FontSize= 12
            };
            btnSubmit.Clicked += BtnSubmit_Clicked;
            TapGestureRecognizer tapSignUp = new TapGestureRecognizer();
            tapSignUp.Tapped += TapSignUp_Tapped;
            var SignUp = new Label()
            {
                Text = "Sign Up",
                FontSize=25,
                TextColor = Color.FromHex("#4BC25A"),
                 HorizontalOptions=LayoutOptions.Center,
                 Margin=new Thickness(0,30,0,0),
                
            };

            SignUp.GestureRecognizers.Add(tapSignUp);
            var stack2 = new StackLayout
            {

                   
                Spacing = 30,
                Margin = new Thickness(0, 30, 0, 30),
              
                
                Children =
                {
                    usernameTxt,
                    SignUp
                }
            };
            // Two star rows split the height 3:7; for example, on a 1000-unit-tall grid the logo
            // row gets 300 and the form row gets 700.
            var grid = new Grid
            {
                RowDefinitions =
                {
                    new RowDefinition { Height = new GridLength(3, GridUnitType.Star) },
                    new RowDefinition { Height = new GridLength(7, GridUnitType.Star) },
                   
                },
               
            };

            grid.Children.Add(Logo, 0, 0);
            grid.Children.Add(stack2, 0, 1);
        }

        void TapSignUp_Tapped(object sender, EventArgs e)
        {
            Navigation.PushAsync(new SignUpPage());
        }
        /// <summary>
        /// Shows a Loader popup for the whole call. Each path, including the early validation
        /// return and the exception handlers, removes the popup exactly once.
        /// </summary>
        async void BtnSubmit_Clicked(object sender, EventArgs e)
        {
          
            Loader loader = new Loader();

            await Navigation.PushPopupAsync(loader);

            try
            {
                // Reads `usernameTxt`, a field of this partial class, not the local entry of the
                // same name built in LoadContent.
                var mobile = usernameTxt.Text;

                // Count() is LINQ over the string's characters, so any ten characters pass, for
                // example "12345abcde"; only null, empty or other lengths are rejected.
                if (mobile == null || mobile == "" || mobile.Count() != 10)
                {
                    await DisplayAlert("Alert", "Mobile Number is Incorrect", "Ok");
                    await Navigation.RemovePopupPageAsync(loader);
                    return;
                }
                ResponseObj<Customer> response = await service.CustomerLogin(mobile,token,DeviceType);

                if (response.isSuccess)
                {
                    customer = response.Data;

                    // The whole Customer is serialized; the key is overwritten when it exists so a
                    // repeat login replaces the stored user.
                    var userdata = JsonConvert.SerializeObject(customer);
                    if (Application.Current.Properties.ContainsKey("UserData"))
                    {
                        Application.Current.Properties["UserData"] = userdata;
                    }
                    else
                        Application.Current.Properties.Add("UserData", userdata);
                    // HomePage is pushed before the loader is removed, so the popup stays up until
                    // the navigation awaits complete.
                    await Navigation.PushAsync(new HomePage());

                }
                else
                {
                    await DisplayAlert("Alert !", response.Message, "Ok");

                }

            }
            catch (Exception ex)
            {
                // A failure with no connectivity shows a connectivity message and is not reported;
                // otherwise the exception is sent as a crash report and its message shown.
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

        /// <summary>
        /// Runs only when no "UserLocation" is stored yet, so a saved location is never refreshed
        /// by this method.
        /// </summary>
        async System.Threading.Tasks.Task GetLocation()
        {
            if (!Application.Current.Properties.ContainsKey("UserLocation"))
            {

          
                try
                {
                    bool response = await GetLocationPermission();

                    if (response)
                    {
                        // Medium accuracy with a 10-second timeout. The cancellation source is
                        // never cancelled, so only the timeout limits the wait.
                        var request = new GeolocationRequest(GeolocationAccuracy.Medium, TimeSpan.FromSeconds(10));
                        var cancellationTokenSource = new System.Threading.CancellationTokenSource();
                        Location location = await Geolocation.GetLocationAsync(request, cancellationTokenSource.Token);

                        HttpClient client = new HttpClient();

                        // Invariant culture keeps '.' as the decimal separator, for example
                        // "12.97,77.59" rather than "12,97,77,59" under a comma-decimal locale.
                        var url = service.mapsUrl + "maps/api/geocode/json?latlng=" + location.Latitude.ToString(CultureInfo.InvariantCulture) + "," + location.Longitude.ToString(CultureInfo.InvariantCulture) + "&key=" + service.apikey;

                        var response1 = await client.GetAsync(url);

                        if (response1.IsSuccessStatusCode)
                        {
                            var result = await response1.Content.ReadAsStringAsync();

                            var obj = JsonConvert.DeserializeObject<Models.LocationModel.RootObject>(result);

                            // Only the first geocoding result is used; its place_id is looked up
                            // again to get the coordinates stored below.
                            Models.LocationModel.Result results = obj.results?.FirstOrDefault();
                            var place = await SearchModel.Places.GetPlace(results.place_id, service.apikey);

                            // Lat and Long come from the place lookup, not the raw GPS fix, while
                            // Address is the geocoder's formatted text.
                            var ad = new CustomerAddress
                            {
                                Lat = place.Latitude.ToString(),
                                Long = place.Longitude.ToString(),
                                Address = results.formatted_address,
                                Mobile = customer.MobileNo,
                                CustomerAddressId = CustomerAddressId
                            };

                            var userdata = JsonConvert.SerializeObject(ad);
                            // The same overwrite-or-add pattern as for "UserData".
                            if (Application.Current.Properties.ContainsKey("UserLocation"))
                            {
                                Application.Current.Properties["UserLocation"] = userdata;
                            }
                            else
                                Application.Current.Properties.Add("UserLocation", userdata);


                        }

                    }
                    else
                    {
                        // Called again without awaiting, so GetLocation returns without a location
                        // and a later call is needed after permission is granted.
                        GetLocationPermission();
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

        }

        /// <summary>
        /// Returning true tells Xamarin.Forms the back press was handled, so the hardware back
        /// button does not leave this page.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {

            return true;
        }
        void Button_Clicked(object sender, EventArgs e)
        {
            
        }
    }
}
