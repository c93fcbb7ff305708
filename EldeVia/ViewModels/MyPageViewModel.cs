/*
 * Drives an account tab that greets the user and lists menu entries, with one layout for guests
 * and another for signed-in users, each shown or hidden according to connectivity. Tab activation
 * through IActiveAware runs RaiseIsActiveChangedAsync: a guest's activation can open the login
 * screen, and a signed-in user's activation refreshes the menu and greeting. OnRefreshListing asks
 * CheckStatus for the customer status first. An empty or early onboarding status produces a fixed
 * menu; any other status fetches the menu from the data service, then trims and rewrites it before
 * it is published. IsRefreshingListing is the shared busy flag, set and cleared mostly through
 * Device.BeginInvokeOnMainThread by nearly every method, while firstTap and NavToLogScreen
 * coordinate login redirection across activations.
 */
using Newtonsoft.Json;
using Prism;
using Prism.Events;
using Prism.Navigation;
using EldeVia.Extensions;
using EldeVia.Models;
using EldeVia.Services.Analytics;
using EldeVia.Services.Api;
using EldeVia.Services.Crashes;
using EldeVia.Views;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;
using Acr.UserDialogs;
using Rg.Plugins.Popup.Contracts;
using EldeVia.Exceptions;
using Polly.Timeout;
using MenuItem = EldeVia.Models.MenuItem;

namespace EldeVia.ViewModels
{
    /// <summary>
    /// IActiveAware lets the hosting tabbed page set IsActive when this tab is selected or left,
    /// which is what starts the activation logic below.
    /// </summary>
    public class MyPageViewModel : BaseConnectedVM, IActiveAware
    {
        #region Props
        /// <summary>
        /// Shown until DisplayName runs; DisplayName's own fallback is "Hi Guest" without the
        /// comma, so this exact text only appears before the first greeting update.
        /// </summary>
        string _username = "Hi Guest,";
        List<MenuItem> _menuItems;
        public List<MenuItem> MenuItems
        {
            get
            {
                return _menuItems;
            }
            set
            {
                // Equals on a list compares references, so editing the current list in place
                // raises no change; the refresh code always assigns a list instead.
                if (Equals(MenuItems, value))
                    return;

                _menuItems = value;
                OnPropertyChanged(nameof(MenuItems));
            }
        }

        /// <summary>
        /// Holds the last menu response. A failed fetch does not assign it, so it keeps the
        /// previous response, which DisplayName and OnRefreshItemListing then still read.
        /// </summary>
        ReturnItem<MenuItem> _response;
        public ReturnItem<MenuItem> Response
        {
            get
            {
                return _response;
            }
            set
            {
                if (Equals(Response, value))
                    return;

                _response = value;
                OnPropertyChanged(nameof(Response));
            }
        }

        /// <summary>
        /// The constructor assigns one Command instance to both LabelCommand and ImgCommand, so
        /// tapping an entry's label or its image behaves the same.
        /// </summary>
        public ICommand LabelCommand
        {
            get
            {
                return _labelCommand;
            }
            set
            {
                if (Equals(_labelCommand, value))
                    return;

                _labelCommand = value;
                OnPropertyChanged(nameof(LabelCommand));
            }
        }

        public ICommand ImgCommand
        {
            get
            {
                return _imgCommand;
            }
            set
            {
                if (Equals(_imgCommand, value))
                    return;

                _imgCommand = value;
                OnPropertyChanged(nameof(ImgCommand));
            }
        }

        public ICommand LogInOutBtnCmd
        {
            get
            {
                return _logInOutBtnCmd;
            }
            set
            {
                if (Equals(_logInOutBtnCmd, value))
                    return;

                _logInOutBtnCmd = value;
                OnPropertyChanged(nameof(LogInOutBtnCmd));
            }
        }

        public string UserName
        {
            get
            {
                return _username;
            }
            set
            {
                if (string.Equals(_username, value))
                    return;

                _username = value;
                OnPropertyChanged(nameof(UserName));
            }
        }

        /// <summary>
        /// Busy indicator: work sets it true at the start and queues a reset to false on the main
        /// thread when done or on failure.
        /// </summary>
        bool _isRefreshingListing;
        public bool IsRefreshingListing
        {
            get
            {
                return _isRefreshingListing;
            }
            set
            {
                if (_isRefreshingListing == value)
                    return;

                _isRefreshingListing = value;
                OnPropertyChanged(nameof(IsRefreshingListing));
            }
        }

