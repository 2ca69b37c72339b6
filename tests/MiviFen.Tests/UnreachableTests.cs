/*
 * Seeds a recent address into t.Store and pushes PickUpAddressPage straight onto the current
 * navigation. It then walks that chain: pick-up search and mobile check, DeliveryAddressPage with
 * its map, the fare step with COD, and finally PaymentPage. Each search pick is checked to fill
 * addressEntry without an app error or a popup left open.
 */
using MiviFen.User;
using Xunit;

namespace MiviFen.Tests
{
    public class UnreachableTests
    {
        const string Charminar = "Charminar, Ghansi Bazaar, Hyderabad, Telangana 500002, India";
        const string Abids = "Abids Road, Abids, Hyderabad, Telangana 500001, India";

        // J-X: nothing opens PickUpAddressPage; a caller pushes it, and its chain books the package.
        [Fact]
        public void OlderPackageBookingRunsFromPickUpToPaymentWhenPushed()
        {
            using var t = new Harness(loggedIn: true);
            // The address is recorded for user 1 so that the search popup offers Charminar as a
            // recent address. The store is written under a lock on it.
            lock (t.Store)
                t.Store.RememberAddress(1, Charminar, "17.3616", "78.4747", "9000000009");
            t.Phone.Run(() => t.Phone.CurrentPage.Navigation.PushAsync(new PickUpAddressPage()));

            var s = t.Run("tap addressEntry");
            Assert.Contains("== popup PickUpSearchPopup ==", s);
            // A suggestion, then a recent address: each closes the popups once.
            t.Run("type search Abi");
            s = t.Run("tap Abids");
            Assert.Contains($"addressEntry text=\"{Abids}\"", s);
            Assert.DoesNotContain("app error", s);
            t.Run("tap search.png");
            s = t.Run("tap " + Charminar);
            Assert.Contains($"addressEntry text=\"{Charminar}\"", s);
            Assert.DoesNotContain("app error", s);
            // An eight-digit mobile is refused. Ten digits move on to DeliveryAddressPage.
            t.Run("type pickMobile 90000000");
            Assert.Contains("Mobile Number is Incorrect", t.Run("tap next"));
            t.Run("answer Ok");
            t.Run("type pickMobile 9000000001");
            Assert.Contains("== DeliveryAddressPage ==", t.Run("tap next"));

            // On the delivery page, a map point outside Hyderabad alerts just as the package map
            // does.
            Assert.Contains("Hyderabad Only", t.Run("map 12.9756,77.6050"));
            t.Run("answer Ok");
            t.Run("tap addressEntry");
            s = t.Run("tap " + Charminar);
            Assert.Contains($"addressEntry text=\"{Charminar}\"", s);
            Assert.DoesNotContain("app error", s);
            t.Run("tap deliveryMobile");
            t.Run("tap addressEntry");
            t.Run("type search Abi");
            s = t.Run("tap Abids");
            Assert.DoesNotContain("popup", s);
            Assert.DoesNotContain("app error", s);
            Assert.Contains($"addressEntry text=\"{Abids}\"", s);
            // The search reloaded the map: a stop outside Hyderabad still alerts once.
            Assert.Contains("Hyderabad Only", t.Run("map 12.9756,77.6050"));
            Assert.DoesNotContain("ALERT", t.Run("answer Ok"));
            t.Run("type deliveryMobile 9000000002");
            Assert.Contains("Submit & Calculate Fare", t.Run("tap next"));

            // The switch shows the Price field, which is the COD amount, and Submit with it empty
            // alerts.
            Assert.Contains("placeholder=\"Price\"", t.Run("tap Switch"));
            Assert.Contains("Please enter COD Amount", t.Run("tap Submit"));
            t.Run("answer Ok");
            t.Run("type Price 50");
            s = t.Run("tap Submit");
            var order = t.Store.FindOrder(1);
            Assert.Contains("== PaymentPage ==", s);
            // The expected range is read from the stored order, so this checks that the screen
            // matches the order rather than fixing the fare.
            Assert.Contains($"Rs {order.MinPrice} - {order.MaxPrice}", s);
            Assert.Equal((Charminar, Abids, 50.0), (order.PickUpAddress, order.DeliveryAddress, order.CODAmount));
        }
    }
}
