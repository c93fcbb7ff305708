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
            Plugin.Settings.CrossSettings.Current.Clear();
            Plugin.GoogleClient.CrossGoogleClient.User = null;
            Plugin.FacebookClient.CrossFacebookClient.UserData = null;
            Device = DeviceHost.Launch(server.BaseUrl);
        }

        public static AppRun Start() => new AppRun(ShopServer.Start(port: 0));

        public void Dispose()
        {
            Xamarin.Forms.Internals.DialogHost.CloseAll();
            Server.Dispose();
        }
    }
}
