/*
 * Backs a registration screen. RegisterCommand runs three field validators, and each one writes
 * its own error label. Only when all three pass does ProceedToRegister post the trimmed email, ZIP
 * code and password to the data service. A reply with status 200 and a token in its first data
 * item stores the token and ZIP in Settings and fetches the customer status; for a sales-rep
 * session with representative data it also sends a cart coupon and the rep details, each step
 * logging and swallowing its own errors. It then returns the shop tab to its root and closes the
 * modals, while CloseCommand can cancel the shared cancellation source of the request in flight.
 */
using System;
using EldeVia.Exceptions;
using EldeVia.Extensions;
using EldeVia.Models;
using EldeVia.Services.Analytics;
using EldeVia.Services.Api;
using EldeVia.Services.Crashes;
using EldeVia.Views.SalesRep;
using System.Text.RegularExpressions;
using System.Windows.Input;
using Xamarin.Forms;
using System.Threading.Tasks;
using Acr.UserDialogs;
using System.Threading;
using Rg.Plugins.Popup.Contracts;
using Polly.Timeout;
using System.Collections.Generic;
using EldeVia.Views.Shopping;
using Prism;
using Prism.Events;
using Prism.Ioc;
using Prism.Navigation;
using Prism.Services;

namespace EldeVia.ViewModels
{
    /// <summary>
    /// Handle screen events and wrap services.
    /// </summary>
    public class SRRegisterPageViewModel : BaseConnectedVM
    {
        /// <summary>
        /// Holds the most recent registration reply; ProceedToRegister reads its StatusCode,
        /// Data[0].Token and ErrorList after the call returns.
        /// </summary>
        private ReturnItem<User> _userItem;
        private string _userEmail;
        private string _zipCode;
        private string _passValidationLbl;
        private string _userValidationLbl;
        private string _zipValidationLbl;
        private Color passPHColor;
        private string pass;
        private bool _spinnerIsRunning;
        private System.Windows.Input.ICommand _registerCommand;
        private System.Windows.Input.ICommand _closeCommand;
        private bool _showPassword;
        /// <summary>
        /// Replaced with a new source on every registration attempt that passes the connectivity
        /// check, and null before the first one; CloseComAsync cancels whichever source is current.
        /// </summary>
        private CancellationTokenSource userCancellationSource;

        /// <summary>
        /// Raises change notification only when Equals reports a different reply, so assigning the
        /// same instance again is silent.
        /// </summary>
        public ReturnItem<User> _user
        {
            get => _userItem;
            set
            {
                if (Equals(_userItem, value))
                    return;
                _userItem = value;
                OnPropertyChanged(nameof(_user));
            }
        }

        /// <summary>
        /// Gets or sets the user's email.
        /// </summary>
        /// <value>The user's email.</value>
        public string UserEmail
        {
            get => _userEmail;
            set
            {
                if (string.Equals(_userEmail, value, StringComparison.Ordinal))
                    return;

                _userEmail = value;
                OnPropertyChanged(nameof(UserEmail));
            }
        }

        /// <summary>
        /// Gets or sets the ZIP code.
        /// </summary>
        public string ZipCode
        {
            get => this._zipCode;
            set
            {
                if (string.Equals(this._zipCode, value, StringComparison.Ordinal))
                    return;

                this._zipCode = value;
                this.OnPropertyChanged(nameof(this.ZipCode));
            }
        }

        public string UserValidationLbl
        {
            get => this._userValidationLbl;
            set
            {
                if (string.Equals(this._userValidationLbl, value, StringComparison.Ordinal))
                    return;

                this._userValidationLbl = value;
                this.OnPropertyChanged(nameof(this.UserValidationLbl));
            }
        }

        public string ZipValidationLbl
        {
            get => this._zipValidationLbl;
            set
            {
                if (string.Equals(this._zipValidationLbl, value, StringComparison.Ordinal))
                    return;

                this._zipValidationLbl = value;
                this.OnPropertyChanged(nameof(this.ZipValidationLbl));
            }
        }

