namespace EldeVia
{
    /// <summary>MessagingCenter messages between the app and its controls.</summary>
    public static class Communication
    {
        public static class UserControllActions
        {
            /// <summary>
            /// The message name is the text "Scroll"; renaming the constant changes it for every
            /// sender and receiver.
            /// </summary>
            public const string Scroll = nameof(Scroll);
        }
    }
}
