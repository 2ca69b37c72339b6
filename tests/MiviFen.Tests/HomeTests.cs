/*
 * Tests of HomePage, search, the wallet, offers and notifications. The two helpers cut a section
 * out of the screen text and check that names appear in a given order, because HomePage renders
 * several lists one after another and one store may appear in more than one of them. Some tests
 * also reach into the live page with FindByName to read values the text screen does not show, such
 * as image URIs and label colours. Several tests change t.Store or the device position and then
 * call Restart, so that HomePage is built again from the new data.
 */
using System;
using System.Linq;
using MiviFen.User;
using Xamarin.Forms;
using Xunit;

namespace MiviFen.Tests
{
    // Home, search, wallet, offers, notifications.
    public class HomeTests
    {
        // The part of the screen from one line on (before the next marker, if given).
        static string Part(string screen, string from, string to = null)
        {
            // Ordinal search, so the match does not depend on the current culture.
            int a = screen.IndexOf(from, StringComparison.Ordinal);
            // A missing start marker fails the test and prints the whole screen.
            Assert.True(a >= 0, $"\"{from}\" not on screen:\n{screen}");
            // The end marker is searched for only after the start. For example, Part(screen, "Top
            // stores nearby you", "lblStoresType") gives just the nearby section.
            int b = to == null ? -1 : screen.IndexOf(to, a, StringComparison.Ordinal);
            // A missing end marker keeps everything up to the end of the screen.
            return b < 0 ? screen.Substring(a) : screen.Substring(a, b - a);
        }

        static void InOrder(string text, params string[] names)
        {
            // Each name's first occurrence counts; a name that appears twice is placed by its
            // first match.
            var at = names.Select(n => text.IndexOf(n, StringComparison.Ordinal)).ToArray();
            // Passes only when every name is found and their positions rise in the order the names
            // were given.
            Assert.True(at.All(i => i >= 0) && at.SequenceEqual(at.OrderBy(i => i)), $"not in order {string.Join(", ", names)}:\n{text}");
        }

        [Fact]
        public void HomeShowsTypesStoresAndNearbyStoresAndATypeFiltersTheStores()
        {
            using var t = new Harness(loggedIn: true);
            var screen = t.Phone.Screen();
            Assert.Contains("== HomePage ==", screen);
            // The store types are listed between the type collection and the nearby header.
            var types = Part(screen, "categorycollectionList", "Top stores nearby you");
            InOrder(types, "Grocery", "Restaurants", "Pharmacy");
            Assert.DoesNotContain("Bakery", types); // its only store is inactive
            // The nearby stores for the harness's default position, in the order shown.
            InOrder(Part(screen, "Top stores nearby you", "lblStoresType"),
                "Daily Needs Supermarket", "Fresh Mart", "City Care Pharmacy", "Paradise Biryani Point");
            // The full store list runs from its "Stores List" title to the footer's offer button.
            var stores = Part(screen, "lblStoresType \"Stores List\"", "stkOffer");
            Assert.Contains("Fresh Mart", stores);
            // An inactive store appears in no list at all.
            Assert.DoesNotContain("Old Town Bakery", screen);

            // Tapping a type changes the list's title to that type and keeps only its stores.
            screen = t.Run("tap Restaurants");
            stores = Part(screen, "lblStoresType \"Restaurants\"", "stkOffer");
            Assert.Contains("Paradise Biryani Point", stores);
            Assert.DoesNotContain("Fresh Mart", stores);
            screen = t.Run("tap Grocery");
            stores = Part(screen, "lblStoresType \"Grocery\"", "stkOffer");
            Assert.Contains("Fresh Mart", stores);
            Assert.Contains("Daily Needs Supermarket", stores);
            Assert.DoesNotContain("Paradise", stores);
        }

