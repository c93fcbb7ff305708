/*
 * Locates pages and view models inside the app's two tabbed main page types, refreshes listings,
 * reads API responses and sends device and update checks. GetTabbedPages, GetNavigationPage and
 * GetTabRootPage resolve pages from Prism's current MainPage. The refresh helpers and
 * RunLogOutTask build on them, and ChkForUpdates uses DataIsNotNull before it pushes or pops lock
 * pages wrapped in a TormeLio. Most methods catch every exception and log it through a new
 * CrashesService with Settings.Username, then return null, false or true. State is shared through
 * the static Settings store and the application's modal stack.
 */
using System;
using System.Net.Http;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using EldeVia.Models;
using EldeVia.Services.Api;
using EldeVia.Services.Crashes;
using EldeVia.ViewModels;
using EldeVia.Views.TormeLio;

namespace EldeVia.Extensions
{
    public static class PageExtensions
    {
        /// <summary>
        /// Returns the root page of one tab's navigation stack. If tab is numerically above
        /// CurrentTab, Children is indexed by the enum's integer value; otherwise the selected tab
        /// is used. Any other page type, a child that is not a NavigationPage, or an out-of-range
        /// index that is caught and logged all give null.
        /// </summary>
        public static Page GetTabRootPage(this Page page, PRINORATabs tab)
        {
            try
            {
                if (page is PRINORATabbedPage prinoraTabbedPage)
                {
                    if (tab > PRINORATabs.CurrentTab)
                        return prinoraTabbedPage.Children?[(int)tab] is NavigationPage navigationPage ? navigationPage.RootPage : null;

                    return prinoraTabbedPage.CurrentPage is NavigationPage navigationPage1 ? navigationPage1.RootPage : null;
                }

                if (page is SRTabbedPage srTabbedPage)
                {
                    if (tab > PRINORATabs.CurrentTab)
                        return srTabbedPage.Children?[(int)tab] is NavigationPage navigationPage ? navigationPage.RootPage : null;

                    // Unlike the branch above, this is a direct cast, so a selected tab that is
                    // not a NavigationPage throws InvalidCastException, which is logged, and the
                    // method returns null.
                    return ((NavigationPage)srTabbedPage.CurrentPage).RootPage;
                }
            }
            catch (Exception e)
            {
                CrashesService crashesService = new CrashesService();
                crashesService.LogError(e, Settings.Username ?? string.Empty, "PageExtensions", "GetTabRootPage");
            }

            return null;
        }

        /// <summary>
        /// With the default CurrentTab it reads CurrentPage. For a specific tab it returns whatever
        /// SetSelectedTab gives back, as a NavigationPage or null, instead of reading Children.
        /// </summary>
        public static NavigationPage GetNavigationPage(this Page page, PRINORATabs tab = PRINORATabs.CurrentTab)
        {
            try
            {
                if (page is PRINORATabbedPage prinoraTabbedPage)
                {
                    return tab > PRINORATabs.CurrentTab ? prinoraTabbedPage.SetSelectedTab((int)tab) as NavigationPage : prinoraTabbedPage.CurrentPage as NavigationPage;
                }

                if (page is SRTabbedPage srTabbedPage)
                {
                    return tab > PRINORATabs.CurrentTab ? srTabbedPage.SetSelectedTab((int)tab) as NavigationPage : srTabbedPage.CurrentPage as NavigationPage;
                }
            }
            catch (Exception e)
            {
                CrashesService crashesService = new CrashesService();
                crashesService.LogError(e, Settings.Username ?? string.Empty, "PageExtensions", "GetNavigationPage");
            }

            return null;
        }

        /// <summary>
        /// Walks up the Parent chain until a BindingContext is a BaseViewModel. Forms elements
        /// inherit BindingContext from their parent, so the first check usually succeeds unless a
        /// child was bound to something else, such as a list item bound to a model. Past the root,
        /// v is null and the resulting NullReferenceException is logged before null is returned.
        /// </summary>
        public static BaseViewModel GetBaseViewModel(Element v)
        {
            try
            {
                return v.BindingContext is BaseViewModel ? v.BindingContext as BaseViewModel : GetBaseViewModel(v.Parent);
            }
            catch (Exception e)
            {
                CrashesService crashesService = new CrashesService();
                crashesService.LogError(e, Settings.Username ?? string.Empty, "PageExtensions", "GetBaseViewModel");
            }

            return null;
        }

