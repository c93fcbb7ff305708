/*
 * Reports handled exceptions to App Center Crashes; both other overloads funnel into the
 * dictionary overload, which alone calls TrackError.
 */
using System;
using System.Collections.Generic;
using Microsoft.AppCenter.Crashes;
namespace EldeVia.Services.Crashes
{
    public class CrashesService : ICrashesService
    {
        public void LogError(Exception ex)
        {
            // Passes null, so the exception is sent with no properties attached.
            LogError(ex, null);
        }

        public void LogError(Exception ex, string user, string className, string methodName)
        {
            // Date is local time with a 24-hour hour plus an AM/PM designator, so an afternoon
            // time renders like 14:05 PM.
            var parameters = new Dictionary<string, string>
            {
                { "User", user},
                { "Date", DateTime.Now.ToString("MM/dd/yyyy HH:mm tt")},
                { "AppID", Settings.AppId },
                { "View", className },
                { "Method", methodName }
            };
            LogError(ex, parameters);
        }

        public void LogError(Exception ex, IDictionary<string, string> parameters)
        {
            Microsoft.AppCenter.Crashes.Crashes.TrackError(ex, parameters);
        }
    }
}
