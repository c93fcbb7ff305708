/*
 * Drives the app through its device across browsing, search, item details, cart changes, the
 * recommended-items popup, the confirmation page and reviews. Results are checked both on the
 * screen text and in the server's state: Jane's cart lines, request log and new reviews. Cart
 * lines carry a kind ("SO" for the standing order, "ND" for next delivery only) and a frequency
 * code such as "EW" or "EoW". Tests that call LogIn without arguments then read Jane's account,
 * and several set up her cart, skips or recently viewed items in server state before logging in.
 */
using System.Linq;
using EldeVia.Device;
using EldeVia.Server;
using Xunit;

namespace EldeVia.Tests
{
    // Home, shop tiles, category listing, item details, quick add, the recommended-items popup, the
    // added-to-cart confirmation and product reviews.
    public class ShoppingTests
    {
        /// <summary>
        /// Looks the account up again on each call, so assertions see the state after the device's
        /// requests.
        /// </summary>
        static Account Jane(AppRun app) => app.Server.State.FindAccount("jane.doe@example.com");

        /// <summary>
        /// Returns null when no line matches, which the checks that nothing was added rely on.
        /// SingleOrDefault throws if two lines match, so a duplicated line also fails a test.
        /// </summary>
        static CartLine Line(AppRun app, int itemId, string kind) => Jane(app).Cart.SingleOrDefault(l => l.ItemId == itemId && l.Kind == kind);

        [Fact]
        public void Home_banner_opens_its_category_and_a_top_pick_its_details()
        {
            using var app = AppRun.Start();
            var device = app.Device;

            // Runs as a guest, with no login, so item details later offer LOGIN / REGISTER instead
            // of an add button.
            device.Tap("Shop Dairy");
            var screen = device.Screen();
            Assert.Contains("page: CategoryItemListing", screen);
            Assert.Contains("label Dairy", screen);
            Assert.Contains("Aged Cheddar, 8 oz", screen);

            device.Back();
            device.Tap("Honeycrisp Apples, 3 lb");
            screen = device.Screen();
            Assert.Contains("page: ItemDetailsPage \"Honeycrisp Apples, 3 lb\"", screen);
            Assert.Contains("label Price: $5.99", screen);
            Assert.Contains("button [LOGIN / REGISTER]", screen);
        }

        // A related product opens its own details, which show whether it has each feature.
        [Fact]
        public void A_related_product_opens_its_details_with_each_features_value()
        {
            using var app = AppRun.Start();
            var device = app.Device;

            device.Tap("Honeycrisp Apples, 3 lb");
            device.Tap("Organic Bananas, Bunch");

            var screen = device.Screen();
            Assert.Contains("page: ItemDetailsPage \"Organic Bananas, Bunch\"", screen);
            // Features are shown as name and value label pairs, with the value written as True or
            // False.
            Assert.Contains("label Local\nlabel False\nlabel Organic\nlabel True", screen);
        }

        // The search box on Home lists what matches; blank text is ignored.
        [Fact]
        public void Search_from_home_lists_the_matching_products_and_ignores_blank_text()
        {
            using var app = AppRun.Start();
            var device = app.Device;

            // Whitespace-only text must leave the Home page in place rather than open an empty
            // results listing.
            device.Search("   ");
            Assert.Contains("page: HomePage", device.Screen());

            device.Search("milk");
            var screen = device.Screen();
            Assert.Contains("page: CategoryItemListing", screen);
            Assert.Contains("label Results for \"milk\"", screen);
            Assert.Contains("Whole Milk, Half Gallon", screen);
            Assert.Contains("Chocolate Milk, Quart", screen);
            Assert.DoesNotContain("Sourdough Loaf", screen);
        }

