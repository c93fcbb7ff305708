using Xunit;

namespace EldeVia.Tests
{
    // Job 2: a guest opens More, logs in with email and password, and reaches the account menu.
    public class LogInTests
    {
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
            Assert.Equal("jane.doe@example.com", app.Server.State.Sessions[Settings.Token].Account.Email);
        }

        [Fact]
        public void Log_in_without_an_email_asks_for_it()
        {
            using var app = AppRun.Start();
            var device = app.Device;

            device.Tap("More");
            device.Type("PasswordEntry", "Fresh#Milk1");
            device.Tap("LOG IN");

            Assert.Contains("Please provide your email.", device.Screen());
        }
    }
}
