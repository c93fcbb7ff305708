/*
 * These tests drive the app through a simulated device (Tap, Type, Link, Resume, Back) and then
 * check two things: the text of the rendered screen, and the server's State (accounts, sessions,
 * password resets, request log, app version). Screen checks look for lines in a "kind Name: text"
 * form, such as "label MsgLbl: ...", and the tab strip marks the selected tab with "*". Each test
 * starts its own AppRun and disposes it through using. Tests that change State directly lock on it
 * first, as MailedResetLink does. Login status is read from the static Settings and is then
 * matched against the session stored under Settings.Token.
 */
using System;
using System.Linq;
using EldeVia.Server;
using Xunit;

namespace EldeVia.Tests
{
    // Forgot and reset password, registration (zip code, create account), login options, log out, and the
    // update check that can lock the app.
    public class AccountAccessTests
    {
        /// <summary>
        /// Returns null when no account has the email, which lets tests prove an email was renamed
        /// away. SingleOrDefault throws if two accounts share the email.
        /// </summary>
        static Account Account(AppRun app, string email) => app.Server.State.Accounts.SingleOrDefault(a => a.Email == email);

        /// <summary>The reset link the server mailed to <paramref name="email"/>, as if the user asked for it.</summary>
        static string MailedResetLink(AppRun app, string email, DateTime expires)
        {
            // The token is built from the expiry's ticks, so links with different expiry times get
            // different tokens. The email is escaped for the query string, so "@" becomes "%40".
            var link = $"https://www.farmshop.example/passwordrecovery/confirm?token=t-{expires.Ticks}&email={Uri.EscapeDataString(email)}";
            // The record holds the same Token and Expires the link carries, so opening the link
            // reaches the reset or expiry handling without going through the forgot-password
            // screens.
            lock (app.Server.State)
                app.Server.State.PasswordResets.Add(new PasswordReset { Email = email, Token = $"t-{expires.Ticks}", Expires = expires, Link = link });
            return link;
        }

        // ---------------------------------------------------------------- forgot password

        [Fact]
        public void Forgot_password_sends_the_reset_instructions()
        {
            using var app = AppRun.Start();
            var device = app.Device;

            device.Tap("More");
            device.Tap("Forgot Password?");
            device.Type("EmailEntry", "jane.doe@example.com");
            // The second argument is text expected on the screen after the tap, and the screen
            // text that comes back is checked below.
            var screen = device.TapAndSee("SUBMIT", "We sent");

            Assert.Contains("label MsgLbl: We sent instructions to reset your password to jane.doe@example.com.", screen);
            // After a successful submit the email field is emptied, which the screen shows as a
            // pair of empty quotes.
            Assert.Contains("entry EmailEntry: \"\"", screen);
            // The request must have created a server-side reset record whose link points at the
            // confirm path with a token.
            Assert.Contains(app.Server.State.PasswordResets, p => p.Email == "jane.doe@example.com" && p.Link.Contains("/passwordrecovery/confirm?token="));
        }

        /// <summary>
        /// The rows cover an empty email, a malformed one and one with no account. In every case
        /// the app shows a message and no reset record is created.
        /// </summary>
        [Theory]
        [InlineData("", "Please provide your email and try again")]
        [InlineData("jane.doe@", "Please check your email and try again")]
        [InlineData("nobody@example.com", "We could not find an account with that email.")]
        public void Forgot_password_checks_the_email(string email, string expected)
        {
            using var app = AppRun.Start();
            var device = app.Device;

            device.Tap("More");
            device.Tap("Forgot Password?");
            device.Type("EmailEntry", email);
            device.Tap("SUBMIT");

            Assert.Contains("label MsgLbl: " + expected, device.Screen());
            Assert.Empty(app.Server.State.PasswordResets);
        }

        // ---------------------------------------------------------------- reset password (deep link)

        [Fact]
        public void Reset_link_from_the_mail_opens_the_reset_page_and_the_new_password_logs_in()
        {
            using var app = AppRun.Start();
            var device = app.Device;
            device.Tap("More");
            device.Tap("Forgot Password?");
            device.Type("EmailEntry", "jane.doe@example.com");
            device.Tap("SUBMIT");
            device.Tap("CLOSE");

            // Single() requires that the one submit above produced exactly one reset record. Its
            // link is then opened as a deep link.
            device.Link(app.Server.State.PasswordResets.Single().Link);
            Assert.Contains("page: ResetPasswordPage", device.Screen());
            device.Type("NewPassEntry", "Milk#22");
            device.Type("ConfPassEntry", "Milk#22");
            device.Tap("CHANGE PASSWORD");

            // After the change the app is logged in and on the Home tab, not back on the reset
            // page.
            Assert.Contains("tabs: *Home | Shop | Alerts | Cart | More", device.Screen());
            Assert.False(Settings.IsGuest);
            Assert.Equal("Milk#22", Account(app, "jane.doe@example.com").Password);
            // The session the app now holds, looked up by its stored token, must belong to the
            // reset account.
            Assert.Equal("jane.doe@example.com", app.Server.State.Sessions[Settings.Token].Account.Email);
        }

