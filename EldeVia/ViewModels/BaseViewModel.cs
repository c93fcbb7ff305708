/*
 * Abstract base for Prism view models that holds the injected services, exposes a search command
 * and a URL navigation command, and routes search text to the CategoryItemListing page. Search
 * navigates from the current tab when that tab's root is the shopping page. Otherwise it pops the
 * shop tab to its root and navigates through that page's view model. Prism's Initialize call is
 * forwarded to OnNavigatingTo, so subclasses read their first navigation parameters there.
 */
using EldeVia.Extensions;
using EldeVia.Services.Analytics;
using EldeVia.Services.Api;
using EldeVia.Services.Crashes;
using EldeVia.Views.Shopping;
using Xamarin.Essentials;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;
using Prism.Mvvm;
using Acr.UserDialogs;
using Rg.Plugins.Popup.Contracts;
using Prism.Navigation;
using Prism;
using EldeVia.Models;

namespace EldeVia.ViewModels
{
    public abstract class BaseViewModel : BindableBase, INavigationAware, INavigatedAware, IInitialize
    {
        protected readonly IDataServices _dataService;
        public readonly INavigationService _navigationService;

        protected readonly ICrashesService _crashesService;
        protected readonly IAnalyticsService _analyticsService;

        protected readonly IUserDialogs _userDialog;

        public readonly IPopupNavigation _popupNavigation;

        public readonly ICommand navServCommand;

        private ICommand _searchCommand;

        /// <summary>
        /// Created on first access and reused after that, so every binding shares one command
        /// instance.
        /// </summary>
        public ICommand SearchCommand =>
            _searchCommand ?? (_searchCommand = new Command<string>(async text =>
            {
                await Search(text);
            }));

        protected virtual async Task Search(string text)
        {
            // Blank or whitespace text, or any network state other than full internet access, ends
            // the search without navigating.
            if (string.IsNullOrWhiteSpace(text) || Connectivity.NetworkAccess != NetworkAccess.Internet)
                return;

            try
            {
                // When the current tab's root page is not the shopping page, the listing is opened
                // inside the shop tab.
                if (!(PageExtensions.GetNavigationPage(Application.Current.MainPage, PRINORATabs.CurrentTab).RootPage is ShoppingPage))
                {
                    var shopPage = PageExtensions.GetNavigationPage(Application.Current.MainPage, PRINORATabs.ShopTab);

                    if (shopPage is null)
                        return;

                    // The shop tab's root view model is read before popping, so its navigation
                    // service, not this one, pushes the listing onto the shop tab's stack.
                    var shopPageViewModel = shopPage.Navigation?.NavigationStack?[0]?.BindingContext as ShoppingPageViewModel;

                    // Pops without animation, then marshals the push back to the main thread; the
                    // text is trimmed, so "  shoes " is passed as "shoes".
                    await shopPage.Navigation?.PopToRootAsync(false)
                        ?.ContinueWith(t => Device.BeginInvokeOnMainThread(async () =>
                        {
                            await shopPageViewModel?._navigationService?.NavigateAsync("CategoryItemListing", new NavigationParameters
                            {
                                { ScreensNavigationParameters.Search, text.Trim() }
                            });
                        }));
                }
                else
                {
                    // Already on the shopping tab, so this view model's own navigation service
                    // pushes the listing.
                    Device.BeginInvokeOnMainThread(async () => await _navigationService.NavigateAsync("CategoryItemListing", new NavigationParameters
                    {
                        { ScreensNavigationParameters.Search, text.Trim() }
                    }));
                }
            }
            catch (System.Exception)
            {

            }
        }

        public BaseViewModel(IDataServices dataService, INavigationService navigationService, ICrashesService crashesService, IAnalyticsService analyticsService, IUserDialogs userDialog, IPopupNavigation popupNavigation)
        {
            _crashesService = crashesService;
            _analyticsService = analyticsService;
            _navigationService = navigationService;
            _dataService = dataService;
            _userDialog = userDialog;
            _popupNavigation = popupNavigation;

            // Each URL passed to the command goes through the CheckNavigation extension with this
            // view model's data and navigation services.
            navServCommand = new Command<string>(async u => await Navigate(u));
        }

        public string SearchPlaceholder
        {
            get
            {
                // Any configured API other than the production endpoint, compared
                // case-insensitively, is shown as the placeholder; the production endpoint shows
                // "Search Products".
                if (!Settings.API.Equals(API.Prod_REST_Endpoint, System.StringComparison.InvariantCultureIgnoreCase))
                    return Settings.API;

                return "Search Products";
            }
        }

        public virtual async Task ShowRecommendedItemsAsync()
        {
            await _dataService.TryShowRecentItems(_popupNavigation, _crashesService, _userDialog);
        }

        private async Task Navigate(string url)
        {
            await url.CheckNavigation(_dataService, _navigationService, true);
        }

        public abstract void OnNavigatedFrom(INavigationParameters parameters);

        public abstract void OnNavigatedTo(INavigationParameters parameters);

        public abstract void OnNavigatingTo(INavigationParameters parameters);

        public void NavigateAwayFromLogin(bool connected = true)
        {
            // With connected true, the previous page receives fromLogin set to true; otherwise it
            // goes back with no parameters. Both paths are queued on the main thread, so the
            // method returns before navigation finishes.
            if (connected)
            {
                try
                {
                    Device.BeginInvokeOnMainThread(async () =>
                    { await _navigationService.GoBackAsync(new NavigationParameters { { "fromLogin", connected } }, true, false); });
                }
                catch
                {
                }
            }
            else
            {
                try
                {
                    Device.BeginInvokeOnMainThread(async () =>
                    { await _navigationService.GoBackAsync(null, true, false); });
                }
                catch
                {
                }
            }

        }

        public void Initialize(INavigationParameters parameters)
        {
            // Initialization parameters reach subclasses through OnNavigatingTo, so they handle
            // them there rather than overriding Initialize.
            OnNavigatingTo(parameters);
        }
    }
}
