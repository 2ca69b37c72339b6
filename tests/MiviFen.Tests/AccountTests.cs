/*
 * Tests that drive the app through a Harness. Each Run takes a text command (tap, type, answer,
 * gps) and returns the resulting screen as text, which the assertions search for page headers,
 * ALERT lines and popups. Tests also read and edit t.Store, the data the app's server answers
 * from, and read t.Phone.App.Properties, where the app keeps the logged-in user under "UserData"
 * and the geocoded place under "UserLocation". Every test builds its own Harness in a using
 * declaration, so it is disposed when the test ends, and Restart stands for the app going to sleep
 * and starting again.
 */
using System.Globalization;
using System.Linq;
using Xunit;

namespace MiviFen.Tests
{
    // Start and version check, log in, sign up, profile and log out.
    public class AccountTests
    {
        /// <summary>
        /// A ten-digit number that no seeded customer has, so sign-up accepts it; Harness.Mobile is
        /// already registered and is refused.
        /// </summary>
        const string NewMobile = "9123456789";

        /// <summary>
        /// The "UserData" property exists only while a user is logged in, so its presence is what
        /// these tests treat as the app remembering a user.
        /// </summary>
        static bool StoresUser(Harness t) => t.Phone.App.Properties.ContainsKey("UserData");

        /// <summary>
        /// Only the mobile number is typed. The OTP is read from the store's Otps entry for that
        /// number, which exists only after Get Otp, so the order of these steps matters. Returns
        /// the screen shown after Submit.
        /// </summary>
        static string SignUp(Harness t)
        {
            t.Run("tap Sign Up");
            t.Run("type \"Mobile Number\" " + NewMobile);
            t.Run("tap Get Otp");
            t.Run("type Otp " + t.Store.Otps[NewMobile].Otp);
            return t.Run("tap Submit");
        }

        [Fact]
        public void StartOpensLoginWithoutAStoredUserAndHomeWithOne()
        {
            using var t = new Harness();
            var screen = t.Phone.Screen();
            Assert.StartsWith("== LoginPage ==", screen);
            Assert.DoesNotContain("ALERT", screen);
            // Logging in is not checked here; the only check is which page the restart opens.
            t.Run("type usernameTxt " + Harness.Mobile);
            t.Run("tap Login");
            // The app goes to sleep (saving its properties) and starts again on the stored user.
            screen = t.Restart();
            Assert.StartsWith("== HomePage ==", screen);
            Assert.DoesNotContain("ALERT", screen);
            Assert.DoesNotContain("popup Loader", screen);
        }

        [Fact]
        public void AnotherServerVersionPromptsAndYesOpensItsUrl()
        {
            using var t = new Harness();
            // Giving the Android row a LatestVersion of 2.0 makes the server report a version the
            // app does not have, so the restart meets the update prompt.
            var version = t.Store.AppVersions.First(a => a.Platform == "Android");
            version.LatestVersion = "2.0";
            var screen = t.Restart();
            Assert.Contains("ALERT \"Alert!\": Please Update new Version 2.0 [Yes] [No]", screen);
            // At start No only closes the prompt and the loader.
            screen = t.Run("answer No");
            Assert.DoesNotContain("ALERT", screen);
            Assert.DoesNotContain("popup Loader", screen);
            t.Run("type usernameTxt " + Harness.Mobile);
            screen = t.Run("tap Login");
            // HomePage checks again on appearing, and asks again after No.
            Assert.Contains("Please Update new Version 2.0", screen);
            screen = t.Run("answer No");
            Assert.Contains("Please Update new Version 2.0", screen);
            screen = t.Run("answer Yes");
            Assert.Contains("opened: " + version.URL, screen);
            Assert.DoesNotContain("ALERT", screen);
        }

        [Fact]
        public void LoginWithTheSeededNumberOpensHomeAndStoresTheUser()
        {
            using var t = new Harness();
            t.Run("type usernameTxt " + Harness.Mobile);
            var screen = t.Run("tap Login");
            Assert.StartsWith("== HomePage ==", screen);
            Assert.DoesNotContain("ALERT", screen);
            // UserData holds the user as JSON text, so the stored number is found as a "MobileNo"
            // field.
            Assert.Contains("\"MobileNo\":\"" + Harness.Mobile + "\"", (string)t.Phone.App.Properties["UserData"]);
            // Logging in also sends the phone's device token, which the server writes to that
            // customer's DeviceID.
            Assert.Equal("standin-device-token", t.Store.Customers.Single(c => c.MobileNo == Harness.Mobile).DeviceID);
        }

        [Fact]
        public void LoginWithAnUnknownNumberShowsTheServersMessage()
        {
            using var t = new Harness();
            // No seeded customer has this number.
            t.Run("type usernameTxt 9000000001");
            var screen = t.Run("tap Login");
            Assert.Contains("ALERT \"Alert !\": Mobile number not registered, please sign up [Ok]", screen);
            screen = t.Run("answer Ok");
            Assert.StartsWith("== LoginPage ==", screen);
            Assert.DoesNotContain("popup Loader", screen);
            // A refused login leaves nothing stored, so the next start would still open LoginPage.
            Assert.False(StoresUser(t));
        }

