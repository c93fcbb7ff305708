/*
 * Backs the registration page, which takes an email, password and zip code for a direct sign-up,
 * or a profile from Google or Facebook sign-in, and sends either one to the data service; an Apple
 * sign-in can also be started from here. Register validates the form and passes it to
 * ProceedToRegister. The Google and Facebook handlers attach a one-shot event handler to their
 * client, build a NetworkAuthData from the returned profile and pass it to SocialRegister. Both
 * registration paths share the _user result and userCancellationSource, which GoBack cancels. On
 * success they store the token in Settings, call CheckStatus and then NavigateAway, which resets
 * the shop tab and closes the modal. OnNavigatingTo must run first: it sets the page texts,
 * decides which social buttons are shown and supplies the zip code that both request payloads
 * carry.
 */
using Acr.UserDialogs;
using Plugin.GoogleClient;
using Plugin.GoogleClient.Shared;
using Plugin.Settings;
using Prism.Navigation;
using Rg.Plugins.Popup.Contracts;
using EldeVia.Exceptions;
using EldeVia.Extensions;
using EldeVia.Models;
using EldeVia.Services.Analytics;
using EldeVia.Services.Api;
using EldeVia.Services.Apple;
using EldeVia.Services.Crashes;
using EldeVia.Views;
using EldeVia.Views.Shopping;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Essentials;
using Xamarin.Forms;
using Plugin.FacebookClient;
using JWT;
using JWT.Serializers;
using JWT.Algorithms;
using Plugin.DeviceInfo;

namespace EldeVia.ViewModels
{
    /// <summary>
    /// Derives from BaseConnectedVM. The base class receives the injected services and supplies the
    /// members used here without being declared in this class, such as _dataService, _userDialog,
    /// IsDisconnected, SetStatus and the connectivity callbacks overridden near the end.
    /// </summary>
    public class RegisterPageViewModel : BaseConnectedVM
    {
        /// <summary>
        /// Backing store for the private _zipCode property. In this class it is set only from the
        /// "zip" navigation parameter in OnNavigatingTo.
        /// </summary>
        string _zipCodeValue;
        /// <summary>
        /// Backing store for _user, which holds the last response from Register or SocialRegister.
        /// Both methods read Data[0].Token and ErrorList from it.
        /// </summary>
        ReturnItem<User> _userResult;
        string _userEmail;
        string _title;
        string _pageDesc;
        string _btnTxt;
        string _fbkBtnTxt;
        string _googBtnTxt;
        string _userValidationLbl;
        /// <summary>
        /// ZipCodeErrLbl serves as the page's general error line, not only for the zip code. The
        /// social handlers, ProceedToRegister and SocialRegister all write their messages into it.
        /// </summary>
        string _zipCodeErrLbl = string.Empty;
        string _pass;
        string _passValidationLbl;
        bool _zipCodeErrLblIsVisible;
        Color _passPHColor;
        bool _spinnerIsRunning;
        /// <summary>
        /// Starts true. OnNavigatingTo sets it to false in sales rep mode, where the password is
        /// generated rather than typed.
        /// </summary>
        bool _showPassword = true;

        ICommand _registerCommand;
        ICommand _closeCommand;
        ICommand _LoginCommand;
        ICommand _OnRegisterWithFacebookCommand;
        ICommand _OnRegisterWithGoogleCommand;
        ICommand _OnRegisterWithAppleCommand;

        /// <summary>
        /// All social visibility flags start hidden. OnNavigatingTo shows Google and Facebook
        /// outside sales rep mode, and the constructor decides on Apple.
        /// </summary>
        bool _socialsAreVisible = false;
        bool _fbkIsVisible = false;
        bool _ggleIsVisible = false;
        bool _appleIsVisible = false;

        /// <summary>
        /// Platform service resolved through DependencyService in the constructor rather than taken
        /// as a constructor parameter like the other services.
        /// </summary>
        IAppleSignInService appleSignInService;
        IFacebookClient _facebookService;
        IGoogleClientManager _googleService;

        /// <summary>
        /// Replaced by a new source at the start of each ProceedToRegister or SocialRegister call,
        /// so GoBack only cancels the request that is currently in flight.
        /// </summary>
        CancellationTokenSource userCancellationSource;

