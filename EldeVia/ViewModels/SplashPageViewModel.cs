/*
 * Runs the splash screen's start-up flow. On arrival it picks one of three paths: a first launch,
 * a returning guest, or a user with a stored token. A first launch stores a signed request token
 * and device values in Settings. Each path then either signs in as a guest through the data
 * service or reuses the stored token, refreshes the customer status and analytics user, and
 * navigates to a tabbed root page. Errors from sign-in and the status refresh are logged through
 * CrashesService and not rethrown, so a failure leaves the user on the splash page.
 */
using Acr.UserDialogs;
using Prism;
using Prism.Mvvm;
using Prism.Navigation;
using EldeVia.Exceptions;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Essentials;
using EldeVia.Extensions;
using Plugin.DeviceInfo;
using EldeVia.Services.Crashes;
using EldeVia.Models;
using EldeVia.Services.Api;
using EldeVia.Services.Badges;
using JWT;
using JWT.Algorithms;
using Device = Xamarin.Forms.Device;
using EldeVia.Services.Analytics;
using EldeVia.Services.Themes;

namespace EldeVia.ViewModels
{
    public class SplashPageViewModel : BindableBase, INavigatedAware
    {
        /// <summary>
        /// Each service comes from the constructor and is never reassigned. _listingService is the
        /// data service that handles login and customer status.
        /// </summary>
        private readonly INavigationService _navigationSevice;
        private readonly IAnalyticsService _analyticsService;
        private readonly IDataServices _listingService;
        private readonly IApplicationBadgeService _applicationBadgeService;
        private readonly IThemeService _themeService;
        private readonly IUserDialogs _userDialogs;

        /// <summary>
        /// Holds the last login reply so SignInAsGuest can read its status code and token after the
        /// call.
        /// </summary>
        private ReturnItem<User> _response;

        public ReturnItem<User> Response {
            get => _response;
            // Compares against the current value, so assigning an equal reply raises no change
            // notification.
            set { if (Equals(Response, value)) return; _response = value; OnPropertyChanged(nameof(Response)); }
        }

        private bool _isLoading;
        public bool IsLoading {
            get => _isLoading;
            set { if (_isLoading == value) return; _isLoading = value; OnPropertyChanged(nameof(IsLoading)); }
        }

        /// <summary>
        /// Prefixes "Logo " to the platform app name for display on the splash view.
        /// </summary>
        public string AppName { get { return "Logo " + AppInfo.Name; } }

        public SplashPageViewModel(INavigationService navigationService, IAnalyticsService analyticsService, IThemeService themeService, IDataServices dataServices, IApplicationBadgeService applicationBadgeService, IUserDialogs userDialogs)
        {
            _navigationSevice = navigationService;
            _analyticsService = analyticsService;
            _listingService = dataServices;
            _applicationBadgeService = applicationBadgeService;
            _themeService = themeService;
            _userDialogs = userDialogs;
        }

        public void OnNavigatedFrom(INavigationParameters parameters)
        {
            // Sets the flag on the main thread because the view may be bound to IsLoading.
            Device.BeginInvokeOnMainThread(() => IsLoading = false);
        }

