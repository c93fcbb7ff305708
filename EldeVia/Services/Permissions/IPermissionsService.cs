using System.Threading.Tasks;

namespace EldeVia.Services.Permissions
{
  /// <summary>
  /// Interface for managing the required permissions for the app
  /// </summary>
  public interface IPermissionsService
  {
    /// <summary>
    /// Verifies if the app has permission to show notifications
    /// </summary>
    /// <returns></returns>
    Task<bool> IsNotificationPermissionGranted();

    /// <summary>
    /// If the use has not allowed notifications use this method to navigate to the app's configuration settings
    /// </summary>
    void GoToSettings();
  }
}
