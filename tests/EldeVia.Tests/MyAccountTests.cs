/*
 * Covers the account pages reached from the More tab's menu once the seeded customer is logged in.
 * These are the menu itself, order history, delivery skips, contact info, notification switches,
 * theme, contact us and refer a friend. The LogIn helper starts the app, fixes the server's clock
 * and lets a test change ShopState before logging in, since the menu and any page opened after
 * login depend on the account's data. Results are checked in three places: the device's text dump,
 * the server's account records and RequestLog, and ExternalRequests. ExternalRequests collects the
 * dial, email, map and share calls the app hands to the platform, and tests Clear it just before
 * the tap they check.
 */
using System;
using System.Linq;
using EldeVia.Server;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xunit;

namespace EldeVia.Tests
{
    // The customer's account, from the More tab's menu.
    public class MyAccountTests
    {
        /// <summary>
        /// Fixed so the dates the server works out are stable, while the device side still uses the
        /// real DateTime.Today.
        /// </summary>
        static readonly DateTime Today = new DateTime(2026, 12, 10);   // a Thursday, Jane's delivery day

        /// <summary>Starts the app and logs the seeded customer in from the More tab, with the server's clock on <see cref="Today"/>.</summary>
        static AppRun LogIn(Action<ShopState> before = null)
        {
            // The returned AppRun is not disposed here; each test's using statement owns it.
            var app = AppRun.Start();
            app.Server.State.Clock = () => Today;
            // The callback runs after the clock is set but before login, so a changed status or
            // skip list is already in place when the app loads the account.
            before?.Invoke(app.Server.State);
            app.LogIn();
            return app;
        }

        // a Thursday (Jane's delivery day) the skip picker can show: it starts on the device's real date
        static DateTime Thursday(int weeksAhead) => DateTime.Today.AddDays(((int)DayOfWeek.Thursday - (int)DateTime.Today.DayOfWeek + 7) % 7 + 7 * weeksAhead);
        /// <summary>
        /// Formats as short weekday, short month, two-digit day and four-digit year, using the
        /// invariant culture so the expected text does not depend on the machine's locale.
        /// </summary>
        static string Shown(DateTime d) => d.ToString("ddd, MMM dd, yyyy", System.Globalization.CultureInfo.InvariantCulture);

        static Account Jane(AppRun app) => app.Server.State.FindAccount("jane.doe@example.com");
        /// <summary>
        /// The ShopState overload serves the LogIn callbacks, where only the server state is
        /// available.
        /// </summary>
        static Account Jane(ShopState state) => state.FindAccount("jane.doe@example.com");

        // ---------------------------------------------------------------- menu

        [Fact]
        public void Account_menu_comes_from_the_server_and_a_row_opens_its_page()
        {
            using var app = LogIn();

            var screen = app.Device.Screen();
            Assert.Contains("label Hi Jane", screen);
            foreach (var item in new[] { "My Info", "Order History", "Manage Skips", "Notifications", "Refer a Friend", "Theme", "Contact Us", "Log Out" })
                Assert.Contains("label " + item + "\n", screen);
            // The GetMenu entry shows the rows were fetched from the server for this customer.
            Assert.Contains("GetMenu jane.doe@example.com", app.Server.State.RequestLog);

            app.Device.Tap("Order History");
            Assert.Contains("page: OrderHistoryPage", app.Device.Screen());
        }

        [Fact]
        public void A_customer_still_getting_started_gets_the_fallback_menu_without_asking_the_server()
        {
            // With this status the menu must be the three-row fallback in exactly this order, with
            // no GetMenu call.
            using var app = LogIn(s => Jane(s).Status = "Get Started-Delivery Zip Complete");

            var screen = app.Device.Screen();
            Assert.Contains("label LOGIN OPTIONS\nlabel CONTACT US\nlabel LOG OUT", screen);
            Assert.DoesNotContain("GetMenu jane.doe@example.com", app.Server.State.RequestLog);
        }

