/*
 * Tracks whether the device currently has internet access and lets pages react when that changes,
 * as a base for view models that depend on the network. The connected state is read from
 * Xamarin.Essentials Connectivity when the object is built, on demand, and when a caller forwards
 * a connectivity-changed event; each update raises change notifications for the bound flags. After
 * an event updates the state, the handler calls a required hook when the connection returns and an
 * optional hook when it is lost. Other helpers walk the tabs of the application's main page to
 * refresh listings or to apply the instructions-expanded choice. It also opens the modal login
 * flow unless a login or register page is already showing, and saves a display status into
 * Settings.
 */
using System;
using System.Windows.Input;

using Rg.Plugins.Popup.Contracts;
using EldeVia.Services.Analytics;
using EldeVia.Services.Api;
using EldeVia.Services.Crashes;


using Xamarin.Forms;
using Xamarin.Essentials;
using Prism;
using Prism.Navigation;
using Acr.UserDialogs;
using FFImageLoading.Forms;
using System.Threading.Tasks;
using EldeVia.Extensions;
using System.Net.Http;
using EldeVia.Views.TormeLio;

namespace EldeVia.ViewModels
{
    /// <summary>
    /// Base connected view model.
    /// </summary>
    public abstract class BaseConnectedVM : BaseViewModel
    {
        /// <summary>
        /// Backing fields for the two commands; the constructor assigns them through the public
        /// setters, so bindings are notified once.
        /// </summary>
        ICommand refreshInternetConnectivityCommand;
        ICommand logInCommand;

        /// <summary>
        /// Raw HTML strings; the two IsVisible properties are computed from them and are never
        /// stored.
        /// </summary>
        string _htmlAboveTitle;
        string _htmlBelowTitle;

        /// <summary>
        /// Only OnNavToLoginScreen sets this, always to true; nothing in this class sets it back to
        /// false.
        /// </summary>
        bool _navToLogScreen;

        /// <summary>
        /// Cached connectivity flag. It is overwritten by the constructor, the change handler,
        /// RefreshInternetConnectivity, IsConnected and IsDisconnected.
        /// </summary>
        bool _hasInternetConnection;

        /// <summary>
        /// The refresh internet connectivity command.
        /// </summary>
        public ICommand RefreshInternetConnectivityCommand
        {
            get { return refreshInternetConnectivityCommand; }

            set
            {
                // Assigning the same command instance again is ignored, so no redundant
                // PropertyChanged is raised.
                if (Equals(refreshInternetConnectivityCommand, value))
                {
                    return;
                }

                refreshInternetConnectivityCommand = value;
                OnPropertyChanged(nameof(RefreshInternetConnectivityCommand));
            }
        }

        /// <summary>
        /// The log in command.
        /// </summary>
        /// <value>The log in command.</value>
        public ICommand LogInCommand
        {
            get { return logInCommand; }
            set
            {
                // Same guard as the other command: an unchanged value raises no notification.
                if (Equals(logInCommand, value))
                {
                    return;
                }
                logInCommand = value;
                OnPropertyChanged(nameof(LogInCommand));
            }
        }

        /// <summary>
        /// Gets or sets the html above title.
        /// </summary>
        /// <value>The html above title.</value>
        public string HTMLAboveTitle
        {
            get
            {
                return _htmlAboveTitle;
            }
            set
            {
                // The comparison is ordinal, so a change that differs only in case still counts as
                // a change. The visibility flag is announced together with the text because it is
                // derived from it.
                if (string.Equals(_htmlAboveTitle, value, StringComparison.Ordinal))
                {
                    return;
                }

                _htmlAboveTitle = value;
                OnPropertyChanged(nameof(HTMLAboveTitleIsVisible));
                OnPropertyChanged(nameof(HTMLAboveTitle));
            }
        }

        /// <summary>
        /// Gets a value indicating whether this <see cref="BaseConnectedVM"/> html above title is visible.
        /// </summary>
        /// <value><c>true</c> if html above title is visible; otherwise, <c>false</c>.</value>
        public bool HTMLAboveTitleIsVisible
        {
            // Whitespace-only HTML counts as absent. For example, null, "" or "  " all give false,
            // while "<b>x</b>" gives true.
            get { return !string.IsNullOrWhiteSpace(HTMLAboveTitle); }
        }

        /// <summary>
        /// Gets or sets the html below title.
        /// </summary>
        /// <value>The html below title.</value>
        public string HTMLBelowTitle
        {
            get
            {
                return _htmlBelowTitle;
            }
            set
            {
                // Ordinal comparison, as for the text above the title. A real change also notifies
                // HTMLBelowTitleIsVisible.
                if (string.Equals(_htmlBelowTitle, value, StringComparison.Ordinal))
                {
                    return;
                }

                _htmlBelowTitle = value;
                OnPropertyChanged(nameof(HTMLBelowTitleIsVisible));
                OnPropertyChanged(nameof(HTMLBelowTitle));
            }
        }

