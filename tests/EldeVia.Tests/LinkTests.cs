/*
 * Checks where incoming links and tapped push notifications land, by driving a simulated device
 * against the shop server. Each test starts an AppRun, optionally logs in, and feeds a URL through
 * Device.Link or Device.Push. It then reads the text dump from Device.Screen for the page name,
 * the tab bar (the starred tab is the selected one) and some page content. It also reads the
 * server's RequestLog for the GetNavigation call and the account that made it. The cold-start test
 * builds its own server and device, so the link arrives as the launch intent rather than after
 * start-up.
 */
using System.Linq;
using EldeVia.Device;
using EldeVia.Server;
using Xunit;

namespace EldeVia.Tests
{
    // An app link (App.OnAppLinkRequestReceived) and a tapped push notification (MainActivity.OnNewIntent) open
    // the page the server's GetNavigation names.
    public class LinkTests
    {
        /// <summary>
        /// Runs once per row. A product URL must open that item's details page with its
        /// description, and a category URL must open a listing that contains one of its items.
        /// </summary>
        [Theory]
        [InlineData("https://www.farmshop.example/product/103", "page: ItemDetailsPage \"Aged Cheddar, 8 oz\"", "Sharp, crumbly cheddar.")]
        [InlineData("https://www.farmshop.example/category/3", "page: CategoryItemListing", "Rainbow Carrots, 2 lb")]
        public void App_link_opens_the_page_the_server_names_in_the_shop_tab(string url, string page, string shows)
        {
            // No login here, so every request runs under the guest session, which the RequestLog
            // assertion below relies on.
            using var app = AppRun.Start();

            app.Device.Link(url);

            var screen = app.Device.Screen();
            Assert.Contains(page, screen);
            Assert.Contains("tabs: Home | *Shop | Alerts | Cart | More", screen);
            Assert.Contains(shows, screen);
            // The exact log entry ties the page shown to a server lookup made under the guest
            // account.
            Assert.Contains("GetNavigation guest@farmshop.example", app.Server.State.RequestLog);
        }

        [Fact]
        public void Tapped_push_notification_opens_the_cart_for_a_customer()
        {
            using var app = AppRun.Start();
            // Logging in first matters: the cart opens only for a customer, as the guest test at
            // the end of this class shows.
            app.LogIn();

            app.Device.Push("https://www.farmshop.example/cart", "Your delivery is on its way");

            var screen = app.Device.Screen();
            Assert.Contains("page: CartPage", screen);
            Assert.Contains("tabs: Home | Shop | Alerts | *Cart | More", screen);
            Assert.Contains("Whole Milk, Half Gallon", screen);
            // The notification's title is read back from Settings.RemotePushN, not from the
            // screen.
            Assert.Equal("Your delivery is on its way", Settings.RemotePushN.Title);
            Assert.Contains("GetNavigation jane.doe@example.com", app.Server.State.RequestLog);
        }

        [Fact]
        public void Push_of_a_blog_post_over_an_alerts_details_page_shows_that_post()
        {
            using var app = AppRun.Start();
            // The login starts from the Alerts tab and an alert's details page is opened, so the
            // push arrives over that page rather than over Home.
            app.LogIn(fromTab: "Alerts");
            app.Device.Tap("Winter recipes from the farm");

            app.Device.Push("https://www.farmshop.example/blog/spring-planting", "Spring planting");

            // A "web <url>" line is how the screen dump shows a page loaded from that URL.
            Assert.Contains("web https://www.farmshop.example/blog/spring-planting", app.Device.Screen());
        }

        /// <summary>
        /// Customer-only links need a login, and both rows must open under the More tab. The
        /// change-password row lands on LoginOptionsPage with its setPss button.
        /// </summary>
        [Theory]
        [InlineData("https://www.farmshop.example/orderdetails/5001", "page: OrderDetailsPage", "label Sourdough Loaf")]
        [InlineData("https://www.farmshop.example/customer/changepassword", "page: LoginOptionsPage", "button setPss: [Change Password]")]
        public void Customer_link_opens_its_page_in_the_More_tab(string url, string page, string shows)
        {
            using var app = AppRun.Start();
            app.LogIn();

            app.Device.Link(url);

            var screen = app.Device.Screen();
            Assert.Contains(page, screen);
            Assert.Contains("tabs: Home | Shop | Alerts | Cart | *More", screen);
            Assert.Contains(shows, screen);
        }

        // A link that starts the app is kept until the guest sign-in reaches Home, which then opens it.
        [Fact]
        public void App_started_by_a_link_opens_its_page_once_home_is_reached()
        {
            // The server and device are built by hand instead of through AppRun, so the device can
            // be launched with the link already in its intent.
            using var server = ShopServer.Start(port: 0);
            // Clearing stored settings makes the launch a first run, with no saved token or
            // pending link left by an earlier test.
            Plugin.Settings.CrossSettings.Current.Clear();
            try
            {
                var device = DeviceHost.Launch(server.BaseUrl, DeviceHost.LinkIntent("https://www.farmshop.example/product/401"));

                var screen = device.Screen();
                Assert.Contains("page: ItemDetailsPage \"Wildflower Honey, 12 oz\"", screen);
                Assert.Contains("tabs: Home | *Shop | Alerts | Cart | More", screen);
                // An empty NavigationRequest means the held link was consumed once it was opened.
                Assert.True(string.IsNullOrEmpty(Settings.NavigationRequest));
                Assert.Contains("GetNavigation guest@farmshop.example", server.State.RequestLog);
            }
            finally { Xamarin.Forms.Internals.DialogHost.CloseAll(); }
        }

        [Fact]
        public void A_guest_is_not_taken_to_the_cart_by_a_link_nor_anywhere_by_a_push()
        {
            using var app = AppRun.Start();

            app.Device.Link("https://www.farmshop.example/cart");
            app.Device.Push("https://www.farmshop.example/product/103", "Cheddar is back");

            Assert.Contains("page: HomePage", app.Device.Screen());
            // A count of 1 rather than 2 means only one of the two inputs asked the server for
            // navigation, yet neither moved the screen off HomePage.
            Assert.Equal(1, app.Server.State.RequestLog.Count(l => l.StartsWith("GetNavigation")));
        }
    }
}
