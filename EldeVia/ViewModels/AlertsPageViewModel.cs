/*
 * Drives a tab that lists push-notification alerts for the signed-in user, lets them open, mark
 * read or unread and delete each one, and keeps the alert, cart and app-icon badges in step with
 * the list. Loading starts from tab activation (the IsActive setter calling
 * RaiseIsActiveChangedAsync), from navigation (OnNavigatingTo into ReadOnPN) or from
 * OnRefreshItemListing, and ends in OnRefreshListing, which replaces Alerts with the server's
 * data. The three commands go through UpdateListing first and change Alerts locally only when the
 * server answers 200, then UpdateBadge recounts unread items. The connectivity and guest flags are
 * recomputed on each path from IsDisconnected and Settings.IsGuest, and the listing and update
 * paths return before any data call for guests.
 */
using System;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using System.Windows.Input;
using Acr.UserDialogs;
using Rg.Plugins.Popup.Contracts;
using EldeVia.Models;
using Xamarin.Forms;
using EldeVia.Services.Api;
using Prism.Navigation;
using EldeVia.Services.Crashes;
using EldeVia.Services.Analytics;
using EldeVia.Extensions;
using EldeVia.Exceptions;
using Prism;
using EldeVia.Services.Dialogs;
using Prism.Services;
using EldeVia.Services.Permissions;
using EldeVia.Services.Badges;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using Xamarin.Essentials;
using System.Collections.Generic;

namespace EldeVia.ViewModels
{
    /// <summary>
    /// IActiveAware lets the tab host set IsActive as the tab gains or loses focus, and that setter
    /// is what starts most loads and the guest login redirect.
    /// </summary>
    public class AlertsPageViewModel : BaseItemListingViewModel, IActiveAware
    {
        #region Private fields

        private readonly IPermissionsService _permissionsService;
        private readonly IApplicationBadgeService _applicationBadgeService;
        private readonly ICustomDialogService _customDialogService;
        /// <summary>
        /// Holds the last GetPushNotifications result; besides feeding the list,
        /// OnNotificationSelected reads its CustomerStatus and OnRefreshItemListing reads its
        /// customer fields for analytics.
        /// </summary>
        ReturnItem<PushNotification> _response;
        /// <summary>
        /// Starts as an empty collection so Alerts is never null before the first load; each
        /// refresh replaces the whole collection instead of clearing it.
        /// </summary>
        ObservableCollection<PushNotification> _alerts = new ObservableCollection<PushNotification>();

        ICommand _onDelete;
        ICommand _onUnread;
        ICommand _notificationSelectedCommand;

        bool _isRefreshingListing;
        /// <summary>
        /// True only when connected and a guest, as set in OnRefreshListing, UpdateListing and
        /// OnInternetConnectionBack.
        /// </summary>
        bool _hasInternetConnectionIsGuest;
        /// <summary>
        /// True only when connected and signed in; every disconnected path sets it back to false.
        /// </summary>
        bool _hasInternetAndIsNotGuest;
        bool _isGuest;
        bool _optionsIsVisible;
        /// <summary>
        /// Recomputed as Alerts.Count == 0 after each local change, and forced true when offline or
        /// when no usable data comes back.
        /// </summary>
        bool _noMessages;

        PushNotification _itemSelected;

        #endregion Private fields

        #region Properties

        public ReturnItem<PushNotification> Response
        {
            get { return _response; }
            set
            {
                // Same-value guard so assigning the same response again does not raise
                // PropertyChanged.
                if (Object.Equals(Response, value))
                    return;
                _response = value;

                OnPropertyChanged();
            }
        }

        public ObservableCollection<PushNotification> Alerts
        {
            get { return _alerts; }
            set
            {
                if (Object.Equals(Alerts, value))
                    return;

                _alerts = value;

                OnPropertyChanged();
            }
        }