        [Fact]
        public void A_customer_pending_routing_has_no_manage_skips_in_the_menu()
        {
            // A customer pending routing still gets the server menu, just without Manage Skips.
            using var app = LogIn(s => Jane(s).Status = "Pending-Routing");

            var screen = app.Device.Screen();
            Assert.Contains("label Order History", screen);
            Assert.DoesNotContain("Manage Skips", screen);
        }

        [Fact]
        public void Log_out_from_the_menu_asks_first_and_then_signs_in_as_guest_again()
        {
            using var app = LogIn();

            app.Device.Tap("Log Out");
            Assert.Contains("actionsheet: Do you want to log out?", app.Device.Screen());
            // Log Out is tapped twice: once on the menu row and once as the action sheet's confirm
            // button.
            app.Device.Answer("Log Out");

            Assert.True(Settings.IsGuest);
            // The new token must map to a guest session on the server, so logging out opens a
            // fresh guest session rather than only clearing local state.
            Assert.Equal("guest@farmshop.example", app.Server.State.Sessions[Settings.Token].Account.Email);
        }

        // ---------------------------------------------------------------- order history

        [Fact]
        public void Order_history_lists_the_orders_and_opens_an_invoice_with_its_lines()
        {
            using var app = LogIn();

            app.Device.Tap("Order History");
            var screen = app.Device.Screen();
            Assert.Contains("label 100245", screen);
            // The history prints the type, then the date, then the amount as consecutive labels,
            // so matching them joined with newlines checks one row.
            Assert.Contains("label Invoice\nlabel 12/3/2026", screen);
            Assert.Contains("label Payment\nlabel 11/27/2026", screen);
            Assert.Contains("label Invoice\nlabel 11/26/2026\nlabel $21.45", screen);

            // Tapping a row's date opens that invoice, whose lines the app fetches with
            // GetInvoiceHistoryDetails.
            app.Device.Tap("11/26/2026");
            screen = app.Device.Screen();
            Assert.Contains("page: OrderDetailsPage", screen);
            Assert.Contains("label Sourdough Loaf", screen);
            Assert.Contains("label Honeycrisp Apples, 3 lb", screen);
            Assert.Contains("label Total: 21.45", screen);
            Assert.Contains("GetInvoiceHistoryDetails jane.doe@example.com", app.Server.State.RequestLog);
        }

        [Fact]
        public void Show_more_reaches_three_months_further_back()
        {
            // An extra order older than the default window is added, so it must be hidden until
            // Show More is tapped.
            using var app = LogIn(s => Jane(s).Orders.Add(new Order { Id = 4001, Type = "Invoice", Date = new DateTime(2026, 7, 2), Amount = 12.5m }));

            app.Device.Tap("Order History");
            Assert.DoesNotContain("7/2/2026", app.Device.Screen());

            app.Device.Tap("Show More");
            var screen = app.Device.Screen();
            Assert.Contains("label Invoice\nlabel 7/2/2026", screen);
            // Newer orders are still listed, so Show More extends the list rather than replacing
            // it.
            Assert.Contains("label 12/3/2026", screen);
        }

        // ---------------------------------------------------------------- skips

