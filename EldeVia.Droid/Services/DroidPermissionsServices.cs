/*
 * Answers whether the app may post notifications and opens the system screen for this app's
 * notification settings.
 */
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using EldeVia.Services.Permissions;

namespace EldeVia.Droid.Services
{
    /// <summary>Notification permission as the system's NotificationManager reports it; settings open the app's notification settings.</summary>
    public class DroidPermissionsServices : IPermissionsService
    {
        /// <summary>
        /// These are Android's action and extra names; the extra names the package whose settings
        /// the screen shows.
        /// </summary>
        public const string ActionAppNotificationSettings = "android.settings.APP_NOTIFICATION_SETTINGS";
        public const string ExtraAppPackage = "android.provider.extra.APP_PACKAGE";

        /// <summary>
        /// The running activity is used when there is one, and the application context otherwise.
        /// </summary>
        static Context Context => MainActivity.Instance ?? Application.Context;

        public Task<bool> IsNotificationPermissionGranted()
        {
            var manager = Context.GetSystemService(Context.NotificationService) as NotificationManager;
            // A missing notification service counts as not granted, and the answer comes back as
            // an already completed task.
            return Task.FromResult(manager?.AreNotificationsEnabled() ?? false);
        }

        public void GoToSettings()
        {
            var context = Context;
            var intent = new Intent(ActionAppNotificationSettings);
            // The package name comes from the same context that starts the activity.
            intent.PutExtra(ExtraAppPackage, context.PackageName);
            context.StartActivity(intent);
        }
    }
}
