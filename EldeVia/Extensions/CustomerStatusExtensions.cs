/*
 * Maps a customer's status string to whether the app may carry on, and sends blocked customers to
 * a payment, contact or sales sign-up modal. CheckCustomerStatus is the gate that navigates, while
 * CustomerStatusIsGood is a whitelist check with no side effects. The three GoTo helpers share one
 * pattern. They inspect the bottom modal, and if it is a TormeLio showing a conflicting page, they
 * pop it before navigating. If it shows a page that should stay, they return without navigating.
 */
using System.Threading.Tasks;
using Prism;
using EldeVia.Models;
using EldeVia.Views.About;
using EldeVia.Views.Checkout;
using EldeVia.Views.Lock;
using EldeVia.Views.LoginPage;
using EldeVia.Views.TormeLio;

namespace EldeVia.Extensions
{
    public static class CustomerStatusExtensions
    {
        public static async Task<bool> CheckCustomerStatus(this string status)
        {
            // Every status passes unless the tabbed page is the main page, so no navigation
            // happens before then.
            if (!(PrismApplicationBase.Current.MainPage is PRINORATabbedPage))
                return true;
            // A missing status passes here, unlike in CustomerStatusIsGood, where it fails.
            if (string.IsNullOrWhiteSpace(status))
                return true;
            // Matching is exact and case-sensitive. For example, "Hold-CC Decline" awaits
            // GoToPaymentPage and returns false, while an unlisted value such as "Pending-Review"
            // falls to default and returns true.
            switch (status)
            {
                case "Active-Active":
                    return true;
                case "Active-CC Resubmit":
                    return true;
                case "Active-CC Decline":
                    await GoToPaymentPage();
                    return false;
                case "Hold-CC Decline":
                    await GoToPaymentPage();
                    return false;
                case "Hold-Extended Break":
                    await GoToContactUsPAge();
                    return false;
                case "Hold-None Til Pay":
                    await GoToContactUsPAge();
                    return false;
                case "Hold-Pending Cancel":
                    await GoToContactUsPAge();
                    return false;
                case "Canceled-Canceled":
                    await GoToContactUsPAge();
                    return false;
                case "Canceled-Duplicate":
                    await GoToContactUsPAge();
                    return false;
                case "Canceled-Collections":
                    await GoToContactUsPAge();
                    return false;
                case "Canceled-Pickup Porch Box":
                    await GoToContactUsPAge();
                    return false;
                case "Canceled-Write Off":
                    await GoToContactUsPAge();
                    return false;
                case "Never Started-Duplicate":
                    await GoToContactUsPAge();
                    return false;
                case "Never Started-Not Interested":
                    await GoToContactUsPAge();
                    return false;
                case "Never Started-Unable to Contact":
                    await GoToContactUsPAge();
                    return false;
                case "Never Started-Unservicable":
                    await GoToContactUsPAge();
                    return false;
                case "Not Available":
                    return true;
                case "Admin-SalesRep":
                    await GoToModalSalesSingUpPage();
                    return false;
                default:
                    return true;
            }
        }

        /// <summary>
        /// Only the seven listed values return true; anything else, including null or blank,
        /// returns false.
        /// </summary>
        public static bool CustomerStatusIsGood(this string status)
        {
            if (string.IsNullOrWhiteSpace(status))
                return false;
            switch (status)
            {
                case "Active-Active":
                    return true;
                case "Active-CC Resubmit":
                    return true;
                case "Pending-Routing":
                    return true;
                case "Pending-Review":
                    return true;
                case "Get Started-Delivery Zip Complete":
                    return true;
                case "Get Started-Delivery Address Complete":
                    return true;
                case "Get Started-Payment Info Complete":
                    return true;
                default:
                    return false;
            }
        }

        public static async Task GoToPaymentPage()
        {
            // A contact or login modal is popped first so the payment modal replaces it; a payment
            // or lock page already showing ends the call.
            if (AppExtensions.CheckModalStak(PrismApplicationBase.Current))
            {
                if (PrismApplicationBase.Current.MainPage.Navigation.ModalStack[0] is TormeLio modal)
                {
                    if (modal.CurrentPage is ContactUsModal || modal.CurrentPage is LoginPage)
                        await PrismApplicationBase.Current.MainPage.Navigation.PopModalAsync();
                    else if (modal.CurrentPage is PaymentPage || modal.CurrentPage is LockPage)
                        return;
                }
            }
            // Reached when there is no modal, the modal is not a TormeLio, its page matches
            // neither case, or a conflicting page was just popped.
            await new NavigationParam { Page = "PaymentPageModal" }.Navigate(true, string.Empty);
        }

        public static async Task GoToContactUsPAge()
        {
            if (AppExtensions.CheckModalStak(PrismApplicationBase.Current))
            {
                if (PrismApplicationBase.Current.MainPage.Navigation.ModalStack[0] is TormeLio modal)
                {
                    // Mirrors GoToPaymentPage, with the roles of the payment and contact pages
                    // swapped.
                    if (modal.CurrentPage is PaymentPage || modal.CurrentPage is LoginPage)
                        await PrismApplicationBase.Current.MainPage.Navigation.PopModalAsync();
                    else if (modal.CurrentPage is ContactUsModal || modal.CurrentPage is LockPage)
                        return;
                }
            }
            await new NavigationParam { Page = "ContactUsModal" }.Navigate(true, string.Empty);
        }

        public static async Task GoToModalSalesSingUpPage()
        {
            if (AppExtensions.CheckModalStak(PrismApplicationBase.Current))
            {
                if (PrismApplicationBase.Current.MainPage.Navigation.ModalStack[0] is TormeLio modal)
                {
                    // Only a login modal is popped; a contact or lock page keeps the sales sign-up
                    // page from opening.
                    if (modal.CurrentPage is LoginPage)
                        await PrismApplicationBase.Current.MainPage.Navigation.PopModalAsync();
                    else if (modal.CurrentPage is ContactUsModal || modal.CurrentPage is LockPage)
                        return;
                }
            }
            await new NavigationParam { Page = "SalesSignupEditPage" }.Navigate(true, string.Empty);
        }
    }
}
