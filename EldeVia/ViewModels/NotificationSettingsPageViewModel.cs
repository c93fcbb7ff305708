/*
 * Loads the customer's notification settings from the data service and turns the first returned
 * Notification into three observable on/off entries. Whenever any entry changes, all three values
 * are sent back to the service. A load runs when navigation starts, when the page becomes active
 * after OnNavigatedTo, on refresh, and when the connection returns with refresh requested. Before
 * each reload, and on navigating away, every entry's PropertyChanged handler is detached and the
 * collection is cleared, so handlers don't pile up across loads. IsRefreshingListing is raised on
 * the main thread around both loading and updating.
 */
using Acr.UserDialogs;
using Prism;
using Prism.AppModel;
using Prism.Mvvm;
using Prism.Navigation;
using Rg.Plugins.Popup.Contracts;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;

using EldeVia.Exceptions;
using EldeVia.Extensions;
using EldeVia.Models;
using EldeVia.Services.Analytics;
using EldeVia.Services.Api;
using EldeVia.Services.Crashes;
using EldeVia.ViewModels;

using Xamarin.Forms;
using Xamarin.Essentials;

namespace EldeVia.ViewModels
{
    public class NotificationSettingsPageViewModel : BaseConnectedVM, IActiveAware
    {
        #region Properties
        ReturnItem<Notification> _response;
        public ReturnItem<Notification> Response
        {
            get { return _response; }
            set
            {
                if (object.Equals(Response, value))
                    return;

                _response = value;
                base.OnPropertyChanged();
            }
        }

        bool _isRefreshingListing;
        public bool IsRefreshingListing
        {
            get => _isRefreshingListing; set
            {
                if (_isRefreshingListing == value)
                    return;

                _isRefreshingListing = value;
                base.OnPropertyChanged();
            }
        }

        IList<Notification> _notifications;
        public IList<Notification> Notifications
        {
            get => _notifications;
            private set
            {
                if (object.Equals(Notifications, value))
                    return;

                _notifications = value;
                base.OnPropertyChanged();
            }
        }

        ObservableCollection<KeyValue<bool>> _notificationsValues = new ObservableCollection<KeyValue<bool>>();
        public ObservableCollection<KeyValue<bool>> NotificationsValues
        {
            get => _notificationsValues;
            private set
            {
                if (object.Equals(NotificationsValues, value))
                    return;

                _notificationsValues = value;
                base.OnPropertyChanged();
            }
        }

        Command _updateSettingsCommand;
        public Command UpdateSettingsCommand
        {
            get => _updateSettingsCommand;
            private set
            {
                if (object.Equals(_updateSettingsCommand, value))
                    return;

                _updateSettingsCommand = value;
                base.OnPropertyChanged();
            }
        }
        #endregion

        #region IActiveAwareInterface
        /// <summary>
        /// True only between OnNavigatedTo and OnNavigatedFrom; it stops activation alone from
        /// triggering a load.
        /// </summary>
        bool Navigated = false;
        bool _isActive;
        public bool IsActive
        {
            get { return _isActive; }
            set
            {
                if (_isActive != value)
                {
                    // The async lambda is converted to an Action, so it runs fire-and-forget after
                    // the new value is stored.
                    SetProperty(ref _isActive, value, async () =>
                    {
                        await RaiseIsActiveChangedAsync();
                    });
                }
            }
        }
        public event EventHandler IsActiveChanged;
        /// <summary>
        /// Listeners are notified on both activation and deactivation, but a reload happens only
        /// when the page is active and navigation has completed.
        /// </summary>
        protected virtual async Task RaiseIsActiveChangedAsync()
        {
            IsActiveChanged?.Invoke(this, EventArgs.Empty);
            if (IsActive == true && Navigated == true)
            {
                await LoadNotifications();
            }
        }
        #endregion



        #region Constructors
        public NotificationSettingsPageViewModel(IDataServices dataService,
            INavigationService navigationService,
            IAnalyticsService analyticsService,
            ICrashesService crashesService,
            IUserDialogs userDialog,
            IPopupNavigation popupNavigation) :
            base(dataService, navigationService, crashesService, analyticsService, userDialog, popupNavigation)
        {

        }
        #endregion