        /// <summary>
        /// Gets a value indicating whether this <see cref="BaseConnectedVM"/> html below title is visible.
        /// </summary>
        /// <value><c>true</c> if html below title is visible; otherwise, <c>false</c>.</value>
        public bool HTMLBelowTitleIsVisible
        {
            // Visible only when the below-title HTML has a non-whitespace character.
            get { return !string.IsNullOrWhiteSpace(HTMLBelowTitle); }
        }

        /// <summary>
        /// Inidcates whethre we should navigate to the log in screen
        /// </summary>
        public bool NavToLogScreen
        {
            get { return _navToLogScreen; }
            set
            {
                // An unchanged value returns early, so bindings see only real transitions.
                if (_navToLogScreen == value)
                {
                    return;
                }
                _navToLogScreen = value;
                OnPropertyChanged(nameof(NavToLogScreen));
            }
        }

        /// <summary>
        /// The has internet connection property.
        /// </summary>
        public bool HasInternetConnection
        {
            get
            {
                return _hasInternetConnection;
            }
            set
            {
                // When the value is unchanged, nothing is raised at all, not even for
                // HideNoInternetView.
                if (_hasInternetConnection == value)
                {
                    return;
                }
                _hasInternetConnection = value;
                // HideNoInternetView has no field of its own and mirrors HasInternetConnection, so
                // bindings to it must be told whenever the connection flag changes.
                OnPropertyChanged(nameof(HideNoInternetView));
                OnPropertyChanged(nameof(HasInternetConnection));
                OnPropertyChanged(nameof(HideNoInternetView));
            }
        }

        /// <summary>
        /// Determines whether this instance hide no internet view.
        /// </summary>
        /// <returns><c>true</c>, if hide no internet view was ised, <c>false</c> otherwise.</returns>
        public bool HideNoInternetView
        {
            // Returns true while connected, so a no-internet view bound to this is hidden when
            // online and shown when offline.
            get { return HasInternetConnection; }
        }


        /// <summary>
        /// Initializes a new instance of the <see cref="T:EldeVia.ViewModels.BaseConnectedVM"/> class.
        /// </summary>
        /// <param name="dataService">Data service.</param>
        /// <param name="navigationService">Navigation service.</param>
        /// <param name="crashesService">Crashes service.</param>
        /// <param name="analyticsService">Analytics service.</param>
        /// <param name="userDialog">User dialog.</param>
        /// <param name="popupNavigation">Popup navigation.</param>
        public BaseConnectedVM(IDataServices dataService,
                               INavigationService navigationService,
                               ICrashesService crashesService,
                               IAnalyticsService analyticsService,
                               IUserDialogs userDialog,
                               IPopupNavigation popupNavigation) : base(dataService,
                                                                        navigationService,
                                                                        crashesService,
                                                                        analyticsService,
                                                                        userDialog,
                                                                        popupNavigation)
        {
            // RefreshInternetConnectivity is virtual, so a subclass override changes what this
            // command does.
            RefreshInternetConnectivityCommand = new Command(() =>
            {
                RefreshInternetConnectivity();
            });
            // Wrapping the await in a Command lambda means the command starts navigation without
            // the caller waiting for it to finish.
            LogInCommand = new Command(async () =>
            {
                await OnNavToLoginScreen();
            });

            // Only NetworkAccess.Internet counts as connected. ConstrainedInternet, Local, None
            // and Unknown all give false.
            HasInternetConnection = Connectivity.NetworkAccess == NetworkAccess.Internet ? true : false;
        }

        /// <summary>
        /// Connectivity_s the connectivity changed.
        /// </summary>
        /// <param name="sender">Sender.</param>
        /// <param name="e">E.</param>
        public void Connectivity_ConnectivityChanged(object sender, ConnectivityChangedEventArgs e, bool isModal, bool refresh)
        {
            // The state is taken from the event arguments rather than by querying Connectivity
            // again. It is assigned before either hook runs, so overrides already see the new
            // value.
            HasInternetConnection = e.NetworkAccess == NetworkAccess.Internet ? true : false;
            if (HasInternetConnection)
            {
                // The refresh flag is passed straight to the subclass hook, which decides what to
                // reload.
                OnInternetConnectionBack(refresh);
            }
            else
            {
                OnInternetConnectionLost();
                // NavigateAwayFromLogin is only called when the connection is lost and the caller
                // reports a modal context. At this point HasInternetConnection is always false.
                if (isModal)
                {
                    NavigateAwayFromLogin(HasInternetConnection);
                }
            }
        }

