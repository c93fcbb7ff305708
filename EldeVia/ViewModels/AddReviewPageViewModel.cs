/*
 * Backs a page where the user writes a review for an item and can see the item's existing reviews.
 * Navigation supplies the item and the review list. The view binds the title, text and rating, and
 * SubmitReviewCommand runs SubmitReview. SubmitReview validates the two text fields, sends a
 * "Create" review update through the data service, and sets ReviewPostedWithSuccess only on an
 * HTTP 200 status. Every bindable property raises change notification only when its value really
 * changes, so repeated identical assignments from the view cause no extra UI updates.
 */
using Acr.UserDialogs;
using Prism.Navigation;
using Rg.Plugins.Popup.Contracts;
using EldeVia.Exceptions;
using EldeVia.Models;
using static EldeVia.Models.ItemDetails;
using EldeVia.Services.Analytics;
using EldeVia.Services.Api;
using EldeVia.Services.Crashes;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Net;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;

namespace EldeVia.ViewModels
{
    public class AddReviewPageViewModel : BaseConnectedVM
    {
        private string _reviewTitle;
        public string ReviewTitle
        {
            get { return _reviewTitle; }
            set
            {
                // Ordinal comparison treats null and null as equal, so assigning null twice raises
                // no notification.
                if (string.Equals(_reviewTitle, value, StringComparison.Ordinal))
                    return;

                _reviewTitle = value;
                OnPropertyChanged(PropertyNames.ReviewTitle);
            }
        }

        private string _reviewText;
        public string ReviewText
        {
            get { return _reviewText; }
            set
            {
                if (string.Equals(_reviewText, value, StringComparison.Ordinal))
                    return;

                _reviewText = value;
                OnPropertyChanged(PropertyNames.ReviewText);
            }
        }

        /// <summary>
        /// The message is fixed in the constructor. SubmitReview only toggles
        /// ReviewTitleValidationVisible to show or hide it.
        /// </summary>
        private string _reviewTitleValidationText;
        public string ReviewTitleValidationText
        {
            get { return _reviewTitleValidationText; }
            set
            {
                if (string.Equals(_reviewTitleValidationText, value, StringComparison.Ordinal))
                    return;

                _reviewTitleValidationText = value;
                OnPropertyChanged(PropertyNames.ReviewTitleValidationText);
            }
        }

        private bool _reviewTitleValidationVisible;
        public bool ReviewTitleValidationVisible
        {
            get { return _reviewTitleValidationVisible; }
            set
            {
                if (_reviewTitleValidationVisible == value)
                    return;

                _reviewTitleValidationVisible = value;
                OnPropertyChanged(PropertyNames.ReviewTitleValidationVisible);
            }
        }

        /// <summary>
        /// Like the title message, this text is set once in the constructor, and SubmitReview
        /// drives only the matching visibility flag.
        /// </summary>
        private string _reviewTextValidationText;
        public string ReviewTextValidationText
        {
            get { return _reviewTextValidationText; }
            set
            {
                if (string.Equals(_reviewTextValidationText, value, StringComparison.Ordinal))
                    return;

                _reviewTextValidationText = value;
                OnPropertyChanged(PropertyNames.ReviewTextValidationText);
            }
        }

        private bool _reviewTextValidationVisible;
        public bool ReviewTextValidationVisible
        {
            get { return _reviewTextValidationVisible; }
            set
            {
                if (_reviewTextValidationVisible == value)
                    return;

                _reviewTextValidationVisible = value;
                OnPropertyChanged(PropertyNames.ReviewTextValidationVisible);
            }
        }

        /// <summary>
        /// True only when the navigated-in review list exists and has at least one entry.
        /// </summary>
        private bool _showReviewsContent;
        public bool ShowReviewsContent
        {
            get { return _showReviewsContent; }
            set
            {
                if (_showReviewsContent == value)
                    return;

                _showReviewsContent = value;
                OnPropertyChanged(PropertyNames.ShowReviewsContent);
            }
        }

        /// <summary>
        /// Nothing in this class sets this back to false, so after one successful post it stays
        /// true for the life of the view model.
        /// </summary>
        private bool _reviewPostedWithSuccess;
        public bool ReviewPostedWithSuccess
        {
            get { return _reviewPostedWithSuccess; }
            set
            {
                if (_reviewPostedWithSuccess == value)
                    return;

                _reviewPostedWithSuccess = value;
                OnPropertyChanged(PropertyNames.ReviewPostedWithSuccess);
            }
        }

        /// <summary>
        /// Starts at 5 from the constructor. SubmitReview sends it using decimal.ToString() with
        /// the current culture.
        /// </summary>
        private decimal _reviewRating;
        public decimal ReviewRating
        {
            get { return _reviewRating; }
            set
            {
                if (decimal.Equals(_reviewRating, value))
                    return;

                _reviewRating = value;
                OnPropertyChanged(PropertyNames.ReviewRating);
            }
        }


        private Item _item;
        public Item Item
        {
            get { return _item; }
            private set
            {
                if (object.Equals(_item, value))
                    return;

                _item = value;
                OnPropertyChanged(PropertyNames.Item);
            }
        }