        public ICommand OnDelete
        {
            get { return _onDelete; }
            set
            {
                if (Object.Equals(_onDelete, value))
                    return;
                _onDelete = value;

                OnPropertyChanged();
            }
        }
        public ICommand OnUnread
        {
            get { return _onUnread; }
            set
            {
                if (Object.Equals(_onUnread, value))
                    return;
                _onUnread = value;

                OnPropertyChanged();
            }
        }

        public ICommand NotificationSelectedCommand
        {
            get { return _notificationSelectedCommand; }
            set
            {
                if (Object.Equals(_notificationSelectedCommand, value))
                    return;
                _notificationSelectedCommand = value;

                OnPropertyChanged();
            }
        }

        public bool IsRefreshingListing
        {
            get { return _isRefreshingListing; }
            set
            {
                if (_isRefreshingListing == value)
                    return;
                _isRefreshingListing = value;

                OnPropertyChanged();
            }
        }

        public bool HasInternetConnectionIsGuest
        {
            get { return _hasInternetConnectionIsGuest; }
            set
            {
                if (_hasInternetConnectionIsGuest == value)
                    return;
                _hasInternetConnectionIsGuest = value;

                OnPropertyChanged();
            }
        }

        public bool HasInternetAndIsNotGuest
        {
            get { return _hasInternetAndIsNotGuest; }
            set
            {
                if (_hasInternetAndIsNotGuest == value)
                    return;
                _hasInternetAndIsNotGuest = value;

                OnPropertyChanged();
            }
        }

        public bool IsGuest
        {
            get { return _isGuest; }
            set
            {
                if (_isGuest == value)
                    return;
                _isGuest = value;
                OnPropertyChanged();
            }
        }

        public bool OptionsIsVisible
        {
            get { return _optionsIsVisible; }
            set
            {
                if (_optionsIsVisible == value)
                    return;
                _optionsIsVisible = value;

                OnPropertyChanged();
            }

        }

        public bool NoMessages
        {
            get { return _noMessages; }
            set
            {
                if (_noMessages == value)
                    return;
                _noMessages = value;

                OnPropertyChanged();
            }
        }

        public PushNotification ItemSelected
        {
            get { return _itemSelected; }
            set
            {
                if (Object.Equals(_itemSelected, value))
                    return;
                _itemSelected = value;

                OnPropertyChanged();
            }
        }

        bool _isActive;

        public bool IsActive
        {
            get { return _isActive; }
            set
            {
                if (_isActive != value)
                {
                    // The callback runs only when the value really changes, so focusing an already
                    // active tab does not reload.
                    SetProperty(ref _isActive, value, async () => await RaiseIsActiveChangedAsync());
                }
            }
        }

        /// <summary>
        /// Starts true so the first activation as a guest redirects to login;
        /// RaiseIsActiveChangedAsync flips it between activations.
        /// </summary>
        bool _firstTap = true;

        bool FirstTap
        {
            get { return _firstTap; }
            set
            {
                if (_firstTap == value)
                    return;
                _firstTap = value;

                OnPropertyChanged();
            }
        }

        #endregion Properties

        #region Constructors

        public AlertsPageViewModel(IDataServices dataService, INavigationService navigationService, ICrashesService crashesService, IAnalyticsService analyticsService,
                                   IUserDialogs userDialog, IPermissionsService permissionsService,IApplicationBadgeService applicationBadgeService, ICustomActionSheetService customActionSheetService,
                                   IPageDialogService dialogService, ICustomDialogService customDialogService, IPopupNavigation popupNavigation)
                                    : base(dataService, navigationService, crashesService, analyticsService, userDialog, customActionSheetService, dialogService, popupNavigation)
        {
            _permissionsService = permissionsService;
            _customDialogService = customDialogService;
            _applicationBadgeService = applicationBadgeService;

            // Commands are built once here; each wraps its async handler, which itself ignores a
            // null item.
            NotificationSelectedCommand = new Command<PushNotification>(async(obj) => await OnNotificationSelected(obj));

            OnUnread = new Command<PushNotification>(async (obj) => await OnUnreadSelected(obj));

            OnDelete = new Command<PushNotification>(async (obj) => await OnDeleteSelectedAsync(obj));
        }

