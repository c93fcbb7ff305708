using Acr.UserDialogs;
using Prism;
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
    /// <summary>
    /// [Manage delivery skips.]
    /// </summary>
    public class ManageSkipsPageViewModel : BaseConnectedVM,
        IActiveAware
    {
        public class DeliverySkipModel
        {
            public DateTime Date { get; set; }
            public ICommand SelectedCommand { get; set; }
            public string SkipMessage { get; set; }
            public bool ResumeBtnIsVisible => string.IsNullOrWhiteSpace(SkipMessage);
        }

        #region Variables Declaration Zone

        bool _isLoading = true, _isLoaded = true, _isInit;

        private bool Navigated;

        /// <summary>
        /// [Hide all component within only show the loading component.]
        /// </summary>
        public bool IsLoading
        {
            get => _isLoading;
            set
            {
                if (_isLoading == value)
                {
                    return;
                }
                _isLoading = value;

                OnPropertyChanged(nameof(IsLoading));
            }
        }
        /// <summary>
        /// [Hide main stack layout if the boolean is set to false]
        /// </summary>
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
        /// <summary>
        /// [Set once the listing has been loaded.]
        /// </summary>
        public bool IsInit
        {
            get => _isInit;
            set
            {
                if (_isInit == value)
                {
                    return;
                }
                _isInit = value;

                OnPropertyChanged(nameof(IsInit));
            }
        }
        /// <summary>
        /// [True -> There are delivery skips to show, False -> Conversely]
        /// </summary>
        bool _currentlySkippingVisible;
        public bool CurrentlySkippingVisible
        {
            get => _currentlySkippingVisible;
            set
            {
                if (_currentlySkippingVisible == value)
                {
                    return;
                }

                _currentlySkippingVisible = value;

                OnPropertyChanged(nameof(CurrentlySkippingVisible));
            }
        }
        /// <summary>
        /// [When tap, will cancle the delivery skip in server.]
        /// </summary>
        ICommand _resumeDeliveryCommand;
        public ICommand ResumeDeliveryCommand
        {
            get => _resumeDeliveryCommand;
            set
            {
                if (Equals(_resumeDeliveryCommand, value))
                {
                    return;
                }
                _resumeDeliveryCommand = value;

                OnPropertyChanged(nameof(ResumeDeliveryCommand));
            }
        }
        /// <summary>
        /// [When tap, will skip the delivery.]
        /// </summary>
        ICommand _skipDeliveryCommand;
        public ICommand SkipDeliveryCommand
        {
            get => _skipDeliveryCommand;
            set
            {
                if (Equals(_skipDeliveryCommand, value))
                {
                    return;
                }
                _skipDeliveryCommand = value;

                OnPropertyChanged(nameof(SkipDeliveryCommand));
            }
        }
        /// <summary>
        /// [Executed after the listing has been reloaded.]
        /// </summary>
        ICommand _refreshCommand;
        public ICommand RefreshCommand
        {
            get => _refreshCommand;
            set
            {
                if (Equals(_refreshCommand, value))
                {
                    return;
                }
                _refreshCommand = value;

                OnPropertyChanged(nameof(RefreshCommand));
            }
        }

        /// <summary>
        /// [Selected date.]
        /// </summary>
        DateTime _selectedDate;
        public DateTime SelectedDate
        {
            get => _selectedDate;
            set
            {
                if (DateTime.Equals(_selectedDate, value))
                {
                    return;
                }
                _selectedDate = value;

                OnPropertyChanged(nameof(SelectedDate));
            }
        }
        /// <summary>
        /// [Min date ]
        /// </summary>
        DateTime _minDate;
        public DateTime MinDate
        {
            get => _minDate;
            set
            {
                if (DateTime.Equals(_minDate, value))
                {
                    return;
                }
                _minDate = value;

                OnPropertyChanged(nameof(MinDate));
            }
        }
        /// <summary>
        /// [Server time]
        /// </summary>
        DateTime _serverDate;
        public DateTime ServerDate
        {
            get => _serverDate;
            set
            {
                if (DateTime.Equals(_serverDate, value))
                {
                    return;
                }
                _serverDate = value;

                OnPropertyChanged(nameof(ServerDate));
            }
        }
        /// <summary>
        /// [Day of customer delivery of week.]
        /// </summary>
        DayOfWeek _deliveryDay;
        public DayOfWeek DeliveryDay
        {
            get => _deliveryDay;
            private set
            {
                if (_deliveryDay == value)
                {
                    return;
                }
                _deliveryDay = value;

                OnPropertyChanged(nameof(DeliveryDay));
            }
        }
        /// <summary>
        /// [Hint naming the delivery day.]
        /// </summary>
        string _deliveryDaysLegend;
        public string DeliveryDaysLegend
        {
            get => _deliveryDaysLegend;
            set
            {
                if (string.Equals(_deliveryDaysLegend, value, StringComparison.Ordinal))
                {
                    return;
                }
                _deliveryDaysLegend = value;

                OnPropertyChanged(nameof(DeliveryDaysLegend));
            }
        }
        /// <summary>
        /// [Message for locked customer status.]
        /// </summary>
        string _customerOrderLockedMsg;
        public string CustomerOrderLockedMsg
        {
            get => _customerOrderLockedMsg;
            set
            {
                if (string.Equals(_customerOrderLockedMsg, value, StringComparison.Ordinal))
                {
                    return;
                }
                _customerOrderLockedMsg = value;

                OnPropertyChanged(nameof(CustomerOrderLockedMsg));
            }
        }
        /// <summary>
        /// [Respond from server (delivery skips)]
        /// </summary>
        ReturnItem<SkipItem> _response;
        public ReturnItem<SkipItem> Response
        {
            get => _response;
            set
            {
                if (Equals(_response, value))
                {
                    return;
                }
                _response = value;

                OnPropertyChanged(nameof(Response));
            }
        }

        /// <summary>
        /// [Is lock the customer orders?]
        /// </summary>
        private bool _customerOrderIsLocked;
        /// <summary>
        /// Is customer orders locked?
        /// </summary>
        public bool CustomerOrderIsLocked
        {
            get => _customerOrderIsLocked;
            set
            {
                if (_customerOrderIsLocked == value)
                {
                    return;
                }
                _customerOrderIsLocked = value;

                RaisePropertyChanged(nameof(CustomerOrderIsLocked));
            }
        }

        private bool _isActive;

        /// <value><c>true</c> if is active; otherwise, <c>false</c>.</value>
        public bool IsActive
        {
            get => _isActive;
            set
            {
                if (_isActive != value)
                {
                    SetProperty(ref _isActive, value, async () =>
                    {
                        await RaiseIsActiveChangedAsync();
                    });
                }
            }
        }
        public event EventHandler IsActiveChanged;
        /// <returns>The is active changed async.</returns>
        protected virtual async Task RaiseIsActiveChangedAsync()
        {
            IsActiveChanged?.Invoke(this, EventArgs.Empty);

            if (IsActive && Navigated)
            {
                await RefreshListing();
            }
        }

        #endregion

        #region OBERSERVABLE COLLECTION ZONE
        /// <summary>
        /// [Binding week day with day of week.]
        /// </summary>
        Dictionary<string, DayOfWeek> _dayOfWeekMapping = new Dictionary<string, DayOfWeek>();
        Dictionary<string, DayOfWeek> DayOfWeekMapping
        {
            get => _dayOfWeekMapping;
            set
            {
                if (Equals(_dayOfWeekMapping, value))
                {
                    return;
                }
                _dayOfWeekMapping = value;

                OnPropertyChanged(nameof(DayOfWeekMapping));
            }
        }
        /// <summary>
        /// [Delivery skip collection is currently skipping.]
        /// </summary>
        ObservableCollection<DeliverySkipModel> _deliveriesSkip = new ObservableCollection<DeliverySkipModel>();
        public ObservableCollection<DeliverySkipModel> DeliveriesSkip
        {
            get => _deliveriesSkip;
            set
            {
                if (Equals(_deliveriesSkip, value))
                {
                    return;
                }
                _deliveriesSkip = value;

                OnPropertyChanged(nameof(DeliveriesSkip));
            }
        }
        #endregion

        public ManageSkipsPageViewModel(
            IDataServices dataService,
            INavigationService navigationService,
            ICrashesService crashesService,
            IAnalyticsService analyticsService,
            IUserDialogs userDialog,
            IPopupNavigation popupNavigation)
            : base(
            dataService,
            navigationService,
            crashesService,
            analyticsService,
            userDialog,
            popupNavigation
            )
        {
            ResumeDeliveryCommand = new Command<DeliverySkipModel>(async obj => await ResumeDelivery(obj));
            SkipDeliveryCommand = new Command<DateTime>(async obj => await SkipDelivery(obj));

            MinDate = DateTime.Now;

            DayOfWeekMapping.Add("Monday", DayOfWeek.Monday);
            DayOfWeekMapping.Add("Tuesday", DayOfWeek.Tuesday);
            DayOfWeekMapping.Add("Wednesday", DayOfWeek.Wednesday);
            DayOfWeekMapping.Add("Thursday", DayOfWeek.Thursday);
            DayOfWeekMapping.Add("Friday", DayOfWeek.Friday);
            DayOfWeekMapping.Add("Saturday", DayOfWeek.Saturday);
            DayOfWeekMapping.Add("Sunday", DayOfWeek.Sunday);
        }

        public override void OnNavigatedFrom(INavigationParameters parameters)
        {
            Navigated = false;

            Xamarin.Forms.Device.BeginInvokeOnMainThread(() =>
            {
                IsLoaded = IsLoading = false;
            });
        }

        /// <summary>
        /// Marks the page as navigated to.
        /// </summary>
        /// <param name="parameters"></param>
        public override void OnNavigatedTo(INavigationParameters parameters)
        {
            Navigated = true;
        }

        public override async void OnNavigatingTo(INavigationParameters parameters)
        {
            await RefreshListing();
        }

        async Task RefreshListing()
        {
            try
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    IsLoaded = IsLoading = true;
                });

                var tmpCollection = new ObservableCollection<DeliverySkipModel>();
                // Get all skip deliveries
                var result = Response = await _dataService.GetDeliverySkips(Settings.NST, Settings.Token);

                if (result != null)
                {
                    if (result.StatusCode == 200)
                    {
                        if (result.Data != null)
                        {
                            foreach (var item in result.Data)
                            {
                                DateTime date = DateTime.Parse(item.SkipDate);

                                tmpCollection.Add(new DeliverySkipModel
                                {
                                    Date = date,
                                    SkipMessage = item.SkipMessage,
                                    SelectedCommand = string.IsNullOrWhiteSpace(item.SkipMessage) ? ResumeDeliveryCommand : null
                                });
                            }
                        }

                        if (string.IsNullOrWhiteSpace(result.ListName))
                        {
                            result.ListName = "Manage Delivery Skips";
                        }

                        HTMLBelowTitle = result.HTMLBelowTitle;
                        HTMLAboveTitle = result.HTMLAboveTitle;
                        DeliveriesSkip = tmpCollection;
                        CustomerOrderIsLocked = result.CustomerOrderIsLocked;
                        CustomerOrderLockedMsg = result.CustomerOrderLockedMsg;
                        DeliveryDay = DayOfWeekMapping[result.CustomerDeliveryDoW];
                        DeliveryDaysLegend = $"Delivery Day is on {result.CustomerDeliveryDoW}s";
                        ServerDate = result.ServerTime;

                        if(RefreshCommand != null && RefreshCommand.CanExecute(this))
                        {
                            RefreshCommand.Execute(this);
                        }

                        Device.BeginInvokeOnMainThread(() =>
                        {
                            if (DeliveriesSkip != null)
                            {
                                CurrentlySkippingVisible = DeliveriesSkip.Count > 0;
                            }
                            else
                            {
                                CurrentlySkippingVisible = false;
                            }
                        });
                    }
                    else
                    {
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            IsLoaded = false;
                        });

                        await _navigationService.GoBackAsync();
                    }
                }
                else
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        IsLoaded = false;
                    });

                    await _navigationService.GoBackAsync();
                }
            }
            catch (NoConnectivityException ex)
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    IsLoaded = IsLoading = false;
                });

                _crashesService.LogError(ex, Settings.Username ?? string.Empty, nameof(ManageSkipsPageViewModel), nameof(RefreshListing));
                await _navigationService.GoBackAsync();
            }
            catch (EmptyResultException ex)
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    IsLoaded = IsLoading = false;
                });

                _crashesService.LogError(ex, Settings.Username ?? string.Empty, nameof(ManageSkipsPageViewModel), nameof(RefreshListing));
                await _navigationService.GoBackAsync();
            }
            catch (Exception ex)
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    IsLoaded = IsLoading = false;
                });

                _crashesService.LogError(ex, Settings.Username ?? string.Empty, nameof(ManageSkipsPageViewModel), nameof(RefreshListing));
                await _navigationService.GoBackAsync();
            }

            // Some delay before showing all listing
            await Task.Delay(100);
            Device.BeginInvokeOnMainThread(() =>
            {
                IsLoading = false;
                IsInit = true;
                IsLoaded = false;
            });
        }

        /// <summary>
        /// [Resume delivery.]
        /// </summary>
        /// <param name="delivery">Delivery.</param>
        async Task ResumeDelivery(DeliverySkipModel delivery)
        {
            await ResumeSkipDelivery(delivery.Date, "Delete");
        }
        /// <summary>
        /// [Skip delivery.]
        /// </summary>
        /// <param name="date">Date.</param>
        async Task SkipDelivery(DateTime date)
        {
            await ResumeSkipDelivery(date, "Create");
        }
        /// <summary>
        /// [Common skip and resume delivery.]
        /// </summary>
        /// <param name="delivery">Delivery.</param>
        /// <param name="operation">Operation.</param>
        async Task ResumeSkipDelivery(DateTime delivery, string operation)
        {
            // Create a list of new skip delivery
            Dictionary<string, string> items = new Dictionary<string, string>()
                    {
                        {"SkipDate", delivery.Date.ToString("yyyy-MM-dd")},
                        { "UpdateType",  operation},
                    };

            try
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    IsLoading = true;
                });

                var result = await _dataService.UpdateDeliverySkips(Settings.NST, Settings.Token, items);
                if (result.StatusCode == 200)
                {
                    await RefreshListing();
                }
                else
                {
                    await Xamarin.Forms.Application.Current.MainPage.DisplayAlert("Warning", result.ErrorList[0], "Close");
                }
            }
            catch (NoConnectivityException ex)
            {
                IsLoading = false;
                _crashesService.LogError(ex, Settings.Username ?? string.Empty, nameof(ManageSkipsPageViewModel), nameof(ResumeSkipDelivery));
            }
            catch (EmptyResultException ex)
            {
                IsLoading = false;
                _crashesService.LogError(ex, Settings.Username ?? string.Empty, nameof(ManageSkipsPageViewModel), nameof(ResumeSkipDelivery));
            }
            catch (Exception ex)
            {
                IsLoading = false;
                _crashesService.LogError(ex, Settings.Username ?? string.Empty, nameof(ManageSkipsPageViewModel), nameof(ResumeSkipDelivery));
            }

            Device.BeginInvokeOnMainThread(() =>
            {
                IsLoading = false;
            });
        }

        protected override async void OnInternetConnectionBack(bool refresh)
        {
            if (refresh)
            {
                await RefreshListing();
            }
        }
        protected override async void OnInternetConnectionLost()
        {
            await _navigationService.GoBackToRootAsync();
        }

        public override async Task OnRefreshItemListing()
        {
            await RefreshListing();
            if (Response != null)
            {
                _analyticsService.GA_SetUser(Response.CustomerGuid, Response.CustomerRegDate, Response.CustomerStatus);
            }
        }
    }
}