        [Fact]
        public void Customer_skips_two_deliveries_and_resumes_one()
        {
            using var app = LogIn();
            app.Device.Tap("Manage Skips");
            // The picker starts on the device's real date, not on the server's fixed Today.
            Assert.Contains($"label Delivery Day is on Thursdays\ndate SkipDatePicker: {DateTime.Today:yyyy-MM-dd}", app.Device.Screen());

            // Weeks 1 and 3 give two distinct future Thursdays two weeks apart.
            DateTime first = Thursday(1), second = Thursday(3);
            app.Device.Type("SkipDatePicker", $"{first:yyyy-MM-dd}");
            app.Device.Tap("Skip Delivery");
            app.Device.Type("SkipDatePicker", $"{second:yyyy-MM-dd}");
            app.Device.Tap("Skip Delivery");
            var screen = app.Device.Screen();
            Assert.Contains("label Currently Skipping", screen);
            Assert.Contains("label " + Shown(first), screen);
            Assert.Contains("label " + Shown(second), screen);
            // The server's skip list is sorted before comparing, since the test does not rely on
            // its stored order.
            Assert.Equal(new[] { first, second }, Jane(app).Skips.OrderBy(d => d));

            app.Device.Tap("Resume");   // the first one
            screen = app.Device.Screen();
            Assert.DoesNotContain(Shown(first), screen);
            Assert.Contains("label " + Shown(second), screen);
            // Resuming removed only the first skip from the server's list.
            Assert.Equal(new[] { second }, Jane(app).Skips);
        }

        [Fact]
        public void Skipping_a_day_that_is_not_the_delivery_day_shows_the_servers_warning()
        {
            using var app = LogIn();
            app.Device.Tap("Manage Skips");

            app.Device.Type("SkipDatePicker", $"{Thursday(1).AddDays(5):yyyy-MM-dd}");   // a Tuesday
            app.Device.Tap("Skip Delivery");

            Assert.Contains("alert: Warning | Your deliveries come on Thursdays. Please pick a Thursday. [Close]", app.Device.Screen());
            // The server's warning is shown as an alert, and no skip was stored.
            Assert.Empty(Jane(app).Skips);
        }

        [Fact]
        public void A_skipped_delivery_already_being_packed_cannot_be_resumed()
        {
            // The account is locked for packing and already holds one skip, so that skip must be
            // shown without a Resume button.
            using var app = LogIn(s => { Jane(s).OrderLocked = true; Jane(s).Skips.Add(new DateTime(2026, 12, 17)); });
            app.Device.Tap("Manage Skips");

            var screen = app.Device.Screen();
            Assert.Contains("label Your next delivery is being packed and can no longer be changed.", screen);
            Assert.Contains("label Thu, Dec 17, 2026\nlabel This delivery is being packed and can't be resumed.", screen);
            Assert.DoesNotContain("[Resume]", screen);
        }

        // ---------------------------------------------------------------- contact info

        [Fact]
        public void Customer_edits_name_phone_and_phone_type_and_saves()
        {
            using var app = LogIn();
            app.Device.Tap("My Info");
            Assert.Contains("entry NameEntry: \"Jane Doe\"", app.Device.Screen());

            app.Device.Type("NameEntry", "Jane Q. Doe");
            // Typed as bare digits; the assertion below expects the stored value in the "(253)
            // 555-0142" form.
            app.Device.Type("Phone1Entry", "2535550142");
            app.Device.Tap("Phone1TypeEntry");
            app.Device.Answer("Home");
            var screen = app.Device.TapAndSee("SAVE", "Your contact information has been updated.");

            Assert.Contains("label Your contact information has been updated.", screen);
            Assert.Equal("Jane Q. Doe", Jane(app).Name);
            // The phone type chosen from the action sheet is saved together with the number.
            Assert.Equal(("(253) 555-0142", "Home"), (Jane(app).Phone1, Jane(app).Phone1Type));
            Assert.Contains("entry NameEntry: \"Jane Q. Doe\"", app.Device.Screen());
        }

        [Fact]
        public void Moving_text_dials_the_shops_phone()
        {
            using var app = LogIn();
            app.Device.Tap("My Info");
            // Cleared after the page opens so only the request caused by the next tap is counted.
            ExternalRequests.Clear();

            app.Device.Tap("Moving?");

            Assert.Equal(new[] { "dial 2535550100" }, ExternalRequests.All.Select(r => r.ToString()));
        }