        [Fact]
        public void Shop_tile_opens_its_category_listing()
        {
            using var app = AppRun.Start();
            var device = app.Device;

            device.Tap("Shop");
            Assert.Contains("label 3 items", device.Screen());
            device.Tap("Bakery");

            var screen = device.Screen();
            Assert.Contains("page: CategoryItemListing", screen);
            Assert.Contains("label Bakery", screen);
            Assert.Contains("Holiday Stollen", screen);
            Assert.DoesNotContain("Whole Milk", screen);
        }

        [Fact]
        public void Category_picker_and_filter_narrow_the_listing()
        {
            using var app = AppRun.Start();
            var device = app.Device;
            device.Tap("Shop");
            device.Tap("Dairy");

            device.Tap("Categories");
            // The category picker shows how many items each category holds, in parentheses.
            Assert.Contains("label Cheese & Butter (2)", device.Screen());
            device.Tap("Cheese & Butter");
            var screen = device.Screen();
            Assert.Contains("label Cheese & Butter", screen);
            Assert.Contains("Salted Butter, 1 lb", screen);
            Assert.DoesNotContain("Whole Milk", screen);

            device.Tap("Filter");
            device.Tap("Organic");
            screen = device.Screen();
            Assert.Contains("label (Organic)", screen);
            // The count follows the filter: Cheese & Butter lists two items, and the Organic
            // filter leaves one.
            Assert.Contains("label htmlLabel: 1 products", screen);     // counts what the filter leaves
            Assert.Contains("Aged Cheddar, 8 oz", screen);
            Assert.DoesNotContain("Salted Butter", screen);
        }

        // A guest goes to log in first, then adds the item weekly and sees the confirmation.
        [Fact]
        public void Guest_logs_in_from_item_details_and_adds_the_item_weekly()
        {
            using var app = AppRun.Start();
            var device = app.Device;
            device.Tap("Honeycrisp Apples, 3 lb");

            device.Tap("LOGIN / REGISTER");
            Assert.Contains("page: LoginPage", device.Screen());
            device.Type("EmailEntry", "jane.doe@example.com");
            device.Type("PasswordEntry", "Fresh#Milk1");
            // The test goes straight on to Select Frequency after LOG IN, so login must return to
            // the same item's details.
            device.Tap("LOG IN");

            device.Tap("Select Frequency");
            device.Answer("Weekly");
            device.Type("qty", "3");
            device.Tap("ADD TO ORDER");

            var screen = device.Screen();
            Assert.Contains("page: ConfirmationPage", screen);
            Assert.Contains("label Quantity: 3", screen);
            Assert.Contains("every week", screen);
            var line = Line(app, 301, "SO");
            // Weekly is stored as frequency "EW" on a standing-order ("SO") line with the typed
            // quantity.
            Assert.Equal(("EW", 3), (line.Frequency, line.Qty));
        }

        // Changing the frequency of an item in the standing order, starting a week later.
        [Fact]
        public void Customer_changes_an_item_to_every_other_week()
        {
            using var app = AppRun.Start();
            var device = app.Device;
            app.LogIn();
            device.Tap("Home");
            device.Tap("Whole Milk, Half Gallon");
            // Jane's cart already holds milk, so the page shows UPDATE ORDER, and her quantity of
            // 2 is expected to stay.
            Assert.Contains("button [UPDATE ORDER]", device.Screen());

            device.Tap("Select Frequency");
            device.Answer("Every Other Week");
            Assert.Contains("actionsheet: When would you like to start?", device.Screen());
            // Only the start of the caption is fixed here, so Button reads the full text off the
            // screen before answering.
            device.Answer(Button(device, "One Week Later"));
            device.Tap("UPDATE ORDER");

            Assert.Contains("page: ConfirmationPage", device.Screen());
            var line = Line(app, 101, "SO");
            Assert.Equal(("EoW", 2), (line.Frequency, line.Qty));
            // Starting a week later puts the line on the opposite week parity. If the next
            // delivery falls in ISO week 10 (even), IsOdd must be true, and the line starts in
            // week 11.
            Assert.Equal(System.Globalization.ISOWeek.GetWeekOfYear(app.Server.NextDeliveryDate(Jane(app))) % 2 == 0, line.IsOdd);
        }

