/*
 * Drives the home tab. When the tab becomes active and a connection is available, it fetches a
 * banner slider and a top-picks item listing in parallel. It then copies the first slider entry
 * into the banner properties and the listing into the listing state shared with the base view
 * model. The IsActive setter is the main entry point: it calls RaiseIsActiveChangedAsync, which
 * raises IsActiveChanged and, on activation, calls OnRefreshListing. Reconnection, the
 * connectivity refresh and the OnRefreshItemListing override also call OnRefreshListing, and every
 * write to the IsRefreshingListing busy flag goes through Device.BeginInvokeOnMainThread.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Prism.Navigation;
using Acr.UserDialogs;
using Xamarin.Forms;
using Prism;
using System;
using System.Windows.Input;
using System.Runtime.CompilerServices;
using EldeVia.Services.Api;
using EldeVia.Extensions;
using EldeVia.Services.Analytics;
using EldeVia.Services.Crashes;
using EldeVia.Services.Dialogs;
using Prism.Services;
using Rg.Plugins.Popup.Contracts;
using EldeVia.Models;
using EldeVia.Exceptions;

namespace EldeVia.ViewModels
{
    public class HomePageViewmodel : BaseItemListingViewModel, IActiveAware
    {
        /// <summary>
        /// Latest listing result. It is assigned only after both requests succeed, so a failed
        /// fetch leaves the value from the previous refresh in place.
        /// </summary>
        private ReturnItem<DataListing> _response;
        /// <summary>
        /// Latest slider result. Like Response, a failed fetch leaves the previous value in place.
        /// </summary>
        private ReturnItem<PRINORASlider> _sliderResponse;
        private string _imgUrl200;
        private string _displayText;
        /// <summary>
        /// Fallback alt text. It is replaced only when a slider entry supplies a non-blank tag, so
        /// an entry without one keeps whatever text was set before.
        /// </summary>
        private string _pictureAltTag = "this is banner image";
        private string _buttonText;
        private ICommand _offerSelectedCommand;
        private string _navUrl;
        private bool _isLoaded;
        /// <summary>
        /// Starts true so the spinner shows before the first refresh finishes. OnRefreshListing
        /// turns it off at its end.
        /// </summary>
        private bool _isRefreshingListing = true;

        private bool _isActive;

        public event EventHandler IsActiveChanged;

        public ReturnItem<DataListing> Response
        {
            get => _response;
            set
            {
                if (Equals(Response, value))
                {
                    return;
                }

                _response = value;
                OnPropertyChanged(nameof(Response));
            }
        }

        public ReturnItem<PRINORASlider> SliderResponse
        {
            get => _sliderResponse;
            set
            {
                if (Equals(SliderResponse, value))
                {
                    return;
                }

                _sliderResponse = value;
                OnPropertyChanged(nameof(SliderResponse));
            }
        }

        public string ImgUrl200
        {
            get => _imgUrl200; 
            set
            {
                if (string.Equals(_imgUrl200, value, StringComparison.Ordinal))
                {
                    return;
                }

                _imgUrl200 = value;
                OnPropertyChanged(nameof(ImgUrl200));
            }
        }

        public string DisplayText
        {
            get => _displayText;
            set
            {
                if (string.Equals(_displayText, value, StringComparison.Ordinal))
                {
                    return;
                }

                _displayText = value;
                OnPropertyChanged(nameof(DisplayText));
            }
        }

        public string PictureAltTag
        {
            get => _pictureAltTag;
            set
            {
                if (string.Equals(_pictureAltTag, value, StringComparison.Ordinal))
                {
                    return;
                }

                _pictureAltTag = value;
                OnPropertyChanged(nameof(PictureAltTag));
            }
        }

        public string ButtonText
        {
            get => _buttonText;
            set
            {
                if (string.Equals(_buttonText, value, StringComparison.Ordinal))
                {
                    return;
                }

                _buttonText = value;
                // BtnIsVisible is computed from ButtonText and has no setter, so its change is
                // raised here. The field is already updated, so either order gives bound views the
                // new value.
                OnPropertyChanged(nameof(BtnIsVisible));
                OnPropertyChanged(nameof(ButtonText));
            }
        }

        public bool BtnIsVisible => !string.IsNullOrWhiteSpace(ButtonText);
        public Color BkSpinColor => Color.Gray;

        public ICommand OfferSelectedCommand
        {
            get => _offerSelectedCommand;
            set
            {
                if (Equals(_offerSelectedCommand, value))
                {
                    return;
                }

                _offerSelectedCommand = value;
                OnPropertyChanged(nameof(OfferSelectedCommand));
            }
        }

        public string NavUrl
        {
            get => _navUrl;
            set{
                if(string.Equals(_navUrl, value, StringComparison.Ordinal))
                {
                    return;
                }

                _navUrl = value;
                OnPropertyChanged(nameof(NavUrl));
            }
        }

        public bool IsLoaded
        {
            get => _isLoaded;
            set
            {
                if (_isLoaded == value)
                {
                    return;
                }

                _isLoaded = value;
                OnPropertyChanged(nameof(IsLoaded));
            }
        }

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

        public bool IsActive
        {
            get => _isActive;
            set
            {
                if (_isActive != value)
                {
                    // Only a real change reaches SetProperty. Its callback runs after the new
                    // value is stored, and the setter does not await the refresh that the callback
                    // starts.
                    SetProperty(ref _isActive, value, async () =>
                    {
                        await RaiseIsActiveChangedAsync();
                    });
                }
            }
        }

        public HomePageViewmodel(IDataServices dataService, INavigationService navigationService, ICrashesService crashesService,
                               IAnalyticsService analyticsService, IUserDialogs userDialog, ICustomActionSheetService customActionSheetService, IPageDialogService dialogService,
                               IPopupNavigation popupNavigation)
           : base(dataService, navigationService, crashesService, analyticsService, userDialog, customActionSheetService, dialogService, popupNavigation)
        {
            // The parameter is the URL the banner passes when its button is tapped. The command is
            // handed to the first slider entry during each refresh.
            OfferSelectedCommand = new Command<string>(async (obj) =>
            {
                await OnOfferSelected(obj);
            });
        }


        /// <summary>
        /// While offline, it only clears the spinner and marks the connection as lost, then returns
        /// before IsActiveChanged is raised. Online, the event fires for both activation and
        /// deactivation, but the analytics call and the refresh run only on activation.
        /// </summary>
        protected virtual async Task RaiseIsActiveChangedAsync()
        {
            if (IsDisconnected())
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    IsRefreshingListing = false;
                    HasInternetConnection = false;
                });
                return;
            }

            IsActiveChanged?.Invoke(this, EventArgs.Empty);
            if (IsActive)
            {
                _analyticsService.GA_TabNavigation("HomeTab", "HomePage");
                await OnRefreshListing();
            }
        }

        private async Task OnRefreshListing()
        {
            // The spinner goes on first, so even the offline early return below has a state to
            // clear.
            Device.BeginInvokeOnMainThread(() =>
            {
                IsRefreshingListing = true;
            });

            try
            {
                if (IsDisconnected())
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        IsRefreshingListing = false;
                    });
                    return;
                }

                // The slider and listing requests run at once. If either throws, Task.WhenAll
                // rethrows, neither property is assigned, and the steps below work from the
                // previous refresh's values, or null on the first run.
                try
                {
                    var keyvaluedata = new Dictionary<string, string> { { "Type", "Main" } };
                    var listRequest = new RequestItems
                    {
                        ListType = "TopPicks"
                    };
                    var slider = _dataService.GetSlider(Settings.NST, Settings.Token, keyvaluedata);
                    var listing = _dataService.GetItems(Settings.NST, Settings.Token, listRequest);

                    await Task.WhenAll(new List<Task>() { slider, listing });
                    SliderResponse = await slider;
                    Response = await listing;
                }
                catch(NoConnectivityException ex)
                {
                    _crashesService.LogError(ex, Settings.Username ?? string.Empty, nameof(HomePageViewmodel), nameof(OnRefreshListing));
                }
                catch(EmptyResultException ex)
                {
                    _crashesService.LogError(ex, Settings.Username ?? string.Empty, nameof(HomePageViewmodel), nameof(OnRefreshListing));
                }
                catch (Exception ex)
                {
                    _crashesService.LogError(ex, Settings.Username ?? string.Empty, nameof(HomePageViewmodel), nameof(OnRefreshListing));
                }

                // Only the first slider entry is used. Any exception while applying it lands in
                // the outer catch, which skips the listing step but still clears the spinner.
                if (Application.Current.DataIsNotNull(SliderResponse))
                {
                    if (SliderResponse.StatusCode == 200 && SliderResponse.Data[0] != null)
                    {
                        ImgUrl200 = SliderResponse.Data[0].ImgUrl200;
                        DisplayText = SliderResponse.Data[0].DisplayText;
                        ButtonText = SliderResponse.Data[0].ButtonText;
                        NavUrl = SliderResponse.Data[0].Url;
                        // A blank alt tag keeps the current text instead of overwriting it with
                        // nothing.
                        if (!string.IsNullOrWhiteSpace(SliderResponse.Data[0].PictureAltTag))
                        {
                            PictureAltTag = SliderResponse.Data[0].PictureAltTag;
                        }
                        // Hands the banner entry the offer command, so a tap on its button reaches
                        // OnOfferSelected with the entry's URL.
                        SliderResponse.Data[0].SelectedCommand = OfferSelectedCommand;
                    }
                }

                if (Application.Current.DataIsNotNull(Response))
                {
                    if (Response.StatusCode == 200)
                    {
                        // Guests skip status tracking. For signed-in users, the analytics status
                        // is sent only when the stored status differs from the one the server
                        // returned, and the status check then runs either way.
                        if (!Settings.IsGuest)
                        {
                            if (!Settings.Status.Equals(Response.CustomerStatus))
                            {
                                _analyticsService.GA_SetUserStatus(Response.CustomerStatus);
                            }

                            await Response.CustomerStatus.CheckCustomerStatus();
                        }

                        // These values are copied into the base view model's state, where other
                        // listing logic reads them.
                        CustomerStatus = SetStatus(Response.CustomerStatus);
                        NextDeliverySkiped = Response.NDIsSkipped;
                        CustomerOrderIsLocked = Response.CustomerOrderIsLocked;
                        CustomerOrderLockedMsg = Response.CustomerOrderLockedMsg;
                        HTMLBelowTitle = Response.HTMLBelowTitle;
                        HTMLAboveTitle = Response.HTMLAboveTitle;
                        // The cart badge shows the quantity the server reports for the next
                        // delivery.
                        Application.Current.UpdateCartBadge(Response.TotalQtyInND, Settings.IsGuest);
                        // Each item is wired before Articles is assigned, so views bound to
                        // Articles receive items that already carry the select command. Quick add
                        // is disabled on every item whenever the next delivery is skipped.
                        foreach (var item in Response.Data[0].Items)
                        {
                            item.ItemSelectedCommand = ListingSelectedCommand;
                            item.ShowQuickAddEnabled = !Response.NDIsSkipped;
                        }

                        Articles = Response.Data[0].Items;

                        // Recommendations are shown only to signed-in users and only when the
                        // server asks for them.
                        if (!Settings.IsGuest && Response.ShowProductSuggestions)
                        {
                            await ShowRecommendedItemsAsync();
                        }
                    }
                }
            }
            catch(NoConnectivityException ex)
            {
                _crashesService.LogError(ex, Settings.Username ?? string.Empty, nameof(HomePageViewmodel), nameof(OnRefreshListing));
            }
            catch(EmptyResultException ex)
            {
                _crashesService.LogError(ex, Settings.Username ?? string.Empty, nameof(HomePageViewmodel), nameof(OnRefreshListing));
            }
            catch (Exception ex)
            {
                _crashesService.LogError(ex, Settings.Username ?? string.Empty, nameof(HomePageViewmodel), nameof(OnRefreshListing));
            }

            // This step runs on every path except the offline early return. It marks the page as
            // loaded even when the fetch failed, so the first-load state ends either way.
            Device.BeginInvokeOnMainThread(() => {
                IsRefreshingListing = false;
                IsLoaded = true;
            });
        }

        private async Task OnOfferSelected(string selectedUrl)
        {
            // A blank URL returns before the spinner is touched, so it causes no flicker.
            if (string.IsNullOrWhiteSpace(selectedUrl))
            {
                return;
            }

            Device.BeginInvokeOnMainThread(() =>
            {
                IsRefreshingListing = true;
            });

            // The spinner stays on for as long as the navigation check takes.
            await selectedUrl.CheckNavigation(_dataService, _navigationService, true);

            Device.BeginInvokeOnMainThread(() =>
            {
                IsRefreshingListing = false;
            });
        }

        public override void OnNavigatedFrom(INavigationParameters parameters)
        {
            TappedAway();
        }

        public override async void OnNavigatedTo(INavigationParameters parameters)
        {
            // A pending navigation request stored in Settings is run once and then cleared, so
            // later visits don't repeat it. Unlike OnOfferSelected, this call passes no navigation
            // service.
            if (!string.IsNullOrWhiteSpace(Settings.NavigationRequest))
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    IsRefreshingListing = true;
                });
                await Settings.NavigationRequest.CheckNavigation(_dataService, null, true);
                Settings.NavigationRequest = string.Empty;
                Device.BeginInvokeOnMainThread(() =>
                {
                    IsRefreshingListing = false;
                });

            }
        }

        public override async void OnNavigatingTo(INavigationParameters parameters)
        {
            // The spinner is switched on here but not off. It stays on until a refresh or
            // navigation path in this class clears it.
            Device.BeginInvokeOnMainThread(() =>
            {
                IsRefreshingListing = true;
            });

            if (IsConnected())
            {
                // When online, only a toast is shown if Play Services are missing. Offline, the
                // user must dismiss an alert before the handler continues.
                if (!Settings.IsPlayServicesAvailable)
                {
                    _userDialog.Toast("Some features such as Push Notifications will not work without Google Play Services, which are not supported by your device.");
                }
            }
            else
            {
                await _userDialog.AlertAsync("Please check your internet connection and try again.");
            }
        }

        protected override async void OnInternetConnectionBack(bool refresh)
        {
            // Reconnecting refreshes the listing only when the caller asks for it.
            if (refresh)
            {
                await OnRefreshListing();
            }
        }

        protected override void OnInternetConnectionLost()
        {
            base.OnInternetConnectionLost();
        }

        public override void RefreshInternetConnectivity()
        {
            base.RefreshInternetConnectivity();
            // Calling GetAwaiter() alone does not wait, so the refresh carries on after this
            // method returns. OnRefreshListing logs its own exceptions.
            OnRefreshListing().GetAwaiter();
        }

        public override async Task OnRefreshItemListing()
        {
            await OnRefreshListing();
            // Response may still hold an earlier result if this refresh failed. User details are
            // sent to analytics only when some result is held.
            if (Response != null)
            {
                _analyticsService.GA_SetUser(Response.CustomerGuid, Response.CustomerRegDate, Response.CustomerStatus);
            }
        }
    }




}
