/*
 * Runs one page of a survey that can span several pages. OnNavigatingTo picks the page id, which
 * defaults to 1. It then either takes a survey handed over in the navigation parameters, or works
 * out a survey type from a "url" parameter and fetches the survey with GetSurveyApi.
 * PopulateQuestions picks the matching page and exposes its answers, and Selected toggles them as
 * the user taps. OnSubmit writes the chosen answers into SurveyResult under this page id. It then
 * opens "SurveyPg" again with the next page id, the survey and the same results object, submitting
 * first through UpdateSurveyApi when the first selected answer asks for it.
 */
using Acr.UserDialogs;
using Microsoft.AppCenter.Crashes;
using Polly.Timeout;
using Prism.Navigation;
using Prism.Services;
using Rg.Plugins.Popup.Contracts;
using EldeVia.Exceptions;
using EldeVia.Models;
using EldeVia.Services.Analytics;
using EldeVia.Services.Api;
using EldeVia.Services.Crashes;
using EldeVia.Services.Dialogs;
using System.Linq;
using System.Windows.Input;
using Xamarin.Forms;
using EldeViaSDK = EldeVia.Models;

namespace EldeVia.ViewModels
{
    /// <summary>
    /// Implements Prism.IActiveAware so the IsActive flag and IsActiveChanged event below can
    /// report when this page becomes active.
    /// </summary>
    public class SurveyVM : BaseItemListingViewModel, Prism.IActiveAware
    {
        #region Properties
        /// <summary>
        /// Starts true through its field initializer, so the page shows as loading until
        /// OnNavigatingTo has a survey. UpdateSurveyApi sets it to true again while the submit
        /// request runs.
        /// </summary>
        public bool IsRefreshingListing
        {
            get { return _isRefreshingListing; }
            set
            {
                if (_isRefreshingListing == value)
                {
                    return;
                }
                _isRefreshingListing = value;
                OnPropertyChanged(nameof(IsRefreshingListing));
            }
        }

        /// <summary>
        /// Always set together with ErrorMessage through ShowOrHaideErrMsg, which makes it true
        /// only for a non-blank message.
        /// </summary>
        public bool ShowErrorMessage
        {
            get { return _showErrorMessage; }
            set
            {
                if (_showErrorMessage == value)
                {
                    return;
                }
                _showErrorMessage = value;
                OnPropertyChanged(nameof(ShowErrorMessage));
            }
        }

        public string ErrorMessage
        {
            get { return _errorMessage; }
            set
            {
                if (string.Equals(_errorMessage, value, System.StringComparison.Ordinal))
                {
                    return;
                }
                _errorMessage = value;
                OnPropertyChanged(nameof(ErrorMessage));
            }
        }

        /// <summary>
        /// Copied from SurveyPage in PopulateQuestions. When it is false, Selected clears every
        /// other answer before toggling the tapped one.
        /// </summary>
        private bool IsMultipleChoice
        {
            get { return _isMultipleChoice; }
            set
            {
                if (_isMultipleChoice == value)
                {
                    return;
                }
                _isMultipleChoice = value;
                OnPropertyChanged(nameof(IsMultipleChoice));
            }
        }

        /// <summary>
        /// The whole survey with all its pages. OnSubmit passes it forward as the "survey"
        /// parameter, so later pages skip the API call.
        /// </summary>
        public EldeVia.Models.Survey Survey
        {
            get { return _survey; }
            set
            {
                if (object.Equals(_survey, value))
                {
                    return;
                }
                _survey = value;
                OnPropertyChanged(nameof(Survey));
            }
        }
        public EldeVia.Models.SurveyPage SurveyPage
        {
            get { return _surveyPage; }
            set
            {
                if (object.Equals(_surveyPage, value))
                {
                    return;
                }
                _surveyPage = value;
                OnPropertyChanged(nameof(SurveyPage));
            }
        }

        /// <summary>
        /// Holds the answers gathered across pages. OnNavigatingTo replaces it with the incoming
        /// "results" object, or with a new one on the first page.
        /// </summary>
        public EldeVia.Models.SurveyResult SurveyResult
        {
            get { return _surveyResult; }
            set
            {
                if (object.Equals(_surveyResult, value))
                {
                    return;
                }
                _surveyResult = value;
                OnPropertyChanged(nameof(SurveyResult));
            }
        }

