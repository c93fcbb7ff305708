/*
 * Shows the details of one order. When navigation starts with an "OrderHistory" parameter, it
 * requests that order's details by Id and updates the cart badge. It then copies the first
 * returned record's type, date, formatted total and invoice lines into bindable properties. IsBusy
 * starts true and is cleared on the main thread once loading ends, whether it succeeded, returned
 * early or failed. Losing the connection navigates to the root page; regaining it does nothing.
 */
using Acr.UserDialogs;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading.Tasks;

using EldeVia.Exceptions;
using EldeVia.Extensions;
using EldeVia.Models;
using EldeVia.Services.Analytics;
using EldeVia.Services.Api;
using EldeVia.Services.Crashes;

using Prism;
using Prism.Navigation;
using Rg.Plugins.Popup.Contracts;
using Xamarin.Forms;

namespace EldeVia.ViewModels
{
    public class OrderDetailsPageViewModel : BaseConnectedVM
    {
        #region Properties
        /// <summary>
        /// OnRefreshOrders only appends to this collection; nothing in this class clears it.
        /// </summary>
        ObservableCollection<InvoiceItem> _orderHistoryItems = new ObservableCollection<InvoiceItem>();
        public ObservableCollection<InvoiceItem> OrderHistoryItems
        {
            get { return _orderHistoryItems; }
            set
            {
                if (object.Equals(OrderHistoryItems, value))
                    return;

                _orderHistoryItems = value;
                base.OnPropertyChanged();
            }
        }
        
        string _transactionType;
        public string TransactionType
        {
            get { return _transactionType; }
            set
            {
                if (string.Equals(_transactionType, value, StringComparison.Ordinal))
                    return;

                _transactionType = value;
                base.OnPropertyChanged();
            }
        }

        string _transactionDate;
        public string TransactionDate
        {
            get { return _transactionDate; }
            set
            {
                if (string.Equals(_transactionDate, value, StringComparison.Ordinal))
                    return;

                _transactionDate = value;
                base.OnPropertyChanged();
            }
        }

        string _total;
        public string Total
        {
            get { return _total; }
            set
            {
                if (string.Equals(_total, value, StringComparison.Ordinal))
                    return;

                _total = value;
                base.OnPropertyChanged();
            }
        }

        /// <summary>
        /// Starts true so a busy state shows before the first load finishes.
        /// </summary>
        bool _isBusy = true;
        public bool IsBusy
        {
            get { return _isBusy; }
            set
            {
                if (_isBusy == value)
                    return;

                _isBusy = value;
                base.OnPropertyChanged();
            }
        }
        #endregion

        #region Constructors
        public OrderDetailsPageViewModel(IDataServices dataService,
            INavigationService navigationService,
            IAnalyticsService analyticsService,
            ICrashesService crashesService,
            IUserDialogs userDialog,
            IPopupNavigation popupNavigation) : base(dataService, navigationService, crashesService, analyticsService, userDialog, popupNavigation)
        {

        }
        #endregion

        #region Methods

        #region INavigationAware
        public override void OnNavigatedFrom(INavigationParameters parameters)
        {
        }

        public override void OnNavigatedTo(INavigationParameters parameters)
        {
        }

        /// <summary>
        /// If the parameter is absent, of another type or null, no load runs and IsBusy keeps its
        /// initial true value.
        /// </summary>
        public async override void OnNavigatingTo(INavigationParameters parameters)
        {
            // The order Id is turned into text because the request parameters are a string
            // dictionary.
            if (parameters.TryGetValue("OrderHistory", out OrderHistory orderHistory))
            {
                if (orderHistory != null)
                    await OnRefreshOrders(orderHistory.Id.ToString());
            }
        }
        #endregion

        #region Methods
        /// <summary>
        /// IsBusy changes are posted to the main thread. In the disconnected case the false is
        /// posted directly, because the early return skips the finally below.
        /// </summary>
        async Task OnRefreshOrders(string id)
        {
            Device.BeginInvokeOnMainThread(() => { IsBusy = true; });
            if (IsDisconnected())
            {
                Device.BeginInvokeOnMainThread(() => { IsBusy = false; });
                return;
            }
            try
            {
                Dictionary<string, string> parameters = new Dictionary<string, string>() { { "Id", id } };
                ReturnItem<OrderHistoryDetails> response = await _dataService.GetOrderHistoryDetails(Settings.NST, Settings.Token, parameters);
                // Fields are filled only when data is present and the status is 200; otherwise the
                // method falls through to finally with nothing filled.
                if (PrismApplicationBase.Current.DataIsNotNull(response) && response.StatusCode == 200)
                {
                    // Update cart badge to reflect cart items count
                    PrismApplicationBase.Current.UpdateCartBadge(response.TotalQtyInND, Settings.IsGuest);

                    // Indexing an empty Data throws, and the general catch logs it.
                    if (response.Data[0] != null)
                    {
                        OrderHistoryDetails item = response.Data[0];

                        TransactionType = item.Type;
                        TransactionDate = item.Date;
                        // For example, an item.Total of 12.50 becomes the text "Total: 12.50".
                        Total = $"Total: {item.Total}";

                        if (item.Items != null)
                        {
                            foreach (var inv in item.Items)
                            {
                                OrderHistoryItems.Add(inv);
                            }
                            // This return still runs the finally block, so IsBusy is cleared after
                            // the delay.
                            return;
                        }
                    }
                }
            }
            catch (NoConnectivityException ncEx)
            {
                // Each catch clears IsBusy at once and logs the error under this class and method
                // name.
                Device.BeginInvokeOnMainThread(() => { IsBusy = false; });
                _crashesService.LogError(ncEx, Settings.Username ?? string.Empty, "OrderDetailsPageViewModel", "OnRefreshOrders");
            }
            catch (EmptyResultException erEx)
            {
                Device.BeginInvokeOnMainThread(() => { IsBusy = false; });
                _crashesService.LogError(erEx, Settings.Username ?? string.Empty, "OrderDetailsPageViewModel", "OnRefreshOrders");
            }
            catch (Exception ex)
            {
                Device.BeginInvokeOnMainThread(() => { IsBusy = false; });
                _crashesService.LogError(ex, Settings.Username ?? string.Empty, "OrderDetailsPageViewModel", "OnRefreshOrders");
            }
            finally
            {
                // Runs after success, an early return or any caught error, so IsBusy always ends
                // false once the connection check has passed.
                await Task.Delay(100);
                Device.BeginInvokeOnMainThread(() => { IsBusy = false; });
            }
        }

        /// <summary>
        /// When the connection drops, the app navigates back to the root page.
        /// </summary>
        protected async override void OnInternetConnectionLost()
        {
            await _navigationService.GoBackToRootAsync();
        }

        /// <summary>
        /// Regaining the connection does not reload the order.
        /// </summary>
        protected override void OnInternetConnectionBack(bool refresh) { }
        #endregion

        #endregion
    }
}
