/*
 * Manages the promo-code entry on the checkout confirmation page: applying the entered code,
 * resetting the entry, and scrolling to it before focusing it. A reset collapses exp, clears
 * element, turns elementBtn black and stores its Y position in _y.
 */
using System;
using System.Threading.Tasks;
using Plugin.DeviceInfo;
using EldeVia.Services.Crashes;
using Xamarin.Forms;

namespace EldeVia.Views.Checkout
{
    public partial class ConfirmOrderPage : ContentPage
    {
        #region Private Methods
        private void UsePromo(object sender1, EventArgs e1)
        {
            // Empty or whitespace-only text collapses exp instead of running the button's command.
            if (string.IsNullOrWhiteSpace(element.Text))
            {
                exp.IsExpanded = false;
                elementBtn.BackgroundColor = Color.Black;
            }
            else if (elementBtn.Command != null && elementBtn.Command.CanExecute(null))
            {
                // The command runs with a null parameter, only when it exists and CanExecute(null)
                // allows it.
                elementBtn.Command.Execute(null);
            }
        }

        private void Promo_Focused(object sender, FocusEventArgs e)
        {
            // Posted to the main thread, so the reset runs after this focus handler returns.
            Device.BeginInvokeOnMainThread(() =>
            {
                exp.IsExpanded = false;
                element.Text = string.Empty;
                elementBtn.BackgroundColor = Color.Black;
                _y = elementBtn.Y;
            });
        }

        private void UnfocusPromo()
        {
            exp.IsExpanded = false;
            element.Text = string.Empty;
            elementBtn.BackgroundColor = Color.Black;
            _y = elementBtn.Y;
        }

        private async void ScrollTopCartPage()
        {
            try
            {
                await scroll.ScrollToAsync(0, totalSection.Y, false);
                // The short delay applies only when the version string parses as a whole integer
                // of at least 9, so a value like "9.0" skips it.
                if (Device.RuntimePlatform.Equals("Android") && int.TryParse(CrossDeviceInfo.Current.Version, out int version) && version >= 9)
                {
                    await Task.Delay(100);
                }

                element.Focus();
            }
            catch (Exception ex)
            {
                // Failures are logged with an empty username when Settings.Username is null.
                CrashesService crashes = new CrashesService();
                crashes.LogError(ex, Settings.Username ?? string.Empty, "ConfirmOrderPage", "ScrollTopCartPage");
            }
        }
        #endregion
    }
}
