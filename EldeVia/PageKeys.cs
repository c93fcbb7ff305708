/*
 * Lists the page names the server may send. Through nameof, each value is the constant's own
 * identifier, so renaming a constant changes the string that server data is compared with.
 */
namespace EldeVia
{
    /// <summary>The page names the server hands back in a NavigationParam (NavigationExtensions.Navigate switches on them).</summary>
    public static class PageKeys
    {
        /// <summary>
        /// The value is exactly "AlertsDetailsPage". A string switch matches it only when the case
        /// is the same.
        /// </summary>
        public const string AlertsDetailsPage = nameof(AlertsDetailsPage);
        public const string AlertsPage = nameof(AlertsPage);
        public const string BlogPostPage = nameof(BlogPostPage);
        public const string CartPage = nameof(CartPage);
        public const string CategoryItemListing = nameof(CategoryItemListing);
        public const string ChangeYourPasswordPage = nameof(ChangeYourPasswordPage);
        /// <summary>
        /// ContactUsModal and ContactUsPage are separate keys, and the server picks between them.
        /// </summary>
        public const string ContactUsModal = nameof(ContactUsModal);
        public const string ContactUsPage = nameof(ContactUsPage);
        public const string CustomerInfoPage = nameof(CustomerInfoPage);
        public const string ExternalWebsite = nameof(ExternalWebsite);
        public const string ForgotPasswordPage = nameof(ForgotPasswordPage);
        public const string HomePage = nameof(HomePage);
        public const string ItemDetailsPage = nameof(ItemDetailsPage);
        public const string LoginPage = nameof(LoginPage);
        public const string ManageSkipsPage = nameof(ManageSkipsPage);
        public const string OrderDetailsPage = nameof(OrderDetailsPage);
        public const string PaymentPage = nameof(PaymentPage);
        /// <summary>
        /// PaymentPage and PaymentPageModal are two keys, each with its own value.
        /// </summary>
        public const string PaymentPageModal = nameof(PaymentPageModal);
        public const string RAFPage = nameof(RAFPage);
        public const string RegisterPage = nameof(RegisterPage);
        public const string ResetPasswordPage = nameof(ResetPasswordPage);
        public const string SRRegisterPage = nameof(SRRegisterPage);
        public const string SalesSignupEditPage = nameof(SalesSignupEditPage);
        public const string ShoppingPage = nameof(ShoppingPage);
        /// <summary>
        /// The value is "SurveyPg", not "SurveyPage"; the server must send this shorter spelling.
        /// </summary>
        public const string SurveyPg = nameof(SurveyPg);
        public const string WebViewPage = nameof(WebViewPage);
        public const string ZipcodePage = nameof(ZipcodePage);
    }
}
