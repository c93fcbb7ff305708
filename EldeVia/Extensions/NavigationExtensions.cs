/*
 * Turns a URL or a server-supplied NavigationParam into navigation inside a tabbed Prism and
 * Xamarin.Forms shell. CheckNavigation asks the data service to resolve a URL and passes the first
 * result to Navigate. Navigate switches on the page key and hands off to a helper, which resets a
 * tab to its root, pushes a page on a tab's stack, or opens a modal under the "TormeLio/" prefix.
 * The helpers find a tab with GetNavigationPage, take the view model bound to one of its pages and
 * call that view model's _navigationService, posting UI work to the main thread. Guest, sales rep
 * and customer status settings choose the routes, and only CheckNavigation logs failures while the
 * other methods absorb them.
 */
using System;
using System.Threading.Tasks;
using EldeVia.Models;
using Prism.Navigation;
using Xamarin.Forms;
using EldeVia.ViewModels;
using EldeVia.Services.Api;
using EldeVia.Services.Crashes;
using Prism;
using System.Net;
using System.Collections.Generic;
using EldeVia.Views.TormeLio;
using EldeVia.Exceptions;
using EldeVia.Services;
using EldeVia.Views.Checkout;
using EldeVia.Views.About;
using EldeVia.Views.Lock;
using Xamarin.Essentials;
using System.Linq;
using Rg.Plugins.Popup.Extensions;
using EldeVia.Views.Shopping;
using EldeVia.Views.Cart;
using EldeVia.Views.Home;
using EldeVia.Views.Alerts;
using Prism.Common;

namespace EldeVia.Extensions
{
    /// <summary>
    /// Stateless static class: every method reads what it needs from PrismApplicationBase.Current,
    /// Settings and the live page stacks, so results depend on what is on screen when a call runs.
    /// </summary>
    public static class NavigationExtensions
    {
        /// <summary>
        /// Extension on a URL string: resolves it through GetNavigation into a NavigationParam and
        /// passes the first result to Navigate. external and navigationService are passed through
        /// unchanged. When no dataServices is given, a new MockDataStore serves the lookup instead.
        /// </summary>
        public static async Task CheckNavigation(this string Url, IDataServices dataServices = null, INavigationService navigationService = null, bool external = true)
        {
            // Null, blank or any URL containing "about:blank" is ignored with no lookup and no
            // log, so "about:blank#top" returns at once.
            if (!string.IsNullOrWhiteSpace(Url) && !Url.Contains("about:blank"))
            {
                try
                {
                    // The lookup receives the URL under the single key "url", along with the
                    // stored Settings.NST and Settings.Token.
                    var paramMessage = new Dictionary<string, string>()
                    {
                        { "url", Url },
                    };

                    ReturnItem<NavigationParam> navItem = null;
                    // Both branches make the same call; only the service instance differs.
                    if (dataServices != null)
                        navItem = await dataServices.GetNavigation(Settings.NST, Settings.Token, paramMessage);
                    else
                    {
                        dataServices = new MockDataStore();
                        navItem = await dataServices.GetNavigation(Settings.NST, Settings.Token, paramMessage);
                    }

                    // Navigation happens only when DataIsNotNull accepts the reply and the status
                    // is exactly 200. Any other code, for example 500, ends the call quietly. Only
                    // Data[0] is used, so any further entries in the reply are ignored.
                    if (PrismApplicationBase.Current.DataIsNotNull(navItem) && navItem.StatusCode == (int)HttpStatusCode.OK)
                    {
                        await Navigate(navItem.Data[0], external, navItem.CustomerStatus, navigationService);
                    }
                }
                catch (NoConnectivityException ex)
                {
                    // The failure is logged with the current username, or an empty string when
                    // none is stored, under the labels "MyPageViewModel" and "CheckNavigation".
                    CrashesService crashesService = new CrashesService();
                    crashesService.LogError(ex, Settings.Username ?? string.Empty, "MyPageViewModel", "CheckNavigation");
                }
                catch (EmptyResultException ex)
                {
                    // An empty result is logged the same way as a connectivity failure.
                    CrashesService crashesService = new CrashesService();
                    crashesService.LogError(ex, Settings.Username ?? string.Empty, "MyPageViewModel", "CheckNavigation");
                }
                catch (Exception ex)
                {
                    // Any other exception is logged with the same labels, so the log entries
                    // differ only in the exception itself.
                    CrashesService crashesService = new CrashesService();
                    crashesService.LogError(ex, Settings.Username ?? string.Empty, "MyPageViewModel", "CheckNavigation");
                }
            }
        }