        /// <summary>
        /// Assigned from SurveyPage.AnswersObj in PopulateQuestions. Selected and OnSubmit read and
        /// change the Selected, Details and EntryBoxIsVisible flags on these items.
        /// </summary>
        public System.Collections.Generic.IList<Answers> Answers
        {
            get { return _answers; }
            set
            {
                if (object.Equals(Answers, value))
                {
                    return;
                }
                _answers = value;
                OnPropertyChanged(nameof(Answers));
            }
        }

        /// <summary>
        /// Runs OnSubmit.
        /// </summary>
        public ICommand SubmitCommand
        {
            get { return _submitCommand; }
            set
            {
                if (object.Equals(_submitCommand, value))
                {
                    return;
                }
                _submitCommand = value;
                OnPropertyChanged(nameof(SubmitCommand));
            }
        }

        /// <summary>
        /// Called with the tapped answer. PopulateQuestions also stores it on each answer's own
        /// ItemSelected property, so each answer item carries the same command.
        /// </summary>
        public ICommand ItemSelected
        {
            get { return _itemSelected; }
            set
            {
                if (object.Equals(_itemSelected, value))
                {
                    return;
                }
                _itemSelected = value;
                OnPropertyChanged(nameof(ItemSelected));
            }
        }

        /// <summary>
        /// Filled from the "npId" parameter. OnSubmit copies it into SurveyResult only when it is
        /// greater than zero.
        /// </summary>
        private int _pushNotificationId
        {
            get { return _ppushNotificationId; }
            set
            {
                if (_ppushNotificationId == value)
                {
                    return;
                }
                _ppushNotificationId = value;
                OnPropertyChanged(nameof(_pushNotificationId));
            }
        }

        /// <summary>
        /// Filled from the notification's Title. OnSubmit copies it, together with the sent date,
        /// only when both are non-blank.
        /// </summary>
        private string _pushNotificationTitle
        {
            get { return _ppushNotificationTitle; }
            set
            {
                if (string.Equals(_ppushNotificationTitle, value, System.StringComparison.Ordinal))
                {
                    return;
                }
                _ppushNotificationTitle = value;
                OnPropertyChanged(nameof(_pushNotificationTitle));
            }
        }

        private string _pushNotificationSentDate
        {
            get { return _ppushNotificationSentDate; }
            set
            {
                if (string.Equals(_ppushNotificationSentDate, value, System.StringComparison.Ordinal))
                {
                    return;
                }
                _ppushNotificationSentDate = value;
                OnPropertyChanged(nameof(_pushNotificationSentDate));
            }
        }

        /// <summary>
        /// Set only when the page is opened without a survey. It is the last non-blank
        /// dash-separated part of the "url" parameter, and it is sent to GetSurvey and written into
        /// SurveyResult.Type.
        /// </summary>
        private string SurveyType
        {
            get { return _surveyType; }
            set
            {
                if (string.Equals(_surveyType, value, System.StringComparison.Ordinal))
                {
                    return;
                }
                _surveyType = value;
                OnPropertyChanged(nameof(SurveyType));
            }
        }


        #endregion Properties

        bool _isRefreshingListing = true;
        bool _showErrorMessage;
        string _errorMessage;
        bool _isMultipleChoice;
        EldeVia.Models.Survey _survey;
        EldeVia.Models.SurveyPage _surveyPage;
        EldeVia.Models.SurveyResult _surveyResult;
        System.Collections.Generic.IList<Answers> _answers;
        ICommand _submitCommand;
        ICommand _itemSelected;
        int _ppushNotificationId;
        string _ppushNotificationTitle;
        string _ppushNotificationSentDate;
        string _surveyType;

