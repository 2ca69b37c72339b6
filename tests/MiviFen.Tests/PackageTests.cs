/*
 * Drives the package-delivery flow through a Harness. Each text command (tap, type, map, answer,
 * location, gps) returns screen text, and the tests assert on that text and on the orders kept in
 * t.Store. Every test starts its own logged-in Harness and disposes it, so nothing carries over
 * between tests. Point fills one stop and Book chains two Points and a confirm, leaving exactly
 * one stored order on PaymentPage. The later tests build on that order to check coupons, the
 * wallet, cancelling and each way of paying.
 */
using System.Linq;
using Xamarin.Forms;
using Xunit;

namespace MiviFen.Tests
{
    // Book a package, pay for it, pay online.
    public class PackageTests
    {
        /// <summary>
        /// Latitude,longitude text for the map command. The first two points map to Hyderabad
        /// addresses, and Bengaluru falls outside the service area and raises the Hyderabad-only
        /// alert.
        /// </summary>
        const string Abids = "17.3930,78.4740", Charminar = "17.3616,78.4747", Bengaluru = "12.9756,77.6050";

        // Opens the map of a block (StyleId "0" pick-up, "1" drop), pans it and submits a mobile.
        static string Point(Harness t, string block, string at, string mobile)
        {
            // The block is tapped first so that the map and the mobile field belong to that stop.
            // Submit returns the package page with that stop's address and mobile filled in, and
            // callers assert on that text.
            t.Run("tap " + block);
            t.Run("map " + at);
            t.Run("type txtDMobile " + mobile);
            return t.Run("tap Submit");
        }

        // From HomePage to PaymentPage: Abids to Charminar (3.5 km: Rs 55 - 66).
        static string Book(Harness t)
        {
            t.Run("tap packageIcon.png");
            // Pick-up is filled before drop, and the stored order records the first mobile as
            // FromNumber and the second as ToNumber.
            Point(t, "0", Abids, "9000011111");
            Point(t, "1", Charminar, "9000022222");
            return t.Run("tap CONFIRM BOOKING");
        }

        /// <summary>
        /// The named element is cast to Label, so a missing name or another control type throws.
        /// This reads the text colour, which the screen text does not carry.
        /// </summary>
        static Color ColorOf(Harness t, string label) => ((Label)t.Phone.CurrentPage.FindByName(label)).TextColor;

        [Fact]
        public void BookingAPackageStoresTheLocationAndShowsTheDistancePriceOnPaymentPage()
        {
            using var t = new Harness(loggedIn: true);
            // No location is stored until the package button is tapped, and that tap writes
            // UserLocation as a Koti address separate from either stop chosen below.
            Assert.False(t.Phone.App.Properties.ContainsKey("UserLocation"));
            var screen = t.Run("tap packageIcon.png");
            Assert.Contains("== PackageDetailsPage", screen);
            Assert.Contains("Koti, Sultan Bazar, Hyderabad", t.Phone.App.Properties["UserLocation"].ToString());
            screen = Point(t, "0", Abids, "9000011111");
            Assert.Contains("address0 \"Abids Road, Abids, Hyderabad, Telangana 500001, India\"", screen);
            Assert.Contains("mobile0 \"9000011111\"", screen);
            // The drop is set by address search rather than panning. This checks that picking a
            // suggestion recentres the map on its coordinates, written with six decimals in the
            // screen text.
            t.Run("tap 1");
            t.Run("tap Select Address");
            t.Run("type search_bar Charminar");
            screen = t.Run("tap Charminar");
            Assert.Contains("centre=17.361600,78.474700", screen);
            t.Run("type txtDMobile 9000022222");
            screen = t.Run("tap Submit");
            Assert.Contains("address1 \"Charminar, Ghansi Bazaar, Hyderabad, Telangana 500002, India\"", screen);
            screen = t.Run("tap CONFIRM BOOKING");
            Assert.Contains("== PaymentPage", screen);
            // The 3.5 km trip is quoted as a range, and the online button quotes only its lower
            // bound, 55.
            Assert.Contains("lblPrice \"Rs 55 - 66\"", screen);
            Assert.Contains("Pay Now Online ₹ 55", screen);
            // Single also proves that confirming created exactly one order.
            var o = t.Store.Orders.Single();
            Assert.Equal(("9000011111", "9000022222", 55.0, 66.0), (o.FromNumber, o.ToNumber, o.MinPrice, o.MaxPrice));
        }