        #region navigate
        /// <summary>
        /// Routes by navigationParam.Page. A null navigationParam leaves page null, which matches
        /// no case and falls to default. Ref is a nullable id used for items, categories, orders
        /// and surveys, Url feeds web views and surveys, and status is compared only in the payment
        /// case. The outer catch absorbs any exception, so callers never learn whether navigation
        /// happened. Many branches only post work to the main thread, so the returned task can
        /// finish before anything appears.
        /// </summary>
        public static async Task Navigate(this NavigationParam navigationParam, bool external = true, string status = "", INavigationService navigationService = null)
        {
            var page = navigationParam?.Page;
            var _id = navigationParam?.Ref;
            var Url = navigationParam?.Url;
            try
            {
                switch (page)
                {
                    // Item details has three routes. A supplied navigationService pushes the page
                    // on its own stack. Otherwise, when external is set, the Shop tab is reset and
                    // pushes the page. Otherwise the page showing in the current tab must itself
                    // be bound to an ItemDetailsPageViewModel, whose service pushes the new page.
                    // Without a Ref nothing opens.
                    case PageKeys.ItemDetailsPage:
                        try
                        {
                            if (_id.HasValue)
                            {
                                if (navigationService != null)
                                {
                                    // Posted and not awaited, so Navigate returns before the push
                                    // runs. The null third argument leaves the modal choice to
                                    // Prism, and false turns off the animation.
                                    Device.BeginInvokeOnMainThread(async () => {
                                        await navigationService.NavigateAsync(page, new NavigationParameters
                                            {
                                                { ScreensNavigationParameters.SelecteId, _id },
                                            }, null, false);
                                    });
                                }
                                else if (external)
                                {
                                    await NavigateViaShopTab(page, _id.Value);
                                }
                                else
                                {
                                    // When the visible page's view model is not an
                                    // ItemDetailsPageViewModel, the awaited value is null. The
                                    // exception this raises ends in the empty handler below, and
                                    // nothing opens.
                                    var currentTab = PrismApplicationBase.Current?.MainPage?.GetNavigationPage(PRINORATabs.CurrentTab);
                                    if (currentTab != null)
                                    {
                                        var viewModel = currentTab.CurrentPage?.BindingContext as ItemDetailsPageViewModel;
                                        await viewModel?._navigationService?.NavigateAsync(page, new NavigationParameters
                                        {
                                            { ScreensNavigationParameters.SelecteId, _id },
                                        }, null, false);
                                    }
                                }
                            }
                        }
                        catch (Exception e)
                        {
                        }
                        break;

                    // Guests never reach the cart; other users get the Cart tab popped to its root
                    // and its page sent the Scroll message.
                    case PageKeys.CartPage:
                        if (Settings.IsGuest)
                            break;
                        await NavigateToCartTab();
                        break;

                    // With a Ref, the category opens on the supplied service or, after a reset, on
                    // the Shop tab's root view model. Without a Ref, the Shop tab is only reset.
                    // Unlike item details, this case does not consult the external flag.
                    case PageKeys.CategoryItemListing:
                        if (_id.HasValue)
                        {
                            if (navigationService != null)
                            {
                                Device.BeginInvokeOnMainThread(async () => {
                                    await navigationService.NavigateAsync(page, new NavigationParameters
                                        {
                                            { ScreensNavigationParameters.SelecteId, _id },
                                        }, null, false);
                                });
                            }
                            else
                            {
                                await NavigateViaShopTab(page, _id.Value);
                            }
                        }
                        else
                        {
                            await NavigateToShopTab();
                        }
                        break;

                    case PageKeys.HomePage:
                        await NavigateToHomeTab();
                        break;

                    // The contact page is pushed in the More tab for everyone, guests included,
                    // while the modal variant below is skipped for guests.
                    case PageKeys.ContactUsPage:
                        await NavigateViaMyTab(page);
                        break;

                    case PageKeys.ContactUsModal:
                        if (Settings.IsGuest)
                            break;
                        OpenModalPage(PageKeys.ContactUsModal, null, null);
                        break;

                    // This and the following More-tab cases share one rule. Guests are dropped
                    // without feedback, and signed-in users get the page pushed after the More tab
                    // is popped to its root.
                    case PageKeys.ChangeYourPasswordPage:
                        if (Settings.IsGuest)
                            break;
                        await NavigateViaMyTab(page);
                        break;

                    case PageKeys.CustomerInfoPage:
                        if (Settings.IsGuest)
                            break;
                        await NavigateViaMyTab(page);
                        break;

                    case PageKeys.ManageSkipsPage:
                        if (Settings.IsGuest)
                            break;
                        await NavigateViaMyTab(page);
                        break;

                    case PageKeys.OrderDetailsPage:
                        if (Settings.IsGuest)
                            break;
                        // The order page receives an OrderHistory whose Id is the Ref, or 0 when
                        // Ref is null. For example, Ref 1234 gives Id 1234, and a missing Ref
                        // gives Id 0.
                        await NavigateViaMyTab(page, new NavigationParameters { { "OrderHistory", new OrderHistory { Id = _id ?? 0 } } });
                        break;

                    case PageKeys.RAFPage:
                        if (Settings.IsGuest)
                            break;
                        await NavigateViaMyTab(page);
                        break;

                    case PageKeys.AlertsPage:
                        if (Settings.IsGuest)
                            break;
                        await NavigateToAlertsTab();
                        break;

                    // Non-guests are routed by customer status. "Active-Active" or "Active-CC
                    // Resubmit" push PaymentPage in the More tab. Any other value, such as
                    // "Inactive" or an empty string, opens the same page modally. The comparison
                    // is exact and case-sensitive.
                    case PageKeys.PaymentPage:
                        if (Settings.IsGuest)
                            break;

                        if (!string.IsNullOrWhiteSpace(status) && (status.Equals("Active-Active") || status.Equals("Active-CC Resubmit")))
                            await NavigateViaMyTab(page);
                        else
                            OpenModalPage(PageKeys.PaymentPage, null, null);

                        break;

                    // The modal key always opens PaymentPage modally for non-guests, whatever the
                    // status.
                    case PageKeys.PaymentPageModal:
                        if (Settings.IsGuest)
                            break;

                        OpenModalPage(PageKeys.PaymentPage, null, null);
                        break;

                    case PageKeys.ShoppingPage:
                        await NavigateToShopTab();
                        break;

                    // External websites are not handed to the system browser: the in-app
                    // WebViewPage opens modally with Url under the "Link" key.
                    case PageKeys.ExternalWebsite:
                        OpenModalPage(PageKeys.WebViewPage, "Link", Url);
                        break;

                    // The sales rep check comes first, so a user flagged as both sales rep and
                    // guest gets SRRegisterPage. A signed-in customer who is not a sales rep is
                    // sent to Home. The ZipcodePage case below applies the same rule.
                    case PageKeys.RegisterPage:
                        if (Settings.IsSalesRep)
                            OpenModalNavPage(PageKeys.SRRegisterPage, null, null);
                        else if (Settings.IsGuest)
                            OpenModalNavPage(PageKeys.ZipcodePage, null, null);
                        else
                            await NavigateToHomeTab();
                        break;

                    case PageKeys.ZipcodePage:
                        if (Settings.IsSalesRep)
                            OpenModalNavPage(PageKeys.SRRegisterPage, null, null);
                        else if (Settings.IsGuest)
                            OpenModalNavPage(PageKeys.ZipcodePage, null, null);
                        else
                            await NavigateToHomeTab();
                        break;

                    // Guests get the login modal; anyone already signed in is returned to the Home
                    // tab root.
                    case PageKeys.LoginPage:
                        if (Settings.IsGuest)
                        {
                            OpenModalPage(PageKeys.LoginPage, null, null);
                        }
                        else
                            await NavigateToHomeTab();
                        break;

                    // Guests get the forgot-password modal; signed-in users are pushed to
                    // "LoginOptionsPage" in the More tab instead.
                    case PageKeys.ForgotPasswordPage:
                        if (Settings.IsGuest)
                        {
                            OpenModalPage(PageKeys.ForgotPasswordPage, null, null);
                        }
                        else
                            await NavigateViaMyTab("LoginOptionsPage");
                        break;

                    // The whole NavigationParam is passed on under
                    // ScreensNavigationParameters.NavigationParameters, so the reset flow can read
                    // fields such as TokenExpiredMessage. Guest status is not checked here.
                    case PageKeys.ResetPasswordPage:
                        await OpenResetPassModalPage(PageKeys.ResetPasswordPage, ScreensNavigationParameters.NavigationParameters, navigationParam);
                        break;

                    // Opens modally for every user, with no guest or sales rep check.
                    case PageKeys.SalesSignupEditPage:
                        OpenModalPage(PageKeys.SalesSignupEditPage, null, null);
                        break;

                    // Guests are shown the login modal instead of the survey. Signed-in users get
                    // SurveyPg pushed on the Alerts tab after a reset. With a Ref it is passed as
                    // "npId"; without one, the stored Settings.RemotePushN is passed as "np". Url
                    // travels as "url" in both cases.
                    case PageKeys.SurveyPg:
                        if (Settings.IsGuest)
                        {
                            OpenModalPage(PageKeys.LoginPage, null, null);
                        }
                        else
                        {
                            if (_id.HasValue)
                            {
                                await NavigateViaAlertTab(PageKeys.SurveyPg,
                                                          new NavigationParameters()
                                                          {
                                                              { "npId", _id },
                                                              { "url", Url },
                                                          });

                            }
                            else
                                await NavigateViaAlertTab(PageKeys.SurveyPg, new NavigationParameters() {
                                    { "np", Settings.RemotePushN },
                                    { "url", Url }});
                        }

                        break;

                    // This literal key is handled exactly like SurveyPg and opens the same
                    // SurveyPg page.
                    case "Survey-DeliveryQSPage":
                        if (Settings.IsGuest)
                        {
                            OpenModalPage(PageKeys.LoginPage, null, null);
                        }
                        else
                        {
                            if (_id.HasValue)
                            {
                                await NavigateViaAlertTab(PageKeys.SurveyPg,
                                                          new NavigationParameters()
                                                          {
                                                              { "npId", _id },
                                                              { "url", Url },
                                                          });

                            }
                            else
                                await NavigateViaAlertTab(PageKeys.SurveyPg, new NavigationParameters() {
                                    { "np", Settings.RemotePushN },
                                    { "url", Url }});
                        }

                        break;

                    // Guests see the modal web view. Signed-in users go through OpenAlertDescPage,
                    // which is async void and not awaited, so Navigate may return before it
                    // finishes.
                    case PageKeys.WebViewPage:
                        if (Settings.IsGuest)
                            OpenModalPage(PageKeys.WebViewPage, "Link", Url);
                        else
                            OpenAlertDescPage(PageKeys.AlertsDetailsPage, "Link", Url, navigationService);
                        break;
                    // Blog posts follow the same guest and signed-in split as WebViewPage.
                    case PageKeys.BlogPostPage:
                        {
                            if (Settings.IsGuest)
                            {
                                OpenModalPage(PageKeys.WebViewPage, "Link", Url);
                            }
                            else
                            {
                                OpenAlertDescPage(PageKeys.AlertsDetailsPage, "Link", Url, navigationService);
                            }
                            break;
                        }

                    // Page keys not listed above do nothing.
                    default:
                        break;
                }
            }
            catch
            {

            }
        }
        #endregion

