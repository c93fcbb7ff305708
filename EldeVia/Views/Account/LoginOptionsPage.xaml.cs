/*
 * Code-behind for an account page that checks a new email entry and a confirm-password entry as
 * focus moves between them. Each field's label turns red for bad or missing input and back to
 * black on focus or edit. Completing the email moves focus to the password field, and completing
 * the password runs the change button's command. Web navigation is cancelled and passed to an
 * extension method.
 */
using System;
using System.Text.RegularExpressions;
using EldeVia.Extensions;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace EldeVia.Views.Account
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LoginOptionsPage : ContentPage
    {
        public LoginOptionsPage()
        {
            InitializeComponent();
            // Handlers are attached after InitializeComponent, which creates the named entries.
            NewEmailEntry.Completed += NewEmailEntry_Completed;
            NewEmailEntry.TextChanged += NewEmailEntry_TextChanged;
            NewEmailEntry.Focused += NewEmailEntry_Focused;
            NewEmailEntry.Unfocused += NewEmailEntry_Unfocused;
            ConfPassEntry.Unfocused += ConfPassEntry_Unfocused;
            ConfPassEntry.Completed += ConfPassEntry_Completed;
            ConfPassEntry.Focused += ConfPassEntry_Focused;
        }

        private void NewEmailEntry_Unfocused(object sender, FocusEventArgs e)
        {
            // Blank email stays black; only non-blank, invalid text turns red.
            NewEmailLbl.TextColor = (!string.IsNullOrWhiteSpace(NewEmailEntry.Text) && !ValidateEmail()) ? Color.Red : Color.Black;
        }

        private void NewEmailEntry_Focused(object sender, FocusEventArgs e)
        {
            NewEmailLbl.TextColor = Color.Black;
        }
        private void ConfPassEntry_Focused(object sender, FocusEventArgs e)
        {
            ConfPassLbl.TextColor = Color.Black;
        }

        private void NewEmailEntry_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Clearing the field leaves a red label red; only non-blank text resets it.
            if (!string.IsNullOrWhiteSpace(NewEmailEntry.Text))
            {
                NewEmailLbl.TextColor = Color.Black;

            }
        }

        private void NewEmailEntry_Completed(object sender, EventArgs e)
        {
            ConfPassEntry.Focus();
            // Both fields blank means nothing has been entered yet, so no error is shown.
            if (string.IsNullOrWhiteSpace(ConfPassEntry.Text) && string.IsNullOrWhiteSpace(NewEmailEntry.Text))
            {
                return;
            }

            if (!ValidateEmail())
            {
                NewEmailLbl.TextColor = Color.Red;
            }
        }

        private void ConfPassEntry_Completed(object sender, EventArgs e)
        {
            chgEmailBtn.Command.Execute(null);
        }

        private void ConfPassEntry_Unfocused(object sender, FocusEventArgs e)
        {
            if (string.IsNullOrWhiteSpace(ConfPassEntry.Text)  && string.IsNullOrWhiteSpace(NewEmailEntry.Text))
            {
                ConfPassLbl.TextColor = Color.Black;
                return;
            }
           

            // Reached only when the email has text, so a missing password turns red.
            if (string.IsNullOrWhiteSpace(ConfPassEntry.Text))
            {
                ConfPassLbl.TextColor = Color.Red;
            }
        }

        void Handle_Navigating(object sender, WebNavigatingEventArgs e)
        {
            // Default navigation is cancelled so ExecuteNavigation handles the URL.
            e.Cancel = true;

            (sender as View).ExecuteNavigation(e.Url);
        }

        public bool ValidateEmail()
        {
            var reg = new Regex(@"^[a-z0-9!#$%&'*+/=?^_`{|}~-]+(?:\.[a-z0-9!#$%&'*+/=?^_`{|}~-]+)*@(?:[a-z0-9](?:[a-z0-9-]*[a-z0-9])?\.)+[a-z0-9](?:[a-z0-9-]*[a-z0-9])?$", RegexOptions.Compiled | RegexOptions.IgnoreCase);

            // Null text becomes empty, which never matches.
            return reg.IsMatch(NewEmailEntry.Text?.Trim() ?? string.Empty);
        }
    }
}
