/*
 * Walks the cart and checkout pages on a fresh app per test, mostly as a new customer created
 * through the GET STARTED sign-up. NewCustomerAt registers through the device, then fills the new
 * account's cart and sets its status and saved details directly in server state under its lock.
 * That lets a test start checkout at any step, and the status alone decides which page CHECKOUT
 * opens. The page-filling helpers type into named entries and pick suggestions and picker values
 * by their visible text. Each test then checks both the screen and the account record the server
 * keeps.
 */
using System.Linq;
using EldeVia.Device;
using EldeVia.Server;
using Xunit;

namespace EldeVia.Tests
{
    // The cart, delivery info (with address suggestions), payment and billing, confirm order, and the
    // order-completed page. A new customer checks out Cart -> Delivery -> Payment -> Confirm -> Welcome.
    public class CheckoutTests
    {
        // ---------------------------------------------------------------- helpers

        /// <summary>Signs up as a new customer in zip 98032 (GET STARTED), which leaves the app on the Shop tab.</summary>
        internal static void Register(DeviceHost device, string email)
        {
            // GET STARTED asks for the zip before the account details, so the zip is entered
            // first.
            device.Tap("More");
            device.Tap("GET STARTED");
            device.Type("ZipCodeEntry", "98032");
            device.Tap("CONTINUE");
            device.Type("EmailEntry", email);
            device.Type("PasswordEntry", "Abcdefg1");
            // Continue creates the account and leaves it logged in, which is why Me finds it right
            // afterwards.
            device.Tap("Continue");
        }

        /// <summary>
        /// The account behind the app's current session token, so it follows whoever is logged in,
        /// guest or customer.
        /// </summary>
        static Account Me(AppRun app) => app.Server.State.Sessions[Settings.Token].Account;

        /// <summary>What the customer put in the cart while shopping: a milk for the next delivery and a weekly loaf.</summary>
        static void Fill(AppRun app, Account a)
        {
            // Edits to server state take its lock, like the other direct cart and account edits in
            // this class.
            lock (app.Server.State)
            {
                // An ND line is a one-off for the next delivery; the SO line with frequency EW is
                // a standing order, shown in the cart as Weekly.
                a.Cart.Add(new CartLine { ItemId = 101, Kind = "ND", Qty = 2 });
                a.Cart.Add(new CartLine { ItemId = 201, Kind = "SO", Frequency = "EW", Qty = 1 });
            }
        }

        /// <summary>A new customer with items in the cart and, for later steps, what the earlier steps kept.</summary>
        static Account NewCustomerAt(AppRun app, string status)
        {
            Register(app.Device, "ann.lee@example.com");
            var a = Me(app);
            Fill(app, a);
            lock (app.Server.State)
            {
                // The status names the last checkout step done, and each later status also gets
                // the details that step would have saved.
                a.Status = status;
                // Only the bare zip status leaves address and phone empty, so DeliveryInfoPage has
                // something to fill. For example, Delivery Address Complete gets the address but
                // no card.
                if (status != "Get Started-Delivery Zip Complete")
                {
                    a.Name = "Ann Lee"; a.Addr1 = "1200 Meadow Lane"; a.City = "Kent"; a.State = "WA"; a.Postal = "98032";
                    a.Phone1 = "(253) 555-0199"; a.Phone1Type = "Cell"; a.ResidenceTypeName = "Single Family Home";
                }
                // Only the payment-complete status gets a card. For the other statuses Card stays
                // null, which the payment tests rely on when they check that a refused card is not
                // kept.
                if (status == "Get Started-Payment Info Complete")
                    a.Card = new EldeVia.Server.Card { NameOnCard = "Ann Lee", Last4 = "1111", CardType = "Visa", ExpMonth = "8", ExpYear = "2029",
                                        Addr1 = "1200 Meadow Lane", City = "Kent", State = "WA", Postal = "98032" };
            }
            return a;
        }

