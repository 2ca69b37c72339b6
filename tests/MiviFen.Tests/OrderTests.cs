/*
 * Tests of booking a package, buying items and following orders on MyOrdersPage and OrderTracking.
 * Helpers chain Harness commands into a whole booking or purchase. Tests then read the resulting
 * orders from t.Store, change their status there, and reopen tracking with "push OrderId=n", which
 * imitates a push notification for that order.
 */
using Xunit;

namespace MiviFen.Tests
{
    public class OrderTests
    {
        /// <summary>
        /// The full addresses the app shows for the map's start point and for the drop point chosen
        /// in BookPackage.
        /// </summary>
        const string Koti = "Koti, Sultan Bazar, Hyderabad, Telangana 500095, India";
        const string TankBund = "Tank Bund Road, Hussain Sagar, Hyderabad, Telangana 500080, India";
        /// <summary>
        /// The tracking stages, in the order they are reached.
        /// </summary>
        static readonly string[] Stages = { "DriverAccepted", "DriverOnTheWay", "OrderPicked", "OrderDelivered" };

        /// <summary>
        /// Runs the commands in order and ignores the screens they return.
        /// </summary>
        static void Do(Harness t, params string[] commands)
        {
            foreach (var c in commands)
                t.Run(c);
        }

        // A package from Koti to Tank Bund with notes, booked on PackageDetailsPage, then the pay choice.
        static void BookPackage(Harness t, string choice = "tap Pay at Pickup", string answer = "answer Ok")
            => Do(t, "tap packageIcon.png", "tap Enter Pickup address", "type txtDMobile 9000000001", "tap Submit",
                "tap Enter Drop address", "map 17.4239,78.4738", "type txtDMobile 9000000002", "tap Submit",
                "type txtNotes Fragile box", "tap CONFIRM BOOKING", choice, answer);

        // Two Toor Dal from Fresh Mart delivered to Koti, paid at delivery.
        static void BuyItems(Harness t)
            => Do(t, "tap Fresh Mart", "tap + in Toor Dal", "tap + in Toor Dal", "tap Go to Cart", "tap Select Address",
                "type txtDMobile 9000000003", "tap Submit", "tap Proceed to Payment", "tap Pay at Delivery", "answer Ok");

        [Fact]
        public void MyOrdersShowsTheConfirmedRideAndItsTrackingThenBackGoesHome()
        {
            using var t = new Harness(loggedIn: true);
            BookPackage(t);
            // The first order the store created, the package just booked.
            var order = t.Store.FindOrder(1);
            t.Run("tap SettingB.png");
            var s = t.Run("tap My Orders");
            // The price is shown with two decimals, so a whole price p appears as "Rs p.00".
            foreach (var shown in new[] { "Order : #1", $"Rs {order.Price}.00", "Confirmed", "Cash", Koti, TankBund })
                Assert.Contains(shown, s);

            s = t.Run("tap Order : #1");
            Assert.Contains("== OrderTracking ==", s);
            foreach (var shown in new[] { "Order# " + order.CustomerOrderNo, $"lblFromAddress \"{Koti}\"", $"lblToAddress \"{TankBund}\"", "text=\"Fragile box\"" })
                Assert.Contains(shown, s);
            // No driver is shown before one is assigned.
            Assert.DoesNotContain("lblDriverName", s);
            Assert.DoesNotContain(Stages[0], s);
            Assert.StartsWith("== HomePage ==", t.Run("tap back.png"));
        }

        [Fact]
        public void MyOrdersThatCannotLoadAreTriedOnceMoreThenLeftOpen()
        {
            using var t = new Harness(loggedIn: true);
            t.Run("tap SettingB.png");
            // The server is stopped only after the settings page has opened, so only loading My
            // Orders fails.
            t.StopServer();
            Assert.Contains("ALERT \"Alert !\"", t.Run("tap My Orders"));
            // A failed load is tried once more, which gives a second alert.
            Assert.Contains("ALERT \"Alert !\"", t.Run("answer Ok"));
            var s = t.Run("answer Ok");
            // After the second Ok the page is left open, empty, with no loader.
            Assert.StartsWith("== MyOrdersPage", s);
            Assert.DoesNotContain("ALERT", s);
            Assert.DoesNotContain("popup Loader", s);
        }

        [Fact]
        public void RidesTabHoldsPackagesItemsTabHoldsItemOrdersAndUnconfirmedOrdersAreHidden()
        {
            using var t = new Harness(loggedIn: true);
            BookPackage(t);                                   // #1, confirmed
            // Cancel answered with Yes leaves the booking unconfirmed.
            BookPackage(t, "tap Cancel", "answer Yes");       // #2, left unconfirmed
            BuyItems(t);                                      // #3, confirmed
            t.Run("tap SettingB.png");
            var rides = t.Run("tap My Orders");
            var items = t.Run("tap Items");
            Assert.Contains("Order : #1", rides);
            Assert.DoesNotContain("Order : #3", rides);
            Assert.Contains("Order : #3", items);
            Assert.DoesNotContain("Order : #1", items);
            Assert.Contains("Vendor: Fresh Mart", items);
            Assert.Contains("Toor Dal 1 kg x 2", items);
            // The unconfirmed order is on neither tab.
            Assert.DoesNotContain("Order : #2", rides + items);
        }

        [Fact]
        public void PushWithOrderIdOpensTrackingOfThatOrderWithItsItems()
        {
            using var t = new Harness(loggedIn: true);
            BuyItems(t);
            t.Run("tap SettingB.png");
            // A push with an OrderId opens tracking for that order from any page.
            var s = t.Run("push OrderId=1");
            Assert.Contains("== OrderTracking ==", s);
            Assert.Contains("Order# " + t.Store.FindOrder(1).CustomerOrderNo, s);
            Assert.Contains("Toor Dal 1 kg", s);
            Assert.Contains("2 Qty", s);
        }

        [Fact]
        public void StagesAddUpWithTheStatusAndTheHeroCardCalls()
        {
            using var t = new Harness(loggedIn: true);
            BookPackage(t);
            string s = null;
            // Each status is paired with how many stages should show. Statuses 3 and 4 show none,
            // and 5 to 8 show one to four; status 6, for example, shows DriverAccepted and
            // DriverOnTheWay.
            foreach (var (status, reached) in new[] { (3, 0), (4, 0), (5, 1), (6, 2), (7, 3), (8, 4) })
            {
                // Both fields are changed under a lock on the store, so anyone locking the same
                // object sees them change together.
                lock (t.Store)
                {
                    t.Store.FindOrder(1).OrderStatusId = status;
                    // From status 5 on, HeroId 1 assigns a driver, whose name the tracking page
                    // then shows.
                    t.Store.FindOrder(1).HeroId = status >= 5 ? 1 : 0;
                }
                s = t.Run("push OrderId=1");
                for (int k = 0; k < Stages.Length; k++)
                    Assert.True(s.Contains(Stages[k]) == k < reached, $"status {status}, stage {Stages[k]}:\n{s}");
                Assert.Equal(status >= 5, s.Contains("Suresh Rao"));
            }
            Assert.Contains("lblMobileNo \"9123456780\"", s);
            Assert.Contains("Plate No : TS09AB1234", s);
            Assert.Contains($"Rs : {t.Store.FindOrder(1).Price}", s);
            // Call opens a tel: link with the driver's number.
            Assert.Contains("opened: tel:9123456780", t.Run("tap Call"));
        }
    }
}