        #region ResetPassword Modal Page
        /// <summary>
        /// Opens the password-reset flow as a modal from the Shop tab's root. Before that, only the
        /// top modal is popped; PopModalToRoot is the helper that clears them all. With np null the
        /// pop still happens but nothing opens. When np carries a TokenExpiredMessage,
        /// ForgotPasswordPage opens instead of page, with the same parameters.
        /// </summary>
        public static async Task OpenResetPassModalPage(string page, string paramType, NavigationParam np)
        {
            try
            {
                /// Dismiss other Modals first.
                if (PrismApplicationBase.Current.MainPage != null)
                {
                    if (PrismApplicationBase.Current.CheckModalStak())
                    {
                        await PrismApplicationBase.Current.MainPage.Navigation.PopModalAsync();
                    }

                    if (np != null)
                    {
                        // The Shop tab is used whichever tab is on screen, and its root view model
                        // is taken as a ShoppingPageViewModel.
                        var currentTab = PrismApplicationBase.Current.MainPage.GetNavigationPage(PRINORATabs.ShopTab);
                        if (currentTab != null)
                        {
                            if (currentTab.Navigation?.NavigationStack != null && currentTab.Navigation.NavigationStack.Count > 0)
                            {
                                var basePageViewModel = currentTab.Navigation.NavigationStack[0].BindingContext as ShoppingPageViewModel;

                                // task navigation
                                if (string.IsNullOrWhiteSpace(np.TokenExpiredMessage))
                                {
                                    // The Shop tab is popped to its root without animation first.
                                    // ContinueWith here runs on the default scheduler, so the push
                                    // is posted back to the main thread. The awaited task ends
                                    // once the post is queued, not when the modal is shown; the
                                    // push is modal and animated.
                                    await currentTab.Navigation.PopToRootAsync(false).ContinueWith(t => {
                                        Device.BeginInvokeOnMainThread(async () => {
                                            await basePageViewModel?._navigationService?.NavigateAsync("TormeLio/" + page, new NavigationParameters
                                    {
                                        { paramType, np },
                                    }, true, true);
                                        });
                                    });
                                }
                                else // Open Modal Page
                                {
                                    await currentTab.Navigation.PopToRootAsync(false).ContinueWith(t => {
                                        Device.BeginInvokeOnMainThread(async () => {
                                            // On the expired-token branch the page argument is not
                                            // used; ForgotPasswordPage receives the same
                                            // NavigationParam.
                                            await basePageViewModel?._navigationService?.NavigateAsync("TormeLio/" + PageKeys.ForgotPasswordPage, new NavigationParameters
                                    {
                                        { paramType, np },
                                    }, true, true);
                                        });
                                    });
                                }
                            }
                        }
                    }
                }
            }
            catch
            {
            }
        }
        #endregion