        /// <summary>
        /// Each row breaks one rule: an empty new password, one with no uppercase letter, an empty
        /// confirmation, or a mismatch.
        /// </summary>
        [Theory]
        [InlineData("", "Fresh#Milk2", "New Password is Required.")]
        [InlineData("fresh", "fresh", "Please use alphanumeric characters with at least one uppercase character.")]
        [InlineData("Fresh#Milk2", "", "Confirm New Password is Required.")]
        [InlineData("Fresh#Milk2", "Fresh#Milk3", "The new password and confirmation password do not match.")]
        public void Reset_password_checks_both_passwords_before_asking_the_server(string password, string confirm, string expected)
        {
            using var app = AppRun.Start();
            var device = app.Device;

            // The link is valid for one hour from now, so only the page's own checks can reject
            // the input.
            device.Link(MailedResetLink(app, "jane.doe@example.com", DateTime.Now.AddHours(1)));
            device.Type("NewPassEntry", password);
            device.Type("ConfPassEntry", confirm);
            device.Tap("CHANGE PASSWORD");

            var screen = device.Screen();
            Assert.Contains("page: ResetPasswordPage", screen);
            Assert.Contains(expected, screen);
            // No request path in the log starts with the reset endpoint, which shows the app
            // rejected the input itself without calling the server.
            Assert.DoesNotContain(app.Server.State.RequestLog, l => l.StartsWith("/passwordreset"));
        }

        [Fact]
        public void Expired_reset_link_opens_forgot_password_with_the_servers_message()
        {
            using var app = AppRun.Start();
            var device = app.Device;

            // The expiry is one hour in the past, so the link is refused. The app then shows the
            // forgot-password page with the server's message and the email from the link filled
            // in.
            device.Link(MailedResetLink(app, "jane.doe@example.com", DateTime.Now.AddHours(-1)));

            var screen = device.Screen();
            Assert.Contains("page: ForgotPasswordPage", screen);
            Assert.Contains("label MsgLbl: This password reset link has expired. Please request a new one.", screen);
            Assert.Contains("entry EmailEntry: \"jane.doe@example.com\"", screen);
        }

        // ---------------------------------------------------------------- register step 1: zip code

        [Fact]
        public void Zip_code_in_the_service_area_leads_to_creating_the_account()
        {
            using var app = AppRun.Start();
            var device = app.Device;

            device.Tap("More");
            device.Tap("GET STARTED");
            device.Type("ZipCodeEntry", "98032");
            device.Tap("CONTINUE");

            Assert.Contains("page: RegisterPage", device.Screen());
            Assert.Equal("98032", Settings.ZipCode);
            // The request log shows the zip code was checked with the server, not only on the
            // page.
            Assert.Contains(app.Server.State.RequestLog, l => l.StartsWith("/checkzipcode"));
        }

        [Fact]
        public void Zip_code_field_keeps_five_digits_and_sends_them()
        {
            using var app = AppRun.Start();
            var device = app.Device;

            device.Tap("More");
            device.Tap("GET STARTED");
            // Given "98032-1234", the field keeps only the first five digits, so "98032" is what
            // is stored in Settings.ZipCode.
            device.Type("ZipCodeEntry", "98032-1234");
            device.Tap("CONTINUE");

            Assert.Contains("page: RegisterPage", device.Screen());
            Assert.Equal("98032", Settings.ZipCode);
        }

        /// <summary>
        /// The empty and four-digit codes fail on the page. "99999" passes the format check but the
        /// server refuses it. Every case stays on ZipcodePage.
        /// </summary>
        [Theory]
        [InlineData("", "Please provide your Postal Zip Code.")]
        [InlineData("9803", "Please check your Postal Zip Code.")]
        [InlineData("99999", "Sorry, we don't deliver to 99999 yet.")]
        public void Zip_code_is_checked_on_the_page_and_by_the_server(string zip, string expected)
        {
            using var app = AppRun.Start();
            var device = app.Device;

            device.Tap("More");
            device.Tap("GET STARTED");
            device.Type("ZipCodeEntry", zip);
            device.Tap("CONTINUE");

            var screen = device.Screen();
            Assert.Contains("page: ZipcodePage", screen);
            Assert.Contains("label ZipValidationLbl: " + expected, screen);
        }

