/*
 * Checks the login paths offered on the More tab: email and password, Google, and Facebook. Each
 * is driven by typing and tapping on the simulated device and confirmed against both the device's
 * Settings and the shop server's state. Social logins are faked by setting the plugin statics
 * (CrossGoogleClient.User, CrossFacebookClient.UserData) before the tap, so whatever is set there
 * is the account the app receives. Failure cases check that the app stays a guest. Where the app's
 * own checks should stop the attempt, they also check that no login request reached the server's
 * RequestLog.
 */
using Xunit;

namespace EldeVia.Tests
{
    // A guest opens More, logs in with email and password, and reaches the account menu.
    public class LogInTests
    {
        /// <summary>
        /// The happy path: the login must land on MyPage, leave guest mode, and register the
        /// device's push token and model on the server account.
        /// </summary>
        [Fact]
        public void Customer_logs_in_with_email_and_password_and_sees_the_account_menu()
        {
            using var app = AppRun.Start();
            var device = app.Device;

            device.Tap("More");
            device.Type("EmailEntry", "jane.doe@example.com");
            device.Type("PasswordEntry", "Fresh#Milk1");
            device.Tap("LOG IN");

            var screen = device.Screen();
            Assert.Contains("page: MyPage", screen);
            Assert.Contains("label Hi Jane", screen);
            Assert.False(Settings.IsGuest);
            // Settings.Token is the key into the server's Sessions, so this proves the device
            // holds the session the server opened for this email.
            Assert.Equal("jane.doe@example.com", app.Server.State.Sessions[Settings.Token].Account.Email);
            // the push token Firebase handed the device at start, with the device's model
            var registered = app.Server.State.FindAccount("jane.doe@example.com").Device;
            Assert.Equal("fcm-device-token-5554", registered["NotificationToken"]);
            Assert.Equal("Google Android SDK built for x86_64", registered["Model"]);
        }

        /// <summary>
        /// Each row breaks one input: an empty email, an empty password, or an email with no dot
        /// after the @ part. Each must produce its own validation label.
        /// </summary>
        [Theory]
        [InlineData("", "Fresh#Milk1", "label EmailValidationLbl: Please provide your email.")]
        [InlineData("jane.doe@example.com", "", "label PassValLbl: Please provide your password.")]
        [InlineData("jane.doe@example", "Fresh#Milk1", "label EmailValidationLbl: Please check your email and try again.")]
        public void Log_in_checks_the_email_and_password_before_asking_the_server(string email, string password, string expected)
        {
            using var app = AppRun.Start();
            var device = app.Device;

            device.Tap("More");
            device.Type("EmailEntry", email);
            device.Type("PasswordEntry", password);
            device.Tap("LOG IN");

            Assert.Contains(expected, device.Screen());
            // "/login <email>" is the form the server logs for a password login, as the
            // wrong-password test shows, so its absence means the request was never sent.
            Assert.DoesNotContain(app.Server.State.RequestLog, l => l.StartsWith("/login jane"));
        }

        [Fact]
        public void Customer_logs_in_with_Google_and_the_server_knows_the_Google_account()
        {
            using var app = AppRun.Start();
            var device = app.Device;
            // The fake Google user carries an id, email and name, and the server matches on these
            // to find the seeded customer.
            Plugin.GoogleClient.CrossGoogleClient.User = new Plugin.GoogleClient.Shared.GoogleUser { Id = "google-110023", Email = "jane.doe@example.com", Name = "Jane Doe" };

            device.Tap("More");
            device.Tap("Continue with Google");

            Assert.Contains("label Hi Jane", device.Screen());
            Assert.False(Settings.IsGuest);
            Assert.Equal("jane.doe@example.com", app.Server.State.Sessions[Settings.Token].Account.Email);
        }

        [Fact]
        public void Customer_logs_in_with_Facebook_and_the_server_knows_the_Facebook_account()
        {
            using var app = AppRun.Start();
            var device = app.Device;
            // Facebook profile data is handed over as a JSON string with id, email, first_name and
            // last_name, in the shape the app parses.
            Plugin.FacebookClient.CrossFacebookClient.UserData = "{\"id\":\"fb-20002\",\"email\":\"max.fb@example.com\",\"first_name\":\"Max\",\"last_name\":\"Berg\"}";

            device.Tap("More");
            device.Tap("Continue with Facebook");

            Assert.Contains("page: PaymentPage", device.Screen()); // the server's status for Max is a declined card
            Assert.False(Settings.IsGuest);
            // The session belongs to the Facebook email, so the social login reached the server
            // even though the landing page differs from the other logins.
            Assert.Equal("max.fb@example.com", app.Server.State.Sessions[Settings.Token].Account.Email);
        }

        [Fact]
        public void Google_account_the_server_does_not_know_shows_the_servers_error_and_stays_a_guest()
        {
            using var app = AppRun.Start();
            var device = app.Device;
            // This Google id and email match no server account, so the server should refuse the
            // login.
            Plugin.GoogleClient.CrossGoogleClient.User = new Plugin.GoogleClient.Shared.GoogleUser { Id = "google-777", Email = "nobody@example.com", Name = "No Body" };

            device.Tap("More");
            // The second argument is a fragment of the expected message; the full label is
            // asserted on the next line.
            var screen = device.TapAndSee("Continue with Google", "Please sign up first.");

            Assert.Contains("label No account is linked to this Google login. Please sign up first.", screen);
            Assert.True(Settings.IsGuest);
            // Social maps providers to ids on each account, so this shows the refused Google id
            // was not linked to anyone.
            Assert.DoesNotContain(app.Server.State.Accounts, a => a.Social.ContainsValue("google-777"));
        }

        [Fact]
        public void Social_account_without_an_email_is_refused_before_asking_the_server()
        {
            using var app = AppRun.Start();
            var device = app.Device;
            // The fake user has no Email set, which the app must catch before any network call.
            Plugin.GoogleClient.CrossGoogleClient.User = new Plugin.GoogleClient.Shared.GoogleUser { Id = "google-555", Name = "No Mail" };

            device.Tap("More");
            device.Tap("Continue with Google");

            Assert.Contains("label Your social account does not contain an email, an email is required to continue", device.Screen());
            // No "/sociallogin" entry means the refusal happened on the device.
            Assert.DoesNotContain(app.Server.State.RequestLog, l => l.StartsWith("/sociallogin"));
        }

        [Fact]
        public void Wrong_password_shows_the_servers_error_list()
        {
            using var app = AppRun.Start();
            var device = app.Device;

            device.Tap("More");
            device.Type("EmailEntry", "jane.doe@example.com");
            // The email is valid in form, so the failure can only come from the server's password
            // check.
            device.Type("PasswordEntry", "Wrong#Pass1");
            device.Tap("LOG IN");

            // shown for four seconds: the device reports it after the tap
            Assert.Contains("label Log In Failed. Please check your email/password and try again.", device.Shown);
            Assert.True(Settings.IsGuest);
            // The log entry proves the request was sent, so the error shown came from the server's
            // reply and not from the app's own checks.
            Assert.Contains("/login jane.doe@example.com", app.Server.State.RequestLog);
        }
    }
}
