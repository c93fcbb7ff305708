using System;
using System.Collections.Generic;

namespace EldeVia.Services.Crashes
{
  /// <summary>
  /// Interface to manage the possible errors
  /// </summary>
  public interface ICrashesService
  {
    /// <summary>
    /// Log an Error
    /// </summary>
    /// <param name="ex"></param>
    void LogError(Exception ex);

    /// <summary>
    /// This overload adds user, view and method strings beside the exception. It has no dictionary,
    /// unlike the parameters overload below.
    /// </summary>
    void LogError(Exception ex, string user, string view, string method);

    /// <summary>
    /// Logs a custom exception
    /// </summary>
    /// <param name="ex"></param>
    /// <param name="parameters"></param>
    void LogError(Exception ex, IDictionary<string, string> parameters);
  }
}