        /// <summary>
        /// Stays -1 until OnNavigatingTo sets it. It chooses the page in PopulateQuestions and keys
        /// this page's entry in SurveyResult.Questions.
        /// </summary>
        int _pageId = -1;
        public SurveyVM(IDataServices dataService,
            INavigationService navigationService,
             IAnalyticsService analyticsService,
            ICrashesService crashesService,
            IUserDialogs userDialog,
            ICustomActionSheetService customActionSheetService,
            IPageDialogService dialogService,
            IPopupNavigation popupNavigation
            ) : base(dataService, navigationService, crashesService, analyticsService, userDialog, customActionSheetService, dialogService, popupNavigation)
        {


            // Commands are made once here. PopulateQuestions hands the ItemSelected instance to
            // each answer.
            SubmitCommand = new Xamarin.Forms.Command(async () => await OnSubmit());

            ItemSelected = new Command<Answers>(a => Selected(a));
        }

        /// <summary>
        /// Single-choice example: answers A and B, with A selected, and the user taps B. Every
        /// answer is cleared first, then B is toggled on, so only B ends up selected. Tapping A
        /// again would clear it and toggle it back on, so a single-choice page cannot be emptied by
        /// tapping. On a multiple-choice page, only the tapped answer changes.
        /// </summary>
        private void Selected(Answers answers)
        {
            if (answers != null && Answers != null)
            {
                // Clearing Details as well as Selected drops any typed text from answers that are
                // no longer chosen.
                if (!IsMultipleChoice)
                {
                    foreach (var i in Answers)
                    {
                        i.EntryBoxIsVisible = false;
                        i.Details = System.String.Empty;
                        i.Selected = false;
                    }
                }

                // The entry box flips together with the selection. After the clear above, a
                // single-choice answer with ShowEntryBox always ends with its box shown.
                if (answers.ShowEntryBox)
                {
                    answers.EntryBoxIsVisible = !answers.EntryBoxIsVisible;
                }

                answers.Selected = !answers.Selected;
                // Any earlier "no selection" error is hidden as soon as the user picks something.
                ShowOrHaideErrMsg(System.String.Empty);
            }
        }

        /// <summary>
        /// Records this page's answers and decides where to go next. Without a results object or an
        /// answer list, it returns to the navigation root.
        /// </summary>
        private async System.Threading.Tasks.Task OnSubmit()
        {
            if (SurveyResult != null && Answers != null)
            {
                var answerList = new System.Collections.Generic.List<RootAnswers>();
                var proceed = true;
                var submit = false;
                var _navigateToPageId = 0;
                // Only the first selected answer, in list order, sets the target page and the
                // submit flag. Example: A (NavigateToPageId 3, SubmitSurvey false) and B (5, true)
                // are both selected, so the survey goes to page 3 without submitting, and both
                // answers are still recorded.
                foreach (var i in Answers)
                {
                    if (i != null && i.Selected)
                    {
                        if (proceed)
                        {
                            _navigateToPageId = i.NavigateToPageId;
                            submit = i.SubmitSurvey;
                            proceed = false;
                        }

                        answerList.Add(new RootAnswers() { Answer = i.Answer, Details = i.Details });
                    }
                }

                // With nothing selected, no result is written and the page's NoSelectionError is
                // shown instead.
                if (answerList.Count > 0)
                {
                    if (SurveyResult == null)
                    {
                        SurveyResult = new SurveyResult();
                    }

                    // A blank SurveyType leaves any Type already set by an earlier page in place.
                    // Pages opened with a survey parameter never set SurveyType.
                    if (!string.IsNullOrWhiteSpace(SurveyType))
                    {
                        SurveyResult.Type = SurveyType;
                    }

                    // Survey is assumed non-null here. It is set only when PopulateQuestions found
                    // pages.
                    SurveyResult.SurveyTitle = Survey.SurveyTitle;

                    if (_pushNotificationId > 0)
                    {
                        SurveyResult.PushNotificationId = _pushNotificationId;
                    }

                    if (!string.IsNullOrWhiteSpace(_pushNotificationTitle) && !string.IsNullOrWhiteSpace(_pushNotificationSentDate))
                    {
                        SurveyResult.PushNotificationTitle = _pushNotificationTitle;
                        SurveyResult.PushNotificationSentDate = _pushNotificationSentDate;
                    }

                    // The first recorded page creates the list. Later pages add to the same list
                    // inside the shared results object.
                    if (SurveyResult.Questions == null)
                    {
                        SurveyResult.Questions = new System.Collections.Generic.List<SurveyQuestions>();
                        SurveyResult.Questions.Add(new SurveyQuestions()
                        {
                            SuveryQuestionID = _pageId,
                            Question = SurveyPage.Question,
                            Answers = answerList
                        });
                    }
                    else
                    {
                        // Removing any existing entry for this page id first keeps exactly one
                        // entry per page. Submitting a page again therefore replaces its answers
                        // instead of adding a second copy.
                        SurveyResult.Questions.RemoveAll(x => x.SuveryQuestionID == _pageId);
                        SurveyResult.Questions.Add(new SurveyQuestions()
                        {
                            SuveryQuestionID = _pageId,
                            Question = SurveyPage.Question,
                            Answers = answerList
                        });
                    }

                    // On the submitting answer, the survey moves on only if UpdateSurveyApi
                    // returns true. On failure the user stays on this page, and UpdateSurveyApi
                    // has already shown any alert.
                    if (submit)
                    {
                        //Submit Survey
                        if (await UpdateSurveyApi())
                        {
                            await _navigationService.NavigateAsync("SurveyPg", new NavigationParameters() { { "pageId", _navigateToPageId }, { "survey", Survey }, { "results", SurveyResult } });
                        }
                    }
                    else
                    {
                        // Opens another "SurveyPg" for the chosen page id. The same Survey and
                        // SurveyResult objects go with it, so the next page adds to these results.
                        await _navigationService.NavigateAsync("SurveyPg", new NavigationParameters() { { "pageId", _navigateToPageId }, { "survey", Survey }, { "results", SurveyResult } });
                    }
                }
                else
                    ShowOrHaideErrMsg(SurveyPage?.NoSelectionError);
            }
            else
            {
                await _navigationService.GoBackToRootAsync();
            }

        }

