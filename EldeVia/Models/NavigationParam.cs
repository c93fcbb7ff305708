/*
 * Bundles a target page, an optional numeric Ref and a URL, along with the token, email and expiry
 * message for the password reset flow.
 */
namespace EldeVia.Models
{
    public class NavigationParam
    {
        public string Page { get; set; }
        public int? Ref { get; set; }
        public string Url { get; set; }
        
        //For reset password
        public string PasswordResetToken { get; set; }
        public string PasswordResetEmail { get; set; }
        public string TokenExpiredMessage { get; set; }
    }
}
