/*
 * Backs a page where the user enters a postal code and submits it for checking before
 * registration. OnNavigatingTo fills the page texts. RegisterCommand runs CheckZipcode, which
 * checks the format locally with ValidateZip, then checks connectivity, then sends the trimmed
 * code through the data service with a token from userCancellationSource. A 200 status records an
 * analytics event, stores the code in Settings and navigates to RegisterPage; any other status
 * shows the first server error in ZipValidationLbl. CloseCommand cancels a pending request through
 * the same token source and leaves the page, and lost connectivity also leaves it.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;
using Acr.UserDialogs;
using Polly;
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
    /// Each property setter here returns early when the new value equals the old one (strings
    /// compared ordinally), so bindings are notified only on a real change.
    /// </summary>
    public class ZipcodePageViewModel : BaseConnectedVM
    {
        string zipCode;
        /// <summary>
        /// Bound to the entry text; ValidateZip checks it exactly as typed, and CheckZipcode trims
        /// it only when building the request data.
        /// </summary>
        public string ZipCode
        {
            get
            {
                return zipCode;
            }
            set
            {
                if (string.Equals(zipCode, value, StringComparison.Ordinal))
                {
                    return;
                }
                zipCode = value;
                OnPropertyChanged(WarrantyResources.ZipCode);
            }
        }

        string zipValidationLbl;
        /// <summary>
        /// Set either by ValidateZip with a local message or by CheckZipcode with the first server
        /// error, and keeps its last text until one of those sets another.
        /// </summary>
        public string ZipValidationLbl
        {
            get
            {
                return zipValidationLbl;
            }
            set
            {
                if (string.Equals(zipValidationLbl, value, StringComparison.Ordinal))
                {
                    return;
                }
                zipValidationLbl = value;
                OnPropertyChanged(WarrantyResources.ZipValidationLbl);
            }
        }

        string title;
        /// <summary>
        /// Title, PageDesc, PageInstructions and BtnTxt are filled together from
        /// ServiceAreaPageStringResources in OnNavigatingTo.
        /// </summary>
        public string Title
        {
            get
            {
                return title;
            }
            set
            {
                if (string.Equals(title, value, StringComparison.Ordinal))
                {
                    return;
                }
                title = value;
                OnPropertyChanged(WarrantyResources.Title);
            }
        }

        string pageDesc;
        public string PageDesc
        {
            get
            {
                return pageDesc;
            }
            set
            {
                if (string.Equals(pageDesc, value, StringComparison.Ordinal))
                {
                    return;
                }
                pageDesc = value;
                OnPropertyChanged(WarrantyResources.PageDesc);
            }
        }

        string pageInstructions;
        public string PageInstructions
        {
            get
            {
                return pageInstructions;
            }
            set
            {
                if (string.Equals(pageInstructions, value, StringComparison.Ordinal))
                {
                    return;
                }
                pageInstructions = value;
                OnPropertyChanged(WarrantyResources.PageInstructions);
            }
        }

        string btnTxt;
        public string BtnTxt
        {
            get
            {
                return btnTxt;
            }
            set
            {
                if (string.Equals(btnTxt, value, StringComparison.Ordinal))
                {
                    return;
                }
                btnTxt = value;
                OnPropertyChanged(WarrantyResources.BtnTxt);
            }
        }

        ICommand registerCommand;
        public ICommand RegisterCommand
        {
            get => registerCommand;
            set
            {
                if (Equals(registerCommand, value))
                    return;
                registerCommand = value;
                OnPropertyChanged(WarrantyResources.RegisterCommand);
            }
        }

        ICommand closeCommand;
        public ICommand CloseCommand
        {
            get => closeCommand;
            set
            {
                if (Equals(closeCommand, value))
                    return;
                closeCommand = value;
                OnPropertyChanged(WarrantyResources.CloseCommand);
            }
        }

        /// <summary>
        /// Replaced by a new source for each request that reaches the service call, so CancelTask
        /// can only cancel the most recent request; it stays null before the first one.
        /// </summary>
        private CancellationTokenSource userCancellationSource;

        bool spinnerIsRunning;
        /// <summary>
        /// Every write to this in the class is posted through Device.BeginInvokeOnMainThread, so
        /// the change lands on the UI thread after the current code has moved on.
        /// </summary>
        public bool SpinnerIsRunning
        {
			get
			{
				return spinnerIsRunning;
			}
			set
			{
				if (spinnerIsRunning != value)
				{
					spinnerIsRunning = value;
					OnPropertyChanged(WarrantyResources.SpinnerIsRunning);
				}
			}
        }


        public ZipcodePageViewModel(IDataServices dataService, INavigationService navigationService, IAnalyticsService analyticsService, ICrashesService crashesService, IUserDialogs userDialog, IPopupNavigation popupNavigation) : base(dataService, navigationService, crashesService, analyticsService, userDialog, popupNavigation)
        {
            // The lambda awaits CheckZipcode, whose try/catch handles failures of the service call
            // itself.
            RegisterCommand = new Command(async () => await CheckZipcode());
            CloseCommand = new Command(GoBack);
            SpinnerIsRunning = false;
        }


        #region Commands

        /// <summary>
        /// Cancels any pending request before leaving; if the service honours the token,
        /// CheckZipcode then catches a TaskCanceledException and only logs it.
        /// </summary>
        public void GoBack()
        {
            CancelTask();
            Device.BeginInvokeOnMainThread(() => { SpinnerIsRunning = false; });
            NavigateAwayFromLogin(true);
        }

        /// <summary>
        /// Steps run cheapest first: the local format check, then connectivity, and only then the
        /// network request.
        /// </summary>
        async Task CheckZipcode()
        {
            // ValidateZip has already set ZipValidationLbl, so the caller only needs to stop the
            // spinner and return.
            if (!ValidateZip(ZipCode))
            {
                Device.BeginInvokeOnMainThread(() => { SpinnerIsRunning = false; });
                return;
            }

            if (IsDisconnected())
            {
                Device.BeginInvokeOnMainThread(() => { SpinnerIsRunning = false; });
                await _userDialog.AlertAsync("Could not complete the request, please try again.");
                return;
            }

            Device.BeginInvokeOnMainThread(() => { SpinnerIsRunning = true; });

			try
			{
                var data = new Dictionary<string, string>
                {
                    { "zipcode", ZipCode.Trim() }
                };

                // The token passed below is the one CancelTask cancels when the user closes the
                // page.
                userCancellationSource = new CancellationTokenSource();
                var _user = await _dataService.CheckZipcode(Settings.NST, "application/json", data, userCancellationSource.Token);
                // A null response is reported as a generic failure, with the same alert as being
                // offline.
                if (_user == null)
                {
                    Device.BeginInvokeOnMainThread(() => { SpinnerIsRunning = false; });
                    await _userDialog.AlertAsync("Could not complete the request, please try again.");
                    return;
                }

                // Only status 200 counts as accepted; for example, a status 400 response whose
                // ErrorList holds two messages shows only the first.
                if (_user?.StatusCode == 200)
                {
					if (!string.IsNullOrWhiteSpace(ZipCode))
					{
                        _analyticsService.GA_RegisterZipcode(ZipCode);
                        Settings.ZipCode = ZipCode;
                        // The same untrimmed ZipCode is stored in Settings and passed to
                        // RegisterPage as the "zip" parameter.
                        await _navigationService.NavigateAsync("RegisterPage", new NavigationParameters { { "zip", ZipCode } });
                    }
                }
                else
                {
                    // Runs on the UI thread; when ErrorList is null or empty, the label keeps
                    // whatever it showed before.
                    Device.BeginInvokeOnMainThread(() => {
                        if (_user?.ErrorList != null)
                        {
							if (_user?.ErrorList.Count > 0)
							{
                                ZipValidationLbl = _user?.ErrorList[0];
							}
                        }
                    });
                }
            }
			catch (NoConnectivityException cex)
			{
                // Each handler hides the spinner and logs through the crashes service with the
                // current user name, or an empty string when none is set.
                Device.BeginInvokeOnMainThread(() => { SpinnerIsRunning = false; });
                _crashesService.LogError(cex, Settings.Username ?? string.Empty, nameof(ZipcodePageViewModel), nameof(CheckZipcode));
            }
			catch (EmptyResultException erex)
			{
                Device.BeginInvokeOnMainThread(() => { SpinnerIsRunning = false; });
                _crashesService.LogError(erex, Settings.Username ?? string.Empty, nameof(ZipcodePageViewModel), nameof(CheckZipcode));
            }
            catch (TaskCanceledException tce)
			{
                Device.BeginInvokeOnMainThread(() => { SpinnerIsRunning = false; });
                _crashesService.LogError(tce, Settings.Username ?? string.Empty, nameof(ZipcodePageViewModel), nameof(CheckZipcode));
            }
            catch (Polly.Timeout.TimeoutRejectedException trex)
			{
                Device.BeginInvokeOnMainThread(() => { SpinnerIsRunning = false; });
                // The only failure here that also alerts the user, raised when a Polly timeout
                // policy gives up on the request.
                await _userDialog.AlertAsync("There was a communication error, request timed out, please try to submit again.", "Communication Error");
                _crashesService.LogError(trex, Settings.Username ?? string.Empty, nameof(ZipcodePageViewModel), nameof(CheckZipcode));
            }
            catch (Exception ex)
			{
                Device.BeginInvokeOnMainThread(() => { SpinnerIsRunning = false; });
                _crashesService.LogError(ex, Settings.Username ?? string.Empty, nameof(ZipcodePageViewModel), nameof(CheckZipcode));
            }

            // Reached after the try on every path that did not return early, including after
            // navigation on success, so the spinner is cleared once the request is finished.
            Device.BeginInvokeOnMainThread(() => { SpinnerIsRunning = false; });
        }

        /// <summary>
        /// Cancels only when a request was started and not already cancelled. Any exception from
        /// Cancel, such as one from a registered callback, is swallowed so leaving the page still
        /// goes ahead.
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

            Device.BeginInvokeOnMainThread(() => { SpinnerIsRunning = false; });

        }


        /// <summary>
        /// Left empty; the page texts are loaded in OnNavigatingTo instead.
        /// </summary>
        public override void OnNavigatedFrom(INavigationParameters parameters)
        {

        }

        public override void OnNavigatedTo(INavigationParameters parameters)
        {

        }

        /// <summary>
        /// Runs before the page appears, so the bound labels already hold their texts when it is
        /// shown.
        /// </summary>
        public override void OnNavigatingTo(INavigationParameters parameters)
        {
            ServiceAreaPageStringResources _text = new ServiceAreaPageStringResources();

            Title = _text.confirmationTitle;
            PageDesc = _text.confirmationMsg;
            PageInstructions = _text.confirmationInstructions;
            BtnTxt = _text.confirmationBtn;
        }


        #endregion

        #region Validation Methods

		/// <summary>
		/// Returns true only for a matching code; on failure it sets ZipValidationLbl as a side
		/// effect and returns false.
		/// </summary>
		public bool ValidateZip(string _zipCode)
		{
            if (string.IsNullOrWhiteSpace(_zipCode))
            {
                ZipValidationLbl = "Please provide your Postal Zip Code.";
                return false;
            }

            // Five digits, optionally followed by one hyphen or whitespace character and four more
            // digits: "12345", "12345-6789" and "12345 6789" pass, while "1234", "123456" and "
            // 12345" fail.
            const string pattern = "^\\d{5}(?:[-\\s]\\d{4})?$";
            var isMatch = Regex.Match(_zipCode, pattern);
            if (isMatch.Success)
            {
                return true;
            }

            ZipValidationLbl = "Please check your Postal Zip Code.";
            return false;
        }

        #endregion

        /// <summary>
        /// Nothing is retried when the connection returns; the user has to submit again.
        /// </summary>
        protected override void OnInternetConnectionBack(bool refresh)
        {
        }

        /// <summary>
        /// Leaves the page as GoBack does, but passes false where GoBack passes true, and does not
        /// cancel the pending request first.
        /// </summary>
        protected override void OnInternetConnectionLost()
        {
            NavigateAwayFromLogin(false);
        }

    }
}
