/*
 * Scrolls the cart page's scroll view straight to the total section, then gives focus to element;
 * any failure is logged to the crash service instead of being thrown, since this async void method
 * cannot be awaited by callers.
 */
#region

using Acr.UserDialogs;
using Prism.Navigation;
using EldeVia.ViewModels;
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using IDeviceInfo = Plugin.DeviceInfo.Abstractions.IDeviceInfo;
using Plugin.DeviceInfo;
using System.Diagnostics;
using EldeVia.Services.Crashes;

#endregion

namespace EldeVia.Views.Cart
{
    [Xamarin.Forms.Xaml.XamlFilePath("Views/Cart/CartPage.xaml")]
    public partial class CartPage : ContentPage
    {

        private async void ScrollToTotalSection()
        {
            try
            {
                await scroll.ScrollToAsync(0, totalSection.Y, false);

                // The 100 ms pause happens only on Android, and only when the reported version
                // parses as a whole number of at least 9.
                if (Device.RuntimePlatform.Equals("Android") && int.TryParse(CrossDeviceInfo.Current.Version, out var sdk) && sdk >= 9)
                {
                    await Task.Delay(100);
                }

                element.Focus();
            }
            catch (Exception ex)
            {
                var crashes = new CrashesService();
                // The username falls back to an empty string when Settings.Username is null.
                crashes.LogError(ex, Settings.Username ?? string.Empty, "CartPage", "ScrollTopCartPage");

                if (Settings.VerboseEnabled)
                {
                    Debug.WriteLine($"Error scrolling to top of page {ex}");
                }
            }

        }
    }
}
