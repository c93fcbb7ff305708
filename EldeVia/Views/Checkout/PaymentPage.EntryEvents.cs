namespace EldeVia.Views.Checkout
{
    using System;
    using System.Text.RegularExpressions;
    using Xamarin.Forms;
    using Xamarin.Forms.Xaml;

    /// <summary>
    /// Payment page.
    /// </summary>
    public partial class PaymentPage : ContentPage
    {
        /// <summary>
        /// Ares the not error.
        /// </summary>
        /// <param name="sender">Sender.</param>
        /// <param name="e">E.</param>
        private void Entry_Focused(object sender, FocusEventArgs e) => (sender == MonthEntry ? MonthEntry_Focused : sender == YearEntry ? YearEntry_Focused : sender == CVVEntry ? CVVEntry_Focused : sender == StateEntry ? StateEntry_Focused : (EventHandler<FocusEventArgs>)ZipEntry_Focused)(sender, e);

        /// <summary>
        /// Returns the next.
        /// </summary>
        /// <param name="sender">Sender.</param>
        /// <param name="e">E.</param>
        private void NameEntry_Completed(object sender, EventArgs e) => CCEntry.Focus();

        /// <summary>
        /// CCs the e xpire entry completed.
        /// </summary>
        /// <param name="sender">Sender.</param>
        /// <param name="e">E.</param>
        private void CCEntry_Completed(object sender, EventArgs e) => MonthEntry.Focus();

        /// <summary>
        /// Names the entry unfocused.
        /// </summary>
        /// <param name="sender">Sender.</param>
        /// <param name="e">E.</param>
        private void Name_Focused_OutsideFocus(object sender, FocusEventArgs e)
        {
            // Empty or whitespace-only text turns the label red. Otherwise it goes back to the
            // primaryTextColor resource.
            if (string.IsNullOrWhiteSpace(NameEntry.Text))
            {
                NameLbl.TextColor = Color.Red;
            }
            else
            {
                NameLbl.TextColor = (Color)Application.Current.Resources["primaryTextColor"];
            }
        }

        /// <summary>
        /// Ccs the entry text changed.
        /// </summary>
        /// <param name="sender">Sender.</param>
        /// <param name="e">E.</param>
        private void CardNoEntry_TextChanged(object sender, TextChangedEventArgs e)
        {
            // This runs first because it can clear CCEntry.Text. That raises TextChanged again,
            // and this handler re-enters with empty text.
            CardNoEntry_ClearMasked(sender, e);
            // Empty text shows the blank card image and skips the prefix checks.
            if (string.IsNullOrWhiteSpace(CCEntry.Text))
            {
                CTypeEntry.Source = "blankcc";
                return;
            }

            // check to see if user is entering a Visa Card number
            if (Regex.IsMatch(CCEntry.Text, "^(4)"))
            {
                // The prefixes in these checks never overlap, so at most one image is set. A
                // prefix that matches none, such as "9", leaves the previous image in place.
                CTypeEntry.Source = "visa";
            }

            // check to see if user is entering a Master Card number
            if (Regex.IsMatch(CCEntry.Text, "^(51|52|53|54|55)"))
            {
                CTypeEntry.Source = "mastercard";
            }

            // check to see if user is entering an American Express number
            if (Regex.IsMatch(CCEntry.Text, "^(34|37)"))
            {
                CTypeEntry.Source = "amex";
            }

            // check to see if user is entering a Discover number
            if (Regex.IsMatch(CCEntry.Text, "^(6011|6221|644|645|646|647|648|649|65)"))
            {
                // The match is anchored only at the start, so "65" also matches "6512" and "6011"
                // matches the full card number.
                CTypeEntry.Source = "discover";
            }
        }

        /// <summary>
        /// Ccs the entry unfocused.
        /// </summary>
        /// <param name="sender">Sender.</param>
        /// <param name="e">E.</param>
        private void CardNoEntry_Unfocused(object sender, FocusEventArgs e)
        {
            // A null Text gives a null comparison, which is false, so null is not flagged. For
            // example, 12 characters turns red and 13 or more is normal.
            if (CCEntry.Text?.Length < 13)
            {
                CCLbl.TextColor = CCEntry.TextColor = Color.Red;
            }
            else
            {
                CCLbl.TextColor = CCEntry.TextColor = (Color)Application.Current.Resources["primaryTextColor"];
            }
        }

        /// <summary>
        /// Light black Month Entry.
        /// </summary>
        /// <param name="sender">Sender.</param>
        /// <param name="e">E.</param>
        private void MonthEntry_Focused(object sender, FocusEventArgs e) => MonthEntry.TextColor = (Color)Application.Current.Resources["primaryTextColor"];

        /// <summary>
        /// Ccs the month entry unfocused.
        /// </summary>
        /// <param name="sender">Sender.</param>
        /// <param name="e">E.</param>
        private void Month_Unfocused_OutsideFocus(object sender, FocusEventArgs e)
        {
            // Index 0 counts as no choice, the same as -1.
            if (MonthEntry.SelectedIndex < 1)
            {
                MonthEntry.TextColor = Color.Red;
            }
            else
            {
                MonthEntry.TextColor = (Color)Application.Current.Resources["primaryTextColor"];
            }
        }

        /// <summary>
        /// Light Black Year Entry.
        /// </summary>
        /// <param name="sender">Sender.</param>
        /// <param name="e">E.</param>
        private void YearEntry_Focused(object sender, FocusEventArgs e) => YearEntry.TextColor = (Color)Application.Current.Resources["primaryTextColor"];

        /// <summary>
        /// Years the entry unfocused.
        /// </summary>
        /// <param name="sender">Sender.</param>
        /// <param name="e">E.</param>
        private void Year_Unfocused_OutsideFocus(object sender, FocusEventArgs e)
        {
            if (YearEntry.SelectedIndex < 1)
            {
                YearEntry.TextColor = Color.Red;
            }
            else
            {
                YearEntry.TextColor = (Color)Application.Current.Resources["primaryTextColor"];
            }
        }

        /// <summary>
        /// Prevents CC being *.
        /// </summary>
        /// <param name="sender">Sender.</param>
        /// <param name="e">E.</param>
        private void CardNoEntry_ClearMasked(object sender, TextChangedEventArgs e)
        {
            // Text starting with '*' is wiped entirely, so the number has to be retyped. The reset
            // raises TextChanged again.
            if (!string.IsNullOrWhiteSpace(CCEntry.Text))
            {
                if (CCEntry.Text.StartsWith("*", StringComparison.CurrentCultureIgnoreCase))
                {
                    CCEntry.Text = string.Empty;
                    CCLbl.TextColor = Color.Red;
                }
                else
                {
                    CCLbl.TextColor = (Color)Application.Current.Resources["primaryTextColor"];
                }
            }
        }

        /// <summary>
        /// Light Black CVV Entry.
        /// </summary>
        /// <param name="sender">Sender.</param>
        /// <param name="e">E.</param>
        private void CVVEntry_Focused(object sender, FocusEventArgs e) => CVVLbl.TextColor = CVVEntry.TextColor = (Color)Application.Current.Resources["primaryTextColor"];

        /// <summary>
        /// CVVs the entry unfocused.
        /// </summary>
        /// <param name="sender">Sender.</param>
        /// <param name="e">E.</param>
        private void CardVVEntry_Unfocused(object sender, FocusEventArgs e)
        {
            // As with the card number, null text is not flagged. Fewer than 3 characters turns
            // red.
            if (CVVEntry.Text?.Length < 3)
            {
                CVVLbl.TextColor = CVVEntry.TextColor = Color.Red;
            }
            else
            {
                CVVLbl.TextColor = CVVEntry.TextColor = (Color)Application.Current.Resources["primaryTextColor"];
            }
        }

        /// <summary>
        /// Stateds the entry unfocused.
        /// </summary>
        /// <param name="sender">Sender.</param>
        /// <param name="e">E.</param>
        private void StateEntry_Focused(object sender, FocusEventArgs e) => StateEntry.TextColor = (Color)Application.Current.Resources["primaryTextColor"];

        /// <summary>
        /// Citis the entry unfocused.
        /// </summary>
        /// <param name="sender">Sender.</param>
        /// <param name="e">E.</param>
        private void Entry_Unfocused(object sender, FocusEventArgs e)
        {
            // This reads CityEntry whatever the sender is. The constructor attaches it only to
            // CityEntry.
            if (string.IsNullOrWhiteSpace(CityEntry.Text))
            {
                CityLbl.TextColor = Color.Red;
            }
            else
            {
                CityLbl.TextColor = (Color)Application.Current.Resources["primaryTextColor"];
            }
        }

        /// <summary>
        /// Statelbl the unfocused.
        /// </summary>
        /// <param name="sender">Sender.</param>
        /// <param name="e">E.</param>
        private void State_Unfocused_OutsideFocus(object sender, FocusEventArgs e)
        {
            // As with month and year, index 0 counts as unselected, and both the label and the
            // picker turn red.
            if (StateEntry.SelectedIndex < 1)
            {
                StateLbl.TextColor = StateEntry.TextColor = Color.Red;
            }
            else
            {
                StateLbl.TextColor = StateEntry.TextColor = (Color)Application.Current.Resources["primaryTextColor"];
            }
        }

        /// <summary>
        /// Ziplbls the unfocused.
        /// </summary>
        /// <param name="sender">Sender.</param>
        /// <param name="e">E.</param>
        private void ZipEntry_Focused(object sender, FocusEventArgs e) => ZipEntry.TextColor = (Color)Application.Current.Resources["primaryTextColor"];

        /// <summary>
        /// Zips the entry unfocused.
        /// </summary>
        /// <param name="sender">Sender.</param>
        /// <param name="e">E.</param>
        private void Zip_Unfocused_OutsideFocus(object sender, FocusEventArgs e)
        {
            // Null text is not flagged. Fewer than 5 characters turns red.
            if (ZipEntry.Text?.Length < 5)
            {
                ZipLbl.TextColor = ZipEntry.TextColor = Color.Red;
            }
            else
            {
                ZipLbl.TextColor = ZipEntry.TextColor = (Color)Application.Current.Resources["primaryTextColor"];
            }
        }
    }
}
