/*
 * Holds the texts and button labels for updating the email and setting a password, the account
 * email, and flags showing which of three social sign-ins are connected.
 */
namespace EldeVia.Models
{
    public class LoginOptions
    {
        //Update Email
        public string UpdateEmailText { get; set; }
        public string UpdateEmailText2 { get; set; }
        public string UpdateEmailBtnText { get; set; }

        public string Email { get; set; }
        public string SetPasswordText { get; set; }
        public string SetPasswordBtnText { get; set; }

        public string SocialLinkingText { get; set; }
        public bool FacebookConnected { get; set; }
        public bool GoogleConnected { get; set; }
        public bool AppleConnected { get; set; }
    }
}
