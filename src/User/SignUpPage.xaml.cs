/*
 * Runs a two-step mobile sign-up screen built entirely in code. LoadContent draws either the
 * name/mobile/referral form or the OTP form, chosen by isOtpSent. BtnOtp_Clicked reads the first
 * form and calls service.VerifyMobileNo; when that succeeds it sets isOtpSent and redraws.
 * BtnSubmit_Clicked then sends the saved name, number and referral code with the typed OTP to
 * CreateCustomer. A created customer is stored as JSON in Application.Current.Properties, and,
 * when location is on and already permitted, a reverse-geocoded address is stored with it before
 * the home page opens. Both handlers find their entries by child position in MainStack, so the
 * child order in LoadContent must stay as it is.
 */
using System;
using System.Globalization;
using System.Linq;
using MiviFen.Custom;
using MiviFen.Popups;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using MiviFen.Models;
using Plugin.FirebasePushNotification;
using Rg.Plugins.Popup.Extensions;
using Newtonsoft.Json;
using System.Threading.Tasks;
using System.Net.Http;
using Plugin.Geolocator;
using Plugin.Permissions;
using Plugin.Permissions.Abstractions;
using MiviFen.Models.Entities;
using MiviFen.SearchModel;
using Plugin.Connectivity;
using Rg.Plugins.Popup.Services;