        /// <summary>
        /// On Nav to Login screen
        /// </summary>
        public async Task OnNavToLoginScreen()
        {
            // Guards against opening a second login flow. When a modal is showing, only
            // ModalStack[0] is inspected. If it is a TormeLio navigation page whose current page
            // is LoginPage or RegisterPage, nothing happens.
            if (AppExtensions.CheckModalStak(PrismApplicationBase.Current))
            {
                if (Application.Current.MainPage.Navigation.ModalStack[0] is EldeVia.Views.TormeLio.TormeLio prinoraNp)
                {
                    if (prinoraNp.CurrentPage is Views.LoginPage.LoginPage || prinoraNp.CurrentPage is Views.Registration.RegisterPage)
                    {
                        return;
                    }
                }
            }
            // The flag is raised before navigation starts. With Prism's NavigateAsync, the
            // arguments here mean no parameters, modal navigation and no animation.
            NavToLogScreen = true;
            await _navigationService.NavigateAsync("TormeLio/LoginPage", null, true, false);
        }

        /// <summary>
        /// Refreshes the internet connectivity.
        /// </summary>
        public virtual void RefreshInternetConnectivity()
        {
            // Uses the same rule as the constructor. Being virtual, a subclass can add work, for
            // example reloading data when the flag becomes true.
            HasInternetConnection = Connectivity.NetworkAccess == NetworkAccess.Internet ? true : false;
        }

        /// <summary>
        /// Refeshes pageds.
        /// </summary>
        public virtual void RefreshPages()
        {
            // The whole tab walk is inside a try with an empty catch. Any exception, such as a tab
            // that is not a NavigationPage producing a null dereference, silently ends the walk,
            // and later tabs are not refreshed.
            try
            {
                // The sales-rep setting decides which tabbed page type the main page is cast to.
                // If the main page is of the other type, the cast gives null and nothing is
                // refreshed.
                if (Settings.IsSalesRep)
                {
                    var tp = Application.Current?.MainPage as SRTabbedPage;

                    if (tp != null)
                    {
                        if (tp.Children != null)
                        {
                            foreach (var tabPage in tp.Children)
                            {
                                // Only the page on top of each tab's navigation stack is
                                // considered; pages lower in the stack are skipped.
                                var pageViewModel = (tabPage as NavigationPage).CurrentPage.BindingContext;

                                if (pageViewModel is BaseConnectedVM baseViewModel)
                                {
                                    // Each refresh is queued on the main thread and not awaited.
                                    // RefreshPages therefore returns before any listing has
                                    // reloaded, and the refreshes of different tabs may overlap.
                                    Device.BeginInvokeOnMainThread(async () =>
                                    {
                                        await baseViewModel.OnRefreshItemListing();
                                    });
                                }
                            }
                        }
                    }
                }
                else
                {
                    var tp = Application.Current?.MainPage as PRINORATabbedPage;

                    if (tp != null)
                    {
                        if (tp.Children != null)
                        {
                            foreach (var tabPage in tp.Children)
                            {
                                var pageViewModel = (tabPage as NavigationPage).CurrentPage.BindingContext;

                                if (pageViewModel is BaseConnectedVM baseViewModel)
                                {
                                    Device.BeginInvokeOnMainThread(async () =>
                                    {
                                        await baseViewModel.OnRefreshItemListing();
                                    });
                                }
                            }
                        }
                    }
                }
            }
            catch
            {
                //NB: Slience is golden
            }
        }

