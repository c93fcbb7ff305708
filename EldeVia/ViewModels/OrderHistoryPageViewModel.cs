/*
 * Loads the signed-in customer's order history from the data service into a bindable list and
 * pages back through it in three-month windows. OnNavigatingTo does the first load with no date
 * filter and anchors LastDate at the server time minus three months. ShowMoreCommand moves
 * LastDate back another three months and asks for orders from that date. OnRefreshItemListing, and
 * the page turning active after navigation, move LastDate forward three months first, so the same
 * window is fetched again. LastDate and count carry state between calls; count is the row count of
 * the last accepted load, and it decides whether a later load found anything new.
 */
using Acr.UserDialogs;
using Prism;
using Prism.Commands;
using Prism.Navigation;
using Rg.Plugins.Popup.Contracts;
using EldeVia.Exceptions;
using EldeVia.Extensions;
using EldeVia.Models;
using EldeVia.Services.Analytics;
using EldeVia.Services.Api;
using EldeVia.Services.Crashes;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;

namespace EldeVia.ViewModels
{

	#region OrderHistoryPageViewModel Class
	public class OrderHistoryPageViewModel : BaseConnectedVM, Prism.IActiveAware
	{


		#region PropChanged
		/// <summary>
		/// Starts true so the page shows as busy before the first load; OnNavigatedTo sets it to
		/// false.
		/// </summary>
		private bool _isRefreshingListing = true;
		public bool IsRefreshingListing
		{
			get => _isRefreshingListing;
			set
			{
				if (_isRefreshingListing == value)
				{
					// do nothing
					return;
				}
				_isRefreshingListing = value;

				OnPropertyChanged(nameof(IsRefreshingListing));
			}
		}
		private string _CustomerNum;
		public string CustomerNum
		{
			get => _CustomerNum;
			set
			{
				if (string.Equals(_CustomerNum, value, StringComparison.Ordinal))
				{
					// do nothing
					return;
				}
				_CustomerNum = value;

				OnPropertyChanged(nameof(CustomerNum));
			}
		}
		private string _CurrentBalance;
		public string CurrentBalance
		{
			get => _CurrentBalance;
			set
			{
				if (string.Equals(_CurrentBalance, value, StringComparison.Ordinal))
				{
					// do nothing
					return;
				}
				_CurrentBalance = value;

				OnPropertyChanged(nameof(CurrentBalance));
			}
		}
		private ICommand _ShowMoreCommand;
		public ICommand ShowMoreCommand
		{
			get => _ShowMoreCommand;
			set
			{
				if (Equals(_ShowMoreCommand, value))
				{
					return;
				}

				_ShowMoreCommand = value;
				OnPropertyChanged(nameof(ShowMoreCommand));
			}
		}
		private DateTime _LastDate;
		public DateTime LastDate
		{
			get => _LastDate;
			set
			{
				if (Equals(_LastDate, value))
				{
					return;
				}

				_LastDate = value;
				OnPropertyChanged(nameof(LastDate));
			}
		}
		private ICommand _OrderSelectedCommand;
		public ICommand OrderSelectedCommand
		{
			get => _OrderSelectedCommand;
			set
			{
				if (Equals(_OrderSelectedCommand, value))
				{
					return;
				}

				_OrderSelectedCommand = value;
				OnPropertyChanged(nameof(OrderSelectedCommand));
			}
		}
		private ObservableCollection<OrderHistory> _Orders = new ObservableCollection<OrderHistory>();
		public ObservableCollection<OrderHistory> Orders
		{
			get => _Orders;
			set
			{
				if (Equals(Orders, value))
				{
					return;
				}

				_Orders = value;
				OnPropertyChanged(nameof(Orders));
			}
		}

		/// <summary>
		/// Holds the latest reply; OnRefreshItemListing reads its customer fields after reloading.
		/// </summary>
		private ReturnItem<OrderHistory> _response;
		public ReturnItem<OrderHistory> response
		{
			get => _response;
			set
			{
				if (Equals(_response, value))
				{
					return;
				}

				_response = value;
				OnPropertyChanged(nameof(response));
			}
		}

		#endregion
		public OrderHistoryPageViewModel(IDataServices dataService, INavigationService navigationService, IAnalyticsService analyticsService, ICrashesService crashesService, IUserDialogs userDialog,
			IPopupNavigation popupNavigation)
			: base(dataService, navigationService, crashesService, analyticsService, userDialog, popupNavigation)
		{
			// ShowMoreCommand passes false, so each tap reaches three months further back than the
			// last.
			OrderSelectedCommand = new Command<OrderHistory>(async(obj) => await OrderSelected(obj));
			ShowMoreCommand = new Command(async () => await OnRefreshOrders(false));
		}
		#region Listing State