        #region Methods

        #region INavigationAware
        public async override void OnNavigatingTo(INavigationParameters parameters)
        {
            await LoadNotifications();
        }
        
        /// <summary>
        /// Handlers are detached before clearing, so discarded entries can no longer call
        /// UpdateSettings. Clearing also leaves an empty collection for the next load.
        /// </summary>
        public override void OnNavigatedFrom(INavigationParameters parameters)
        {
            Navigated = false;

            if (NotificationsValues != null && NotificationsValues.Count > 0)
            {
                foreach (var item in NotificationsValues)
                    item.PropertyChanged -= Item_PropertyChanged;

                NotificationsValues.Clear();
            }
        }

        public override void OnNavigatedTo(INavigationParameters parameters)
        {
            Navigated = true;
        }
        #endregion

        #region Methods
        /// <summary>
        /// Returns at once when disconnected, without touching IsRefreshingListing. Otherwise it
        /// fetches the settings and rebuilds NotificationsValues from the first returned record.
        /// </summary>
        public async Task LoadNotifications()
        {
            if (IsDisconnected())
                return;

            Device.BeginInvokeOnMainThread(() => { IsRefreshingListing = true; });
            try
            {
                // Same cleanup as OnNavigatedFrom, so each load starts from an empty collection
                // with no subscribed entries.
                if (NotificationsValues != null && NotificationsValues.Count > 0)
                {
                    foreach (var item in NotificationsValues)
                        item.PropertyChanged -= Item_PropertyChanged;

                    NotificationsValues.Clear();
                }

                // Response keeps its previous value if this call throws; OnRefreshItemListing
                // relies on Response afterwards.
                Response = await _dataService.GetCustomerSettings(Settings.NST, Settings.Token);
                if (PrismApplicationBase.Current.DataIsNotNull(Response))
                {
                    // A blank or whitespace ListName is replaced with a default title.
                    if (string.IsNullOrWhiteSpace(Response.ListName))
                        Response.ListName = "Notifications Settings";

                    HTMLBelowTitle = Response.HTMLBelowTitle;
                    HTMLAboveTitle = Response.HTMLAboveTitle;
                    Notifications = Response.Data;

                    // If Data is empty, First throws; the general catch below logs it and the
                    // collection stays empty.
                    Notification notification = Notifications.First();

                    // Null flags become false. Each value is set in the constructor before any
                    // handler is attached, so building the entries sends no update.
                    NotificationsValues.Add(new KeyValue<bool>("DeliveryNotificationsOn", "Delivery Notifications", notification.DeliveryNotificationsOn.GetValueOrDefault()));
                    NotificationsValues.Add(new KeyValue<bool>("ProductAndPromoNotificationsOn", "Product and Promo Notifications", notification.ProductAndPromoNotificationsOn.GetValueOrDefault()));
                    NotificationsValues.Add(new KeyValue<bool>("AccountAndOrderNoficationsOn", "Account and Order Notifications", notification.AccountAndOrderNoficationsOn.GetValueOrDefault()));

                    // Subscribing only after all three entries exist keeps construction silent.
                    // The handler ignores PropertyName, so a change to Key or Description also
                    // triggers a full update.
                    foreach (var item in NotificationsValues)
                        item.PropertyChanged += Item_PropertyChanged;
                }
            }
            catch (NoConnectivityException ncEx)
            {
                // Each catch clears the flag right away; it is cleared again after the delay
                // below.
                Device.BeginInvokeOnMainThread(() => { IsRefreshingListing = false; });
                _crashesService.LogError(ncEx, Settings.Username ?? string.Empty, "NotificationSettingsPageViewModel", "LoadNotifications");
            }
            catch (EmptyResultException erEx)
            {
                Device.BeginInvokeOnMainThread(() => { IsRefreshingListing = false; });
                _crashesService.LogError(erEx, Settings.Username ?? string.Empty, "NotificationSettingsPageViewModel", "LoadNotifications");
            }
            catch (Exception ex)
            {
                Device.BeginInvokeOnMainThread(() => { IsRefreshingListing = false; });
                _crashesService.LogError(ex, Settings.Username ?? string.Empty, "NotificationSettingsPageViewModel", "LoadNotifications");
            }

            // Every path past the connectivity check ends by clearing the flag after a short
            // delay.
            await Task.Delay(100);
            Device.BeginInvokeOnMainThread(() => { IsRefreshingListing = false; });
        }

