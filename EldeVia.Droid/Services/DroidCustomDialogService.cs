using System.Threading.Tasks;
using EldeVia.Services.Dialogs;

namespace EldeVia.Droid.Services
{
    /// <summary>A two-button alert on the page showing; true when the accept button is chosen.</summary>
    public class DroidCustomDialogService : ICustomDialogService
    {
        public Task<bool> DisplayAlertAsync(string title, string message, string acceptButton, string cancelButton)
        {
            var page = Xamarin.Forms.Application.Current?.MainPage;
            // With no main page nothing is shown, and the result is false, the same as choosing
            // cancel.
            if (page == null)
                return Task.FromResult(false);
            return page.DisplayAlert(title, message, acceptButton, cancelButton);
        }
    }
}