		private bool _ShowLowerControls;
		public bool ShowLowerControls
		{
			get => _ShowLowerControls;
			set
			{
				if (_ShowLowerControls == value)
				{
					// do nothing
					return;
				}
				_ShowLowerControls = value;

				OnPropertyChanged(nameof(ShowLowerControls));
			}
		}

		private bool _NoMoreRecords;
		public bool NoMoreRecords
		{
			get => _NoMoreRecords;
			set
			{
				if (_NoMoreRecords == value)
				{
					// do nothing
					return;
				}
				_NoMoreRecords = value;

				OnPropertyChanged(nameof(NoMoreRecords));
			}
		}
		private string _NoRecordsMsg = string.Empty;
		public string NoRecordsMsg
		{
			get => _NoRecordsMsg;
			set
			{
				if (string.Equals(_NoRecordsMsg, value, StringComparison.Ordinal))
				{
					// do nothing
					return;
				}
				_NoRecordsMsg = value;

				OnPropertyChanged(nameof(NoRecordsMsg));
			}
		}
		#endregion
		#region async Task OnRefreshOrders(bool last90days, bool refresh = false)
		/// <summary>
		/// With last90days true no FromDate is sent. Otherwise LastDate is moved back three months
		/// and sent as FromDate. refresh forces count to be updated even when the reply holds no
		/// more rows than before.
		/// </summary>
		private async Task OnRefreshOrders(bool last90days, bool refresh = false)
		{
            Device.BeginInvokeOnMainThread(() => IsRefreshingListing = true);

			// A disconnected device returns at once: nothing is logged, and ShowLowerControls is
			// left unchanged.
			if (IsDisconnected())
			{
				Device.BeginInvokeOnMainThread(() => IsRefreshingListing = false);
				return;
			}

			try
			{
				Dictionary<string, string> parameters;

				if (last90days)
				{
					parameters = new Dictionary<string, string>();
				}
				else
				{
					// If LastDate is the server time minus three months, one call makes it the
					// server time minus six months. That value is sent formatted as
					// month/day/four-digit year.
					LastDate = LastDate.AddMonths(-3);
					parameters = new Dictionary<string, string>
					{
						["FromDate"] = LastDate.ToString("MM/dd/yyyy")
					};
				}

				response = await _dataService.GetOrderHistory(Settings.NST, Settings.Token, parameters);
				if (PrismApplicationBase.Current.DataIsNotNull(response))
				{
					if (response.StatusCode == 200)
					{
						if (string.IsNullOrWhiteSpace(response.ListName))
						{
							response.ListName = "Order History";
						}
						HTMLBelowTitle = response.HTMLBelowTitle;
						HTMLAboveTitle = response.HTMLAboveTitle;
						CustomerNum = response.CustomerNum;
						CurrentBalance = response.CurrentBalanceWithDollarSign;

						// The list is cleared rather than appended to, so it only ever shows the
						// latest reply's rows.
						Orders.Clear();
                        PrismApplicationBase.Current.UpdateCartBadge(response.TotalQtyInND, Settings.IsGuest);

						foreach (OrderHistory row in response.Data)
						{
							// Rows with Id 0 are dropped. Each kept row gets the shared selection
							// command so its cell can open the order.
							if (row.Id != 0)
							{
								row.SelectedCommand = OrderSelectedCommand;
								Orders.Add(row);
							}
						}

                        _ = DateTime.Compare(LastDate, response.ServerTime);
                        // On the first load, count records the baseline and LastDate is anchored
                        // three months before the server time, so the next "show more" step starts
                        // from there.
                        if (last90days)
						{
							NoMoreRecords = Orders.Count == 0;
							count = Orders.Count;
							LastDate = response.ServerTime;
							LastDate = LastDate.AddMonths(-3);
							if (count > 0)
							{
								NoRecordsMsg = "(No More Records)";
							}
							else
							{
								NoRecordsMsg = "(No Records)";
							}
						}
						else
						{
							// For example, if count is 5 and the reply holds 8 rows, count becomes
							// the number of rows kept in Orders. If the reply holds 5 rows and
							// refresh is false, NoMoreRecords is set true and count stays 5.
							if (response.Data.Count > count || refresh)
							{
								NoMoreRecords = Orders.Count == 0;
								count = Orders.Count;
							}
							else
							{
								NoMoreRecords = Orders.Count == 0;
								NoMoreRecords = true;
							}
						}
					}
				}
			}
			catch (NoConnectivityException nocex)
			{
				// All three handlers only log the error. Control then falls through to clear the
				// busy state.
				_crashesService.LogError(nocex, Settings.Username ?? string.Empty, nameof(OrderHistoryPageViewModel), nameof(OnRefreshOrders));
			}
			catch (EmptyResultException ex)
			{
				_crashesService.LogError(ex, Settings.Username ?? string.Empty, nameof(OrderHistoryPageViewModel), nameof(OnRefreshOrders));
			}
			catch (Exception ex)
			{
				_crashesService.LogError(ex, Settings.Username ?? string.Empty, nameof(OrderHistoryPageViewModel), nameof(OnRefreshOrders));
			}

			// This pause and the flag reset run after both success and a caught exception.
			await Task.Delay(100);
            Device.BeginInvokeOnMainThread(() =>
            {
				IsRefreshingListing = false;
				ShowLowerControls = true;
			});
		}

