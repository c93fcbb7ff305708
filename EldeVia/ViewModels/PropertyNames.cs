/*
 * Holds property names as strings for two view models. Through nameof, each value is the
 * identifier itself, so renaming a constant also changes the string that any code comparing
 * against it sees.
 */
namespace EldeVia.ViewModels
{
    /// <summary>Names of the bindable properties of AddReviewPageViewModel and AlertsDetailsPageViewModel.</summary>
    public static class PropertyNames
    {
        /// <summary>
        /// The review title and text each have a validation text and a visibility flag, so there
        /// are four validation names in all.
        /// </summary>
        public const string ReviewTitle = nameof(ReviewTitle);
        public const string ReviewText = nameof(ReviewText);
        public const string ReviewTitleValidationText = nameof(ReviewTitleValidationText);
        public const string ReviewTitleValidationVisible = nameof(ReviewTitleValidationVisible);
        public const string ReviewTextValidationText = nameof(ReviewTextValidationText);
        public const string ReviewTextValidationVisible = nameof(ReviewTextValidationVisible);
        public const string ShowReviewsContent = nameof(ShowReviewsContent);
        public const string ReviewPostedWithSuccess = nameof(ReviewPostedWithSuccess);
        public const string ReviewRating = nameof(ReviewRating);
        public const string Item = nameof(Item);
        public const string Reviews = nameof(Reviews);
        public const string SubmitReviewCommand = nameof(SubmitReviewCommand);
        public const string MyUrl = nameof(MyUrl);
        /// <summary>
        /// InterceptCommand and NavigatedCommand are separate names, each equal to its identifier.
        /// </summary>
        public const string InterceptCommand = nameof(InterceptCommand);
        public const string NavigatedCommand = nameof(NavigatedCommand);
        /// <summary>
        /// The doubled "Is" is part of the value: "IsViewIsVisible".
        /// </summary>
        public const string IsViewIsVisible = nameof(IsViewIsVisible);
    }
}