        static void FillDeliveryInfo(DeviceHost device)
        {
            device.Type("name", "Ann Lee");
            // Only the start of the street is typed; the full address is taken from the
            // suggestion, which also brings the city, state and zip.
            device.Type("addr1", "1200 Mea", stay: true);
            device.Tap("1200 Meadow Lane");            // the suggestion
            device.Type("Phone1Entry", "2535550199");   // masked as (253) 555-0199
            // Phone type and residence type are pickers: a tap opens the choices and Answer picks
            // one by its text.
            device.Tap("Phone Type: *");
            device.Answer("Cell");
            device.Tap("ResidenceTypeEntry");
            device.Answer("Single Family Home");
        }

        static void FillCard(DeviceHost device, string number)
        {
            // SAME AS DELIVERY ADDRESS copies the saved delivery address into billing; StateEntry
            // is still typed after it.
            device.Tap("SAME AS DELIVERY ADDRESS");
            device.Type("StateEntry", "WA");
            device.Type("NameEntry", "Ann Lee");
            device.Type("CCEntry", number);
            // The month picker is set by its shown text, and the server keeps it as the plain
            // number 8.
            device.Type("MonthEntry", "08 August");
            device.Type("YearEntry", "2029");
            device.Type("CVVEntry", "123");
        }

        // ---------------------------------------------------------------- cart

        [Fact]
        public void Jane_changes_frequency_and_quantities_of_her_items_and_the_server_keeps_them()
        {
            using var app = AppRun.Start();
            var device = app.Device;
            app.LogIn();

            device.Tap("Cart");
            device.Type("qty@EOW", "2");                // the standing-order row (with its frequency button)
            // The frequency button is found by its label and item, EOW on the Sourdough Loaf row,
            // and is switched to Weekly.
            device.Tap("EOW@Sourdough Loaf");
            device.Answer("Weekly");
            device.Type("qty@Whole Milk", "4");         // next-delivery rows
            device.Type("qty@Sourdough Loaf", "3");

            var screen = device.Screen();
            // Each qty picker shows its new value, and with the standing order now weekly no [EOW]
            // tag is left.
            Assert.Contains("picker qty: 4 (4)", screen);
            Assert.Contains("picker qty: 3 (3)", screen);
            Assert.Contains("Subtotal: $37.43", screen);
            Assert.DoesNotContain("[EOW]", screen);
            // The server keeps three lines: the two next-delivery rows with their new quantities,
            // and the standing order at quantity 2, now weekly (EW).
            var cart = Me(app).Cart;
            Assert.Contains(cart, l => l.ItemId == 101 && l.Kind == "ND" && l.Qty == 4);
            Assert.Contains(cart, l => l.ItemId == 201 && l.Kind == "ND" && l.Qty == 3);
            Assert.Contains(cart, l => l.ItemId == 201 && l.Kind == "SO" && l.Frequency == "EW" && l.Qty == 2);
        }

        [Fact]
        public void New_customer_makes_an_item_every_other_week_and_it_stays_in_the_first_delivery()
        {
            using var app = AppRun.Start();
            app.Server.State.Clock = () => new System.DateTime(2026, 12, 10);   // the first delivery, Dec 17, is in an odd week
            var a = NewCustomerAt(app, "Get Started-Delivery Zip Complete");

            app.Device.Tap("Cart");
            // Fill gave the loaf a weekly standing order. With the first delivery on Dec 17,
            // moving it to every other week still leaves it due in that first delivery.
            app.Device.Tap("Weekly@Sourdough Loaf");
            app.Device.Answer("Every Other Week");

            Assert.Contains("[EOW]", app.Device.Screen());
            // The server's NextDelivery lists the loaf's standing line with its new frequency.
            Assert.Contains(app.Server.NextDelivery(a), l => l.Item.ItemId == 201 && l.Standing.Frequency == "EoW");
        }

