/*
 * Backs a login-options screen that loads the account's email, prompt texts and connected social
 * sign-ins, then lets the user change the email, request a password reset, or disconnect a social
 * sign-in. Navigation hooks and OnRefreshItemListing call OnRefresh, which fetches the options
 * from the data service and fills the bindable properties on the main thread. Commands built in
 * the constructor route taps to ChgEmail, ResetPassword and three wrappers that all funnel into
 * UnlinkSocialAcc. Every request first checks connectivity, then replaces userCancellationSource,
 * so OnNavigatedFrom can cancel whichever request is in flight. Timeouts end in an alert, while
 * other exceptions are logged and reset the affected spinner or message state.
 */
using Acr.UserDialogs;
using Prism;
using Prism.Navigation;
using Rg.Plugins.Popup.Contracts;
using EldeVia.Exceptions;
using EldeVia.Extensions;
using EldeVia.Models;
using EldeVia.Services.Analytics;
using EldeVia.Services.Api;
using EldeVia.Services.Crashes;
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;

namespace EldeVia.ViewModels
{
    /// <summary>
    /// Each property setter below returns early when the new value equals the stored one, so
    /// PropertyChanged fires only on a real change; visible state is usually assigned inside
    /// Device.BeginInvokeOnMainThread so the bound view updates on the UI thread.
    /// </summary>
    public class LoginOptionsPageViewModel : BaseConnectedVM
    {
        /// <summary>
        /// UnlinkSocialAcc, ChgEmail, ResetPassword and OnRefresh each assign a fresh source here
        /// before calling the data service, so only the token of the most recently started request
        /// is reachable when OnNavigatedFrom cancels.
        /// </summary>
        private CancellationTokenSource userCancellationSource;

        /// <summary>
        /// OnRefresh fills Part1 and Part2 by splitting the server's update-email text on the
        /// {EMAIL} marker, letting the view place Email between them; for "Your email is {EMAIL}.
        /// Change it" Part1 is "Your email is " and Part2 is ". Change it".
        /// </summary>
        private string _chgEmailMsgPart1;
        public string ChgEmailMsgPart1
        {
            get { return _chgEmailMsgPart1; }
            set
            {
                if (string.Equals(_chgEmailMsgPart1, value, StringComparison.Ordinal)) return;
                _chgEmailMsgPart1 = value;
                OnPropertyChanged(nameof(ChgEmailMsgPart1));
            }
        }

        /// <summary>
        /// Receives only the second split piece; if the marker occurs twice, the third piece is
        /// dropped, and if it is absent both parts keep their previous values.
        /// </summary>
        private string _chgEmailMsgPart2;
        public string ChgEmailMsgPart2
        {
            get { return _chgEmailMsgPart2; }
            set
            {
                if (string.Equals(_chgEmailMsgPart2, value, StringComparison.Ordinal)) return;
                _chgEmailMsgPart2 = value;
                OnPropertyChanged(nameof(ChgEmailMsgPart2));
            }
        }

        /// <summary>
        /// Filled directly from UpdateEmailText2 rather than from the split.
        /// </summary>
        private string _chgEmailMsgPart3;
        public string ChgEmailMsgPart3
        {
            get { return _chgEmailMsgPart3; }
            set
            {
                if (string.Equals(_chgEmailMsgPart3, value, StringComparison.Ordinal)) return;
                _chgEmailMsgPart3 = value;
                OnPropertyChanged(nameof(ChgEmailMsgPart3));
            }
        }

        private string _chgEmailBtnText;
        public string ChgEmailBtnText
        {
            get { return _chgEmailBtnText; }
            set
            {
                if (string.Equals(_chgEmailBtnText, value, StringComparison.Ordinal)) return;
                _chgEmailBtnText = value;
                OnPropertyChanged(nameof(ChgEmailBtnText));
            }
        }

        /// <summary>
        /// Starts as "Login Options"; nothing in this class assigns it afterwards.
        /// </summary>
        private string _title = "Login Options";
        public string Title
        {
            get { return _title; }
            set
            {
                if (string.Equals(_title, value, StringComparison.Ordinal)) return;
                _title = value;
                OnPropertyChanged(nameof(Title));
            }
        }

        private string _setPassMsg;
        public string SetPassMsg
        {
            get { return _setPassMsg; }
            set
            {
                if (string.Equals(_setPassMsg, value, StringComparison.Ordinal)) return;
                _setPassMsg = value;
                OnPropertyChanged(nameof(SetPassMsg));
            }
        }

        private string _setPassBtnText;
        public string SetPassBtnText
        {
            get { return _setPassBtnText; }
            set
            {
                if (string.Equals(_setPassBtnText, value, StringComparison.Ordinal)) return;
                _setPassBtnText = value;
                OnPropertyChanged(nameof(SetPassBtnText));
            }
        }

        /// <summary>
        /// Starts empty so ResetPassword, which skips blank values, sends nothing before OnRefresh
        /// has loaded the address; ChgEmail overwrites it with NewEmail after a 200 response.
        /// </summary>
        private string _email = string.Empty;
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

        /// <summary>
        /// LinkMsg below receives SocialLinkingText in OnRefresh.
        /// </summary>
        private string _chgEmailMsg;
        public string ChgEmailMsg
        {
            get { return _chgEmailMsg; }
            set
            {
                if (string.Equals(_chgEmailMsg, value, StringComparison.Ordinal)) return;
                _chgEmailMsg = value;
                OnPropertyChanged(nameof(ChgEmailMsg));
            }
        }

