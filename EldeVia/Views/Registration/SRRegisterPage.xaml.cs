/*
 * Code-behind for a registration page that collects an email and a postal zip code. Each entry
 * clears its error label and restores the theme text colour when it gains focus, and is validated
 * when it loses focus. Pressing return moves from email to zip, and then runs the register
 * button's command. The public validators return a bool and also write their message to the
 * matching label.
 */
using System;
using System.Text.RegularExpressions;
using Xamarin.Forms;

namespace EldeVia.Views.Registration
{
    public partial class SRRegisterPage : ContentPage
    {
        public SRRegisterPage()
        {
            InitializeComponent();
            EmailEntry.Focused += (sender, e) =>
            {
                EmailValidationLbl.Text = string.Empty;
                EmailEntry.TextColor = (Color)Application.Current.Resources["primaryTextColor"];
            };

            // Blank input is skipped here, so the "please provide" messages appear only when a
            // validator is called directly.
            EmailEntry.Unfocused += (sender, e) =>
            {
                if (!string.IsNullOrWhiteSpace(EmailEntry.Text))
                {
                    ValidateEmail();
                }
            };

            EmailEntry.Completed += (sender, e) =>
            {
                ZipCodeEntry.Focus();
            };

			ZipCodeEntry.Completed += (sender, e) =>
			{
				// Submitting from the keyboard goes through the same command as tapping the
				// button.
				RegisterBtn.Command.Execute(null);
			};

            ZipCodeEntry.Unfocused += (sender, e) =>
            {
                if (!string.IsNullOrWhiteSpace(ZipCodeEntry.Text))
                {
                    ValidateZip();
                }
            };

            ZipCodeEntry.Focused += (sender, e) =>
            {
                ZipValidationLbl.Text = string.Empty;
                ZipCodeEntry.TextColor = (Color)Application.Current.Resources["primaryTextColor"];
            };
        }

        public bool ValidateZip()
        {
            if (string.IsNullOrWhiteSpace(ZipCodeEntry.Text))
            {
                ZipValidationLbl.Text = "Please provide your Postal Zip Code.";
                return false;
            }

            // Accepts five digits, optionally followed by a hyphen or space and four more digits:
            // "12345" and "12345 6789" pass, "1234" fails.
            var pattern = @"^\d{5}(?:[-\s]\d{4})?$";
            var match = System.Text.RegularExpressions.Regex.Match(ZipCodeEntry.Text, pattern);
            if (!match.Success)
            {
                ZipValidationLbl.Text = "Please check your Postal Zip Code.";
                ZipCodeEntry.TextColor = Color.Red;
                return false;
            }

            return true;
        }

        public bool ValidateEmail()
        {
            if (!string.IsNullOrWhiteSpace(EmailEntry.Text))
            {
                Regex validateEmail = new Regex(@"^[a-z0-9!#$%&'*+/=?^_`{|}~-]+(?:\.[a-z0-9!#$%&'*+/=?^_`{|}~-]+)*@(?:[a-z0-9](?:[a-z0-9-]*[a-z0-9])?\.)+[a-z0-9](?:[a-z0-9-]*[a-z0-9])?$", RegexOptions.Compiled | RegexOptions.IgnoreCase);

                // The match is case-insensitive and ignores surrounding whitespace.
                if (validateEmail.IsMatch(EmailEntry.Text?.Trim()))
                {
                    return true;
                }

                //FOR UAT TESTING
                var inputEmailArray = EmailEntry.Text?.Trim().Split('#');
                if (inputEmailArray.Length == 2)
                {
                    if (inputEmailArray[1].ToLower().Equals("uat"))
                    {
                        if (validateEmail.IsMatch(inputEmailArray[0]))
                        {
                            return true;
                        }
                    }
                }
                EmailValidationLbl.Text = "Please check your Email.";
                EmailEntry.TextColor = Color.Red;
                return false;
            }
            else
            {
                EmailValidationLbl.Text = "Please provide your email.";
                return false;
            }
        }

		protected override void OnDisappearing()
		{
			base.OnDisappearing();
			// Unfocusing lets a focused entry's Unfocused handler run its validation as the page
			// leaves.
			EmailEntry.Unfocus();
            ZipCodeEntry.Unfocus();
		}
    }
}