        #endregion Constructors

        #region Methods

        public event EventHandler IsActiveChanged;

        /// <summary>
        /// Decides what tab activation does: guest and active redirects to login on the first tap
        /// and only clears NavToLogScreen on later taps; guest and inactive resets FirstTap to true
        /// unless a login navigation is pending; signed-in and active logs the tab visit and either
        /// clears NavToLogScreen or prompts for permission and reloads.
        /// </summary>
        protected virtual async Task RaiseIsActiveChangedAsync()
        {
            IsGuest = Settings.IsGuest;

            // Offline exits before IsActiveChanged is raised, so subscribers hear of the change
            // only while connected.
            if (IsDisconnected())
            {
                Device.BeginInvokeOnMainThread(() => 
                {
                    IsRefreshingListing = false;
                    HasInternetAndIsNotGuest = false;
                    HasInternetConnectionIsGuest = false;
                    HasInternetConnection = false;
                });

                return;
            }

            IsActiveChanged?.Invoke(this, EventArgs.Empty);

            if (IsActive && Settings.IsGuest)
            {
                if (FirstTap)
                {
                    // Inside this branch FirstTap is true, so this always sets it to false before
                    // navigating.
                    FirstTap = !FirstTap;
                    await OnNavToLoginScreen();
                }

                else
                {
                    NavToLogScreen = false;
                }
            }

            else if (!IsActive && Settings.IsGuest)
            {
                // Example: NavToLogScreen false gives FirstTap true, so the next guest activation
                // redirects to login again.
                FirstTap = !NavToLogScreen;
            }

            else if (IsActive && !Settings.IsGuest)
            {
                _analyticsService.GA_TabNavigation("AlertsPage", "AlertsPageViewModel");

                // Coming back from the login flow clears the flag and skips the reload this once.
                if (NavToLogScreen)
                {
                    NavToLogScreen = false;
                }

                else
                {
                    await ShowPermissionAlertIfNotAllowed();

                    await OnRefreshListing();
                }
            }
        }

        /// <summary>
        /// Sends the opposite of the item's current state, so a read item sends "Unread" and an
        /// unread one sends "Read", and flips MarkedAsRead locally only after a 200.
        /// </summary>
        private async Task OnUnreadSelected(PushNotification pn)
        {
            if (pn == null)
                return;

            string marked = pn.MarkedAsRead ? "Unread" : "Read";

            ReturnItem<Dummy> response = await UpdateListing(pn.Id.ToString(), marked);

            if (response != null && response.StatusCode == 200)
            {
                if (Alerts != null)
                {
                    var index = Alerts.IndexOf(pn);
                    pn.MarkedAsRead = !pn.MarkedAsRead;

                    // Writing the same instance back into its slot makes the ObservableCollection
                    // raise a Replace change, so the row redraws with its new state.
                    if (index > -1)
                        Alerts[index] = pn;

                    NoMessages = Alerts.Count > 0 ? false : true;
                }

                // Recounts unread items so the badges follow the toggle.
                UpdateBadge();
            }
        }

        /// <summary>
        /// Deletes on the server first; the item leaves Alerts only after a 200, so a failed call
        /// keeps it listed.
        /// </summary>
        private async Task OnDeleteSelectedAsync(PushNotification pn)
        {
            if (pn == null)
                return;

            ReturnItem<Dummy> response = await UpdateListing(pn.Id.ToString(), "Delete");

            if (response != null && response.StatusCode == 200)
            {
                if (Alerts != null)
                {
                    Alerts.Remove(pn);
                    NoMessages = Alerts.Count > 0 ? false : true;
                }

                UpdateBadge();
            }
        }