        // ---------------------------------------------------------------- register step 2: create account

        static void GoToCreateAccount(AppRun app)
        {
            // Leaves the device on RegisterPage with Settings.ZipCode set to "98032", the postal
            // code that new accounts are expected to carry.
            app.Device.Tap("More");
            app.Device.Tap("GET STARTED");
            app.Device.Type("ZipCodeEntry", "98032");
            app.Device.Tap("CONTINUE");
        }

        [Fact]
        public void New_customer_creates_an_account_and_lands_on_the_Shop_tab_root()
        {
            using var app = AppRun.Start();
            var device = app.Device;
            // Starting inside a Shop category lets the test check that registration returns to the
            // Shop tab's root page rather than to the category.
            device.Tap("Shop");
            device.Tap("DAIRY");
            GoToCreateAccount(app);

            device.Type("EmailEntry", "new.customer@example.com");
            device.Type("PasswordEntry", "Abc123x");          // the app's rule: 6 characters, a number, an upper case letter
            device.Tap("RegisterBtn");

            var screen = device.Screen();
            Assert.Contains("page: ShoppingPage", screen);
            Assert.Contains("tabs: Home | *Shop | Alerts | Cart | More", screen);
            Assert.False(Settings.IsGuest);
            var account = Account(app, "new.customer@example.com");
            // Comparing a tuple checks the stored password and the postal code from step 1 in a
            // single assertion.
            Assert.Equal(("Abc123x", "98032"), (account.Password, account.Postal));
            // Assert.Same checks reference identity: the session points at the very account object
            // stored in State.
            Assert.Same(account, app.Server.State.Sessions[Settings.Token].Account);
        }

        [Fact]
        public void New_customer_registers_with_a_Google_account()
        {
            using var app = AppRun.Start();
            var device = app.Device;
            GoToCreateAccount(app);
            // The Google user must be set before the tap, because it is what the sign-in hands
            // back to the app.
            Plugin.GoogleClient.CrossGoogleClient.User = new Plugin.GoogleClient.Shared.GoogleUser { Id = "google-424242", Email = "gina.g@example.com", Name = "Gina G" };

            device.Tap("Continue with Google");

            Assert.Contains("page: ShoppingPage", device.Screen());
            var account = Account(app, "gina.g@example.com");
            // The account's Social map stores the Google user Id under the key "Google", next to
            // the zip code entered in step 1.
            Assert.Equal(("google-424242", "98032"), (account.Social["Google"], account.Postal));
            Assert.Same(account, app.Server.State.Sessions[Settings.Token].Account);
        }

        [Fact]
        public void Google_account_whose_email_is_taken_shows_the_servers_reason()
        {
            using var app = AppRun.Start();
            GoToCreateAccount(app);
            // The Google user carries the email of the account AppRun already holds, so the server
            // refuses to create a second one.
            Plugin.GoogleClient.CrossGoogleClient.User = new Plugin.GoogleClient.Shared.GoogleUser { Id = "google-424242", Email = AppRun.Jane, Name = "Jane" };

            app.Device.Tap("Continue with Google");

            var screen = app.Device.Screen();
            Assert.Contains("page: RegisterPage", screen);
            // The server's reason appears in a label with no name, so the expected line is "label
            // " followed directly by the text.
            Assert.Contains("label An account with this email already exists. Please log in.", screen);
        }

        /// <summary>
        /// The first four rows fail on the page. The last uses an existing email and is refused by
        /// the server. In no case does the account count change.
        /// </summary>
        [Theory]
        [InlineData("", "Green#Kale7", "label EmailValidationLbl: Please provide your email.")]
        [InlineData("new.customer@", "Green#Kale7", "label EmailValidationLbl: Please check your Email.")]
        [InlineData("new.customer@example.com", "", "label PassValidationLbl: Please provide a password.")]
        [InlineData("new.customer@example.com", "green", "label PassValidationLbl: Password Complexity: 6 Characters, 1 Number, 1 Upper Case Character.")]
        [InlineData("jane.doe@example.com", "Green#Kale7", "label An account with this email already exists. Please log in.")]
        public void Create_account_checks_the_email_and_password(string email, string password, string expected)
        {
            using var app = AppRun.Start();
            var device = app.Device;
            GoToCreateAccount(app);
            // Captured before any input, so the final assertion proves no account was added.
            var accounts = app.Server.State.Accounts.Count;

            device.Type("EmailEntry", email);
            device.Type("PasswordEntry", password);
            device.Tap("RegisterBtn");

            var screen = device.Screen();
            Assert.Contains("page: RegisterPage", screen);
            Assert.Contains(expected, screen);
            Assert.Equal(accounts, app.Server.State.Accounts.Count);
        }

