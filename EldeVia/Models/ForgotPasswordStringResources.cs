/*
 * Fixed text for a password reset screen, exposed as get-only properties that return the same
 * literals every time.
 */
namespace EldeVia.Models
{
    public class ForgotPasswordStringResources
    {
        public string forgotPasswordTitle { get { return "PASSWORD RESET"; } }
        public string forgotPasswordMsg { get { return "Please enter your email address below. You will receive a link to reset your password."; } }
        public string forgotPasswordBtn { get { return "SUBMIT"; } }
    }
}
