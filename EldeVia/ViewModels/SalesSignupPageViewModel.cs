/*
 * Drives a sales-rep signup screen. It fetches the rep's details from the data service, copies
 * them into Settings.SalesRepresentative, and shows welcome text plus a register button whose
 * label depends on guest status. Data loads when the page becomes active or is navigated to: if
 * Response holds no data, OnRefresh runs; otherwise UpdateData reuses it. Register checks the
 * source and event fields, then either opens registration for a guest or asks to log out the
 * current customer. Logging out sets Settings.GoToRegister, which the next guest refresh consumes
 * to open registration.
 */
using System;
using System.Net;
using System.Windows.Input;
using Polly.Timeout;
using Prism.Navigation;
using Xamarin.Forms;
using EldeVia.Exceptions;
using EldeVia.Models;
using System.Collections.Generic;
using EldeVia.Services.Analytics;
using System.Threading;
using System.Threading.Tasks;
using Rg.Plugins.Popup.Contracts;
using EldeVia.Services.Api;
using EldeVia.Services.Crashes;
using Acr.UserDialogs;
using EldeVia.Extensions;
using Prism;
using PrismApplicationBase = Prism.PrismApplicationBase;
using EldeVia.Utils;

namespace EldeVia.ViewModels
{
    public class SalesSignupPageViewModel : BaseConnectedVM, IActiveAware
    {
        #region Fields

        string salesRepName;
        string btnText;
        /// <summary>
        /// Starts true so the spinner shows until the first load or UpdateData turns it off.
        /// </summary>
        bool spinnerIsRunning = true;
        ICommand logOutCommand;
        ICommand registerCommand;
        ICommand editCommand;
        /// <summary>
        /// Last result from GetSalesRepInfo_GS; DataIsNotNull on it decides whether a later
        /// activation refetches or just reuses it through UpdateData.
        /// </summary>
        ReturnItem<SalesResponse> response;
        string selectedSource;
        /// <summary>
        /// Holds the text Register checks as "Source", or as the group name when the source is
        /// "Group Sales".
        /// </summary>
        string selectedEvents;
        bool showEvents;
        #endregion

        #region Properties
        public string SalesRepName
        {
            get => salesRepName;
            set
            {
                if (string.Equals(salesRepName, value, StringComparison.Ordinal)) { return; }
                salesRepName = value;
                OnPropertyChanged();
            }
        }

        public string BtnText
        {
            get => btnText;
            set
            {
                if (string.Equals(btnText, value, StringComparison.Ordinal)) { return; }
                btnText = value;
                OnPropertyChanged();
            }
        }