        [Fact]
        public void NearbyStoresFollowTheDevicePositionAndAMissingPositionIsReported()
        {
            using var t = new Harness(loggedIn: true);
            t.Run("gps 17.4337,78.5016"); // Secunderabad
            // Restart makes HomePage read the new position.
            var screen = t.Restart();
            var nearby = Part(screen, "Top stores nearby you", "lblStoresType");
            InOrder(nearby, "Paradise Biryani Point", "Daily Needs Supermarket");
            Assert.DoesNotContain("ALERT", screen);

            t.Run("gps 12.9756,77.6050"); // Bengaluru: no store within reach
            screen = t.Restart();
            // With no store in reach the nearby section is left out, but the full list still shows
            // and a store still opens.
            Assert.DoesNotContain("Top stores nearby you", screen);
            Assert.Contains("Fresh Mart", Part(screen, "Stores List"));
            Assert.DoesNotContain("ALERT", screen);
            Assert.Contains("lblVendorName \"City Care Pharmacy\"", t.Run("tap City Care Pharmacy"));
            t.Run("tap back.png");

            // With no position at all the app shows an alert titled "Elneto", and the full list
            // still shows.
            t.Run("gps none");
            screen = t.Restart();
            Assert.Contains("ALERT \"Elneto\"", screen);
            Assert.DoesNotContain("Top stores nearby you", screen);
            Assert.Contains("Fresh Mart", Part(screen, "Stores List"));
        }

        [Fact]
        public void FooterAndSearchBarOpenTheirPagesAndBackIsSwallowedOnHome()
        {
            using var t = new Harness(loggedIn: true);
            // "back" is the system back button, while "tap <-" below uses the package page's own
            // arrow.
            Assert.Contains("== OffersPage", t.Run("tap stkOffer"));
            t.Run("back");
            Assert.Contains("== ProfilePage", t.Run("tap stkSetting"));
            t.Run("back");
            Assert.Contains("== SearchPage ==", t.Run("tap Search for stores or restaurants"));
            t.Run("back");
            Assert.Contains("== PackageDetailsPage", t.Run("tap packageIcon"));
            t.Run("tap <-");
            // Back on HomePage is swallowed: the page stays.
            var screen = t.Run("back");
            Assert.Contains("== HomePage ==", screen);
            // With an empty cart the footer's cart button alerts instead of opening the cart.
            Assert.Contains("Your Cart is Empty", t.Run("tap stkCart"));
        }

        [Fact]
        public void CartBadgeCountsCartRowsAndHidesWhenTheCartIsEmpty()
        {
            using var t = new Harness(loggedIn: true);
            // The badge is not shown while the cart is empty.
            Assert.DoesNotContain("lblCount", t.Phone.Screen());
            t.Run("tap Fresh Mart");
            t.Run("tap + in Basmati Rice");
            t.Run("tap + in Basmati Rice");
            t.Run("tap + in Toor Dal");
            var screen = t.Run("tap back.png");
            // The badge counts rows: Basmati twice and Toor Dal once give 2.
            Assert.Contains("lblCount \"2\"", screen);
            Assert.Contains("== MyCartPage", t.Run("tap stkCart"));
            t.Run("back");
            t.Run("tap Fresh Mart");
            t.Run("tap - in Toor Dal");
            t.Run("tap - in Basmati Rice");
            t.Run("tap - in Basmati Rice");
            screen = t.Run("tap back.png");
            Assert.Contains("== HomePage ==", screen);
            Assert.DoesNotContain("lblCount", screen);
        }

