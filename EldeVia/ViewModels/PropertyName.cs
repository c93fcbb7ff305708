/*
 * Holds property names as strings. Through nameof, each value equals its identifier, so the
 * constants stay in step with the names only while both are spelled the same.
 */
namespace EldeVia.ViewModels
{
    /// <summary>Names of ContactUsPageViewModel's bindable properties.</summary>
    public static class PropertyName
    {
        public const string Articles = nameof(Articles);
        public const string Response = nameof(Response);
        public const string CancelCommand = nameof(CancelCommand);
        public const string EmailCommand = nameof(EmailCommand);
        public const string CallCommand = nameof(CallCommand);
        public const string MapCommand = nameof(MapCommand);
        public const string LogOutCommand = nameof(LogOutCommand);
        public const string CloseCommand = nameof(CloseCommand);
        /// <summary>
        /// The text is "IsVisibleLogOutBtn" exactly, and any code comparing against it must match
        /// this spelling.
        /// </summary>
        public const string IsVisibleLogOutBtn = nameof(IsVisibleLogOutBtn);
        public const string IsRefreshingListing = nameof(IsRefreshingListing);
    }
}