        // A new customer still getting started changes an every-other-week item (the page sends EOW).
        [Fact]
        public void New_customer_updates_an_every_other_week_item()
        {
            using var app = AppRun.Start();
            var device = app.Device;
            CheckoutTests.Register(device, "ann.lee@example.com");
            var ann = app.Server.State.FindAccount("ann.lee@example.com");
            // Added straight to server state, so the item details open on an existing
            // every-other-week standing-order line.
            ann.Cart.Add(new CartLine { ItemId = 101, Kind = "SO", Frequency = "EoW", Qty = 2 });
            device.Tap("Home");
            device.Tap("Whole Milk, Half Gallon");
            Assert.Contains("label Every Other Week", device.Screen());

            device.Type("qty", "3");
            device.Tap("UPDATE ORDER");

            Assert.Contains("page: ConfirmationPage", device.Screen());
            Assert.Equal(("EoW", 3), (ann.Cart.Single().Frequency, ann.Cart.Single().Qty));
        }

        /// <summary>
        /// Cuts the screen text at brackets, bars and newlines, and returns the first trimmed piece
        /// that starts with the prefix. First throws when none does, which fails the test.
        /// </summary>
        static string Button(DeviceHost device, string start) =>
            device.Screen().Split('[', ']', '|', '\n').Select(b => b.Trim()).First(b => b.StartsWith(start));

        // The checks before the cart is updated.
        [Theory]
        [InlineData("Honeycrisp Apples, 3 lb", null, "1", null, "Please select a delivery frequency.")]
        [InlineData("Honeycrisp Apples, 3 lb", "Weekly", "More", null, "Please type a quantity to be delivered.")]
        [InlineData("Honeycrisp Apples, 3 lb", "Weekly", "More", "00", "Quantity cannot be zero.")]     // a lone 0 the page clears
        [InlineData("Honeycrisp Apples, 3 lb", "Weekly", "More", "abc", "Please input numbers only.")]
        [InlineData("Whole Milk, Half Gallon", "Next Delivery Only", "2", null, "Quantity did not change.")]
        public void Item_details_checks_the_frequency_and_quantity(string item, string frequency, string qty, string typed, string message)
        {
            // In each row the cart, the quantity and the request log must all show that nothing
            // was sent.
            using var app = AppRun.Start();
            var device = app.Device;
            app.LogIn();
            device.Tap("Home");
            device.Tap(item);
            // Projected to tuples so the before and after lists compare by field values.
            var cart = Jane(app).Cart.Select(l => (l.ItemId, l.Kind, l.Frequency, l.Qty)).ToList();

            if (frequency != null) { device.Tap("Select Frequency"); device.Answer(frequency); }
            // Choosing "More" reveals qtyEntry, where the typed rows enter their text. The other
            // rows pick a quantity directly.
            device.Type("qty", qty);
            if (typed != null) device.Type("qtyEntry", typed);
            // Milk is already in the cart, so its page offers UPDATE ORDER. For milk, Next
            // Delivery Only with the same quantity of 2 counts as no change.
            device.Tap(item == "Whole Milk, Half Gallon" ? "UPDATE ORDER" : "ADD TO ORDER");

            Assert.Contains(message, device.Screen());
            Assert.Equal(cart, Jane(app).Cart.Select(l => (l.ItemId, l.Kind, l.Frequency, l.Qty)).ToList());
            // No UpdateCart request under Jane's address may reach the server when a check fails.
            Assert.DoesNotContain("UpdateCart jane.doe@example.com", app.Server.State.RequestLog);
        }