        [Fact]
        public void Jane_changes_the_quantity_of_a_pre_order()
        {
            using var app = AppRun.Start();
            var device = app.Device;
            app.LogIn();
            // A pre-order line is put in the cart directly, under the state lock.
            lock (app.Server.State) Me(app).Cart.Add(new CartLine { ItemId = 202, Kind = "PRE", Qty = 1 });

            device.Tap("Cart");
            device.Type("qty@Holiday Stollen", "2");

            // The pre-order row shows its own delivery date, and changing its quantity keeps the
            // line a pre-order.
            Assert.Contains("Delivered on Thursday, Dec 24", device.Screen());
            Assert.Equal(2, Me(app).Cart.Single(l => l.ItemId == 202).Qty);
            Assert.Equal("PRE", Me(app).Cart.Single(l => l.ItemId == 202).Kind);
        }

        [Fact]
        public void A_valid_coupon_is_applied_and_removed()
        {
            using var app = AppRun.Start();
            var device = app.Device;
            app.LogIn();

            device.Tap("Cart");
            device.Tap("ADD COUPON CODE");
            // The code is typed in lower case; it is shown and stored in upper case.
            device.Type("entry", "welcome10", stay: true);
            device.Tap("APPLY COUPON");

            var screen = device.Screen();
            Assert.Contains("Coupon: WELCOME10", screen);
            // The expected discount comes from the server's own totals, formatted as en-US
            // currency so the check does not depend on the test machine's culture.
            Assert.Contains("Discount: " + app.Server.CartTotals(Me(app)).Discount.ToString("C", new System.Globalization.CultureInfo("en-US")), screen);
            Assert.Equal("WELCOME10", Me(app).Coupon);

            // REMOVE clears the coupon on the server too.
            device.Tap("REMOVE");

            Assert.DoesNotContain("Coupon: WELCOME10", device.Screen());
            Assert.Null(Me(app).Coupon);
        }

        [Theory]
        [InlineData("", "Invalid Coupon Code.")]                            // the app's own check
        [InlineData("SUMMER2020", "Coupon SUMMER2020 has expired.")]       // the server refuses it (422)
        public void A_coupon_that_is_missing_or_refused_shows_why(string code, string message)
        {
            using var app = AppRun.Start();
            var device = app.Device;
            app.LogIn();

            device.Tap("Cart");
            device.Tap("ADD COUPON CODE");
            if (code.Length > 0) device.Type("entry", code, stay: true);

            // The message shows as a label prefixed with err:, and no coupon is kept in either
            // case.
            Assert.Contains("label err: " + message, device.TapAndSee("APPLY COUPON", message));
            Assert.Null(Me(app).Coupon);
        }

        [Theory]
        [InlineData("Get Started-Delivery Zip Complete", "DeliveryInfoPage")]
        [InlineData("Get Started-Delivery Address Complete", "PaymentPage")]
        [InlineData("Get Started-Payment Info Complete", "ConfirmOrderPage")]
        public void Checkout_goes_where_the_customers_status_sends_it(string status, string page)
        {
            using var app = AppRun.Start();
            var a = NewCustomerAt(app, status);

            app.Device.Tap("Cart");
            app.Device.Tap("CHECKOUT");

            // The trailing space makes the page name match only as a whole name.
            Assert.Contains($"page: {page} ", app.Device.Screen());
            // CheckoutStarted is set on the account once CHECKOUT goes through, whichever page it
            // leads to.
            Assert.True(a.CheckoutStarted);
        }

        [Fact]
        public void Checkout_of_an_empty_cart_shows_the_servers_answer()
        {
            using var app = AppRun.Start();
            var device = app.Device;
            // The customer is registered with no Fill, so the cart is empty.
            Register(device, "ann.lee@example.com");

            device.Tap("Cart");
            device.Tap("CHECKOUT");

            var screen = device.Screen();
            Assert.Contains("page: CartPage", screen);
            // The server's refusal is shown as an untitled alert, the app stays on the cart, and
            // CheckoutStarted stays unset.
            Assert.Contains("alert:  | Your cart is empty. Please add items before checking out.", screen);
            Assert.False(Me(app).CheckoutStarted);
        }

        // ---------------------------------------------------------------- delivery info