        public bool SpinnerIsRunning
        {
            get => spinnerIsRunning;
            set
            {
                if (spinnerIsRunning == value) { return; }
                spinnerIsRunning = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Read straight from Settings; this class raises no change notification for it, so
        /// bindings see the value as of their last read.
        /// </summary>
        public bool ShowUpperControls => Settings.IsSalesRep;
        #endregion

        #region Commands
        public ICommand LogOutCommand
        {
            get => logOutCommand;
            set
            {
                if (Equals(logOutCommand, value)) { return; }
                logOutCommand = value;
                OnPropertyChanged();
            }
        }
        public ICommand RegisterCommand
        {
            get => registerCommand;
            set
            {
                if (Equals(registerCommand, value)) { return; }
                registerCommand = value;
                OnPropertyChanged();
            }
        }
        public ICommand EditCommand
        {
            get => editCommand;
            set
            {
                if (Equals(editCommand, value)) { return; }
                editCommand = value;
                OnPropertyChanged();
            }
        }
        public ReturnItem<SalesResponse> Response
        {
            get => response;
            set
            {
                if (Equals(Response, value)) { return; }
                response = value;
                OnPropertyChanged();
            }
        }

        public string SelectedSource
        {
            get => selectedSource;
            set
            {
                if (string.Equals(selectedSource, value, StringComparison.Ordinal)) { return; }
                selectedSource = value;
                OnPropertyChanged();
            }
        }
        public string SelectedEvents
        {
            get => selectedEvents;
            set
            {
                if (string.Equals(selectedEvents, value, StringComparison.Ordinal)) { return; }
                selectedEvents = value;
                OnPropertyChanged();
            }
        }
        public bool ShowEvents
        {
            get => showEvents;
            set
            {
                if (showEvents == value) return;
                showEvents = value;
                OnPropertyChanged();
            }
        }
        #endregion

        #region Activated / Deactivated
        public event EventHandler IsActiveChanged;

        /// <summary>
        /// A new source is created on each OnRefresh, and its token is passed to
        /// GetSalesRepInfo_GS.
        /// </summary>
        private CancellationTokenSource userCancellationSource;
        private bool _isActive;
        public bool IsActive
        {
            get => _isActive;
            // The callback runs only when the value actually changes, so repeated sets of the same
            // value do not trigger another load.
            set => SetProperty(ref _isActive, value, async () => await RaiseIsActiveChangedAsync());
        }

        /// <summary>
        /// Returns early when the page is inactive or offline, so IsActiveChanged is raised only on
        /// activation while connected, after the data has been fetched or refreshed.
        /// </summary>
        protected async Task RaiseIsActiveChangedAsync()
        {

            if (!IsActive)
                return;

            if (IsDisconnected())
            {
                return;
            }

            // Fetches only when Response has no data, so switching back to an already loaded page
            // avoids a new request.
            if (!Xamarin.Forms.Application.Current.DataIsNotNull(Response))
                await OnRefresh();
            else
            {
                UpdateData();
            }

            IsActiveChanged?.Invoke(this, EventArgs.Empty);
        }
        #endregion

        public SalesSignupPageViewModel(IDataServices dataService, INavigationService navigationService, IAnalyticsService analyticsService, ICrashesService crashesService, IUserDialogs userDialog, IPopupNavigation popupNavigation) : base(dataService, navigationService, crashesService, analyticsService, userDialog, popupNavigation)
        {
            // Each command wraps an async method so the button awaits it instead of firing and
            // forgetting the task inside the command.
            RegisterCommand = new Xamarin.Forms.Command(async () => await Register());
            EditCommand = new Xamarin.Forms.Command(async () => await Edit());
            LogOutCommand = new Xamarin.Forms.Command(async () => await LogOut());
        }

        async Task Edit()
        {
            await _navigationService.NavigateAsync("SalesSignupEditPage", null, true, false);
        }
        /// <summary>
        /// Validation rules: a source is always required; "Sales Lead" needs nothing else; "Group
        /// Sales" needs a group name; any other source needs the Source text. For example,
        /// SelectedSource "Group Sales" with blank SelectedEvents shows the alert and returns
        /// before the spinner is touched.
        /// </summary>
        public async Task Register()
        {
            if (string.IsNullOrWhiteSpace(SelectedSource))
            {
                await _userDialog.AlertAsync("Please provide \"Customer Source Type\" before continuing!", "Customer Source Type Not Selected");
                return;
            }

            if (!SelectedSource.Equals("Sales Lead"))
            {
                if (SelectedSource.Equals("Group Sales"))
                {
                    if (string.IsNullOrWhiteSpace(SelectedEvents))
                    {
                        await _userDialog.AlertAsync("Please provide Group Name in \"Source\" field before continuing!", "Source is Required");
                        return;
                    }
                }
                else
                { 
                    if (string.IsNullOrWhiteSpace(SelectedEvents))
                    {
                        await _userDialog.AlertAsync("Please provide \"Source\" before continuing!", "Source is Required");
                        return;
                    }
                }
                
            }

            // The spinner covers the navigation or confirmation below and is cleared afterwards
            // whatever the outcome.
            Device.BeginInvokeOnMainThread(() => SpinnerIsRunning = true);

            // A guest goes straight to registration; a signed-in customer must first be logged
            // out, which LogOutCustomer asks to confirm.
            if (Settings.IsGuest)
            {
                await _navigationService.NavigateAsync("TormeLio/SRRegisterPage", null, true, true);
            }
            else
            {
                await LogOutCustomer();
            }

            Device.BeginInvokeOnMainThread(() => SpinnerIsRunning = false);
        }

        /// <summary>
        /// Fills in a default welcome text when ListDesc is blank, sets the button label by guest
        /// status, and restores the saved source and event.
        /// </summary>
        void UpdateData()
        {
            if (string.IsNullOrWhiteSpace(Response?.ListDesc))
            {
                Response.ListDesc = "Welcome to Sales Rep Mode. Make any changes by selecting Edit. If everything looks good, you’re ready to Register New Customers.";
            }

            if(Settings.IsGuest)
                BtnText = "Register New Customer";
            else
                BtnText = $"Register New Customer{Environment.NewLine}(logout current customer)";


            // These UI-bound properties are set on the main thread. ShowEvents is true only when
            // the saved representative has a non-blank event.
            Device.BeginInvokeOnMainThread(() =>
            {
                SpinnerIsRunning = false;

                if (Settings.SalesRepresentative != null)
                {
                    SelectedSource = Settings.SalesRepresentative.Source;
                    SelectedEvents = Settings.SalesRepresentative.Event;
                    ShowEvents = !string.IsNullOrWhiteSpace(SelectedEvents);
                }
            });
        }
        /// <summary>
        /// Loads rep details by the stored rep email. Without an email, empty data or an
        /// EmptyResultException, it alerts and goes back. A non-OK status shows the first error
        /// message.
        /// </summary>
        async Task OnRefresh()
        {
            try
            {
                if (IsDisconnected())
                {
                    Device.BeginInvokeOnMainThread(() => SpinnerIsRunning = false);
                    return;
                }

                Device.BeginInvokeOnMainThread(() => SpinnerIsRunning = true);

                userCancellationSource = new CancellationTokenSource();

                // With no stored rep email no request is made; the same alert and back navigation
                // as for empty data follow.
                if (!string.IsNullOrWhiteSpace(Settings.SaleRepEmail))
                {
                    var parameters = new Dictionary<string, string>()
                {
                    { "SalesRepEmail", Settings.SaleRepEmail },
                };

                    Response = await _dataService.GetSalesRepInfo_GS(Settings.NST, Settings.Token, parameters, userCancellationSource.Token);

                    // Null or empty data means the rep could not be found, so the page is left
                    // instead of being shown half-filled.
                    if (!Xamarin.Forms.Application.Current.DataIsNotNull(Response))
                    {
                        await _userDialog.AlertAsync("SalesRep possible not setup in lorvaLix and/or Nop", "Error");
                        await _navigationService.GoBackAsync();
                        return;
                    }
                    else if (Response.StatusCode == (int)HttpStatusCode.OK)
                    {
                        // Every entry of the first data item's SalesRepValues overwrites
                        // SalesRepName and the saved representative, so the last entry wins; for
                        // entries A then B, SalesRepName ends as B.
                        foreach (SalesReps reps in Response.Data[0].SalesRepValues)
                        {
                            SalesRepName = reps.SalesRep;

                            // Updating the existing object in place keeps its Source and Event,
                            // which UpdateData reads back; a newly created one has only Name,
                            // PromoCode and SalesRep set.
                            if (Settings.SalesRepresentative != null)
                            {
                                Settings.SalesRepresentative.Name = reps.Name;
                                Settings.SalesRepresentative.PromoCode = reps.PromoCode;
                                Settings.SalesRepresentative.SalesRep = reps.SalesRep;
                            }
                            else
                            {
                                Settings.SalesRepresentative = new SalesReps
                                {
                                    Name = reps.Name,
                                    PromoCode = reps.PromoCode,
                                    SalesRep = reps.SalesRep
                                };
                            }


                        }

                        // Supplies a default title when the server sends none.
                        if (string.IsNullOrWhiteSpace(Response.ListName))
                        {
                            Response.ListName = "Sales Rep Mode";
                        }
                        // Passes the server's HTML blocks to the base view model properties for
                        // display.
                        HTMLBelowTitle = Response.HTMLBelowTitle;
                        HTMLAboveTitle = Response.HTMLAboveTitle;

                        UpdateData();
                    }
                    else
                    {
                        // Only the first entry of ErrorList is shown.
                        Device.BeginInvokeOnMainThread(() => SpinnerIsRunning = false);
                        await _userDialog.AlertAsync(Response.ErrorList[0], "Error");
                    }
                }
                else
                {
                    await _userDialog.AlertAsync("SalesRep possible not setup in lorvaLix and/or Nop", "Error");
                    await _navigationService.GoBackAsync();
                }
            }
            catch (NoConnectivityException e)
            {
                Device.BeginInvokeOnMainThread(() => SpinnerIsRunning = false);
                _crashesService.LogError(e, Settings.Username ?? string.Empty, "SalesSignupPageViewModel", "OnRefresh");
            }
            catch (EmptyResultException ex)
            {
                Device.BeginInvokeOnMainThread(() => SpinnerIsRunning = false);
                await _navigationService.GoBackAsync();
                await _userDialog.AlertAsync("SalesRep possible not setup in lorvaLix and/or Nop", "Error");
                _crashesService.LogError(ex, Settings.Username ?? string.Empty, "SalesSignupPageViewModel", "OnRefresh");
            }
            catch (TimeoutRejectedException timeOutEx)
            {
                Device.BeginInvokeOnMainThread(() => SpinnerIsRunning = false);
                _crashesService.LogError(timeOutEx, Settings.Username ?? string.Empty, "SalesSignupPageViewModel", "OnRefresh");
            }
            catch (Exception ex)
            {
                Device.BeginInvokeOnMainThread(() => SpinnerIsRunning = false);
                _crashesService.LogError(ex, Settings.Username ?? string.Empty, "SalesSignupPageViewModel", "OnRefresh");
            }

            // Clears the spinner again after every path, including early returns from inside the
            // try block.
            Device.BeginInvokeOnMainThread(() => SpinnerIsRunning = false);

            // GoToRegister is set by LogOutCustomer. It is reset before navigating, so one logout
            // leads to registration exactly once.
            if (Settings.IsGuest && Settings.GoToRegister)
            {
                Settings.GoToRegister = false;
                await _navigationService.NavigateAsync("TormeLio/SRRegisterPage", null, true, true);
            }
        }

        /// <summary>
        /// Hides the spinner so it is not left running after the page is left.
        /// </summary>
        public override void OnNavigatedFrom(INavigationParameters parameters)
        {
            
            Device.BeginInvokeOnMainThread(() => SpinnerIsRunning = false);
        }

        public override void OnNavigatedTo(INavigationParameters parameters)
        {
        }

        /// <summary>
        /// Loads only when Settings.IsSalesRep is false; otherwise nothing happens here, and the
        /// IsActive path loads data when the page becomes active.
        /// </summary>
        public override async void OnNavigatingTo(INavigationParameters parameters)
        {
            if (!Settings.IsSalesRep)
            {
                Device.BeginInvokeOnMainThread(() => SpinnerIsRunning = true);
                
                if (!Xamarin.Forms.Application.Current.DataIsNotNull(Response))
                {
                    await OnRefresh();
                }
                else
                {
                    UpdateData();
                }

                Device.BeginInvokeOnMainThread(() => SpinnerIsRunning = false);
            }
        }

        /// <summary>
        /// On confirmation it clears the sales-rep flag and the saved representative before
        /// navigating to LogOutPage; choosing Cancel changes nothing. Errors are logged through a
        /// newly created CrashesService.
        /// </summary>
        async Task LogOut()
        {
            try
            {
                if (await _userDialog.ConfirmAsync("Do you want to log out Sales Rep Mode?", null, "Log Out", "Cancel"))
                {
                    Settings.IsSalesRep = false;
                    Settings.SalesRepresentative = null;
                    await _navigationService.NavigateAsync("LogOutPage", null, null, false);
                }
            }
            catch (Exception logingError)
            {
                var crashesService = new CrashesService();
                crashesService.LogError(logingError, Settings.Username ?? string.Empty, "MyPageViewModel", "LogOut");
            }
        }

        /// <summary>
        /// Sets GoToRegister before navigating to LogOutPage, so the refresh that follows in guest
        /// state continues to registration. Declining leaves the flag untouched.
        /// </summary>
        async Task LogOutCustomer()
        {
            try
            {
                if (await _userDialog.ConfirmAsync("Do you want to log out Current Customer and Start New Customer?", null, "Yes", "No"))
                {
                    Settings.GoToRegister = true;
                    await _navigationService.NavigateAsync("LogOutPage", null, null, false);
                }
            }
            catch (Exception logingError)
            {
                var crashesService = new CrashesService();
                crashesService.LogError(logingError, Settings.Username ?? string.Empty, "MyPageViewModel", "LogOut");
            }
        }

        /// <summary>
        /// Reloads only when the base class asks for a refresh after connectivity returns.
        /// </summary>
        protected override async void OnInternetConnectionBack(bool refresh)
        {
            if (refresh)
            {
                await OnRefresh();
            }
        }

        /// <summary>
        /// A manual list refresh reuses OnRefresh with its same alerts, navigation and spinner
        /// handling.
        /// </summary>
        public override async Task OnRefreshItemListing()
        {
            await OnRefresh();
        }
    }
}