        private string _linkMsg;
        public string LinkMsg
        {
            get { return _linkMsg; }
            set
            {
                if (string.Equals(_linkMsg, value, StringComparison.Ordinal)) return;
                _linkMsg = value;
                OnPropertyChanged(nameof(LinkMsg));
            }
        }

        private string _emaiValidationText;
        public string EmaiValidationText
        {
            get { return _emaiValidationText; }
            set
            {
                if (string.Equals(_emaiValidationText, value, StringComparison.Ordinal)) return;
                _emaiValidationText = value;
                OnPropertyChanged(nameof(EmaiValidationText));
            }
        }

        /// <summary>
        /// Raised only after validation passes and the device is online, and cleared on every
        /// response and exception path of ChgEmail.
        /// </summary>
        private bool _chgEmailSpinnerIsRunning;
        public bool ChgEmailSpinnerIsRunning
        {
            get { return _chgEmailSpinnerIsRunning; }
            set
            {
                if (_chgEmailSpinnerIsRunning == value) return;
                _chgEmailSpinnerIsRunning = value;
                OnPropertyChanged(nameof(ChgEmailSpinnerIsRunning));
            }
        }

        private bool _chgEmailSuccessMsgIsVisible;
        public bool ChgEmailSuccessMsgIsVisible
        {
            get { return _chgEmailSuccessMsgIsVisible; }
            set
            {
                if (_chgEmailSuccessMsgIsVisible == value) return;
                _chgEmailSuccessMsgIsVisible = value;
                OnPropertyChanged(nameof(ChgEmailSuccessMsgIsVisible));
            }
        }

        private string _chgEmailErrMsg;
        public string ChgEmailErrMsg
        {
            get { return _chgEmailErrMsg; }
            set
            {
                if (string.Equals(_chgEmailErrMsg, value, StringComparison.Ordinal)) return;
                _chgEmailErrMsg = value;
                OnPropertyChanged(nameof(ChgEmailErrMsg));
            }
        }

        /// <summary>
        /// Starts true, but every navigation hook and OnRefreshItemListing set it to false before
        /// content is shown.
        /// </summary>
        private bool _chgEmailErrMsgIsVisible = true;
        public bool ChgEmailErrMsgIsVisible
        {
            get { return _chgEmailErrMsgIsVisible; }
            set
            {
                if (_chgEmailErrMsgIsVisible == value) return;
                _chgEmailErrMsgIsVisible = value;
                OnPropertyChanged(nameof(ChgEmailErrMsgIsVisible));
            }
        }

        /// <summary>
        /// Holds "Your changes have been saved." for 4.5 seconds after a successful email change;
        /// the same clears also empty it on error paths.
        /// </summary>
        private string _chgEmailSuccessMsg = string.Empty;
        public string ChgEmailSuccessMsg
        {
            get { return _chgEmailSuccessMsg; }
            set
            {
                if (string.Equals(_chgEmailSuccessMsg, value, StringComparison.Ordinal)) return;
                _chgEmailSuccessMsg = value;
                OnPropertyChanged(nameof(ChgEmailSuccessMsg));
            }
        }

        /// <summary>
        /// The text the user types as the replacement address; ChgEmail sends it as "newemail" and
        /// clears it after success.
        /// </summary>
        private string _newEmail = string.Empty;
        public string NewEmail
        {
            get { return _newEmail; }
            set
            {
                if (string.Equals(_newEmail, value, StringComparison.Ordinal)) return;
                // SetProperty is inherited; the early return above means it runs only for a real
                // change.
                SetProperty(ref _newEmail, value);
                // ValidateEmail only computes a bool and sets nothing, so the outcome that gates
                // the request is ChgEmail's own call.
                ValidateEmail();
            }
        }

        /// <summary>
        /// Derived as FisVisible || GisVisible || AisVisible and recomputed after each of those
        /// flags changes in OnRefresh or UnlinkSocialAcc; with Google and Apple connected,
        /// unlinking Google leaves it true and unlinking Apple next turns it false.
        /// </summary>
        private bool _showSocialSection;
        public bool ShowSocialSection
        {
            get { return _showSocialSection; }
            set
            {
                if (_showSocialSection == value) return;
                _showSocialSection = value;
                OnPropertyChanged(nameof(ShowSocialSection));
            }
        }

        /// <summary>
        /// The current password, sent with the new email as "password"; a blank value blocks
        /// ChgEmail and turns ConfPassColor red.
        /// </summary>
        private string _confirmPass;
        public string ConfirmPass
        {
            get { return _confirmPass; }
            set
            {
                if (string.Equals(_confirmPass, value, StringComparison.Ordinal)) return;
                _confirmPass = value;
                OnPropertyChanged(nameof(ConfirmPass));
            }
        }

        private bool _setPassSpinnerIsRunning;
        public bool SetPassSpinnerIsRunning
        {
            get { return _setPassSpinnerIsRunning; }
            set
            {
                if (_setPassSpinnerIsRunning == value) return;
                _setPassSpinnerIsRunning = value;
                OnPropertyChanged(nameof(SetPassSpinnerIsRunning));
            }
        }

        /// <summary>
        /// Hidden while a reset request runs; restored after the 4.5-second error display, but left
        /// hidden after a 200 response.
        /// </summary>
        private bool _setPassBtnIsVisible = true;
        public bool SetPassBtnIsVisible
        {
            get { return _setPassBtnIsVisible; }
            set
            {
                if (_setPassBtnIsVisible == value) return;
                _setPassBtnIsVisible = value;
                OnPropertyChanged(nameof(SetPassBtnIsVisible));
            }
        }