        /// <summary>
        /// This is async void because it implements the navigation callback, so callers do not
        /// await it. The try/catch blocks below keep exceptions from the later branches out of the
        /// navigation pipeline.
        /// </summary>
        public async void OnNavigatedTo(INavigationParameters parameters)
        {
            Device.BeginInvokeOnMainThread(() => IsLoading = true);
            if (Settings.IsGuest)
            {
                // Guests get the app icon badge cleared on every launch.
                _applicationBadgeService.ApplicationIconBadgeNumber = 0;
            }
            if (Settings.IsFirstLaunch)
            {
                // The token is computed only once here. Later launches reuse Settings.NST for
                // every login and status call.
                Settings.NST = GetNST();
                Settings.AppId = CrossDeviceInfo.Current.GenerateAppId();
                // The height is queued onto the main thread, so it is stored asynchronously and
                // may not be set yet when sign-in starts.
                Device.BeginInvokeOnMainThread(() => Settings.DeviceHeight = DeviceDisplay.MainDisplayInfo.Height);
                // If guest sign-in fails, IsFirstLaunch stays true, so the next launch runs this
                // branch again.
                if (await SignInAsGuest())
                {
                    Settings.IsFirstLaunch = false;
                    await _navigationSevice.NavigateAsync(new Uri(Screens.AbsoluteURI + $"/PRINORATabbedPage", UriKind.Absolute));
                }
                // These alerts run whether or not sign-in succeeded. For example, a device that is
                // online but has no Play Services navigates first and then shows the attention
                // alert.
                if (Connectivity.NetworkAccess != NetworkAccess.Internet)
                {
                    await _userDialogs.AlertAsync("Please check your internet connection and try again.");
                }
                else if (!Settings.IsPlayServicesAvailable)
                {
                    await _userDialogs.AlertAsync("Some features such as Push Notifications will not work without Google Play Services, which are not supported by your device.", "Attention");
                }
            }
            else
            {
                // isSigned alone decides navigation. It stays false if any call below throws
                // before it is set.
                bool isSigned = false;
                try
                {
                    if (Settings.IsGuest)
                    {
                        isSigned = await SignInAsGuest();
                    }
                    else if (!string.IsNullOrWhiteSpace(Settings.Token))
                    {
                        // A stored token is trusted without a new login. It is set to true before
                        // the status refresh, so a failed refresh still navigates.
                        isSigned = true;
                        await UpdateCustomerStatus(Settings.Token);
                    }
                    else
                    {
                        isSigned = await SignInAsGuest();
                    }

                }
                catch (NoConnectivityException ex)
                {
                    var crashesService = new CrashesService();
                    crashesService.LogError(ex, Settings.Username ?? string.Empty, nameof(SplashPageViewModel), nameof(OnNavigatedTo));
                }
                catch (EmptyResultException ex)
                {
                    var crashesService = new CrashesService();
                    crashesService.LogError(ex, Settings.Username ?? string.Empty, nameof(SplashPageViewModel), nameof(OnNavigatedTo));
                }
                catch (Exception ex)
                {
                    var crashesService = new CrashesService();
                    crashesService.LogError(ex, Settings.Username ?? string.Empty, nameof(SplashPageViewModel), nameof(OnNavigatedTo));
                }
                // Sales reps open their own tabbed page with the signup tab selected. Everyone
                // else opens the standard tabbed page.
                if (isSigned)
                {
                    if (Settings.IsSalesRep)
                    {
                        await _navigationSevice.NavigateAsync(new Uri(Screens.AbsoluteURI + $"/SRTabbedPage?selectedTab=SalesSignupPage", UriKind.Absolute));
                    }
                    else
                    {
                        await _navigationSevice.NavigateAsync(new Uri(Screens.AbsoluteURI + $"/PRINORATabbedPage", UriKind.Absolute));
                    }
                }
            }
        }

