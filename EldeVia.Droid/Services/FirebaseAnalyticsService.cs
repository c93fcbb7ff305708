/*
 * Keeps analytics in memory: the logged events with their parameters, the user properties, the
 * user id, the current screen and an app instance id. One lock guards the event list, the property
 * map and the instance id, and the read properties return copies taken under it. A reset empties
 * the events and properties, draws a new instance id and clears the user id. Turning collection
 * off stops new events only; the properties, screen and ids can still be set.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using EldeVia.Services.Analytics;

namespace EldeVia.Droid.Services
{
    /// <summary>Analytics as Firebase keeps it, held on the device: the events logged, the user and the screen.</summary>
    public class FirebaseAnalyticsService : IAnalyticsService
    {
        readonly object _gate = new object();
        readonly List<KeyValuePair<string, IDictionary<string, object>>> _events = new List<KeyValuePair<string, IDictionary<string, object>>>();
        readonly Dictionary<string, string> _userProperties = new Dictionary<string, string>();
        /// <summary>
        /// Thirty-two hex digits without dashes (format "N"), replaced on each reset.
        /// </summary>
        string _instanceId = Guid.NewGuid().ToString("N");

        public bool CollectionEnabled { get; private set; } = true;
        /// <summary>
        /// Thirty minutes: 30 × 60 × 1000 = 1,800,000 milliseconds.
        /// </summary>
        public long SessionTimeoutMilliseconds { get; private set; } = 30 * 60 * 1000;
        public string UserId { get; private set; }
        public string CurrentScreen { get; private set; }
        public string CurrentScreenClass { get; private set; }

        public IReadOnlyList<KeyValuePair<string, IDictionary<string, object>>> Events
        {
            // The caller gets its own list, so it can enumerate while other threads keep logging.
            get { lock (_gate) return _events.ToList(); }
        }

        public IReadOnlyDictionary<string, string> UserProperties
        {
            get { lock (_gate) return new Dictionary<string, string>(_userProperties); }
        }

        public void LogEvent(string eventId) => LogEvent(eventId, (IDictionary<string, object>)null);

        public void LogEvent(string eventId, string paramName, string value) =>
            LogEvent(eventId, new Dictionary<string, object> { { paramName, value } });

        public void LogEvent(string eventId, IDictionary<string, object> parameters)
        {
            // Events with a null, empty or whitespace id are dropped, as is every event while
            // collection is off.
            if (!CollectionEnabled || string.IsNullOrWhiteSpace(eventId))
                return;
            lock (_gate)
                _events.Add(new KeyValuePair<string, IDictionary<string, object>>(eventId,
                    parameters == null ? new Dictionary<string, object>() : new Dictionary<string, object>(parameters)));
        }

        public Task<string> GetAppInstanceIdAsync()
        {
            lock (_gate) return Task.FromResult(_instanceId);
        }

        public void SetCurrentScreen(string screenName, string screenClass)
        {
            CurrentScreen = screenName;
            CurrentScreenClass = screenClass;
        }

        public void SetUserId(string userId) => UserId = userId;

        public void SetUserProperty(string name, string value)
        {
            if (string.IsNullOrWhiteSpace(name))
                return;
            lock (_gate)
            {
                // A null value removes the property, and a blank name is ignored before the lock
                // is taken.
                if (value == null) _userProperties.Remove(name);
                else _userProperties[name] = value;
            }
        }

        public void ResetAnalyticsData()
        {
            lock (_gate)
            {
                _events.Clear();
                _userProperties.Clear();
                _instanceId = Guid.NewGuid().ToString("N");
            }
            UserId = null;
        }

        public void SetSessionTimeoutDuration(long milliseconds) => SessionTimeoutMilliseconds = milliseconds;

        public void SetAnalyticsCollectionEnabled(bool enabled) => CollectionEnabled = enabled;
    }
}
