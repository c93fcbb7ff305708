
/*
 * Fixed labels and messages for a login screen, returned as constant getter values so views can
 * bind to them.
 */
namespace EldeVia.Models
{
    public class LoginPageStringResources
    {
        public string returningCustomerTitle { get { return "RETURNING CUSTOMER"; } }

        public string returningCustomerLoginBtn { get { return "LOG IN"; } }

        /// <summary>
        /// Always returns true, so a binding to it can never switch to false or hide anything.
        /// </summary>
        public bool socialsAreVisible { get { return true; } }

        public string FacebookBtnTxt { get { return "Continue with Facebook"; } }
        public string GoogleBtnTxt { get { return "Continue with Google"; } }
        public string contactUsLbl { get { return "Contact Us"; } }
        public string forgotPassLbl { get { return "Forgot Password?"; } }

        public string newCustomerTitle { get { return "NEW CUSTOMER"; } }

        public string newCustomerMsg { get { return "Ready to have the best-tasting dairy and local groceries delivered straight to your door? Sign up today!"; } }

        public string newCustomerGetStartedBtn { get { return "GET STARTED"; } }
    }
}