        public string PassValidationLbl
        {
            get => this._passValidationLbl;
            set
            {
                if (string.Equals(this._passValidationLbl, value, StringComparison.Ordinal))
                    return;

                this._passValidationLbl = value;
                this.OnPropertyChanged(nameof(this.PassValidationLbl));
            }
        }
        /// <summary>
        /// Set to red in the constructor and on every password failure; no shown code sets any
        /// other color.
        /// </summary>
        public Color PassPHColor
        {
            get => this.passPHColor;
            set
            {
                if (this.passPHColor == value) return;
                this.passPHColor = value;
                OnPropertyChanged(nameof(this.PassPHColor));
            }
        }
        public string Pass
        {
            get => this.pass;
            set
            {
                // string.Equals without a comparison type is also ordinal, and two nulls count as
                // equal, so clearing an already-null password raises nothing.
                if (string.Equals(this.pass, value))
                    return;

                this.pass = value;
                this.OnPropertyChanged(nameof(this.Pass));
            }
        }

        public bool SpinnerIsRunning
        {
            get => _spinnerIsRunning;
            set
            {
                if (_spinnerIsRunning == value) return;
                _spinnerIsRunning = value;
                OnPropertyChanged(nameof(SpinnerIsRunning));
            }
        }

        /// <summary>
        /// True for ordinary users, who type their own password; OnNavigatingTo sets it false for
        /// sales reps, whose password is generated.
        /// </summary>
        public bool ShowPassword
        {
            get => this._showPassword;
            set
            {
                if (this._showPassword == value) return;

                this._showPassword = value;
                this.OnPropertyChanged(nameof(this.ShowPassword));
            }
        }

        public ICommand RegisterCommand
        {
            get => _registerCommand;
            set
            {
                if (Equals(_registerCommand, value)) return;
                _registerCommand = value;
                OnPropertyChanged(nameof(RegisterCommand));
            }
        }

        public ICommand CloseCommand
        {
            get => _closeCommand;
            set
            {
                if (Equals(_closeCommand, value)) return;
                _closeCommand = value;
                OnPropertyChanged(nameof(CloseCommand));
            }
        }

        #region -- Public constructors --
        /// <summary>
        /// Initializes a new instance of the <see cref="SRRegisterPageViewModel"/> class.
        /// </summary>
        public SRRegisterPageViewModel(IDataServices dataService, INavigationService navigationService, IAnalyticsService analyticsService, ICrashesService crashesService, IUserDialogs userDialog, IPopupNavigation popupNavigation) : base(dataService, navigationService, crashesService, analyticsService, userDialog, popupNavigation)
        {          
            // Written to the field directly, so no notification fires during construction;
            // OnNavigatingTo then sets the real value.
            this._showPassword = true;//Set for default

            this.PassPHColor = Color.Red;
            
            // Both commands wrap async methods; Execute returns to the caller as soon as the first
            // awaited call yields.
            RegisterCommand = new Command(async () => await RegisterAsync());
            CloseCommand = new Command(async () => await CloseComAsync());

            SpinnerIsRunning = false;
        }

        /// <summary>
        /// Cancels the token of any request in flight before leaving, so that a pending Register
        /// call can end early.
        /// </summary>
        private async Task CloseComAsync()
        {
            try
            {
                if (userCancellationSource != null)
                {
                    if (!userCancellationSource.IsCancellationRequested)
                        userCancellationSource.Cancel();
                }
            }
            catch (Exception)
            {
            }
            // Any exception raised while cancelling is ignored above, so the spinner is always
            // cleared and the page always goes back.
            this.SpinnerIsRunning = false;
            // Passes no navigation parameters; the two flags are Prism's modal-navigation and
            // animation options.
            await _navigationService.GoBackAsync(null, true, false);
        }
        #endregion
        #region -- Public Methods --
        /// <summary>
        /// Every validator runs even after an earlier one fails, so one tap fills every label that
        /// applies; for example, a blank email and a ZIP of "1234" both show messages at once.
        /// </summary>
        public async Task RegisterAsync()
        {
            var isValid = true;

            // Validators only write labels on failure, so clearing them first removes messages
            // left over from a previous attempt for fields that are now valid.
            this.UserValidationLbl = string.Empty;
            this.ZipValidationLbl = string.Empty;
            this.PassValidationLbl = string.Empty;

            if (this.ValidateEmail() == false)
                isValid = false;

            if (this.ValidateZipCode() == false)
                isValid = false;

            if (this.ValidatePassword() == false)
                isValid = false;

            if (isValid)
            {
                await ProceedToRegister();
            }
        }