        // ---------------------------------------------------------------- login options

        [Fact]
        public void Customer_changes_the_email_they_log_in_with()
        {
            using var app = AppRun.Start();
            var device = app.Device;
            // After LogIn, the password typed below is the one that the change-email check
            // accepts.
            app.LogIn();
            device.Tap("Login Options");

            device.Type("NewEmailEntry", "jane.new@example.com");
            device.Type("ConfPassEntry", "Fresh#Milk1");
            var screen = device.TapAndSee("chgEmailBtn", "Your changes have been saved.");

            Assert.Contains("label chgEmailSuccessMsg: Your changes have been saved.", screen);
            Assert.Contains("label You log in with jane.new@example.com and we send your receipts there.", screen);
            Assert.NotNull(Account(app, "jane.new@example.com"));
            // The old email no longer finds an account, so the existing account was renamed and
            // not copied.
            Assert.Null(Account(app, "jane.doe@example.com"));
        }

        [Fact]
        public void Customer_asks_to_set_a_new_password_from_login_options()
        {
            using var app = AppRun.Start();
            var device = app.Device;
            app.LogIn();
            device.Tap("Login Options");

            device.Tap("setPss");

            var screen = device.Screen();
            Assert.Contains("label Instructions have been sent to jane.doe@example.com", screen);
            // Once the instructions are sent, the set-password button is gone from the screen.
            Assert.DoesNotContain("setPss", screen);
            Assert.Contains(app.Server.State.PasswordResets, p => p.Email == "jane.doe@example.com");
        }

        [Fact]
        public void Customer_unlinks_their_Google_login()
        {
            using var app = AppRun.Start();
            var device = app.Device;
            app.LogIn();
            device.Tap("Login Options");

            device.Tap("Disconnect Google");

            var screen = device.Screen();
            Assert.DoesNotContain("Disconnect Google", screen);
            // With the only social link removed, the page offers neither a disconnect button nor a
            // prompt to link a social account.
            Assert.DoesNotContain("Link a social account", screen);
            Assert.False(Account(app, "jane.doe@example.com").Social.ContainsKey("Google"));
        }

        /// <summary>
        /// The rows cover a malformed email, an empty password and a wrong password. The account
        /// keeps its original email in every case.
        /// </summary>
        [Theory]
        [InlineData("jane.new@", "Fresh#Milk1", "Email is required.")]
        [InlineData("jane.new@example.com", "", "Password is required.")]
        [InlineData("jane.new@example.com", "Wrong#Pass1", "The password is incorrect.")]
        public void Change_email_checks_the_email_and_password(string email, string password, string expected)
        {
            using var app = AppRun.Start();
            var device = app.Device;
            app.LogIn();
            device.Tap("Login Options");

            device.Type("NewEmailEntry", email);
            device.Type("ConfPassEntry", password);
            var screen = device.TapAndSee("chgEmailBtn", expected);

            Assert.Contains("label " + expected, screen);
            Assert.NotNull(Account(app, "jane.doe@example.com"));
        }

        [Fact]
        public void A_server_error_that_replaced_the_email_check_and_is_cleared_is_reported_after_the_tap()
        {
            using var app = AppRun.Start();
            var device = app.Device;
            app.LogIn();
            device.Tap("Login Options");
            device.Type("NewEmailEntry", "jane.new@");
            device.Type("ConfPassEntry", "Wrong#Pass1");
            // The second tap fixes the email, so the request reaches the server, which replies
            // that the password is wrong.
            device.Tap("chgEmailBtn");                      // "Email is required." stays
            device.Type("NewEmailEntry", "jane.new@example.com");

            device.Tap("chgEmailBtn");

            // The message is read from device.Shown right after the tap, instead of calling
            // Screen() again.
            Assert.Contains("label The password is incorrect.", device.Shown);
        }

        // ---------------------------------------------------------------- log out

