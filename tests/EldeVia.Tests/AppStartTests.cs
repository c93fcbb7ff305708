/*
 * Checks the two ways a launch can end. With the server up, the guest sign-in completes and the
 * tabbed home page appears; with no network, the app stops on the splash page behind an alert.
 * Settings is read straight from the app, which works because the assembly runs its tests one at a
 * time.
 */
using System;
using EldeVia.Device;
using Xunit;

namespace EldeVia.Tests
{
    // The app starts from MainActivity, signs in as a guest and shows the tabs.
    public class AppStartTests
    {
        [Fact]
        public void Guest_start_reaches_the_tabbed_page_with_its_five_tabs()
        {
            using var app = AppRun.Start();

            var screen = app.Device.Screen();
            Assert.Contains("page: HomePage", screen);
            Assert.Contains("tabs: *Home | Shop | Alerts | Cart | More", screen);
            Assert.Contains("Top Picks", screen);
            Assert.True(Settings.IsGuest);
            // A guest launch signs in on the server with the guest address, and the token the app
            // saved is a live server session.
            Assert.Contains(app.Server.State.RequestLog, l => l.StartsWith("/login guest@farmshop.example"));
            Assert.Contains(Settings.Token, app.Server.State.Sessions.Keys);
        }

        [Fact]
        public void Offline_start_with_no_server_stays_on_the_splash_page_and_says_so()
        {
            // No AppRun is used here, so the settings are cleared by hand to get a first launch.
            Plugin.Settings.CrossSettings.Current.Clear();
            // Network access is set to none on the app's main thread before the launch reads it.
            Xamarin.Forms.Internals.MainThread.Invoke(() => Xamarin.Essentials.Connectivity.NetworkAccess = Xamarin.Essentials.NetworkAccess.None);
            try
            {
                var device = DeviceHost.Launch("http://127.0.0.1:9/");

                var screen = device.Screen();
                Assert.Contains("page: SplashPage", screen);
                Assert.DoesNotContain("tabs:", screen);
                Assert.Contains("alert:  | Please check your internet connection and try again.", screen);
                // Dismissing the alert leaves no dialog open.
                device.Answer("OK");
                Assert.Empty(Xamarin.Forms.Internals.DialogHost.Open);
            }
            finally
            {
                // Internet access is restored even if an assertion failed, since later tests share
                // this process-wide value.
                Xamarin.Forms.Internals.MainThread.Invoke(() => Xamarin.Essentials.Connectivity.NetworkAccess = Xamarin.Essentials.NetworkAccess.Internet);
            }
        }
    }
}