        /// <summary>
        /// Runs the nearest view model's navServCommand with url only when CanExecute returns true.
        /// A missing view model or command makes this a no-op.
        /// </summary>
        public static void ExecuteNavigation(this Element v, string url)
        {
            try
            {
                var baseVM = GetBaseViewModel(v);

                if(baseVM?.navServCommand?.CanExecute(url) == true)
                    baseVM.navServCommand.Execute(url);
            }
            catch (Exception e)
            {
                CrashesService crashesService = new CrashesService();
                crashesService.LogError(e, Settings.Username ?? string.Empty, "PageExtensions", "ExecuteNavigation");
            }
        }

        /// <summary>
        /// Returns the page itself when it is one of the two tabbed page types, and otherwise null,
        /// so callers can treat both types as a plain TabbedPage.
        /// </summary>
        public static TabbedPage GetTabbedPages(this Page page)
        {
            try
            {
                if (page is PRINORATabbedPage prinoraTabbedPage)
                {
                    return prinoraTabbedPage;
                }

                if (page is SRTabbedPage srTabbedPage)
                {
                    return srTabbedPage;
                }
            }
            catch (Exception e)
            {
                CrashesService crashesService = new CrashesService();
                crashesService.LogError(e, Settings.Username ?? string.Empty, "PageExtensions", "GetTabRootPage");
            }

            return null;
        }

