/*
 * The view model behind a forgot-password screen binds an email field, a message with its colors,
 * a spinner flag and two commands. Submit checks the email with a regex, sends it through the data
 * service with a cancellable token, and updates the message and colors according to a 200 or 422
 * status code. GoBack cancels any pending request through the shared userCancellationSource and
 * pops the modal page. OnNavigatingTo loads the default strings into the page and saves the
 * default message in Msg, which Submit puts back four seconds after a success. A token-expired
 * message passed in navigation parameters can replace the default message and prefill the email.
 */
using System;
using System.Text.RegularExpressions;
using System.Windows.Input;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms;
using Acr.UserDialogs;
using Plugin.Settings.Abstractions;
using Polly.Timeout;
using Rg.Plugins.Popup.Contracts;
using EldeVia.Models;
using EldeVia.Services.Analytics;
using EldeVia.Services.Api;
using EldeVia.Exceptions;
using EldeVia.Services.Crashes;
using Prism.Navigation;

namespace EldeVia.ViewModels
{
    public class ForgotPasswordPageViewModel : BaseConnectedVM
    {
        private string _title;
        public string Title
        {
            get { return _title; }
            set
            {
                // Each setter returns early on an equal value, so bindings are notified only on
                // real changes.
                if (string.Equals(_title, value, StringComparison.Ordinal)) return;
                _title = value;
                OnPropertyChanged(nameof(Title));
            }
        }

        private string _email;
        public string Email
        {
            get { return _email; }
            set
            {
                if (string.Equals(_email, value, StringComparison.Ordinal)) return;
                _email = value;
                OnPropertyChanged(nameof(Email));
            }
        }

        private string _message;
        public string Message
        {
            get { return _message; }
            set
            {
                if (string.Equals(_message, value, StringComparison.Ordinal)) return;
                _message = value;
                OnPropertyChanged(nameof(Message));
            }
        }

        private string _forgotPassTitle;
        public string ForgotPassTitle
        {
            get { return _forgotPassTitle; }
            set
            {
                if (string.Equals(_forgotPassTitle, value, StringComparison.Ordinal)) return;
                _forgotPassTitle = value;
                OnPropertyChanged(nameof(ForgotPassTitle));
            }
        }

        private string _forgotPassBtnTxt;
        public string ForgotPassBtnTxt
        {
            get { return _forgotPassBtnTxt; }
            set
            {
                if (string.Equals(_forgotPassBtnTxt, value, StringComparison.Ordinal)) return;
                _forgotPassBtnTxt = value;
                OnPropertyChanged(nameof(ForgotPassBtnTxt));
            }
        }

        private Color _emailPHColor;
        public Xamarin.Forms.Color EmailPHColor
        {
            get { return _emailPHColor; }
            set
            {
                if (_emailPHColor == value) return;
                _emailPHColor = value;
                OnPropertyChanged(nameof(EmailPHColor));
            }
        }

        private Color _emailColor;
        public Xamarin.Forms.Color EmailColor
        {
            get { return _emailColor; }
            set
            {
                if (_emailColor == value) return;
                _emailColor = value;
                OnPropertyChanged(nameof(EmailColor));
            }
        }

        private Color _messageColor;
        public Xamarin.Forms.Color MessageColor
        {
            get { return _messageColor; }
            set
            {
                if (_messageColor == value) return;
                _messageColor = value;
                OnPropertyChanged(nameof(MessageColor));
            }
        }

        private bool _spinnerIsRunning;
        public bool SpinnerIsRunning
        {
            get { return _spinnerIsRunning; }
            set
            {
                if (_spinnerIsRunning == value) return;
                _spinnerIsRunning = value;
                OnPropertyChanged(nameof(SpinnerIsRunning));
            }
        }

        /// <summary>
        /// Holds the last response from ForgotPassword; Submit reads its StatusCode, Data and
        /// ErrorList.
        /// </summary>
        private ReturnItem<User> _confirmation;
        public ReturnItem<User> Confirmation
        {
            get { return _confirmation; }
            set
            {
                if (Equals(Confirmation, value)) return;
                _confirmation = value;
                OnPropertyChanged(nameof(Confirmation));
            }
        }

        private ICommand _submitCommand;
        public ICommand SubmitCommand
        {
            get { return _submitCommand; }
            set
            {
                if (Equals(_submitCommand, value)) return;
                _submitCommand = value;
                OnPropertyChanged(nameof(SubmitCommand));
            }
        }
        private ICommand _closeCommand;
        public ICommand CloseCommand
        {
            get { return _closeCommand; }
            set
            {
                if (Equals(_closeCommand, value)) return;
                _closeCommand = value;
                OnPropertyChanged(nameof(CloseCommand));
            }
        }