        /// <summary>
        /// Instructionses the show hide.
        /// </summary>
        /// <param name="_instructionsExpanded">If set to <c>true</c> instructions expanded.</param>
        public void InstructionsShowHide(bool _instructionsExpanded)
        {
            try
            {
                // The choice is saved before the walk, so it persists even if updating the open
                // pages fails below.
                Settings.InstructionsExpanded = _instructionsExpanded;

                // Whatever GetTabbedPages returns is matched against the two known tabbed page
                // types; any other type is left alone.
                var tp = Application.Current.MainPage.GetTabbedPages();

                if (tp != null)
                {
                    if (tp is EldeVia.Views.TormeLio.PRINORATabbedPage prinoRaTabbedPage)
                    {

                        foreach (var tabPage in prinoRaTabbedPage.Children)
                        {
                            // Unlike RefreshPages, every page in each tab's navigation stack is
                            // visited, not just the top one. If Navigation is null, the foreach
                            // over null throws and the catch below ends the walk.
                            foreach (var page in (tabPage as NavigationPage).Navigation?.NavigationStack)
                            {
                                var pageViewModel = page.BindingContext;

                                // The three supported view model types are tested in turn. Each
                                // page gets at most one update, and other binding contexts are
                                // ignored.
                                if (pageViewModel is ItemDetailsPageViewModel)
                                {
                                    var viewModel = pageViewModel as ItemDetailsPageViewModel;
                                    // Updates run on the main thread. In this branch the button
                                    // text is also refreshed after the flag is set.
                                    Device.BeginInvokeOnMainThread(() =>
                                    {
                                        viewModel.InstructionsViewExpanded = _instructionsExpanded;
                                        viewModel.UpdateInstructionsBtnTxt();
                                    });
                                }
                                else
                                {
                                    pageViewModel = page.BindingContext;

                                    if (pageViewModel is CategoryItemListingViewModel)
                                    {
                                        var viewModel = pageViewModel as CategoryItemListingViewModel;
                                        Device.BeginInvokeOnMainThread(() =>
                                        {
                                            viewModel.InstructionsViewExpanded = _instructionsExpanded;
                                            viewModel.UpdateInstructionsBtnTxt();
                                        });
                                    }
                                    else
                                    {
                                        pageViewModel = page.BindingContext;

                                        if (pageViewModel is ShoppingPageViewModel)
                                        {
                                            var viewModel = pageViewModel as ShoppingPageViewModel;
                                            Device.BeginInvokeOnMainThread(() =>
                                            {
                                                viewModel.InstructionsViewExpanded = _instructionsExpanded;
                                                viewModel.UpdateInstructionsBtnTxt();
                                            });
                                        }
                                    }
                                }
                            }
                        }
                    }
                    else if (tp is EldeVia.Views.TormeLio.SRTabbedPage srTabbedPage)
                    {
                        // In the sales-rep branch only InstructionsViewExpanded is set.
                        // UpdateInstructionsBtnTxt is not called.
                        foreach (var tabPage in srTabbedPage.Children)
                        {
                            foreach (var page in (tabPage as NavigationPage).Navigation?.NavigationStack)
                            {
                                var pageViewModel = page.BindingContext;

                                if (pageViewModel is ItemDetailsPageViewModel)
                                {
                                    var viewModel = pageViewModel as ItemDetailsPageViewModel;
                                    Device.BeginInvokeOnMainThread(() =>
                                    {
                                        viewModel.InstructionsViewExpanded = _instructionsExpanded;
                                    });
                                }
                                else
                                {
                                    pageViewModel = page.BindingContext;

                                    if (pageViewModel is CategoryItemListingViewModel)
                                    {
                                        var viewModel = pageViewModel as CategoryItemListingViewModel;
                                        Device.BeginInvokeOnMainThread(() =>
                                        {
                                            viewModel.InstructionsViewExpanded = _instructionsExpanded;
                                        });
                                    }
                                    else
                                    {
                                        pageViewModel = page.BindingContext;

                                        if (pageViewModel is ShoppingPageViewModel)
                                        {
                                            var viewModel = pageViewModel as ShoppingPageViewModel;
                                            Device.BeginInvokeOnMainThread(() =>
                                            {
                                                viewModel.InstructionsViewExpanded = _instructionsExpanded;
                                            });
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch
            {
                //NB: Slience is golden
            }
        }

        /// <summary>
        /// Determines whether this instance is connected.
        /// </summary>
        /// <returns><c>true</c> if is connected; otherwise, <c>false</c>.</returns>
        public bool IsConnected()
        {
            // The assignment expression both updates the cached property, raising notifications
            // when it changes, and returns the new value.
            return HasInternetConnection = Connectivity.NetworkAccess == NetworkAccess.Internet ? true : false;
        }

        /// <summary>
        /// Determines whether this instance is disconnected.
        /// </summary>
        /// <returns><c>true</c> if is disconnected; otherwise, <c>false</c>.</returns>
        public bool IsDisconnected()
        {
            // Refreshes the cached flag the same way as IsConnected and returns its opposite, so
            // callers get a fresh reading.
            HasInternetConnection = Connectivity.NetworkAccess == NetworkAccess.Internet ? true : false;
            return !HasInternetConnection;
        }

        /// <summary>
        /// Ons the internet connection lost.
        /// </summary>
        protected virtual void OnInternetConnectionLost() { }

        /// <summary>
        /// Ons the internet connection back.
        /// </summary>
        /// <param name="refresh">If set to <c>true</c> refresh.</param>
        protected abstract void OnInternetConnectionBack(bool refresh);

        /// <summary>
        /// Ons the refresh item listing.
        /// </summary>
        /// <returns>The refresh item listing.</returns>
        public virtual async Task OnRefreshItemListing()
        { }

        /// <summary>
        /// A status is stored and returned only when it is non-blank and the user is not a guest;
        /// otherwise "Not Available" is stored and returned. For example, "Active" for a guest, or
        /// null, or "  " for anyone, all give "Not Available".
        /// </summary>
        public string SetStatus(string status)
        {
            if (!string.IsNullOrWhiteSpace(status) && !Settings.IsGuest)
            {
                Settings.Status = status;
                return status;
            }
            else
            {
                Settings.Status = "Not Available";
                return "Not Available";
            }
        }
    }
}
