/*
 * Code-behind for a password-reset screen: focusing the email entry restores neutral prompt
 * colours, pressing return validates and runs the submit button's command, and ValidateInput marks
 * blank or malformed input in red with a message.
 */
using System;
using System.Text.RegularExpressions;
using Xamarin.Forms;

namespace EldeVia.Views.LoginPage
{
    public partial class ForgotPasswordPage : ContentPage
    {
        public ForgotPasswordPage()
        {
            InitializeComponent();

            // Undoes the red styling ValidateInput applies, so an earlier error clears when the
            // user returns to the field.
            EmailEntry.Focused += (sender, e) =>
            {
                MsgLbl.TextColor = Color.Gray;
                MsgLbl.Text = "Please enter your email address below. You will receive a link to reset your password.";
                EmailEntry.TextColor = (Color)Application.Current.Resources["primaryTextColor"];
                EmailEntry.PlaceholderColor = Color.Silver;
            };

            EmailEntry.Completed += (sender, e) =>
            {
                // Validation runs first, so invalid input shows its error even when the button is
                // disabled.
                if (ValidateInput() && submitBtn.IsEnabled)
                    submitBtn.Command.Execute(null);
            };
        }

        public bool ValidateInput()
        {
            if (!string.IsNullOrWhiteSpace(EmailEntry.Text))
            {
                var regex = new Regex(@"^[a-z0-9!#$%&'*+/=?^_`{|}~-]+(?:\.[a-z0-9!#$%&'*+/=?^_`{|}~-]+)*@(?:[a-z0-9](?:[a-z0-9-]*[a-z0-9])?\.)+[a-z0-9](?:[a-z0-9-]*[a-z0-9])?$",
                                       RegexOptions.Compiled | RegexOptions.IgnoreCase);
                if (regex.IsMatch(EmailEntry.Text?.Trim()))
                    return true;

                var splitted = EmailEntry.Text?.Trim().Split('#');
                if (splitted.Length == 2 && splitted[1].ToLower().Equals("uat") && regex.IsMatch(splitted[0]))
                    return true;

                EmailEntry.TextColor = MsgLbl.TextColor = Color.Red;
                MsgLbl.Text = "Please check your email and try again.";
                return false;
            }

            // With no text, the placeholder is what is visible, so it is recoloured instead of the
            // text.
            EmailEntry.PlaceholderColor = MsgLbl.TextColor = Color.Red;
            MsgLbl.Text = "Please provide your email.";
            return false;
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            EmailEntry.Unfocus();
        }
    }
}
