// Stand-in for Microsoft.AppCenter (AppCenter.Start/SetUserId, Analytics, Crashes.TrackError): plain,
// it only keeps what it was given (AppCenter.UserId, Crashes.Errors) for tests to read.
using System;
using System.Collections.Generic;

namespace Microsoft.AppCenter
{
    public static class AppCenter
    {
        public static bool Started { get; private set; }
        public static string UserId { get; private set; }
        public static void Start(string appSecret, params Type[] services) { Started = true; }
        public static void SetUserId(string userId) { UserId = userId; }
    }
}

namespace Microsoft.AppCenter.Analytics
{
    public class Analytics { }
}

namespace Microsoft.AppCenter.Crashes
{
    public class Crashes
    {
        static readonly List<(Exception Error, IDictionary<string, string> Properties)> errors = new List<(Exception, IDictionary<string, string>)>();

        /// <summary>Test hook: every error tracked, oldest first.</summary>
        public static IReadOnlyList<(Exception Error, IDictionary<string, string> Properties)> Errors { get { lock (errors) return errors.ToArray(); } }

        public static void TrackError(Exception exception, IDictionary<string, string> properties = null)
        {
            lock (errors) errors.Add((exception, properties));
        }
    }
}
