namespace EldeVia
{
    /// <summary>The shop's REST endpoints and the NST keys that sign the app's requests, and the Google Places base address.</summary>
    public static class API
    {
        /// <summary>
        /// The four endpoints differ only by path on one host; UAT4 has no key of its own.
        /// </summary>
        public const string Prod_REST_Endpoint = "https://www.farmshop.example/api";
        public const string UAT_REST_Endpoint = "https://www.farmshop.example/uat/api";
        public const string UAT4_REST_Endpoint = "https://www.farmshop.example/uat4/api";
        public const string Dev_REST_Endpoint = "https://www.farmshop.example/dev/api";

        public const string Prod_NST_KEY_Value = "eldevia-prod-nst-key";
        public const string UAT_NST_KEY_Value = "eldevia-uat-nst-key";
        public const string Dev_NST_KEY_Value = "eldevia-dev-nst-key";
        public const string NST_SECRET_Value = "eldevia-nst-secret";
        public const string Dev_NST_SECRET_Value = "eldevia-dev-nst-secret";

        /// <summary>
        /// The trailing slash makes a relative path resolve under place/ instead of replacing its
        /// last segment.
        /// </summary>
        public const string ApiBaseAddress = "https://maps.googleapis.com/maps/api/place/";
    }
}
