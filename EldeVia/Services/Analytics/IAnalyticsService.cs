using System.Collections.Generic;
using System.Threading.Tasks;
using Xamarin.Essentials;

namespace EldeVia.Services.Analytics
{
  /// <summary>
  /// Dependency interface to use Google Firebase Analytics in forms
  /// </summary>
  public interface IAnalyticsService
  {
    /// <summary>
    /// Logs an app event.
    /// </summary>
    /// <param name="eventId">name of the event, avoid using reserved prefix.</param>
    void LogEvent(string eventId);
    /// <summary>
    /// Logs an app event with params.
    /// </summary>
    /// <param name="eventId"></param>
    /// <param name="paramName"></param>
    /// <param name="value"></param>
    void LogEvent(string eventId, string paramName, string value);
    /// <summary>
    /// Logs an app event with params.
    /// </summary>
    /// <param name="eventId"></param>
    /// <param name="parameters"></param>
    void LogEvent(string eventId, IDictionary<string, object> parameters);
    /// <summary>
    /// Gets the Firebase App Instance ID
    /// </summary>
    /// <returns></returns>
    Task<string> GetAppInstanceIdAsync();
    /// <summary>
    /// Sets the current screen name, which specifies the current visual context in your app. 
    /// This helps identify the screen in analytics reports.
    /// </summary>
    /// <param name="screenName"></param>
    /// <param name="screenClass"></param>
    void SetCurrentScreen(string screenName, string screenClass);
    /// <summary>
    /// Sets the user ID property.
    /// </summary>
    /// <param name="userId"></param>
    void SetUserId(string userId);
    /// <summary>
    /// Sets a user property to a given value.
    /// </summary>
    /// <param name="name"></param>
    /// <param name="value"></param>
    void SetUserProperty(string name, string value);
    /// <summary>
    /// Clears all analytics data for this app from the device and resets the app instance ID.
    /// </summary>
    void ResetAnalyticsData();
    /// <summary>
    /// Sets the maximum duration after the app is backgrounded within which the current session can be resumed by calling beginSession.
    /// </summary>
    /// <param name="milliseconds"></param>
    void SetSessionTimeoutDuration(long milliseconds);
    /// <summary>
    /// Sets whether analytics collection is enabled or not.
    /// </summary>
    /// <param name="enabled"></param>
    void SetAnalyticsCollectionEnabled(bool enabled);
  }
}