        [Theory]
        [InlineData("EmailEntry", "jane.doe@example", null, "Please Check the Format of Your Email!")]
        [InlineData("Phone1Entry", "555-0142", "Work", "A Valid Primary Phone number is Required")]
        [InlineData("Phone2Entry", "(253) 555-0177", null, "Alternate Phone Type is Required")]
        public void Contact_info_checks_show_their_message_and_save_nothing(string entry, string text, string phoneType, string message)
        {
            using var app = LogIn();
            app.Device.Tap("My Info");

            app.Device.Type(entry, text);
            if (phoneType != null) { app.Device.Tap("Phone1TypeEntry"); app.Device.Answer(phoneType); }
            else if (entry != "EmailEntry") app.Device.Type("NameEntry", "Jane Doe-Smith");
            var screen = app.Device.TapAndSee("SAVE", message);

            Assert.Contains("label " + message, screen);
            Assert.DoesNotContain("UpdateCustomerInfo jane.doe@example.com", app.Server.State.RequestLog);
            // The server keeps the original name, so nothing from the form was saved.
            Assert.Equal("Jane Doe", Jane(app).Name);
        }

        [Theory]
        [InlineData("NameEntry", "CustomerLbl")]
        [InlineData("EmailEntry", "EmailLbl")]
        public void Clearing_a_required_field_marks_it_red_and_leaves_nothing_to_save(string entry, string label)
        {
            using var app = LogIn();
            app.Device.Tap("My Info");

            app.Device.Type(entry, "");
            app.Device.Tap("SAVE");

            // The label is found by its x:Name on the top page, and its TextColor must be red.
            Assert.Equal(Color.Red, ((Label)app.Device.TopPage.FindByName(label)).TextColor);
            Assert.DoesNotContain("UpdateCustomerInfo jane.doe@example.com", app.Server.State.RequestLog);
        }

        [Fact]
        public void Changing_the_login_email_here_shows_the_servers_error()
        {
            using var app = LogIn();
            app.Device.Tap("My Info");

            app.Device.Type("EmailEntry", "jane.q@example.com");
            var screen = app.Device.TapAndSee("SAVE", "use Login Options");

            // The error text comes from the server, and the account's email must stay unchanged.
            Assert.Contains("label To change the email you log in with, use Login Options.", screen);
            Assert.Equal("jane.doe@example.com", Jane(app).Email);
        }

        // ---------------------------------------------------------------- notifications

        [Fact]
        public void Each_notification_switch_saves_when_toggled()
        {
            using var app = LogIn();
            app.Device.Tap("Notifications");
            Assert.Contains("label Delivery Notifications\nswitch on\nrow:\nlabel Product and Promo Notifications\nswitch on", app.Device.Screen());

            // Tapping a row's label toggles its switch and saves at once; only the promo flag
            // changes.
            app.Device.Tap("Product and Promo Notifications");
            Assert.Contains("label Product and Promo Notifications\nswitch off", app.Device.Screen());
            Assert.False(Jane(app).ProductAndPromoNotificationsOn);
            Assert.True(Jane(app).DeliveryNotificationsOn);

            app.Device.Tap("Delivery Notifications");
            Assert.False(Jane(app).DeliveryNotificationsOn);
            Assert.False(Jane(app).ProductAndPromoNotificationsOn);
            // The third flag was never touched and must stay on.
            Assert.True(Jane(app).AccountAndOrderNoficationsOn);

            // Leaving and reopening the page reads the switches again, so the off states must come
            // from what was saved.
            app.Device.Back();
            app.Device.Tap("Notifications");
            Assert.Contains("label Delivery Notifications\nswitch off\nrow:\nlabel Product and Promo Notifications\nswitch off\nrow:\nlabel Account and Order Notifications\nswitch on", app.Device.Screen());
        }

        // ---------------------------------------------------------------- theme

