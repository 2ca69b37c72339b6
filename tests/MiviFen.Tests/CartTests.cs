/*
 * Tests of a store's menu, the cart, the delivery-address map and checkout. Each test drives the
 * app with Harness text commands, such as "tap + in Basmati", which taps the + button in that
 * item's row. Results are checked on the returned screen and directly in the app's local SQLite
 * cart through App.SQLiteDb, which holds one row per item rather than one per unit.
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

namespace MiviFen.Tests
{
    public class CartTests
    {
        // The quantity shown in the store's or cart's row of that item.
        static string Qty(string screen, string item)
        {
            // The screen is handled line by line, because an item's name and its quantity label
            // appear on separate lines.
            var lines = screen.Split('\n');
            // The item's row is the first line whose quoted text starts with the name. If no line
            // matches, FindIndex gives -1 and Skip(-1) skips nothing, so the search starts from
            // the top of the screen.
            int at = Array.FindIndex(lines, l => l.Contains("\"" + item));
            // From that row on, the first line that is only a Label holding digits gives the
            // quantity. For example, "Label \"2\"" below the Basmati row gives "2". If no such
            // line follows, First throws and the test fails.
            return lines.Skip(at).Select(l => Regex.Match(l, "^\\s*Label \"(\\d+)\"\\s*$")).First(m => m.Success).Groups[1].Value;
        }

        /// <summary>
        /// The query is awaited by blocking on Result. It counts cart rows, not units: two Basmati
        /// count as one row.
        /// </summary>
        static int CartRows() => App.SQLiteDb.GetItemsListAsync().Result.Count;

        [Fact]
        public void StoreMenuAddsItemsToTheCartAndShowsTheirDetails()
        {
            using var t = new Harness(loggedIn: true);
            var screen = t.Run("tap Fresh Mart");
            Assert.Contains("== VendorPage ==", screen);
            Assert.Contains("Abids Road, Abids, Hyderabad", screen);
            Assert.Contains("Sunflower Oil 1 L", screen);
            t.Run("tap + in Basmati");
            screen = t.Run("tap + in Basmati");
            Assert.Equal("2", Qty(screen, "Basmati"));
            screen = t.Run("tap Basmati");
            Assert.Contains("== ItemDetails ==", screen);
            Assert.Contains("Long grain basmati rice", screen);
            // 120 is the unit price, so the cart total below is 2 × 120 = 240.
            Assert.Contains("120", screen);
            t.Run("tap back.png");
            screen = t.Run("tap Go to Cart");
            Assert.Contains("== MyCartPage ==", screen);
            Assert.Contains("lblTotalPrice \"Rs 240\"", screen);
        }

        [Fact]
        public void CheckoutPricesTheDeliveryAndCreatesTheItemOrder()
        {
            using var t = new Harness(loggedIn: true);
            t.Run("tap Fresh Mart");
            t.Run("tap + in Basmati");
            t.Run("tap + in Basmati");
            t.Run("tap Go to Cart");
            t.Run("tap Select Address");
            t.Run("tap Address");
            var screen = t.Run("type search charm");
            Assert.Contains("Charminar, Ghansi Bazaar", screen);
            screen = t.Run("tap Charminar");
            // Choosing the search result moves the map centre to that place's coordinates.
            Assert.Contains("centre=17.361600,78.474700", screen);
            Assert.Contains("lblMapAddress \"Charminar, Ghansi Bazaar", screen);
            t.Run("type txtDMobile 9123456789");
            screen = t.Run("tap Submit");
            // Fresh Mart to Charminar, 3.44 km: 20 + 6 × 1.44 = 29.
            Assert.Contains("lblDeliveryPrice \"Rs 29\"", screen);
            // Grand total is the item total plus delivery: 240 + 29 = 269.
            Assert.Contains("lblGrandTotal \"Rs 269\"", screen);
            t.Run("type txtNotes ring the bell");
            screen = t.Run("tap Proceed to Payment");
            Assert.Contains("== PaymentPage ==", screen);
            Assert.Contains("Rs 269", screen);
            var order = t.Store.Orders.Single();
            // The server's order records the type, the store (vendor 1), the item total and the
            // delivery charge separately.
            Assert.Equal(("Item", 1, 240.0, 29.0), (order.OrderType, order.VendorId, order.ItemTotal, order.DeliveryCharge));
            // Placing the order empties the local cart.
            Assert.Equal(0, CartRows());
        }

        [Fact]
        public void QuantitiesShownFollowTheCartWhenTheStoreReopens()
        {
            using var t = new Harness(loggedIn: true);
            t.Run("tap Fresh Mart");
            t.Run("tap + in Basmati");
            t.Run("tap + in Toor Dal");
            t.Run("tap + in Toor Dal");
            var screen = t.Run("tap - in Toor Dal");
            Assert.Equal("1", Qty(screen, "Toor Dal"));
            t.Run("tap Go to Cart");
            // In the cart, − on a quantity of 1 removes the row altogether.
            screen = t.Run("tap - in Toor Dal");
            Assert.DoesNotContain("Toor Dal", screen);
            screen = t.Run("tap + in Basmati");
            Assert.Equal("2", Qty(screen, "Basmati"));
            Assert.Contains("lblTotalPrice \"Rs 240\"", screen);
            // Two backs lead from the cart to the store and then to HomePage.
            t.Run("tap back.png");
            t.Run("tap back.png");
            screen = t.Run("tap Fresh Mart");
            Assert.Equal("2", Qty(screen, "Basmati"));
            // An item removed in the cart shows 0 when the store reopens, so the store's
            // quantities come from the cart, not from what was shown before.
            Assert.Equal("0", Qty(screen, "Toor Dal"));
            screen = t.Run("tap - in Basmati");
            screen = t.Run("tap - in Basmati");
            Assert.Equal("0", Qty(screen, "Basmati"));
            // Taking the last unit away deletes the row rather than keeping one with quantity 0.
            Assert.Equal(0, CartRows());
        }

        [Fact]
        public void AnotherStoreAsksToClearTheCart()
        {
            using var t = new Harness(loggedIn: true);
            t.Run("tap Fresh Mart");
            t.Run("tap + in Basmati");
            t.Run("tap back.png");
            Assert.Contains("== VendorPage ==", t.Run("tap Fresh Mart"));
            t.Run("tap back.png");
            var screen = t.Run("tap Daily Needs");
            Assert.Contains("Cart Contains Items From Different Stores , Do you want to clear? [Yes] [No]", screen);
            // No keeps the cart and stays on HomePage.
            screen = t.Run("answer No");
            Assert.Contains("== HomePage ==", screen);
            Assert.Equal(1, CartRows());
            t.Run("tap Daily Needs");
            // Yes empties the cart first and then opens the other store.
            screen = t.Run("answer Yes");
            Assert.Contains("lblVendorName \"Daily Needs Supermarket\"", screen);
            Assert.Equal(0, CartRows());
            t.Run("tap back.png");
            screen = t.Run("tap Fresh Mart");
            Assert.DoesNotContain("ALERT", screen);
            Assert.Equal("0", Qty(screen, "Basmati"));
        }

        [Fact]
        public void EmptyingTheCartGoesHome()
        {
            using var t = new Harness(loggedIn: true);
            t.Run("tap Fresh Mart");
            // An empty cart shows an alert instead of opening MyCartPage.
            Assert.Contains("Your Cart is Empty", t.Run("tap Go to Cart"));
            t.Run("answer Ok");
            t.Run("tap + in Basmati");
            t.Run("tap Go to Cart");
            // Removing the cart's last item goes straight back to HomePage.
            Assert.Contains("== HomePage ==", t.Run("tap - in Basmati"));
            Assert.Equal(0, CartRows());
            t.Run("tap Fresh Mart");
            t.Run("tap + in Toor Dal");
            t.Run("tap + in Basmati");
            t.Run("tap Go to Cart");
            Assert.Contains("== HomePage ==", t.Run("tap Clear Cart"));
            Assert.Equal(0, CartRows());
        }

        [Fact]
        public void MapRefusesPointsOutsideHyderabadAndChecksTheMobile()
        {
            using var t = new Harness(loggedIn: true);
            t.Run("tap Fresh Mart");
            t.Run("tap + in Basmati");
            t.Run("tap Go to Cart");
            t.Run("tap Select Address");
            // "map lat,lng" moves the map centre to that point, here one inside Hyderabad.
            t.Run("map 17.3930,78.4740");
            // The navigator with no location fix leaves the map where it is.
            t.Run("gps none");
            var screen = t.Run("tap navigator.png");
            // No error and no loader left behind.
            Assert.DoesNotContain("app error", screen);
            Assert.DoesNotContain("popup Loader", screen);
            t.Run("tap back.png");
            t.Run("tap Select Address");
            // A point in Bengaluru is outside the delivery area and is refused.
            screen = t.Run("map 12.9756,77.6050");
            Assert.Contains("Currently Delivery Service available in Hyderabad Only", screen);
            screen = t.Run("answer Ok");
            // After the refusal the map shows the address it started at, not the refused point.
            Assert.Contains("lblMapAddress \"Koti, Sultan Bazar", screen);
            // The delivery mobile is checked when Submit is tapped: first for being empty, then
            // for its length.
            Assert.Contains("Please Enter Mobile No", t.Run("tap Submit"));
            t.Run("answer Ok");
            t.Run("type txtDMobile 91234");
            Assert.Contains("Please Check Mobile No", t.Run("tap Submit"));
            t.Run("answer Ok");
            t.Run("type txtDMobile 9123456789");
            screen = t.Run("tap Submit");
            // The last point accepted, the map's start at Koti, 1.77 km from Fresh Mart: the base fare.
            Assert.Contains("txtAdddress text=\"Koti, Sultan Bazar", screen);
            Assert.Contains("lblDeliveryPrice \"Rs 20\"", screen);
            // The cart page's own MobileNo entry is checked again before payment, and a bad value
            // creates no order.
            t.Run("type MobileNo 91234");
            Assert.Contains("Please Check Mobile No", t.Run("tap Proceed to Payment"));
            Assert.Empty(t.Store.Orders);
        }
    }
}