        [Fact]
        public void New_customer_gives_delivery_info_with_an_address_suggestion_and_goes_on_to_payment()
        {
            using var app = AppRun.Start();
            var device = app.Device;
            var a = NewCustomerAt(app, "Get Started-Delivery Zip Complete");
            device.Tap("Cart");
            device.Tap("CHECKOUT");

            FillDeliveryInfo(device);
            Assert.Contains("entry city: \"Kent\"", device.Screen());   // filled from the place's details
            device.Tap("CONTINUE");

            var screen = device.Screen();
            Assert.Contains("page: PaymentPage", screen);
            Assert.Contains("entry NameEntry: \"Ann Lee\"", screen);
            // The app's places lookups point at the test server, so the suggestion and the city
            // came from it.
            Assert.Equal(app.Server.GooglePlacesBaseUrl, Settings.PlacesAPI);
            Assert.Equal(("1200 Meadow Lane", "Kent", "WA", "98032"), (a.Addr1, a.City, a.State, a.Postal));
            Assert.Equal(("(253) 555-0199", "Cell", "Single Family Home"), (a.Phone1, a.Phone1Type, a.ResidenceTypeName));
            // Continuing saves address and phone on the account and moves its status one step on.
            Assert.Equal("Get Started-Delivery Address Complete", a.Status);
        }

        [Fact]
        public void Delivery_info_with_a_short_phone_number_asks_for_the_required_fields()
        {
            using var app = AppRun.Start();
            var device = app.Device;
            var a = NewCustomerAt(app, "Get Started-Delivery Zip Complete");
            device.Tap("Cart");
            device.Tap("CHECKOUT");
            FillDeliveryInfo(device);
            // The phone is typed again with only seven digits, which makes it incomplete.
            device.Type("Phone1Entry", "(253) 555");

            Assert.Contains("label Provide required fields.", device.TapAndSee("CONTINUE", "Provide required fields."));
            Assert.Contains("page: DeliveryInfoPage", device.Screen());
            // Nothing is saved, not even the street that was filled in correctly.
            Assert.Null(a.Addr1);
        }

        // ---------------------------------------------------------------- payment and billing

        [Fact]
        public void A_declined_card_is_refused_then_a_good_one_is_stored_masked_and_checkout_goes_on()
        {
            using var app = AppRun.Start();
            var device = app.Device;
            var a = NewCustomerAt(app, "Get Started-Delivery Address Complete");
            device.Tap("Cart");
            device.Tap("CHECKOUT");
            FillCard(device, ShopServer.DeclinedCard);

            const string declined = "Your card was declined. Please use another card.";
            // The decline message shows on the payment page and no card is kept.
            Assert.Contains("label " + declined, device.TapAndSee("NEXT", declined));
            Assert.Null(a.Card);

            // Only number and CVV are entered again; the name, month, year and billing address
            // typed before stay in place.
            device.Type("CCEntry", "4111111111111111");
            device.Type("CVVEntry", "123");
            device.Tap("NEXT");

            var screen = device.Screen();
            Assert.Contains("page: ConfirmOrderPage", screen);
            // Only the last four digits are shown, and the server's card record holds them as
            // Last4.
            Assert.Contains("Num.: ************1111", screen);
            Assert.Equal(("Ann Lee", "1111", "8", "2029"), (a.Card.NameOnCard, a.Card.Last4, a.Card.ExpMonth, a.Card.ExpYear));
            Assert.Equal(("1200 Meadow Lane", "Kent", "WA", "98032"), (a.Card.Addr1, a.Card.City, a.Card.State, a.Card.Postal));
            Assert.Equal("Get Started-Payment Info Complete", a.Status);
        }