		#endregion

		#region overrides of the call backs Navigation (from / to)

		/// <summary>
		/// Navigated gates the reload in RaiseIsActiveChangedAsync, so becoming active while off
		/// this page does not fetch.
		/// </summary>
		public override void OnNavigatedFrom(INavigationParameters parameters)
		{
			Navigated = false;
		}

		public override void OnNavigatedTo(INavigationParameters parameters)
		{
			Navigated = true;
            Device.BeginInvokeOnMainThread(() => IsRefreshingListing = false);
		}

		/// <summary>
		/// Starts the first unfiltered load when navigation begins; as an async void method, the
		/// navigation does not wait for it.
		/// </summary>
		public override async void OnNavigatingTo(INavigationParameters parameters)
		{
			await OnRefreshOrders(true);
		}

		#endregion




		#region Order Selection

		private async Task OrderSelected(OrderHistory order)
		{
			// Only orders of type "Invoice" open the details page, passed under the "OrderHistory"
			// key. Other types are ignored.
			if (order.Type == "Invoice")
			{
				NavigationParameters navParams = new NavigationParameters
				{
					{ "OrderHistory", order }
				};
				await _navigationService.NavigateAsync("OrderDetailsPage", navParams);
			}
		}
		#endregion


		#region virtuals for connectivity handling -- plus refresh of Listing

		protected override void OnInternetConnectionBack(bool refresh)
		{
		}

		/// <summary>
		/// Losing connectivity sends the user back to the root page.
		/// </summary>
		protected override async void OnInternetConnectionLost()
		{
			await _navigationService.GoBackToRootAsync();
		}

		public override async Task OnRefreshItemListing()
		{
			// Adding three months here cancels the three months OnRefreshOrders subtracts. The
			// same FromDate is therefore requested again, with refresh true.
			LastDate = LastDate.AddMonths(3);
			await OnRefreshOrders(false, true);
            if (response != null)
            {
				// Reports the customer's identity to analytics from the reply just loaded.
				_analyticsService.GA_SetUser(response.CustomerGuid, response.CustomerRegDate, response.CustomerStatus);
			}
		}


		#endregion

        #region Fields

        bool _isActive;
		bool Navigated;
		/// <summary>
		/// Row count from the last accepted load. It is compared with the next reply's size to
		/// detect new records.
		/// </summary>
		int count = 0;
		#endregion

		#region BaseViewModel

		#region Events
		public event EventHandler IsActiveChanged;
		#endregion

		#region Methods
		/// <summary>
		/// Runs through SetProperty's callback, so it fires only when IsActive actually changes. It
		/// reloads only when the page becomes active and was navigated to.
		/// </summary>
		protected virtual async Task RaiseIsActiveChangedAsync()
		{
			IsActiveChanged?.Invoke(this, EventArgs.Empty);
			if (IsActive)
			{
				if (Navigated)
				{
					LastDate = LastDate.AddMonths(3);
					await OnRefreshOrders(false, true);
				}
			}
		}
		#endregion

		#region Properties
		public bool IsActive
		{
			get => _isActive;
			set => SetProperty(ref _isActive, value, async () => await RaiseIsActiveChangedAsync());
		}
		#endregion

		#endregion
	}
	#endregion
}