        #region Open Modal Page
        /// <summary>
        /// Opens page modally under the "TormeLio/" prefix from the current tab's root view model.
        /// A showing TormeLio modal whose current page is PaymentPage, ContactUsModal or LockPage
        /// makes the call return with nothing opened, so those screens are not replaced. Any other
        /// TormeLio modal is popped first. With an empty paramType no parameters are sent;
        /// otherwise the single pair paramType to param is sent. All UI work is posted, so the
        /// method returns before anything changes on screen.
        /// </summary>
        public static void OpenModalPage(string page, string paramType, string param)
        {
            try
            {
                if (PrismApplicationBase.Current.CheckModalStak())
                {
                    // Only the first modal in ModalStack is inspected. If it is not a TormeLio, it
                    // is neither popped nor protected, and the new modal is pushed over it.
                    if (PrismApplicationBase.Current.MainPage.Navigation.ModalStack[0] is TormeLio navigationPage)
                    {
                        if (navigationPage.CurrentPage is PaymentPage || navigationPage.CurrentPage is ContactUsModal || navigationPage.CurrentPage is LockPage)
                            return;

                        // The pop is queued before the push below, so it starts first on the main
                        // thread.
                        Device.BeginInvokeOnMainThread(async () => {
                            await PrismApplicationBase.Current?.MainPage?.Navigation?.PopModalAsync();
                        });
                    }
                }

                var currentTab = PrismApplicationBase.Current?.MainPage?.GetNavigationPage(PRINORATabs.CurrentTab);
                if (currentTab != null)
                {
                    if (currentTab.Navigation?.NavigationStack != null && currentTab.Navigation.NavigationStack.Count > 0)
                    {
                        // The root page at index 0 supplies the view model; any view model
                        // deriving from BaseViewModel works.
                        var basePageViewModel = currentTab.Navigation.NavigationStack[0].BindingContext as BaseViewModel;

                        // task navigation
                        if (string.IsNullOrWhiteSpace(paramType))
                        {
                            Device.BeginInvokeOnMainThread(async () => {
                                // the check above ran before this posted push: another caller may have opened the modal meanwhile
                                if (PrismApplicationBase.Current.CheckModalStak() && PrismApplicationBase.Current.MainPage.Navigation.ModalStack[0] is TormeLio shown &&
                                    (shown.CurrentPage is PaymentPage || shown.CurrentPage is ContactUsModal || shown.CurrentPage is LockPage))
                                    return;
                                await basePageViewModel?._navigationService?.NavigateAsync("TormeLio/" + page, null, true, true);
                            });
                        }
                        else
                        {
                            // Requests with a parameter, such as WebViewPage with its Link, are
                            // pushed without repeating the protected-page test that the
                            // parameterless branch makes.
                            Device.BeginInvokeOnMainThread(async () => {
                                await basePageViewModel?._navigationService?.NavigateAsync("TormeLio/" + page, new NavigationParameters
                                {
                                    { paramType, param },
                                }, true, true);
                            });
                        }
                    }
                }
            }
            catch
            {

            }
        }
        #endregion

