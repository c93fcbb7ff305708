/*
 * Drives the login screen: it validates an email and password, signs the user in through the data
 * service or through Google, Facebook or Apple, stores the returned token and user name in
 * Settings, and then leaves the page. A typed login runs LogIn, then ValidateInput, then
 * ProceedToLoginAsync. An email followed by '#' and an environment tag instead rewrites
 * Settings.API and Settings.NST, logs in through a MockDataStore inside ValidateInput, and
 * restores or keeps those settings through the tempApi and tempNst fields. Social logins subscribe
 * a handler to the plugin's result event, build a NetworkAuthData from the profile and hand it to
 * SocialLogIn. The login paths share userCancellationSource, which the navigation commands cancel,
 * and SpinnerIsRunning, which is mostly changed through Device.BeginInvokeOnMainThread so bound UI
 * updates run on the main thread.
 */
namespace EldeVia.ViewModels
{
    using Acr.UserDialogs;

    using global::Xfx;

    using JWT;
    using JWT.Algorithms;
    using JWT.Builder;
    using JWT.Serializers;

    using Microsoft.AppCenter;

    using Newtonsoft.Json;

    using Plugin.Badge.Abstractions;
    using Plugin.FacebookClient;
    using Plugin.GoogleClient;
    using Plugin.GoogleClient.Shared;

    using Prism.Commands;
    using Prism.Logging;
    using Prism.Navigation;

    using Rg.Plugins.Popup.Contracts;

    using EldeVia.Exceptions;
    using EldeVia.Extensions;
    using EldeVia.Models;
    using EldeVia.Services;
    using EldeVia.Services.Analytics;
    using EldeVia.Services.Api;
    using EldeVia.Services.Apple;
    using EldeVia.Services.Crashes;

    using System;
    using System.Collections.Generic;
    using System.Net.Http;
    using System.Text.RegularExpressions;
    using System.Threading;
    using System.Threading.Tasks;
    using System.Windows.Input;

    using Xamarin.Essentials;
    using Xamarin.Forms;

    public class LoginPageViewModel : BaseConnectedVM
    {
        /// <summary>
        /// Last response from the real or social login call. UpdateCartCoupon and
        /// UpdateSalesRepInfo_GS read the token from its first Data entry, so they only work after
        /// a successful login has filled it.
        /// </summary>
        private ReturnItem<User> _userItem;
        private string _username;
        private string _pass;
        private string _passLbl;
        private string _loginMsgLbl;
        private bool _spinnerIsRunning;
        private bool _socialsAreVisible;
        private bool _appleIsVisible;
        private string _userValidationLbl;

        internal static readonly string EmailRegularExpression = "^[a-z0-9!#$%&'*+/=?^_`{|}~-]+(?:\\.[a-z0-9!#$%&'*+/=?^_`{|}~-]+)*@(?:[a-z0-9](?:[a-z0-9-]*[a-z0-9])?\\.)+[a-z0-9](?:[a-z0-9-]*[a-z0-9])?$";

        /// <summary>
        /// Public wrapper over _userItem that raises change notification through SetProperty like
        /// the other bound properties.
        /// </summary>
        public ReturnItem<User> _user { get => _userItem; set => SetProperty(ref _userItem, value); }
        public string Username { get => _username; set => SetProperty(ref _username, value); }
        public string Pass { get => _pass; set => SetProperty(ref _pass, value); }
        /// <summary>
        /// Set by ValidateInput when the password is blank; nothing in this class clears it again.
        /// </summary>
        public string PassLbl { get => _passLbl; set => SetProperty(ref _passLbl, value); }
        /// <summary>
        /// Error text under the form. Most failure paths set it, wait four seconds and then clear
        /// it, so the await of those paths lasts at least that long.
        /// </summary>
        public string LoginMsgLbl { get => _loginMsgLbl; set => SetProperty(ref _loginMsgLbl, value); }
        /// <summary>
        /// Set by ValidateInput only when the user name is blank, not when it fails the email
        /// pattern.
        /// </summary>
        public string UserValidationLbl { get => _userValidationLbl; set => SetProperty(ref _userValidationLbl, value); }
        /// <summary>
        /// Bound busy indicator. Several methods set it, so the last writer on the main thread
        /// decides what is shown.
        /// </summary>
        public bool SpinnerIsRunning { get => _spinnerIsRunning; set => SetProperty(ref _spinnerIsRunning, value); }

        /// <summary>
        /// Set in OnNavigatingTo; false in sales rep mode whatever the string resources say.
        /// </summary>
        public bool SocialsAreVisible { get => _socialsAreVisible; set => SetProperty(ref _socialsAreVisible, value); }
        /// <summary>
        /// Both per-provider flags are constant true; hiding the whole social block is done through
        /// SocialsAreVisible.
        /// </summary>
        public bool FbkIsVisible { get => true; }
        public bool GgleIsVisible { get => true; }
        /// <summary>
        /// Computed once in the constructor and not changed afterwards in this class.
        /// </summary>
        public bool AppleIsVisible { get => _appleIsVisible; set => SetProperty(ref _appleIsVisible, value); }

        /// <summary>
        /// The backing fields for these five commands are declared in the region near the end of
        /// the class.
        /// </summary>
        public ICommand CloseCommand { get => _closeCommand; set => SetProperty(ref _closeCommand, value); }
        public ICommand LoginCommand { get => _loginCommand; set => SetProperty(ref _loginCommand, value); }
        public ICommand ForgotPassCommand { get => _forgotPassCommand; set => SetProperty(ref _forgotPassCommand, value); }
        public ICommand SignUpCommand { get => _signUpCommand; set => SetProperty(ref _signUpCommand, value); }
        public ICommand ContactUsCommand { get => _contactUsCommand; set => SetProperty(ref _contactUsCommand, value); }

        private readonly IFacebookClient _facebookService;
        private readonly IGoogleClientManager _googleService;
        /// <summary>
        /// Resolved from the Xamarin.Forms DependencyService rather than passed to the constructor
        /// like the other services.
        /// </summary>
        private readonly IAppleSignInService appleSignInService;

        /// <summary>
        /// Replaced with a new source on each ProceedToLoginAsync or SocialLogIn call. CancelTask
        /// cancels only the latest one, so a request still in flight is cancelled when the user
        /// leaves for another page.
        /// </summary>
        private CancellationTokenSource userCancellationSource;