        public bool ValidateEmail()
        {
            var emailRegex = new Regex(@"^[a-z0-9!#$%&'*+/=?^_`{|}~-]+(?:\.[a-z0-9!#$%&'*+/=?^_`{|}~-]+)*@(?:[a-z0-9](?:[a-z0-9-]*[a-z0-9])?\.)+[a-z0-9](?:[a-z0-9-]*[a-z0-9])?$", RegexOptions.IgnoreCase | RegexOptions.Compiled);


            // Check that a username/email address was entered
            if (string.IsNullOrWhiteSpace(UserEmail))
            {
                this.UserValidationLbl = $"Please provide your email.";
                return false;
            }

            // The value is trimmed before matching, so surrounding spaces don't fail it; null and
            // blank input were already rejected above.
            if (emailRegex.IsMatch(UserEmail?.Trim()))
                return true;
            else
            {
                UserValidationLbl = $"Please check your Email.";
                return false;
            }

        }

        public bool ValidateZipCode()
        {
            // Check that a ZIP code was entered
            if (string.IsNullOrWhiteSpace(this.ZipCode))
            {
                this.ZipValidationLbl = $"Please provide your Postal Zip Code.";
                return false;
            }
            // Five digits, optionally followed by a hyphen or one whitespace character and four
            // more digits: "12345", "12345-6789" and "12345 6789" pass, while "1234" and
            // "12345-678" fail. The value is not trimmed here, so " 12345" fails even though
            // ProceedToRegister trims it later.
            var pattern = @"^\d{5}(?:[-\s]\d{4})?$";

            var result = Regex.Match(this.ZipCode, pattern);

            if (result.Success)
                return true;
            else
            {
                this.ZipValidationLbl = $"Please check your Postal Zip Code.";
                return false;
            }

        }
        public bool ValidatePassword()
        {
            // Check that a password was entered
            if (string.IsNullOrWhiteSpace(this.Pass))
            {
                this.PassValidationLbl = $"Please provide a password.";
                this.PassPHColor = Color.Red;
                return false;
            }

            // An empty or null result means the password passed; any other text lists the missing
            // requirements and is appended below the header line of the label.
            var validatematchresult = PasswordValidator.CheckStrength(this.Pass);

            if (string.IsNullOrEmpty(validatematchresult))
                return true;
            else
            {
                this.PassPHColor = Color.Red;
                this.PassValidationLbl = $"Please provide a password. Make sure to have:{Environment.NewLine}{validatematchresult}";
                return false;
            }

        }