        #region Open Alert Desc Page
        /// <summary>
        /// Shows alert details or a web link. It is async void, so callers cannot await it, and
        /// failures stay in its own catch. If the current tab already shows an AlertsDetailsPage,
        /// that page is reused. Otherwise a supplied navigationService navigates, and failing that
        /// the current tab's root view model pushes the page without a modal.
        /// </summary>
        public static async void OpenAlertDescPage(string page, string paramType, string param, INavigationService navigationService)
        {
            try
            {
                var currentTab = PrismApplicationBase.Current?.MainPage?.GetNavigationPage(PRINORATabs.CurrentTab);
                if (currentTab?.CurrentPage is AlertsDetailsPage)
                {
                    // task navigation
                    if (currentTab?.Navigation?.NavigationStack != null && currentTab?.Navigation.NavigationStack.Count > 0)
                    {
                        // The top of the stack (Count - 1) is read here, which is the
                        // AlertsDetailsPage just matched, unlike the other helpers that use the
                        // root page.
                        var basePageViewModel = currentTab.Navigation.NavigationStack[currentTab.Navigation.NavigationStack.Count - 1].BindingContext as AlertsDetailsPageViewModel;

                        // task navigation
                        if (basePageViewModel != null)
                        {
                            if (string.IsNullOrWhiteSpace(paramType))
                            {
                                Device.BeginInvokeOnMainThread(async () => {
                                    // Without a parameter, page is opened modally and animated
                                    // from the details page's own service.
                                    await basePageViewModel?._navigationService?.NavigateAsync(page, null, true, true);
                                });
                            }
                            else
                            {
                                // With a parameter, param goes to WebNavigate on the open details
                                // page instead of a second details page being stacked.
                                Device.BeginInvokeOnMainThread(() => {
                                    basePageViewModel.WebNavigate(param);
                                });
                            }
                        }
                    }
                }
                else if (navigationService != null)
                {
                    // This route is awaited directly rather than posted, and it always sends the
                    // single pair paramType to param.
                    await navigationService.NavigateAsync(page, new Prism.Navigation.NavigationParameters() { { paramType, param } });
                }
                else
                {
                    if (currentTab != null)
                    {
                        if (currentTab.Navigation?.NavigationStack != null && currentTab.Navigation.NavigationStack.Count > 0)
                        {
                            // basePageViewModel
                            var basePageViewModel = currentTab.Navigation.NavigationStack[0].BindingContext as BaseViewModel;

                            // task navigation
                            if (string.IsNullOrWhiteSpace(paramType))
                            {
                                // These pushes go on the current tab's stack (useModalNavigation
                                // false) with animation.
                                Device.BeginInvokeOnMainThread(async () => {
                                    await basePageViewModel?._navigationService?.NavigateAsync(page, null, false, true);
                                });
                            }
                            else
                            {
                                Device.BeginInvokeOnMainThread(async () => {
                                    await basePageViewModel?._navigationService?.NavigateAsync(page, new NavigationParameters
                                    {
                                        { paramType, param },
                                    }, false, true);
                                });
                            }
                        }
                    }
                }
            }
            catch
            {

            }
        }
        #endregion

