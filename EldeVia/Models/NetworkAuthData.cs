/*
 * Profile data returned from an external sign-in, including names, email, images, colors, provider
 * key and zip code; SocialProvider lists the provider keys as fixed strings.
 */
namespace EldeVia.Models
{
    public class NetworkAuthData
    {
        public string Id { get; set; }
        public string FullName { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string Email { get; set; }
        public string Logo { get; set; }
        public string Picture { get; set; }
        public string Background { get; set; }
        public string Foreground { get; set; }
        public string Provider { get; set; }
        public string Zipcode { get; set; }
    }

    public static class SocialProvider
    {
        /// <summary>
        /// Expression-bodied getters return the same constant on every read and cannot be assigned.
        /// </summary>
        public static string FaceBook => "ExternalAuth.Facebook";
        public static string Google => "PRINORA.ExternalAuth.Google";
        public static string Apple => "ExternalAuth.Apple";
    }
}