        private ICommand _onLoginWithFacebookCommand;
        private ICommand _onLoginWithGoogleCommand;
        private ICommand _onLoginWithAppleCommand;

        public ICommand OnLoginWithFacebookCommand { get => _onLoginWithFacebookCommand; set => SetProperty(ref _onLoginWithFacebookCommand, value); }
        public ICommand OnLoginWithGoogleCommand { get => _onLoginWithGoogleCommand; set => SetProperty(ref _onLoginWithGoogleCommand, value); }
        public ICommand OnLoginWithAppleCommand { get => _onLoginWithAppleCommand; set => SetProperty(ref _onLoginWithAppleCommand, value); }

        /// <summary>
        /// Hands the shared services to BaseConnectedVM, wires each command to its handler and
        /// takes the social clients from the plugin singletons.
        /// </summary>
        public LoginPageViewModel(IDataServices dataService,
                                INavigationService navigationService,
                                ICrashesService crashesService,
                                IAnalyticsService analyticsService,
                                IUserDialogs userDialog,
                                IPopupNavigation popupNavigation) : base(dataService, navigationService, crashesService, analyticsService, userDialog, popupNavigation)
        {
            // Must be resolved before the AppleIsVisible line at the end, which reads its
            // IsAvailable property.
            appleSignInService = DependencyService.Get<IAppleSignInService>();

            // Each async command wraps its handler in an async lambda, so Execute returns to the
            // UI as soon as the handler first awaits.
            LoginCommand = new Command(async () => await LogIn());
            ForgotPassCommand = new Command(async () => await GoToForgotPass());
            ContactUsCommand = new Command(async () => await GoToContacUs());
            SignUpCommand = new Command(async () => await GoToRegistrationPg());
            CloseCommand = new Command(async () => await CloseCom());
            OnLoginWithFacebookCommand = new Command(async () => await LoginFacebookAsync());
            OnLoginWithGoogleCommand = new Command(async () => await LoginGoogleAsync());
            // The Apple command is synchronous because LoginAppleAsync returns void and does not
            // await the sign-in.
            OnLoginWithAppleCommand = new Command(() => LoginAppleAsync());

            SpinnerIsRunning = false;
            _facebookService = CrossFacebookClient.Current;
            _googleService = CrossGoogleClient.Current;

            // Apple sign-in is offered only on iOS and only when the service reports it is
            // available; on Android this is false.
            AppleIsVisible = DeviceInfo.Platform.Equals(DevicePlatform.iOS) && appleSignInService.IsAvailable;
        }

        /// <summary>
        /// Starts Apple sign-in unless the app is in sales rep mode, where every social login is
        /// refused with an alert. SignInAsync is started without awaiting, so this method returns
        /// at once and no result of the sign-in is handled here.
        /// </summary>
        private void LoginAppleAsync()
        {
            if (Settings.IsSalesRep)
            {
                _userDialog.Alert("Social Login is Unavailable in Sales Rep Mode");
                return;
            }

            try
            {
                appleSignInService.SignInAsync();
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Starts a Google sign-in. The outcome is not taken from the awaited LoginAsync call but
        /// arrives through GoogleService_OnLogin, which performs the server login. Sales rep mode
        /// refuses it with an alert.
        /// </summary>
        private async Task LoginGoogleAsync()
        {
            if (Settings.IsSalesRep)
            {
                _userDialog.Alert("Social Login is Unavailable in Sales Rep Mode");
                return;
            }

            try
            {
                // Clears an earlier error before the new attempt.
                LoginMsgLbl = string.Empty;

                // An existing Google session is logged out first, so each attempt begins from a
                // signed-out client.
                if (!string.IsNullOrEmpty(_googleService.ActiveToken))
                {
                    _googleService.Logout();
                }

                // The handler is attached before LoginAsync so the result event is not missed; the
                // handler removes itself after processing a result.
                _googleService.OnLogin += GoogleService_OnLogin;
                await _googleService.LoginAsync();
            }
            catch (Exception)
            {
            }
        }
        /// <summary>
        /// Event handler for the Google result, hence async void. On Completed it requires both an
        /// email and a provider ID; if either is blank it only sets LoginMsgLbl on the main thread,
        /// otherwise it maps the profile into NetworkAuthData and awaits SocialLogIn. Error and
        /// Unauthorized show an alert, while Canceled and any other status do nothing before the
        /// cleanup at the end.
        /// </summary>
        private async void GoogleService_OnLogin(object sender, GoogleClientResultEventArgs<Plugin.GoogleClient.Shared.GoogleUser> e)
        {
            // Returns without reaching the logout and unsubscribe at the end of the method.
            if (e == null)
            {
                return;
            }

            switch (e.Status)
            {
                case GoogleActionStatus.Completed:
                    // The email is checked before the ID, so a profile missing both reports the
                    // missing email.
                    if (string.IsNullOrWhiteSpace(e.Data?.Email))
                    {
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            LoginMsgLbl = "Your social account does not contain an email, an email is required to continue";
                        });
                    }
                    else if (string.IsNullOrWhiteSpace(e.Data?.Id))
                    {
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            LoginMsgLbl = "Facebook failed to provide authorization ID please try again.";
                        });
                    }
                    else
                    {
                        // Picture is the absolute URI of the profile picture, or null when the
                        // profile has none. Provider is later sent to the server and to the
                        // analytics call in SocialLogIn.
                        NetworkAuthData netData = new NetworkAuthData()
                        {
                            Id = e.Data?.Id,
                            Email = e.Data?.Email,
                            FullName = e.Data?.Name,
                            FirstName = e.Data?.GivenName,
                            LastName = e.Data?.FamilyName,
                            Picture = e.Data?.Picture?.AbsoluteUri,
                            Provider = SocialProvider.Google
                        };

                        await SocialLogIn(netData);
                    }

                    break;
                case GoogleActionStatus.Error:
                    await Application.Current.MainPage.DisplayAlert("Google Auth", "Error", "Ok");
                    break;
                case GoogleActionStatus.Unauthorized:
                    await Application.Current.MainPage.DisplayAlert("Google Auth", "Unauthorized", "Ok");
                    break;
                case GoogleActionStatus.Canceled:
                    break;
                default:
                    break;
            }