        #region --Public Properties--
        /// <summary>
        /// Publicly exposed despite the underscore name. Register and SocialRegister assign the
        /// service response here before they inspect it.
        /// </summary>
        public ReturnItem<User> _user
        {
            get { return _userResult; }
            set
            {
                // The static object.Equals accepts null on either side, so clearing or first
                // setting the value does not throw.
                if (Equals(_user, value))
                {
                    return;
                }

                _userResult = value;
                OnPropertyChanged();
            }
        }
        /// <summary>
        /// Every bindable property below follows the same shape. It returns early when the new
        /// value equals the old one (ordinal comparison for strings, == for bools and colors,
        /// Equals for commands), so bindings are notified only of real changes.
        /// </summary>
        public string UserEmail
        {
            get { return _userEmail; }
            set
            {
                if (string.Equals(_userEmail, value, StringComparison.Ordinal))
                {
                    return;
                }

                _userEmail = value;
                OnPropertyChanged();
            }
        }
        public string Title
        {
            get { return _title; }
            set
            {
                if (string.Equals(_title, value, StringComparison.Ordinal))
                {
                    return;
                }

                _title = value;
                OnPropertyChanged();
            }
        }
        public string PageDesc
        {
            get { return _pageDesc; }
            set
            {
                if (string.Equals(_pageDesc, value, StringComparison.Ordinal))
                {
                    return;
                }

                _pageDesc = value;
                OnPropertyChanged();
            }
        }
        public string BtnTxt
        {
            get { return _btnTxt; }
            set
            {
                if (string.Equals(_btnTxt, value, StringComparison.Ordinal))
                {
                    return;
                }

                _btnTxt = value;
                OnPropertyChanged();
            }
        }
        public string FbkBtnTxt
        {
            get { return _fbkBtnTxt; }
            set
            {
                if (string.Equals(_fbkBtnTxt, value, StringComparison.Ordinal))
                {
                    return;
                }

                _fbkBtnTxt = value;
                OnPropertyChanged();
            }
        }
        public string GoogBtnTxt
        {
            get { return _googBtnTxt; }
            set
            {
                if (string.Equals(_googBtnTxt, value, StringComparison.Ordinal))
                {
                    return;
                }

                _googBtnTxt = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Private but still raises OnPropertyChanged. It is read when building both request
        /// payloads and is checked for blanks by Register.
        /// </summary>
        string _zipCode
        {
            get { return _zipCodeValue; }
            set
            {
                if (string.Equals(_zipCodeValue, value, StringComparison.Ordinal))
                {
                    return;
                }

                _zipCodeValue = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// ValidateEmail writes a message here only when validation fails. Nothing in this class
        /// clears it after a later success.
        /// </summary>
        public string UserValidationLbl
        {
            get { return _userValidationLbl; }
            set
            {
                if (string.Equals(_userValidationLbl, value, StringComparison.Ordinal))
                {
                    return;
                }

                _userValidationLbl = value;
                OnPropertyChanged();
            }
        }

        public string ZipCodeErrLbl
        {
            get { return _zipCodeErrLbl; }
            set
            {
                if (string.Equals(_zipCodeErrLbl, value, StringComparison.Ordinal))
                {
                    return;
                }

                _zipCodeErrLbl = value;
                OnPropertyChanged();
            }
        }
        public bool ZipCodeErrLblIsVisible
        {
            get { return _zipCodeErrLblIsVisible; }
            set
            {
                if (_zipCodeErrLblIsVisible == value)
                {
                    return;
                }
                _zipCodeErrLblIsVisible = value;
                OnPropertyChanged();
            }
        }
        /// <summary>
        /// Either typed by the user or, in sales rep mode, filled by
        /// PasswordValidator.RandomPassword in OnNavigatingTo.
        /// </summary>
        public string Pass
        {
            get { return _pass; }
            set
            {
                if (string.Equals(_pass, value, StringComparison.Ordinal))
                {
                    return;
                }

                _pass = value;
                OnPropertyChanged();
            }
        }
        /// <summary>
        /// ValidatePass always sets this together with PassPHColor: red for an empty password,
        /// green when strong, orange when too weak.
        /// </summary>
        public string PassValidationLbl
        {
            get { return _passValidationLbl; }
            set
            {
                if (string.Equals(_passValidationLbl, value, StringComparison.Ordinal))
                {
                    return;
                }

                _passValidationLbl = value;
                OnPropertyChanged();
            }
        }
        public Color PassPHColor
        {
            get { return _passPHColor; }
            set
            {
                if (_passPHColor == value)
                {
                    return;
                }
                _passPHColor = value;
                OnPropertyChanged();
            }
        }
        /// <summary>
        /// The async flows mostly change this through Device.BeginInvokeOnMainThread, so the bound
        /// indicator is updated on the UI thread.
        /// </summary>
        public bool SpinnerIsRunning
        {
            get { return _spinnerIsRunning; }
            set
            {
                if (_spinnerIsRunning == value)
                {
                    return;
                }
                _spinnerIsRunning = value;
                OnPropertyChanged();
            }
        }
        public bool ShowPassword
        {
            get { return _showPassword; }
            set
            {
                if (_showPassword == value)
                {
                    return;
                }
                _showPassword = value;
                OnPropertyChanged();
            }
        }
        /// <summary>
        /// The command properties are assigned once, in the constructor. Their setters exist so
        /// bindings can be notified if a command is ever replaced.
        /// </summary>
        public ICommand RegisterCommand
        {
            get { return _registerCommand; }
            set
            {
                if (Equals(_registerCommand, value))
                {
                    return;
                }

                _registerCommand = value;
                OnPropertyChanged();
            }
        }
        public ICommand CloseCommand
        {
            get { return _closeCommand; }
            set
            {
                if (Equals(_closeCommand, value))
                {
                    return;
                }

                _closeCommand = value;
                OnPropertyChanged();
            }
        }
        public ICommand LoginCommand
        {
            get { return _LoginCommand; }
            set
            {
                if (Equals(_LoginCommand, value))
                {
                    return;
                }

                _LoginCommand = value;
                OnPropertyChanged();
            }
        }
        public ICommand OnRegisterWithFacebookCommand
        {
            get { return _OnRegisterWithFacebookCommand; }
            set
            {
                if (Equals(_OnRegisterWithFacebookCommand, value))
                {
                    return;
                }

                _OnRegisterWithFacebookCommand = value;
                OnPropertyChanged();
            }
        }
        public ICommand OnRegisterWithGoogleCommand
        {
            get { return _OnRegisterWithGoogleCommand; }
            set
            {
                if (Equals(_OnRegisterWithGoogleCommand, value))
                {
                    return;
                }

                _OnRegisterWithGoogleCommand = value;
                OnPropertyChanged();
            }
        }
        public ICommand OnRegisterWithAppleCommand
        {
            get { return _OnRegisterWithAppleCommand; }
            set
            {
                if (Equals(_OnRegisterWithAppleCommand, value))
                {
                    return;
                }

                _OnRegisterWithAppleCommand = value;
                OnPropertyChanged();
            }
        }


        /// <summary>
        /// Shown only outside sales rep mode. OnNavigatingTo switches it together with
        /// ShowPassword.
        /// </summary>
        public bool SocialsAreVisible
        {
            get { return _socialsAreVisible; }
            set
            {
                if (_socialsAreVisible == value)
                {
                    return;
                }

                _socialsAreVisible = value;
                OnPropertyChanged();
            }
        }
        public bool FbkIsVisible
        {
            get { return _fbkIsVisible; }
            set
            {
                if (_fbkIsVisible == value)
                {
                    return;
                }


                _fbkIsVisible = value;
                OnPropertyChanged();
            }
        }
        public bool GgleIsVisible
        {
            get { return _ggleIsVisible; }
            set
            {
                if (_ggleIsVisible == value)
                {
                    return;
                }

                _ggleIsVisible = value;
                OnPropertyChanged();
            }
        }
        public bool AppleIsVisible
        {
            get { return _appleIsVisible; }
            set
            {
                if (_appleIsVisible == value)
                {
                    return;
                }

                _appleIsVisible = value;
                OnPropertyChanged();
            }
        }



        #endregion

        /// <summary>
        /// Wires the commands, takes the Google and Facebook client singletons, and decides whether
        /// the Apple button appears.
        /// </summary>
        public RegisterPageViewModel(IDataServices dataService,
            INavigationService navigationService,
            ICrashesService crashesService,
            IAnalyticsService analyticsService,
            IUserDialogs userDialog,
            IPopupNavigation popupNavigation)
            : base(dataService, navigationService, crashesService, analyticsService, userDialog, popupNavigation)
        {
            appleSignInService = DependencyService.Get<IAppleSignInService>();

            // The Command objects wrap async lambdas, so Execute returns as soon as the first
            // await yields rather than when registration ends.
            RegisterCommand = new Command(async () => await Register());
            OnRegisterWithFacebookCommand = new Command(async () => await RegisterWithFacebookAsync());
            OnRegisterWithGoogleCommand = new Command(async () => await RegisterWithGoogleAsync());
            // Bound directly to a synchronous method, unlike the other social commands.
            OnRegisterWithAppleCommand = new Command(RegisterWithAppleAsync);
            CloseCommand = new Command(GoBack);
            // Opens the login screen through the Prism route "LoginPage".
            LoginCommand = new Command(async () => await _navigationService.NavigateAsync("LoginPage"));

            SpinnerIsRunning = false;

            // Both clients come from the plugins' static Current instances, so event handlers
            // attached to them live beyond any single call.
            _facebookService = CrossFacebookClient.Current;
            _googleService = CrossGoogleClient.Current;

            // The Apple button is shown only on iOS, and only when the platform service reports
            // that sign-in is available.
            AppleIsVisible = DeviceInfo.Platform.Equals(DevicePlatform.iOS) && appleSignInService.IsAvailable;
        }

        /// <summary>
        /// Refuses in sales rep mode; otherwise it just starts the Apple sign-in. No result from
        /// that sign-in is read in this method.
        /// </summary>
        private void RegisterWithAppleAsync()
        {
            // Each social entry point repeats this sales rep check, in addition to OnNavigatingTo
            // hiding the social buttons in that mode.
            if (Settings.IsSalesRep)
            {
                _userDialog.Alert($"Social Registration is Unavailable in Sales Rep Mode");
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
        /// Starts a Google login and handles its outcome in a handler attached to OnLogin. A
        /// completed login with both an email and an id continues to SocialRegister.
        /// </summary>
        async Task RegisterWithGoogleAsync()
        {
            if (Settings.IsSalesRep)
            {
                _userDialog.Alert($"Social Registration is Unavailable in Sales Rep Mode");
                return;
            }

            try
            {
                // Clears the shared error line so a message from an earlier attempt does not stay
                // visible during the new one.
                ZipCodeErrLbl = string.Empty;
                ZipCodeErrLblIsVisible = false;

                // Drops any existing Google session before a new login starts.
                if (!string.IsNullOrEmpty(_googleService.ActiveToken)) { _googleService.Logout(); }

                EventHandler<GoogleClientResultEventArgs<GoogleUser>> userLoginDelegate = null;

                userLoginDelegate = async (object sender, GoogleClientResultEventArgs<GoogleUser> e) =>
                {
                    // Only Completed moves on to registration. The other handled statuses show an
                    // alert, and any unlisted status falls through to the unsubscribe.
                    switch (e.Status)
                    {
                        case GoogleActionStatus.Completed:
                            // The email is checked before the id, so a profile with neither one
                            // gets the email message.
                            if (string.IsNullOrWhiteSpace(e.Data?.Email))
                            {
                                Device.BeginInvokeOnMainThread(() =>
                                {
                                    ZipCodeErrLbl = $"Your social account does not contain an email, an email is required to continue";
                                    ZipCodeErrLblIsVisible = true;
                                });

                            }
                            else if (string.IsNullOrWhiteSpace(e.Data?.Id))
                            {
                                Device.BeginInvokeOnMainThread(() =>
                                {
                                    ZipCodeErrLbl = $"Google failed to provide authorization ID please try again.";
                                    ZipCodeErrLblIsVisible = true;
                                });

                            }
                            else
                            {
                                NetworkAuthData data = new NetworkAuthData
                                {
                                    Id = e.Data?.Id,
                                    Email = e.Data?.Email,
                                    FullName = e.Data?.Name,
                                    FirstName = e.Data?.GivenName,
                                    LastName = e.Data?.FamilyName,
                                    Provider = SocialProvider.Google,
                                    Zipcode = _zipCode
                                };

                                // Logout follows even when registration fails, because
                                // SocialRegister catches its own exceptions and returns normally.
                                await SocialRegister(data);
                                _googleService.Logout();
                            }
                            break;
                        case GoogleActionStatus.Canceled:
                            // Failure statuses use the page's DisplayAlert on the current MainPage
                            // instead of _userDialog.
                            await Xamarin.Forms.Application.Current.MainPage.DisplayAlert("Google Auth", "Canceled", "Ok");
                            break;
                        case GoogleActionStatus.Error:
                            await Xamarin.Forms.Application.Current.MainPage.DisplayAlert("Google Auth", "Error", "Ok");
                            break;
                        case GoogleActionStatus.Unauthorized:
                            await Xamarin.Forms.Application.Current.MainPage.DisplayAlert("Google Auth", "Unauthorized", "Ok");
                            break;
                    }

                    // Detaching after any status keeps the handler to one run per login. A later
                    // attempt attaches a fresh handler.
                    _googleService.OnLogin -= userLoginDelegate;
                };

                // The handler is attached before LoginAsync is called, so the OnLogin event raised
                // for this attempt reaches it.
                _googleService.OnLogin += userLoginDelegate;
                await _googleService.LoginAsync();
            }
            catch (Exception)
            {
            }
        }
        /// <summary>
        /// Facebook counterpart of the Google flow. It requests profile data and handles the JSON
        /// reply in an OnUserData handler.
        /// </summary>
        async Task RegisterWithFacebookAsync()
        {
            if (Settings.IsSalesRep)
            {
                _userDialog.Alert($"Social Registration is Unavailable in Sales Rep Mode");
                return;
            }

            try
            {
                ZipCodeErrLbl = string.Empty;
                ZipCodeErrLblIsVisible = false;

                // Drops any existing Facebook session before profile data is requested again.
                if (_facebookService.IsLoggedIn) { _facebookService.Logout(); }

                EventHandler<FBEventArgs<string>> userDataDelegate = null;

                userDataDelegate = async (object sender, FBEventArgs<string> e) =>
                {
                    // Null event arguments are ignored.
                    if (e == null) return;

                    switch (e.Status)
                    {
                        case FacebookActionStatus.Completed:
                            // The JSON in e.Data is deserialized into FacebookProfile on a
                            // thread-pool thread via Task.Run.
                            var facebookProfile = await Task.Run(() =>
                            {
                                return Newtonsoft.Json.JsonConvert.DeserializeObject<FacebookProfile>(e.Data);
                            });

                            // Same order as the Google branch: a missing email is reported first,
                            // then a missing id.
                            if (string.IsNullOrWhiteSpace(facebookProfile.Email))
                            {
                                Device.BeginInvokeOnMainThread(() =>
                                {
                                    ZipCodeErrLbl = $"Your social account does not contain an email, an email is required to continue";
                                    ZipCodeErrLblIsVisible = true;
                                });

                            }
                            else if (string.IsNullOrWhiteSpace(facebookProfile.Id))
                            {
                                Device.BeginInvokeOnMainThread(() =>
                                {
                                    ZipCodeErrLbl = $"Facebook failed to provide authorization ID please try again.";
                                    ZipCodeErrLblIsVisible = true;
                                });

                            }
                            else
                            {
                                // FullName joins the first and last names with one space, so a
                                // missing last name leaves a trailing space.
                                NetworkAuthData data = new NetworkAuthData
                                {
                                    Email = facebookProfile.Email,
                                    FullName = $"{facebookProfile.FirstName} {facebookProfile.LastName}",
                                    FirstName = facebookProfile.FirstName,
                                    LastName = facebookProfile.LastName,
                                    Id = facebookProfile.Id,
                                    Provider = SocialProvider.FaceBook,
                                    Zipcode = _zipCode
                                };

                                if (facebookProfile != null)
                                {
                                    await SocialRegister(data);
                                }

                                // Logout runs after the SocialRegister attempt, whatever its
                                // result.
                                _facebookService.Logout();
                            }
                            break;
                    }

                    _facebookService.OnUserData -= userDataDelegate;
                };

                _facebookService.OnUserData += userDataDelegate;

                // The "email" permission is requested so that the profile can include the address
                // the Completed branch requires.
                string[] fbRequestFields = { "email", "first_name", "gender", "last_name" };
                string[] fbPermisions = { "email" };

                await _facebookService.RequestUserDataAsync(fbRequestFields, fbPermisions);
            }
            catch (Exception)
            {
            }
        }
        /// <summary>
        /// Cancels any registration request in flight, stops the spinner and closes the modal page
        /// without animation.
        /// </summary>
        public void GoBack()
        {
            try
            {
                // Skips cancelling when there is no source or it has already been cancelled. The
                // catch keeps a failed Cancel from blocking the navigation below.
                if (userCancellationSource != null && !userCancellationSource.IsCancellationRequested)
                {
                    userCancellationSource.Cancel();
                }
            }
            catch (Exception)
            {
            }

            // The spinner reset and the modal pop are posted together to the UI thread, so GoBack
            // returns before the page closes.
            Device.BeginInvokeOnMainThread(async () =>
            {
                SpinnerIsRunning = false;
                await _navigationService.GoBackAsync(useModalNavigation: true, animated: false);
            });
        }

        /// <summary>
        /// Each check runs even when an earlier one fails, so the email and password messages can
        /// appear together. A blank zip code stops the attempt without writing any label.
        /// </summary>
        public async Task Register()
        {
            bool needToExit = false;

            if (!ValidateEmail())
            {
                needToExit = true;
            }
            if (!ValidatePass())
            {
                needToExit = true;
            }
            if (string.IsNullOrWhiteSpace(_zipCode))
            {
                needToExit = true;
            }
            if (needToExit)
            {
                return;
            }

            // The shared error line is cleared only after every check passes, just before the
            // request is made.
            ZipCodeErrLbl = string.Empty;
            ZipCodeErrLblIsVisible = false;
            await ProceedToRegister();
        }

        /// <summary>
        /// Sets the label and placeholder color, then returns whether the password may be
        /// submitted.
        /// </summary>
        public bool ValidatePass()
        {
            if (string.IsNullOrWhiteSpace(Pass))
            {
                PassPHColor = Color.Red;
                PassValidationLbl = "Please provide a password.";
                return false;
            }
            // CheckStrength returns null or empty for an acceptable password. Otherwise its text
            // is shown after "Password Complexity: ".
            string validationError = PasswordValidator.CheckStrength(Pass);
            if (String.IsNullOrEmpty(validationError))
            {
                PassValidationLbl = "Password Strong!";
                PassPHColor = Color.Green;
                return true;
            }

            PassValidationLbl = "Password Complexity: " + validationError;
            PassPHColor = Color.Orange;
            return false;
        }
        public bool ValidateEmail()
        {
            Regex rgx = new Regex(@"^[a-z0-9!#$%&'*+/=?^_`{|}~-]+(?:\.[a-z0-9!#$%&'*+/=?^_`{|}~-]+)*@(?:[a-z0-9](?:[a-z0-9-]*[a-z0-9])?\.)+[a-z0-9](?:[a-z0-9-]*[a-z0-9])?$", RegexOptions.IgnoreCase | RegexOptions.Compiled);

            // The blank check runs first. The regex then tests the trimmed text, so surrounding
            // spaces pass, and ProceedToRegister trims the email too.
            if (string.IsNullOrWhiteSpace(UserEmail))
            {
                UserValidationLbl = "Please provide your email.";
                return false;
            }
            if (!rgx.IsMatch(UserEmail?.Trim()))
            {
                UserValidationLbl = "Please check your Email.";
                return false;
            }
            return true;
        }

        /// <summary>
        /// Sends the email sign-up, and on success stores the session and, in sales rep mode,
        /// attaches rep data. Timeouts are the only errors shown to the user; other exceptions are
        /// just logged.
        /// </summary>
        public async Task ProceedToRegister()
        {

            // When offline, it only stops the spinner and returns, with no message shown.
            if (IsDisconnected())
            {
                Xamarin.Forms.Device.BeginInvokeOnMainThread(() =>
                {
                    SpinnerIsRunning = false;
                });
                return;
            }
            // Repeats the blank checks for callers that reach this method without going through
            // Register.
            if (string.IsNullOrWhiteSpace(UserEmail) ||
                string.IsNullOrWhiteSpace(Pass))
            {
                return;
            }
            Xamarin.Forms.Device.BeginInvokeOnMainThread(() =>
            {
                SpinnerIsRunning = true;
            });
            // toRet becomes 1 only on a timeout. It defers the timeout alert until after the try
            // statement, together with the exception kept in timeoutException.
            int toRet = 0;
            Polly.Timeout.TimeoutRejectedException timeoutException = null;
            try
            {
                // A fresh source for each attempt lets GoBack cancel exactly this request.
                userCancellationSource = new CancellationTokenSource();

                // The email and password are trimmed, but the zip code is sent as it came in the
                // navigation parameter.
                Dictionary<string, string> payLoad = new Dictionary<string, string>()
                {
                    { "Email", UserEmail.Trim() },
                    { "ZipCode", _zipCode },
                    { "Password", Pass.Trim() },
                };


                // The response replaces _user, which the branches below read through Data[0] and
                // ErrorList.
                _user = await _dataService.Register(Settings.NST, "application/json", payLoad, userCancellationSource.Token);


                // Success requires status 200 and a non-empty token in the first Data item.
                // Anything else goes to the error branch.
                if (_user != null &&
                    _user.StatusCode == 200 &&
                    !string.IsNullOrEmpty(_user.Data[0].Token))
                {
                    // The token and username are saved to Settings before CheckStatus and the
                    // calls after it run.
                    Settings.IsGuest = false;
                    Settings.Username = UserEmail;
                    Settings.Token = _user.Data[0].Token;
                    // The direct sign-up logs a fixed label to analytics, while SocialRegister
                    // logs the provider instead.
                    _analyticsService.GA_Register("PRINORA");

                    // The returned status string is ignored here. CheckStatus applies it through
                    // SetStatus itself.
                    await CheckStatus(_user.Data[0].Token);

                    // In sales rep mode the rep's promo code is applied to the cart and the rep
                    // info is recorded. Each call has its own try, so a failure in one neither
                    // stops the other nor blocks NavigateAway.
                    if (Settings.IsSalesRep)
                    {
                        if (Settings.SalesRepresentative != null)
                        {
                            await Task.Run(async () =>
                            {
                                try
                                {
                                    // Applies the rep's PromoCode to the cart with an UpdateType
                                    // of "Create".
                                    Dictionary<string, string> payLoad_Coupon = new Dictionary<string, string>()
                                    {
                                        { "CouponCode", Settings.SalesRepresentative.PromoCode },
                                        { "UpdateType", "Create" },
                                    };
                                    await _dataService.UpdateCartCoupon(Settings.NST, _user.Data[0].Token, payLoad_Coupon);
                                }
                                catch (NoConnectivityException ex)
                                {
                                    _crashesService.LogError(ex, Settings.Username ?? string.Empty, nameof(RegisterPageViewModel), nameof(ProceedToRegister));
                                }
                                catch (EmptyResultException ex)
                                {
                                    _crashesService.LogError(ex, Settings.Username ?? string.Empty, nameof(RegisterPageViewModel), nameof(ProceedToRegister));
                                }
                                catch (TaskCanceledException ex)
                                {
                                    _crashesService.LogError(ex, Settings.Username ?? string.Empty, nameof(RegisterPageViewModel), nameof(ProceedToRegister));
                                }
                                catch (Polly.Timeout.TimeoutRejectedException ex)
                                {
                                    _crashesService.LogError(ex, Settings.Username ?? string.Empty, nameof(RegisterPageViewModel), nameof(ProceedToRegister));
                                }
                                catch (Exception ex)
                                {
                                    _crashesService.LogError(ex, Settings.Username ?? string.Empty, nameof(RegisterPageViewModel), nameof(ProceedToRegister));
                                }
                            });



                            await Task.Run(async () =>
                            {
                                try
                                {
                                    // Sends the rep's PromoCode under the SalesRepName key, along
                                    // with Source and Event.
                                    Dictionary<string, string> payLoad_GS = new Dictionary<string, string>()
                                    {
                                        { "SalesRepName", Settings.SalesRepresentative.PromoCode },
                                        { "Source", Settings.SalesRepresentative.Source },
                                        { "Event", Settings.SalesRepresentative.Event },
                                    };
                                    await _dataService.UpdateSalesRepInfo_GS(Settings.NST, _user.Data[0].Token, payLoad_GS);
                                }
                                catch (NoConnectivityException ex)
                                {
                                    _crashesService.LogError(ex, Settings.Username ?? string.Empty, nameof(RegisterPageViewModel), nameof(ProceedToRegister));
                                }
                                catch (EmptyResultException ex)
                                {
                                    _crashesService.LogError(ex, Settings.Username ?? string.Empty, nameof(LoginPageViewModel), nameof(ProceedToRegister));
                                }
                                catch (TaskCanceledException ex)
                                {
                                    _crashesService.LogError(ex, Settings.Username ?? string.Empty, nameof(RegisterPageViewModel), nameof(ProceedToRegister));
                                }
                                catch (Polly.Timeout.TimeoutRejectedException ex)
                                {
                                    _crashesService.LogError(ex, Settings.Username ?? string.Empty, nameof(RegisterPageViewModel), nameof(ProceedToRegister));
                                }
                                catch (Exception ex)
                                {
                                    _crashesService.LogError(ex, Settings.Username ?? string.Empty, nameof(RegisterPageViewModel), nameof(ProceedToRegister));
                                }
                            });
                        }
                        else
                        {
                            // With no rep data the user only gets a warning. Registration is
                            // already complete, and navigation still follows.
                            await _userDialog.AlertAsync("No Sales Rep info provided, Please update your profile.", "Warning!");
                        }
                    }
                    else
                    {
                        // Outside sales rep mode the customer device record is updated instead.
                        await EldeVia.Extensions.UpdateDeviceInfo.UpdateCustomerDevice(_dataService, true);
                    }


                    // Saves the zip code to Settings and closes the page.
                    await NavigateAway(_zipCode);

                }
                else
                {
                    // Shows the server's first error message in the shared label. When the list is
                    // null or empty, a generic alert appears instead.
                    if (_user?.ErrorList != null)
                    {
                        if (_user?.ErrorList.Count > 0)
                        {
                            Xamarin.Forms.Device.BeginInvokeOnMainThread(() =>
                            {
                                ZipCodeErrLbl = _user.ErrorList.FirstOrDefault();
                                ZipCodeErrLblIsVisible = true;
                            });
                        }
                        else
                        {
                            await _userDialog.AlertAsync("Could not complete the request, please try again.", "Registration Failed");
                        }
                    }
                    else
                    {
                        await _userDialog.AlertAsync("Could not complete the request, please try again.", "Registration Failed");
                    }
                }
            }
            catch (NoConnectivityException ex)
            {
                // These handlers only log, so the user gets no feedback for these errors; the
                // spinner is reset at the end.
                _crashesService.LogError(ex, Settings.Username ?? string.Empty, nameof(RegisterPageViewModel), nameof(ProceedToRegister));
            }
            catch (EmptyResultException ex)
            {
                _crashesService.LogError(ex, Settings.Username ?? string.Empty, nameof(RegisterPageViewModel), nameof(ProceedToRegister));
            }
            catch (TaskCanceledException ex)
            {
                _crashesService.LogError(ex, Settings.Username ?? string.Empty, nameof(RegisterPageViewModel), nameof(ProceedToRegister));
            }
            catch (Polly.Timeout.TimeoutRejectedException ex)
            {
                // The timeout is remembered here and reported to the user and the crash log after
                // the try statement ends.
                timeoutException = ex;
                toRet = 1;
            }
            catch (Exception ex)
            {
                _crashesService.LogError(ex, Settings.Username ?? string.Empty, nameof(RegisterPageViewModel), nameof(ProceedToRegister));
            }

            if (toRet == 1)
            {
                await _userDialog.AlertAsync("There was a communication error, request timed out, please try to submit again.", "Communication Error");
                _crashesService.LogError(timeoutException, Settings.Username ?? string.Empty, nameof(RegisterPageViewModel), nameof(ProceedToRegister));
            }

            // Runs on every path that reaches the end, including success, where NavigateAway has
            // already posted the modal close.
            Device.BeginInvokeOnMainThread(() =>
            {
                SpinnerIsRunning = false;
            });
        }


        /// <summary>
        /// Sends a provider id, email and zip code for social sign-up, then follows the same
        /// session and navigation steps as ProceedToRegister, always updating device info.
        /// </summary>
        public async Task SocialRegister(NetworkAuthData ProviderData)
        {
            // Null provider data or no connection stops the spinner and returns without a message.
            if (ProviderData == null || IsDisconnected())
            {
                Xamarin.Forms.Device.BeginInvokeOnMainThread(() =>
                {
                    SpinnerIsRunning = false;
                });
                return;
            }

            // Always uses the page's current zip code, whatever the caller put in ProviderData.
            ProviderData.Zipcode = _zipCode;

            Xamarin.Forms.Device.BeginInvokeOnMainThread(() =>
            {
                SpinnerIsRunning = true;
            });
            int toRet = 0;
            Polly.Timeout.TimeoutRejectedException timeoutException = null;
            try
            {
                userCancellationSource = new CancellationTokenSource();

                // These keys are lowercase, unlike the direct sign-up payload. Provider goes into
                // a string dictionary and into GA_Register, so SocialProvider members are strings.
                Dictionary<string, string> payLoad = new Dictionary<string, string>()
                    {
                        { "email", ProviderData.Email },
                        { "zipcode", ProviderData.Zipcode },
                        { "id", ProviderData.Id },
                        { "provider", ProviderData.Provider },
                    };

                // Uses a fresh cancellation source like ProceedToRegister, so GoBack can cancel
                // this call too.
                _user = await _dataService.SocialRegister(Settings.NST, "application/json", payLoad, userCancellationSource.Token);


                // The response is checked through the DataIsNotNull extension before its
                // StatusCode or Data are read.
                if (Xamarin.Forms.Application.Current.DataIsNotNull(_user))
                {
                    if (_user.StatusCode == 200 &&
                        !string.IsNullOrEmpty(_user.Data[0].Token))
                    {
                        Settings.IsGuest = false;
                        Settings.Token = _user.Data[0].Token;
                        // The provider data and its email are kept as the session's social data
                        // and username.
                        Settings.SocailData = ProviderData;
                        Settings.Username = ProviderData.Email;
                        _analyticsService.GA_Register(ProviderData.Provider);

                        await CheckStatus(_user.Data[0].Token);
                        await EldeVia.Extensions.UpdateDeviceInfo.UpdateCustomerDevice(_dataService, true);

                        await NavigateAway(ProviderData.Zipcode);
                    }
                    else
                    {
                        // Each server error is followed by a newline. For example, errors "A" and
                        // "B" produce "A\nB\n" in the label.
                        string msg = string.Empty;

                        foreach (var item in _user.ErrorList)
                            msg += item + System.Environment.NewLine;

                        Xamarin.Forms.Device.BeginInvokeOnMainThread(() =>
                        {
                            ZipCodeErrLbl = msg;
                            ZipCodeErrLblIsVisible = true;
                        });
                    }
                }
                else
                {
                    // This branch resets the spinner itself because its return skips the reset at
                    // the end of the method.
                    Xamarin.Forms.Device.BeginInvokeOnMainThread(() =>
                    {
                        SpinnerIsRunning = false;
                    });
                    await _userDialog.AlertAsync("Could not complete the request, please try again.", "Registration Failed");
                    return;
                }

            }
            catch (NoConnectivityException ex)
            {
                // These handlers only log. A timeout instead sets toRet so that an alert can
                // follow.
                _crashesService.LogError(ex, Settings.Username ?? string.Empty, nameof(RegisterPageViewModel), nameof(ProceedToRegister));
            }
            catch (EmptyResultException ex)
            {
                _crashesService.LogError(ex, Settings.Username ?? string.Empty, nameof(RegisterPageViewModel), nameof(ProceedToRegister));
            }
            catch (TaskCanceledException ex)
            {
                _crashesService.LogError(ex, Settings.Username ?? string.Empty, nameof(RegisterPageViewModel), nameof(ProceedToRegister));
            }
            catch (Polly.Timeout.TimeoutRejectedException ex)
            {
                timeoutException = ex;
                toRet = 1;
            }
            catch (Exception ex)
            {
                _crashesService.LogError(ex, Settings.Username ?? string.Empty, nameof(RegisterPageViewModel), nameof(ProceedToRegister));
            }

            // On timeout the spinner is stopped before the alert, then the kept exception is
            // logged.
            if (toRet == 1)
            {
                Xamarin.Forms.Device.BeginInvokeOnMainThread(() =>
                {
                    SpinnerIsRunning = false;
                });
                await _userDialog.AlertAsync("There was a communication error, request timed out, please try to submit again.", "Communication Error");
                _crashesService.LogError(timeoutException, Settings.Username ?? string.Empty, nameof(RegisterPageViewModel), nameof(ProceedToRegister));
            }

            Device.BeginInvokeOnMainThread(() =>
            {
                SpinnerIsRunning = false;
            });
        }

        /// <summary>
        /// Stores the zip code, returns the shop tab to its root page and asks it to scroll, then
        /// closes this modal with fromLogin set. Exceptions here are swallowed.
        /// </summary>
        async Task NavigateAway(string zip)
        {
            try
            {
                Settings.ZipCode = zip;

                // Looks up the shop tab's NavigationPage through the GetNavigationPage extension.
                // It is null when there is no main page.
                NavigationPage shoppingNavigationPage = Xamarin.Forms.Application.Current?.MainPage?.GetNavigationPage(PRINORATabs.ShopTab);

                if (shoppingNavigationPage != null &&
                    shoppingNavigationPage.CurrentPage?.Navigation?.NavigationStack != null &&
                    shoppingNavigationPage.CurrentPage.Navigation.NavigationStack.Count > 0)
                {
                    // Pops the shop tab to its root without animation before the modal is closed.
                    await shoppingNavigationPage.Navigation?.PopToRootAsync(false);

                    ShoppingPage shoppingPage = shoppingNavigationPage.RootPage as ShoppingPage;

                    if (shoppingPage != null)
                    {
                        // Sends a "Scroll" message through MessagingCenter with the shop root page
                        // as sender. Only subscribers listening on that message receive it.
                        MessagingCenter.Send<object>(shoppingPage, "Scroll");
                    }
                }

                // The modal close is posted to the UI thread and not awaited, so NavigateAway
                // returns before the page has closed.
                Device.BeginInvokeOnMainThread(async () =>
                {
                    await _navigationService.GoBackAsync(new NavigationParameters { { "fromLogin", true } }, useModalNavigation: true, animated: false);
                });
                shoppingNavigationPage = null;
            }
            catch (Exception)
            {


            }
        }

        /// <summary>
        /// Both navigation callbacks are empty overrides. All page setup happens in OnNavigatingTo.
        /// </summary>
        public override void OnNavigatedFrom(INavigationParameters parameters)
        {
        }

        public override void OnNavigatedTo(INavigationParameters parameters)
        {
        }

        /// <summary>
        /// Loads the display strings, configures sales rep or normal mode, and takes the zip code
        /// from the navigation parameters.
        /// </summary>
        public override void OnNavigatingTo(INavigationParameters parameters)
        {
            RegistrationPageStringResources registrationResources = new RegistrationPageStringResources();
            Title = registrationResources.registerTitle;
            PageDesc = registrationResources.registerMsg;
            BtnTxt = registrationResources.registerBtn;
            FbkBtnTxt = registrationResources.facebookBtnTxt;
            GoogBtnTxt = registrationResources.googleBtnTxt;

            if (Settings.IsSalesRep)
            {
                // In sales rep mode both flags become false, and a random password is generated so
                // the rep never types one.
                SocialsAreVisible = ShowPassword = false;
                Pass = PasswordValidator.RandomPassword();
            }
            else
            {
                SocialsAreVisible = ShowPassword = true;
                // Google and Facebook are shown only in normal mode. The Apple flag stays as the
                // constructor set it.
                GgleIsVisible = FbkIsVisible = true;
            }

            string zip;

            // Without a "zip" parameter, _zipCode keeps its previous value, which starts as null,
            // and Register then stops at its zip check.
            if (parameters.TryGetValue("zip", out zip))
            {
                _zipCode = zip;
            }

        }



        /// <summary>
        /// Builds a JWT whose single claim, NST_KEY, holds the production or UAT key. The choice
        /// depends on whether Settings.API equals the production endpoint, and the token is signed
        /// with API.NST_SECRET_Value.
        /// </summary>
        string getNST()
        {
            string key = Settings.API.Equals(API.Prod_REST_Endpoint) ? API.Prod_NST_KEY_Value : API.UAT_NST_KEY_Value;

            Dictionary<string, object> payLoad = new Dictionary<string, object>()
                {
                    { "NST_KEY", key },
                };

            // HMAC-SHA512 is symmetric, so the same secret both signs the token and verifies it.
            IJwtAlgorithm algorithm = new HMACSHA512Algorithm(); // symmetric
            IJsonSerializer serializer = new JsonNetSerializer();
            IBase64UrlEncoder urlEncoder = new JwtBase64UrlEncoder();
            IJwtEncoder encoder = new JwtEncoder(algorithm, serializer, urlEncoder);

            return encoder.Encode(payLoad, API.NST_SECRET_Value);
        }

        protected override void OnInternetConnectionBack(bool refresh)
        {
        }
        /// <summary>
        /// Losing the connection calls the base NavigateAwayFromLogin with false. Regaining it does
        /// nothing here.
        /// </summary>
        protected override void OnInternetConnectionLost()
        {
            NavigateAwayFromLogin(false);
        }


        /// <summary>
        /// Returns the customer status string, or empty when offline, when the response is not 200,
        /// or when any exception is logged. On success it also applies the status and sets the
        /// analytics user.
        /// </summary>
        async Task<string> CheckStatus(string token)
        {
            string toRet = string.Empty;
            try
            {
                if (IsDisconnected())
                {
                    return string.Empty;
                }

                // Uses the token passed in rather than reading it from Settings, though both
                // callers store that same token in Settings first.
                ReturnItem<Dummy> _statusResponse = await _dataService.GetCustomerStatus(Settings.NST, token);

                if (_statusResponse != null &&
                _statusResponse.StatusCode == 200)
                {
                    SetStatus(_statusResponse.CustomerStatus);
                    _analyticsService.GA_SetUser(_statusResponse.CustomerGuid, _statusResponse.CustomerRegDate, _statusResponse.CustomerStatus);
                    return _statusResponse.CustomerStatus;
                }
            }
            catch (NoConnectivityException ex)
            {
                _crashesService.LogError(ex, Settings.Username ?? string.Empty, nameof(RegisterPageViewModel), nameof(CheckStatus));
            }
            catch (EmptyResultException ex)
            {
                _crashesService.LogError(ex, Settings.Username ?? string.Empty, nameof(RegisterPageViewModel), nameof(CheckStatus));
            }
            catch (TaskCanceledException ex)
            {
                _crashesService.LogError(ex, Settings.Username ?? string.Empty, nameof(RegisterPageViewModel), nameof(CheckStatus));
            }
            catch (Polly.Timeout.TimeoutRejectedException ex)
            {
                _crashesService.LogError(ex, Settings.Username ?? string.Empty, nameof(RegisterPageViewModel), nameof(CheckStatus));
            }
            catch (Exception ex)
            {
                _crashesService.LogError(ex, Settings.Username ?? string.Empty, nameof(RegisterPageViewModel), nameof(CheckStatus));
            }

            return toRet;
        }



    }

}