        /// <summary>
        /// The default message saved in OnNavigatingTo, which Submit puts back after a success
        /// message has shown for four seconds.
        /// </summary>
        private string Msg;
        /// <summary>
        /// Created anew by each Submit and cancelled by GoBack, so leaving the page can abort the
        /// request in flight.
        /// </summary>
        private CancellationTokenSource userCancellationSource = null;

        public ForgotPasswordPageViewModel(IDataServices dataService, INavigationService navigationService, ICrashesService crashesService,
                                           IAnalyticsService analyticsService, IUserDialogs userDialog, IPopupNavigation popupNavigation)
                                          : base(dataService, navigationService, crashesService, analyticsService, userDialog, popupNavigation)
        {
            // Sets the starting colors; EmailColor keeps its default until validation or a
            // response sets it.
            EmailPHColor = Color.Silver;
            MessageColor = Color.Gray;
            // The async lambda awaits Submit, which catches its own exceptions, so the command
            // does not surface request errors.
            SubmitCommand = new Command(async () => await Submit());
            CloseCommand = new Command(GoBack);
        }

        public async Task Submit()
        {
            // While the spinner is shown, a second tap returns at once instead of sending another
            // request.
            if (SpinnerIsRunning) return;
            if (ValidateInput())
            {
                Device.BeginInvokeOnMainThread(() => { SpinnerIsRunning = true; });

                // Errors in this method are logged through a locally created CrashesService rather
                // than the injected service.
                var errorLog = new CrashesService();

                try
                {
                    // The trimmed email is sent as form data under the key "email".
                    var forgotLostPasswordParams = new Dictionary<string, string>
                    {
                        { "email", Email.Trim() }
                    };

                    userCancellationSource = new CancellationTokenSource();

                    // ConfigureAwait(true) resumes on the captured context, so the bound
                    // properties below are set from that context.
                    Confirmation = await _dataService.ForgotPassword(Settings.NST, "application/json", forgotLostPasswordParams, userCancellationSource.Token).ConfigureAwait(true);

                    // Returning here still runs the finally block, which clears the spinner.
                    if (Confirmation == null) return;

                    if (Confirmation.StatusCode == 200)
                    {
                        Email = string.Empty;
                        // The success text is taken from the first element of Data.
                        Message = Confirmation.Data[0].UserMsg;
                        MessageColor = Color.Green;
                        // The chained assignment gives both EmailColor and EmailPHColor the
                        // application resource "primaryTextColor".
                        EmailColor = EmailPHColor = (Color)Application.Current.Resources["primaryTextColor"];

                        // The spinner is cleared before the delay so the success message is shown
                        // without it; after four seconds the message goes back to black with the
                        // default text in Msg.
                        Device.BeginInvokeOnMainThread(() => { SpinnerIsRunning = false; });
                        await Task.Delay(TimeSpan.FromSeconds(4)).ConfigureAwait(true);
                        MessageColor = Color.Black;
                        Message = Msg;
                    }
                    else if (Confirmation.StatusCode == 422)
                    {
                        // The error list is joined with one error per line, e.g. errors "a" and
                        // "b" give "a" + NewLine + "b" + NewLine. If the list is empty, the
                        // message stays empty and the colors are unchanged. Any status other than
                        // 200 or 422 changes nothing but the spinner.
                        Message = string.Empty;
                        foreach (var item in Confirmation.ErrorList)
                        {
                            Message = Message + item + Environment.NewLine;
                            MessageColor = EmailColor = Color.Red;
                        }
                        Device.BeginInvokeOnMainThread(() => { SpinnerIsRunning = false; });
                    }
                }
                catch (NoConnectivityException noConnectivity)
                {
                    Device.BeginInvokeOnMainThread(() => { SpinnerIsRunning = false; });
                    errorLog.LogError(noConnectivity, Settings.Username ?? string.Empty, "ForgotPasswordPageViewModel", "Submit");
                }
                catch (EmptyResultException noResult)
                {
                    Device.BeginInvokeOnMainThread(() => { SpinnerIsRunning = false; });
                    errorLog.LogError(noResult, Settings.Username ?? string.Empty,"ForgotPasswordPageViewModel", "Submit");
                }
                catch (TaskCanceledException taskCancelled)
                {
                    Device.BeginInvokeOnMainThread(() => { SpinnerIsRunning = false; });
                    errorLog.LogError(taskCancelled, Settings.Username ?? string.Empty, "ForgotPasswordPageViewModel", "Submit");
                }
                catch (TimeoutRejectedException)
                {
                    Device.BeginInvokeOnMainThread(() => { SpinnerIsRunning = false; });
                    await _userDialog.AlertAsync("There was a communication error, request timed out, please try to submit again.",
                        "Communication Error").ConfigureAwait(true);
                }
                catch (Exception ex)
                {
                    Device.BeginInvokeOnMainThread(() => { SpinnerIsRunning = false; });
                    errorLog.LogError(ex, Settings.Username ?? string.Empty,"ForgotPasswordPageViewModel", "Submit");
                }
                finally
                {
                    // Runs on every path, including the early return and each catch, so the
                    // spinner never stays on.
                    Device.BeginInvokeOnMainThread(() => { SpinnerIsRunning = false; });
                }
            }
        }

