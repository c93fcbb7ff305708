/*
 * Shows a fixed welcome message after checkout and stops the Android hardware back button from
 * leaving the page. The constructor builds the XAML layout and then fills its text control with
 * one hard-coded string, and the back-button override reports each press as handled.
 */
using Xamarin.Forms;

namespace EldeVia.Views.Checkout
{
    public partial class WelcomePage : ContentPage
    {
        public WelcomePage()
        {
            // This must run before txtContent is used, because it creates the controls declared in
            // the XAML; without it txtContent would still be null.
            InitializeComponent();
            // The bullet list and paragraph spacing come only from the embedded newline characters
            // in this string.
            txtContent.Text = "\n• Your first delivery details\n\n• Your milkman's name\n\n• Recurring delivery day\n\nWe are so " +
                              "thrilled you decided to join the other 50,000 Puget Sound families who use our home delivery service. We’ll be in touch " +
                              "with you shortly confirming all the important details, including when your first delivery will be, who your milkman is, and " +
                              "your regular delivery day.\n\nTo access your account, click the icon on the top of the page. Here you will be able to update payment " +
                              "info, view your order history, manage delivery skips, and more.\n\nWe will deliver your weekly standing order on your delivery day." +
                              "You can also add items for delivery every-other-week or as a one-time order. Simply select either \"This Order Only\" or " +
                              "\"Every Other Week\" from the drop-down menu on the product page.\n\n" +
                              "\nNeed to make any updates to your order? Not a problem! Any changes will be accepted until 2:00pm on the day before your milkman arrives.";
        }

        protected override bool OnBackButtonPressed()
        {
            // Returning true tells Xamarin.Forms the press was handled, so the page is not popped.
            return true;
        }
    }
}