        /// <summary>
        /// Set true only on a 200 reset response, and nothing in this class hides it again.
        /// </summary>
        private bool _setPassSuccessMsgIsVisible;
        public bool SetPassSuccessMsgIsVisible
        {
            get { return _setPassSuccessMsgIsVisible; }
            set
            {
                if (_setPassSuccessMsgIsVisible == value) return;
                _setPassSuccessMsgIsVisible = value;
                OnPropertyChanged(nameof(SetPassSuccessMsgIsVisible));
            }
        }

        private string _setPassSuccessMsg;
        public string SetPassSuccessMsg
        {
            get { return _setPassSuccessMsg; }
            set
            {
                if (string.Equals(_setPassSuccessMsg, value, StringComparison.Ordinal)) return;
                _setPassSuccessMsg = value;
                OnPropertyChanged(nameof(SetPassSuccessMsg));
            }
        }

        /// <summary>
        /// Default button caption; nothing in this class changes the three Disconnect captions.
        /// </summary>
        private string _btnGoogleText = "Disconnect Google";
        public string BtnGoogleText
        {
            get { return _btnGoogleText; }
            set
            {
                if (string.Equals(_btnGoogleText, value, StringComparison.Ordinal)) return;
                _btnGoogleText = value;
                OnPropertyChanged(nameof(BtnGoogleText));
            }
        }
        private bool _disconnectGSpinnerIsRunning;
        public bool DisconnectGSpinnerIsRunning
        {
            get { return _disconnectGSpinnerIsRunning; }
            set
            {
                if (_disconnectGSpinnerIsRunning == value) return;
                _disconnectGSpinnerIsRunning = value;
                OnPropertyChanged(nameof(DisconnectGSpinnerIsRunning));
            }
        }

        /// <summary>
        /// True while Google sign-in is connected according to GetLoginOptions; set false by
        /// UnlinkSocialAcc after a 200 response for "Google".
        /// </summary>
        private bool _GisVisible;
        public bool GisVisible
        {
            get { return _GisVisible; }
            set
            {
                if (_GisVisible == value) return;
                _GisVisible = value;
                OnPropertyChanged(nameof(GisVisible));
            }
        }

        private string _btnFacebookText = "Disconnect Facebook";
        public string BtnFacebookText
        {
            get { return _btnFacebookText; }
            set
            {
                if (string.Equals(_btnFacebookText, value, StringComparison.Ordinal)) return;
                _btnFacebookText = value;
                OnPropertyChanged(nameof(BtnFacebookText));
            }
        }
        private bool _disconnectFSpinnerIsRunning;
        public bool DisconnectFSpinnerIsRunning
        {
            get { return _disconnectFSpinnerIsRunning; }
            set
            {
                if (_disconnectFSpinnerIsRunning == value) return;
                _disconnectFSpinnerIsRunning = value;
                OnPropertyChanged(nameof(DisconnectFSpinnerIsRunning));
            }
        }

        /// <summary>
        /// Facebook counterpart of GisVisible, cleared for "Facebook".
        /// </summary>
        private bool _FisVisible;
        public bool FisVisible
        {
            get { return _FisVisible; }
            set
            {
                if (_FisVisible == value) return;
                _FisVisible = value;
                OnPropertyChanged(nameof(FisVisible));
            }
        }

        private string _btnAppleText = "Disconnect Apple";
        public string BtnAppleText
        {
            get { return _btnAppleText; }
            set
            {
                if (string.Equals(_btnAppleText, value, StringComparison.Ordinal)) return;
                _btnAppleText = value;
                OnPropertyChanged(nameof(BtnAppleText));
            }
        }
        private bool _disconnectASpinnerIsRunning;
        public bool DisconnectASpinnerIsRunning
        {
            get { return _disconnectASpinnerIsRunning; }
            set
            {
                if (_disconnectASpinnerIsRunning == value) return;
                _disconnectASpinnerIsRunning = value;
                OnPropertyChanged(nameof(DisconnectASpinnerIsRunning));
            }
        }

        /// <summary>
        /// Apple counterpart of GisVisible, cleared for "Apple".
        /// </summary>
        private bool _AisVisible;
        public bool AisVisible
        {
            get { return _AisVisible; }
            set
            {
                if (_AisVisible == value) return;
                _AisVisible = value;
                OnPropertyChanged(nameof(AisVisible));
            }
        }

        private string _setPassErrMsg;
        public string SetPassErrMsg
        {
            get { return _setPassErrMsg; }
            set
            {
                if (string.Equals(_setPassErrMsg, value, StringComparison.Ordinal)) return;
                _setPassErrMsg = value;
                OnPropertyChanged(nameof(SetPassErrMsg));
            }
        }

        /// <summary>
        /// ResetPassword turns it on for 4.5 seconds on a 422 response or any failure path, then
        /// turns it off again.
        /// </summary>
        private bool _setPassErrMsgIsVisible;
        public bool SetPassErrMsgIsVisible
        {
            get { return _setPassErrMsgIsVisible; }
            set
            {
                if (_setPassErrMsgIsVisible == value) return;
                _setPassErrMsgIsVisible = value;
                OnPropertyChanged(nameof(SetPassErrMsgIsVisible));
            }
        }