        private async Task<bool> SignInAsGuest()
        {
            try
            {
                // A registered user with a token skips the login post and gets false. The
                // OnNavigatedTo callers reach this method only when the user is a guest or has a
                // blank token.
                if (Settings.IsGuest || string.IsNullOrWhiteSpace(Settings.Token))
                {
                    var postBody = new Dictionary<string, string>
                    {
                        { "email", Settings.email },
                        { "password", Settings.signature },
                    };
                    // The source's token is passed to LogIn and the source is disposed right
                    // after. Any Dispose exception is swallowed.
                    var userCancellationSource = new CancellationTokenSource();
                    Response = await _listingService.LogIn(Settings.NST, "application/json", "", postBody, userCancellationSource.Token);
                    try
                    {
                        userCancellationSource.Dispose();
                    }
                    catch (Exception) { }
                    if (PrismApplicationBase.Current.DataIsNotNull(Response))
                    {
                        // Success requires status 200 and a non-empty token on the first data
                        // item. Any other reply falls through to false.
                        if (Response.StatusCode == 200 && !string.IsNullOrEmpty(Response.Data[0]?.Token))
                        {
                            Settings.Token = Response.Data[0].Token;
                            // Marks the session as a guest before the status refresh, so
                            // UpdateCustomerStatus stores "Not Available" for it.
                            Settings.IsGuest = true;
                            await UpdateCustomerStatus(Response.Data[0].Token);
                            return true;
                        }
                    }
                }
            }
            catch (NoConnectivityException ex)
            {
                var crashesService = new CrashesService();
                crashesService.LogError(ex, Settings.Username ?? string.Empty, nameof(SplashPageViewModel), nameof(SignInAsGuest));
            }
            catch (EmptyResultException ex)
            {
                var crashesService = new CrashesService();
                crashesService.LogError(ex, Settings.Username ?? string.Empty, nameof(SplashPageViewModel), nameof(SignInAsGuest));
            }
            catch (Exception ex)
            {
                var crashesService = new CrashesService();
                crashesService.LogError(ex, Settings.Username ?? string.Empty, nameof(SplashPageViewModel), nameof(SignInAsGuest));
            }
            return false;
        }

        /// <summary>
        /// Builds a JWT whose payload holds one claim taken from the API constants. It is signed
        /// with the configured secret using HMAC-SHA512.
        /// </summary>
        static private string GetNST()
        {
            var payload = new Dictionary<string, object>
            {
                { "NST_KEY", API.Prod_NST_KEY_Value}
            };
            IJwtAlgorithm algorithm = new HMACSHA512Algorithm(); // symmetric
            IJsonSerializer serializer = new JWT.Serializers.JsonNetSerializer();
            IBase64UrlEncoder urlEncoder = new JwtBase64UrlEncoder();
            var encoder = new JwtEncoder(algorithm, serializer, urlEncoder);
            return encoder.Encode(payload, API.NST_SECRET_Value);
        }

        /// <summary>
        /// Refreshes Settings.Status and the analytics user from the customer-status endpoint. A
        /// blank token, a null reply or a non-200 status leaves both untouched.
        /// </summary>
        private async Task UpdateCustomerStatus(string token)
        {
            try
            {
                if (!string.IsNullOrWhiteSpace(token))
                {
                    var response = await _listingService.GetCustomerStatus(Settings.NST, token);
                    if (response != null)
                    {
                        if (response.StatusCode == 200)
                        {
                            // The server's status is stored only for non-guests with a non-blank
                            // value. For example, a guest or an empty status yields "Not
                            // Available".
                            if (!string.IsNullOrWhiteSpace(response.CustomerStatus) && !Settings.IsGuest)
                            {
                                Settings.Status = response.CustomerStatus;
                            }
                            else
                            {
                                Settings.Status = "Not Available";
                            }
                            // Analytics always gets "Not Available" for guests, even when the
                            // server returned a status.
                            _analyticsService.GA_SetUser(response.CustomerGuid, response.CustomerRegDate, Settings.IsGuest ? "Not Available" : response.CustomerStatus);
                        }
                    }
                }
            }
            catch (NoConnectivityException ex)
            {
                // Failures are logged and swallowed, so callers cannot tell whether the refresh
                // succeeded.
                var crashesService = new CrashesService();
                crashesService.LogError(ex, Settings.Username ?? string.Empty, nameof(SplashPageViewModel), nameof(SignInAsGuest));
            }
            catch (EmptyResultException ex)
            {
                var crashesService = new CrashesService();
                crashesService.LogError(ex, Settings.Username ?? string.Empty, nameof(SplashPageViewModel), nameof(SignInAsGuest));
            }
            catch (Exception ex)
            {
                var crashesService = new CrashesService();
                crashesService.LogError(ex, Settings.Username ?? string.Empty, nameof(SplashPageViewModel), nameof(SignInAsGuest));
            }
        }
    }
}