        /// <summary>
        /// Loads the alert list: shows the spinner, bails out offline or for guests, fetches, fills
        /// Alerts and badges on success, logs and swallows exceptions, then prompts for
        /// notification permission.
        /// </summary>
        private async Task OnRefreshListing()
        {
            Device.BeginInvokeOnMainThread(() => IsRefreshingListing = true);

            if (IsDisconnected())
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    NoMessages = true;
                    // Chained assignment sets all four flags false in one statement.
                    HasInternetConnectionIsGuest = HasInternetAndIsNotGuest = IsRefreshingListing = HasInternetConnection = false;
                });
                return;
            }

            HasInternetConnection = true;
            // IsGuest and HasInternetConnectionIsGuest both take Settings.IsGuest here, since
            // being connected is already known.
            HasInternetConnectionIsGuest = IsGuest = Settings.IsGuest;

            if (IsGuest)
            {
                HasInternetAndIsNotGuest = false;
                return;
            }

            HasInternetAndIsNotGuest = true;

            try
            {
                Response = await _dataService.GetPushNotifications(Settings.NST, Settings.Token);

                if (Response != null)
                {
                    // A blank list name from the server is replaced by a fixed default title.
                    if (string.IsNullOrWhiteSpace(Response.ListName))
                        Response.ListName = "Messaging & Notifications";

                    HTMLBelowTitle = Response.HTMLBelowTitle;
                    HTMLAboveTitle = Response.HTMLAboveTitle;
                }

                // Alerts is replaced only when DataIsNotNull accepts the response and the status
                // is 200; a rejected response sets NoMessages, while a non-200 one keeps the
                // previous list.
                if (Application.Current.DataIsNotNull(Response))
                {
                    if (Response.StatusCode == 200)
                    {
                        // A new collection reference, so the Alerts setter raises PropertyChanged
                        // and the view rebinds.
                        Alerts = new ObservableCollection<PushNotification>(Response.Data);
                        NoMessages = Alerts.Count > 0 ? false : true;
                        UpdateBadge();
                        // The cart badge comes from the same response's TotalQtyInND.
                        Application.Current.UpdateCartBadge(Response.TotalQtyInND, Settings.IsGuest);
                    }
                }

                else
                {
                    NoMessages = true;
                }
            }

            catch (NoConnectivityException ex)
            {
                // Loss of connectivity mid-call clears the spinner and both connected flags; the
                // other catches only log and keep the current list.
                Device.BeginInvokeOnMainThread(() =>
                {
                    NoMessages = true;
                    IsRefreshingListing = false;
                    NoMessages = true;
                    HasInternetConnectionIsGuest = HasInternetAndIsNotGuest = false;
                });

                _crashesService.LogError(ex, Settings.Username ?? string.Empty, "AlertsDetailsPageViewModel", "OnRefreshListing");
            }

            catch (EmptyResultException ex)
            {
                _crashesService.LogError(ex, Settings.Username ?? string.Empty, "AlertsDetailsPageViewModel", "OnRefreshListing");
            }

            catch (Exception ex)
            {
                _crashesService.LogError(ex, Settings.Username ?? string.Empty, "AlertsDetailsPageViewModel", "OnRefreshListing");
            }

            finally
            {
                // The short delay runs before the spinner is cleared on every try outcome.
                await Task.Delay(100);
                Device.BeginInvokeOnMainThread(() => IsRefreshingListing = false);
            }

            // Runs after any connected, signed-in refresh, including ones whose exceptions were
            // caught, but not after the offline or guest early returns.
            await ShowPermissionAlertIfNotAllowed();
            Device.BeginInvokeOnMainThread(() => IsRefreshingListing = false);
        }

        /// <summary>
        /// Sends one action ("Read", "Unread" or "Delete" from the callers) for one alert id and
        /// returns the response only on a 200; offline, guest, null, non-200 and exception cases
        /// all return null, which callers treat as "change nothing".
        /// </summary>
        private async Task<ReturnItem<Dummy>> UpdateListing(string id, string action)
        {

            Device.BeginInvokeOnMainThread(() => IsRefreshingListing = true);

            if (IsDisconnected())
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    IsRefreshingListing = false;
                    HasInternetConnectionIsGuest = HasInternetAndIsNotGuest = HasInternetConnection = false;
                });
                return null;
            }

            HasInternetConnection = true;
            HasInternetConnectionIsGuest = IsGuest = Settings.IsGuest;

            if (IsGuest)
            {
                HasInternetAndIsNotGuest = false;
                return null;
            }

            HasInternetAndIsNotGuest = true;

            try
            {
                // Id and UpdateType are passed through unchanged from the caller.
                RPNotification request = new RPNotification()
                {
                    Id = id,
                    UpdateType = action
                };

                ReturnItem<Dummy> response = await _dataService.UpdatePushNotifications(Settings.NST, Settings.Token, request);

                if (response != null && response.StatusCode == 200)
                {
                    await Task.Delay(100);
                    Device.BeginInvokeOnMainThread(() => IsRefreshingListing = false);

                    // A successful update also refreshes the cart badge from the response total.
                    Application.Current.UpdateCartBadge(response.TotalQtyInND, Settings.IsGuest);

                    return response;
                }

                else if (response != null)
                {
                    await Task.Delay(100);

                    Device.BeginInvokeOnMainThread(() => IsRefreshingListing = false);
                    return null;
                }

                // Reached only when the response is null; it sets NoMessages without touching
                // Alerts.
                NoMessages = true;
            }

            catch (NoConnectivityException ex)
            {
                _crashesService.LogError(ex, Settings.Username ?? string.Empty, "AlertsDetailsPageViewModel", "UpdateListing");

            }

            catch (EmptyResultException ex)
            {
                _crashesService.LogError(ex, Settings.Username ?? string.Empty, "AlertsDetailsPageViewModel", "UpdateListing");
            }

            catch (Exception ex)
            {
                _crashesService.LogError(ex, Settings.Username ?? string.Empty, "AlertsDetailsPageViewModel", "UpdateListing");
            }

            // Clears the spinner on the null-response and exception paths, which skip the earlier
            // clearing.
            Device.BeginInvokeOnMainThread(() => IsRefreshingListing = false);
            return null;
        }

        /// <summary>
        /// Navigates for the tapped alert, preferring its AppPage and falling back to its Link,
        /// then marks it read if it was unread and still in Alerts. Example: an unread alert at
        /// index 3 sends "Read", and on a 200 it is flipped, written back to index 3 and the badges
        /// drop by one.
        /// </summary>
        private async Task OnNotificationSelected(PushNotification pn)
        {
            try
            {
                if (pn == null)
                    return;

                if (!string.IsNullOrWhiteSpace(pn.AppPage))
                {
                    await new NavigationParam
                    {
                        Page = pn.AppPage,
                        Ref = pn.Id,
                        Url = pn.Link
                    }
                    .Navigate(true, Response?.CustomerStatus, _navigationService);
                }

                else if (!string.IsNullOrWhiteSpace(pn.Link))
                {
                    await pn.Link.CheckNavigation(_dataService, _navigationService, true);
                }

                if (!pn.MarkedAsRead)
                {
                    // An item no longer in Alerts gives -1, and then no read update is sent.
                    var index = Alerts.IndexOf(pn);

                    if (index > -1)
                    {
                        ReturnItem<Dummy> response = await UpdateListing(pn.Id.ToString(), "Read");

                        if (response != null && response.StatusCode == 200 && Alerts != null)
                        {
                            pn.MarkedAsRead = true;
                            Alerts[index] = pn;

                            UpdateBadge();

                            NoMessages = Alerts.Count > 0 ? false : true;
                        }
                    }
                }
            }

            catch (NoConnectivityException ex)
            {
                _crashesService.LogError(ex, Settings.Username ?? string.Empty, "AlertsDetailsPageViewModel", "UpdateListing");
            }

            catch (EmptyResultException ex)
            {
                _crashesService.LogError(ex, Settings.Username ?? string.Empty, "AlertsDetailsPageViewModel", "UpdateListing");
            }

            catch (Exception ex)
            {
                _crashesService.LogError(ex, Settings.Username ?? string.Empty, "AlertsDetailsPageViewModel", "UpdateListing");
            }

            // Reached for any non-null item, even after a logged exception, so a later tap on the
            // same item counts as a change under the ItemSelected guard.
            ItemSelected = null;
        }

        /// <summary>
        /// Asks the permissions service whether notifications are allowed and, when they are not,
        /// queues a dialog on the main thread offering to open settings; the method returns without
        /// waiting for the user's answer.
        /// </summary>
        private async Task ShowPermissionAlertIfNotAllowed()
        {
            // Check if notifications are granted or not...

            if (!(await _permissionsService.IsNotificationPermissionGranted()))
            {
                Device.BeginInvokeOnMainThread(async () =>
                {
                    bool answer;

                    // Only an exact "Apple" manufacturer gets the custom dialog; any other device
                    // uses the Acr.UserDialogs confirm box.
                    if (!string.IsNullOrWhiteSpace(Xamarin.Essentials.DeviceInfo.Manufacturer) && Xamarin.Essentials.DeviceInfo.Manufacturer.Equals("Apple"))
                    {
                        answer = await _customDialogService.DisplayAlertAsync("Settings Alert", "Notifications are turned off on your device.", "Turn On", "Dismiss");
                    }

                    else
                    {
                        answer = await _userDialog.ConfirmAsync("Notifications are turned off on your device.", "Settings Alert", "Turn On", "Dismiss");
                    }

                    if (answer)
                    {
                        // Only the "Turn On" choice opens settings; "Dismiss" does nothing.
                        _permissionsService.GoToSettings();
                    }
                });
            }
        }

        /// <summary>
        /// Arriving with a "fromLogin" parameter refreshes the pages and, for users who are not
        /// sales reps, updates the device record; the bool's value is not read. Otherwise, when
        /// offline, the connected flags are cleared.
        /// </summary>
        public override async void OnNavigatedTo(INavigationParameters parameters)
        {
            if (parameters.TryGetValue("fromLogin", out bool fromLogin))
            {
                RefreshPages();

                if (!Settings.IsSalesRep)
                    await UpdateDeviceInfo.UpdateCustomerDevice(_dataService, true);
            }

            else if (IsDisconnected())
            {
                Xamarin.Forms.Device.BeginInvokeOnMainThread(() =>
                {
                    IsRefreshingListing = false;
                    HasInternetAndIsNotGuest = false;
                    HasInternetConnectionIsGuest = false;
                    HasInternetConnection = false;
                });
            }
        }

        /// <summary>
        /// Nothing is torn down when leaving the page.
        /// </summary>
        public override void OnNavigatedFrom(INavigationParameters parameters)
        {

        }

        /// <summary>
        /// Sets the view flags before the page appears; only signed-in users go on to ReadOnPN,
        /// which loads the list.
        /// </summary>
        public override async void OnNavigatingTo(INavigationParameters parameters)
        {
            IsGuest = Settings.IsGuest;

            if (IsGuest)
            {
                HasInternetConnection = HasInternetConnectionIsGuest = IsConnected();
                HasInternetAndIsNotGuest = false;
            }

            else
            {
                HasInternetAndIsNotGuest = IsConnected();
                // For signed-in users this clears HasInternetConnection, the guest flag and
                // NavToLogScreen together.
                HasInternetConnection = HasInternetConnectionIsGuest = NavToLogScreen = false;

                await ReadOnPN();
            }
        }

        /// <summary>
        /// Handles a stored remote push: refreshes, reports it to the server and clears it unless
        /// its Url is empty or contains "survey". A final refresh always runs, so with a stored
        /// push the list loads twice, the second time after the server update.
        /// </summary>
        async Task ReadOnPN()
        {
            try
            {
                if (Settings.RemotePushN != null && !Settings.IsGuest)
                {
                    await OnRefreshListing();

                    ReturnItem<Dummy> response = await _dataService.UpdatePushNotifications(Settings.NST, Settings.Token, Settings.RemotePushN);

                    if (!string.IsNullOrWhiteSpace(Settings.RemotePushN.Url) && !Settings.RemotePushN.Url.Contains("survey"))
                    {
                        // Example: Url "" or one containing "survey" keeps RemotePushN; any other
                        // non-blank Url clears it.
                        Settings.RemotePushN = null;
                    }
                }
            }

            catch (NoConnectivityException ex)
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    IsRefreshingListing = false;
                    HasInternetConnectionIsGuest = HasInternetAndIsNotGuest = false;
                });
                _crashesService.LogError(ex, Settings.Username ?? string.Empty, "AlertsDetailsPageViewModel", "UpdateListing");
            }

            catch (EmptyResultException ex)
            {
                _crashesService.LogError(ex, Settings.Username ?? string.Empty, "AlertsDetailsPageViewModel", "UpdateListing");
            }

            catch (Exception ex)
            {
                _crashesService.LogError(ex, Settings.Username ?? string.Empty, "AlertsDetailsPageViewModel", "UpdateListing");
            }

            // Runs even when no push was stored or an exception was logged, and it returns early
            // for guests.
            await OnRefreshListing();
        }

        #region Badging

        /// <summary>
        /// Counts unread alerts and pushes that count to the in-app alert badge as a string and to
        /// the app icon as a number; guests keep whatever badge values were already set.
        /// </summary>
        void UpdateBadge()
        {
            if (Settings.IsGuest)
                return;

            var count = 0;

            if (Alerts != null)
            {
                foreach (PushNotification alert in Alerts)
                {
                    // Example: five alerts with two unread give "2" in the app and 2 on the icon.
                    if (!alert.MarkedAsRead) count++;
                }

                Application.Current.UpdateAlertBadge(count.ToString(), Settings.IsGuest);
                _applicationBadgeService.ApplicationIconBadgeNumber = count;
            }
        }

        #endregion Badging

        #region Networking

        /// <summary>
        /// Restores the flags by guest status when the connection returns; only signed-in users
        /// reload, and only when refresh is true.
        /// </summary>
        protected override async void OnInternetConnectionBack(bool refresh)
        {
            if (Settings.IsGuest)
            {
                HasInternetConnectionIsGuest = true;
                HasInternetAndIsNotGuest = false;
            }

            else
            {
                HasInternetConnectionIsGuest = false;
                HasInternetAndIsNotGuest = true;

                if (refresh)
                    await OnRefreshListing();
            }
        }

        /// <summary>
        /// The base handler runs first, then both connected flags are cleared.
        /// </summary>
        protected override void OnInternetConnectionLost()
        {
            base.OnInternetConnectionLost();

            HasInternetAndIsNotGuest = false;
            HasInternetConnectionIsGuest = false;
        }

        /// <summary>
        /// Defers entirely to the base implementation.
        /// </summary>
        public override void RefreshInternetConnectivity()
        {
            base.RefreshInternetConnectivity();
        }

        #endregion Networking
    
        /// <summary>
        /// For signed-in users, runs ReadOnPN and the permission prompt, then passes the customer
        /// fields from the latest response to analytics; guests get no reload.
        /// </summary>
        public override async Task OnRefreshItemListing()
        {
            if (!Settings.IsGuest)
            {
                await ReadOnPN();
                await ShowPermissionAlertIfNotAllowed();

                if (Response != null)
                    _analyticsService.GA_SetUser(Response.CustomerGuid, Response.CustomerRegDate, Response.CustomerStatus);
            }
        }
    
        #endregion Methods
    }
}