        /// <summary>
        /// Raised by OnRefresh before the request and lowered inside the success lambda or in each
        /// catch; when the data check fails the method navigates back without lowering it.
        /// </summary>
        private bool _isRefreshingListing;
        public bool IsRefreshingListing
        {
            get { return _isRefreshingListing; }
            set
            {
                if (_isRefreshingListing == value) return;
                _isRefreshingListing = value;
                OnPropertyChanged(nameof(IsRefreshingListing));
            }
        }
        /// <summary>
        /// Turned red by ChgEmail when the password is blank; nothing in this class sets it back to
        /// black.
        /// </summary>
        private Color _confPassColor = Color.Black;
        public Color ConfPassColor
        {
            get { return _confPassColor; }
            set
            {
                if (_confPassColor == value) return;
                _confPassColor = value;
                OnPropertyChanged(nameof(ConfPassColor));
            }
        }
        /// <summary>
        /// Turned red by ChgEmail when NewEmail fails ValidateEmail; like ConfPassColor it stays
        /// red once set.
        /// </summary>
        private Color _newEmailColorLbl = Color.Black;
        public Color NewEmailColorLbl
        {
            get { return _newEmailColorLbl; }
            set
            {
                if (_newEmailColorLbl == value) return;
                _newEmailColorLbl = value;
                OnPropertyChanged(nameof(NewEmailColorLbl));
            }
        }

        /// <summary>
        /// Holds the last result of UpdateEmail or ForgotPassword; OnRefresh does not set it, and
        /// OnRefreshItemListing reads its customer fields for analytics when it is not null.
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




        /// <summary>
        /// The five commands are assigned once in the constructor and bound by the view.
        /// </summary>
        private ICommand _chgEmailCommand;
        public ICommand ChgEmailCommand
        {
            get { return _chgEmailCommand; }
            set
            {
                if (Equals(_chgEmailCommand, value)) return;
                _chgEmailCommand = value;
                OnPropertyChanged(nameof(ChgEmailCommand));
            }
        }

        private ICommand _setPassCommand;
        public ICommand SetPassCommand
        {
            get { return _setPassCommand; }
            set
            {
                if (Equals(_setPassCommand, value)) return;
                _setPassCommand = value;
                OnPropertyChanged(nameof(SetPassCommand));
            }
        }

        private ICommand _facebookLinkinigCommand;
        public ICommand FacebookLinkinigCommand
        {
            get { return _facebookLinkinigCommand; }
            set
            {
                if (Equals(_facebookLinkinigCommand, value)) return;
                _facebookLinkinigCommand = value;
                OnPropertyChanged(nameof(FacebookLinkinigCommand));
            }
        }
        private ICommand _googleLinkinigCommand;
        public ICommand GoogleLinkinigCommand
        {
            get { return _googleLinkinigCommand; }
            set
            {
                if (Equals(_googleLinkinigCommand, value)) return;
                _googleLinkinigCommand = value;
                OnPropertyChanged(nameof(GoogleLinkinigCommand));
            }
        }
        private ICommand _appleLinkinigCommand;
        public ICommand AppleLinkinigCommand
        {
            get { return _appleLinkinigCommand; }
            set
            {
                if (Equals(_appleLinkinigCommand, value)) return;
                _appleLinkinigCommand = value;
                OnPropertyChanged(nameof(AppleLinkinigCommand));
            }
        }
        public LoginOptionsPageViewModel(IDataServices dataService,
                                INavigationService navigationService,
                                ICrashesService crashesService,
                                IAnalyticsService analyticsService,
                                IUserDialogs userDialog,
                    IPopupNavigation popupNavigation)
                                : base(dataService,
                                       navigationService,
                                       crashesService,
                                       analyticsService,
                                       userDialog,
                                       popupNavigation)
        {
            // Command invokes the async lambda without awaiting it, so the binding returns at the
            // first await; each target method catches the request's own failures so exceptions do
            // not escape through the command.
            ChgEmailCommand = new Command(async () => await ChgEmail());
            SetPassCommand = new Command(async () => await ResetPassword());
            GoogleLinkinigCommand = new Command(async () => await GoogleLinking());
            FacebookLinkinigCommand = new Command(async () => await FacebookLinkinig());
            AppleLinkinigCommand = new Command(async () => await AppleLinkinig());
        }

