/*
 * Shows an awaitable action sheet built from Prism IActionSheetButton items.
 */
using System.Threading.Tasks;
using Prism.Services;

namespace EldeVia.Services.Dialogs
{
  public interface ICustomActionSheetService
  {
    /// <summary>
    /// The params array lets callers pass any number of buttons, including none.
    /// </summary>
    Task DisplayActionSheetAsync(string title, params IActionSheetButton[] buttons);
  }
}
