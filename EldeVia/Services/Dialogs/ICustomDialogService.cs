/*
 * Shows an awaitable two-button alert and returns the user's choice as a bool.
 */
using System.Threading.Tasks;

namespace EldeVia.Services.Dialogs
{
  public interface ICustomDialogService
  {
    Task<bool> DisplayAlertAsync(string title, string message, string acceptButton, string cancelButton);
  }
}