        public bool ValidateEmail()
        {
            Regex rx = new Regex(@"^[a-z0-9!#$%&'*+/=?^_`{|}~-]+(?:\.[a-z0-9!#$%&'*+/=?^_`{|}~-]+)*@(?:[a-z0-9](?:[a-z0-9-]*[a-z0-9])?\.)+[a-z0-9](?:[a-z0-9-]*[a-z0-9])?$", RegexOptions.Compiled | RegexOptions.IgnoreCase);

            if (!string.IsNullOrWhiteSpace(NewEmail) && rx.IsMatch(NewEmail))
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Disconnects Google sign-in: the spinner is queued on, UnlinkSocialAcc is awaited, then
        /// the spinner is queued off; since UnlinkSocialAcc catches request failures, the reset is
        /// also reached after an error.
        /// </summary>
        public async Task GoogleLinking()
        {
            Device.BeginInvokeOnMainThread(() => {
                this.DisconnectGSpinnerIsRunning = true;
            });
            await UnlinkSocialAcc("Google");
            Device.BeginInvokeOnMainThread(() => this.DisconnectGSpinnerIsRunning = false);
        }

        /// <summary>
        /// Same sequence as GoogleLinking, with the Facebook spinner and "Facebook" as the type.
        /// </summary>
        public async Task FacebookLinkinig()
        {
            Device.BeginInvokeOnMainThread(() => this.DisconnectFSpinnerIsRunning = true);
            await UnlinkSocialAcc("Facebook");
            Device.BeginInvokeOnMainThread(() => this.DisconnectFSpinnerIsRunning = false);
        }

        /// <summary>
        /// Same sequence as GoogleLinking, with the Apple spinner and "Apple" as the type.
        /// </summary>
        public async Task AppleLinkinig()
        {
            Device.BeginInvokeOnMainThread(() => this.DisconnectASpinnerIsRunning = true);
            await UnlinkSocialAcc("Apple");
            Device.BeginInvokeOnMainThread(() => this.DisconnectASpinnerIsRunning = false);
        }

        /// <summary>
        /// Blank input returns silently and offline shows an alert; otherwise {"Type": social} is
        /// sent, a 200 response hides the matching flag, a 422 response alerts the server errors,
        /// and any other status or a null result shows nothing.
        /// </summary>
        public async Task UnlinkSocialAcc(string social)
        {
            if (string.IsNullOrWhiteSpace(social)) return;

            if (this.IsDisconnected())
            {
                await this._userDialog.AlertAsync("Conectivity Issues", "Please check your internet connection and try again.");
                return;
            }

            // This local shadows the inherited _crashesService that ResetPassword and OnRefresh
            // use, so logging in this method goes through a new instance created per call.
            var _crashesService = new CrashesService();

            try
            {
                var values = new Dictionary<string, string>
                        {
                            { "Type", social}
                        };

                // Replaced before the call so OnNavigatedFrom cancels this request if the user
                // leaves mid-flight.
                userCancellationSource = new CancellationTokenSource();
                var myReturn = await _dataService.UnlinkSocialAccounts(Settings.NST, Settings.Token, values, userCancellationSource.Token);

                if (myReturn != null)
                {
                    if (myReturn.StatusCode == 200)
                    {
                        // Only these three exact, case-sensitive names clear a flag; any other
                        // non-blank value is still sent, but a 200 response leaves all three flags
                        // unchanged.
                        switch (social)
                        {
                            case "Facebook":
                                FisVisible = false;
                                break;
                            case "Google":
                                GisVisible = false;
                                break;
                            case "Apple":
                                AisVisible = false;
                                break;
                        }
                      
                        // Must come after the switch so the section hides once the last connected
                        // provider is removed.
                        ShowSocialSection = (FisVisible || GisVisible || AisVisible);
                    }
                    else if (myReturn.StatusCode == 422)
                    {
                        // Each error is followed by a newline, so ["A", "B"] alerts "A\nB\n"; a
                        // null ErrorList alerts an empty string.
                        string err = string.Empty;
                        if (myReturn.ErrorList != null)
                        {
                            foreach (string s in myReturn.ErrorList)
                            {
                                err += s + Environment.NewLine;
                            }
                        }
                        _userDialog.Alert(err);
                    }
                }
            }
            catch (NoConnectivityException ex)
            {
                _crashesService.LogError(ex, Settings.Username ?? string.Empty, "LoginOptionsPageViewModel", "UnlinkSocialAcc");
            }
            catch (EmptyResultException ex)
            {
                _crashesService.LogError(ex, Settings.Username ?? string.Empty, "LoginOptionsPageViewModel", "UnlinkSocialAcc");
            }
            catch (TaskCanceledException ex)
            {
                _crashesService.LogError(ex, Settings.Username ?? string.Empty, "LoginOptionsPageViewModel", "UnlinkSocialAcc");
            }
            catch (Polly.Timeout.TimeoutRejectedException)
            {
                // A timeout is shown to the user instead of being logged, unlike the other
                // exceptions here.
                await _userDialog.AlertAsync("There was a communication error, request timed out, please try to submit again.", "Communication Error");
            }
            catch (Exception ex)
            {
                _crashesService.LogError(ex, Settings.Username ?? string.Empty, "LoginOptionsPageViewModel", "UnlinkSocialAcc");
            }
        }
        /// <summary>
        /// Both validation checks run before returning, so the user sees every problem at once; the
        /// request starts only when the email is valid, the password is non-blank and the device is
        /// online.
        /// </summary>
        public async Task ChgEmail()
        {
            bool flag = true;
            // Cleared synchronously so the queued lambdas below start from an empty message.
            ChgEmailErrMsg = string.Empty;

            if (!ValidateEmail())
            {
                flag = false;
                Device.BeginInvokeOnMainThread(() =>
                {
                    NewEmailColorLbl = Color.Red;
                    ChgEmailErrMsg = "Email is required.";
                    ChgEmailErrMsgIsVisible = true;
                });
            }

            if (string.IsNullOrWhiteSpace(ConfirmPass))
            {
                flag = false;
                Device.BeginInvokeOnMainThread(() =>
                {
                    ConfPassColor = Color.Red;
                    // The queued lambdas run in the order they were queued, so when both checks
                    // fail this one sees "Email is required." already set and appends, giving
                    // "Email is required." + newline + "Password is required.".
                    if (string.IsNullOrWhiteSpace(ChgEmailErrMsg))
                    {
                        this.ChgEmailErrMsg = "Password is required.";
                    }
                    else
                    {
                        this.ChgEmailErrMsg = ChgEmailErrMsg + Environment.NewLine + "Password is required.";
                    }

                    ChgEmailErrMsgIsVisible = true;
                });
            }

            // Leaves before any network work; the red label colours and error text stay shown.
            if (!flag) return;

            if (this.IsDisconnected())
            {
                await this._userDialog.AlertAsync("Conectivity Issues", "Please check your internet connection and try again.");
                return;
            }
            else
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    this.ChgEmailSpinnerIsRunning = true;
                });
            }
            // Set to 1 only by the timeout catch, so the UI reset and the alert run after the try
            // block instead of inside the handler.
            int requstcount = 0;
            // A new CrashesService per call, shadowing the inherited field in the same way as in
            // UnlinkSocialAcc.
            var _crashesService = new CrashesService();

