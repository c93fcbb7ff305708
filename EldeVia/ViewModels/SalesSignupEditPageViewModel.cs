/*
 * Backs a page where a sales rep picks a customer source type and a source, then saves them.
 * OnNavigatingTo runs OnRefresh, which fetches the rep's info using the stored email. It then
 * fills the rep name, button text, description and the two pick lists, and restores the saved
 * selection. Save checks the selection and tries to register the rep's promo code as a cart
 * coupon. It then posts the rep name, source and event; on success it stores the rep in Settings
 * and either enters sales rep mode for the first time or goes back. SpinnerIsRunning is switched
 * on the main thread around both flows, and a lost connection navigates back.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;
using Acr.UserDialogs;
using Polly.Timeout;
using Prism;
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
    public class SalesSignupEditPageViewModel : BaseConnectedVM
    {
        /// <summary>
        /// Replaced with a new source on each OnRefresh; only its token is used here, passed to the
        /// sales-rep info request.
        /// </summary>
        private CancellationTokenSource _userCancellationSource;

        private string _salesRepLbl;
        /// <summary>
        /// Like the other string properties here, the setter compares ordinally and raises
        /// PropertyChanged only when the text really changes, so repeating the same value does not
        /// refresh bindings.
        /// </summary>
        public string SalesRepLbl
        {
            get { return _salesRepLbl; }
            set
            {
                if (string.Equals(_salesRepLbl, value, StringComparison.Ordinal))
                    return;

                _salesRepLbl = value;
                OnPropertyChanged(nameof(SalesRepLbl));
            }
        }

        private string _sourceLbl;
        public string SourceLbl
        {
            get { return _sourceLbl; }
            set
            {
                if (string.Equals(_sourceLbl, value, StringComparison.Ordinal))
                    return;

                _sourceLbl = value;
                OnPropertyChanged(nameof(SourceLbl));
            }
        }

        private string _eventLbl;
        public string EventLbl
        {
            get { return _eventLbl; }
            set
            {
                if (string.Equals(_eventLbl, value, StringComparison.Ordinal))
                    return;

                _eventLbl = value;
                OnPropertyChanged(nameof(EventLbl));
            }
        }

        /// <summary>
        /// Keeps the values that start with the typed text, ignoring case under the current
        /// culture, then sorts them into a new list. For example, text "gr" over {"Retail", "Group
        /// B", "group a"} gives {"group a", "Group B"}. Empty text keeps every value.
        /// </summary>
        public Func<string, ICollection<string>, ICollection<string>> SortingAlgorithm { get; } =
            (text, values) => values
                .Where(x=> x.StartsWith(text, StringComparison.CurrentCultureIgnoreCase))
                .OrderBy(x=> x).ToList();

        private string _salesRepName;
        public string SalesRepName
        {
            get { return _salesRepName; }
            set
            {
                if (string.Equals(_salesRepName, value, StringComparison.Ordinal))
                    return;

                _salesRepName = value;
                OnPropertyChanged(nameof(SalesRepName));
            }
        }

        private string _btnText;
        public string BtnText
        {
            get { return _btnText; }
            set
            {
                if (string.Equals(_btnText, value, StringComparison.Ordinal))
                    return;

                _btnText = value;
                OnPropertyChanged(nameof(BtnText));
            }
        }

        /// <summary>
        /// Starts as true so the spinner shows before the first refresh has finished.
        /// </summary>
        private bool _spinnerIsRunning = true;
        public bool SpinnerIsRunning
        {
            get { return _spinnerIsRunning; }

            set
            {
                if (_spinnerIsRunning == value)
                    return;

                _spinnerIsRunning = value;
                OnPropertyChanged(nameof(SpinnerIsRunning));
            }
        }

        /// <summary>
        /// Has no backing field; it returns Settings.IsSalesRep each time it is read.
        /// </summary>
        public bool ShowUpperControls
        {
            get { return Settings.IsSalesRep; }
        }

        #region Commands

        private ICommand _registerCommand;
        public ICommand RegisterCommand
        {
            get { return _registerCommand; }
            set
            {
                if (Equals(_registerCommand, value))
                    return;

                _registerCommand = value;
                OnPropertyChanged(nameof(RegisterCommand));
            }
        }

        private ICommand _goBackCommand;
        public ICommand GoBackCommand
        {
            get { return _goBackCommand; }
            set
            {
                if (Equals(_goBackCommand, value))
                    return;

                _goBackCommand = value;
                OnPropertyChanged(nameof(GoBackCommand));
            }
        }
        #endregion
        private ReturnItem<SalesResponse> _response;
        public ReturnItem<SalesResponse> Response
        {
            get
			{
				return _response;
			}
			set
			{
				// Compares through the getter, which returns the same field, so assigning the
				// current instance raises nothing.
				if (Equals(Response, value))
                    return;

                _response = value;
                OnPropertyChanged(nameof(Response));
			}
		}

        private string _selectedSource;
        /// <summary>
        /// Choosing a source type resets the source and decides which input is visible. "Group
        /// Sales" shows the free entry and hides the list, "Sales Lead" or a blank value hides
        /// both, and any other type shows the list.
        /// </summary>
        public string SelectedSource
        {
            get => _selectedSource;
            set
            {
                if (string.Equals(_selectedSource, value, StringComparison.Ordinal))
                    return;

                _selectedSource = value;
                OnPropertyChanged(nameof(SelectedSource));

                // Because of this reset, any code that restores a saved selection must set
                // SelectedSource before SelectedEvents, or the restored event is wiped.
                SelectedEvents = string.Empty;

                if (!string.IsNullOrWhiteSpace(value))
                {
                    // The match is exact and case-sensitive, so "sales lead" would fall into the
                    // list branch below.
                    if (!value.Equals("Sales Lead"))
                    {
                        if (value.Equals("Group Sales"))
                        {
                            ShowSourceEntry = true;
                            ShowSourceList = false;
                        }
                        else
                        {
                            ShowSourceEntry = false;
                            ShowSourceList = true;
                        }
                    }
                    else
                    {
                        ShowSourceEntry = false;
                        ShowSourceList = false;
                    }
                }
                else
                {
                    ShowSourceEntry = false;
                    ShowSourceList = false;
                }
            }
        }
        private string _sourceEntry;
        public string SourceEntry
        {
            get => _sourceEntry;
            set
            {
                if (string.Equals(_sourceEntry, value, StringComparison.Ordinal))
                    return;

                _sourceEntry = value;
                OnPropertyChanged(nameof(SourceEntry));
            }
        }

        /// <summary>
        /// The trailing asterisk marks the picker as required; Save enforces this by rejecting a
        /// blank SelectedSource.
        /// </summary>
        private string _titleSource = "Select Customer Source Type *";
        public string TitleSource
        {
            get => _titleSource;
            set
            {
                if (string.Equals(_titleSource, value, StringComparison.Ordinal))
                    return;

                _titleSource = value;
                OnPropertyChanged(nameof(TitleSource));
            }
        }

        private string _selectedEvents;
        public string SelectedEvents
        {
            get => _selectedEvents;
            set
            {
                if (string.Equals(_selectedEvents, value, StringComparison.Ordinal))
                    return;

                _selectedEvents = value;
                OnPropertyChanged(nameof(SelectedEvents));
            }
        }

        /// <summary>
        /// Required for every type except "Sales Lead", as checked in Save.
        /// </summary>
        private string _titleEvents = "Select Source *";
        public string TitleEvents
        {
            get => _titleEvents;
            set
            {
                if (string.Equals(_titleEvents, value, StringComparison.Ordinal))
                    return;

                _titleEvents = value;
                OnPropertyChanged(nameof(TitleEvents));
            }
        }

        private IList<string> _listOfSources;
        public IList<string> ListOfSources
        {
            get => _listOfSources;
            set
            {
                if (Equals(_listOfSources, value))
                    return;

                _listOfSources = value;
                OnPropertyChanged(nameof(ListOfSources));
            }
        }

        private IList<string> _listOfEvents;
        public IList<string> ListOfEvents
        {
            get => _listOfEvents;
            set
            {
                if (Equals(_listOfEvents, value))
                    return;

                _listOfEvents = value;
                OnPropertyChanged(nameof(ListOfEvents));
            }
        }

        private bool _showSourceEntry;
        public bool ShowSourceEntry
        {
            get => _showSourceEntry;
            set
            {
                if (_showSourceEntry == value)
                    return;

                _showSourceEntry = value;
                OnPropertyChanged(nameof(ShowSourceEntry));
            }
        }

        private bool _showSourceList;
        public bool ShowSourceList
        {
            get => _showSourceList;
            set
            {
                if (_showSourceList == value)
                    return;

                _showSourceList = value;
                OnPropertyChanged(nameof(ShowSourceList));
            }
        }

        public SalesSignupEditPageViewModel(IDataServices dataService, INavigationService navigationService, IAnalyticsService analyticsService,
            ICrashesService crashesService, IUserDialogs userDialog, IPopupNavigation popupNavigation) : base(dataService,
            navigationService, crashesService, analyticsService, userDialog, popupNavigation)
        {
            // Each command wraps an async lambda; the Command itself does not await the returned
            // task.
            RegisterCommand = new Command(async () => await Save());
            GoBackCommand = new Command(async () => 
            {
                await _navigationService.GoBackAsync();
            });
        }

        /// <summary>
        /// Runs in this order: connectivity, validation, spinner on, coupon update, sales rep
        /// update, spinner off. The early returns above the spinner line leave the spinner as it
        /// was.
        /// </summary>
        public async Task Save()
        {
            if (!HasInternetConnection)
            {
                await _userDialog.AlertAsync("Please check your internet connection and try again.", "Conectivity Issues");
                return;
            }

            if (string.IsNullOrWhiteSpace(SelectedSource))
            {
                await _userDialog.AlertAsync("Please select \"Customer Source Type\" before continuing!", "Customer Source Type Not Selected");
                return;
            }

            // "Sales Lead" needs no source. Every other type needs a non-blank SelectedEvents;
            // only the alert text differs between "Group Sales" and the rest.
            if (!SelectedSource.Equals("Sales Lead"))
            {
                if (SelectedSource.Equals("Group Sales"))
                {
                    // A null SelectedEvents passes this check; only an empty or whitespace string
                    // is rejected. After a type change the setter leaves it empty, not null.
                    if(SelectedEvents != null && (string.IsNullOrWhiteSpace(SelectedEvents)))
                    {
                        await _userDialog.AlertAsync("Please provide Group Name in \"Source\" field before continuing!", "Source is Required");
                        return;
                    }
                }
                else
                {
                    if (SelectedEvents != null && string.IsNullOrWhiteSpace(SelectedEvents))
                    {
                        await _userDialog.AlertAsync("Please select \"Source\" before continuing!", "Source is Required");
                        return;
                    }
                }                
            }



            // BeginInvokeOnMainThread queues the change, so the spinner turns on after the current
            // main-thread work rather than right away.
            Device.BeginInvokeOnMainThread(() => SpinnerIsRunning = true);

            // Without a stored rep, both requests are skipped and only an alert is shown.
            if (Settings.SalesRepresentative != null)
            {
                // Combines the stored identity (name, promo code, rep) with the current
                // selections. It is written back to Settings only after the rep update succeeds.
                var salesRep = new SalesReps()
                {
                    Name = Settings.SalesRepresentative.Name,
                    Source = SelectedSource,
                    Event = SelectedEvents,
                    PromoCode = Settings.SalesRepresentative.PromoCode,
                    SalesRep = Settings.SalesRepresentative.SalesRep
                };

                #region Update Coupon Code
                // Any failure in this block is only logged. It never stops the sales rep update
                // below.
                try 
                {
                    Dictionary<string, string> UpdateParms = new Dictionary<string, string>()
                    {
                        { "CouponCode", salesRep.PromoCode },
                        { "UpdateType", "Create" }
                    };
                    var couponRs = await _dataService.UpdateCartCoupon(Settings.NST, Settings.Token, UpdateParms);
                    // A null result shows nothing. A non-200 result with no errors still shows the
                    // alert, with an empty message.
                    if(couponRs != null && couponRs.StatusCode != 200)
                    {
                        var errors = string.Empty;
                        if (couponRs.ErrorList != null && couponRs.ErrorList.Count > 0)
                        {
                            foreach (var error in couponRs.ErrorList)
                            {
                                // Each error is followed by a newline, so ["A", "B"] becomes
                                // "A\nB\n".
                                errors += error + Environment.NewLine;
                            }
                        }
                        // Not awaited, so the method goes on to the rep update while this alert is
                        // showing.
                        _userDialog.Alert(errors, "Could not update Coupon Code!");
                    }
                }
                catch (NoConnectivityException ex)
                {
                    this._crashesService.LogError(ex, Settings.Username ?? string.Empty, nameof(SalesSignupEditPageViewModel), nameof(Save));
                }
                catch (EmptyResultException ex)
                {
                    this._crashesService.LogError(ex, Settings.Username ?? string.Empty, nameof(SalesSignupEditPageViewModel), nameof(Save));
                }
                catch (TaskCanceledException ex)
                {
                    this._crashesService.LogError(ex, Settings.Username ?? string.Empty, nameof(SalesSignupEditPageViewModel), nameof(Save));
                }
                catch (TimeoutRejectedException ex)
                {
                    this._crashesService.LogError(ex, Settings.Username ?? string.Empty, nameof(SalesSignupEditPageViewModel), nameof(Save));
                }
                catch (Exception ex)
                {
                    this._crashesService.LogError(ex, Settings.Username ?? string.Empty, nameof(SalesSignupEditPageViewModel), nameof(Save));
                }
                #endregion

                #region Sales Rep Update
                // Sends the rep name together with the selected source and event as form
                // parameters.
                try
                {
                    Dictionary<string, string> parms = new Dictionary<string, string>();
                    parms.Add("SalesRepName", salesRep.Name);
                    parms.Add("Source", SelectedSource);
                    parms.Add("Event", SelectedEvents);

                    var status = await _dataService.UpdateSalesRepInfo_GS(Settings.NST, Settings.Token, parms);

                    // Only a 200 status counts as success; a null status falls to the generic
                    // alert below.
                    if (status != null && status.StatusCode == 200) //success
                    {
                        Settings.SalesRepresentative = salesRep;
                        // The first save switches the app into sales rep mode. Later saves just
                        // return to the previous page.
                        if (!Settings.IsSalesRep)
                        {
                            Settings.IsSalesRep = true;
                            // In Prism, an absolute URI replaces the navigation stack, so the
                            // tabbed page becomes the root with SalesSignupPage as the selected
                            // tab.
                            await _navigationService.NavigateAsync(new Uri($"{Screens.AbsoluteURI}/SRTabbedPage?selectedTab=SalesSignupPage", UriKind.Absolute));
                        }
                        else
                            await _navigationService.GoBackAsync();
                    }
                    else if (status != null && status.ErrorList != null && status.ErrorList.Count > 0)
                    {
                        var errors = string.Empty;
                        foreach (var error in status.ErrorList)
                        {
                            errors += error + Environment.NewLine;
                        }
                        await _userDialog.AlertAsync(errors, "Error");
                    }
                    else
                    {
                        await _userDialog.AlertAsync("Could not complete the request, please try again.", "Error");
                    }

                }
                catch (NoConnectivityException ex)
                {
                    this._crashesService.LogError(ex, Settings.Username ?? string.Empty, nameof(SalesSignupEditPageViewModel), nameof(Save));
                    await _userDialog.AlertAsync("Please check your internet connection and try again.", "Conectivity Issues");

                }
                catch (EmptyResultException ex)
                {
                    this._crashesService.LogError(ex, Settings.Username ?? string.Empty, nameof(SalesSignupEditPageViewModel), nameof(Save));
                    await _userDialog.AlertAsync("Could not complete the request, please try again.", "Error");
                }
                catch (TaskCanceledException ex)
                {
                    this._crashesService.LogError(ex, Settings.Username ?? string.Empty, nameof(SalesSignupEditPageViewModel), nameof(Save));
                    await _userDialog.AlertAsync("Could not complete the request, please try again.", "Error");
                }
                catch (TimeoutRejectedException ex)
                {
                    this._crashesService.LogError(ex, Settings.Username ?? string.Empty, nameof(SalesSignupEditPageViewModel), nameof(Save));
                    await _userDialog.AlertAsync("Could not complete the request, please try again.", "Error");
                }
                catch (Exception ex)
                {
                    this._crashesService.LogError(ex, Settings.Username ?? string.Empty, nameof(SalesSignupEditPageViewModel), nameof(Save));
                    await _userDialog.AlertAsync("Could not complete the request, please try again.", "Error");
                }
                #endregion

            }
            else
            {
                await _userDialog.AlertAsync("Could not get Sales Rep Info, please logout from \"Sales Rep Mode\" and log back in.");
            }


            // Reached on every path after the spinner was turned on, because both request blocks
            // catch Exception.
            Device.BeginInvokeOnMainThread(() => SpinnerIsRunning = false);
        }

        #region Private Methods

        /// <summary>
        /// Loads call all data in a generic manner
        /// </summary>
        private async Task OnRefresh()
        {
            // Every outcome ends by queuing the spinner off below. Errors also navigate back, so
            // the page is never left half-filled after a failure.
            try
            {
                // IsDisconnected comes from the base class. When offline, the method stops the
                // spinner and returns before any request or redirect.
                if (IsDisconnected())
                {
                    Device.BeginInvokeOnMainThread(() => SpinnerIsRunning = false);
                    return;
                }

                Device.BeginInvokeOnMainThread(() => SpinnerIsRunning = true);

                _userCancellationSource = new CancellationTokenSource();


                // Without a stored rep email, no request is made; the user is alerted and sent
                // back.
                if (!string.IsNullOrWhiteSpace(Settings.SaleRepEmail))
                {
                    Dictionary<string, string> parms = new Dictionary<string, string>();
                    parms.Add("SalesRepEmail", Settings.SaleRepEmail);
                    // Assigning Response raises PropertyChanged, so bound labels pick up the later
                    // ListName and ListDesc defaults only if they read the same instance again.
                    Response = await _dataService.GetSalesRepInfo_GS(Settings.NST, Settings.Token, parms, _userCancellationSource.Token);

                    if (PrismApplicationBase.Current.DataIsNotNull(Response))
                    {
                        if (Response.StatusCode == 200)
                        {
                            // Each entry overwrites SalesRepName and the stored rep, so the last
                            // entry wins. An empty list leaves both unchanged.
                            foreach (var salesRepInfo in Response.Data[0].SalesRepValues)
                            {
                                SalesRepName = salesRepInfo.SalesRep;

                                // Updating the existing object in place keeps its Source and
                                // Event, which are restored into the pickers further down. A newly
                                // created rep has neither.
                                if ( Settings.SalesRepresentative != null )
                                {
                                    Settings.SalesRepresentative.Name = salesRepInfo.Name;
                                    Settings.SalesRepresentative.PromoCode = salesRepInfo.PromoCode;
                                    Settings.SalesRepresentative.SalesRep = salesRepInfo.SalesRep;
                                }
                                else 
                                {
                                    Settings.SalesRepresentative = new SalesReps 
                                    {
                                        Name = salesRepInfo.Name,
                                        PromoCode = salesRepInfo.PromoCode,
                                        SalesRep = salesRepInfo.SalesRep
                                    };
                                }                                
                            }

                            // Defaults the title only when the server sent none.
                            if (string.IsNullOrWhiteSpace(Response.ListName))
                            {
                                Response.ListName = "Sales Rep Mode";
                            }

                            HTMLBelowTitle = Response.HTMLBelowTitle;
                            HTMLAboveTitle = Response.HTMLAboveTitle;

                            // Whether the user is already a sales rep decides the button label and
                            // the default description, matching Save's two outcomes: going back,
                            // or entering sales rep mode.
                            if (Settings.IsSalesRep)
                            {
                                BtnText = "Save";
                                if (string.IsNullOrWhiteSpace(Response?.ListDesc))
                                {
                                    Response.ListDesc = "Make your changes and tap Save.";
                                }
                            }
                            else
                            {
                                BtnText = "Continue to Sales Rep Mode";
                                if (string.IsNullOrWhiteSpace(Response?.ListDesc))
                                {
                                    Response.ListDesc = "You’re almost there. Select the Customer Source Type and tap Save to continue.";
                                }
                            }

                            // Only the Name of each source value is kept. These feed the list
                            // picker and SortingAlgorithm.
                            List<string> listOfSources = new List<string>();
                            foreach (var source in Response.Data[0].SourceValues)
                            {
                                listOfSources.Add(source.Name);
                            }
                            ListOfSources = listOfSources;

                            List<string> listOfEvents = new List<string>();
                            foreach (var eventValue in Response.Data[0].EventValues)
                            {
                                listOfEvents.Add(eventValue.Name);
                            }
                            ListOfEvents = listOfEvents;
                            // Source is restored before events because the SelectedSource setter
                            // clears SelectedEvents. Running on the main thread lets the
                            // visibility flags and pickers update together.
                            Device.BeginInvokeOnMainThread(() =>
                            {
                                if (Settings.SalesRepresentative != null)
                                {
                                    SelectedSource = Settings.SalesRepresentative.Source;
                                    SelectedEvents = Settings.SalesRepresentative.Event;
                                }
                            });
                        }
                        else
                        {
                            // A non-200 response shows only its first error and stays on the page.
                            await _userDialog.AlertAsync(Response.ErrorList[0], "Error");
                        }
                    }
                    else
                    {
                        // Used when DataIsNotNull rejects the response; the user is alerted and
                        // sent back.
                        await _userDialog.AlertAsync("SalesRep possible not setup in bMobile and/or Nop", "Error");
                        await _navigationService.GoBackAsync();
                    }
                }
                else
                {
                    await _userDialog.AlertAsync("SalesRep possible not setup in bMobile and/or Nop", "Error");
                    await _navigationService.GoBackAsync();
                }


            }
            catch (NoConnectivityException ex)
            {
                await _navigationService.GoBackAsync();

                this._crashesService.LogError(ex, Settings.Username ?? string.Empty, nameof(SalesSignupEditPageViewModel), nameof(OnRefresh));

            }
            catch (EmptyResultException erx)
            {
                // Here the page is left first and the alert is shown afterwards.
                await _navigationService.GoBackAsync();
                await _userDialog.AlertAsync("SalesRep possible not setup in bMobile and/or Nop", "Error");
                this._crashesService.LogError(erx, Settings.Username ?? string.Empty, nameof(SalesSignupEditPageViewModel), nameof(OnRefresh));


            }
            catch (TimeoutRejectedException trex)
            {
                await _navigationService.GoBackAsync();

                this._crashesService.LogError(trex, Settings.Username ?? string.Empty, nameof(SalesSignupEditPageViewModel), nameof(OnRefresh));
            }
            catch (Exception ex)
            {
                await _navigationService.GoBackAsync();
                this._crashesService.LogError(ex, Settings.Username ?? string.Empty, nameof(SalesSignupEditPageViewModel), nameof(OnRefresh));
            }



            Device.BeginInvokeOnMainThread(() => SpinnerIsRunning = false);

            // The flag is cleared before navigating, so the modal registration page opens once per
            // request, even if this refresh runs again.
            if (Settings.IsGuest && Settings.GoToRegister)
            {
                Settings.GoToRegister = false;
                await _navigationService.NavigateAsync("TormeLio/SRRegisterPage", useModalNavigation: true);
            }

        }

        #endregion

        #region Overrides

        public override void OnNavigatedFrom(INavigationParameters parameters)
        {
        }

        public override void OnNavigatedTo(INavigationParameters parameters)
        {
        }

        /// <summary>
        /// An async void override, so its exceptions are not returned to the caller; OnRefresh
        /// catches its own. The spinner calls here wrap OnRefresh, which also sets the spinner
        /// itself.
        /// </summary>
        public override async void OnNavigatingTo(INavigationParameters parameters)
        {
            Device.BeginInvokeOnMainThread(() => SpinnerIsRunning = true);
            
            await OnRefresh();

            Device.BeginInvokeOnMainThread(() => SpinnerIsRunning = false);
        }

        protected override void OnInternetConnectionBack(bool refresh)
        {
        }
        protected override void OnInternetConnectionLost()
        {
            // Losing the connection leaves the page. The navigation is queued on the main thread
            // because this callback may not run there.
            Device.BeginInvokeOnMainThread(async () => { await _navigationService.GoBackAsync(); });
        }
        #endregion
    }
}