        /// <summary>
        /// Has the signature of a Xamarin.Essentials ConnectivityChanged handler and forwards the
        /// event to every connected view model it can reach. The view model of the selected tab's
        /// visible page is called first with flags (false, true). Because that page also sits in
        /// its tab's navigation stack, the loop below calls it a second time with (false, false).
        /// </summary>
        public static void Connectivity_ConnectivityChanged(object sender, ConnectivityChangedEventArgs e)
        {
            try
            {
                var tabbedPage = GetTabbedPages(Prism.PrismApplicationBase.Current.MainPage);

                if (tabbedPage != null)
                {
                    if ((tabbedPage.CurrentPage as NavigationPage)?.CurrentPage?.BindingContext is BaseConnectedVM viewModel)
                    {
                        viewModel?.Connectivity_ConnectivityChanged(sender, e, false, true);
                    }

                    // Every page in every tab's stack is notified, not only the visible ones, so
                    // pages further back are already up to date when they reappear.
                    foreach (var navPage in tabbedPage.Children)
                    {
                        if (navPage is NavigationPage navigationPage)
                        {
                            foreach (var page in navigationPage?.Navigation?.NavigationStack)
                            {
                                if(page?.BindingContext is BaseConnectedVM pageViewModel)
                                {
                                    pageViewModel?.Connectivity_ConnectivityChanged(sender, e, false, false);
                                }
                            }
                        }
                    }
                }
                // Modal pages are visited only when CheckModalStak returns true for the current
                // application. Among modals, only TormeLio (through its current page) and
                // SalesSignupEditPage are notified, each with (true, false), and any other modal
                // is skipped.
                if (AppExtensions.CheckModalStak(Prism.PrismApplicationBase.Current))
                {
                    foreach (var page in Prism.PrismApplicationBase.Current.MainPage.Navigation.ModalStack)
                    {
                        if(page is Views.TormeLio.TormeLio tormeLio)
                        {
                            if (tormeLio?.CurrentPage?.BindingContext is BaseConnectedVM viewModel)
                            {
                                viewModel?.Connectivity_ConnectivityChanged(sender, e, true, false);
                            }
                        }
                        else if (page is Views.SalesRep.SalesSignupEditPage salesSignupEditPage)
                        {
                            if (salesSignupEditPage?.BindingContext is BaseConnectedVM viewModel)
                            {
                                viewModel?.Connectivity_ConnectivityChanged(sender, e, true, false);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                var crashesService = new CrashesService();
                crashesService.LogError(ex, Settings.Username ?? string.Empty, "PRINORATabbedPage", "Connectivity_ConnectivityChanged");
            }
        }
    }

    public static class RefreshPageExtensions
    {
        /// <summary>
        /// Refreshes the top page of the given tab's navigation stack. For a specific tab this goes
        /// through GetNavigationPage and so through SetSelectedTab. If the page's view model is not
        /// a BaseConnectedVM, nothing happens.
        /// </summary>
        public static void RefreshCurrentPage(PRINORATabs prinoraTab = PRINORATabs.CurrentTab)
        {
            var navPage = Prism.PrismApplicationBase.Current?.MainPage?.GetNavigationPage(prinoraTab);
            var pageVM = (navPage?.CurrentPage)?.BindingContext as BaseConnectedVM;

            if (pageVM != null)
            {
                // The refresh is only queued on the main thread, so this method returns before
                // OnRefreshItemListing runs and callers cannot await it.
                Device.BeginInvokeOnMainThread(async () => await pageVM.OnRefreshItemListing());
            }
        }

        /// <summary>
        /// Same as RefreshCurrentPage, but it targets the tab's root page instead of its top page,
        /// so the listing at the bottom of the stack is refreshed even while other pages are pushed
        /// above it.
        /// </summary>
        public static void RefreshRootPage(PRINORATabs prinoraTab)
        {
            var page = Prism.PrismApplicationBase.Current?.MainPage?.GetTabRootPage(prinoraTab);
            var pageVM = page?.BindingContext as BaseConnectedVM;
            if (pageVM != null)
            {
                Device.BeginInvokeOnMainThread(async () => await pageVM.OnRefreshItemListing());
            }
        }
    }

    public static class ResponseExtensions
    {
        /// <summary>
        /// True only when both the response and its Data are non-null. An empty Data collection
        /// still counts as present.
        /// </summary>
        public static bool DataIsNotNull<T>(this Application app, ReturnItem<T> Response)
        {
            try
            {
                if (Response?.Data != null)
                {
                    return true;
                }
            }
            catch (Exception) { }
            return false;
        }

        /// <summary>
        /// Returns false (no error) for status 200 or 422 and true for everything else. For
        /// example, 401 hands ErrorList to the logout check and returns true, while 422 returns
        /// false without looking at ErrorList. A null response falls through to true.
        /// </summary>
        public static bool CheckStatusCode<T>(this Prism.PrismApplicationBase app, ReturnItem<T> response)
        {
            try
            {
                if (response?.StatusCode != null)
                {
                    if (response.StatusCode == 200 ||
                       response.StatusCode == 422)
                    {
                        return false;
                    }
                    // ErrorList is started but not awaited, so true is returned before any logout
                    // page is scheduled.
                    ErrorList(response.ErrorList);
                    return true;
                }
            }
            catch (Exception) { }
            return true;
        }

        /// <summary>
        /// Each entry equal to one of the four session codes triggers RunLogOutTask, and other
        /// codes are ignored. The loop does not stop after a match, so a list holding two such
        /// codes schedules two logout pushes.
        /// </summary>
        static async Task ErrorList(System.Collections.Generic.List<string> list)
        {
            try
            {
                if (list != null)
                {
                    foreach (var err in list)
                    {
                        switch (err)
                        {
                            case "NST_INVALID":
                                await RunLogOutTask(err);
                                break;
                            case "TOKEN_INVALID":
                                await RunLogOutTask(err);
                                break;
                            case "TOKEN_EXPIRED":
                                await RunLogOutTask(err);
                                break;
                            case "CUSTOMERID_INVALID":
                                await RunLogOutTask(err);
                                break;
                        }
                    }
                }
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Queues a new LogOutPage as a modal on the selected tab's NavigationPage. It finishes as
        /// soon as the push is queued and does nothing if no NavigationPage is found.
        /// </summary>
        static async Task RunLogOutTask(string err)
        {
            try
            {
                var basePage = Prism.PrismApplicationBase.Current?.MainPage?.GetNavigationPage(PRINORATabs.CurrentTab);
                if (basePage != null)
                {
                    Device.BeginInvokeOnMainThread(async () => await basePage.Navigation?.PushModalAsync(new Views.Account.LogOutPage()));
                }
            }
            catch (Exception) { }
        }
    }

    public static class UpdateDeviceInfo
    {
        /// <summary>
        /// Pushes the page without animation onto a fresh TormeLio and returns the TormeLio so that
        /// it can be shown modally. The push task is not awaited.
        /// </summary>
        static Page InTormeLio(Page page)
        {
            var tormeLio = new Views.TormeLio.TormeLio();
            tormeLio.PushAsync(page, false);
            return tormeLio;
        }

        /// <summary>
        /// Sends the app id, device info and notification token of the customer; generates a new app id if none is set;
        /// </summary>
        public static async Task UpdateCustomerDevice(IDataServices dataService = null, bool prod = false)
        {
            // Guests send nothing and never get an app id here.
            if (!Settings.IsGuest)
            {
                // Both the notification token and the app id are required to send anything. When
                // only the app id is missing, one is generated and stored but not sent until a
                // later call, and when only the token is missing nothing happens.
                if (!string.IsNullOrWhiteSpace(Settings.NotificationToken) && !string.IsNullOrWhiteSpace(Settings.AppId))
                {
                    try
                    {
                        var info = new System.Collections.Generic.Dictionary<string, string>
                        {
                            { "Id", Settings.AppId },
                            { "Model", Settings.Model },
                            { "Manufacturer", DeviceInfo.Manufacturer },
                            { "OSVersion", DeviceInfo.VersionString },
                            { "Platform",  DeviceInfo.Platform.ToString() },
                            { "DeviceType", DeviceInfo.Idiom.ToString() },
                            { "AppVersion", AppInfo.VersionString },
                            { "AppBuild", AppInfo.BuildString },
                            { "NotificationToken", Settings.NotificationToken }
                        };

                        // With prod true a dataService must be passed, because the default null
                        // ends in the general catch below and is only logged. With prod false,
                        // MockDataStore receives the data.
                        if (prod)
                            await dataService.UpdateCustomerDevice(Settings.NST, Settings.Token, info);
                        else
                        {
                            var mds = new Services.MockDataStore();
                            await mds.UpdateCustomerDevice(Settings.NST, Settings.Token, info);
                        }
                    }
                    catch (Exceptions.NoConnectivityException exNC)
                    {
                        var crashesService = new CrashesService();
                        crashesService.LogError(exNC, Settings.Username ?? string.Empty, "UpdateDeviceInfo", "UpdateCustomerDevice");
                    }
                    catch (Exceptions.EmptyResultException exER)
                    {
                        var crashesService = new CrashesService();
                        crashesService.LogError(exER, Settings.Username ?? string.Empty, "UpdateDeviceInfo", "UpdateCustomerDevice");
                    }
                    catch (Exception ex)
                    {
                        var crashesService = new CrashesService();
                        crashesService.LogError(ex, Settings.Username ?? string.Empty, "UpdateDeviceInfo", "UpdateCustomerDevice");
                    }
                }
                else if (string.IsNullOrWhiteSpace(Settings.AppId))
                {
                    // The generated id is persisted in Settings, so later calls take the sending
                    // branch once a notification token also exists.
                    Settings.AppId = Plugin.DeviceInfo.CrossDeviceInfo.Current.GenerateAppId(true);
                }
            }
        }

        /// <summary>
        /// Sends device info and checks the response for an app lock, a forced update or an optional update, showing the lock page when needed;
        /// </summary>
        public static async Task ChkForUpdates(IDataServices dataService = null, bool prod = false)
        {
            try
            {
                // Unlike UpdateCustomerDevice, this payload carries no app id or notification
                // token, so it is sent for guests too.
                var info = new System.Collections.Generic.Dictionary<string, string>
                {
                    { "Model", Settings.Model },
                    { "Manufacturer", DeviceInfo.Manufacturer },
                    { "OSVersion", DeviceInfo.VersionString },
                    { "Platform",  DeviceInfo.Platform.ToString() },
                    { "DeviceType", DeviceInfo.Idiom.ToString() },
                    { "AppVersion", AppInfo.VersionString },
                    { "AppBuild", AppInfo.BuildString }
                };

                ReturnItem<Update> resp;

                if (prod)
                    resp = await dataService.CheckForUpdates(Settings.NST, Settings.Token, info);
                else
                {
                    var mds = new Services.MockDataStore();
                    resp = await mds.CheckForUpdates(Settings.NST, Settings.Token, info);
                }

                // The response is acted on only when Data is non-null and the status is 200. Only
                // Data[0] is read, so an empty list throws, and the exception is logged by the
                // general catch.
                if (Prism.PrismApplicationBase.Current.DataIsNotNull(resp))
                {
                    if (resp.StatusCode == 200)
                    {
                        // Guests and blank customer statuses both store "Not Available".
                        if (!string.IsNullOrWhiteSpace(resp.CustomerStatus) && !Settings.IsGuest)
                        {
                            Settings.Status = resp.CustomerStatus;
                        }
                        else
                        {
                            Settings.Status = "Not Available";
                        }

                        // Checks run in order of precedence: a lock first, then a forced update,
                        // then an optional update. Each of these returns after handling, so at
                        // most one lock page is pushed per call.
                        if (resp.Data[0].AppLocked)
                        {
                            if (AppExtensions.CheckModalStak(Prism.PrismApplicationBase.Current))
                            {
                                // If the bottom modal is a TormeLio showing a LockPage of the same
                                // ViewType, the method returns so that the page is not stacked
                                // twice. A LockPage of another type is popped. The check reads
                                // index 0 while PopModalAsync removes the top modal, and these are
                                // the same page only when one modal is open.
                                if (Application.Current.MainPage.Navigation.ModalStack[0] is Views.TormeLio.TormeLio prinoraModalNavPage &&
                                    prinoraModalNavPage.CurrentPage is Views.Lock.LockPage)
                                {
                                    // If this view model is not a LockPageViewModel or its
                                    // ViewType is blank, nothing is popped and the new lock page
                                    // is pushed on top.
                                    if (prinoraModalNavPage.CurrentPage.BindingContext is LockPageViewModel viewModel &&
                                    !string.IsNullOrWhiteSpace(viewModel.ViewType))
                                    {
                                        if (viewModel.ViewType.Equals("AppLocked"))
                                        {
                                            return;
                                        }
                                        else
                                        {
                                            await Application.Current.MainPage.Navigation.PopModalAsync();
                                        }
                                    }
                                }
                                else
                                    await Application.Current.MainPage.Navigation.PopModalAsync();
                            }
                            await Application.Current.MainPage.Navigation.PushModalAsync(
                                InTormeLio(new Views.Lock.LockPage("AppLocked", resp.Data[0].AppLockedTitle, resp.Data[0].AppLockedMsg, false, false)));
                            return;
                        }

                        if (resp.Data[0].AppUpdateAvailable)
                        {
                            if (resp.Data[0].AppForceUpdate)
                            {
                                if (AppExtensions.CheckModalStak(Prism.PrismApplicationBase.Current))
                                {
                                    if (Application.Current.MainPage.Navigation.ModalStack[0] is Views.TormeLio.TormeLio prinoraModalNavPage &&
                                        prinoraModalNavPage.CurrentPage is Views.Lock.LockPage)
                                    {
                                        if (prinoraModalNavPage.CurrentPage.BindingContext is LockPageViewModel viewModel &&
                                        !string.IsNullOrWhiteSpace(viewModel.ViewType))
                                        {
                                            if (viewModel.ViewType.Equals("AppForceUpdate"))
                                            {
                                                return;
                                            }
                                            else
                                            {
                                                await Application.Current.MainPage.Navigation.PopModalAsync();
                                            }
                                        }
                                    }
                                    else
                                        await Application.Current.MainPage.Navigation.PopModalAsync();
                                }

                                // Inside the forced branch !AppForceUpdate is always false,
                                // whereas the optional branch below always passes true for the
                                // same argument.
                                await Application.Current.MainPage.Navigation.PushModalAsync(
                                    InTormeLio(new Views.Lock.LockPage("AppForceUpdate", resp.Data[0].AppUpdateTitle, resp.Data[0].AppUpdateMsg, true, !resp.Data[0].AppForceUpdate)));
                                return;
                            }

                            // Optional update uses the same replace-or-keep logic as above, keyed
                            // on "AppOptionalUpdate".
                            if (AppExtensions.CheckModalStak(Prism.PrismApplicationBase.Current))
                            {
                                if (Application.Current.MainPage.Navigation.ModalStack[0] is Views.TormeLio.TormeLio prinoraModalNavPage &&
                                    prinoraModalNavPage.CurrentPage is Views.Lock.LockPage)
                                {
                                    if (prinoraModalNavPage.CurrentPage.BindingContext is LockPageViewModel viewModel &&
                                    !string.IsNullOrWhiteSpace(viewModel.ViewType))
                                    {
                                        if (viewModel.ViewType.Equals("AppOptionalUpdate"))
                                        {
                                            return;
                                        }
                                        else
                                        {
                                            await Application.Current.MainPage.Navigation.PopModalAsync();
                                        }
                                    }
                                }
                                else
                                    await Application.Current.MainPage.Navigation.PopModalAsync();
                            }

                            await Application.Current.MainPage.Navigation.PushModalAsync(
                                InTormeLio(new Views.Lock.LockPage("AppOptionalUpdate", resp.Data[0].AppUpdateTitle, resp.Data[0].AppUpdateMsg, true, !resp.Data[0].AppForceUpdate)));
                            return;
                        }

                        // With no lock and no update pending, a LockPage left in a bottom TormeLio
                        // from an earlier response is removed. Other modals stay.
                        if (AppExtensions.CheckModalStak(Prism.PrismApplicationBase.Current))
                        {
                            if (Application.Current.MainPage.Navigation.ModalStack[0] is Views.TormeLio.TormeLio prinoraModalNavPage)
                            {
                                if (prinoraModalNavPage.CurrentPage is Views.Lock.LockPage)
                                {
                                    await Application.Current.MainPage.Navigation.PopModalAsync();
                                }
                            }
                        }

                        // Guests stop before the customer status check.
                        if (Settings.IsGuest)
                            return;

                        // CheckCustomerStatus is awaited first, and the modal stack is checked
                        // only when it returns true. A bottom TormeLio showing PaymentPage or
                        // ContactUsModal is then popped, and other modals stay.
                        if (await Extensions.CustomerStatusExtensions.CheckCustomerStatus(resp.CustomerStatus) &&
                            AppExtensions.CheckModalStak(Prism.PrismApplicationBase.Current))
                        {
                            if (Application.Current.MainPage.Navigation.ModalStack[0] is Views.TormeLio.TormeLio prinoraModalNavPage)
                            {
                                if (prinoraModalNavPage.CurrentPage is Views.Checkout.PaymentPage
                                    || prinoraModalNavPage.CurrentPage is Views.About.ContactUsModal
                                    )
                                {
                                    await Application.Current.MainPage.Navigation.PopModalAsync();
                                }
                            }
                        }
                    }
                }
            }
            catch (Exceptions.NoConnectivityException exNC)
            {
                // All three handlers log the same way; connectivity and empty-result failures
                // differ only in the exception type passed to LogError.
                var crashesService = new CrashesService();
                crashesService.LogError(exNC, Settings.Username ?? string.Empty, "UpdateDeviceInfo", "ChkForUpdates");
            }
            catch (Exceptions.EmptyResultException exER)
            {
                var crashesService = new CrashesService();
                crashesService.LogError(exER, Settings.Username ?? string.Empty, "UpdateDeviceInfo", "ChkForUpdates");
            }
            catch (Exception ex)
            {
                var crashesService = new CrashesService();
                crashesService.LogError(ex, Settings.Username ?? string.Empty, "UpdateDeviceInfo", "ChkForUpdates");
            }
        }
    }
}
