/*
 * Holds property names as strings, each equal to its identifier through nameof. They are property
 * names, not resources.
 */
namespace EldeVia.ViewModels
{
    /// <summary>Names of ZipcodePageViewModel's bindable properties.</summary>
    public static class WarrantyResources
    {
        /// <summary>
        /// ZipCode and ZipValidationLbl keep their exact casing in the strings.
        /// </summary>
        public const string ZipCode = nameof(ZipCode);
        public const string ZipValidationLbl = nameof(ZipValidationLbl);
        public const string Title = nameof(Title);
        public const string PageDesc = nameof(PageDesc);
        public const string PageInstructions = nameof(PageInstructions);
        public const string BtnTxt = nameof(BtnTxt);
        public const string RegisterCommand = nameof(RegisterCommand);
        public const string CloseCommand = nameof(CloseCommand);
        public const string SpinnerIsRunning = nameof(SpinnerIsRunning);
    }
}
