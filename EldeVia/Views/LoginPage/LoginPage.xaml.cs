/*
 * Validates the login form's email and password entries and shows error messages in labels under
 * them. Handlers wired in the constructor move focus from email to password, check the email when
 * it loses focus, and clear stale messages when an entry gains focus. Pressing Completed on the
 * password entry runs both checks and executes the login button's bound command only if both pass.
 * ValidateInput is the one email check, shared by the unfocus handler and the password handler. It
 * also updates the email entry's color and message label as a side effect.
 */
using System;
using System.Text.RegularExpressions;
using EldeVia.Services.Crashes;
using Xamarin.Forms;

namespace EldeVia.Views.LoginPage
{
    public partial class LoginPage : ContentPage
    {
        public LoginPage()
        {
            // The handlers below refer to named controls from the XAML, so they are attached only
            // after InitializeComponent has created those controls.
            InitializeComponent();

            // Moves on to the password entry only when some email has been typed, so an empty
            // Completed leaves focus where it is.
            EmailEntry.Completed += (sender, e) =>
            {
                if (string.IsNullOrWhiteSpace(EmailEntry.Text))
                    return;
                PasswordEntry.Focus();
           };
            EmailEntry.Unfocused += (sender, e) =>
            {
                //  check for valid email address on unfocus
                if (string.IsNullOrWhiteSpace(EmailEntry.Text) == false)
                    ValidateInput();
            };
            EmailEntry.Focused += (sender, e) =>
            {
                //  restoring the primary colors for email entry and message label
                EmailEntry.TextColor = (Color)Application.Current.Resources["primaryTextColor"];
                // Clearing the message when editing resumes keeps an old error from showing next
                // to text the user is still changing.
                EmailValidationLbl.Text = string.Empty;
            };
            PasswordEntry.Completed += (sender, e) =>
            {
                // Both checks always run, so the email and password messages can both appear at
                // once instead of stopping after the first failure.
                var proceed = true;
                //  Validate input before proceeding to login
                if (ValidateInput() == false)
                    proceed = false;
                //  Validate password input before proceeding to login
                if (string.IsNullOrWhiteSpace(PasswordEntry.Text))
                {
                    proceed = false;
                    PassValLbl.Text = "Please provide your password.";
                }
                //  run command to login if input is validated
                if (proceed == true)
                    LoginBtn.Command.Execute(null);
            };
            PasswordEntry.Focused += (sender, e) =>
            {
                // The password message is cleared on focus, mirroring how the email label is
                // cleared.
                PassValLbl.Text = string.Empty;
            };
        }

        public bool ValidateInput()
        {
            try
            {
                if (!string.IsNullOrWhiteSpace(EmailEntry.Text))
                {
                    var reg = new Regex(ViewModels.LoginPageViewModel.EmailRegularExpression, RegexOptions.Compiled | RegexOptions.IgnoreCase);

                    if (!reg.IsMatch(EmailEntry.Text?.Trim()))
                    {
                        //  check for environment
                        var splitEnv = EmailEntry.Text?.Trim().Split('#');
                        // A length over one means the text held at least one '#'. Only the first
                        // two pieces are examined.
                        if (splitEnv.Length > 1)
                        {
                            // The suffix must equal one of four listed values, ignoring case.
                            // Anything else is rejected even if the address part is valid.
                            if (splitEnv[1].ToLower().Equals("prod", StringComparison.InvariantCultureIgnoreCase)
                                || splitEnv[1].ToLower().Equals("uat", StringComparison.InvariantCultureIgnoreCase)
                                || splitEnv[1].ToLower().Equals("uat4", StringComparison.InvariantCultureIgnoreCase)
                                || splitEnv[1].ToLower().Equals("dev", StringComparison.InvariantCultureIgnoreCase))
                            {
                                if (reg.IsMatch(splitEnv[0]))
                                {
                                    return true;
                                }
                                //  not valid email
                                else
                                {
                                    EmailEntry.TextColor = Color.Red;
                                    EmailValidationLbl.Text = "Please check your email and try again.";
                                    return false;
                                }
                            }
                            //  not valid environment
                            else
                            {
                                EmailEntry.TextColor = Color.Red;
                                EmailValidationLbl.Text = "Please check your email and try again.";
                                return false;
                            }
                        }
                        //  not valid email address
                        else
                        {
                            EmailEntry.TextColor = Color.Red;
                            EmailValidationLbl.Text = "Please check your email and try again.";
                            return false;
                        }
                    }
                    else
                    {
                        return true;
                    }
                }
                else
                {
                    EmailEntry.TextColor = Color.Red;
                    EmailValidationLbl.Text = "Please provide your email.";
                    return false;
                }
            }
            catch (Exception)
            {
                // Any exception counts as invalid but sets no message, so the user may see no
                // error text.
                return false;
            }
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();

            // The scroll reset is posted to the main thread. It runs without animation, so the
            // page starts at the top when it is shown again.
            Device.BeginInvokeOnMainThread(async () =>
            {
                try
                {
                    await scroll.ScrollToAsync(0, 0, false);
                }
                catch (Exception ex)
                {
                    var crash = new CrashesService();
                    // A scrolling failure is only logged, with an empty user name when none is
                    // stored, so leaving the page never throws.
                    crash.LogError(ex, Settings.Username ?? string.Empty, "ItemDetailsPage", "ScrollTopItemDetailsPage");
                }
            });
        }

        private void Button_Clicked(object sender, EventArgs e)
        {
            // Clicking the button clears both messages. It does not run validation itself.
            EmailValidationLbl.Text = string.Empty;
            PassValLbl.Text = string.Empty;
        }
    }
}
