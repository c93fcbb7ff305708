using System;
using EldeVia.Device;
using EldeVia.Server;

namespace EldeVia.Tests
{
    // One run of the app as a user finds it: the shop server in-process on a free loopback port, and the app
    // started from MainActivity on the device stand-in against it, with the settings of a first launch.
    public sealed class AppRun : IDisposable
    {
        public ShopServer Server { get; }
        public DeviceHost Device { get; }

        AppRun(ShopServer server)
        {
            Server = server;
            // Settings and the social sign-in users are process-wide, so they are cleared before
            // launch; otherwise one run would carry over into the next.
            Plugin.Settings.CrossSettings.Current.Clear();
            Plugin.GoogleClient.CrossGoogleClient.User = null;
            Plugin.FacebookClient.CrossFacebookClient.UserData = null;
            Device = DeviceHost.Launch(server.BaseUrl);
        }

        /// <summary>
        /// Port 0 lets the system pick a free port, and the app is pointed at whatever BaseUrl
        /// results.
        /// </summary>
        public static AppRun Start() => new AppRun(ShopServer.Start(port: 0));

        public const string Jane = "jane.doe@example.com", JanePassword = "Fresh#Milk1";

        /// <summary>Logs in from the login page that the tab opens for a guest (More by default).</summary>
        public void LogIn(string email = Jane, string password = JanePassword, string fromTab = "More")
        {
            // For a guest, the tab opens the login page, and the app returns to that tab after
            // login.
            Device.Tap(fromTab);
            Device.Type("EmailEntry", email);
            Device.Type("PasswordEntry", password);
            Device.Tap("LOG IN");
        }

        public void Dispose()
        {
            // Dialogs are process-wide, so any left open are closed before the server stops.
            Xamarin.Forms.Internals.DialogHost.CloseAll();
            Server.Dispose();
        }
    }
}