        #region Open Modal Page w/ Nav
        /// <summary>
        /// Follows the same rules as OpenModalPage: protected pages block the call, another
        /// TormeLio modal is popped first, then "TormeLio/" + page is pushed modally. Navigate uses
        /// it for the sales rep register and zip code screens.
        /// </summary>
        public static void OpenModalNavPage(string page, string paramType, string param)
        {
            try
            {
                if (PrismApplicationBase.Current.CheckModalStak())
                {
                    if (PrismApplicationBase.Current.MainPage.Navigation.ModalStack[0] is TormeLio navigationPage)
                    {
                        if (navigationPage.CurrentPage is PaymentPage || navigationPage.CurrentPage is ContactUsModal || navigationPage.CurrentPage is LockPage)
                            return;

                        Device.BeginInvokeOnMainThread(async () => {
                            await PrismApplicationBase.Current.MainPage.Navigation.PopModalAsync();
                        });
                    }
                }

                var currentTab = PrismApplicationBase.Current?.MainPage?.GetNavigationPage(PRINORATabs.CurrentTab);
                if (currentTab != null)
                {
                    if (currentTab.Navigation?.NavigationStack != null && currentTab.Navigation.NavigationStack.Count > 0)
                    {
                        var basePageViewModel = currentTab.Navigation.NavigationStack[0].BindingContext as BaseViewModel;

                        // task navigation
                        if (string.IsNullOrWhiteSpace(paramType))
                        {
                            Device.BeginInvokeOnMainThread(async () => {
                                // The posted push does not re-test the modal stack.
                                await basePageViewModel?._navigationService?.NavigateAsync("TormeLio/" + page, null, true, true);
                            });
                        }
                        else
                        {
                            Device.BeginInvokeOnMainThread(async () => {
                                await basePageViewModel?._navigationService?.NavigateAsync("TormeLio/" + page, new NavigationParameters
                                {
                                    { paramType, param },
                                }, true, true);
                            });
                        }
                    }
                }
            }
            catch
            {

            }
        }
        #endregion