        [Fact]
        public void Customer_logs_out_from_the_More_tab_and_is_a_guest_again()
        {
            using var app = AppRun.Start();
            var device = app.Device;
            app.LogIn();

            device.Tap("Log Out");
            // Confirms the log-out prompt by choosing its "Log Out" answer.
            device.Answer("Log Out");

            Assert.Contains("tabs: *Home | Shop | Alerts | Cart | More", device.Screen());
            Assert.True(Settings.IsGuest);
            Assert.True(string.IsNullOrEmpty(Settings.Username));
            // The app keeps its token, but the session under that token now belongs to a guest
            // account.
            Assert.True(app.Server.State.Sessions[Settings.Token].Account.IsGuest);
        }

        /// <summary>
        /// Each case breaks the session a different way, and every case ends with the customer
        /// logged out as a guest.
        /// </summary>
        [Theory]
        [InlineData("TOKEN_INVALID")]
        [InlineData("TOKEN_EXPIRED")]
        [InlineData("CUSTOMERID_INVALID")]
        public void A_token_error_from_the_server_logs_the_customer_out(string error)
        {
            using var app = AppRun.Start();
            var device = app.Device;
            app.LogIn();
            var state = app.Server.State;
            lock (state)
            {
                // Removing the session makes the token unknown. Moving the issue date one day past
                // TokenLifetime makes it expired. Removing the account leaves the session pointing
                // at a customer that no longer exists.
                if (error == "TOKEN_INVALID") state.Sessions.Remove(Settings.Token);
                if (error == "TOKEN_EXPIRED") state.Sessions[Settings.Token].Issued = DateTime.Now - state.TokenLifetime - TimeSpan.FromDays(1);
                if (error == "CUSTOMERID_INVALID") state.Accounts.Remove(Account(app, "jane.doe@example.com"));
            }

            // Opening Login Options makes a server call, and the token error in the response
            // triggers the log-out.
            device.Tap("Login Options");

            Assert.Contains("tabs: *Home | Shop | Alerts | Cart | More", device.Screen());
            Assert.True(Settings.IsGuest);
            Assert.True(state.Sessions[Settings.Token].Account.IsGuest);
        }

        // ---------------------------------------------------------------- app update / lock

        [Fact]
        public void Locked_shop_shows_the_lock_page_on_resume_and_Back_does_not_leave_it()
        {
            using var app = AppRun.Start();
            var device = app.Device;
            // The lock flag alone produces the maintenance page, with no update offered.
            lock (app.Server.State) app.Server.State.AppVersion.Locked = true;

            // On resume the app asks the server for version info. The request log shows the call
            // was made as the guest.
            device.Resume();
            // Back is pressed to show that the lock page cannot be left while the lock holds.
            device.Back();

            var screen = device.Screen();
            Assert.Contains("page: LockPage", screen);
            Assert.Contains("label titleLbl: We'll be right back", screen);
            Assert.Contains("label msgLbl: The shop is down for maintenance.", screen);
            Assert.DoesNotContain("UPDATE", screen);
            Assert.Contains("GetAppVersionInfo guest@farmshop.example", app.Server.State.RequestLog);

            // Clearing the flag and resuming again takes the app back to HomePage.
            lock (app.Server.State) app.Server.State.AppVersion.Locked = false;
            device.Resume();
            Assert.Contains("page: HomePage", device.Screen());
        }

        [Fact]
        public void Required_update_keeps_the_lock_page_with_only_the_store_button()
        {
            using var app = AppRun.Start();
            var device = app.Device;
            // Setting Minimum as well as Latest makes the update required, so the page offers no
            // Cancel. Compare the next test, where only Latest is raised.
            lock (app.Server.State) { app.Server.State.AppVersion.Latest = "4.8.0"; app.Server.State.AppVersion.Minimum = "4.8.0"; }

            device.Resume();
            device.Back();
            device.Tap("UPDATE");

            var screen = device.Screen();
            Assert.Contains("page: LockPage", screen);
            Assert.Contains("label titleLbl: Update available", screen);
            Assert.DoesNotContain("Cancel", screen);
            // The UPDATE tap opens an external request whose target is the store page.
            Assert.Contains("play.google.com", Xamarin.Essentials.ExternalRequests.Last.Target);
        }

        [Fact]
        public void Optional_update_can_be_cancelled()
        {
            using var app = AppRun.Start();
            var device = app.Device;
            // Only Latest is raised here, so the update is optional and the lock page shows a
            // Cancel button.
            lock (app.Server.State) app.Server.State.AppVersion.Latest = "4.8.0";

            device.Resume();
            Assert.Contains("label msgLbl: A new version of EldeVia is available.", device.Screen());
            device.Tap("Cancel");

            Assert.Contains("page: HomePage", device.Screen());
        }
    }
}