        [Fact]
        public void Quick_add_on_a_listing_puts_one_in_the_next_delivery_and_plus_adds_another()
        {
            using var app = AppRun.Start();
            var device = app.Device;
            app.LogIn();
            device.Tap("Shop");
            device.Tap("Produce");

            // Quick add creates a next-delivery ("ND") line with quantity 1. The plus button then
            // raises that same line to 2 rather than adding a second line.
            device.TapIn("Organic Bananas, Bunch", "ic_quick_add");
            Assert.Contains("label 1 in your next delivery", device.Screen());
            Assert.Equal(1, Line(app, 302, "ND").Qty);

            device.TapIn("Organic Bananas, Bunch", "+");
            Assert.Contains("label 2 in your next delivery", device.Screen());
            Assert.Equal(2, Line(app, 302, "ND").Qty);
        }

        // A skipped next delivery or a locked order stops quick add with its message.
        [Theory]
        [InlineData(true, "ic_quick_add_disabled", "confirm: Warning | Your next delivery is skipped. [OK | Manage Delivery Skips]")]
        [InlineData(false, "ic_quick_add", "alert: Warning | Your next delivery is being packed and can no longer be changed. [Close]")]
        public void Quick_add_says_why_it_cannot_add(bool skipped, string icon, string message)
        {
            using var app = AppRun.Start();
            var jane = Jane(app);
            // One row marks the next delivery date as skipped, and the other locks the order. With
            // a skipped delivery the tile shows the disabled icon, so that is the one tapped.
            if (skipped) jane.Skips.Add(app.Server.NextDeliveryDate(jane)); else jane.OrderLocked = true;
            var device = app.Device;
            app.LogIn();
            device.Tap("Home");

            device.TapIn("Honeycrisp Apples, 3 lb", icon);

            Assert.Contains(message, device.Screen());
            // Neither case may create a next-delivery line for the item.
            Assert.Null(Line(app, 301, "ND"));
        }

        // After logging in, the first listing offers the items viewed before; one is added from the popup.
        [Fact]
        public void Recommended_items_popup_adds_an_item_with_its_frequency()
        {
            using var app = AppRun.Start();
            // Recently viewed items are seeded before login, so the popup appears on the first
            // listing after logging in.
            Jane(app).RecentlyViewed.AddRange(new[] { 303, 104, 101 });
            var device = app.Device;
            app.LogIn();
            var screen = device.Screen();
            Assert.Contains("label Recently viewed", screen);
            Assert.DoesNotContain("Whole Milk", screen);            // already in her next delivery

            device.TapIn("Rainbow Carrots, 2 lb", "frq");
            device.Answer("Weekly");
            device.Type("qty", "2");
            // The popup's own ADD TO ORDER inside the carrots entry is tapped, not a page button.
            device.TapIn("Rainbow Carrots, 2 lb", "ADD TO ORDER");

            // After adding, the popup keeps showing the chosen frequency in its frq field.
            Assert.Contains("entry frq: \"Weekly\"", device.Screen());
            var line = Line(app, 303, "SO");
            Assert.Equal(("EW", 2), (line.Frequency, line.Qty));
        }

        // An item of the standing order that is not in this week's delivery is not offered again.
        [Fact]
        public void Recommended_items_popup_leaves_out_the_standing_order()
        {
            using var app = AppRun.Start();
            var jane = Jane(app);
            jane.Cart.Add(new CartLine { ItemId = 103, Kind = "SO", Frequency = "EoW", Qty = 3,
                IsOdd = System.Globalization.ISOWeek.GetWeekOfYear(app.Server.NextDeliveryDate(jane)) % 2 == 0 });
            jane.RecentlyViewed.AddRange(new[] { 103, 303 });
            app.LogIn();

            var screen = app.Device.Screen();
            Assert.Contains("label Recently viewed", screen);
            Assert.DoesNotContain("Aged Cheddar", screen);
        }