        /// <summary>
        /// Set true by an offline refresh, or when the fetched menu response carries null Data; the
        /// fixed-menu path leaves it unchanged.
        /// </summary>
        bool _theresNothingToShow;
        public bool TheresNothingToShow
        {
            get
            {
                return _theresNothingToShow;
            }
            set
            {
                if (_theresNothingToShow == value)
                    return;

                _theresNothingToShow = value;
                OnPropertyChanged(nameof(TheresNothingToShow));
            }
        }

        bool _hasBackButton;
        public bool HasBackButton
        {
            get
            {
                return _hasBackButton;
            }
            set
            {
                if (_hasBackButton == value)
                    return;

                _hasBackButton = value;
                OnPropertyChanged(nameof(HasBackButton));
            }
        }

        string _title;
        public string Title
        {
            get
            {
                return _title;
            }
            set
            {
                if (string.Equals(_title, value))
                    return;

                _title = value;
                OnPropertyChanged(nameof(Title));
            }
        }

        /// <summary>
        /// Cleared together with HasInternetAndIsGuest on every offline path; online paths in
        /// OnRefreshListing and OnInternetConnectionBack set exactly one of the two true, chosen by
        /// Settings.IsGuest.
        /// </summary>
        bool _hasInternetAndIsNotGuest;
        public bool HasInternetAndIsNotGuest
        {
            get
            {
                return _hasInternetAndIsNotGuest;
            }
            set
            {
                if (_hasInternetAndIsNotGuest == value)
                    return;

                _hasInternetAndIsNotGuest = value;
                OnPropertyChanged(nameof(HasInternetAndIsNotGuest));
            }
        }

        bool _hasInternetAndIsGuest;
        public bool HasInternetAndIsGuest
        {
            get
            {
                return _hasInternetAndIsGuest;
            }
            set
            {
                if (_hasInternetAndIsGuest == value)
                    return;

                _hasInternetAndIsGuest = value;
                OnPropertyChanged(nameof(HasInternetAndIsGuest));
            }
        }

        bool _isGuest;
        public bool IsGuest
        {
            get
            {
                return _isGuest;
            }
            set
            {
                if (_isGuest == value)
                    return;

                _isGuest = value;
                OnPropertyChanged(nameof(IsGuest));
            }
        }

        public bool IsActive
        {
            get
            {
                return _isActive;
            }
            set
            {
                if (_isActive == value)
                    return;

                // SetProperty runs the callback only when the stored value actually changes, after
                // the field is updated, so RaiseIsActiveChangedAsync sees the new IsActive value.
                SetProperty(ref _isActive, value, async () => {
                    await RaiseIsActiveChangedAsync();
                });
            }
        }

        /// <summary>
        /// Starts true, so the first time a guest activates the tab the login screen is opened;
        /// RaiseIsActiveChangedAsync flips it afterwards.
        /// </summary>
        bool _firstTap = true;
        bool firstTap
        {
            get
            {
                return _firstTap;
            }
            set
            {
                if (_firstTap == value)
                    return;

                _firstTap = value;
                OnPropertyChanged(nameof(firstTap));
            }
        }