        [Fact]
        public void PackageButtonWithLocationOffAsksForItAndStaysHome()
        {
            using var t = new Harness(loggedIn: true);
            t.Run("location off");
            var screen = t.Run("tap packageIcon.png");
            Assert.Contains("Please Turn On Location with High Accuracy", screen);
            Assert.Contains("Location is mandatory", t.Run("answer CANCEL"));
            // The refusal asks once more, and the button does not navigate.
            Assert.Contains("Please Turn On Location with High Accuracy", t.Run("answer OK"));
            t.Run("answer CANCEL");
            screen = t.Run("answer OK");
            // The first line of the screen text is the page header, so this shows the button
            // stayed on HomePage once the second refusal was answered.
            Assert.Equal("== HomePage ==", screen.Split('\n')[0]);
            Assert.DoesNotContain("ALERT", screen);
            Assert.False(t.Phone.App.Properties.ContainsKey("UserLocation"));
            t.Run("location on");
            // Once location is back on, the same button navigates.
            Assert.Contains("== PackageDetailsPage", t.Run("tap packageIcon.png"));
        }

        [Fact]
        public void MapAcceptsOnlyHyderabadAndSubmitNeedsATenDigitMobile()
        {
            using var t = new Harness(loggedIn: true);
            t.Run("tap packageIcon.png");
            t.Run("tap 1");
            t.Run("map " + Charminar);
            // The navigator with no location fix leaves the map where it is.
            t.Run("gps none");
            var screen = t.Run("tap navigator.png");
            Assert.DoesNotContain("app error", screen);
            Assert.DoesNotContain("popup Loader", screen);
            // Panning outside Hyderabad alerts and leaves the block on its earlier Charminar
            // point, which the address after the final Submit confirms.
            screen = t.Run("map " + Bengaluru);
            Assert.Contains("ALERT \"Sorry\": Currently Delivery Service available in Hyderabad Only", screen);
            t.Run("answer Ok");
            // An empty mobile and a five-digit one get different alerts. Only ten digits pass.
            screen = t.Run("tap Submit");
            Assert.Contains("Please Enter Mobile No", screen);
            t.Run("answer Ok");
            t.Run("type txtDMobile 90000");
            screen = t.Run("tap Submit");
            Assert.Contains("Please Check Mobile No", screen);
            t.Run("answer Ok");
            t.Run("type txtDMobile 9000022222");
            screen = t.Run("tap Submit");
            Assert.Contains("address1 \"Charminar, Ghansi Bazaar", screen);
        }

        [Fact]
        public void ConfirmBookingChecksCodAndBothAddressesAndSendsCodAndSchedule()
        {
            using var t = new Harness(loggedIn: true);
            t.Run("tap packageIcon.png");
            // Only the drop is set at first, so each check shows in turn: COD amount, then
            // pick-up, then drop.
            Point(t, "1", Charminar, "9000022222");
            t.Run("tap ChekBox");
            var screen = t.Run("tap CONFIRM BOOKING");
            Assert.Contains("Please enter COD Amount", screen);
            t.Run("answer Ok");
            // 2.5.0 does not parse as a number and is refused like an empty amount, without an app
            // error.
            t.Run("type txtAmount 2.5.0");
            screen = t.Run("tap CONFIRM BOOKING");
            Assert.Contains("Please enter COD Amount", screen);
            Assert.DoesNotContain("app error", screen);
            t.Run("answer Ok");
            t.Run("type txtAmount 250");
            screen = t.Run("tap CONFIRM BOOKING");
            Assert.Contains("Please Select Pickup Address", screen);
            t.Run("answer OK");
            // Going back and reopening the package page keeps neither the drop nor the COD tick.
            // That is why the next confirm asks for the drop, and why both are set again below.
            t.Run("tap <-");
            t.Run("tap packageIcon.png");
            Point(t, "0", Abids, "9000011111");
            screen = t.Run("tap CONFIRM BOOKING");
            Assert.Contains("Please Select Drop Address", screen);
            t.Run("answer OK");
            Point(t, "1", Charminar, "9000022222");
            t.Run("tap ChekBox");
            t.Run("type txtAmount 250");
            // Turning the time switch shows a TimePicker, and the chosen time is stored as 12-hour
            // text such as 03:45 PM.
            screen = t.Run("tap timeSwitch");
            Assert.Contains("TimePicker timePkr", screen);
            Assert.Contains("== PaymentPage", t.Run("tap CONFIRM BOOKING"));
            var o = t.Store.Orders.Single();
            Assert.True(o.isCOD);
            Assert.Equal(250, o.CODAmount);
            Assert.Matches(@"^\d\d:\d\d (AM|PM)$", o.PickupTime);
        }

