/*
 * Validates a customer-info form by recolouring field labels. A label turns red when its required
 * field is blank, or when the email fails a pattern, and otherwise goes back to the app's
 * "primaryTextColor" resource. Name and email are checked when they lose focus, the first phone on
 * each text change and on losing focus, and the phone types as their text changes. The second
 * phone is optional, so its type label goes red only when a second number is present without a
 * type.
 */
using System;

using Xamarin.Forms;
using System.Text.RegularExpressions;
using EldeVia.Extensions;

namespace EldeVia.Views.Account
{
    public partial class CustomerInfoPage : ContentPage
    {
        /// <summary>
        /// Handlers attach to elements built from the XAML, so the subscriptions must come after
        /// InitializeComponent.
        /// </summary>
        public CustomerInfoPage()
        {
            InitializeComponent();

            NameEntry.Unfocused += NameEntry_Unfocused;
            EmailEntry.Unfocused += EmailEntry_Unfocused;
            Phone1Entry.Unfocused += Phone1Entry_Unfocused;
            Phone1Entry.Focused += Phone1Entry_Focused;
            Phone1TypeEntry.TextChanged += Phone1TypeEntry_TextChanged;
            Phone2TypeEntry.TextChanged += Phone2TypeEntry_TextChanged;
            Phone2Entry.Unfocused += Phone2Entry_Unfocused;
            Phone2Entry.TextChanged += Phone2Entry_TextChanged;
            Phone1Entry.TextChanged += Phone1Entry_TextChanged;
        }

        private void Handle_Navigating(object sender, WebNavigatingEventArgs e)
        {
            // Cancelling stops the web view loading the URL itself and hands it to the
            // ExecuteNavigation extension instead.
            e.Cancel = true;

            (sender as View).ExecuteNavigation(e.Url);
        }

        private void Phone1Entry_TextChanged(object sender, TextChangedEventArgs e)
        {
            PhoneLbl.TextColor = string.IsNullOrWhiteSpace(Phone1Entry.Text) ? Color.Red : (Color)Application.Current.Resources["primaryTextColor"];
        }

        private void Phone2Entry_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Clearing the second number drops the type requirement, so its type label is
            // restored.
            if (string.IsNullOrWhiteSpace(Phone2Entry.Text))
            {
                Phone2TypeLbl.TextColor = Phone2TypeLbl.TextColor = (Color)Application.Current.Resources["primaryTextColor"];
            }
                
        }

        private void Phone2Entry_Unfocused(object sender, FocusEventArgs e)
        {
            if (!string.IsNullOrWhiteSpace(Phone2Entry.Text))
            {
                // With a second number present, the type label depends on the type field, e.g.
                // "5550100" with a blank type gives red.
                Phone2TypeLbl.TextColor = !string.IsNullOrWhiteSpace(Phone2TypeEntry.Text) ? (Color)Application.Current.Resources["primaryTextColor"] : Color.Red;
            }
            else
            {
                Phone2TypeEntry.TextColor = Phone2TypeLbl.TextColor = (Color)Application.Current.Resources["primaryTextColor"];
               
            }
                
        }

        private void Phone2TypeEntry_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Checked on every keystroke, so the label returns to normal as soon as a non-blank
            // type is entered.
            if(!string.IsNullOrWhiteSpace(Phone2Entry.Text) && string.IsNullOrWhiteSpace(Phone2TypeEntry.Text))
            {
                Phone2TypeLbl.TextColor = Color.Red;
            }
            else
            {
                Phone2TypeLbl.TextColor = (Color)Application.Current.Resources["primaryTextColor"];
            }
            
        }

        private void Phone1TypeEntry_TextChanged(object sender, TextChangedEventArgs e)
        {
           Phone1TypeLbl.TextColor = string.IsNullOrWhiteSpace(Phone1TypeEntry.Text) ? Color.Red : (Color)Application.Current.Resources["primaryTextColor"];
        }

        private void NameEntry_Unfocused(object sender, FocusEventArgs e)
        {
            CustomerLbl.TextColor = string.IsNullOrWhiteSpace(NameEntry.Text) ? Color.Red : (Color)Application.Current.Resources["primaryTextColor"];
        }

        private void Phone1Entry_Focused(object sender, FocusEventArgs e)
        {
            // Resets while the user edits, and the unfocus and text-change handlers check the
            // field again.
            PhoneLbl.TextColor = (Color)Application.Current.Resources["primaryTextColor"];
        }

        private void Phone1Entry_Unfocused(object sender, FocusEventArgs e)
        {
            PhoneLbl.TextColor = string.IsNullOrWhiteSpace(Phone1Entry.Text) ? Color.Red : (Color)Application.Current.Resources["primaryTextColor"];
        }

        private void EmailEntry_Unfocused(object sender, FocusEventArgs e)
        {
            // A blank email is marked red without running the pattern.
            EmailLbl.TextColor = string.IsNullOrWhiteSpace(EmailEntry.Text) ? Color.Red : ValidateInput() ? (Color)Application.Current.Resources["primaryTextColor"] : Color.Red;
        }
        public bool ValidateInput()
        {
            var regex = new Regex(@"^[a-z0-9!#$%&'*+/=?^_`{|}~-]+(?:\.[a-z0-9!#$%&'*+/=?^_`{|}~-]+)*@(?:[a-z0-9](?:[a-z0-9-]*[a-z0-9])?\.)+[a-z0-9](?:[a-z0-9-]*[a-z0-9])?$", RegexOptions.Compiled | RegexOptions.IgnoreCase);
            return regex.IsMatch(EmailEntry.Text?.Trim());
        }
        
    }
}