        /// <summary>
        /// Passing an empty string hides the error. Any non-blank text both sets and shows it.
        /// </summary>
        private void ShowOrHaideErrMsg(string msg)
        {
            ErrorMessage = msg;
            ShowErrorMessage = !string.IsNullOrWhiteSpace(msg);
        }

        #region IActiveAware
        /// <summary>
        /// Raised from RaiseIsActiveChangedAsync after IsActive changes.
        /// </summary>
        public event System.EventHandler IsActiveChanged;

        bool _isActive;
        public bool IsActive
        {
            get { return _isActive; }
            set
            {
                if (_isActive != value)
                {
                    // SetProperty runs RaiseIsActiveChangedAsync as its callback after storing the
                    // new value.
                    SetProperty(ref _isActive, value, RaiseIsActiveChangedAsync);
                }
            }
        }

        /// <summary>
        /// Raises the <see cref="IsActiveChanged" /> event.
        /// </summary>
        protected void RaiseIsActiveChangedAsync()
        {
            // While the device is offline, the change is stored but IsActiveChanged is not raised.
            if (IsDisconnected())
                return;

            IsActiveChanged?.Invoke(this, System.EventArgs.Empty);
            if (IsActive)
            {
                var x = Settings.IsGuest;
            }
        }
        #endregion

        protected override void OnInternetConnectionBack(bool refresh)
        {
        }

        #region Methods
        public override void OnNavigatedFrom(INavigationParameters parameters)
        {
        }

        /// <summary>
        /// SurveyResult is handed from page to page through the "results" parameter. Each time this
        /// page is navigated to, its own entry is removed, so answers from an earlier visit are
        /// dropped until the user submits again.
        /// </summary>
        public override void OnNavigatedTo(INavigationParameters parameters)
        {
            if (SurveyResult?.Questions != null)
                SurveyResult.Questions.RemoveAll(x => x.SuveryQuestionID == _pageId);
        }

