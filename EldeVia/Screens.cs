namespace EldeVia
{
    /// <summary>The root of Prism's absolute navigation URIs: Screens.AbsoluteURI + "/Page" is "app:///Page".</summary>
    public static class Screens
    {
        /// <summary>
        /// No trailing slash, so the appended path must start with "/" to give the triple-slash
        /// form.
        /// </summary>
        public const string AbsoluteURI = "app://";
    }
}