            try
            {
                var values = new Dictionary<string, string>
                    {
                        {"newemail", NewEmail},
                        {"password", ConfirmPass}
                    };

                userCancellationSource = new CancellationTokenSource();
                // Storing the reply in Confirmation also makes its customer fields available to
                // OnRefreshItemListing.
                Confirmation = await _dataService.UpdateEmail(Settings.NST, Settings.Token, "application/json", values, userCancellationSource.Token);

                if (Confirmation != null)
                {
                    if (Confirmation.StatusCode == 200)
                    {
                        // A 200 reply may carry a new token; the null-conditional operators skip
                        // the update when Data or its first item or token is missing, keeping the
                        // old Settings.Token.
                        if (!string.IsNullOrWhiteSpace(Confirmation.Data?[0]?.Token))
                        {
                            Settings.Token = Confirmation.Data[0].Token;
                        }
                        // Email is updated before the inputs are cleared, so the bound
                        // current-address text shows the new value.
                        Email = NewEmail;
                        ChgEmailErrMsg = ChgEmailSuccessMsg = string.Empty;

                        Device.BeginInvokeOnMainThread(() =>
                        {
                            ChgEmailErrMsgIsVisible = false;
                            ChgEmailSpinnerIsRunning = false;
                            ChgEmailSuccessMsg = "Your changes have been saved.";
                            ChgEmailSuccessMsgIsVisible = true;
                        });
                        // Clearing NewEmail runs its setter and therefore ValidateEmail again on
                        // the empty string.
                        NewEmail = ConfirmPass = string.Empty;
                        // The success message stays visible for 4.5 seconds; the next two
                        // assignments run after the await without BeginInvokeOnMainThread.
                        await Task.Delay(4500);
                        ChgEmailSuccessMsgIsVisible = false;
                        ChgEmailSuccessMsg = string.Empty;
                    }
                    else if (Confirmation.StatusCode == 422)
                    {
                        // A 422 reply shows only the first server error, not the whole list.
                        ChgEmailErrMsg = ChgEmailSuccessMsg = string.Empty;
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            if (Confirmation?.ErrorList != null && Confirmation?.ErrorList.Count > 0)
                            {
                                ChgEmailErrMsg = Confirmation?.ErrorList[0];
                                ChgEmailErrMsgIsVisible = true;
                            }

                            ChgEmailSpinnerIsRunning = false;
                        });
                        // After 4.5 seconds the error is hidden; ChgEmailErrMsg text itself is
                        // left in place.
                        await Task.Delay(4500);
                        ChgEmailSuccessMsg = string.Empty;
                        ChgEmailErrMsgIsVisible = false;
                    }
                    else
                    {
                        // Any other status code gets the generic retry message, which stays
                        // visible with no timed hide.
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            ChgEmailSpinnerIsRunning = false;
                            ChgEmailErrMsg = "Could not complete the request, please try again.";
                            ChgEmailErrMsgIsVisible = true;
                        });
                    }
                }
                else
                {
                    // A null reply is treated like an unexpected status.
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        ChgEmailSpinnerIsRunning = false;
                        ChgEmailErrMsg = "Could not complete the request, please try again.";
                        ChgEmailErrMsgIsVisible = true;
                    });
                }
            }
            catch (NoConnectivityException ex)
            {
                // Each logged exception clears both messages and the spinner, so the form returns
                // to its idle state with nothing shown.
                Device.BeginInvokeOnMainThread(() =>
                {
                    ChgEmailSpinnerIsRunning = false;
                    ChgEmailErrMsg = ChgEmailSuccessMsg = string.Empty;
                    ChgEmailErrMsgIsVisible = ChgEmailSuccessMsgIsVisible = false;
                });
                _crashesService.LogError(ex, Settings.Username ?? string.Empty, "LoginOptionsPageViewModel", "ChgEmail");
            }
            catch (EmptyResultException ex)
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    ChgEmailSpinnerIsRunning = false;
                    ChgEmailErrMsg = ChgEmailSuccessMsg = string.Empty;
                    ChgEmailErrMsgIsVisible = ChgEmailSuccessMsgIsVisible = false;
                });
                _crashesService.LogError(ex, Settings.Username ?? string.Empty, "LoginOptionsPageViewModel", "ChgEmail");
            }
            catch (TaskCanceledException ex)
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    ChgEmailSpinnerIsRunning = false;
                    ChgEmailErrMsg = ChgEmailSuccessMsg = string.Empty;
                    ChgEmailErrMsgIsVisible = ChgEmailSuccessMsgIsVisible = false;
                });
                _crashesService.LogError(ex, Settings.Username ?? string.Empty, "LoginOptionsPageViewModel", "ChgEmail");
            }
            catch (Polly.Timeout.TimeoutRejectedException)
            {
                // Only records the timeout; the alert is awaited after the try/catch below.
                requstcount = 1;
            }
            catch (Exception ex)
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    ChgEmailSpinnerIsRunning = false;
                    ChgEmailErrMsg = ChgEmailSuccessMsg = string.Empty;
                    ChgEmailErrMsgIsVisible = ChgEmailSuccessMsgIsVisible = false;
                });
                _crashesService.LogError(ex, Settings.Username ?? string.Empty, "LoginOptionsPageViewModel", "ChgEmail");
            }


            // Resets the form before the awaited alert so the spinner is gone while the dialog is
            // open.
            if (requstcount == 1)
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    ChgEmailSpinnerIsRunning = false;
                    ChgEmailErrMsg = ChgEmailSuccessMsg = string.Empty;
                    ChgEmailErrMsgIsVisible = ChgEmailSuccessMsgIsVisible = false;
                });
                await _userDialog.AlertAsync("There was a communication error, request timed out, please try to submit again.", "Communication Error");
                return;
            }
        }
        /// <summary>
        /// Connectivity is checked before the blank-Email check; a blank Email then does nothing.
        /// Only a 200 or a 422 reply returns early, and every other outcome (another status, a null
        /// reply, or a caught exception) falls through to the generic error block at the end.
        /// </summary>
        public async Task ResetPassword()
        {
            if (this.IsDisconnected())
            {
                await this._userDialog.AlertAsync("Conectivity Issues", "Please check your internet connection and try again.");
                return;
            }
            // Email comes from OnRefresh or a successful ChgEmail, never from user input on this
            // page.
            if (!string.IsNullOrWhiteSpace(Email))
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    SetPassSpinnerIsRunning = true;
                    SetPassBtnIsVisible = false;
                });
                int requstcount = 0;
                try
                {
                    var values = new Dictionary<string, string>
                    {
                        {"email", Email}
                    };
                    userCancellationSource = new CancellationTokenSource();
                    // Unlike the other calls here, no token is sent; the request carries only NST,
                    // the content type and the email.
                    Confirmation = await _dataService.ForgotPassword(Settings.NST,
                                            "application/json", values, userCancellationSource.Token);

                    // The null-conditional operator means a null reply matches neither branch and
                    // falls through to the generic error.
                    if (Confirmation?.StatusCode == 200)
                    {
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            SetPassSpinnerIsRunning = false;
                            SetPassSuccessMsg = $"Instructions have been sent to {Email}";
                            SetPassSuccessMsgIsVisible = true;
                        });
                        // Returns with the button still hidden and the success message visible, so
                        // a second reset cannot be started from this view state.
                        return;
                    }
                    else if (Confirmation?.StatusCode == 422)
                    {
                        string errors = string.Empty;
                        SetPassErrMsg = string.Empty;
                        // A null ErrorList throws here; the general catch logs it, and then the
                        // generic error block runs.
                        foreach (var s in Confirmation.ErrorList)
                        {
                            errors += s + Environment.NewLine;
                        }
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            SetPassErrMsg = errors;
                            SetPassErrMsgIsVisible = true;
                            SetPassSpinnerIsRunning = false;
                        });
                        // The 4.5-second wait keeps the error on screen before the button returns.
                        await Task.Delay(4500);
                        SetPassErrMsg = string.Empty;
                        SetPassErrMsgIsVisible = false;
                        SetPassBtnIsVisible = true;
                        return;
                    }
                }
                catch (NoConnectivityException ex)
                {
                    _crashesService.LogError(ex, Settings.Username ?? string.Empty, "LoginOptionsPageViewModel", "ResetPassword");
                }
                catch (EmptyResultException ex)
                {
                    _crashesService.LogError(ex, Settings.Username ?? string.Empty, "LoginOptionsPageViewModel", "ResetPassword");
                }
                catch (TaskCanceledException ex)
                {
                    _crashesService.LogError(ex, Settings.Username ?? string.Empty, "LoginOptionsPageViewModel", "ResetPassword");
                }
                catch (Polly.Timeout.TimeoutRejectedException)
                {
                    requstcount = 1;
                }
                catch (Exception ex)
                {
                    _crashesService.LogError(ex, Settings.Username ?? string.Empty, "LoginOptionsPageViewModel", "ResetPassword");
                }
                // After a timeout the alert is awaited first, and then the generic error below is
                // still shown for 4.5 seconds.
                if (requstcount == 1)
                {
                    await _userDialog.AlertAsync("There was a communication error, request timed out, please try to submit again.", "Communication Error");
                }
                // Common tail for every non-returning outcome: the spinner stops, the retry
                // message shows for 4.5 seconds, then the button comes back.
                Device.BeginInvokeOnMainThread(() =>
                {
                    SetPassSpinnerIsRunning = false;
                    SetPassErrMsg = "Could not complete the request, please try again.";
                    SetPassErrMsgIsVisible = true;
                });
                await Task.Delay(4500);
                SetPassErrMsg = string.Empty;
                SetPassErrMsgIsVisible = false;
                SetPassBtnIsVisible = true;

            }
        }
        /// <summary>
        /// Loads the page data: offline shows an alert; otherwise the reply is checked with
        /// DataIsNotNull and either copied into the properties on the main thread or answered by
        /// navigating back.
        /// </summary>
        public async Task OnRefresh()
        {
            if (this.IsDisconnected())
            {
                await this._userDialog.AlertAsync("Conectivity Issues", "Please check your internet connection and try again.");
                return;
            }
            // Queued before the request, so the pull-to-refresh indicator is on while
            // GetLoginOptions runs.
            Device.BeginInvokeOnMainThread(() => IsRefreshingListing = true);

            try
            {
                userCancellationSource = new CancellationTokenSource();
                var myReturn = await _dataService.GetLoginOptions(Settings.NST, Settings.Token, userCancellationSource.Token);

                if (PrismApplicationBase.Current.DataIsNotNull(myReturn))
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        // Split on the {EMAIL} marker; with "Hi {EMAIL} there" the result is ["Hi
                        // ", " there"] and both parts are assigned, while a text without the
                        // marker yields one piece and the parts are left unchanged.
                        string pattern = @"{EMAIL}";

                        string sentence = myReturn.Data[0].UpdateEmailText;
                        string[] resultString = Regex.Split(sentence, pattern);

                        if (resultString != null && resultString.Length > 1)
                        {
                            ChgEmailMsgPart1 = resultString[0];
                            ChgEmailMsgPart2 = resultString[1];
                        }

                        ChgEmailMsgPart3 = myReturn.Data[0].UpdateEmailText2;
                        Email = myReturn.Data[0].Email;
                        ChgEmailBtnText = myReturn.Data[0].UpdateEmailBtnText;
                        SetPassMsg = myReturn.Data[0].SetPasswordText;
                        SetPassBtnText = myReturn.Data[0].SetPasswordBtnText;
                        LinkMsg = myReturn.Data[0].SocialLinkingText;
                        // The three connection flags must be set before ShowSocialSection is
                        // derived from them below.
                        FisVisible = myReturn.Data[0].FacebookConnected;
                        GisVisible = myReturn.Data[0].GoogleConnected;
                        AisVisible = myReturn.Data[0].AppleConnected;
                        IsRefreshingListing = false;
                        ShowSocialSection = (FisVisible || GisVisible || AisVisible);
                        // HTMLBelowTitle and HTMLAboveTitle are inherited members, taken from the
                        // reply itself rather than from Data[0].
                        HTMLBelowTitle = myReturn.HTMLBelowTitle;
                        HTMLAboveTitle = myReturn.HTMLAboveTitle;
                    });
                }
                else
                {
                    // When the reply fails the data check, the page is left instead of showing
                    // empty fields.
                    await _navigationService.GoBackAsync();
                }

            }
            catch (NoConnectivityException ex)
            {
                Device.BeginInvokeOnMainThread(() => IsRefreshingListing = false);
                _crashesService.LogError(ex, Settings.Username ?? string.Empty, "LoginOptionsPageViewModel", "OnRefresh");
            }
            catch (EmptyResultException ex)
            {
                Device.BeginInvokeOnMainThread(() => IsRefreshingListing = false);
                _crashesService.LogError(ex, Settings.Username ?? string.Empty, "LoginOptionsPageViewModel", "OnRefresh");
            }
            catch (TaskCanceledException ex)
            {
                Device.BeginInvokeOnMainThread(() => IsRefreshingListing = false);
                _crashesService.LogError(ex, Settings.Username ?? string.Empty, "LoginOptionsPageViewModel", "OnRefresh");
            }
            catch (Polly.Timeout.TimeoutRejectedException)
            {
                // Like the other catches, the indicator is lowered; only the timeout also tells
                // the user.
                Device.BeginInvokeOnMainThread(() => IsRefreshingListing = false);
                await _userDialog.AlertAsync("There was a communication error, request timed out, please try to submit again.", "Communication Error");
            }
            catch (Exception ex)
            {
                Device.BeginInvokeOnMainThread(() => IsRefreshingListing = false);
                _crashesService.LogError(ex, Settings.Username ?? string.Empty, "LoginOptionsPageViewModel", "OnRefresh");
            }
        }

        /// <summary>
        /// Hides both email messages and cancels the in-flight request so its handlers take the
        /// TaskCanceledException path.
        /// </summary>
        public override void OnNavigatedFrom(INavigationParameters parameters)
        {
            this.ChgEmailSuccessMsgIsVisible = false;
            this.ChgEmailErrMsgIsVisible = false;

            try
            {
                // The IsCancellationRequested check avoids cancelling twice; the empty catch keeps
                // leaving the page from ever throwing, for example when a registered callback
                // throws during Cancel.
                if (userCancellationSource != null && !userCancellationSource.IsCancellationRequested)
                {
                    userCancellationSource.Cancel();
                }
            }
            catch { }
        }
        /// <summary>
        /// Only clears the email messages; the data load happens in OnNavigatingTo.
        /// </summary>
        public override void OnNavigatedTo(INavigationParameters parameters)
        {
            this.ChgEmailSuccessMsgIsVisible = false;
            this.ChgEmailErrMsgIsVisible = false;
        }

        /// <summary>
        /// async void because the override returns void, so the navigation caller does not wait for
        /// the load; OnRefresh catches its own request failures.
        /// </summary>
        public override async void OnNavigatingTo(INavigationParameters parameters)
        {
            this.ChgEmailSuccessMsgIsVisible = false;
            this.ChgEmailErrMsgIsVisible = false;
            await OnRefresh();
        }

        /// <summary>
        /// Intentionally empty: regaining connectivity triggers no reload on this page.
        /// </summary>
        protected override void OnInternetConnectionBack(bool refresh)
        {

        }

        /// <summary>
        /// GoBackToRootAsync is not awaited, so this returns before navigation completes; the root
        /// page is shown because the data here depends on connectivity.
        /// </summary>
        protected override void OnInternetConnectionLost()
        {
            this.ChgEmailSuccessMsgIsVisible = false;
            this.ChgEmailErrMsgIsVisible = false;
            _navigationService.GoBackToRootAsync();
        }
        /// <summary>
        /// Reloads the page, then reports the customer fields from Confirmation to analytics; since
        /// only ChgEmail and ResetPassword set Confirmation, the report is skipped until one of
        /// them has returned a reply.
        /// </summary>
        public override async Task OnRefreshItemListing()
        {
            this.ChgEmailSuccessMsgIsVisible = false;
            this.ChgEmailErrMsgIsVisible = false;
            await OnRefresh();
            if (Confirmation != null)
            {
                _analyticsService.GA_SetUser(Confirmation.CustomerGuid, Confirmation.CustomerRegDate, Confirmation.CustomerStatus);
            }
        }
    }
}