        [Fact]
        public void Card_filled_first_then_same_as_delivery_address_is_saved()
        {
            using var app = AppRun.Start();
            var device = app.Device;
            var a = NewCustomerAt(app, "Get Started-Delivery Address Complete");
            device.Tap("Cart");
            device.Tap("CHECKOUT");
            device.Type("NameEntry", "Ann Lee");
            device.Type("CCEntry", "4111111111111111");
            device.Type("MonthEntry", "08 August");
            device.Type("YearEntry", "2029");
            device.Type("CVVEntry", "123");
            // Here the card is filled first and SAME AS DELIVERY ADDRESS is tapped last; the
            // billing address is still saved.
            device.Tap("SAME AS DELIVERY ADDRESS");
            device.Tap("NEXT");

            Assert.Contains("page: ConfirmOrderPage", device.Screen());
            Assert.Equal(("1200 Meadow Lane", "Kent", "WA", "98032"), (a.Card.Addr1, a.Card.City, a.Card.State, a.Card.Postal));
        }

        [Theory]
        [InlineData(null, "Update/Provide Required fields.")]       // nothing filled in
        [InlineData("12", "Please provide required fields.")]       // all filled in, CVV under 3 digits
        public void Payment_without_what_it_needs_asks_for_it(string cvv, string message)
        {
            using var app = AppRun.Start();
            var device = app.Device;
            var a = NewCustomerAt(app, "Get Started-Delivery Address Complete");
            device.Tap("Cart");
            device.Tap("CHECKOUT");
            // With null nothing is typed at all; otherwise a full card is entered and then given a
            // two-digit CVV.
            if (cvv != null) { FillCard(device, "4111111111111111"); device.Type("CVVEntry", cvv); }

            // The empty form and the short CVV each show their own wording, and no card is saved
            // in either case.
            Assert.Contains("label " + message, device.TapAndSee("NEXT", message));
            Assert.Null(a.Card);
        }

        [Fact]
        public void A_customer_whose_card_was_declined_is_held_on_the_payment_modal_until_a_new_card_is_saved()
        {
            using var app = AppRun.Start();
            var device = app.Device;
            // The Facebook login returns this profile; AppRun resets UserData at the start of
            // every run.
            Plugin.FacebookClient.CrossFacebookClient.UserData = "{\"id\":\"fb-20002\",\"email\":\"max.fb@example.com\",\"first_name\":\"Max\",\"last_name\":\"Berg\"}";
            device.Tap("More");
            device.Tap("Continue with Facebook");

            // Back is tried on the payment modal Max lands on after logging in.
            device.Back();
            var screen = device.Screen();
            Assert.Contains("page: PaymentPage", screen);                    // Back is blocked
            Assert.DoesNotContain("SCAN CARD", screen);                      // no camera to scan a card with
            device.Type("CCEntry", "4111111111111111");
            device.Type("MonthEntry", "08 August");
            device.Type("YearEntry", "2029");
            device.Type("CVVEntry", "123");
            // SAVE stores the card and lets the app go on to the home greeting.
            device.Tap("SAVE");

            Assert.Contains("label Hi Max", device.Screen());
            var max = Me(app);
            Assert.Equal(("1111", "8", "2029"), (max.Card.Last4, max.Card.ExpMonth, max.Card.ExpYear));
            // The account status still reads Active-CC Resubmit after the save.
            Assert.Equal("Active-CC Resubmit", max.Status);
        }

        [Fact]
        public void A_saved_cards_billing_address_alone_is_changed_and_the_card_is_kept()
        {
            using var app = AppRun.Start();
            var device = app.Device;
            app.LogIn();
            // Jane already has a saved card, and Payment Info opens it for editing.
            device.Tap("Payment Info");
            // SAVE with nothing changed is refused first with the required-fields message.
            Assert.Contains("label Update/Provide Required fields.", device.TapAndSee("SAVE", "Update/Provide Required fields."));
            device.Type("AddrEntry", "9 Pin", stay: true);
            // The suggestion fills in the city and zip, Federal Way 98003.
            device.Tap("9 Pine Court");
            device.Type("addr2", "Suite 2");
            device.Tap("SAVE");

            var card = app.Server.State.FindAccount(AppRun.Jane).Card;
            Assert.Equal(("9 Pine Court", "Suite 2", "Federal Way", "98003"), (card.Addr1, card.Addr2, card.City, card.Postal));
            // The card's last four digits and expiry are left untouched.
            Assert.Equal(("1111", "8", "2029"), (card.Last4, card.ExpMonth, card.ExpYear));
        }

