namespace EldeVia
{
    /// <summary>Keys of the navigation parameters the pages hand each other.</summary>
    public static class ScreensNavigationParameters
    {
        /// <summary>
        /// nameof makes each value equal its identifier, so renaming a constant also changes the
        /// key that sending and receiving pages must share.
        /// </summary>
        public const string Category = nameof(Category);
        public const string Confirmation = nameof(Confirmation);
        public const string NavigationParameters = nameof(NavigationParameters);
        public const string Search = nameof(Search);
        public const string SelecteId = nameof(SelecteId);
        public const string SelectedItem = nameof(SelectedItem);
    }
}
