/*
 * Drives a password reset screen. It receives the reset email and token through navigation
 * parameters, checks a new password and its confirmation, and posts them to the data service's
 * ResetPassword call. Each text change re-raises BtnIsEnabled, so the submit button follows the
 * local rules. Submit fills Message and the field colors with any failed checks before it contacts
 * the server. A successful reply that carries a token is stored in Settings, device and customer
 * status are refreshed, and the app moves to the tabbed page; otherwise the server's error list is
 * shown. UI state changes are queued onto the main thread, and leaving the page cancels the
 * pending request.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;
using Acr.UserDialogs;
using Microsoft.AppCenter;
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
    /// <summary>
    /// Relies on the base class for the data, navigation, crash, analytics, dialog and popup
    /// services, and for the connectivity hooks overridden below.
    /// </summary>
    public class ResetPasswordPageViewModel : BaseConnectedVM
    {
        #region Variables
        string _title;
        /// <summary>
        /// Backs PassValidationText; within this class it is only cleared, in Update.
        /// </summary>
        string _messageValidation;
        /// <summary>
        /// Reset email and token, set in OnNavigatingTo and sent with the ResetPassword request.
        /// </summary>
        string _resetEmail;
        string _resetToken;
        string _newPass;
        string _confirmNewPass;
        string _message;
        Color _messageColor;
        Color _passColor;
        Color _confPassColor;
        Color _newPassColor;
        bool _isRunning;
        /// <summary>
        /// Only one input to BtnIsEnabled. It is cleared while a request is pending, and the getter
        /// also requires valid, matching passwords.
        /// </summary>
        bool _btnIsEnabled;
        /// <summary>
        /// Last server reply; Update and ErrorStop read it later on the main thread.
        /// </summary>
        ReturnItem<User> _confirmation;

        ICommand _submitCommand;
        ICommand _closeCommand;

        /// <summary>
        /// Recreated for each request and cancelled in OnNavigatedFrom, so leaving the page aborts
        /// the reset call in flight.
        /// </summary>
        CancellationTokenSource cancellationTokenSource;
        #endregion

        #region Properties
        public string Title
        {
            get => _title;
            set
            {
                if (string.Equals(_title, value, StringComparison.Ordinal))
                    return;

                _title = value;
                RaisePropertyChanged(nameof(Title));
            }
        }


        public string PassValidationText
        {
            get => _messageValidation;
            set
            {
                if (string.Equals(_messageValidation, value, StringComparison.Ordinal))
                    return;

                _messageValidation = value;
                RaisePropertyChanged(nameof(PassValidationText));
            }
        }

        /// <summary>
        /// Wraps _resetEmail with the same equality check and notification as the public
        /// properties.
        /// </summary>
        private string _email
        {
            get => _resetEmail;
            set
            {
                if (string.Equals(_resetEmail, value, StringComparison.Ordinal))
                    return;

                _resetEmail = value;
                RaisePropertyChanged(nameof(_email));
            }
        }

        /// <summary>
        /// Wraps _resetToken the same way as _email.
        /// </summary>
        private string _token
        {
            get => _resetToken;
            set
            {
                if (string.Equals(_resetToken, value, StringComparison.Ordinal))
                    return;

                _resetToken = value;
                RaisePropertyChanged(nameof(_token));
            }
        }

        public string NewPass
        {
            get => _newPass;
            set
            {
                if (string.Equals(_newPass, value, StringComparison.Ordinal))
                    return;

                // BtnIsEnabled's getter reads NewPass, so the button's state is announced again on
                // each text change; without this, a bound button would keep its old enabled state.
                SetProperty(ref _newPass, value);

                OnPropertyChanged(new System.ComponentModel.PropertyChangedEventArgs(nameof(BtnIsEnabled)));
                OnPropertyChanged(nameof(BtnIsEnabled));
            }
        }

        public string ConfirmNewPass
        {
            get => _confirmNewPass;
            set
            {
                if (string.Equals(_confirmNewPass, value, StringComparison.Ordinal))
                    return;

                // Same reason as in NewPass: the button's state depends on this text too.
                SetProperty(ref _confirmNewPass, value);

                OnPropertyChanged(new System.ComponentModel.PropertyChangedEventArgs(nameof(BtnIsEnabled)));
                OnPropertyChanged(nameof(BtnIsEnabled));
            }
        }

        public string Message
        {
            get => _message;
            set
            {
                if (string.Equals(_message, value, StringComparison.Ordinal))
                    return;

                _message = value;
                RaisePropertyChanged(nameof(Message));
            }
        }

        public Color MessageColor
        {
            get => _messageColor;
            set
            {
                if (_messageColor == value)
                    return;

                _messageColor = value;
                RaisePropertyChanged(nameof(MessageColor));
            }
        }

        public Color PassColor
        {
            get => _passColor;
            set
            {
                if (_passColor == value)
                    return;

                _passColor = value;
                RaisePropertyChanged(nameof(PassColor));
            }
        }

        public Color ConfPassColor
        {
            get => _confPassColor;
            set
            {
                if (_confPassColor == value)
                    return;

                _confPassColor = value;
                RaisePropertyChanged(nameof(ConfPassColor));
            }
        }

        public Color NewPassColor
        {
            get => _newPassColor;
            set
            {
                if (_newPassColor == value)
                    return;

                _newPassColor = value;
                RaisePropertyChanged(nameof(NewPassColor));
            }
        }

        public bool SpinnerIsRunning
        {
            get => _isRunning;
            set
            {
                if (_isRunning == value)
                    return;

                _isRunning = value;
                RaisePropertyChanged(nameof(SpinnerIsRunning));
            }
        }

        public bool BtnIsEnabled
        {
            // True only when the stored flag is set, both fields are non-empty,
            // PasswordValidator.CheckStrength returns null or empty for NewPass, and the two
            // strings match exactly. For example, "Secret1" against "secret1" differs in case, so
            // the button stays disabled whatever the flag holds. The setter changes only the flag.
            get => _btnIsEnabled && !string.IsNullOrEmpty(NewPass) && !string.IsNullOrEmpty(ConfirmNewPass) && string.IsNullOrEmpty(PasswordValidator.CheckStrength(NewPass)) && NewPass.Equals(ConfirmNewPass);
            set
            {
                if (_btnIsEnabled == value)
                    return;

                _btnIsEnabled = value;
                RaisePropertyChanged(nameof(BtnIsEnabled));
            }
        }

        public ReturnItem<User> Confirmation
        {
            get => _confirmation;
            set
            {
                if (Equals(Confirmation, value))
                    return;

                _confirmation = value;
                RaisePropertyChanged(nameof(Confirmation));
            }
        }

        public ICommand SubmitCommand
        {
            get => _submitCommand;
            set
            {
                if (Equals(_submitCommand, value))
                    return;

                _submitCommand = value;
                RaisePropertyChanged(nameof(SubmitCommand));
            }
        }

        public ICommand CloseCommand
        {
            get => _closeCommand;
            set
            {
                if (Equals(_closeCommand, value))
                    return;

                _closeCommand = value;
                RaisePropertyChanged(nameof(CloseCommand));
            }
        }

        #endregion
        #region Constructor
        public ResetPasswordPageViewModel(IDataServices dataService, INavigationService navigationService, IAnalyticsService analyticsService, ICrashesService crashesService, IUserDialogs userDialog, IPopupNavigation popupNavigation) : base(dataService, navigationService, crashesService, analyticsService, userDialog, popupNavigation)
        {
            // Title goes through its setter; the other fields are seeded directly. _btnIsEnabled
            // starts true, so at first only the password rules gate the button.
            Title = "PASSWORD RESET";
            _newPass = string.Empty;
            _confirmNewPass = string.Empty;
            _message = string.Empty;
            _messageColor = Color.Red;
            _passColor = Color.Black;
            _confPassColor = Color.Black;
            _newPassColor = Color.Black;
            _btnIsEnabled = true;

            SubmitCommand = new Command(async () => await Submit());
            // Goes back without passing any navigation parameters.
            CloseCommand = new Command(async () => await _navigationService.GoBackAsync(null, true, false));
        }
        #endregion

        #region Methods
        public async Task Submit()
        {

            // Re-entry guard: once StartSpinner has run, another tap returns here until the
            // spinner is cleared.
            if (SpinnerIsRunning)
                return;

            Device.BeginInvokeOnMainThread(() => StartSpinner());
            Message = string.Empty;

            // Resets all three field colors to the app's primaryTextColor resource, so only fields
            // that fail this pass turn red.
            PassColor = NewPassColor = ConfPassColor = (Color)Application.Current.Resources["primaryTextColor"];

            // The checks below add to Message, one line per failed rule. For example, NewPass ""
            // with ConfirmNewPass "x" gives only "New Password is Required.": the strength and
            // mismatch checks are skipped because NewPass is blank.
            if (string.IsNullOrWhiteSpace(NewPass))
            {
                Message += "New Password is Required." + Environment.NewLine;
                NewPassColor = Color.Red;
            }

            if (!string.IsNullOrWhiteSpace(NewPass) && !string.IsNullOrWhiteSpace(PasswordValidator.CheckStrength(NewPass)))
            {
                NewPassColor = Color.Red;
                Message += "Please use alphanumeric characters with at least one uppercase character." + Environment.NewLine;
            }

            if (string.IsNullOrWhiteSpace(ConfirmNewPass))
            {
                Message += "Confirm New Password is Required." + Environment.NewLine;
                ConfPassColor = Color.Red;
            }

            if (!string.IsNullOrWhiteSpace(NewPass) && !string.IsNullOrWhiteSpace(ConfirmNewPass) && !NewPass.Equals(ConfirmNewPass))
            {
                ConfPassColor = NewPassColor = Color.Red;
                Message += "The new password and confirmation password do not match.";
            }

            // Local checks are done, so the spinner stops here; NetworkFailed, Update, ErrorStop
            // and BtnState2 also clear it on their paths.
            Device.BeginInvokeOnMainThread(() => StopSpinner());

            // Uses the same rules as the button. If any of them failed, the messages above stay on
            // screen and nothing is sent.
            if (!BtnIsEnabled)
                return;

            // Clears the stored flag, so BtnIsEnabled reads false while the call is pending, and
            // resets the field colors.
            Device.BeginInvokeOnMainThread(() => BtnState());

            // When offline, the user is alerted and the spinner is stopped before any request is
            // built.
            if (IsDisconnected())
            {
                await _userDialog.AlertAsync("Please check your internet connection and try again.", "Conectivity Issues");
                Device.BeginInvokeOnMainThread(() => NetworkFailed());
                return;
            }

            try
            {
                // A new source for this attempt; OnNavigatedFrom cancels it.
                cancellationTokenSource = new CancellationTokenSource();
                // The keys are sent as written, and both passwords are trimmed before they are
                // sent.
                var input = new Dictionary<string, string>
                {
                    { "email", _email },
                    { "Token", _token },
                    { "NewPassword", NewPass.Trim() },
                    { "ConfirmNewPassword", ConfirmNewPass.Trim() }
                };

                Confirmation = await _dataService.ResetPassword(Settings.NST, "application/json", "", input, cancellationTokenSource.Token);

                // Success needs status 200 and at least one data item. If the first item has a
                // blank token, neither Update nor ErrorStop runs, and only BtnState2 below resets
                // the button.
                if (Confirmation?.StatusCode == 200 && Confirmation.Data != null && Confirmation.Data.Count > 0)
                {
                    if (!string.IsNullOrWhiteSpace(Confirmation.Data[0].Token))
                    {
                        // Signs the user in with the returned token: the AppCenter user id,
                        // username, guest flag and token all come from this reply and the reset
                        // email.
                        AppCenter.SetUserId(_email);

                        Settings.Username = _email;
                        Settings.IsGuest = false;
                        Settings.Token = Confirmation.Data[0].Token;

                        // Device registration is updated only for users who are not sales reps.
                        if (!Settings.IsSalesRep)
                            await UpdateDeviceInfo.UpdateCustomerDevice(_dataService, true);

                        var status = await _dataService.GetCustomerStatus(Settings.NST, Confirmation.Data[0].Token);

                        // The cart badge and status change only when the status call returns 200;
                        // navigation below happens either way.
                        if (status?.StatusCode == 200)
                        {
                            PrismApplicationBase.Current.UpdateCartBadge(status.TotalQtyInND, false);
                            SetStatus(status.CustomerStatus);
                        }
                        // Update is queued before navigation; it reads Confirmation.Data[0] and
                        // clears the password fields.
                        Device.BeginInvokeOnMainThread(() => Update());
                        // An absolute URI makes Prism replace the navigation stack, so going back
                        // does not return to this page.
                        await _navigationService.NavigateAsync(new Uri(Screens.AbsoluteURI + "/PRINORATabbedPage", UriKind.Absolute));
                    }
                }
                else
                {
                    // Any reply other than 200 with data shows the server's error list.
                    Device.BeginInvokeOnMainThread(() => ErrorStop());
                }
            }
            catch (NoConnectivityException ex)
            {
                // Connectivity and empty-result failures are only logged; the user sees no
                // message.
                _crashesService.LogError(ex, Settings.Username ?? string.Empty, nameof(ResetPasswordPageViewModel), nameof(Submit));
            }
            catch (EmptyResultException ex)
            {
                _crashesService.LogError(ex, Settings.Username ?? string.Empty, nameof(ResetPasswordPageViewModel), nameof(Submit));
            }
            catch (TaskCanceledException ex)
            {
                // Cancellation is logged without telling the user.
                _crashesService.LogError(ex, Settings.Username ?? string.Empty, nameof(ResetPasswordPageViewModel), nameof(Submit));
            }
            catch (TimeoutRejectedException ex)
            {
                // A timeout is the only caught failure that also alerts the user.
                await _userDialog.AlertAsync("There was a communication error, request timed out, please try to submit again.", "Communication Error");
                _crashesService.LogError(ex, Settings.Username ?? string.Empty, nameof(ResetPasswordPageViewModel), nameof(Submit));
            }
            catch (Exception ex)
            {
                // Every failure is logged with the current username, or an empty string when none
                // is set.
                _crashesService.LogError(ex, Settings.Username ?? string.Empty, nameof(ResetPasswordPageViewModel), nameof(Submit));
            }

            // Runs after every attempt that got past the offline check, success or failure, to set
            // the button flag again and stop the spinner.
            Device.BeginInvokeOnMainThread(() => BtnState2());
        }

        public override void OnNavigatedFrom(INavigationParameters parameters)
        {
            // Null before the first submit; otherwise cancels the latest request's token unless it
            // is already cancelled.
            if (cancellationTokenSource != null)
                if (!cancellationTokenSource.IsCancellationRequested)
                    cancellationTokenSource.Cancel();
        }

        public override void OnNavigatedTo(INavigationParameters parameters)
        {

        }

        /// <summary>
        /// Reads the email and token before the page appears. If either is missing or blank, the
        /// user is alerted and the page goes back, because the request needs both.
        /// </summary>
        public override async void OnNavigatingTo(INavigationParameters parameters)
        {
            if (parameters.TryGetValue(ScreensNavigationParameters.NavigationParameters, out NavigationParam navParameters))
            {
                if (navParameters != null)
                {
                    _email = navParameters.PasswordResetEmail;
                    _token = navParameters.PasswordResetToken;
                }
            }

            if (string.IsNullOrWhiteSpace(_email) || string.IsNullOrWhiteSpace(_token))
            {
                _userDialog.Alert("Unable to retrieve your data.");
                await _navigationService.GoBackAsync();
            }
        }

        protected override void OnInternetConnectionBack(bool refresh)
        {
        }

        protected override void OnInternetConnectionLost()
        {
            // Losing the connection hands off to the base class's NavigateAwayFromLogin with
            // false.
            NavigateAwayFromLogin(false);
        }

        /// <summary>
        /// Also sets the message color back to red, so messages after an earlier green success
        /// still read as errors.
        /// </summary>
        private void StartSpinner()
        {
            // SPINNER
            SpinnerIsRunning = true;
            // END SPINNER

            // RESTORES
            MessageColor = Color.Red;
            // END RESTORES
        }

        private void StopSpinner()
        {
            // SPINNER
            SpinnerIsRunning = false;
            // END SPINNER

            // RESTORES
            MessageColor = Color.Red;
            // END RESTORES
        }

        /// <summary>
        /// Marks a request as pending: BtnIsEnabled reads false until BtnState2 or ErrorStop sets
        /// the flag again.
        /// </summary>
        private void BtnState()
        {
            BtnIsEnabled = false;
            PassColor = NewPassColor = ConfPassColor = (Color)Xamarin.Forms.Application.Current.Resources["primaryTextColor"];
        }

        /// <summary>
        /// Only stops the spinner; the offline alert already told the user what happened.
        /// </summary>
        private void NetworkFailed()
        {
            // SPINNER
            SpinnerIsRunning = false;
            // END SPINNER
        }

        /// <summary>
        /// Success handler. It sets the flag again but empties NewPass and ConfirmNewPass, so
        /// BtnIsEnabled still reads false. The green message is the UserMsg of the first data item,
        /// so Confirmation must still hold the successful reply.
        /// </summary>
        private void Update()
        {
            _btnIsEnabled = true;
            // SPINNER
            SpinnerIsRunning = false;
            // END SPINNER
            // ERROR LABEL
            PassColor = ConfPassColor = NewPassColor = Color.Black;
            // RESTORES
            PassValidationText = NewPass = ConfirmNewPass = string.Empty;
            // Success Message
            Settings.Token = Confirmation.Data[0].Token;
            MessageColor = Color.Green;
            Message = Confirmation.Data[0].UserMsg;
            // END RESTORES
        }

        /// <summary>
        /// Puts each server error on its own line. For example, errors "A" and "B" give "A",
        /// newline, "B", newline. Two known messages, matched exactly including punctuation, also
        /// turn both password fields red. With no reply at all, the message is just "Error".
        /// </summary>
        private void ErrorStop()
        {
            MessageColor = Color.Red;

            string list = string.Empty;

            if (Confirmation != null)
            {
                foreach (string txt in Confirmation.ErrorList)
                {
                    list += txt + Environment.NewLine;

                    if (txt.Equals("The new password and confirmation password do not match."))
                    {
                        NewPassColor = ConfPassColor = Color.Red;
                    }
                    else if (txt.Equals("Please use alphanumeric characters with at least one uppercase character"))
                    {
                        NewPassColor = ConfPassColor = Color.Red;
                    }
                }
            }
            else
            {
                list = "Error";
            }

            // SPINNER
            SpinnerIsRunning = false;
            // END SPINNER
            BtnIsEnabled = true;
            MessageColor = Color.Red;
            Message = list;
        }

        /// <summary>
        /// Final reset after a request: sets the button flag again and stops the spinner.
        /// </summary>
        private void BtnState2()
        {
            BtnIsEnabled = true;
            // SPINNER
            SpinnerIsRunning = false;
            // END SPINNER
        }
        #endregion
    }
}