        [Fact]
        public void OpeningAnotherStoreAsksToClearTheCartFromHomeAndSearch()
        {
            using var t = new Harness(loggedIn: true);
            t.Run("tap Fresh Mart");
            t.Run("tap + in Basmati Rice");
            t.Run("tap back.png");
            // The same store opens without a question.
            var screen = t.Run("tap Fresh Mart");
            Assert.Contains("lblVendorName \"Fresh Mart\"", screen);
            Assert.DoesNotContain("ALERT", screen);
            t.Run("tap back.png");

            screen = t.Run("tap Paradise Biryani Point");
            Assert.Contains("Cart Contains Items From Different Stores", screen);
            screen = t.Run("answer No");
            Assert.Contains("== HomePage ==", screen);
            // No keeps the cart, so the badge still shows its one row.
            Assert.Contains("lblCount \"1\"", screen);

            // Opening a store from search asks the same question.
            t.Run("tap Search for stores or restaurants");
            t.Run("type txtSearch para");
            screen = t.Run("tap Paradise Biryani Point");
            Assert.Contains("Cart Contains Items From Different Stores", screen);
            screen = t.Run("answer Yes");
            Assert.Contains("lblVendorName \"Paradise Biryani Point\"", screen);
            Assert.Contains("Chicken Biryani", screen);
            t.Run("tap back.png");
            t.Run("back");
            // Yes cleared the cart and nothing was added at the new store, so the badge is gone.
            Assert.DoesNotContain("lblCount", t.Phone.Screen());
        }

        [Fact]
        public void SearchListsStoresWhoseNamesContainThreeOrMoreLettersAndOpensOne()
        {
            using var t = new Harness(loggedIn: true);
            t.Run("tap Search for stores or restaurants");
            // Two letters give no results.
            var screen = t.Run("type txtSearch ma");
            Assert.DoesNotContain("Fresh Mart", screen);
            // Three letters match, and "MAR" finds "Mart" and "Supermarket", so the match ignores
            // case.
            screen = t.Run("type txtSearch MAR");
            Assert.Contains("Fresh Mart", screen);
            Assert.Contains("Daily Needs Supermarket", screen);
            Assert.DoesNotContain("Paradise", screen);
            // Letters that match no store list nothing.
            Assert.DoesNotContain("Mart", t.Run("type txtSearch xyz"));
            t.Run("type txtSearch need");
            screen = t.Run("tap Daily Needs Supermarket");
            Assert.Contains("lblVendorName \"Daily Needs Supermarket\"", screen);
            Assert.Contains("Milk 500 ml", screen);
        }

        [Fact]
        public void OffersShowTheActiveBannersOrSayThereIsNone()
        {
            using var t = new Harness(loggedIn: true);
            t.Run("tap stkOffer");
            // Each child of OfferlistStack is taken as a Frame holding an Image with a URI source,
            // and its path is read. A child that does not fit this gives null and fails the
            // comparison.
            var images = t.Phone.CurrentPage.FindByName<StackLayout>("OfferlistStack").Children
                .Select(f => (((Frame)f).Content as Image)?.Source as UriImageSource).Select(s => s?.Uri.AbsolutePath).ToList();
            // Only the active banners, in this order.
            Assert.Equal(new[] { "/images/offers/save20.png", "/images/offers/big100.png" }, images);
            t.Run("back");

            // With every marketing row made inactive on the server, the next visit has no offer to
            // show.
            t.Store.Marketing.ForEach(m => m.IsActive = false);
            var screen = t.Run("tap stkOffer");
            Assert.Contains("ALERT \"Elneto\": Currently there is no offer available", screen);
        }

        [Fact]
        public void NotificationsListTheCustomersMessagesAndATapShowsOne()
        {
            using var t = new Harness(loggedIn: true);
            t.Run("tap stkSetting");
            var screen = t.Run("tap Notifications");
            Assert.Contains("Welcome to MiviFen", screen);
            // A notification added while the list is open appears only after the page is opened
            // again.
            t.Store.Notify(1, "Coupon applied", "Coupon SAVE20 applied, Rs 20 off on order #1");
            t.Run("back");
            screen = t.Run("tap Notifications");
            Assert.Contains("Coupon SAVE20 applied", screen);
            // Tapping a notification shows it as an alert, with its title as the alert's title.
            screen = t.Run("tap Welcome to MiviFen");
            Assert.Contains("ALERT \"Welcome to MiviFen\": Rs 10 has been added to your wallet as a sign-up bonus", screen);
        }