        [Fact]
        public void SignUpWithTheOtpOpensHomeWithTheWalletPopupAndTheNewNumberLogsIn()
        {
            using var t = new Harness();
            t.Run("tap Sign Up");
            t.Run("type Name Asha");
            t.Run("type \"Mobile Number\" " + NewMobile);
            t.Run("type Referral MFRAVI10");
            var screen = t.Run("tap Get Otp");
            // After Get Otp the number entry shows the typed number and is disabled, and an Otp
            // entry appears below it.
            Assert.Contains("Entry text=\"" + NewMobile + "\" placeholder=\"\" (disabled)", screen);
            Assert.Contains("placeholder=\"    Otp    \"", screen);
            t.Run("type Otp " + t.Store.Otps[NewMobile].Otp);
            screen = t.Run("tap Submit");
            Assert.StartsWith("== HomePage ==", screen);
            Assert.Contains("== popup WalletAdd ==", screen);
            Assert.Contains("You have got Rs 10 in your Wallet", screen);
            Assert.DoesNotContain("popup Loader", screen);
            // The name and the referral code typed before the OTP reached the server.
            var customer = t.Store.Customers.Single(c => c.MobileNo == NewMobile);
            Assert.Equal("Asha", customer.Name);
            // The referral code MFRAVI10 is recorded as ReferredBy 1 on the new customer.
            Assert.Equal(1, customer.ReferredBy);
            // Tapping the popup's text closes it.
            screen = t.Run("tap You have got");
            Assert.DoesNotContain("popup", screen);
            // Logging out and back in with the new number shows that the account exists on the
            // server, not only on the phone.
            t.Run("tap stkSetting");
            t.Run("tap Logout");
            t.Run("type usernameTxt " + NewMobile);
            screen = t.Run("tap Login");
            Assert.StartsWith("== HomePage ==", screen);
            Assert.Contains("\"Name\":\"Asha\"", (string)t.Phone.App.Properties["UserData"]);
        }

        [Fact]
        public void SignUpOpensHomeWithoutALocationWhenThePositionCannotBeHad()
        {
            using var t = new Harness();
            // With no position the sign-up still finishes, but no UserLocation property is
            // written.
            t.Run("gps none");
            Assert.StartsWith("== HomePage ==", SignUp(t));
            Assert.True(StoresUser(t));
            Assert.False(t.Phone.App.Properties.ContainsKey("UserLocation"));
        }

        [Fact]
        public void SignUpOnACommaDecimalPhoneStoresTheGeocodedLocation()
        {
            using var t = new Harness();
            var culture = CultureInfo.CurrentCulture;
            // German formats decimals with a comma. CurrentCulture belongs to the running thread,
            // so the finally block restores it before any other test can run on that thread.
            CultureInfo.CurrentCulture = new CultureInfo("de-DE");
            try
            {
                SignUp(t);
            }
            finally
            {
                CultureInfo.CurrentCulture = culture;
            }
            // The position is still geocoded to the expected address under a comma-decimal
            // culture.
            Assert.Contains("Koti, Sultan Bazar", (string)t.Phone.App.Properties["UserLocation"]);
        }

        [Fact]
        public void SignUpShowsTheServersMessageForARegisteredNumberAndAWrongOtp()
        {
            using var t = new Harness();
            t.Run("tap Sign Up");
            t.Run("type \"Mobile Number\" " + Harness.Mobile);
            var screen = t.Run("tap Get Otp");
            Assert.Contains("ALERT \"Alert !\": Mobile number already registered [Ok]", screen);
            screen = t.Run("answer Ok");
            Assert.Contains("Get Otp", screen);
            Assert.DoesNotContain("popup Loader", screen);
            // Nine digits fail the app's own length check. Its alert is titled "Alert", while the
            // server's messages come under "Alert !".
            t.Run("type \"Mobile Number\" 912345678");
            Assert.Contains("ALERT \"Alert\": Mobile Number is Incorrect [Ok]", t.Run("tap Get Otp"));
            t.Run("answer Ok");
            t.Run("type \"Mobile Number\" " + NewMobile);
            t.Run("tap Get Otp");
            // 0000 is not the OTP the store generated for NewMobile.
            t.Run("type Otp 0000");
            screen = t.Run("tap Submit");
            Assert.Contains("ALERT \"Alert !\": Invalid OTP [Ok]", screen);
            screen = t.Run("answer Ok");
            Assert.StartsWith("== SignUpPage ==", screen);
            Assert.DoesNotContain("popup", screen);
            Assert.False(StoresUser(t));
            // A wrong OTP creates no customer on the server.
            Assert.DoesNotContain(t.Store.Customers, c => c.MobileNo == NewMobile);
        }

        [Fact]
        public void ProfileShowsTheUserTermsOpenAndLogoutForgetsTheUserAcrossARestart()
        {
            // loggedIn: true starts the app on HomePage with the seeded user (Ravi Kumar,
            // Harness.Mobile) already stored.
            using var t = new Harness(loggedIn: true);
            var screen = t.Run("tap stkSetting");
            Assert.Contains("Label lblName \"Ravi Kumar\"", screen);
            Assert.Contains("Label lblMobile \"" + Harness.Mobile + "\"", screen);
            Assert.StartsWith("== TermsConditions", t.Run("tap Terms and Conditions"));
            // "<-" is the Terms page's own back button.
            t.Run("tap <-");
            screen = t.Run("tap Logout");
            Assert.StartsWith("== LoginPage ==", screen);
            Assert.False(StoresUser(t));
            // After logout a restart opens LoginPage again, so the stored user really was removed.
            Assert.StartsWith("== LoginPage ==", t.Restart());
        }
    }
}
