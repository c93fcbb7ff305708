/*
 * Holds app update state: whether an update is available or forced, whether the app is locked, and
 * the title and message for each case.
 */
namespace EldeVia.Models
{
    public class Update
    {
        public bool AppUpdateAvailable { get; set; }
        public string AppUpdateTitle { get; set; }
        public string AppUpdateMsg { get; set; }
        public bool AppForceUpdate { get; set; }
        public bool AppLocked { get; set; }
        public string AppLockedTitle { get; set; }
        public string AppLockedMsg { get; set; }
    }
}
