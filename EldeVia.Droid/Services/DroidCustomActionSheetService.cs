using System.Threading.Tasks;
using EldeVia.Services.Dialogs;
using Prism.Services;

namespace EldeVia.Droid.Services
{
    /// <summary>An action sheet through Prism's page dialog service: the chosen button's action runs.</summary>
    public class DroidCustomActionSheetService : ICustomActionSheetService
    {
        readonly IPageDialogService _pageDialogService;

        public DroidCustomActionSheetService(IPageDialogService pageDialogService)
        {
            _pageDialogService = pageDialogService;
        }

        /// <summary>
        /// The buttons reach Prism unchanged, and the task returned is Prism's own.
        /// </summary>
        public Task DisplayActionSheetAsync(string title, params IActionSheetButton[] buttons) =>
            _pageDialogService.DisplayActionSheetAsync(title, buttons);
    }
}
