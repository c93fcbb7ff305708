/*
 * Code-behind for a registration form that gives live feedback on an email field and a password
 * field and submits through the register button's command. InitializeComponent must run first so
 * the XAML-set BindingContext supplies the view model's login command. Entry events call
 * ValidateEmail and ValidatePass, which both return a bool and set the labels and colours
 * themselves. Every navigation in the embedded web content is cancelled and rerouted: login links
 * run the login command, and other links go to ExecuteNavigation.
 */
using Prism;
using EldeVia.Components.PelteDex;
using EldeVia.Extensions;
using EldeVia.ViewModels;
using System;
using System.Text.RegularExpressions;
using System.Windows.Input;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace EldeVia.Views.Registration
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class RegisterPage : ContentPage
    {
        /// <summary>
        /// Login command read from the view model in the constructor and used by Handle_Navigating.
        /// </summary>
        ICommand LoginCommand;
        public RegisterPage()
        {
            InitializeComponent();

            // If the XAML does not set a RegisterPageViewModel as BindingContext, the cast yields
            // null and this line throws.
            LoginCommand = (this.BindingContext as RegisterPageViewModel).LoginCommand;

            EmailEntry.Focused += (sender, e) =>
            {
                EmailValidationLbl.Text = string.Empty;
                EmailEntry.TextColor = (Color)Application.Current.Resources["primaryTextColor"];
            };

            EmailEntry.Unfocused += (sender, e) =>
            {
                ValidateEmail();
            };

            EmailEntry.Completed += (sender, e) =>
            {
                // ValidateEmail leaves the label alone for empty text, so this branch supplies a
                // message for any failed check before moving focus on.
                if (!ValidateEmail())
                {
                    EmailValidationLbl.Text = "Please provide your email.";
                }
                PasswordEntry.Focus();
            };

            PasswordEntry.Focused += (sender, e) =>
            {
                PasswordEntry.TextColor = (Color)Application.Current.Resources["primaryTextColor"];
                // The label is cleared only for empty text, so strength feedback stays visible
                // when the user returns to a partly typed password.
                if (string.IsNullOrWhiteSpace(PasswordEntry.Text))
                {
                    PassValidationLbl.Text = string.Empty;
                }
            };

            PasswordEntry.TextChanged += (sender, e) =>
            {
                // Runs on every keystroke, so the strength label updates while typing.
                ValidatePass();
            };

            PasswordEntry.Completed += (sender, e) =>
            {
                // Both checks run before deciding, so both labels are updated in one pass instead
                // of stopping at the first failure.
                bool status = true;
                if (!ValidateEmail())
                {
                    status = false;
                    EmailValidationLbl.Text = "Please provide your email.";
                }

                if (!ValidatePass())
                {
                    status = false;
                }

                if (status)
                {
                    RegisterBtn.Command.Execute(null);
                }
            };
        }

        public bool ValidatePass()
        {
            if (string.IsNullOrWhiteSpace(PasswordEntry.Text))
            {
                PassValidationLbl.TextColor = Color.Red;
                PassValidationLbl.Text = "Please provide a password.";
                return false;
            }
            else
            {
                // CheckStrength returns null or empty for a strong password; any other text is
                // shown as the missing complexity.
                var complexity = PasswordValidator.CheckStrength(PasswordEntry.Text);
                if (string.IsNullOrEmpty(complexity))
                {
                    PassValidationLbl.Text = "Password Strong!";
                    PassValidationLbl.TextColor = Color.Green;
                    return true;
                }
                else
                {
                    PassValidationLbl.Text = "Password Complexity: " + complexity;
                    PassValidationLbl.TextColor = Color.Orange;
                    return false;
                }
            }
        }

        public bool ValidateEmail()
        {
            // Empty or whitespace text returns false without touching the label or colour.
            if (!string.IsNullOrWhiteSpace(EmailEntry.Text))
            {
                Regex mailreg = new Regex(@"^[a-z0-9!#$%&'*+/=?^_`{|}~-]+(?:\.[a-z0-9!#$%&'*+/=?^_`{|}~-]+)*@(?:[a-z0-9](?:[a-z0-9-]*[a-z0-9])?\.)+[a-z0-9](?:[a-z0-9-]*[a-z0-9])?$", RegexOptions.Compiled | RegexOptions.IgnoreCase);
                if (mailreg.IsMatch(EmailEntry.Text?.Trim()))
                {
                    return true;
                }
                // Text such as "(valid address)#UAT" splits into two parts; the second part
                // lowercases to "uat", so the part before '#' is matched alone.
                var splitstr = EmailEntry.Text?.Trim().Split('#');
                if (splitstr.Length == 2 && splitstr[1].ToLower().Equals("uat"))
                {
                    if (mailreg.IsMatch(splitstr[0]))
                    {
                        return true;
                    }
                }
                EmailValidationLbl.Text = "Please check your Email.";
                EmailEntry.TextColor = Color.Red;
                return false;
            }
            return false;
        }
        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            EmailEntry.Unfocus();
            PasswordEntry.Unfocus();
        }

        private void Handle_Navigating(object sender, WebNavigatingEventArgs e)
        {
            try
            {
                // Every navigation is cancelled first, and any exception is swallowed.
                e.Cancel = true;
                if (!string.IsNullOrWhiteSpace(e.Url))
                {
                    // A URL containing "/login" runs the login command only if it can execute;
                    // other URLs go to ExecuteNavigation on the sender.
                    if (e.Url.Contains("/login"))
                    {
                        if (LoginCommand.CanExecute(null))
                        {
                            LoginCommand.Execute(null);
                        }
                    }
                    else
                    {
                        (sender as View).ExecuteNavigation(e.Url);
                    }
                }
            }
            catch { }
        }

        private void Button_Clicked(object sender, EventArgs e)
        {
            // Clears both validation messages when the button is clicked.
            EmailValidationLbl.Text = string.Empty;
            PassValidationLbl.Text = string.Empty;
        }
    }
}