namespace MiviFen.User
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SignUpPage : ContentPage
    {
        private const string url = "http://203.0.113.10:9696/api/";
        ApiService service = new ApiService();
        /// <summary>
        /// Chooses which form LoadContent draws: false for the details form, true for the OTP form.
        /// </summary>
        bool isOtpSent;
        /// <summary>
        /// The mobile number, name and referral code are copied into fields when the OTP is
        /// requested, because redrawing the page discards the entries that held them.
        /// </summary>
        private string mobileNo;
        private string name;
        private string referalCode;
        /// <summary>
        /// Set only after CreateCustomer succeeds; GetLocation reads its MobileNo, so GetLocation
        /// must run after this is assigned.
        /// </summary>
        Customer customer;
        public SignUpPage()
        {
            InitializeComponent();
            isOtpSent = false;
            LoadContent();
        }

        //Design Elements
        void LoadContent()
        {
            // Clearing first makes each call replace the whole form rather than append a second
            // copy.
            MainStack.Children.Clear();

            var logo = new Image
            {
                Source = "ezylogo.png",
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                HeightRequest = 150,
                WidthRequest = 150,
                Margin = new Thickness(0, 20, 0, 20)
            };

            var stackmain = new StackLayout();
            stackmain.Children.Add(logo);
            var label = new Label
            {
                Text = "Sign Up",
                FontSize = 30,
                TextColor = Color.FromHex("#4BC25A"),
                FontAttributes = FontAttributes.Bold
            };
            var mobile = new MyEntry
            {
                PlaceholderColor = Color.FromHex("#4BC25A"),
                TextColor = Color.FromHex("#4BC25A"),
                HorizontalTextAlignment = TextAlignment.Center,
                MaxLength = 10,
                Keyboard = Keyboard.Numeric
            };
            var nameEntry = new MyEntry
            {
                Placeholder = " Name (Optional)",
                TextColor = Color.FromHex("#4BC25A"),
                HorizontalTextAlignment = TextAlignment.Center
            };
            var referal = new MyEntry
            {
                Placeholder = " Referral Code (Optional)",
                TextColor = Color.FromHex("#4BC25A"),
                HorizontalTextAlignment = TextAlignment.Center
            };
            var Otp = new MyEntry
            {
                Placeholder = "    Otp    ",
                PlaceholderColor = Color.FromHex("#4BC25A"),
                TextColor = Color.FromHex("#4BC25A"),
                HorizontalTextAlignment = TextAlignment.Center,
                HorizontalOptions = LayoutOptions.Center,
                MaxLength = 4,
                Keyboard = Keyboard.Numeric,
                BackgroundColor = Color.Transparent
            };
            var btnOtp = new Button
            {
                Text = "   Get Otp  ",
                TextColor = Color.White,
                HorizontalOptions = LayoutOptions.Center,
                CornerRadius = 4,
                BackgroundColor = Color.FromHex("#4BC25A"),
                HeightRequest = 35,
                FontSize = 12
            };
            btnOtp.Clicked += BtnOtp_Clicked;
            var btn = new Button
            {
                Text = "   Submit  ",
                TextColor = Color.White,
                HorizontalOptions = LayoutOptions.Center,
                CornerRadius = 4,
                BackgroundColor = Color.FromHex("#4BC25A"),
                HeightRequest = 35,
                FontSize = 12
            };
            btn.Clicked += BtnSubmit_Clicked;

            var stack = new StackLayout
            {
                Spacing = 30,
                Margin = new Thickness(0, 30, 0, 30)
            };
            stack.Children.Add(label);
            // The order of children fixes the indexes the click handlers use. In the OTP form they
            // are label 0, mobile 1, Otp 2, Submit 3; in the details form they are label 0, name
            // 1, mobile 2, referral 3, Get Otp 4.
            if (isOtpSent)
            {
                stack.Children.Add(mobile);
                stack.Children.Add(Otp);
                stack.Children.Add(btn);
                // The number shown here is the one captured in BtnOtp_Clicked. It is disabled so
                // the OTP is submitted against that same number.
                mobile.Text = mobileNo;
                mobile.IsEnabled = false;
            }
            else
            {
                stack.Children.Add(nameEntry);
                stack.Children.Add(mobile);
                stack.Children.Add(referal);
                stack.Children.Add(btnOtp);
                mobile.Placeholder = "Mobile Number";
            }


            var Gd = new Grid
            {
                RowDefinitions = {
                    new RowDefinition { Height = new GridLength(3, GridUnitType.Star)},
                    new RowDefinition { Height = new GridLength(7, GridUnitType.Star)}
                        }
            };

            Gd.Children.Add(logo, 0, 0);
            Gd.Children.Add(stack, 0, 1);

            // The logo goes first, so MainStack.Children[1] is the form stack the handlers read
            // from.
            MainStack.Children.Add(logo);
            MainStack.Children.Add(stack);
        }

        /// <summary>
        /// Returns true only when location services are on and permission is already granted. Every
        /// path that shows an alert, opens settings or requests permission returns false, even if
        /// the user then grants it.
        /// </summary>
        async Task<bool> GetLocationPermission()
        {
            bool response = false;
            if (!DependencyService.Get<ICheckLocationEnabled>().CheckLocationEnabled())
            {
                if (await DisplayAlert("Location", "Please Turn On Location", "OK", "CANCEL"))
                {
                    if (Device.RuntimePlatform == "Android")
                    {
                        // On Android the user is sent to the location settings, and permission is
                        // requested if it is not yet granted; the result of that request is not
                        // used.
                        DependencyService.Get<ILocSettings>().OpenSettings();
                        if (await CrossPermissions.Current.CheckPermissionStatusAsync(Permission.Location) != PermissionStatus.Granted)
                        {
                            try
                            {
                                // A cancelled permission request is swallowed so the sign-up flow
                                // continues, and the method returns false.
                                await CrossPermissions.Current.RequestPermissionsAsync(Permission.Location);
                            }
                            catch (TaskCanceledException)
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
                if (await CrossPermissions.Current.CheckPermissionStatusAsync(Permission.Location) != PermissionStatus.Granted)
                {
                    try
                    {
                        await CrossPermissions.Current.RequestPermissionsAsync(Permission.Location);
                    }
                    catch (TaskCanceledException)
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

        private async void BtnOtp_Clicked(object sender, EventArgs e)
        {
            // The loader popup stays up for the whole request and is removed on every exit,
            // including the early return.
            var loader = new Loader();
            await Navigation.PushPopupAsync(loader);
            try
            {
                // These indexes match the details form: children 1, 2 and 3 of the form stack are
                // the name, mobile and referral entries.
                name = ((MainStack.Children[1] as StackLayout).Children[1] as MyEntry).Text;
                mobileNo = ((MainStack.Children[1] as StackLayout).Children[2] as MyEntry).Text;
                referalCode = ((MainStack.Children[1] as StackLayout).Children[3] as MyEntry).Text;
                // MaxLength already caps input at 10 characters, so this check rejects short or
                // empty input. For example, "98765" has 5 characters, shows the alert and returns
                // without calling the service.
                if (mobileNo == null || mobileNo == "" || mobileNo.Count() != 10)
                {
                    await DisplayAlert("Alert", "Mobile Number is Incorrect", "Ok");
                    // The loader is removed here because this return skips the removal at the end
                    // of the method.
                    await Navigation.RemovePopupPageAsync(loader);
                    return;
                }
                var data = await service.VerifyMobileNo(mobileNo, name);

                if (data.isSuccess)
                {
                    isOtpSent = true;
                    // Redrawing switches to the OTP form; the values just read survive only in the
                    // fields.
                    LoadContent();
                }
                else
                {
                    await DisplayAlert("Alert !", data.Message, "Ok");
                }
            }
            catch (Exception ex)
            {
                // When the device is offline it shows a connectivity message and sends no crash
                // report; any other exception is reported and its message shown.
                if (!service.InternetStatus())
                {
                    await DisplayAlert("Alert !", "Please Check Internet Connectivity", "Ok");
                }else
                {
                    await service.PushCrashReport(ex);
                    await DisplayAlert("Alert !", ex.Message, "Ok");
                }
            }
            await Navigation.RemovePopupPageAsync(loader);
        }

        private async void BtnSubmit_Clicked(object sender, EventArgs e)
        {
            var loader = new Loader();
            await Navigation.PushPopupAsync(loader);
            try
            {
                var customerObj = new CustomerRegisterModel();
                customerObj.MobileNo = mobileNo;
                customerObj.Name = name;
                // Index 2 is the OTP entry in the OTP form, not the mobile entry that index 2
                // reads in the details form.
                customerObj.Otp = ((MainStack.Children[1] as StackLayout).Children[2]as MyEntry).Text;
                customerObj.ReferalCode = referalCode;
                // The Firebase push token and the platform name are sent with the registration.
                customerObj.DeviceID = CrossFirebasePushNotification.Current.Token;
                customerObj.DeviceType = Device.RuntimePlatform;
                ResponseObj<Customer> response = await service.CreateCustomer(customerObj);
                if (response.isSuccess)
                {
                    customer = response.Data;
                    var serialize = JsonConvert.SerializeObject(customer);
                    // Clearing first removes any stored properties, such as an earlier
                    // "UserLocation", before the new user's data is written.
                    Application.Current.Properties.Clear();
                    Application.Current.Properties.Add("UserData", serialize);
                    // The location is looked up only when permission already exists. Otherwise, or
                    // when the lookup fails, the home screen opens without a stored "UserLocation".
                    if (await GetLocationPermission())
                    {
                        try
                        {
                            await GetLocation();
                        }
                        catch (Exception)
                        {
                        }
                    }
                    // The wallet popup is pushed without awaiting, so the home page push begins at
                    // once.
                    _ = Navigation.PushPopupAsync(new WalletAdd());
                    await Navigation.PushAsync(new HomePage());
                }
                else
                {
                    await DisplayAlert("Alert !", response.Message, "Ok");
                }
            }catch(Exception ex)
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
            // The loader is removed after navigation or any alert, whichever path ran.
            await Navigation.RemovePopupPageAsync(loader);
        }

        async Task GetLocation()
        {
            // Permission is checked again, so this method does nothing when it is called without
            // permission.
            if (await CrossPermissions.Current.CheckPermissionStatusAsync(Permission.Location) == PermissionStatus.Granted)
            {
                var position = await Plugin.Geolocator.CrossGeolocator.Current.GetPositionAsync();
                var client = new HttpClient();
                // Coordinates are formatted with the invariant culture so the decimal point is
                // always '.'. A culture that writes 12,97 would clash with the comma that
                // separates latitude from longitude.
                var Url = service.mapsUrl + "maps/api/geocode/json" +
                    "?latlng=" + position.Latitude.ToString(CultureInfo.InvariantCulture) + "," + position.Longitude.ToString(CultureInfo.InvariantCulture) +
                    "&key=" + service.apikey;
                var response = await client.GetAsync(Url);
                // A non-success status stores nothing, and no exception is raised.
                if (response.IsSuccessStatusCode)
                {
                    string json = await response.Content.ReadAsStringAsync();
                    var deserialize = JsonConvert.DeserializeObject<LocationModel.RootObject>(json);
                    // Only the first geocode result is used. A null or empty results list returns
                    // without storing a location.
                    var firstLocation = deserialize.results?.FirstOrDefault();
                    if (firstLocation == null)
                    {
                        return;
                    }
                    // The coordinates stored come from the place lookup by place_id, not from the
                    // device position. The address text comes from the geocode result.
                    var place = await Places.GetPlace(firstLocation.place_id, service.apikey);

                    var userLocation = new CustomerAddress
                    {
                        Lat = place.Latitude.ToString(),
                        Long = place.Longitude.ToString(),
                        Address = firstLocation.formatted_address,
                        Mobile = customer.MobileNo
                    };
                    var serializedLocation = JsonConvert.SerializeObject(userLocation);
                    // Add is safe only because BtnSubmit_Clicked cleared the properties just
                    // before this call.
                    Application.Current.Properties.Add("UserLocation", serializedLocation);
                }
            }
        }

        void ImageButton_Clicked(System.Object sender, System.EventArgs e)
        {
            Navigation.PopAsync();
        }

        protected override bool OnBackButtonPressed()
        {
            // Returning true marks the hardware back press as handled, so it does not leave this
            // page.
            return true;
        }
    }
}
