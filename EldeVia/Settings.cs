using Newtonsoft.Json;
using Plugin.Settings;
using Plugin.Settings.Abstractions;
using EldeVia.Models;

namespace EldeVia
{
    /// <summary>The app's persisted settings, kept through Plugin.Settings.</summary>
    public static class Settings
    {
        /// <summary>
        /// Every accessor goes through CrossSettings.Current on each call, so reads and writes
        /// reach the platform store directly and this class caches nothing.
        /// </summary>
        private static ISettings AppSettings => CrossSettings.Current;

        private static string Get(string key, string defaultValue) => AppSettings.GetValueOrDefault(key, defaultValue);
        private static void Set(string key, string value) => AppSettings.AddOrUpdateValue(key, value);

        /// <summary>
        /// Returns null when the key is missing or holds only whitespace. That is also how SetJson
        /// records a null value.
        /// </summary>
        private static T GetJson<T>(string key) where T : class
        {
            var json = Get(key, string.Empty);
            return string.IsNullOrWhiteSpace(json) ? null : JsonConvert.DeserializeObject<T>(json);
        }

        /// <summary>
        /// A null value is stored as an empty string rather than removing the key, so GetJson reads
        /// it back as null.
        /// </summary>
        private static void SetJson<T>(string key, T value) where T : class =>
            Set(key, value == null ? string.Empty : JsonConvert.SerializeObject(value));

        // The session
        public static string Username { get => Get(nameof(Username), string.Empty); set => Set(nameof(Username), value); }
        public static string NST { get => Get(nameof(NST), string.Empty); set => Set(nameof(NST), value); }
        public static string Token { get => Get(nameof(Token), string.Empty); set => Set(nameof(Token), value); }
        public static string Status { get => Get(nameof(Status), "Not Available"); set => Set(nameof(Status), value); }
        /// <summary>
        /// The fallback applies only while nothing is stored under the key. Once a value has been
        /// set, it wins even if the fallback constant changes.
        /// </summary>
        public static string API { get => Get(nameof(API), global::EldeVia.API.Prod_REST_Endpoint); set => Set(nameof(API), value); }
        public static string PlacesAPI { get => Get(nameof(PlacesAPI), global::EldeVia.API.ApiBaseAddress); set => Set(nameof(PlacesAPI), value); }
        public static bool IsGuest { get => AppSettings.GetValueOrDefault(nameof(IsGuest), true); set => AppSettings.AddOrUpdateValue(nameof(IsGuest), value); }
        public static bool IsSalesRep { get => AppSettings.GetValueOrDefault(nameof(IsSalesRep), false); set => AppSettings.AddOrUpdateValue(nameof(IsSalesRep), value); }

        // The customer
        public static string Name { get => Get(nameof(Name), string.Empty); set => Set(nameof(Name), value); }
        public static string ZipCode { get => Get(nameof(ZipCode), string.Empty); set => Set(nameof(ZipCode), value); }
        public static string SaleRepEmail { get => Get(nameof(SaleRepEmail), string.Empty); set => Set(nameof(SaleRepEmail), value); }
        /// <summary>
        /// Each read deserializes a fresh object, so changes made to the returned instance are not
        /// persisted until the whole object is assigned back.
        /// </summary>
        public static SalesReps SalesRepresentative { get => GetJson<SalesReps>(nameof(SalesRepresentative)); set => SetJson(nameof(SalesRepresentative), value); }
        public static NetworkAuthData SocailData { get => GetJson<NetworkAuthData>(nameof(SocailData)); set => SetJson(nameof(SocailData), value); }

        // The device and its notifications
        public static string AppId { get => Get(nameof(AppId), string.Empty); set => Set(nameof(AppId), value); }
        public static string Model { get => Get(nameof(Model), string.Empty); set => Set(nameof(Model), value); }
        public static string NotificationToken { get => Get(nameof(NotificationToken), string.Empty); set => Set(nameof(NotificationToken), value); }
        public static string NavigationRequest { get => Get(nameof(NavigationRequest), string.Empty); set => Set(nameof(NavigationRequest), value); }
        public static RPNotification RemotePushN { get => GetJson<RPNotification>(nameof(RemotePushN)); set => SetJson(nameof(RemotePushN), value); }
        public static bool IsPlayServicesAvailable { get => AppSettings.GetValueOrDefault(nameof(IsPlayServicesAvailable), true); set => AppSettings.AddOrUpdateValue(nameof(IsPlayServicesAvailable), value); }
        /// <summary>
        /// -1 means no height has been stored yet.
        /// </summary>
        public static double DeviceHeight { get => AppSettings.GetValueOrDefault(nameof(DeviceHeight), -1d); set => AppSettings.AddOrUpdateValue(nameof(DeviceHeight), value); }

        // The app
        public static bool IsFirstLaunch { get => AppSettings.GetValueOrDefault(nameof(IsFirstLaunch), true); set => AppSettings.AddOrUpdateValue(nameof(IsFirstLaunch), value); }
        public static bool IsPRINORA { get => AppSettings.GetValueOrDefault(nameof(IsPRINORA), true); set => AppSettings.AddOrUpdateValue(nameof(IsPRINORA), value); }
        public static bool InstructionsExpanded { get => AppSettings.GetValueOrDefault(nameof(InstructionsExpanded), true); set => AppSettings.AddOrUpdateValue(nameof(InstructionsExpanded), value); }
        public static bool GoToRegister { get => AppSettings.GetValueOrDefault(nameof(GoToRegister), false); set => AppSettings.AddOrUpdateValue(nameof(GoToRegister), value); }
        public static bool VerboseEnabled { get => AppSettings.GetValueOrDefault(nameof(VerboseEnabled), false); set => AppSettings.AddOrUpdateValue(nameof(VerboseEnabled), value); }
        public static int Theme { get => AppSettings.GetValueOrDefault(nameof(Theme), 0); set => AppSettings.AddOrUpdateValue(nameof(Theme), value); }
        public static int PollyRetryCount { get => AppSettings.GetValueOrDefault(nameof(PollyRetryCount), 3); set => AppSettings.AddOrUpdateValue(nameof(PollyRetryCount), value); }

        // Read-only: the guest account every visitor signs in with, the app keys and the notification channel
        public static string email => Get(nameof(email), "guest@farmshop.example");
        public static string signature => Get(nameof(signature), "eldevia-guest-2026");
        /// <summary>
        /// From here on the values are fixed in code and never read from or written to the store.
        /// </summary>
        public static string AppcenterAndroid => "00000000-0000-0000-0000-000000000000";
        public static string AppcenterIos => "00000000-0000-0000-0000-000000000000";
        public static string NOTIFICATION_CANNEL_ID => "eldevia_notifications";
        public static string NOTIFICATION_CANNEL_Title => "EldeVia";
    }
}