            // Runs after every non-null result, including after SocialLogIn has finished, so the
            // Google session is not kept once the server token is stored.
            _googleService.Logout();
            _googleService.OnLogin -= GoogleService_OnLogin;
        }

        /// <summary>
        /// Facebook counterpart of LoginGoogleAsync: refused in sales rep mode, clears the message,
        /// logs out any existing session and subscribes FacebookService_OnUserData before
        /// requesting the profile.
        /// </summary>
        private async Task LoginFacebookAsync()
        {
            if (Settings.IsSalesRep)
            {
                _userDialog.Alert("Social Login is Unavailable in Sales Rep Mode");
                return;
            }

            try
            {
                LoginMsgLbl = string.Empty;

                if (_facebookService.IsLoggedIn)
                {
                    _facebookService.Logout();
                }

                _facebookService.OnUserData += FacebookService_OnUserData;
                // Requests only the email and name fields with the email permission; the handler
                // deserializes the returned JSON into FacebookProfile.
                string[] fbRequestFields = { "email", "first_name", "last_name" };
                string[] fbPermisions = { "email" };
                await _facebookService.RequestUserDataAsync(fbRequestFields, fbPermisions);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Deserializes the returned JSON on a thread-pool thread through Task.Run, then applies
        /// the same email-then-ID checks as the Google handler. FullName is joined from first and
        /// last name, so a missing part leaves a stray space: FirstName 'Ann' with LastName null
        /// gives 'Ann '. No picture is taken from Facebook.
        /// </summary>
        private async void FacebookService_OnUserData(object sender, FBEventArgs<string> e)
        {
            if (e == null)
            {
                return;
            }

            switch (e.Status)
            {
                case FacebookActionStatus.Completed:
                    FacebookProfile jsonData = await Task.Run(() => JsonConvert.DeserializeObject<FacebookProfile>(e.Data));

                    if (string.IsNullOrWhiteSpace(jsonData.Email))
                    {
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            LoginMsgLbl = "Your social account does not contain an email, an email is required to continue";
                        });
                    }
                    else if (string.IsNullOrWhiteSpace(jsonData.Id))
                    {
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            LoginMsgLbl = "Facebook failed to provide authorization ID please try again.";
                        });
                    }
                    else
                    {
                        NetworkAuthData netData = new NetworkAuthData()
                        {
                            Email = jsonData.Email,
                            FullName = jsonData.FirstName + " " + jsonData.LastName,
                            FirstName = jsonData.FirstName,
                            LastName = jsonData.LastName,
                            Id = jsonData.Id,
                            Provider = SocialProvider.FaceBook
                        };

                        if (jsonData != null)
                        {
                            await SocialLogIn(netData);
                        }
                    }

                    break;
                case FacebookActionStatus.Error:
                    await Application.Current.MainPage.DisplayAlert("Google Auth", "Error", "Ok");
                    break;
                case FacebookActionStatus.Unauthorized:
                    await Application.Current.MainPage.DisplayAlert("Google Auth", "Unauthorized", "Ok");
                    break;
                case FacebookActionStatus.Canceled:
                    break;
                default:
                    break;
            }

            // Runs after every non-null result, so the Facebook session ends and the handler is
            // detached once the attempt is handled.
            _facebookService.Logout();
            _facebookService.OnUserData -= FacebookService_OnUserData;
        }

        /// <summary>
        /// Cancels any pending login first, then opens the sales rep registration page in sales rep
        /// mode or the zip code page otherwise, both without animation.
        /// </summary>
        private async Task GoToRegistrationPg()
        {
            CancelTask();

            if (Settings.IsSalesRep)
            {
                await _navigationService.NavigateAsync("SRRegisterPage", animated: false);
            }
            else
            {
                await _navigationService.NavigateAsync("ZipcodePage", animated: false);
            }
        }

        /// <summary>
        /// Cancels any pending login before opening the forgot-password page.
        /// </summary>
        private async Task GoToForgotPass()
        {
            CancelTask();

            await _navigationService.NavigateAsync("ForgotPasswordPage", animated: false);
        }

        /// <summary>
        /// Cancels any pending login before opening the contact page.
        /// </summary>
        private async Task GoToContacUs()
        {
            CancelTask();

            await _navigationService.NavigateAsync("ContactUsPage", animated: false);
        }

        /// <summary>
        /// Cancels any pending login, then pops the modal login page with no parameters.
        /// </summary>
        private async Task CloseCom()
        {
            CancelTask();

            await _navigationService.GoBackAsync(null, useModalNavigation: true, animated: false);
        }

        /// <summary>
        /// Cancels the current login token if there is one and it is not already cancelled; any
        /// exception thrown by Cancel is swallowed. The spinner is reset on the main thread in
        /// every case, so the page being opened does not inherit it.
        /// </summary>
        private void CancelTask()
        {
            try
            {
                if (userCancellationSource != null && !userCancellationSource.IsCancellationRequested)
                {
                    userCancellationSource.Cancel();
                }
            }
            catch (Exception)
            {
            }

            Device.BeginInvokeOnMainThread(() =>
            {
                SpinnerIsRunning = false;
            });
        }

        /// <summary>
        /// Entry point for LoginCommand. It runs the normal login only when ValidateInput returns
        /// true. A tagged user name is logged in inside ValidateInput itself, which then returns
        /// false, so the normal login below is skipped for it.
        /// </summary>
        public async Task LogIn()
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                SpinnerIsRunning = true;
            });

            if (await ValidateInput())
            {
                LoginMsgLbl = string.Empty;
                await ProceedToLoginAsync(true);
            }

            // Hides the spinner after either path; ProceedToLoginAsync also hides it in its
            // finally block.
            Device.BeginInvokeOnMainThread(() =>
            {
                SpinnerIsRunning = false;
            });
        }

        /// <summary>
        /// Hold the Settings.NST and Settings.API values in force before a tagged login switched
        /// them. ProceedToLoginAsync writes them back and empties both fields when the tagged path
        /// ends without success or when there is no connection.
        /// </summary>
        private string tempNst = string.Empty;
        private string tempApi = string.Empty;

        public async Task<bool> ValidateInput()
        {
            // A new compiled Regex is built on every call.
            Regex regex = new Regex(EmailRegularExpression, RegexOptions.Compiled | RegexOptions.IgnoreCase);

            if (!string.IsNullOrWhiteSpace(Username))
            {
                // The match is made on the trimmed name, so surrounding spaces are accepted;
                // ProceedToLoginAsync trims again before sending.
                if (regex.IsMatch(Username?.Trim()))
                {
                    if (string.IsNullOrWhiteSpace(Pass))
                    {
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            PassLbl = "Please provide your password.";
                            SpinnerIsRunning = false;
                        });

                        return false;
                    }
                    else
                    {
                        //good, valid password
                        return true;
                    }
                }
                else
                {
                    // Only the text before the first '#' must match the pattern, and the second
                    // segment is the environment tag; anything after a second '#' is ignored. A
                    // name without '#' gives a single segment and falls through to the checks at
                    // the end.
                    string[] spl = Username?.Trim().Split('#');

                    if (spl.Length > 1 && regex.IsMatch(spl[0]))
                    {
                        if (string.IsNullOrWhiteSpace(Pass))
                        {
                            Device.BeginInvokeOnMainThread(() =>
                            {
                                PassLbl = "Please provide your password.";
                                SpinnerIsRunning = false;
                            });

                            return false;
                        }
                        else
                        {
                            //UAT Login
                            tempNst = Settings.NST;
                            tempApi = Settings.API;

                            // Each recognised tag selects an endpoint and signs a new NST with
                            // getNST; 'dev' and 'uat4' share the Dev key and secret but point at
                            // different endpoints. An unrecognised tag leaves API and NST as they
                            // were but still proceeds to the login below.
                            if (spl[1].Equals("prod", StringComparison.InvariantCultureIgnoreCase))
                            {
                                Settings.API = API.Prod_REST_Endpoint;
                                Settings.NST = getNST(API.Prod_NST_KEY_Value, API.NST_SECRET_Value);
                            }
                            else if (spl[1].Equals("uat", StringComparison.InvariantCultureIgnoreCase))
                            {
                                Settings.API = API.UAT_REST_Endpoint;
                                Settings.NST = getNST(API.UAT_NST_KEY_Value, API.NST_SECRET_Value);
                            }
                            else if (spl[1].Equals("dev", StringComparison.InvariantCultureIgnoreCase))
                            {
                                Settings.API = API.Dev_REST_Endpoint;
                                Settings.NST = getNST(API.Dev_NST_KEY_Value, API.Dev_NST_SECRET_Value);
                            }
                            else if (spl[1].Equals("uat4", StringComparison.InvariantCultureIgnoreCase))
                            {
                                Settings.API = API.UAT4_REST_Endpoint;
                                Settings.NST = getNST(API.Dev_NST_KEY_Value, API.Dev_NST_SECRET_Value);
                            }

                            // The tag is removed before the login so the request carries only the
                            // email; the tagged path in ProceedToLoginAsync appends '#uat' to the
                            // stored name.
                            Username = spl[0];
                            await ProceedToLoginAsync(false);
                            // Returning false stops LogIn from starting a second, normal login for
                            // the same attempt.
                            return false;
                        }
                    }
                }
            }
            else
            {
                UserValidationLbl = "Please provide your email.";
            }

            // Reached for a blank name or a name that fails both checks above.
            if (string.IsNullOrWhiteSpace(Pass))
            {
                PassLbl = "Please provide your password.";
            }

            Device.BeginInvokeOnMainThread(() =>
            {
                SpinnerIsRunning = false;
            });

            return false;
        }

        /// <summary>
        /// The prod flag selects the real data service; false selects the MockDataStore path used
        /// for tagged logins. On the real path, a 200 response whose first entry has a token and no
        /// admin role logs a customer in, the two sales rep admin roles go to SwitchToSalesRepMode,
        /// and other outcomes show a message for four seconds. Known exception types are logged
        /// through the crash service and not rethrown.
        /// </summary>
        public async Task ProceedToLoginAsync(bool prod)
        {
            // Without a connection the spinner is hidden, a tagged login gets its saved settings
            // back, the modal login page is closed and the user is alerted.
            if (IsDisconnected())
            {
                Device.BeginInvokeOnMainThread(() => SpinnerIsRunning = false);

                if (!prod)
                {
                    // revert NST/API
                    Settings.API = tempApi;
                    Settings.NST = tempNst;
                    tempNst = tempApi = string.Empty;
                }

                // Leaves the modal login page before showing the alert.
                await _navigationService.GoBackAsync(useModalNavigation: true, animated: true);
                await _userDialog.AlertAsync("Please check your internet connection and try again.", "Conectivity Issues");
                return;
            }

            Device.BeginInvokeOnMainThread(() =>
            {
                SpinnerIsRunning = true;
            });

            try
            {
                // Both fields are trimmed here; ValidateInput only lets either path through with a
                // non-blank user name and password.
                Dictionary<string, string> userInfo = new Dictionary<string, string>
                {
                    { "email", Username.Trim() },
                    { "password", Pass.Trim() }
                };

                // A fresh source for each attempt, so CancelTask only affects this request.
                userCancellationSource = new CancellationTokenSource();

                if (prod)
                {
                    // Uses the current Settings.NST, which the prod path does not change.
                    _user = await _dataService.LogIn(Settings.NST, "application/json", "", userInfo, userCancellationSource.Token);

                    // A null response shows the generic failure for four seconds.
                    if (_user == null)
                    {
                        Device.BeginInvokeOnMainThread(() => SpinnerIsRunning = false);

                        LoginMsgLbl = "Log In Failed. Please check your email/password and try again.";
                        await Task.Delay(TimeSpan.FromSeconds(4));
                        LoginMsgLbl = string.Empty;
                    }
                    else if (_user.StatusCode != null && _user.StatusCode == 200)
                    {
                        // Only the first element of Data is examined. Token 't' with a blank
                        // AdminRole takes the customer branch; token 't' with AdminRole
                        // 'Admin-SalesRep' goes to the role switch below.
                        if (_user.Data != null && !string.IsNullOrWhiteSpace(_user.Data[0].Token) && string.IsNullOrWhiteSpace(_user.Data[0].AdminRole))
                        {
                            // In sales rep mode the customer must be in one of the five statuses
                            // listed below before the session is accepted. CheckStatus returns an
                            // empty string on any failure, which is reported as a status that
                            // could not be read.
                            if (Settings.IsSalesRep)//Retail only
                            {
                                string customerStatus = await CheckStatus(_user.Data[0].Token);

                                if (!string.IsNullOrWhiteSpace(customerStatus))
                                {
                                    if (customerStatus.Equals("Get Started-Delivery Zip Complete") || customerStatus.Equals("Get Started-Delivery Address Complete") || customerStatus.Equals("Get Started-Payment Info Complete")
                                        || customerStatus.Equals("Pending-Routing") || customerStatus.Equals("Pending-Review"))
                                    {
                                        // Token and user name are stored only after the status is
                                        // accepted, so a rejected status leaves these settings as
                                        // they were.
                                        Settings.IsGuest = false;
                                        Settings.Token = _user.Data[0].Token;
                                        AppCenter.SetUserId(Username?.Trim());
                                        Settings.Username = Username?.Trim();

                                        // With a stored sales representative, the cart coupon and
                                        // sales rep details are sent with the new token before
                                        // leaving. Both helpers log and swallow their own errors,
                                        // so navigation proceeds even if they fail. The null check
                                        // here is what makes their reads of SalesRepresentative
                                        // succeed.
                                        if (Settings.SalesRepresentative != null)
                                        {
                                            await Task.Run(async () => await UpdateCartCoupon());
                                            await Task.Run(async () => await UpdateSalesRepInfo_GS());
                                            Device.BeginInvokeOnMainThread(() => SpinnerIsRunning = false);
                                            NavigateAwayFromLogin(true);
                                        }
                                        else
                                        {
                                            // Without a stored sales representative the user is
                                            // warned but still logged in and moved on.
                                            await _userDialog.AlertAsync("No Sales Rep info provided, Please update your profile.", "Warning!");
                                            NavigateAwayFromLogin(true);
                                        }
                                    }
                                    else
                                    {
                                        await _userDialog.AlertAsync($"Customers in {customerStatus} status are not allowed.", "Warning!");
                                    }
                                }
                                else
                                {
                                    await _userDialog.AlertAsync("Could not get Customer's status.", "Warning!");
                                }
                            }
                            else//regular user
                            {
                                // Identity and token are stored before CheckStatus. Its returned
                                // status is ignored here, but it still reports the user to
                                // analytics. UpdateCustomerDevice receives prod, which is true on
                                // this path.
                                AppCenter.SetUserId(Username);
                                Settings.Username = Username;
                                Settings.IsGuest = false;
                                Settings.Token = _user.Data[0].Token;

                                await CheckStatus(_user.Data[0].Token);
                                await UpdateDeviceInfo.UpdateCustomerDevice(_dataService, prod);
                                _analyticsService.GA_LoginType("PRINORA");
                                NavigateAwayFromLogin(true);
                            }
                        }
                        else if (_user.Data != null)
                        {
                            // Both sales rep admin roles take the same route; any other value,
                            // including none, fails like bad credentials.
                            switch (_user.Data[0].AdminRole)
                            {
                                case "Admin-SalesRep":

                                    await SwitchToSalesRepMode();
                                    break;

                                case "Admin-SalesRep Lead":
                                    await SwitchToSalesRepMode();
                                    break;

                                default:
                                    LoginMsgLbl = "Log In Failed. Please check your email/password and try again.";
                                    Device.BeginInvokeOnMainThread(() => SpinnerIsRunning = false);
                                    await Task.Delay(TimeSpan.FromSeconds(4));
                                    LoginMsgLbl = string.Empty;
                                    break;
                            }
                        }
                    }
                    else
                    {
                        // Non-200 response: the server's error strings are joined one per line, so
                        // ['Bad email','Locked'] becomes 'Bad email', a newline, then 'Locked'.
                        // Without an error list the generic message is used; an empty list leaves
                        // the message blank.
                        string error = string.Empty;

                        if (_user?.ErrorList != null)
                        {
                            foreach (string err in _user?.ErrorList)
                            {
                                if (string.IsNullOrWhiteSpace(error))
                                {
                                    error = err;
                                }
                                else
                                {
                                    error += Environment.NewLine + err;
                                }
                            }
                        }
                        else
                        {
                            error = "Log In Failed. Please check your email/password and try again.";
                        }

                        LoginMsgLbl = error;

                        Device.BeginInvokeOnMainThread(() => SpinnerIsRunning = false);
                        await Task.Delay(TimeSpan.FromSeconds(4));
                        LoginMsgLbl = string.Empty;
                    }
                }
                else
                {
                    // Tagged logins go through a MockDataStore using the NST just signed for the
                    // chosen environment. Every exception is caught by the inner handlers, so the
                    // restore after them runs for every outcome except success.
                    try
                    {
                        IDataServices mockStore = new MockDataStore();
                        ReturnItem<User> mockUser = await mockStore.LogIn(Settings.NST, "application/json", "", userInfo, userCancellationSource.Token);

                        // A 200 response whose first entry has no token shows no message and falls
                        // through to the restore.
                        if (mockUser != null && mockUser.StatusCode != null && mockUser.StatusCode == 200)
                        {
                            if (mockUser.Data != null && !string.IsNullOrWhiteSpace(mockUser.Data[0].Token))
                            {
                                Settings.IsGuest = false;
                                Settings.Token = mockUser.Data[0].Token;

                                // The stored name carries the '#uat' suffix.
                                AppCenter.SetUserId(Username.Trim() + "#uat");
                                Settings.Username = Username.Trim() + "#uat";

                                tempNst = tempApi = string.Empty;

                                // Prism treats the absolute URI as a new navigation root, so the
                                // login page is not left on the stack.
                                Device.BeginInvokeOnMainThread(async () =>
                                {
                                    SpinnerIsRunning = false;
                                    await _navigationService.NavigateAsync(new Uri(Screens.AbsoluteURI + "/PRINORATabbedPage", UriKind.Absolute));
                                });
                                // Returns before the restore below, so the switched API and NST
                                // stay in force for the tagged session; only the saved copies are
                                // cleared.
                                return;
                            }
                        }
                        else
                        {
                            Device.BeginInvokeOnMainThread(() =>
                            {
                                LoginMsgLbl = "Log In Failed. Please check your email/password and try again.";
                                SpinnerIsRunning = false;
                            });
                            await Task.Delay(TimeSpan.FromSeconds(4));
                            LoginMsgLbl = string.Empty;
                        }
                    }
                    catch (NoConnectivityException ex)
                    {
                        _crashesService.LogError(ex, Settings.Username ?? string.Empty, nameof(LoginPageViewModel), nameof(ProceedToLoginAsync));
                    }
                    catch (EmptyResultException ex)
                    {
                        _crashesService.LogError(ex, Settings.Username ?? string.Empty, nameof(LoginPageViewModel), nameof(ProceedToLoginAsync));
                    }
                    catch (TaskCanceledException ex)
                    {
                        _crashesService.LogError(ex, Settings.Username ?? string.Empty, nameof(LoginPageViewModel), nameof(ProceedToLoginAsync));
                    }
                    catch (Polly.Timeout.TimeoutRejectedException ex)
                    {
                        _crashesService.LogError(ex, Settings.Username ?? string.Empty, nameof(LoginPageViewModel), nameof(ProceedToLoginAsync));
                    }
                    catch (Exception ex)
                    {
                        _crashesService.LogError(ex, Settings.Username ?? string.Empty, nameof(LoginPageViewModel), nameof(ProceedToLoginAsync));
                    }

                    // revert NST/API
                    Settings.API = tempApi;
                    Settings.NST = tempNst;
                    tempNst = tempApi = string.Empty;
                }
            }
            catch (NoConnectivityException ex)
            {
                _crashesService.LogError(ex, Settings.Username ?? string.Empty, nameof(LoginPageViewModel), nameof(ProceedToLoginAsync));
            }
            catch (EmptyResultException ex)
            {
                _crashesService.LogError(ex, Settings.Username ?? string.Empty, nameof(LoginPageViewModel), nameof(ProceedToLoginAsync));
            }
            catch (TaskCanceledException ex)
            {
                _crashesService.LogError(ex, Settings.Username ?? string.Empty, nameof(LoginPageViewModel), nameof(ProceedToLoginAsync));
            }
            catch (Polly.Timeout.TimeoutRejectedException trex)
            {
                await _userDialog.AlertAsync("There was a communication error, request timed out, please try to submit again.", "Communication Error");
                _crashesService.LogError(trex, Settings.Username ?? string.Empty, nameof(LoginPageViewModel), nameof(ProceedToLoginAsync));
            }
            catch (Exception ex)
            {
                _crashesService.LogError(ex, Settings.Username ?? string.Empty, nameof(LoginPageViewModel), nameof(ProceedToLoginAsync));
            }
            finally
            {
                // Hides the spinner on every exit, including the early return on a tagged success.
                Device.BeginInvokeOnMainThread(() => SpinnerIsRunning = false);
            }
        }

        /// <summary>
        /// Server login for a social identity, sending the email, provider ID and provider name. On
        /// a 200 with a token it stores the token, the social profile and the email as user name,
        /// checks status, updates device info as production, records the provider for analytics and
        /// navigates away. Without a connection it only hides the spinner.
        /// </summary>
        public async Task SocialLogIn(NetworkAuthData ProviderData)
        {
            if (IsDisconnected())
            {
                Device.BeginInvokeOnMainThread(() => SpinnerIsRunning = false);
                return;
            }

            Device.BeginInvokeOnMainThread(() =>
            {
                SpinnerIsRunning = true;
            });

            try
            {
                Dictionary<string, string> userInfo = new Dictionary<string, string>
                {
                    { "email", ProviderData.Email },
                    { "id", ProviderData.Id },
                    { "provider", ProviderData.Provider }
                };

                userCancellationSource = new CancellationTokenSource();

                _user = await _dataService.SocialLogIn(Settings.NST, "application/json", "", userInfo, userCancellationSource.Token);

                // A null response shows the generic failure for four seconds.
                if (_user == null)
                {
                    Device.BeginInvokeOnMainThread(() => SpinnerIsRunning = false);

                    LoginMsgLbl = "Log In Failed. Please check your email/password and try again.";
                    await Task.Delay(TimeSpan.FromSeconds(4));
                    LoginMsgLbl = string.Empty;
                }
                else if (_user.StatusCode != null && _user.StatusCode == 200)
                {
                    // A 200 response without Data or without a token on the first entry shows
                    // nothing and ends with the spinner hidden.
                    if (_user.Data != null && !string.IsNullOrWhiteSpace(_user.Data[0].Token))
                    {
                        Settings.IsGuest = false;
                        Settings.Token = _user.Data[0].Token;
                        // The provider profile is kept in Settings next to the token.
                        Settings.SocailData = ProviderData;
                        AppCenter.SetUserId(ProviderData.Email);
                        Settings.Username = ProviderData.Email;

                        await CheckStatus(_user.Data[0].Token);
                        await UpdateDeviceInfo.UpdateCustomerDevice(_dataService, true);
                        _analyticsService.GA_LoginType(ProviderData.Provider);
                        NavigateAwayFromLogin(true);
                    }
                }
                else
                {
                    // Non-200 response: server error strings are joined one per line exactly as in
                    // ProceedToLoginAsync, and an empty list leaves the message blank.
                    string error = string.Empty;

                    if (_user?.ErrorList != null)
                    {
                        foreach (string err in _user?.ErrorList)
                        {
                            if (string.IsNullOrWhiteSpace(error))
                            {
                                error = err;
                            }
                            else
                            {
                                error += Environment.NewLine + err;
                            }
                        }
                    }
                    else
                    {
                        error = "Log In Failed. Please check your email/password and try again.";
                    }

                    LoginMsgLbl = error;

                    Device.BeginInvokeOnMainThread(() => SpinnerIsRunning = false);
                    await Task.Delay(TimeSpan.FromSeconds(4));
                    LoginMsgLbl = string.Empty;
                }
            }
            catch (NoConnectivityException ex)
            {
                _crashesService.LogError(ex, Settings.Username ?? string.Empty, nameof(LoginPageViewModel), nameof(SocialLogIn));
            }
            catch (EmptyResultException ex)
            {
                _crashesService.LogError(ex, Settings.Username ?? string.Empty, nameof(LoginPageViewModel), nameof(SocialLogIn));
            }
            catch (TaskCanceledException ex)
            {
                _crashesService.LogError(ex, Settings.Username ?? string.Empty, nameof(LoginPageViewModel), nameof(SocialLogIn));
            }
            catch (Polly.Timeout.TimeoutRejectedException trex)
            {
                await _userDialog.AlertAsync("There was a communication error, request timed out, please try to submit again.", "Communication Error");
                _crashesService.LogError(trex, Settings.Username ?? string.Empty, nameof(LoginPageViewModel), nameof(SocialLogIn));
            }
            catch (Exception ex)
            {
                _crashesService.LogError(ex, Settings.Username ?? string.Empty, nameof(LoginPageViewModel), nameof(SocialLogIn));
            }

            // Runs after every outcome, because all exceptions are caught by the handlers above.
            Device.BeginInvokeOnMainThread(() => SpinnerIsRunning = false);
        }

        /// <summary>
        /// Accepts an admin sales rep only on Android and only when the app is not already in sales
        /// rep mode. The trimmed email is saved as the sales rep email and CheckCustomerStatus is
        /// called with 'Admin-SalesRep' for both sales rep roles. In every other case it shows the
        /// credentials failure for four seconds.
        /// </summary>
        private async Task SwitchToSalesRepMode()
        {
            if (DeviceInfo.Platform.Equals(DevicePlatform.Android) && !Settings.IsSalesRep)
            {
                Settings.SaleRepEmail = Username.Trim();
                await CustomerStatusExtensions.CheckCustomerStatus("Admin-SalesRep");
            }
            else
            {
                LoginMsgLbl = "Log In Failed. Please check your email/password and try again.";
                Device.BeginInvokeOnMainThread(() => SpinnerIsRunning = false);
                await Task.Delay(TimeSpan.FromSeconds(4));
                LoginMsgLbl = string.Empty;
            }
        }

        /// <summary>
        /// Closes the modal login page on the main thread and passes fromLogin set to true to the
        /// page being returned to. Exceptions thrown while queuing the work are swallowed.
        /// </summary>
        private void NavigateAway()
        {
            try
            {
                Device.BeginInvokeOnMainThread(async () =>
                {
                    SpinnerIsRunning = false;
                    NavigationParameters navParams = new NavigationParameters();
                    navParams.Add("fromLogin", true);
                    await _navigationService.GoBackAsync(navParams, useModalNavigation: true, animated: false);
                });
            }
            catch
            {
            }
        }

        /// <summary>
        /// Builds the NST value as an HMAC-SHA512 signed JWT whose only claim is NST_KEY, signed
        /// with the given secret. No time claims are added, so the same key and secret always give
        /// the same token.
        /// </summary>
        private static string getNST(string NST_KEY_Value, string NST_SECRET_Value)
        {
            var customClaims = new Dictionary<string, string> { { "NST_KEY", NST_KEY_Value } };
            IJwtAlgorithm algorithm = new HMACSHA512Algorithm();
            IJsonSerializer serializer = new JsonNetSerializer();
            IBase64UrlEncoder urlEncoder = new JwtBase64UrlEncoder();

            return new JwtEncoder(algorithm, serializer, urlEncoder).Encode(customClaims, NST_SECRET_Value);
        }

        /// <summary>
        /// Does nothing on arrival and does not call the base implementation; page text is set in
        /// OnNavigatingTo.
        /// </summary>
        public override void OnNavigatedTo(INavigationParameters parameters)
        {
        }

        /// <summary>
        /// Creates a coupon on the cart from the sales rep's promo code, using the token from the
        /// current login response. The caller must have checked that Settings.SalesRepresentative
        /// is not null. Errors are logged under ProceedToLoginAsync's name and not rethrown.
        /// </summary>
        private async Task UpdateCartCoupon()
        {
            try
            {
                Dictionary<string, string> formDictionary = new Dictionary<string, string>
                    {
                        { "CouponCode", Settings.SalesRepresentative.PromoCode },
                        { "UpdateType", "Create" }
                    };

                await _dataService.UpdateCartCoupon(Settings.NST, _user.Data[0].Token, formDictionary);
            }
            catch (NoConnectivityException ex)
            {
                _crashesService.LogError(ex, Settings.Username ?? string.Empty, nameof(LoginPageViewModel), nameof(ProceedToLoginAsync));
            }
            catch (EmptyResultException ex)
            {
                _crashesService.LogError(ex, Settings.Username ?? string.Empty, nameof(LoginPageViewModel), nameof(ProceedToLoginAsync));
            }
            catch (TaskCanceledException ex)
            {
                _crashesService.LogError(ex, Settings.Username ?? string.Empty, nameof(LoginPageViewModel), nameof(ProceedToLoginAsync));
            }
            catch (Polly.Timeout.TimeoutRejectedException ex)
            {
                _crashesService.LogError(ex, Settings.Username ?? string.Empty, nameof(LoginPageViewModel), nameof(ProceedToLoginAsync));
            }
            catch (Exception ex)
            {
                _crashesService.LogError(ex, Settings.Username ?? string.Empty, nameof(LoginPageViewModel), nameof(ProceedToLoginAsync));
            }
        }

        /// <summary>
        /// Sends the stored sales rep's promo code, source and event with the current login token.
        /// Like UpdateCartCoupon, it needs a non-null Settings.SalesRepresentative and logs errors
        /// under ProceedToLoginAsync's name without rethrowing.
        /// </summary>
        private async Task UpdateSalesRepInfo_GS()
        {
            try
            {
                Dictionary<string, string> formDictionary = new Dictionary<string, string>
                {
                    { "SalesRepName", Settings.SalesRepresentative.PromoCode },
                    { "Source", Settings.SalesRepresentative.Source },
                    { "Event", Settings.SalesRepresentative.Event }
                };

                await _dataService.UpdateSalesRepInfo_GS(Settings.NST, _user.Data[0].Token, formDictionary);
            }
            catch (NoConnectivityException ex)
            {
                _crashesService.LogError(ex, Settings.Username ?? string.Empty, nameof(LoginPageViewModel), nameof(ProceedToLoginAsync));
            }
            catch (EmptyResultException ex)
            {
                _crashesService.LogError(ex, Settings.Username ?? string.Empty, nameof(LoginPageViewModel), nameof(ProceedToLoginAsync));
            }
            catch (TaskCanceledException ex)
            {
                _crashesService.LogError(ex, Settings.Username ?? string.Empty, nameof(LoginPageViewModel), nameof(ProceedToLoginAsync));
            }
            catch (Polly.Timeout.TimeoutRejectedException ex)
            {
                _crashesService.LogError(ex, Settings.Username ?? string.Empty, nameof(LoginPageViewModel), nameof(ProceedToLoginAsync));
            }
            catch (Exception ex)
            {
                _crashesService.LogError(ex, Settings.Username ?? string.Empty, nameof(LoginPageViewModel), nameof(ProceedToLoginAsync));
            }
        }

        #region Titles, Packages, HeroAndCarousel Data

        /// <summary>
        /// Backing fields for the page text and for the command properties declared near the top of
        /// the class.
        /// </summary>
        private string _returningCustTitle;
        private string _loginBtnTxt;
        private string _newCustTitle;
        private string _newCustMsg;
        private string _newCustBtnTxt;
        private string _googleBtnTxt;
        private string _facebookBtnTxt;
        private ICommand _closeCommand;
        private ICommand _loginCommand;
        private ICommand _forgotPassCommand;
        private ICommand _signUpCommand;
        private ICommand _contactUsCommand;
        private string _forgotPassLbl;
        private string _contactUsLbl;

        public string ReturningCustTitle { get => _returningCustTitle; set => SetProperty(ref _returningCustTitle, value); }
        public string LoginBtnTxt { get => _loginBtnTxt; set => SetProperty(ref _loginBtnTxt, value); }
        public string NewCustTitle { get => _newCustTitle; set => SetProperty(ref _newCustTitle, value); }
        public string NewCustMsg { get => _newCustMsg; set => SetProperty(ref _newCustMsg, value); }
        public string NewCustBtnTxt { get => _newCustBtnTxt; set => SetProperty(ref _newCustBtnTxt, value); }

        public string GoogleBtnTxt { get => _googleBtnTxt; set => SetProperty(ref _googleBtnTxt, value); }
        public string FacebookBtnTxt { get => _facebookBtnTxt; set => SetProperty(ref _facebookBtnTxt, value); }
        public string ForgotPassLbl { get => _forgotPassLbl; set => SetProperty(ref _forgotPassLbl, value); }
        public string ContactUsLbl { get => _contactUsLbl; set => SetProperty(ref _contactUsLbl, value); }

        /// <summary>
        /// Fills the page text from LoginPageStringResources each time the page is about to be
        /// shown. Social buttons are hidden in sales rep mode regardless of the resource flag.
        /// </summary>
        public override void OnNavigatingTo(INavigationParameters parameters)
        {
            var getResources = new LoginPageStringResources();

            ReturningCustTitle = getResources.returningCustomerTitle;
            LoginBtnTxt = getResources.returningCustomerLoginBtn;

            SocialsAreVisible = !Settings.IsSalesRep && getResources.socialsAreVisible;

            GoogleBtnTxt = getResources.GoogleBtnTxt;
            FacebookBtnTxt = getResources.FacebookBtnTxt;
            ForgotPassLbl = getResources.forgotPassLbl;
            ContactUsLbl = getResources.contactUsLbl;
            NewCustTitle = getResources.newCustomerTitle;
            NewCustMsg = getResources.newCustomerMsg;
            NewCustBtnTxt = getResources.newCustomerGetStartedBtn;
        }

        /// <summary>
        /// Fetches the customer status with the given token, converts it with SetStatus, reports
        /// GUID, registration date and status to analytics, and returns the converted status. Any
        /// failure or non-200 response returns an empty string, which the sales rep branch reports
        /// as unreadable.
        /// </summary>
        private async Task<string> CheckStatus(string token)
        {
            string custStatus = string.Empty;

            try
            {
                // The disconnected return leaves the spinner unchanged; only the failure paths
                // below hide it.
                if (IsDisconnected()) { return string.Empty; }

                ReturnItem<Dummy> response = await _dataService.GetCustomerStatus(Settings.NST, token);

                if (response != null && response.StatusCode != null && response.StatusCode == 200)
                {
                    var status = SetStatus(response.CustomerStatus);
                    _analyticsService.GA_SetUser(response.CustomerGuid, response.CustomerRegDate, status);

                    return status;
                }
            }
            catch (NoConnectivityException ex)
            {
                _crashesService.LogError(ex, Settings.Username ?? string.Empty, nameof(LoginPageViewModel), nameof(CheckStatus));
            }
            catch (EmptyResultException ex)
            {
                _crashesService.LogError(ex, Settings.Username ?? string.Empty, nameof(LoginPageViewModel), nameof(CheckStatus));
            }
            catch (TaskCanceledException ex)
            {
                _crashesService.LogError(ex, Settings.Username ?? string.Empty, nameof(LoginPageViewModel), nameof(CheckStatus));
            }
            catch (Polly.Timeout.TimeoutRejectedException ex)
            {
                _crashesService.LogError(ex, Settings.Username ?? string.Empty, nameof(LoginPageViewModel), nameof(CheckStatus));
            }
            catch (Exception ex)
            {
                _crashesService.LogError(ex, Settings.Username ?? string.Empty, nameof(LoginPageViewModel), nameof(CheckStatus));
            }

            // Reached only after a non-200 response or a caught exception.
            Device.BeginInvokeOnMainThread(() =>
            {
                SpinnerIsRunning = false;
            });

            return string.Empty;
        }

        #endregion Titles, Packages, HeroAndCarousel Data

        /// <summary>
        /// Does nothing when leaving the page and does not call the base implementation.
        /// </summary>
        public override void OnNavigatedFrom(INavigationParameters parameters)
        {
        }

        /// <summary>
        /// A restored connection triggers no action on this page.
        /// </summary>
        protected override void OnInternetConnectionBack(bool refresh)
        {
        }

        /// <summary>
        /// A lost connection moves the user off the login page, passing false to
        /// NavigateAwayFromLogin.
        /// </summary>
        protected override void OnInternetConnectionLost()
        {
            NavigateAwayFromLogin(false);
        }
    }
}