        /// <summary>
        /// The "survey" parameter marks a later page in the flow. Without it, the page is being
        /// opened fresh, and the survey is loaded from the API using notification data.
        /// </summary>
        public override async void OnNavigatingTo(INavigationParameters parameters)
        {
            if (parameters.TryGetValue("pageId", out int pageId))
            {
                _pageId = pageId;
            }
            else
            {
                // Without a "pageId" parameter, the first page is the one with Id 1.
                _pageId = 1;
            }

            if (parameters.TryGetValue("survey", out EldeVia.Models.Survey s))
            {
                // The survey is already in hand, so the loading state ends before the page is
                // filled.
                IsRefreshingListing = false;
                await PopulateQuestions(s);
            }
            else
            {
                // A notification is used only when both its Title and SentDate are non-blank, as
                // OnSubmit requires.
                if (parameters.TryGetValue("np", out EldeVia.Models.RPNotification np))
                {
                    if (np != null)
                    {
                        _pushNotificationSentDate = np.SentDate;
                        _pushNotificationTitle = np.Title;
                        np = null;
                    }
                }


                if (parameters.TryGetValue("npId", out int npId))
                {
                    _pushNotificationId = npId;
                }

                if (parameters.TryGetValue("url", out string url) && !string.IsNullOrWhiteSpace(url))
                {
                    // Example: the url "x-y-" splits into "x", "y" and "", and the blank part is
                    // skipped, so SurveyType becomes "y". A url with no non-blank part leaves
                    // SurveyType null.
                    SurveyType = url.Split('-').Where(x => !string.IsNullOrWhiteSpace(x)).LastOrDefault();
                }

                // The pending notification in Settings is cleared before the type check, so it is
                // cleared even when the page backs out.
                Settings.RemotePushN = null;
                // Without a type there is nothing to request. The page goes back, and SurveyResult
                // is never set for it.
                if (string.IsNullOrWhiteSpace(SurveyType))
                {
                    _userDialog.Alert("Sorry, Could not determine Suvey Type.");
                    await _navigationService.GoBackAsync();
                    return;
                }

                await GetSurveyApi();

                // Hidden on the main thread after the request, whether or not a survey was loaded.
                Device.BeginInvokeOnMainThread(() =>
                {
                    IsRefreshingListing = false;
                });
            }

            // The results from earlier pages carry on. Only the first page gets a fresh, empty
            // SurveyResult.
            if (parameters.TryGetValue("results", out EldeVia.Models.SurveyResult results))
            {
                SurveyResult = results;
            }
            else
            {
                SurveyResult = new EldeVia.Models.SurveyResult();
            }
        }

        /// <summary>
        /// Does nothing when the survey is null or has no pages, which leaves Survey and Answers
        /// unset. When no page has the current _pageId, the user gets an alert and the answer list
        /// stays empty.
        /// </summary>
        private async System.Threading.Tasks.Task PopulateQuestions(EldeVia.Models.Survey s)
        {
            if (s?.Pages != null && s.Pages.Count > 0)
            {
                Survey = s;

                SurveyPage = s.Pages.FirstOrDefault(p => p.Id == _pageId);
                if (SurveyPage != null)
                {
                    IsMultipleChoice = SurveyPage.IsMultipleChoice;
                    if (SurveyPage.AnswersObj != null)
                    {
                        foreach (var i in SurveyPage.AnswersObj)
                        {
                            // Each answer gets the shared command and starts with its entry box
                            // hidden, whatever state it had before.
                            i.ItemSelected = ItemSelected;
                            i.EntryBoxIsVisible = false;
                        }

                        Answers = SurveyPage.AnswersObj;
                    }

                }
                else
                {
                    await _userDialog.AlertAsync("Sorry, could not retrieve data.");
                }
            }
        }