        // The popup's checks.
        [Theory]
        [InlineData(null, "Please select a delivery frequency.")]
        [InlineData("More", "Please check your quantity.")]
        public void Recommended_items_popup_checks_the_frequency_and_quantity(string qty, string message)
        {
            using var app = AppRun.Start();
            Jane(app).RecentlyViewed.Add(303);
            var device = app.Device;
            app.LogIn();

            // A null row never opens the frequency picker. "More" picks a frequency but types no
            // number.
            if (qty != null) { device.TapIn("Rainbow Carrots, 2 lb", "frq"); device.Answer("Weekly"); device.Type("qty", qty); }
            device.TapIn("Rainbow Carrots, 2 lb", "ADD TO ORDER");

            Assert.Contains(message, device.Screen());
            // Neither check may create a standing-order line for the carrots.
            Assert.Null(Line(app, 303, "SO"));
        }

        // The confirmation leads to the cart, or back to shopping where the item was found.
        [Theory]
        [InlineData("REVIEW ORDER", "page: CartPage", "tabs: Home | Shop | Alerts | *Cart | More")]
        [InlineData("CONTINUE SHOPPING", "page: CategoryItemListing", "tabs: Home | *Shop | Alerts | Cart | More")]
        public void Confirmation_goes_to_the_cart_or_back_to_shopping(string button, string page, string tabs)
        {
            using var app = AppRun.Start();
            var device = app.Device;
            app.LogIn();
            device.Tap("Shop");
            device.Tap("Produce");
            device.Tap("Honeycrisp Apples, 3 lb");
            device.Tap("Select Frequency");
            // Next Delivery Only produces an "ND" line with quantity 1, which both rows check
            // after leaving the confirmation.
            device.Answer("Next Delivery Only");
            device.Tap("ADD TO ORDER");
            // The confirmation shows a recommendations section before either button is used.
            Assert.Contains("label YOU MAY ALSO BE INTERESTED IN", device.Screen());

            // REVIEW ORDER opens the Cart tab. CONTINUE SHOPPING returns to the Produce listing on
            // the Shop tab where the item was found.
            device.Tap(button);

            var screen = device.Screen();
            Assert.Contains(page, screen);
            Assert.Contains(tabs, screen);
            Assert.Contains("Honeycrisp Apples, 3 lb", screen);
            Assert.Equal(1, Line(app, 301, "ND").Qty);
        }

        [Fact]
        public void Customer_writes_a_product_review()
        {
            using var app = AppRun.Start();
            var device = app.Device;
            app.LogIn();
            device.Tap("Home");
            device.Tap("Honeycrisp Apples, 3 lb");
            device.Tap("Write a Review");

            device.Type("Review title", "Crisp and sweet");
            device.Type("Review text", "Perfect for pies.");
            // The fourth star sets the rating, stored as the decimal 4.
            device.Tap("star4");
            device.Tap("SUBMIT REVIEW");

            Assert.Contains("Thank you. Your product review will be posted once approved.", device.Screen());
            // Assert.Single fails unless exactly one review was recorded, and returns it for the
            // field checks.
            var review = Assert.Single(app.Server.State.NewReviews);
            Assert.Equal((301, "jane.doe@example.com", "Crisp and sweet", "Perfect for pies.", 4m),
                (review.ProductId, review.Author, review.Title, review.Text, review.Rating));
        }

        // The review's checks.
        [Theory]
        [InlineData("", "Perfect for pies.", "Review title is required.")]
        [InlineData("Crisp and sweet", "", "Review text is required.")]
        public void A_review_needs_a_title_and_a_text(string title, string text, string message)
        {
            using var app = AppRun.Start();
            var device = app.Device;
            app.LogIn();
            device.Tap("Home");
            device.Tap("Honeycrisp Apples, 3 lb");
            device.Tap("Write a Review");

            device.Type("Review title", title);
            device.Type("Review text", text);
            device.Tap("SUBMIT REVIEW");

            // The message is expected as a label on the page, and no review may reach the server.
            Assert.Contains("label " + message, device.Screen());
            Assert.Empty(app.Server.State.NewReviews);
        }
    }
}