        /// <summary>
        /// Assumes the three validators have passed, because it trims UserEmail, ZipCode and Pass
        /// without null checks; a null value throws, and the final catch logs it. The spinner is
        /// switched on only after the connectivity check succeeds.
        /// </summary>
        public async Task ProceedToRegister()
        {
            if (this.IsDisconnected())
            {
                // Spinner changes are queued to the UI thread with BeginInvokeOnMainThread, so
                // they take effect later rather than at this line.
                Xamarin.Forms.Device.BeginInvokeOnMainThread(() => SpinnerIsRunning = false);

                await _userDialog.AlertAsync("Please check your internet connection and try again.", "Conectivity Issues");
                return;
            }

            Xamarin.Forms.Device.BeginInvokeOnMainThread(() => SpinnerIsRunning = true);

            try
            {
                //call rest api
                userCancellationSource = new CancellationTokenSource();

                var dataForm = new Dictionary<string, string>
                {
                    {"Email", UserEmail.Trim()}, {"ZipCode", ZipCode.Trim()}, { "Password", Pass.Trim() }
                };

                // The reply replaces _user; every later step, including the follow-up calls, takes
                // its token from Data[0] of this value.
                this._user = await this._dataService.Register(Settings.NST, "application/json", dataForm, userCancellationSource.Token);

                // DataIsNotNull chooses between the branch that inspects the reply and the generic
                // "Could not complete" alert.
                if (ResponseExtensions.DataIsNotNull(PrismApplicationBase.Current, this._user))
                {
                    // Success needs all three conditions: a non-null status, a status of 200 and a
                    // non-empty first token. Any other reply with data shows the server's error
                    // list.
                    if (this._user.StatusCode != null && this._user.StatusCode.Equals(200) && !string.IsNullOrEmpty(this._user.Data[0].Token))
                    {
                        // The token is stored before the follow-up calls, which also receive it
                        // directly from the reply.
                        Settings.Token = this._user.Data[0].Token;

                        //Getting Status Info in a separate thread
                        await Task.Run(async () =>
                        {
                            try
                            {
                                // Runs on a pool thread but is awaited, so the status is set
                                // before IsGuest and ZipCode change; a failure is only logged and
                                // does not stop registration.
                                var status = await this._dataService.GetCustomerStatus(Settings.NST, this._user.Data[0].Token);
                                SetStatus(status?.CustomerStatus);
                            }
                            catch (NoConnectivityException ex)
                            {
                                _crashesService.LogError(ex, Settings.Username ?? string.Empty, nameof(SRRegisterPageViewModel), nameof(ProceedToRegister));
                            }
                            catch (EmptyResultException ex)
                            {
                                _crashesService.LogError(ex, Settings.Username ?? string.Empty, nameof(SRRegisterPageViewModel), nameof(ProceedToRegister));
                            }
                            catch (TaskCanceledException ex)
                            {
                                _crashesService.LogError(ex, Settings.Username ?? string.Empty, nameof(SRRegisterPageViewModel), nameof(ProceedToRegister));
                            }
                            catch (TimeoutRejectedException ex)
                            {
                                _crashesService.LogError(ex, Settings.Username ?? string.Empty, nameof(SRRegisterPageViewModel), nameof(ProceedToRegister));
                            }
                            catch (Exception ex)
                            {
                                _crashesService.LogError(ex, Settings.Username ?? string.Empty, nameof(SRRegisterPageViewModel), nameof(ProceedToRegister));
                            }

                            // Each follow-up step clears the spinner when it finishes, so the
                            // spinner can disappear while later steps are still running.
                            Xamarin.Forms.Device.BeginInvokeOnMainThread(() => SpinnerIsRunning = false);
                        });

                        // Marks the session as registered and keeps the trimmed ZIP for later
                        // screens.
                        Settings.IsGuest = false;
                        Settings.ZipCode = ZipCode.Trim();

                        // The coupon and rep-details calls run only for sales-rep sessions; when
                        // no representative data exists, the warning is shown and navigation still
                        // continues.
                        if (Settings.IsSalesRep)
                        {
                            if (Settings.SalesRepresentative != null)
                            {
                                //Update cart
                                await Task.Run(async () =>
                                {
                                    try
                                    {
                                        // Applies the representative's PromoCode to the new user's
                                        // cart, with an UpdateType of "Create".
                                        var couponForm = new Dictionary<string, string>
                                        {
                                            { "CouponCode", Settings.SalesRepresentative.PromoCode }, { "UpdateType", "Create" }
                                        };

                                        await this._dataService.UpdateCartCoupon(Settings.NST, this._user.Data[0].Token, couponForm);
                                    }
                                    catch (NoConnectivityException ex)
                                    {
                                        _crashesService.LogError(ex, Settings.Username ?? string.Empty, nameof(SRRegisterPageViewModel), nameof(ProceedToRegister));
                                    }
                                    catch (EmptyResultException ex)
                                    {
                                        _crashesService.LogError(ex, Settings.Username ?? string.Empty, nameof(SRRegisterPageViewModel), nameof(ProceedToRegister));
                                    }
                                    catch (TaskCanceledException ex)
                                    {
                                        _crashesService.LogError(ex, Settings.Username ?? string.Empty, nameof(SRRegisterPageViewModel), nameof(ProceedToRegister));
                                    }
                                    catch (TimeoutRejectedException ex)
                                    {
                                        _crashesService.LogError(ex, Settings.Username ?? string.Empty, nameof(SRRegisterPageViewModel), nameof(ProceedToRegister));
                                    }
                                    catch (Exception ex)
                                    {
                                        _crashesService.LogError(ex, Settings.Username ?? string.Empty, nameof(SRRegisterPageViewModel), nameof(ProceedToRegister));
                                    }

                                    Xamarin.Forms.Device.BeginInvokeOnMainThread(() => SpinnerIsRunning = false);
                                });

                                //Update Information
                                await Task.Run(async () =>
                                {
                                    try
                                    {
                                        // SalesRepName is filled from the representative's
                                        // PromoCode, together with the Source and Event values.
                                        var salesRepForm = new Dictionary<string, string>
                                        {
                                            { "SalesRepName", Settings.SalesRepresentative.PromoCode }, { "Source", Settings.SalesRepresentative.Source }, { "Event", Settings.SalesRepresentative.Event }
                                        };

                                        await this._dataService.UpdateSalesRepInfo_GS(Settings.NST, this._user.Data[0].Token, salesRepForm);
                                    }
                                    catch (NoConnectivityException ex)
                                    {
                                        _crashesService.LogError(ex, Settings.Username ?? string.Empty, nameof(SRRegisterPageViewModel), nameof(ProceedToRegister));
                                    }
                                    catch (EmptyResultException ex)
                                    {
                                        _crashesService.LogError(ex, Settings.Username ?? string.Empty, nameof(SRRegisterPageViewModel), nameof(ProceedToRegister));
                                    }
                                    catch (TaskCanceledException ex)
                                    {
                                        _crashesService.LogError(ex, Settings.Username ?? string.Empty, nameof(SRRegisterPageViewModel), nameof(ProceedToRegister));
                                    }
                                    catch (TimeoutRejectedException ex)
                                    {
                                        _crashesService.LogError(ex, Settings.Username ?? string.Empty, nameof(SRRegisterPageViewModel), nameof(ProceedToRegister));
                                    }
                                    catch (Exception ex)
                                    {
                                        _crashesService.LogError(ex, Settings.Username ?? string.Empty, nameof(SRRegisterPageViewModel), nameof(ProceedToRegister));
                                    }

                                    Xamarin.Forms.Device.BeginInvokeOnMainThread(() => SpinnerIsRunning = false);
                                });
                            }
                            else
                            {
                                await _userDialog.AlertAsync("No Sales Rep info provided, Please update your profile.", "Warning!");
                            }
                        }

                        try
                        {
                            // Uses null-conditionals, so a missing application, main page or
                            // shop-tab page just skips the pop. Any exception in this navigation
                            // block is swallowed, so a completed registration is never reported as
                            // failed.
                            var currentPage = PrismApplicationBase.Current?.MainPage?.GetNavigationPage(PRINORATabs.ShopTab);

                            if (currentPage != null
                                && currentPage.CurrentPage?.Navigation?.NavigationStack != null
                                && currentPage.CurrentPage.Navigation.NavigationStack.Count > 0)
                            {
                                // Pops without animation; the root is then checked, so the message
                                // is sent only when that root is a ShoppingPage.
                                await currentPage.Navigation?.PopToRootAsync(false);

                                //After popping to ShoppingPage then send message to scroll and check the status
                                var shopTab = currentPage.RootPage as ShoppingPage;
                                if (shopTab != null)
                                {
                                    // Sent with the shopping page as sender and the message name
                                    // "Scroll"; only subscribers registered for type object and
                                    // that name receive it.
                                    MessagingCenter.Send<object>(shopTab, "Scroll");
                                }
                            }

                            //Pop all the modals of RegistePageView
                            await NavigationExtensions.PopModalToRoot();

                            currentPage = null;
                        }
                        catch (Exception)
                        {

                        }
                    }
                    else
                    {
                        // Adds a newline after each entry: ["Email taken", "Weak"] becomes "Email
                        // taken\nWeak\n", and an empty list gives an alert with no text.
                        string errors = string.Empty;
                        //Convert List<string> to lines of string
                        foreach (var error in _user.ErrorList)
                        {
                            errors += error + Environment.NewLine;
                        }

                        await _userDialog.AlertAsync(errors, "Registration Failed");
                        errors = string.Empty;
                    }
                }
                else
                {
                    // Reached when the reply carries no usable data; this path clears the spinner
                    // itself because it returns before the final reset.
                    Xamarin.Forms.Device.BeginInvokeOnMainThread(() => SpinnerIsRunning = false);

                    await _userDialog.AlertAsync("Could not complete the request, please try again.", "Registration Failed");
                    return;
                }
            }
            catch (NoConnectivityException ex)
            {
                // Connectivity, empty-result, cancellation and general errors are only logged,
                // with no alert; a cancellation from CloseComAsync ends here.
                _crashesService.LogError(ex, Settings.Username ?? string.Empty, nameof(SRRegisterPageViewModel), nameof(ProceedToRegister));
            }
            catch (EmptyResultException ex)
            {
                _crashesService.LogError(ex, Settings.Username ?? string.Empty, nameof(SRRegisterPageViewModel), nameof(ProceedToRegister));
            }
            catch (TaskCanceledException ex)
            {
                _crashesService.LogError(ex, Settings.Username ?? string.Empty, nameof(SRRegisterPageViewModel), nameof(ProceedToRegister));
            }
            catch (TimeoutRejectedException ex)
            {
                // Only a timeout alerts the user, and it does so before logging, so the log entry
                // waits until the dialog is closed.
                await _userDialog.AlertAsync("There was a communication error, request timed out, please try to submit again.", "Communication Error");

                //Send to Crashes and try to open a ticket
                _crashesService.LogError(ex, Settings.Username ?? string.Empty, nameof(SRRegisterPageViewModel), nameof(ProceedToRegister));
            }
            catch (Exception ex)
            {
                _crashesService.LogError(ex, Settings.Username ?? string.Empty, nameof(SRRegisterPageViewModel), nameof(ProceedToRegister));
            }

            // Clears the spinner after every path that did not return early, including the
            // logged-exception paths.
            Xamarin.Forms.Device.BeginInvokeOnMainThread(() => SpinnerIsRunning = false);
        }
        #endregion -- Public Methods --
        #region -- Overrides --
        public override void OnNavigatedFrom(INavigationParameters parameters)
        {
            //Called when navigating from this page
        }

        public override void OnNavigatedTo(INavigationParameters parameters)
        {
            //Used when we need to pass parameter
        }

        /// <summary>
        /// Runs before the page appears. Sales reps get a generated password with ShowPassword
        /// false, so ValidatePassword later checks that generated value; other users see the field
        /// and type their own password.
        /// </summary>
        public override void OnNavigatingTo(INavigationParameters parameters)
        {
            if (Settings.IsSalesRep)
            {
                this.ShowPassword = false;
                this.Pass = PasswordValidator.RandomPassword();
            }
            else
            {
                this.ShowPassword = true;
            }
        }
        protected override void OnInternetConnectionBack(bool refresh)
        {
            //Used when Internet is back
        }
        #endregion -- Overrides --
    }

}
