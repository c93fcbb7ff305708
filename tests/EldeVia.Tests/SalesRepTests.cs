/*
 * xUnit end-to-end tests that start the app with AppRun, drive its screen by control names and
 * visible labels, and check both the rendered screen text and the server's stored accounts. Most
 * tests use the SetUp helper to complete Sales Rep Mode setup before the step under test. The
 * first test and the missing-field theory log in themselves so they can inspect the setup page
 * first.
 */
using System.Linq;
using EldeVia.Device;
using Xunit;

namespace EldeVia.Tests
{
    // A sales rep logs in, sets up Sales Rep Mode (source type and source), reaches the Sales tab of
    // SRTabbedPage, edits the setup, and registers new customers whose carts get the rep's promo code.
    public class SalesRepTests
    {
        /// <summary>
        /// Login of the rep account that every test uses; FindAccount with this value reads back
        /// the fields the setup saves.
        /// </summary>
        const string Rep = "rep.sam@farmshop.example";

        /// <summary>
        /// Logs in as the rep, fills the source picker and, when events is not null, the events
        /// field, then taps RegisterBtn.
        /// </summary>
        static void SetUp(AppRun app, string source, string events)
        {
            var device = app.Device;
            app.LogIn(Rep, "Rep#Sales1");
            device.Type("source", source);
            if (events != null) device.Type("events", events);
            device.Tap("RegisterBtn");
        }

        [Fact]
        public void Sales_rep_sets_up_sales_rep_mode_and_reaches_the_sales_tab()
        {
            using var app = AppRun.Start();
            var device = app.Device;
            app.LogIn(Rep, "Rep#Sales1");
            var screen = device.Screen();
            Assert.Contains("page: SalesSignupEditPage", screen);
            Assert.Contains("button RegisterBtn: [Continue to Sales Rep Mode]", screen);

            // Events are typed in lower case; the assertions below expect "Kent Farmers Market" on
            // screen and on the server, so the setup is checked to title-case it.
            device.Type("source", "Farmers Market");
            device.Type("events", "kent farmers market");
            device.Tap("Continue to Sales Rep Mode");

            screen = device.Screen();
            Assert.Contains("page: SalesSignupPage", screen);
            Assert.Contains("tabs: Home | Shop | *Sales | Cart | More", screen);
            Assert.Contains("label SRIVERA  is logged in.", screen);
            Assert.Contains("entry \"Farmers Market\"", screen);
            Assert.Contains("entry \"Kent Farmers Market\"", screen);
            Assert.Contains("button [Register New Customer]", screen);
            // Server state is checked as well as the screen, so the setup must reach the server,
            // not only the view.
            var rep = app.Server.State.FindAccount(Rep);
            Assert.Equal("Farmers Market", rep.SalesSource);
            Assert.Equal("Kent Farmers Market", rep.SalesEvent);
        }

        [Fact]
        public void Sales_reps_next_start_opens_the_sales_tab_and_logging_out_leaves_sales_rep_mode()
        {
            using var app = AppRun.Start();
            SetUp(app, "Sales Lead", null);
            // Request count taken before the relaunch, so the request log check below looks only
            // at requests the new device made.
            var requests = app.Server.State.RequestLog.Count;

            // A second device on the same server stands for the app's next start; it must open
            // straight on the Sales tab.
            var device = DeviceHost.Launch(app.Server.BaseUrl);

            var screen = device.Screen();
            Assert.Contains("page: SalesSignupPage", screen);
            Assert.Contains("tabs: Home | Shop | *Sales | Cart | More", screen);
            Assert.Contains("label SRIVERA  is logged in.", screen);
            Assert.Contains("entry \"Sales Lead\"", screen);
            Assert.Contains("GetSalesRepInfo guest@farmshop.example", app.Server.State.RequestLog.Skip(requests));

            device.Tap("Logout?");
            device.Answer("Log Out");
            screen = device.Screen();
            // After logging out, the tab bar shows Alerts in place of Sales and
            // Settings.IsSalesRep is false.
            Assert.Contains("tabs: *Home | Shop | Alerts | Cart | More", screen);
            Assert.False(Settings.IsSalesRep);
        }

        [Fact]
        public void Sales_rep_edits_the_setup_from_the_sales_tab_and_saves_it()
        {
            using var app = AppRun.Start();
            var device = app.Device;
            SetUp(app, "Farmers Market", "Kent Farmers Market");

            device.Tap("Edit");
            var screen = device.Screen();
            Assert.Contains("page: SalesSignupEditPage", screen);
            Assert.Contains("picker source: Farmers Market", screen);
            Assert.Contains("button RegisterBtn: [Save]", screen);
            // Switching to "Sales Lead" without typing events saves an empty string for the event,
            // not null.
            device.Type("source", "Sales Lead");
            device.Tap("Save");

            Assert.Contains("page: SalesSignupPage", device.Screen());
            var rep = app.Server.State.FindAccount(Rep);
            Assert.Equal("Sales Lead", rep.SalesSource);
            Assert.Equal("", rep.SalesEvent);
        }

