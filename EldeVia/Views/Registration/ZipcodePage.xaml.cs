/*
 * Validates a zip code typed on a registration page, showing an error message in a label when it
 * fails. Pressing return runs the register button's command only if validation passes, and typing
 * past four characters clears the message.
 */
using System;
using System.Text.RegularExpressions;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace EldeVia.Views.Registration
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class ZipcodePage : ContentPage
	{
		public ZipcodePage ()
		{
			InitializeComponent ();

            ZipCodeEntry.Completed += ZipCodeEntry_Completed;
            ZipCodeEntry.TextChanged += ZipCodeEntry_TextChanged;
        }

        void ZipCodeEntry_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Clears the message once more than four characters are present, without rechecking
            // the pattern.
            if (!string.IsNullOrWhiteSpace(ZipCodeEntry.Text) && ZipCodeEntry.Text.Length > 4){
                ZipValidationLbl.Text = string.Empty;
            }
        }

        void ZipCodeEntry_Completed(object sender, EventArgs e)
        {
            // The command is run with a null parameter.
            if (ValidateZip())
                RegisterBtn.Command.Execute(null);
        }

        public bool ValidateZip()
        {
            if (string.IsNullOrWhiteSpace(ZipCodeEntry.Text))
            {
                ZipValidationLbl.Text = "Please provide your Postal Zip Code.";
                return false;
            }

            // Five digits, optionally a hyphen or whitespace plus four digits: "12345" and
            // "12345-6789" pass, while "1234" or "12345-67" fail.
            string pZipCodePattern = "^\\d{5}(?:[-\\s]\\d{4})?$";
            if (Regex.Match(ZipCodeEntry.Text, pZipCodePattern).Success)
            {
                ZipValidationLbl.Text = string.Empty;
                return true;
            }
            else
            {
                ZipValidationLbl.Text = "Please check your Postal Zip Code.";
                ZipCodeEntry.TextColor = Color.Red;
                return false;
            }
        }
	}
}