        // ---------------------------------------------------------------- confirm order

        [Fact]
        public void Confirm_order_takes_a_coupon_and_edits_the_delivery_info()
        {
            using var app = AppRun.Start();
            var device = app.Device;
            var a = NewCustomerAt(app, "Get Started-Payment Info Complete");
            device.Tap("Cart");
            device.Tap("CHECKOUT");

            device.Tap("ADD COUPON CODE");
            // APPLY COUPON with an empty entry gives the app's own error first.
            Assert.Contains("label err: Invalid Coupon Code.", device.TapAndSee("APPLY COUPON", "Invalid Coupon Code."));
            device.Type("entry", "WELCOME10", stay: true);
            device.Tap("APPLY COUPON");
            // Editing the delivery info goes to DeliveryInfoPage, and CONTINUE brings the app back
            // to Confirm Order with the coupon still applied.
            device.Tap("EDIT DELIVERY INFO");
            Assert.Contains("page: DeliveryInfoPage", device.Screen());
            device.Type("SpDelInstrEntry", "Leave at the back door");
            device.Tap("CONTINUE");

            var screen = device.Screen();
            Assert.Contains("page: ConfirmOrderPage", screen);
            Assert.Contains("Coupon: WELCOME10", screen);
            // The full checkout at the end of this class places the same cart for 19.46 with no
            // coupon, so WELCOME10 takes 1.55 off here.
            Assert.Contains("Total: $17.91", screen);
            Assert.Equal("WELCOME10", a.Coupon);
            Assert.Equal("Leave at the back door", a.DeliveryInstructions);

            device.Tap("EDIT PAYMENT INFO");
            Assert.Contains("page: PaymentPage", device.Screen());
        }

        [Fact]
        public void Confirm_order_with_an_expired_card_shows_the_servers_errors()
        {
            using var app = AppRun.Start();
            var device = app.Device;
            var a = NewCustomerAt(app, "Get Started-Payment Info Complete");
            // The card is made expired on the server before checkout starts.
            lock (app.Server.State) a.Card.ExpYear = "2024";
            device.Tap("Cart");
            device.Tap("CHECKOUT");

            device.Tap("CONFIRM ORDER");

            var screen = device.Screen();
            Assert.Contains("page: ConfirmOrderPage", screen);
            // The server's error text is shown on the confirm page, and no order is placed.
            Assert.Contains("Your card has expired. Please update your payment information.", screen);
            Assert.Empty(a.Orders);
        }

        // ---------------------------------------------------------------- order completed

        [Fact]
        public void New_customer_checks_out_from_the_cart_to_the_welcome_page_and_the_order_is_placed()
        {
            using var app = AppRun.Start();
            var device = app.Device;
            var a = NewCustomerAt(app, "Get Started-Delivery Zip Complete");
            device.Tap("Cart");
            device.Tap("CHECKOUT");
            FillDeliveryInfo(device);
            device.Tap("CONTINUE");
            FillCard(device, "4111111111111111");
            device.Tap("NEXT");
            device.Tap("CONFIRM ORDER");

            Assert.Contains("label WELCOME TO THE FAMILY", device.Screen());
            var order = Assert.Single(a.Orders);
            // The order carries the two cart items and then a delivery fee line, in that order.
            Assert.Equal(new[] { "Whole Milk, Half Gallon", "Sourdough Loaf", "Delivery fee" }, order.Lines.Select(l => l.Name));
            Assert.Equal(19.46m, order.Amount);
            // Placing the order moves the status to Pending-Review.
            Assert.Equal("Pending-Review", a.Status);

            // DONE leaves the welcome page for Home, with the Home tab selected.
            device.Tap("DONE");

            var screen = device.Screen();
            Assert.Contains("page: HomePage", screen);
            Assert.Contains("tabs: *Home | Shop | Alerts | Cart | More", screen);
        }
    }
}