        /// <summary>
        /// Each row leaves one required field empty. With no source the source type message shows,
        /// and with "Door to Door" but no events the source message shows; in both cases the setup
        /// must not be saved.
        /// </summary>
        [Theory]
        [InlineData(null, null, "Please select \"Customer Source Type\" before continuing!")]
        [InlineData("Door to Door", null, "Please select \"Source\" before continuing!")]
        public void Sales_rep_setup_asks_for_what_is_missing(string source, string events, string message)
        {
            using var app = AppRun.Start();
            var device = app.Device;
            app.LogIn(Rep, "Rep#Sales1");

            if (source != null) device.Type("source", source);
            if (events != null) device.Type("events", events);
            device.Tap("RegisterBtn");

            var screen = device.Screen();
            Assert.Contains(message, screen);
            Assert.Contains("page: SalesSignupEditPage", screen);
            Assert.Null(app.Server.State.FindAccount(Rep).SalesSource);
        }

        [Fact]
        public void Sales_rep_registers_a_new_customer_whose_cart_gets_the_promo_code()
        {
            using var app = AppRun.Start();
            var device = app.Device;
            SetUp(app, "Farmers Market", "Kent Farmers Market");

            device.Tap("Register New Customer");
            Assert.Contains("page: SRRegisterPage", device.Screen());
            device.Type("EmailEntry", "new.neighbor@example.com");
            // A ZIP+4 value is entered; the customer record must keep only the first five digits,
            // 98032.
            device.Type("ZipCodeEntry", "98032-1234");
            device.Tap("CONTINUE");

            var screen = device.Screen();
            Assert.Contains("page: ShoppingPage", screen);
            Assert.Contains("tabs: Home | *Shop | Sales | Cart | More", screen);
            var customer = app.Server.State.FindAccount("new.neighbor@example.com");
            Assert.Equal("98032", customer.Postal);
            // The new customer's coupon and sales rep name both carry the rep's code, and the
            // rep's source and event are copied onto the account.
            Assert.Equal("SAMFRESH", customer.Coupon);
            Assert.Equal("SAMFRESH", customer.SalesRepName);
            Assert.Equal("Farmers Market", customer.SalesSource);
            Assert.Equal("Kent Farmers Market", customer.SalesEvent);
        }

        [Fact]
        public void Sales_rep_logs_out_the_registered_customer_to_register_the_next()
        {
            using var app = AppRun.Start();
            var device = app.Device;
            SetUp(app, "Farmers Market", "Kent Farmers Market");
            device.Tap("Register New Customer");
            device.Type("EmailEntry", "new.neighbor@example.com");
            device.Type("ZipCodeEntry", "98032");
            device.Tap("CONTINUE");
            device.Tap("Sales");

            // Registering the next customer first asks to log out the current one; answering Yes
            // returns to the registration page.
            device.Tap("Register New Customer (logout current customer)");
            device.Answer("Yes");

            Assert.Contains("page: SRRegisterPage", device.Screen());
            device.Type("EmailEntry", "next.neighbor@example.com");
            device.Type("ZipCodeEntry", "98032");
            device.Tap("CONTINUE");
            var state = app.Server.State;   // each customer registered in sales-rep mode gets a password of their own
            Assert.NotEqual(state.FindAccount("new.neighbor@example.com").Password, state.FindAccount("next.neighbor@example.com").Password);
        }

        /// <summary>
        /// Each row fails a different check: blank or malformed email, blank or four-digit zip, and
        /// a five-digit zip the server rejects. In every case the page stays put and no account is
        /// created.
        /// </summary>
        [Theory]
        [InlineData("", "98032", "Please provide your email.")]
        [InlineData("new.neighbor@", "98032", "Please check your Email.")]
        [InlineData("new.neighbor@example.com", "", "Please provide your Postal Zip Code.")]
        [InlineData("new.neighbor@example.com", "9803", "Please check your Postal Zip Code.")]
        [InlineData("new.neighbor@example.com", "99999", "Sorry, we don't deliver to 99999 yet.")]   // the server's refusal
        public void Sales_rep_registration_checks_the_email_and_zip(string email, string zip, string message)
        {
            using var app = AppRun.Start();
            var device = app.Device;
            SetUp(app, "Farmers Market", "Kent Farmers Market");
            device.Tap("Register New Customer");

            device.Type("EmailEntry", email);
            device.Type("ZipCodeEntry", zip);
            device.Tap("CONTINUE");

            var screen = device.Screen();
            Assert.Contains("page: SRRegisterPage", screen);
            Assert.Contains(message, screen);
            // The lookup uses the address from the valid rows; no account for it may exist after
            // any failed attempt.
            Assert.Null(app.Server.State.FindAccount("new.neighbor@example.com"));
        }
    }
}