        /// <summary>
        /// Cancels the pending request, if there is one, before leaving the page.
        /// </summary>
        public void GoBack()
        {
            try
            {
                // A source that is missing or already cancelled is skipped.
                if (userCancellationSource != null &&
                    !userCancellationSource.IsCancellationRequested)
                {
                    userCancellationSource.Cancel();
                }
            }
            catch (Exception)
            {
            }

            // The spinner reset and the modal back navigation, without animation or parameters,
            // are queued on the main thread.
            Device.BeginInvokeOnMainThread(async () =>
            {
                SpinnerIsRunning = false;
                await _navigationService.GoBackAsync(null, useModalNavigation: true, animated: false);
            });
        }

        /// <summary>
        /// Returns true only for a non-blank email that matches the pattern after trimming;
        /// otherwise it sets an error message and colors and returns false.
        /// </summary>
        public bool ValidateInput()
        {
            if (!string.IsNullOrWhiteSpace(Email))
            {
                var regex = new Regex(@"^[a-z0-9!#$%&'*+/=?^_`{|}~-]+(?:\.[a-z0-9!#$%&'*+/=?^_`{|}~-]+)*@(?:[a-z0-9](?:[a-z0-9-]*[a-z0-9])?\.)+[a-z0-9](?:[a-z0-9-]*[a-z0-9])?$", RegexOptions.Compiled | RegexOptions.IgnoreCase);

                if (regex.IsMatch(Email.Trim()))
                {
                    return true;
                }
                // A badly formed email turns both the message and EmailColor red and sets
                // EmailPHColor to gray.
                Message = "Please check your email and try again";
                MessageColor = EmailColor = Color.Red;
                EmailPHColor = Color.Gray;
            }
            else
            {
                // A blank email turns the message and EmailPHColor red but leaves EmailColor
                // unchanged.
                Message = "Please provide your email and try again";
                MessageColor = Color.Red;
                EmailPHColor = Color.Red;
            }
            return false;
        }
        /// <summary>
        /// Navigating from or to this page and a restored connection need no work here.
        /// </summary>
        public override void OnNavigatedFrom(INavigationParameters parameters)
        {
        }

        public override void OnNavigatedTo(INavigationParameters parameters)
        {
        }
        protected override void OnInternetConnectionBack(bool refresh)
        {
        }
        /// <summary>
        /// Loads the title, button text and default message each time the page is navigated to, and
        /// saves the default message in Msg for Submit to restore.
        /// </summary>
        public override void OnNavigatingTo(INavigationParameters parameters)
        {
            var forgotPasswordStringResources = new ForgotPasswordStringResources();

            ForgotPassTitle = forgotPasswordStringResources.forgotPasswordTitle;
            Msg = Message = forgotPasswordStringResources.forgotPasswordMsg;
            ForgotPassBtnTxt = forgotPasswordStringResources.forgotPasswordBtn;

            // Runs only when the navigation parameter is present and not null, and only acts if
            // TokenExpiredMessage is not blank. It then shows that message in red and fills Email
            // with PasswordResetEmail.
            if (parameters.TryGetValue(ScreensNavigationParameters.NavigationParameters, out NavigationParam navigationParam) && navigationParam != null)
            {
                if (!string.IsNullOrWhiteSpace(navigationParam.TokenExpiredMessage))
                {
                    MessageColor = Color.Red;
                    Message = navigationParam.TokenExpiredMessage;
                    Email = navigationParam.PasswordResetEmail;
                }
            }
        }

        /// <summary>
        /// A lost connection is passed to NavigateAwayFromLogin with false.
        /// </summary>
        protected override void OnInternetConnectionLost()
        {
            NavigateAwayFromLogin(false);
        }
    }
}