        [Fact]
        public void CategoryPopupSetsTheNameAndInfoIconOpensTheTerms()
        {
            using var t = new Harness(loggedIn: true);
            t.Run("tap packageIcon.png");
            var screen = t.Run("tap Select Category");
            Assert.Contains("== popup CategoryPopup", screen);
            // Picking a category closes the popup and shows the name. The test expects Food to
            // reach the order as CategoryId 3.
            screen = t.Run("tap Food");
            Assert.Contains("lblCategory \"Food\"", screen);
            Assert.DoesNotContain("== popup", screen);
            screen = t.Run("tap info.png");
            Assert.Contains("== popup TermsConditionsPopup", screen);
            Assert.Contains("Max 5Kg weight limit", screen);
            // Tapping outside closes the terms popup.
            Assert.DoesNotContain("== popup", t.Run("tap outside"));
            Point(t, "0", Abids, "9000011111");
            Point(t, "1", Charminar, "9000022222");
            t.Run("tap CONFIRM BOOKING");
            Assert.Equal(3, t.Store.Orders.Single().CategoryId);
        }

        [Fact]
        public void ABookingTheServerDoesNotAnswerIsReported()
        {
            using var t = new Harness(loggedIn: true);
            t.Run("tap packageIcon.png");
            Point(t, "0", Abids, "9000011111");
            Point(t, "1", Charminar, "9000022222");
            // With the server stopped, confirming raises an alert. Answering it returns to the
            // package page with no loader left on screen.
            t.StopServer();
            var screen = t.Run("tap CONFIRM BOOKING");
            Assert.Contains("ALERT \"Alert !\"", screen);
            screen = t.Run("answer Ok");
            Assert.StartsWith("== PackageDetailsPage", screen);
            Assert.DoesNotContain("popup Loader", screen);
        }

        [Fact]
        public void PayingAtPickUpWithACouponConfirmsTheOrderAndListsItInMyOrders()
        {
            using var t = new Harness(loggedIn: true);
            Book(t);
            // SAVE20 takes 20 off both ends of the range: 55 − 20 = 35 and 66 − 20 = 46.
            t.Run("type txtCoupon SAVE20");
            var screen = t.Run("tap Apply");
            Assert.Contains("lblPrice \"Rs 35 - 46\"", screen);
            Assert.Contains("Rs 20 Coupon Applied Successfully!", screen);
            screen = t.Run("tap Pay at Pickup");
            Assert.Contains("ALERT \"Elneto\": Order placed successfully", screen);
            Assert.Contains("== HomePage", t.Run("answer Ok"));
            t.Run("tap stkSetting");
            screen = t.Run("tap My Orders");
            // My Orders lists the discounted lower bound and the Confirmed status once the order
            // is placed.
            Assert.Contains("Rs 35.00", screen);
            Assert.Contains("Confirmed", screen);
            Assert.Equal("Pick Up", t.Store.Orders.Single().PaymentAt);
        }

