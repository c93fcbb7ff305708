// Stand-in for Xamarin.Essentials (Connectivity, DeviceInfo, AppInfo, DeviceDisplay, Launcher, PhoneDialer,
// Email, Map, Share): plain values of an Android phone. What leaves the app (browser, dialer, e-mail, map,
// share sheet) is recorded in ExternalRequests.All so a device or a test can see it happened.
// Platform.Init / OnRequestPermissionsResult belong to the Android side and are not declared here.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    public enum NetworkAccess { Unknown, None, Local, ConstrainedInternet, Internet }

    public class ConnectivityChangedEventArgs : EventArgs
    {
        public ConnectivityChangedEventArgs(NetworkAccess access) { NetworkAccess = access; }
        public NetworkAccess NetworkAccess { get; }
    }

    public static class Connectivity
    {
        static NetworkAccess access = NetworkAccess.Internet;

        /// <summary>Settable by tests and the device; a change raises ConnectivityChanged on the calling thread
        /// (set it on the main thread, as Android would raise it).</summary>
        public static NetworkAccess NetworkAccess
        {
            get => access;
            set
            {
                if (access == value) return;
                access = value;
                ConnectivityChanged?.Invoke(null, new ConnectivityChangedEventArgs(value));
            }
        }

        public static event EventHandler<ConnectivityChangedEventArgs> ConnectivityChanged;
    }

    public readonly struct DevicePlatform : IEquatable<DevicePlatform>
    {
        readonly string name;
        DevicePlatform(string name) { this.name = name; }
        public static DevicePlatform Android { get; } = new DevicePlatform("Android");
        public static DevicePlatform iOS { get; } = new DevicePlatform("iOS");
        public bool Equals(DevicePlatform other) => string.Equals(name, other.name, StringComparison.Ordinal);
        public override bool Equals(object obj) => obj is DevicePlatform p && Equals(p);
        public override int GetHashCode() => name?.GetHashCode() ?? 0;
        public override string ToString() => name ?? string.Empty;
        public static bool operator ==(DevicePlatform a, DevicePlatform b) => a.Equals(b);
        public static bool operator !=(DevicePlatform a, DevicePlatform b) => !a.Equals(b);
    }

    public readonly struct DeviceIdiom : IEquatable<DeviceIdiom>
    {
        readonly string name;
        DeviceIdiom(string name) { this.name = name; }
        public static DeviceIdiom Phone { get; } = new DeviceIdiom("Phone");
        public bool Equals(DeviceIdiom other) => string.Equals(name, other.name, StringComparison.Ordinal);
        public override bool Equals(object obj) => obj is DeviceIdiom i && Equals(i);
        public override int GetHashCode() => name?.GetHashCode() ?? 0;
        public override string ToString() => name ?? string.Empty;
    }

    /// <summary>
    /// These values never change, whichever device runs the app, while Xamarin.Essentials reports
    /// those of the running device.
    /// </summary>
    public static class DeviceInfo
    {
        public static DevicePlatform Platform => DevicePlatform.Android;
        public static string Manufacturer => "Google";
        public static string VersionString => "10";
        public static DeviceIdiom Idiom => DeviceIdiom.Phone;
    }

    /// <summary>
    /// Fixed strings, unlike Xamarin.Essentials, which reads the name, version and build from the
    /// installed package.
    /// </summary>
    public static class AppInfo
    {
        public static string Name => "EldeVia";
        public static string VersionString => "4.7.0";
        public static string BuildString => "1";
    }

    public readonly struct DisplayInfo
    {
        public DisplayInfo(double width, double height, double density) { Width = width; Height = height; Density = density; }
        public double Width { get; }
        public double Height { get; }
        public double Density { get; }
    }

    public static class DeviceDisplay
    {
        /// <summary>A 1080×2340 px phone at density 2.75; settable by tests.</summary>
        public static DisplayInfo MainDisplayInfo { get; set; } = new DisplayInfo(1080, 2340, 2.75);
    }

    /// <summary>One thing the app asked the phone to do outside the app.</summary>
    public sealed class ExternalRequest
    {
        public ExternalRequest(string kind, string target, string text) { Kind = kind; Target = target; Text = text; }
        /// <summary>"browser", "dial", "email", "map" or "share".</summary>
        public string Kind { get; }
        /// <summary>The url, phone number, recipients, "lat,lon" or shared uri.</summary>
        public string Target { get; }
        /// <summary>Extra text: e-mail subject and body, place name, shared text.</summary>
        public string Text { get; }
        public override string ToString() => string.IsNullOrEmpty(Text) ? $"{Kind} {Target}" : $"{Kind} {Target} {Text}";
    }

    /// <summary>Test/device hook: everything that left the app, oldest first.</summary>
    public static class ExternalRequests
    {
        static readonly List<ExternalRequest> all = new List<ExternalRequest>();
        public static IReadOnlyList<ExternalRequest> All { get { lock (all) return all.ToArray(); } }
        public static ExternalRequest Last { get { lock (all) return all.Count == 0 ? null : all[all.Count - 1]; } }
        public static void Add(string kind, string target, string text = null) { lock (all) all.Add(new ExternalRequest(kind, target, text)); }
        public static void Clear() { lock (all) all.Clear(); }
    }

    public class FeatureNotSupportedException : NotSupportedException
    {
        public FeatureNotSupportedException() { }
        public FeatureNotSupportedException(string message) : base(message) { }
    }

    public static class Launcher
    {
        /// <summary>
        /// Only checks that the uri is absolute, while Xamarin.Essentials asks the platform whether
        /// some app can open it: here a relative uri gives false and any absolute one, even with a
        /// scheme no app handles, gives true.
        /// </summary>
        public static Task<bool> CanOpenAsync(Uri uri) => Task.FromResult(uri != null && uri.IsAbsoluteUri);

        public static Task OpenAsync(Uri uri)
        {
            if (uri == null) throw new ArgumentNullException(nameof(uri));
            ExternalRequests.Add("browser", uri.ToString());
            return Task.CompletedTask;
        }
    }

    public static class PhoneDialer
    {
        public static void Open(string number)
        {
            if (string.IsNullOrWhiteSpace(number)) throw new ArgumentNullException(nameof(number));
            ExternalRequests.Add("dial", number);
        }
    }

    public class EmailMessage
    {
        public string Subject { get; set; }
        public string Body { get; set; }
        public List<string> To { get; set; } = new List<string>();
    }

    public static class Email
    {
        public static Task ComposeAsync(EmailMessage message)
        {
            if (message == null) throw new ArgumentNullException(nameof(message));
            ExternalRequests.Add("email", string.Join(",", message.To ?? new List<string>()), $"{message.Subject}\n{message.Body}");
            return Task.CompletedTask;
        }
    }

    public class Location
    {
        public Location(double latitude, double longitude) { Latitude = latitude; Longitude = longitude; }
        public double Latitude { get; set; }
        public double Longitude { get; set; }
    }

    public class MapLaunchOptions
    {
        public string Name { get; set; }
    }

    public static class Map
    {
        public static Task OpenAsync(Location location, MapLaunchOptions options)
        {
            if (location == null) throw new ArgumentNullException(nameof(location));
            ExternalRequests.Add("map", FormattableString.Invariant($"{location.Latitude},{location.Longitude}"), options?.Name);
            return Task.CompletedTask;
        }
    }

    public class ShareTextRequest
    {
        public string Text { get; set; }
        public string Uri { get; set; }
        public string Title { get; set; }
    }

    public static class Share
    {
        public static Task RequestAsync(ShareTextRequest request)
        {
            if (request == null) throw new ArgumentNullException(nameof(request));
            ExternalRequests.Add("share", request.Uri, request.Text);
            return Task.CompletedTask;
        }
    }
}