        [Fact]
        public void WalletShowsTheBalanceAndEachRowWithItsSignAndColour()
        {
            using var t = new Harness(loggedIn: true);
            // A debit of 4 for customer 1 on top of the 10 sign-up bonus: the balance shown is 10
            // − 4 = 6.
            t.Store.AddWallet(1, 4, false, "Used for order #7");
            t.Run("tap stkSetting");
            var screen = t.Run("tap My Wallet");
            Assert.Contains("Label \"Rs 6\"", screen);
            // The new debit is listed above the bonus, each with its signed amount.
            InOrder(screen, "Used for order #7", "-Rs 4", "Sign up bonus", "+Rs 10");
            var list = t.Phone.CurrentPage.FindByName<ListView>("itemsListView");
            // For each wallet cell, the amount is the one label whose formatted text has a span
            // "Rs"; Single fails the test if there is not exactly one.
            var colours = ((ITemplatedItemsView<Cell>)list).TemplatedItems.Cast<ViewCell>()
                .Select(c => c.View.Descendants().OfType<Label>().Single(l => l.FormattedText?.Spans.Any(s => s.Text == "Rs") == true).TextColor).ToList();
            // Debit rows are red and credit rows green.
            Assert.Equal(new[] { Color.Red, Color.Green }, colours);
        }

        [Fact]
        public void WalletAndNotificationsShowTheServersRefusal()
        {
            using var t = new Harness(loggedIn: true);
            // With no customers on the server, both pages get a refusal instead of data.
            t.Store.Customers.Clear();
            t.Run("tap stkSetting");
            Assert.Contains("ALERT \"Alert !\": Customer not found", t.Run("tap My Wallet"));
            t.Run("answer Ok");
            t.Run("back");
            Assert.Contains("ALERT \"Alert !\": Customer not found", t.Run("tap Notifications"));
        }
            [Fact]
        public void WithNoActiveStoreHomeAndSearchStayEmptyWithoutAlerts()
        {
            using var t = new Harness(loggedIn: true);
            // Every store is made inactive.
            t.Store.Vendors.ForEach(v => v.IsActive = false);
            var screen = t.Restart();
            // No type is listed either, as happens for a type whose only store is inactive.
            Assert.Contains("categorycollectionList (0 items)", screen);
            Assert.DoesNotContain("Stores List", screen);
            Assert.DoesNotContain("Top stores nearby you", screen);
            Assert.DoesNotContain("ALERT", screen);
            t.Run("tap Search for stores or restaurants");
            screen = t.Run("type txtSearch mart");
            // No Frame on the screen means the search shows no result cards.
            Assert.DoesNotContain("Frame", screen);
        }

        [Fact]
        public void AnUnreachableServerIsReportedOnHomeAndOffers()
        {
            using var t = new Harness(loggedIn: true);
            // The app reads its server address from MIVIFEN_SERVER. Port 9 on the local machine is
            // not expected to answer, so every request fails.
            Environment.SetEnvironmentVariable("MIVIFEN_SERVER", "http://127.0.0.1:9");
            var screen = t.Restart();
            Assert.Contains("ALERT \"Elneto\"", screen);
            Assert.DoesNotContain("Stores List", screen);
            // Each failed request may raise its own alert, so up to six are dismissed until none
            // is left.
            for (int i = 0; i < 6 && screen.Contains("ALERT"); i++)
                screen = t.Run("answer Ok");
            Assert.DoesNotContain("ALERT", screen);
            // Offers report the failure under "Alert !", and after Ok the page stays open with its
            // loader closed.
            Assert.Contains("ALERT \"Alert !\"", t.Run("tap stkOffer"));
            screen = t.Run("answer Ok");
            Assert.Contains("== OffersPage", screen);
            Assert.DoesNotContain("Loader", screen);
        }
    }
}
