/*
 * Backs a welcome page reached after a purchase step. On arrival it confirms that step with the
 * server, sends checkout and user-status analytics on success, and goes back to the previous page
 * with an alert on rejection or on any error. The Done command then resets navigation to a tabbed
 * root page chosen by the user's role. State is shared through the static Settings values (status,
 * session tokens, role, zip code), and IsRefreshingListing is the busy flag that both paths set
 * and clear.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Acr.UserDialogs;
using Polly.Timeout;
using Prism.Navigation;
using Rg.Plugins.Popup.Contracts;
using EldeVia.Exceptions;
using EldeVia.Extensions;
using EldeVia.Models;
using EldeVia.Services.Analytics;
using EldeVia.Services.Api;
using EldeVia.Services.Crashes;
using Xamarin.Forms;

namespace EldeVia.ViewModels
{
    public class WelcomePageViewModel : BaseConnectedVM
    {
        private string _title;
        private bool _isRefreshingListing;
        private ICommand _doneCommand;
        private ICommand _goBackCommand;

        /// <summary>
        /// The setter compares ordinally, so only an exact, case-sensitive change raises
        /// PropertyChanged: "Welcome" to "WELCOME" notifies, and assigning the same text again does
        /// not.
        /// </summary>
        public string Title
        {
            get => _title;
            set
            {
                if (string.Equals(_title, value, StringComparison.Ordinal))
                {
                    return;
                }

                _title = value;
                OnPropertyChanged(nameof(Title));
            }
        }

        /// <summary>
        /// Busy flag: Done sets it true before navigating and false afterwards, and a successful
        /// confirmation in OnNavigatedTo also clears it.
        /// </summary>
        public bool IsRefreshingListing
        {
            get => _isRefreshingListing;
            set
            {
                if (_isRefreshingListing == value)
                {
                    return;
                }

                _isRefreshingListing = value;
                OnPropertyChanged(nameof(IsRefreshingListing));
            }
        }

        public ICommand DoneCommand
        {
            get => _doneCommand;
            set
            {
                if (Equals(_doneCommand, value))
                {
                    return;
                }

                _doneCommand = value;
                OnPropertyChanged(nameof(DoneCommand));
            }
        }

        public ICommand GoBackCommand
        {
            get => _goBackCommand;
            set
            {
                if (Equals(_goBackCommand, value))
                {
                    return;
                }

                _goBackCommand = value;
                OnPropertyChanged(nameof(GoBackCommand));
            }
        }

        public WelcomePageViewModel(
            IDataServices dataService,
            INavigationService navigationService,
            IAnalyticsService analyticsService,
            ICrashesService crashesService,
            IUserDialogs userDialog,
            IPopupNavigation popupNavigation)
            : base(dataService, navigationService, crashesService, analyticsService, userDialog, popupNavigation)
        {
            Title = "WELCOME TO THE FAMILY";

            // The async lambda is not awaited by Command, so Execute returns before Done's
            // navigation completes.
            DoneCommand = new Command(async () =>
            {
                await Done();
            });
        }

        public override void OnNavigatedFrom(INavigationParameters parameters)
        {
        }

        public override void OnNavigatingTo(INavigationParameters parameters)
        {

        }

        public override async void OnNavigatedTo(INavigationParameters parameters)
        {
            // The prefix test ignores case, so a status such as "pending review" skips the cart
            // fetch, the confirmation and all analytics.
            if (Settings.Status.StartsWith("Pending", StringComparison.InvariantCultureIgnoreCase))
            {
                return;
            }

            try
            {
                if (IsDisconnected())
                {
                    // Offline, the page is left at once without animation, before any request is
                    // made.
                    await _navigationService.GoBackAsync(null, null, false);
                    return;
                }

                ReturnItem <CartItems> cartitems = null;
                // The cart fetch is best effort: a failure is logged and swallowed, cartitems
                // stays null, and only the checkout analytics event is skipped.
                try
                {
                    cartitems = await _dataService.GetCart_GS(Settings.NST, Settings.Token);
                }
                catch (Exception ex)
                {
                    //we just quickly try to grab cart details for checkout completed, if not ths should not stop user from updating address
                    _crashesService.LogError(ex, Settings.Username ?? string.Empty, nameof(WelcomePageViewModel), "OnNavigatedTo.GetCart_GS");
                }

                // Unlike the cart fetch, exceptions from the confirmation call are not caught here
                // and reach the typed handlers below, which each log, go back and alert.
                var returnItem = await _dataService.UpdateConfirm_GS(Settings.NST, Settings.Token);

                if (returnItem != null && returnItem.StatusCode == 200)
                {
                    if (cartitems != null && cartitems.StatusCode == 200)
                    {
                        // Only the first cart entry is reported, and only when the list is
                        // non-empty and its NextDelivery collection exists.
                        if (cartitems.Data?.Any() == true && cartitems.Data[0]?.NextDelivery != null)
                        {
                            foreach (var ndItem in cartitems.Data[0].NextDelivery)
                            {
                                // Qty arrives as text. "3" sets QtyAnalytics to 3, while "abc"
                                // fails to parse and leaves QtyAnalytics at its previous value.
                                if (int.TryParse(ndItem.Qty, out var t))
                                {
                                    ndItem.QtyAnalytics = t;
                                }
                            }
                            _analyticsService.GA_Checkout_Completed(cartitems.Data, cartitems.CustomerGuid);
                        }
                    }

                    // The returned customer status is converted by SetStatus before being sent to
                    // analytics.
                    _analyticsService.GA_SetUserStatus(SetStatus(returnItem.CustomerStatus));
                    // The stored zip code is cleared only after a successful confirmation.
                    Settings.ZipCode = null;
                    // The continuation after the awaits may not run on the UI thread, so the bound
                    // flag is changed through the main-thread dispatcher.
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        IsRefreshingListing = false;
                    });
                }
                else if (returnItem != null && returnItem.StatusCode == 422)
                {
                    // Each server error is followed by a newline: ["A", "B"] yields "A\nB\n". A
                    // null ErrorList gives an empty alert.
                    string msg = string.Empty;
                    if (returnItem.ErrorList != null)
                    {
                        foreach (var error in returnItem.ErrorList)
                        {
                            msg = $"{msg}{error}{Environment.NewLine}";
                        }
                    }

                    // The page is popped first so the alert appears over the previous page. Status
                    // codes other than 200 and 422, or a null result, do nothing and leave the
                    // user on this page.
                    await _navigationService.GoBackAsync(null, true, true);
                    await _userDialog.AlertAsync(msg);
                    msg = null;
                }

                cartitems = null;
            }
            catch (NoConnectivityException ex)
            {
                // Catch clauses go from specific to general. A connectivity failure and a timeout
                // produce the same message, and an empty result produces a retry prompt.
                _crashesService.LogError(ex, Settings.Username ?? string.Empty, nameof(WelcomePageViewModel), "OnNavigatingTo");
                await _navigationService.GoBackAsync(null, true, true);
                await _userDialog.AlertAsync("There was a communication error, request timed out, please try to submit again.", "Communication Error");
            }
            catch (EmptyResultException ex)
            {
                _crashesService.LogError(ex, Settings.Username ?? string.Empty, nameof(WelcomePageViewModel), "OnNavigatingTo");
                await _navigationService.GoBackAsync(null, true, true);
                await _userDialog.AlertAsync("Could not complete the request, please try again.");
            }
            catch (TimeoutRejectedException ex)
            {
                _crashesService.LogError(ex, Settings.Username ?? string.Empty, nameof(WelcomePageViewModel), "OnNavigatingTo");
                await _navigationService.GoBackAsync(null, true, true);
                await _userDialog.AlertAsync("There was a communication error, request timed out, please try to submit again.", "Communication Error");
            }
            catch (Exception ex)
            {
                // Any other failure shows the exception's own message to the user after going
                // back.
                _crashesService.LogError(ex, Settings.Username ?? string.Empty, nameof(WelcomePageViewModel), "OnNavigatingTo");
                await _navigationService.GoBackAsync(null, true, true);
                await _userDialog.AlertAsync(ex.Message);
            }
        }

        /// <summary>
        /// Can be called directly as well as through DoneCommand.
        /// </summary>
        public async Task Done()
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                IsRefreshingListing = true;
            });

            // Sales reps land on the cart tab of their tabbed root. Everyone else lands on the
            // default tab of the other root.
            if (Settings.IsSalesRep)
            {
                // Navigating to an absolute URI resets the navigation stack, so the user cannot go
                // back to this page.
                await _navigationService.NavigateAsync(new Uri(Screens.AbsoluteURI + "/SRTabbedPage?selectedTab=CartPage", UriKind.Absolute));
            }
            else
            {
                await _navigationService.NavigateAsync(new Uri(Screens.AbsoluteURI + "/PRINORATabbedPage", UriKind.Absolute));
            }

            // Cleared only after NavigateAsync finishes. If navigation throws, the flag stays
            // true.
            Device.BeginInvokeOnMainThread(() =>
            {
                IsRefreshingListing = false;
            });
        }

        protected override void OnInternetConnectionBack(bool refresh)
        {
        }

        private void DoReset()
        {
            IsRefreshingListing = false;
        }
    }
}