        /// <summary>
        /// Replaced only from navigation parameters. The setter compares through the property
        /// getter, which returns the same field.
        /// </summary>
        private ObservableCollection<Review> _reviews;
        public ObservableCollection<Review> Reviews
        {
            get { return _reviews; }
            private set
            {
                if (Object.Equals(Reviews, value))
                    return;

                _reviews = value;
                OnPropertyChanged(PropertyNames.Reviews);
            }
        }
        private ICommand _submitReviewCommand;
        public ICommand SubmitReviewCommand
        {
            get { return _submitReviewCommand; }
            set
            {
                if (Object.Equals(_submitReviewCommand, value))
                    return;

                _submitReviewCommand = value;
                OnPropertyChanged(PropertyNames.SubmitReviewCommand);
            }
        }
        public AddReviewPageViewModel(
           IDataServices dataService,
           INavigationService navigationService,
           ICrashesService crashesService,
           IAnalyticsService analyticsService,
           IUserDialogs userDialog,
           IPopupNavigation popupNavigation)
           : base(dataService, navigationService, crashesService, analyticsService, userDialog, popupNavigation)
        {
            // Wraps the async SubmitReview. SubmitReview catches its own exceptions, so a failed
            // post does not escape the command.
            SubmitReviewCommand = new Command(async () => await SubmitReview());

            // Default rating and fixed validation messages, set before any navigation parameters
            // arrive.
            ReviewRating = 5;
            ReviewTitleValidationText = "Review title is required.";
            ReviewTextValidationText = "Review text is required.";
        }

        #region override


        /// <summary>
        /// Leaving the page keeps all entered values and flags as they are.
        /// </summary>
        public override void OnNavigatedFrom(INavigationParameters parameters)
        {

        }

        /// <summary>
        /// Arriving back at the page does not reset the form.
        /// </summary>
        public override void OnNavigatedTo(INavigationParameters parameters)
        {
            
        }

        public override  void OnNavigatingTo(INavigationParameters parameters)
        {
            // If the key is absent, Item keeps its previous value, which is null on a first visit,
            // and SubmitReview will then return without posting.
            if (parameters.TryGetValue<Item>(ScreensNavigationParameters.SelectedItem, out Item item))
            {
                Item = item;
            }

            // Reviews is looked up under the literal key "Reviews". If that key is absent, both
            // the list and ShowReviewsContent keep their earlier values.
            if (parameters.TryGetValue<ObservableCollection<Review>>("Reviews", out ObservableCollection<Review> reviews))
            {
                Reviews = reviews;
                // The null-conditional makes a null list compare as false. For example, 0 reviews
                // gives false and 3 reviews gives true.
                ShowReviewsContent = reviews?.Count > 0;
            }
        }


        #endregion

        #region Commands

        public async Task SubmitReview()
        {
            // Both flags are computed before the early return, so missing title and text show both
            // messages at once. A whitespace-only entry such as "  " counts as missing.
            ReviewTitleValidationVisible = string.IsNullOrWhiteSpace(ReviewTitle);
            ReviewTextValidationVisible = string.IsNullOrWhiteSpace(ReviewText);

            // Without an item there is no ItemId to post, so the call is skipped silently and no
            // message is shown.
            if (ReviewTitleValidationVisible || ReviewTextValidationVisible || Item == null)
                return;

            try
            {
                // Trim is safe here because the whitespace checks above guarantee both strings are
                // non-null. The server receives the trimmed values, and the bound properties are
                // left untrimmed.
                var reviewDictionary = new Dictionary<string, string>()
                {
                    { "ProductId", Item.ItemId.ToString() },
                    { "Title", ReviewTitle.Trim() },
                    { "ReviewText", ReviewText.Trim() },
                    { "Rating", ReviewRating.ToString()},
                    { "UpdateType", "Create" },
                };

                // Passes Settings.NST and Settings.Token with the form fields. The result's
                // StatusCode is an int and is compared with the numeric value of
                // HttpStatusCode.OK.
                var addReviewResult = await _dataService.UpdateProductReview(Settings.NST, Settings.Token, reviewDictionary);

                // A null result or any non-200 status leaves ReviewPostedWithSuccess unchanged and
                // logs nothing.
                if (addReviewResult != null)
                {
                    if (addReviewResult.StatusCode == (int)HttpStatusCode.OK)
                    {
                        ReviewPostedWithSuccess = true;
                    }
                }
            }
            catch (NoConnectivityException exception)
            {
                // Every catch logs the exception with the username, or an empty string when it is
                // null, plus the class and method names. None rethrows and none sets a user-facing
                // message, so failures are visible only in the crash log.
                _crashesService.LogError(exception, (Settings.Username ?? string.Empty), nameof(AddReviewPageViewModel), nameof(SubmitReview));
            }
            catch (EmptyResultException exception)
            {
                _crashesService.LogError(exception, (Settings.Username ?? string.Empty), nameof(AddReviewPageViewModel), nameof(SubmitReview));
            }
            catch (Polly.Timeout.TimeoutRejectedException exception)
            {
                _crashesService.LogError(exception, (Settings.Username ?? string.Empty), nameof(AddReviewPageViewModel), nameof(SubmitReview));
            }
            catch (Exception exception)
            {
                _crashesService.LogError(exception, (Settings.Username ?? string.Empty), nameof(AddReviewPageViewModel), nameof(SubmitReview));
            }
        }

        /// <summary>
        /// Regaining connectivity does not retry a failed submission.
        /// </summary>
        protected override void OnInternetConnectionBack(bool refresh)
        {
        }

        #endregion
    }
}