        #region Navigate via tab
        /// <summary>
        /// Pops the Home tab to its root without animation, then sends the Scroll action message
        /// with the HomePage as sender. Nothing happens if the tab is missing or its stack is
        /// empty, and any exception is absorbed.
        /// </summary>
        public static async Task NavigateToHomeTab()
        {
            try
            {
                var basePage = PrismApplicationBase.Current?.MainPage?.GetNavigationPage(PRINORATabs.HomeTab);
                if (basePage != null)
                {
                    if (basePage.CurrentPage?.Navigation?.NavigationStack != null && basePage.CurrentPage.Navigation.NavigationStack.Count > 0)
                    {
                        // The message is sent only after the pop has been awaited, and only when
                        // the root page really is a HomePage.
                        await basePage.Navigation?.PopToRootAsync(false);
                        var currentPage = basePage.RootPage as HomePage;
                        if (currentPage != null)
                            MessagingCenter.Send<object>(currentPage, Communication.UserControllActions.Scroll);
                    }
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// With a Url, opens it in another app through Xamarin.Essentials Launcher. Without one,
        /// resets the Home tab the same way NavigateToHomeTab does. A null np does nothing.
        /// </summary>
        public static async Task NavigateToExternalLink(NavigationParam np)
        {
            try
            {
                if (np != null)
                {
                    if (!string.IsNullOrWhiteSpace(np.Url))
                    {
                        try
                        {
                            // The Uri constructor throws UriFormatException for relative or
                            // malformed text such as "page/1", and the inner handler absorbs it.
                            Uri uri = new Uri(np.Url);
                            // When no app can open the URI, the call ends with nothing shown.
                            if (await Launcher.CanOpenAsync(uri))
                            {
                                await Launcher.OpenAsync(uri);
                            }
                        }
                        catch (Exception e)
                        {

                        }
                    }
                    else
                    {
                        var basePage = PrismApplicationBase.Current?.MainPage?.GetNavigationPage(PRINORATabs.HomeTab);
                        if (basePage != null)
                        {
                            if (basePage.CurrentPage?.Navigation?.NavigationStack != null && basePage.CurrentPage.Navigation.NavigationStack.Count > 0)
                            {
                                await basePage.Navigation?.PopToRootAsync(false);
                                var currentPage = basePage.RootPage as HomePage;
                                if (currentPage != null)
                                    MessagingCenter.Send<object>(currentPage, Communication.UserControllActions.Scroll);
                            }
                        }
                    }
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Resets the Shop tab and pushes Page with a model carrying id. For example,
        /// CategoryItemListing with id 42 sends TileItem{Id=42} under Category, while any other
        /// page, such as item details with 42, sends Item{ItemId=42} under SelectedItem. A null
        /// Page throws at Equals and is absorbed.
        /// </summary>
        public static async Task NavigateViaShopTab(string Page, int id)
        {
            try
            {
                NavigationPage basePage = PrismApplicationBase.Current?.MainPage?.GetNavigationPage(PRINORATabs.ShopTab);
                if (basePage != null)
                {
                    if (basePage.CurrentPage?.Navigation?.NavigationStack != null && basePage.CurrentPage.Navigation.NavigationStack.Count > 0)
                    {
                        // The root view model is read before the pop and stays usable, since
                        // PopToRootAsync keeps the root page.
                        var
                    basePageViewModel = basePage.Navigation.NavigationStack[0].BindingContext as ShoppingPageViewModel;

                        // task navigation
                        if (Page.Equals(PageKeys.CategoryItemListing))
                        {
                            var i = new TileItem() { Id = id };
                            // The push is posted from the continuation, so this await ends once it
                            // is queued, not once the page is shown.
                            await basePage.Navigation.PopToRootAsync(false).ContinueWith(t => {
                                Device.BeginInvokeOnMainThread(async () => {
                                    await basePageViewModel?._navigationService?.NavigateAsync(Page, new NavigationParameters
                                {
                                    { ScreensNavigationParameters.Category, i },
                                }, null, false);
                                });
                            });
                        }
                        else
                        {
                            var i = new Item() { ItemId = id };
                            await basePage.Navigation.PopToRootAsync(false).ContinueWith(t => {
                                Device.BeginInvokeOnMainThread(async () => {
                                    await basePageViewModel?._navigationService?.NavigateAsync(Page, new NavigationParameters
                                {
                                    { ScreensNavigationParameters.SelectedItem, i },
                                }, null, false);
                                });
                            });
                        }
                    }
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Pops the Shop tab to its root and sends Scroll with the ShoppingPage as sender when the
        /// root is one.
        /// </summary>
        public static async Task NavigateToShopTab()
        {
            try
            {
                var basePage = PrismApplicationBase.Current?.MainPage?.GetNavigationPage(PRINORATabs.ShopTab);
                if (basePage != null)
                {
                    if (basePage.CurrentPage?.Navigation?.NavigationStack != null && basePage.CurrentPage.Navigation.NavigationStack.Count > 0)
                    {
                        await basePage.Navigation?.PopToRootAsync(false);
                        var currentPage = basePage.RootPage as ShoppingPage;
                        if (currentPage != null)
                            MessagingCenter.Send<object>(currentPage, Communication.UserControllActions.Scroll);
                    }
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Same reset for the Cart tab, sending Scroll only when its root page is a CartPage.
        /// </summary>
        public static async Task NavigateToCartTab()
        {
            try
            {
                var basePage = PrismApplicationBase.Current?.MainPage.GetNavigationPage(PRINORATabs.CartTab);
                if (basePage != null)
                {
                    if (basePage.CurrentPage?.Navigation?.NavigationStack != null && basePage.CurrentPage.Navigation.NavigationStack.Count > 0)
                    {
                        await basePage.Navigation?.PopToRootAsync(false);
                        var currentPage = basePage.RootPage as CartPage;
                        if (currentPage != null)
                            MessagingCenter.Send<object>(currentPage, Communication.UserControllActions.Scroll);
                    }
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Same reset for the Alerts tab, sending Scroll only when its root page is an AlertsPage.
        /// </summary>
        public static async Task NavigateToAlertsTab()
        {
            try
            {
                var basePage = PrismApplicationBase.Current?.MainPage?.GetNavigationPage(PRINORATabs.AlertTab);
                if (basePage != null)
                {
                    if (basePage.CurrentPage?.Navigation?.NavigationStack != null && basePage.CurrentPage.Navigation.NavigationStack.Count > 0)
                    {
                        await basePage.Navigation?.PopToRootAsync(false);
                        var currentPage = basePage.RootPage as AlertsPage;
                        if (currentPage != null)
                            MessagingCenter.Send<object>(currentPage, Communication.UserControllActions.Scroll);
                    }
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Pops the More tab to its root, then posts a push of Page from its root MyPageViewModel.
        /// A null np sends no parameters. The awaited task ends once the push is queued.
        /// </summary>
        public static async Task NavigateViaMyTab(string Page, NavigationParameters np = null)
        {
            try
            {
                var basePage = PrismApplicationBase.Current?.MainPage?.GetNavigationPage(PRINORATabs.MoreTab);
                if (basePage != null)
                {
                    if (basePage.CurrentPage?.Navigation?.NavigationStack != null && basePage.CurrentPage.Navigation.NavigationStack.Count > 0)
                    {
                        var
                    basePageViewModel = basePage.Navigation.NavigationStack[0].BindingContext as MyPageViewModel;

                        await basePage.Navigation.PopToRootAsync(false).ContinueWith(t => {
                            Device.BeginInvokeOnMainThread(async () => {
                                await basePageViewModel?._navigationService?.NavigateAsync(Page, np, null, false);
                            });
                        });
                    }
                }
            }
            catch
            {
            }
        }
        #endregion

        #region Navigate via tab with parameters
        /// <summary>
        /// Pops the Alerts tab to its root, then posts a push of Page with np from its root
        /// AlertsPageViewModel. Navigate uses it for surveys.
        /// </summary>
        public static async Task NavigateViaAlertTab(string Page, NavigationParameters np)
        {
            try
            {
                var basePage = PrismApplicationBase.Current?.MainPage?.GetNavigationPage(PRINORATabs.AlertTab);
                if (basePage != null)
                {
                    if (basePage.CurrentPage?.Navigation?.NavigationStack != null && basePage.CurrentPage.Navigation.NavigationStack.Count > 0)
                    {
                        var
                    basePageViewModel = basePage.Navigation.NavigationStack[0].BindingContext as AlertsPageViewModel;

                        await basePage.Navigation.PopToRootAsync(false).ContinueWith(t => {
                            Device.BeginInvokeOnMainThread(async () => {
                                await basePageViewModel?._navigationService?.NavigateAsync(Page, np, null, false);
                            });
                        });
                    }
                }
            }
            catch
            {
            }
        }
        #endregion

        #region Navigation Methods
        /// <summary>
        /// Pops modals one at a time without animation, awaiting each pop before calling itself
        /// again, until CheckModalStak reports none. A failing pop ends the recursion in the catch
        /// and leaves the remaining modals in place.
        /// </summary>
        public static async Task PopModalToRoot()
        {
            try
            {
                if (PrismApplicationBase.Current.CheckModalStak())
                {
                    await PrismApplicationBase.Current.MainPage.Navigation.PopModalAsync(false);
                    await PopModalToRoot();
                }
            }
            catch (Exception)
            {

            }
        }
        #endregion
    }
}