        protected virtual async Task RaiseIsActiveChangedAsync()
        {
            // When offline, the busy and connectivity flags are cleared and IsActiveChanged is not
            // raised at all.
            if (IsDisconnected())
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    IsRefreshingListing = false;
                    HasInternetAndIsNotGuest = false;
                    HasInternetAndIsGuest = false;
                    HasInternetConnection = false;
                });
                return;
            } else
            {
                IsActiveChanged?.Invoke(this, EventArgs.Empty);

                if (IsActive && Settings.IsGuest)
                {
                    // A guest activating the tab with firstTap still true consumes it and goes to
                    // login; with firstTap already false, the activation only clears
                    // NavToLogScreen.
                    if (firstTap)
                    {
                        firstTap = !firstTap;
                        await OnNavToLoginScreen();
                    }
                    else
                        NavToLogScreen = false;
                }
                else if (!IsActive && Settings.IsGuest)
                {
                    // Example: a guest leaves the tab while NavToLogScreen is false, so firstTap
                    // becomes true and the next activation opens login again; if NavToLogScreen is
                    // true, firstTap becomes false and the next activation only clears the flag.
                    firstTap = !NavToLogScreen;
                }
                else if (IsActive && !Settings.IsGuest)
                {
                    _analyticsService.GA_TabNavigation("MoreTab", "MorePage");

                    // NavToLogScreen works as a one-shot skip: the activation that finds it set
                    // clears it instead of refreshing, and the following activation refreshes
                    // normally.
                    if (NavToLogScreen)
                        NavToLogScreen = false;
                    else
                    {
                        await OnRefreshListing();
                        // OnRefreshListing returns before its own DisplayName call when Response
                        // is null, so this call still updates the greeting and clears
                        // IsRefreshingListing.
                        DisplayName();
                    }
                }
            }
        }
        #endregion

        #region Ctor
        public MyPageViewModel(IDataServices dataService, INavigationService navigationService, ICrashesService crashesService, IAnalyticsService analyticsService, IUserDialogs userDialog, IPopupNavigation popupNavigation) : base(dataService, navigationService, crashesService, analyticsService, userDialog, popupNavigation)
        {
            LogInCommand = new Command(async () => await OnNavToLoginScreen());
            Title = "MY ACCOUNT";
            // A generic Command<MenuItem> receives the tapped entry as its parameter and passes it
            // to OnListingSelectedByLbl.
            ImgCommand = LabelCommand = new Command<MenuItem>(OnListingSelectedByLbl);
        }
        #endregion

        async void OnListingSelectedByLbl(MenuItem item)
        {
            // Entries without a target page are ignored, since every branch below compares or
            // navigates by Page.
            if (item == null)
                return;

            if (item.Page == null)
                return;

            // Comparison is exact and case-sensitive. Server entries whose Page is "LoginPage" are
            // rewritten to "LogOutPage" in OnRefreshListing, so they also reach this confirmation
            // path.
            if (item.Page.Equals("LogOutPage"))
                await LogOut(item);
            else if (item.Page.Equals("PaymentPage"))
            {
                _analyticsService.GA_MenuNavigation(item.Name, "More");
                Device.BeginInvokeOnMainThread(async () =>
                {
                    IsRefreshingListing = true;

                    // Only PaymentPage receives the isEdit=true navigation parameter; every other
                    // page is opened without parameters.
                    await _navigationService.NavigateAsync(item.Page, new NavigationParameters
                    {
                        { "isEdit", true }
                    }, animated: false);
                });
            }
            else
            {
                _analyticsService.GA_MenuNavigation(item.Name, "More");
                Device.BeginInvokeOnMainThread(async () =>
                {
                    IsRefreshingListing = true;

                    await _navigationService.NavigateAsync(item.Page, animated: false);

                });
            }

            // Queued right after the navigation callback. That callback awaits inside itself, so
            // this reset does not wait for the navigation to finish.
            Device.BeginInvokeOnMainThread(() =>
            {
                IsRefreshingListing = false;
            });
        }

        async Task LogOut(MenuItem item)
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                IsRefreshingListing = true;
            });

            try
            {
                // The sheet offers Cancel and "Log Out"; only the exact "Log Out" answer
                // navigates, while Cancel or a dismissal that yields null or blank text leaves the
                // user on this page.
                var action = await _userDialog.ActionSheetAsync("Do you want to log out?", "Cancel", "Log Out");
                if (!string.IsNullOrWhiteSpace(action))
                {
                    if (action.Equals("Log Out"))
                    {
                        _analyticsService.GA_MenuNavigation(item.Name, "More");
                        // item.Page is the entry's LogOutPage target, opened without animation
                        // like the other menu navigations.
                        await _navigationService.NavigateAsync(item.Page, animated: false);
                    }
                }
            }
            catch (Exception ex) { _crashesService.LogError(ex, Settings.Username ?? string.Empty, "MyPageViewModel", "LogOut"); }

            Device.BeginInvokeOnMainThread(() =>
            {
                IsRefreshingListing = false;
            });
        }

        async Task OnRefreshListing()
        {
            if (IsDisconnected())
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    IsRefreshingListing = false;
                    TheresNothingToShow = true;
                    HasInternetAndIsNotGuest = false;
                    HasInternetAndIsGuest = false;
                    HasInternetConnection = false;
                });
                return;
            } else
            {
                // Set directly here, unlike the offline branch, which marshals its flag updates to
                // the main thread.
                HasInternetConnection = true;

                IsGuest = Settings.IsGuest;
                if (IsGuest)
                {
                    HasInternetAndIsNotGuest = false;
                    HasInternetAndIsGuest = true;

                    // Guests get no menu fetch, and the DisplayName call at the end is skipped
                    // too; the guest layout is selected only through the two flags above.
                    return;
                } else
                {
                    HasInternetAndIsGuest = false;
                    HasInternetAndIsNotGuest = true;

                    Device.BeginInvokeOnMainThread(() => {
                        IsRefreshingListing = true;
                    });

                    // CheckStatus returns an empty string on any failure or non-200 reply, so a
                    // failed status check falls into the same fixed menu as the early onboarding
                    // statuses listed below.
                    var status = await CheckStatus();
                    if (string.IsNullOrEmpty(status) || status.Equals("Get Started-Delivery Zip Complete") ||
                       status.Equals("Get Started-Delivery Address Complete") ||
                       status.Equals("Get Started-Payment Info Complete"))
                    {
                        // The fixed menu has three entries; the server menu is not requested on
                        // this path and Response keeps its earlier value.
                        MenuItems = new List<MenuItem>()
                        {
                            new MenuItem()
                            {
                                Name = "LOGIN OPTIONS",
                                Page = "LoginOptionsPage",
                                Ref = "1"
                            },
                            new MenuItem()
                            {
                                Name = "CONTACT US",
                                Page = "ContactUsPage",
                                Ref = "1"
                            },
                            new MenuItem()
                            {
                                Name = "LOG OUT",
                                Page = "LogOutPage",
                                Ref = "1"
                            }
                        };
                    }
                    else
                    {
                        const string type = "More";
                        // The menu request is made with the single parameter Type=More.
                        var dict = new Dictionary<string, string>()
                        {
                            { "Type", type }
                        };

                        // All three handlers only log, so a failed fetch continues with whatever
                        // Response already held.
                        try
                        {
                            Response = await _dataService.GetMenu(Settings.NST, Settings.Token, dict);
                        }
                        catch (NoConnectivityException ex)
                        { _crashesService.LogError(ex, Settings.Username ?? string.Empty, "MyPageViewModel", "OnRefreshListing"); }
                        catch (EmptyResultException ex)
                        { _crashesService.LogError(ex, Settings.Username ?? string.Empty, "MyPageViewModel", "OnRefreshListing"); }
                        catch (Exception ex)
                        { _crashesService.LogError(ex, Settings.Username ?? string.Empty, "MyPageViewModel", "OnRefreshListing"); }

                        // Reached only when no response has ever been stored; the early return
                        // skips DisplayName, which is what normally clears IsRefreshingListing.
                        if (Response == null)
                            return;

                        TheresNothingToShow = Response.Data == null;

                        if (!TheresNothingToShow)
                        {
                            if (!string.IsNullOrWhiteSpace(Response.CustomerStatus))
                            {
                                // For the two pending statuses, the first ManageSkipsPage entry is
                                // removed. The break stops the loop right after RemoveAt, so the
                                // shifted indices are never revisited and at most one entry is
                                // removed.
                                if (Response.CustomerStatus.Equals("Pending-Routing") || Response.CustomerStatus.Equals("Pending-Review"))
                                {
                                    for (int i = 0; i < Response.Data.Count; i++)
                                    {
                                        if (Response.Data[i].Page.Equals("ManageSkipsPage")){
                                            Response.Data.RemoveAt(i);
                                            break;
                                        }
                                    }
                                }

                                // The menu response's own status is applied here as well, after
                                // the one from CheckStatus; SetStatus's return value is not used
                                // on this path.
                                SetStatus(Response.CustomerStatus);
                            }

                            foreach (var item in Response.Data)
                            {
                                // This edits the entries of Response.Data in place, so tapping a
                                // server login entry goes through the log-out confirmation.
                                if (item.Page.Equals("LoginPage"))
                                    item.Page = "LogOutPage";
                            }
                            // MenuItems and Response.Data are now the same list instance.
                            MenuItems = Response.Data;
                        }
                    }
                }
            }

            DisplayName();
        }

        async Task<string> CheckStatus()
        {
            try
            {
                var result = await _dataService.GetCustomerStatus(Settings.NST, Settings.Token);
                // A null result or a status code other than 200 falls through to the empty return
                // without touching IsRefreshingListing.
                if (result != null && result.StatusCode == 200)
                {
                    // The analytics user status is sent only for signed-in users, and only when
                    // the fetched status differs from the stored Settings.Status.
                    if (!Settings.Status.Equals(result.CustomerStatus) && !Settings.IsGuest)
                        _analyticsService.GA_SetUserStatus(result.CustomerStatus);

                    return SetStatus(result.CustomerStatus);
                }
            }
            catch (NoConnectivityException ex)
            {
                // Each handler clears the busy flag and logs; all five end at the empty-string
                // return below, which OnRefreshListing treats as the fixed-menu case.
                Device.BeginInvokeOnMainThread(() => { IsRefreshingListing = false; });
                _crashesService.LogError(ex, Settings.Username ?? string.Empty, "LoginPageViewModel", "CheckStatus");
            }
            catch (EmptyResultException ex)
            {
                Device.BeginInvokeOnMainThread(() => { IsRefreshingListing = false; });
                _crashesService.LogError(ex, Settings.Username ?? string.Empty, "LoginPageViewModel", "CheckStatus");
            }
            catch (TaskCanceledException ex)
            {
                Device.BeginInvokeOnMainThread(() => { IsRefreshingListing = false; });
                _crashesService.LogError(ex, Settings.Username ?? string.Empty, "LoginPageViewModel", "CheckStatus");
            }
            catch (TimeoutRejectedException ex)
            {
                Device.BeginInvokeOnMainThread(() => { IsRefreshingListing = false; });
                _crashesService.LogError(ex, Settings.Username ?? string.Empty, "LoginPageViewModel", "CheckStatus");
            }
            catch (Exception ex)
            {
                Device.BeginInvokeOnMainThread(() => { IsRefreshingListing = false; });
                _crashesService.LogError(ex, Settings.Username ?? string.Empty, "LoginPageViewModel", "CheckStatus");
            }

            return string.Empty;
        }

        /// <summary>
        /// Builds the greeting from the first available source, in order: the menu response's
        /// customer name, the social first name, the social email, then Settings.Username, else "Hi
        /// Guest". Because it also clears IsRefreshingListing, it doubles as the end-of-refresh
        /// signal.
        /// </summary>
        void DisplayName()
        {
            Device.BeginInvokeOnMainThread(() => {
                if (!string.IsNullOrWhiteSpace(Response?.CustomerName)) {
                    // Example: a CustomerName of "First Last" split on a space gives "Hi First".
                    UserName = "Hi " + GetName(Response?.CustomerName, " ");
                }
                else if (!string.IsNullOrWhiteSpace(Settings.SocailData?.FirstName))
                {
                    // FirstName is used whole; only names and emails are cut down by GetName.
                    UserName = "Hi " + Settings.SocailData?.FirstName;
                }
                else
                {
                    if (!string.IsNullOrWhiteSpace(Settings.SocailData?.Email))
                    {
                        // Example: an email is cut at "@", so only the text before it follows "Hi
                        // ".
                        UserName = "Hi " + GetName(Settings.SocailData?.Email, "@");
                    }
                    else
                    {
                        if (!string.IsNullOrWhiteSpace(Settings.Username))
                        {
                            UserName = "Hi " + GetName(Settings.Username, "@");
                        }
                        else
                        {
                            UserName = "Hi Guest";
                        }
                    }
                }
                IsRefreshingListing = false;
            });
        }

        /// <summary>
        /// Returns the text before the first match of pattern, which Regex.Split treats as a
        /// regular expression. A space and "@" are both literal there. Regex.Split returns at least
        /// one element, so "Guest" comes back only when the split throws, for example on null
        /// input. A value starting with the separator gives an empty first piece.
        /// </summary>
        string GetName(string input, string pattern)
        {
            try
            {
                var c = System.Text.RegularExpressions.Regex.Split(input, pattern);
                if (c != null && c.Length != 0)
                    return c[0];
                else
                    return "Guest";
            }
            catch
            {
                return "Guest";
            }
        }

        public override async void OnNavigatingTo(INavigationParameters parameters)
        {
            // Guests only get their connectivity flags set here, and no listing refresh.
            if (Settings.IsGuest)
            {
                if (IsConnected())
                {
                    HasInternetConnection = true;
                    HasInternetAndIsGuest = true;
                }
                else
                {
                    HasInternetConnection = false;
                    HasInternetAndIsGuest = false;
                }
            } else
            {
                // TryGetValue is false when "goToSales" is absent, and then no tab switch is
                // attempted.
                if (parameters.TryGetValue("goToSales", out bool goToSales))
                {
                    if (goToSales)
                    {
                        try
                        {
                            // The tab chosen depends on the concrete MainPage type: the SalesTab
                            // index for SRTabbedPage, the AlertTab index for PRINORATabbedPage,
                            // and no switch for any other page.
                            if (Application.Current.MainPage is Views.TormeLio.SRTabbedPage)
                            {
                                (Application.Current.MainPage as Views.TormeLio.SRTabbedPage)?.SetSelectedTab((int)PRINORATabs.SalesTab);
                            }
                            else if (Application.Current.MainPage is Views.TormeLio.PRINORATabbedPage)
                            {
                                (Application.Current.MainPage as Views.TormeLio.PRINORATabbedPage)?.SetSelectedTab((int)PRINORATabs.AlertTab);
                            }
                        }
                        catch (Exception) { }
                    }
                }

                await OnRefreshListing();
            }
        }

        protected override void OnInternetConnectionLost()
        {
            base.OnInternetConnectionLost();
            HasInternetConnection = false;

            // IsGuest is refreshed from Settings, but both branches clear both flags, so the
            // result is the same for guests and signed-in users.
            IsGuest = Settings.IsGuest;
            if (IsGuest)
            {
                HasInternetAndIsGuest = false;
                HasInternetAndIsNotGuest = false;
            }
            else
            {
                HasInternetAndIsGuest = false;
                HasInternetAndIsNotGuest = false;
            }

            Device.BeginInvokeOnMainThread(() =>
            {
                IsRefreshingListing = false;
            });
        }

        protected override async void OnInternetConnectionBack(bool refresh)
        {
            // The refresh runs before the flags are set, so the flag values below win over those
            // set inside OnRefreshListing.
            if (refresh)
                await OnRefreshListing();

            HasInternetConnection = true;

           IsGuest = Settings.IsGuest;
            if (IsGuest)
            {
                HasInternetAndIsGuest = true;
                HasInternetAndIsNotGuest = false;
            }
            else
            {
                HasInternetAndIsGuest = false;
                HasInternetAndIsNotGuest = true;
            }
        }

        /// <summary>
        /// Wraps OnRefreshListing with the busy flag, the greeting and the analytics user
        /// properties. Because a failed fetch keeps the old Response, those properties may come
        /// from an earlier response.
        /// </summary>
        public override async Task OnRefreshItemListing()
        {
            Device.BeginInvokeOnMainThread(() => {
                IsRefreshingListing = true;
            });

            await OnRefreshListing();

            DisplayName();

            if(Response != null)
                _analyticsService.GA_SetUser(Response.CustomerGuid, Response.CustomerRegDate, Response.CustomerStatus);

            Device.BeginInvokeOnMainThread(() =>
            {
                IsRefreshingListing = false;
            });
        }

        public override async void OnNavigatedTo(INavigationParameters parameters)
        {
            // TryGetValue is true whenever the key is present and converts to bool, so even a
            // false "fromLogin" value triggers the page refresh.
            if (parameters.TryGetValue("fromLogin", out bool fromLogin))
            {
                RefreshPages();

                // Sales-rep accounts skip the customer device update.
                if (!Settings.IsSalesRep)
                    await EldeVia.Extensions.UpdateDeviceInfo.UpdateCustomerDevice(_dataService, true);
            }
            else if (IsDisconnected())
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    IsRefreshingListing = false;
                    HasInternetAndIsNotGuest = false;
                    HasInternetAndIsGuest = false;
                    HasInternetConnection = false;
                });
            }
        }

        public override void OnNavigatedFrom(INavigationParameters parameters)
        { }

        /// <summary>
        /// Raised only from the online path of RaiseIsActiveChangedAsync, before the guest and
        /// signed-in handling.
        /// </summary>
        public event EventHandler IsActiveChanged;
        ICommand _labelCommand, _imgCommand, _logInOutBtnCmd;
        private bool _isActive;
    }
}