        [Fact]
        public void Dark_switch_swaps_the_theme_the_pages_resources_use()
        {
            using var app = LogIn();
            app.Device.Tap("Theme");
            // The light background is recorded so the second toggle can be checked against it.
            var light = app.Device.TopPage.BackgroundColor;
            Assert.Contains("label Dark Appearance\nswitch off", app.Device.Screen());

            app.Device.Tap("Dark Appearance");
            Assert.Contains("switch on", app.Device.Screen());
            Assert.Equal(Color.Black, app.Device.TopPage.BackgroundColor);
            Assert.NotEqual(light, Color.Black);
            // Settings.Theme holds 1 for dark and 0 for light.
            Assert.Equal(1, Settings.Theme);

            app.Device.Tap("Dark Appearance");
            Assert.Equal(light, app.Device.TopPage.BackgroundColor);
            Assert.Equal(0, Settings.Theme);
        }

        // ---------------------------------------------------------------- contact us

        [Fact]
        public void Contact_us_page_calls_writes_and_maps_the_shop()
        {
            using var app = LogIn();
            app.Device.Tap("Contact Us");
            Assert.Contains("label We're here to help", app.Device.Screen());
            ExternalRequests.Clear();

            app.Device.Tap("(253) 555-0100");
            app.Device.Tap("help@farmshop.example");
            app.Device.Tap("400 Dairy Road");

            // The requests are in tap order: the phone dialled as digits only, an email carrying
            // the subject shown, and a map request with coordinates and a place name.
            Assert.Equal(new[] { "dial 2535550100", "email help@farmshop.example Contact Us\n", "map 47.36503,-122.23598 Meadowbrook Dairy" },
                ExternalRequests.All.Select(r => r.ToString()));
        }

        [Fact]
        public void A_customer_on_hold_gets_the_contact_us_modal_with_log_out()
        {
            using var app = LogIn(s => Jane(s).Status = "Hold-Extended Break");

            // The Hold status makes the app open ContactUsModal on its own after login, with a LOG
            // OUT button and no CLOSE.
            var screen = app.Device.Screen();   // the status check after logging in opens it
            Assert.Contains("page: ContactUsModal", screen);
            Assert.Contains("label We're here to help", screen);
            Assert.Contains("button [LOG OUT]", screen);
            Assert.DoesNotContain("CLOSE", screen);

            ExternalRequests.Clear();
            app.Device.Tap("help@farmshop.example");
            Assert.Equal("email help@farmshop.example Contact Us\n", ExternalRequests.Last.ToString());

            app.Device.Back();   // blocked while the modal shows
            Assert.Contains("page: ContactUsModal", app.Device.Screen());

            app.Device.Tap("LOG OUT");
            app.Device.Answer("Log Out");
            Assert.True(Settings.IsGuest);
            // Logging out from the modal also removes it from the screen.
            Assert.DoesNotContain("page: ContactUsModal", app.Device.Screen());
        }

        // ---------------------------------------------------------------- refer a friend

        [Fact]
        public void Refer_a_friend_shares_the_customers_link()
        {
            using var app = LogIn();
            app.Device.Tap("Refer a Friend");
            Assert.Contains("label Give $20, get $20", app.Device.Screen());
            ExternalRequests.Clear();

            // shareBtn is tapped by its name, since the button has no text to match.
            app.Device.Tap("shareBtn");

            var share = ExternalRequests.Last;
            Assert.Equal("share", share.Kind);
            // The share target is the customer's referral link from the server.
            Assert.Equal("https://www.farmshop.example/raf/100245", share.Target);
            Assert.StartsWith("I get my groceries from EldeVia Farm Shop.", share.Text);
        }

        [Fact]
        public void Refer_a_friend_without_a_link_says_so()
        {
            // An empty ShareLink from the server must make the page show its message instead of
            // sharing.
            using var app = LogIn(s => s.ReferAFriend.ShareLink = "");
            app.Device.Tap("Refer a Friend");
            ExternalRequests.Clear();

            app.Device.Tap("shareBtn");

            Assert.Contains("No Link Aavailable, please refresh this page and try again.", app.Device.Screen());
            // No share request may be made when there is no link.
            Assert.Empty(ExternalRequests.All);
        }
    }
}
