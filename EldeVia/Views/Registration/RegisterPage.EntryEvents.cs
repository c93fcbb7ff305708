/*
 * Handles the registration page's email and password entry events: focusing an entry restores its
 * primary text color and may clear its message, while leaving or completing the email runs
 * ValidateEmail. The register handler runs both validators and executes the button's command only
 * when both pass.
 */
using System;
using Xamarin.Forms;

namespace EldeVia.Views.Registration
{
    public partial class RegisterPage : ContentPage
    {
        private void EmailFocusedEvent(object sender, FocusEventArgs e)
        {
            EmailValidationLbl.Text = string.Empty;
            EmailEntry.TextColor = (Color)Application.Current.Resources["primaryTextColor"];
        }

        private void EmailUnfocusedEvent(object sender, FocusEventArgs e)
        {
            ValidateEmail();
        }

        private void EmailCompleteEvent(object sender, EventArgs e)
        {
            if (!ValidateEmail())
            {
                EmailValidationLbl.Text = "Please provide your email.";
            }

            // Focus moves to the password entry even when the email fails validation.
            PasswordEntry.Focus();
        }

        private void PasswordFocusedEvent(object sender, FocusEventArgs e)
        {
            PasswordEntry.TextColor = (Color)Application.Current.Resources["primaryTextColor"];
            // The password message is cleared only for an empty entry, so an earlier result stays
            // visible while text remains.
            if (string.IsNullOrWhiteSpace(PasswordEntry.Text))
            {
                PassValidationLbl.Text = string.Empty;
            }
        }

        private void TextChangedEvent(object sender, TextChangedEventArgs e)
        {
            ValidatePass();
        }

        private void RegisterCompleteEvent(object sender, EventArgs e)
        {
            var valid = true;

            if (!ValidateEmail())
            {
                valid = false;
                EmailValidationLbl.Text = "Please provide your email.";
            }


            // Both validators always run, so each field's message updates in one pass.
            if (!ValidatePass())
            {
                valid = false;
            }

            if (valid)
            {
                RegisterBtn.Command.Execute(null);
            }

        }
    }
}