        [Fact]
        public void CouponChecksShowTheServersMessageInRedAndRemoveRestoresThePrice()
        {
            using var t = new Harness(loggedIn: true);
            Book(t);
            // An empty code gets its own message. Expired and unknown codes show the message in
            // CouponStatus in red.
            Assert.Contains("CouponStatus \"Please Enter Coupon Code\"", t.Run("tap Apply"));
            t.Run("type txtCoupon FESTIVE50");
            Assert.Contains("CouponStatus \"Coupon expired\"", t.Run("tap Apply"));
            Assert.Equal(Color.Red, ColorOf(t, "CouponStatus"));
            t.Run("type txtCoupon NOSUCH");
            Assert.Contains("CouponStatus \"Invalid coupon\"", t.Run("tap Apply"));
            t.Run("type txtCoupon SAVE20");
            var screen = t.Run("tap Apply");
            // While a coupon applies, the wallet tick and the online-pay button are hidden. Remove
            // brings back the button and the 55 − 66 range and sets Discount back to 0.
            Assert.DoesNotContain("imguncheck", screen);
            Assert.DoesNotContain("btnPayNow", screen);
            screen = t.Run("tap Remove");
            Assert.Contains("lblPrice \"Rs 55 - 66\"", screen);
            Assert.Contains("CouponStatus \" Coupon Cancelled\"", screen);
            Assert.Contains("btnPayNow", screen);
            Assert.Equal(0, t.Store.Orders.Single().Discount);
        }

        [Fact]
        public void WalletTickShowsWhatItCoversUntickRestoresAndPayingDebitsIt()
        {
            using var t = new Harness(loggedIn: true);
            Book(t);
            // User 1's wallet holds 10, so ticking it covers Rs 10. The wallet and coupon exclude
            // each other, and ticking hides the coupon field.
            var screen = t.Run("tap imguncheck");
            Assert.Contains("walletStatus \"Rs 10 will be used from wallet\"", screen);
            Assert.DoesNotContain("txtCoupon", screen);
            screen = t.Run("tap imgcheck");
            Assert.Contains("walletStatus \"Wallet will not be used for this order\"", screen);
            Assert.Contains("txtCoupon", screen);
            t.Run("tap imguncheck");
            Assert.Contains("Order placed successfully", t.Run("tap Pay at Delivery"));
            t.Run("answer Ok");
            Assert.Equal(0, t.Store.Balance(1));
            // Paying at delivery with the wallet stores 55 − 10 = 45 and empties the balance. A
            // second booking therefore finds the wallet insufficient and shows the message in red.
            Assert.Equal((45.0, "Delivery"), (t.Store.Orders.Single().Price, t.Store.Orders.Single().PaymentAt));
            Book(t);
            Assert.Contains("walletStatus \"Insufficient wallet balance\"", t.Run("tap imguncheck"));
            Assert.Equal(Color.Red, ColorOf(t, "walletStatus"));
        }

        [Fact]
        public void CancelAsksAndGoesHomeLeavingTheOrderUnconfirmed()
        {
            using var t = new Harness(loggedIn: true);
            Book(t);
            var screen = t.Run("tap Cancel");
            Assert.Contains("\"Cancel!\": Are you Sure?", screen);
            // Answering No stays on PaymentPage. Yes goes home and leaves the order in the store
            // with status id 1.
            Assert.Contains("== PaymentPage", t.Run("answer No"));
            t.Run("tap Cancel");
            Assert.Contains("== HomePage", t.Run("answer Yes"));
            Assert.Equal(1, t.Store.Orders.Single().OrderStatusId);
        }

        [Fact]
        public void PayingOnlineFollowsTheGatewayAndAnUnpaidOrderShowsOops()
        {
            using var t = new Harness(loggedIn: true);
            Book(t);
            // Going to the gateway without the order being paid lands on SuccessPage with Oops and
            // counts one payment attempt.
            var screen = t.Run("tap Pay Now Online");
            Assert.Contains("== SuccessPage", screen);
            Assert.Contains("lblOps \"Oops!\"", screen);
            Assert.Contains("Payment failed please try again", screen);
            Assert.Equal(1, t.Store.Orders.Single().PaymentAttempts);
        }

        [Fact]
        public void AnOrderPaidAtTheGatewayShowsPaymentSuccessful()
        {
            using var t = new Harness(loggedIn: true);
            Book(t);
            // Marking the stored order paid before the tap makes the same path show Payment
            // Successful.
            t.Store.Orders.Single().isPaid = true;
            var screen = t.Run("tap Pay Now Online");
            Assert.Contains("lblResult \"Payment Successful\"", screen);
            Assert.DoesNotContain("Oops!", screen);
        }
    }
}
