/*
 * Fetches the product-suggestion list of recent items and, when the list holds items, shows it in
 * a popup. Failures go to the crash log and to the user through dialogs. A static busy flag stops
 * overlapping calls from sending a second request while one is in flight, and the handled paths
 * set it back to idle.
 */
using System;
using System.Threading.Tasks;
using Acr.UserDialogs;
using Polly.Timeout;
using Prism;
using Rg.Plugins.Popup.Contracts;
using Rg.Plugins.Popup.Pages;
using EldeVia.Exceptions;
using EldeVia.Models;
using EldeVia.Services.Api;
using EldeVia.Services.Crashes;
using EldeVia.Views.ItemListing;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace EldeVia.Extensions
{
    public static class ApiExtensions
    {
        /// <summary>
        /// Shared by all calls. It is false while a request or its popup push is pending, and a
        /// call made then returns false with no request and no alert.
        /// </summary>
        static bool isIdle = true;
        public static async Task<bool> TryShowRecentItems(this IDataServices dataService, IPopupNavigation popupNavigation, ICrashesService crashesService, IUserDialogs userDialogs)
        {
            // This check runs before the busy flag is touched, so an offline call never marks the
            // method busy.
            if (Connectivity.NetworkAccess != NetworkAccess.Internet)
            {
                await userDialogs.AlertAsync("Please check your internet connection and try again.", "Conectivity Issues");
                return false;
            }
            try
            {
                if (isIdle)
                {
                    isIdle = false;
                    var ret = await dataService.GetRecentItems(Settings.NST, Settings.Token, new RequestItems { ListType = "ProductSuggestions" });
                    if (PrismApplicationBase.Current.DataIsNotNull(ret))
                    {
                        if (ret.StatusCode == 200 && ret.Data.Count > 0)
                        {
                            // The push runs on the UI thread after the method has already returned
                            // true, so the flag is only reset once the push completes.
                            Device.BeginInvokeOnMainThread(async () =>
                            {
                                await popupNavigation.PushAsync(new ItemsPopupPage(ret));
                                isIdle = true;
                            });
                            return true;
                        }
                    }
                    // Reached when DataIsNotNull rejects the response, the status is not 200, or
                    // the list is empty; the method then returns false without any alert.
                    isIdle = true;
                }
            }
            catch (NoConnectivityException ex)
            {
                // Each catch logs the error with the username (empty when unset) and the class and
                // method names, shows an alert, then frees the flag.
                crashesService.LogError(ex, Settings.Username ?? string.Empty, nameof(ApiExtensions), nameof(TryShowRecentItems));
                await userDialogs.AlertAsync("Please check your internet connection and try again.", "Conectivity Issues");
                isIdle = true;
            }
            catch (EmptyResultException ex)
            {
                crashesService.LogError(ex, Settings.Username ?? string.Empty, nameof(ApiExtensions), nameof(TryShowRecentItems));
                await userDialogs.AlertAsync("Could not complete the request, please try again.");
                isIdle = true;
            }
            catch (TaskCanceledException ex)
            {
                crashesService.LogError(ex, Settings.Username ?? string.Empty, nameof(ApiExtensions), nameof(TryShowRecentItems));
                await userDialogs.AlertAsync("Could not complete the request, please try again.");
                isIdle = true;
            }
            catch (TimeoutRejectedException ex)
            {
                crashesService.LogError(ex, Settings.Username ?? string.Empty, nameof(ApiExtensions), nameof(TryShowRecentItems));
                await userDialogs.AlertAsync("There was a communication error, request timed out, please try to submit again.", "Communication Error");
                isIdle = true;
            }
            catch (Exception ex)
            {
                crashesService.LogError(ex, Settings.Username ?? string.Empty, nameof(ApiExtensions), nameof(TryShowRecentItems));
                await userDialogs.AlertAsync(ex.Message);
                isIdle = true;
            }
            return false;
        }
    }
}