        /// <summary>
        /// Async void handler: a toggle starts UpdateSettings without waiting, and UpdateSettings
        /// logs its own errors after its connectivity check.
        /// </summary>
        private async void Item_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            await UpdateSettings();
        }

        /// <summary>
        /// Sends all three current values, not only the one that changed. The result is not read
        /// and nothing is reloaded, so the UI keeps its local values.
        /// </summary>
        public async Task UpdateSettings()
        {
            if (IsDisconnected())
                return;

            Device.BeginInvokeOnMainThread(() => { IsRefreshingListing = true; });
            try
            {
                // Each value is looked up by key; if an entry is missing, First throws and the
                // general catch logs it.
                Dictionary<string, bool> parameters = new Dictionary<string, bool>
                {
                    { "DeliveryNotificationsOn", NotificationsValues.First(n => n.Key == "DeliveryNotificationsOn").Value },
                    { "ProductAndPromoNotificationsOn", NotificationsValues.First(n => n.Key == "ProductAndPromoNotificationsOn").Value },
                    { "AccountAndOrderNoficationsOn", NotificationsValues.First(n => n.Key == "AccountAndOrderNoficationsOn").Value }
                };

                await _dataService.UpdateCustomerSettings(Settings.NST, Settings.Token, parameters);
            }
            catch (NoConnectivityException ncEx)
            {
                Device.BeginInvokeOnMainThread(() => { IsRefreshingListing = false; });
                _crashesService.LogError(ncEx, Settings.Username ?? string.Empty, "NotificationSettingsPageViewModel", "UpdateSettings");
            }
            catch (EmptyResultException erEx)
            {
                Device.BeginInvokeOnMainThread(() => { IsRefreshingListing = false; });
                _crashesService.LogError(erEx, Settings.Username ?? string.Empty, "NotificationSettingsPageViewModel", "UpdateSettings");
            }
            catch (Exception ex)
            {
                Device.BeginInvokeOnMainThread(() => { IsRefreshingListing = false; });
                _crashesService.LogError(ex, Settings.Username ?? string.Empty, "NotificationSettingsPageViewModel", "UpdateSettings");
            }

            await Task.Delay(100);
            Device.BeginInvokeOnMainThread(() => { IsRefreshingListing = false; });
        }

        /// <summary>
        /// When the connection drops, the app navigates back to the root page.
        /// </summary>
        protected async override void OnInternetConnectionLost()
        {
            await _navigationService.GoBackToRootAsync();
        }

        /// <summary>
        /// Reloads only when the caller asks for a refresh.
        /// </summary>
        protected async override void OnInternetConnectionBack(bool refresh)
        {
            if (refresh)
                await LoadNotifications();
        }

        /// <summary>
        /// After reloading, customer details from Response go to analytics. If the load returned
        /// early or failed before assignment, those details come from the previous Response.
        /// </summary>
        public async override Task OnRefreshItemListing()
        {
            await LoadNotifications();

            if (Response != null)
                _analyticsService.GA_SetUser(Response.CustomerGuid, Response.CustomerRegDate, Response.CustomerStatus);
        }
        #endregion

        #endregion

        #region KeyValue
        /// <summary>
        /// Bindable triple for one toggle: Key is the field name used in the update request,
        /// Description is the label passed in, and Value is the setting. Any property change on it
        /// drives UpdateSettings.
        /// </summary>
        public sealed class KeyValue<T> : ObservableModel
        {
            #region Properties
            string _key;
            public string Key
            {
                get => _key;
                set => SetProperty(ref _key, value);
            }

            string _description;
            public string Description
            {
                get => _description;
                set => SetProperty(ref _description, value);
            }

            T _value;
            public T Value
            {
                get => _value;
                set => SetProperty(ref _value, value);
            }
            #endregion

            #region Constructor
            public KeyValue(string key, string description, T value)
            {
                Key = key;
                Description = description;
                Value = value;
            }
            #endregion
        }
        #endregion
    }
}
