/*
 * Sets the launcher icon's badge count through the system notification service; the property can
 * only be written.
 */
using Android.App;
using Android.Content;
using EldeVia.Services.Badges;

namespace EldeVia.Droid.Services
{
    /// <summary>The launcher icon's badge count, kept by the system's NotificationManager.</summary>
    public class DroidApplicationBadgeService : IApplicationBadgeService
    {
        public int ApplicationIconBadgeNumber
        {
            set
            {
                // A negative count is stored as zero, and the value is dropped when the service is
                // not a NotificationManager.
                if (Application.Context.GetSystemService(Context.NotificationService) is NotificationManager manager)
                    manager.BadgeCount = value < 0 ? 0 : value;
            }
        }
    }
}
