/*
 * Backs a contact page. Each time the page is navigated to, it fetches contact details from the
 * data service and keeps the first returned record for binding. Commands then email, dial or open
 * a map from that record, offer a logout prompt, or go back. IsRefreshingListing starts true and
 * is cleared at the end of each fetch, so it works as the page's busy flag. The Navigated flag is
 * set by OnNavigatedTo and cleared by OnNavigatedFrom, and a refresh triggered by the page
 * becoming active runs only while it is set.
 */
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
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace EldeVia.ViewModels
{
    public class ContactUsPageViewModel : BaseConnectedVM, IActiveAware
    {
        #region Private Variables
        /// <summary>
        /// First record of the last accepted response. It stays null until a fetch returns at least
        /// one record, which is why the email and call paths read it null-safely.
        /// </summary>
        ContactUs _articles;
        /// <summary>
        /// Last fetch result, assigned only when the data service call returns without throwing.
        /// While it is null, OnRefreshListing shows the busy indicator.
        /// </summary>
        ReturnItem<ContactUs> _response;
        ICommand _cancelCommand;
        ICommand _emailCommand;
        ICommand _callCommand;
        ICommand _mapCommand;
        ICommand _logOutCommand;
        ICommand _closeCommand;
        bool _isVisibleLogOutBtn;
        /// <summary>
        /// True between OnNavigatedTo and OnNavigatedFrom; RaiseIsActiveChangedAsync checks it
        /// before reloading.
        /// </summary>
        bool Navigated;
        /// <summary>
        /// Starts true so the page shows as loading until the first fetch finishes.
        /// </summary>
        bool _isRefreshingListing = true;
        bool _isActive;
        #endregion

        #region Get Set Propeties
        public ContactUs Articles
        {
            get { return _articles; }
            set
            {
                if (Equals(_articles, value)) return;
                _articles = value;
                OnPropertyChanged(PropertyName.Articles);
            }
        }

        public ReturnItem<ContactUs> Response
        {
            get { return _response; }
            set
            {
                if (Equals(Response, value)) return;
                _response = value;
                OnPropertyChanged(PropertyName.Response);
            }
        }

        public ICommand CancelCommand
        {
            get { return _cancelCommand; }
            set
            {
                if (Equals(_cancelCommand, value)) return;
                _cancelCommand = value;
                OnPropertyChanged(PropertyName.CancelCommand);
            }
        }

        public ICommand EmailCommand
        {
            get { return _emailCommand; }
            set
            {
                if (Equals(_emailCommand, value)) return;
                _emailCommand = value;
                OnPropertyChanged(PropertyName.EmailCommand);
            }
        }

        public ICommand CallCommand
        {
            get { return _callCommand; }
            set
            {
                if (Equals(_callCommand, value)) return;
                _callCommand = value;
                OnPropertyChanged(PropertyName.CallCommand);
            }
        }

        public ICommand MapCommand
        {
            get { return _mapCommand; }
            set
            {
                if (Equals(_mapCommand, value)) return;
                _mapCommand = value;
                OnPropertyChanged(PropertyName.MapCommand);
            }
        }

        public ICommand LogOutCommand
        {
            get { return _logOutCommand; }
            set
            {
                if (Equals(_logOutCommand, value)) return;
                _logOutCommand = value;
                OnPropertyChanged(PropertyName.LogOutCommand);
            }
        }

        public ICommand CloseCommand
        {
            get { return _closeCommand; }
            set
            {
                if (Equals(_closeCommand, value)) return;
                _closeCommand = value;
                OnPropertyChanged(PropertyName.CloseCommand);
            }
        }

        public bool IsVisibleLogOutBtn
        {
            get { return _isVisibleLogOutBtn; }
            set
            {
                if (_isVisibleLogOutBtn == value) return;
                _isVisibleLogOutBtn = value;
                OnPropertyChanged(PropertyName.IsVisibleLogOutBtn);
            }
        }

        public bool IsRefreshingListing
        {
            get { return _isRefreshingListing; }
            set
            {
                if (_isRefreshingListing == value) return;
                _isRefreshingListing = value;
                OnPropertyChanged(PropertyName.IsRefreshingListing);
            }
        }

        /// <summary>
        /// Prism's IActiveAware flag. SetProperty stores the value and then runs the async
        /// callback, which the setter does not await, so the event and any reload finish after the
        /// setter returns.
        /// </summary>
        public bool IsActive
        {
            get { return _isActive; }
            set
            {
                if (_isActive != value)
                {
                    SetProperty(ref _isActive, value, async () => {
                        await RaiseIsActiveChangedAsync();
                    });
                }
            }
        }
        #endregion

        #region Constructor
        public ContactUsPageViewModel(IDataServices dataService, INavigationService navigationService, ICrashesService crashesService,
            IAnalyticsService analyticsService, IUserDialogs userDialog, IPopupNavigation popupNavigation) :
        base(dataService, navigationService, crashesService, analyticsService, userDialog, popupNavigation)
        {
            // The nulls are harmless because SendEmail replaces subject and recipients; only the
            // body stays null.
            EmailCommand = new Command(async () => await SendEmail(null, null, null));
            CallCommand = new Command(() => PlacePhoneCall());
            MapCommand = new Command(async () => await OpenMaps());
            CancelCommand = new Command(async () => await _navigationService.GoBackAsync(null, true, true));
            LogOutCommand = new Command(async () => await LogOut());
            CloseCommand = new Command(async () => await CloseCom());
        }

        /// <summary>
        /// Shows the busy flag, then asks for confirmation in an action sheet. Only an exact "Log
        /// Out" result records the analytics event and navigates to LogOutPage; "Cancel" or a
        /// dismissed sheet does nothing. The catch swallows any failure, so the busy flag is always
        /// cleared afterwards.
        /// </summary>
        private async Task LogOut()
        {
            Device.BeginInvokeOnMainThread(() => { IsRefreshingListing = true; });

            try
            {
                string result = await _userDialog.ActionSheetAsync("Do you want to log out?", "Cancel", "Log Out");

                if (!string.IsNullOrWhiteSpace(result) && result.Equals("Log Out"))
                {
                    _analyticsService.GA_MenuNavigation("LogOutPage", "ContactUsPage");
                    await _navigationService.NavigateAsync("LogOutPage", null, null, false);
                }
            }
            catch (Exception e)
            {
                // Logs through a newly created CrashesService instead of the injected
                // _crashesService.
                var crashesService = new CrashesService();
                crashesService.LogError(e, Settings.Username ?? string.Empty, "ContactUsPageViewModel", "LogOut");
            }

            Device.BeginInvokeOnMainThread(() => { IsRefreshingListing = false; });
        }

        private async Task CloseCom()
        {
            await _navigationService.GoBackAsync(null, true, true);
        }
        #endregion

        #region methods
        /// <summary>
        /// Subject and recipients are always overwritten, so only body comes from the caller. The
        /// single recipient is the loaded record's email, or a null entry if no record has loaded
        /// yet.
        /// </summary>
        public async Task SendEmail(string subject, string body, List<string> recipients)
        {
            recipients = new List<string>() { Articles?.Email };
            subject = "Contact Us";

            try
            {
                var message = new EmailMessage
                {
                    Subject = subject,
                    Body = body,
                    To = recipients
                };
                // Opens the device's email composer. Both catches log the same way, so an
                // unsupported device and any other failure end the same way.
                await Email.ComposeAsync(message);
            }
            catch (FeatureNotSupportedException fnsEx)
            {
                _crashesService.LogError(fnsEx, Settings.Username ?? string.Empty, nameof(ContactUsPageViewModel), nameof(SendEmail));
            }
            catch (Exception ex)
            {
                _crashesService.LogError(ex, Settings.Username ?? string.Empty, nameof(ContactUsPageViewModel), nameof(SendEmail));
            }
        }

        /// <summary>
        /// Only digits are kept, so "(555) 010-2000" becomes "5550102000"; a leading "+" is also
        /// dropped. Nothing is dialled when no phone is loaded, and every exception is swallowed
        /// without logging.
        /// </summary>
        public void PlacePhoneCall()
        {
            try
            {
                if(!string.IsNullOrWhiteSpace(Articles?.Phone))
                {
                    var number = new string(Articles.Phone.Where(c => char.IsDigit(c)).ToArray());
                    PhoneDialer.Open(number);
                }

            }
            catch (ArgumentNullException)
            {
                // Number was null or white space
            }
            catch (FeatureNotSupportedException)
            {
                // Phone Dialer is not supported on this device.
            }
            catch (Exception)
            {
                // Other error has occurred.
            }
        }

        /// <summary>
        /// Chooses one of two fixed locations, each with its own marker label, depending on
        /// Settings.IsPRINORA. It does not use the loaded contact record.
        /// </summary>
        public async Task OpenMaps()
        {
            try
            {

                Location location;
                MapLaunchOptions options;

                if (Settings.IsPRINORA)
                {
                    location = new Location(47.36503, -122.23598);
                    options = new MapLaunchOptions { Name = "Meadowbrook Dairy" };
                }
                else
                {
                    location = new Location(45.479682, -122.740075);
                    options = new MapLaunchOptions { Name = "Hillcrest Creamery" };
                }

                await Map.OpenAsync(location, options);
            }
            catch (Exception ex)
            {
                // No map application available to open or placemark can not be located
                _crashesService.LogError(ex, Settings.Username ?? string.Empty, nameof(ContactUsPageViewModel), nameof(OpenMaps));
            }
        }


        /// <summary>
        /// Returns early when disconnected, leaving IsRefreshingListing unchanged. The busy flag is
        /// only raised for the first load, so later refreshes update in place. Every exception is
        /// logged and swallowed, which leaves Response holding its earlier value.
        /// </summary>
        private async Task OnRefreshListing()
        {
            if (IsDisconnected()) return;

            if (Response == null)
                Device.BeginInvokeOnMainThread(() => { IsRefreshingListing = true; });

            try
            {
                Response = await _dataService.GetContactUs(Settings.NST, Settings.Token);
            }
            catch (NoConnectivityException ex)
            {
                _crashesService.LogError(ex, Settings.Username ?? string.Empty, nameof(ContactUsPageViewModel), nameof(OnRefreshListing));
            }
            catch (EmptyResultException ex)
            {
                _crashesService.LogError(ex, Settings.Username ?? string.Empty, nameof(ContactUsPageViewModel), nameof(OnRefreshListing));
            }
            catch (Exception ex)
            {
                _crashesService.LogError(ex, Settings.Username ?? string.Empty, nameof(ContactUsPageViewModel), nameof(OnRefreshListing));
            }

            // If DataIsNotNull rejects Response, the page navigates back instead of showing empty
            // content.
            if (App.Current.DataIsNotNull(Response))
            {
                // Only a 200 status applies data. With an empty Data list, Articles keeps whatever
                // it held before, while the HTML fields are still replaced.
                if (Response.StatusCode == 200)
                {
                    if(Response.Data.Count > 0)
                        Articles = Response.Data[0];

                    HTMLBelowTitle = Response.HTMLBelowTitle;
                    HTMLAboveTitle = Response.HTMLAboveTitle;

                    if (Settings.IsGuest)
                    {
                        IsVisibleLogOutBtn = false;
                    }
                    else
                    {
                        // For signed-in users, the logout button shows only when
                        // CustomerStatusIsGood reports the status as not good.
                        IsVisibleLogOutBtn = !(Response?.CustomerStatus).CustomerStatusIsGood();
                    }

                    // Pushes the response's TotalQtyInND to the app-wide cart badge, with the
                    // guest flag passed along.
                    App.Current.UpdateCartBadge(Response.TotalQtyInND, Settings.IsGuest);
                }
            }
            else await _navigationService.GoBackAsync();

            // Holds the indicator for another 200 ms before clearing it on the main thread.
            await Task.Delay(200);

            Device.BeginInvokeOnMainThread(() => { IsRefreshingListing = false; });
        }
        #endregion

        #region Prism Navigation
        public override void OnNavigatedFrom(INavigationParameters parameters)
        {
            Navigated = false;
        }

        public override void OnNavigatedTo(INavigationParameters parameters)
        {
            Navigated = true;
        }

        /// <summary>
        /// Starts the fetch while Prism is still navigating to the page. Being async void, it is
        /// not awaited by Prism; OnRefreshListing catches its own service errors.
        /// </summary>
        public override async void OnNavigatingTo(INavigationParameters parameters)
        {
            await OnRefreshListing();
        }
        #endregion

        #region Network Response
        protected override void OnInternetConnectionBack(bool refresh)
        {
            //not needed
        }

        /// <summary>
        /// Losing connectivity calls the base class's NavigateAwayFromLogin with false.
        /// </summary>
        protected override void OnInternetConnectionLost()
        {
            NavigateAwayFromLogin(false);
        }
        #endregion

        #region Update Listing
        /// <summary>
        /// After the refresh, analytics user details are set from whatever Response holds. That can
        /// be an earlier response if this fetch failed.
        /// </summary>
        public override async Task OnRefreshItemListing()
        {
            await OnRefreshListing();

            if (Response != null)
            {
                _analyticsService.GA_SetUser(Response.CustomerGuid, Response.CustomerRegDate, Response.CustomerStatus);
            }
        }
        #endregion

        #region Implementations
        public event EventHandler IsActiveChanged;

        /// <summary>
        /// Subscribers are notified first. A reload follows only when the page is both active and
        /// navigated to, so an activation before navigation completes does not fetch a second time
        /// alongside OnNavigatingTo.
        /// </summary>
        protected virtual async Task RaiseIsActiveChangedAsync()
        {
            IsActiveChanged?.Invoke(this, EventArgs.Empty);

            if(IsActive && Navigated)
                await OnRefreshListing();
        }
        #endregion
    }
}