        /// <summary>
        /// Returns true only for a non-null response with StatusCode 200. It returns false when
        /// offline, for any other status (with no alert), and after any exception, which is logged
        /// with the user name and shown as an alert.
        /// </summary>
        public async System.Threading.Tasks.Task<bool> UpdateSurveyApi()
        {
            if (IsDisconnected())
            {

                await _userDialog.AlertAsync("Please check your internet connection and try again.", "Conectivity Issues");
                return false;
            }

            // The loading flag is changed on the main thread. The finally block always clears it,
            // even after an exception.
            Device.BeginInvokeOnMainThread(() =>
            {
                IsRefreshingListing= true;
            });

            try
            {
                // Sends the whole SurveyResult collected so far, including entries from every
                // earlier page.
                var response = await _dataService.UpdateSurveyResults(Settings.NST, Settings.Token, SurveyResult);

                if (response != null && response.StatusCode == 200)
                {
                    return true;
                }
            }
            catch (NoConnectivityException con)
            {
                _crashesService.LogError(con, Settings.Username ?? string.Empty, nameof(SurveyVM), "UpdateSurveyApi");
                await _userDialog.AlertAsync("Please check your internet connection and try again.", "Conectivity Issues");
            }
            catch (EmptyResultException emp)
            {
                _crashesService.LogError(emp, Settings.Username ?? string.Empty, nameof(SurveyVM), "UpdateSurveyApi");
                await _userDialog.AlertAsync("Could not complete the request, please try again.");
            }
            catch (System.Threading.Tasks.TaskCanceledException tkex)
            {
                _crashesService.LogError(tkex, Settings.Username ?? string.Empty, nameof(SurveyVM), "UpdateSurveyApi");
                await _userDialog.AlertAsync("Could not complete the request, please try again.");
            }
            catch (TimeoutRejectedException ex)
            {
                _crashesService.LogError(ex, Settings.Username ?? string.Empty, nameof(SurveyVM), "UpdateSurveyApi");
                await _userDialog.AlertAsync("There was a communication error, request timed out, please try to submit again.", "Communication Error");
            }
            catch (System.Exception ex)
            {
                _crashesService.LogError(ex, Settings.Username ?? string.Empty, nameof(SurveyVM), "UpdateSurveyApi");
                await _userDialog.AlertAsync(ex.Message);
            }
            finally
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    IsRefreshingListing = false;
                });
            }

            return false;
        }

        /// <summary>
        /// Fetches surveys for SurveyType and fills the page from the first one returned. A non-200
        /// status or empty data leaves the page unfilled with no alert. Failures are logged and
        /// alerted as in UpdateSurveyApi, but the loading flag is left to the caller.
        /// </summary>
        public async System.Threading.Tasks.Task GetSurveyApi()
        {
            if (IsDisconnected())
            {

                await _userDialog.AlertAsync("Please check your internet connection and try again.", "Conectivity Issues");
                return;
            }

            try
            {
                var response = await _dataService.GetSurvey(Settings.NST, Settings.Token, new SurveyRequest() { Type = SurveyType });
                // DataIsNotNull is checked before StatusCode and Data are read.
                if (EldeVia.Extensions.ResponseExtensions.DataIsNotNull(Prism.PrismApplicationBase.Current, response))
                {
                    if (response.StatusCode == 200 && response.Data.Count > 0)
                    {
                        await PopulateQuestions(response.Data[0]);
                    }
                }
            }
            catch (NoConnectivityException con)
            {
                _crashesService.LogError(con, Settings.Username ?? string.Empty, nameof(SurveyVM), "GetSurveyApi");
                await _userDialog.AlertAsync("Please check your internet connection and try again.", "Conectivity Issues");
            }
            catch (EmptyResultException emp)
            {
                _crashesService.LogError(emp, Settings.Username ?? string.Empty, nameof(SurveyVM), "GetSurveyApi");
                await _userDialog.AlertAsync("Could not complete the request, please try again.");
            }
            catch (System.Threading.Tasks.TaskCanceledException tkex)
            {
                _crashesService.LogError(tkex, Settings.Username ?? string.Empty, nameof(SurveyVM), "GetSurveyApi");
                await _userDialog.AlertAsync("Could not complete the request, please try again.");
            }
            catch (TimeoutRejectedException ex)
            {
                _crashesService.LogError(ex, Settings.Username ?? string.Empty, nameof(SurveyVM), "GetSurveyApi");
                await _userDialog.AlertAsync("There was a communication error, request timed out, please try to submit again.", "Communication Error");
            }
            catch (System.Exception ex)
            {
                _crashesService.LogError(ex, Settings.Username ?? string.Empty, nameof(SurveyVM), "GetSurveyApi");
                await _userDialog.AlertAsync(ex.Message);
            }
        }
        #endregion
    }
}
