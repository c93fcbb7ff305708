/*
 * Fixed text for a sign-up screen, returned as getter literals. registerSocialsAreVisible always
 * returns true, so a binding to it never turns the social buttons off.
 */
namespace EldeVia.Models
{
    public class RegistrationPageStringResources
    {
        public string registerTitle { get { return "GREAT NEWS... YOU'RE IN!"; } }

        public string registerMsg { get { return "Sign up with your email address, or with your third-party account. Next, fill your porch box with products you want to receive each week."; } }

        public string registerBtn { get { return "Continue"; } }

        public bool registerSocialsAreVisible { get { return true; } }

        public string facebookBtnTxt { get { return "Continue with Facebook"; } }
        public string googleBtnTxt { get { return "Continue with Google"; } }
    }
}
