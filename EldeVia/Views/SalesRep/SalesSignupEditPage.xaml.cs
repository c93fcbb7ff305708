/*
 * Validates a sales signup form on the page itself. Focus handlers on the source selector, the
 * text entry and the events combo box turn labels red or gray and set or clear error text. The
 * register button reruns the same checks. The events combo keeps typed text only when it matches
 * one of its items ignoring case, and then replaces it with the item's own spelling.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using EldeVia.Components;
using System;
using EldeVia.Extensions;
using DryIoc;
using Prism.Common;
using Xfx;
namespace EldeVia.Views.SalesRep
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SalesSignupEditPage : ContentPage
    {
        public SalesSignupEditPage()
        {
            InitializeComponent();

            // These handlers are attached after InitializeComponent because the named controls
            // exist only once the XAML has loaded.
            source.Unfocused += Source_Unfocused;
            source.Focused += Source_Focused;
            entry.Focused += Entry_Focused;
            events.Focused += Events_Focused;
            events.Unfocused += Events_Unfocused;
            RegisterBtn.Clicked += RegisterBtn_Clicked;
        }


        private void Events_Unfocused(object sender, FocusEventArgs e)
        {
            if (!string.IsNullOrWhiteSpace(events?.Text))
            {
                // The match ignores case, so typing "expo" when an item reads "Expo" sets Text to
                // "Expo" and clears the error.
                foreach (string item in events.ItemsSource)
                {
                    if (!string.IsNullOrWhiteSpace(item) && item.ToLower().Equals(events.Text.ToLower()))
                    {
                        events.ErrorText = string.Empty;
                        events.Text = item;
                        return;
                    }
                }
                // Non-empty text that matches no item is wiped and flagged.
                events.Text = string.Empty;
                events.ErrorText = "Your input doesn't match any selection, Did not Save!";
            }
            else
            {
                events.ErrorText = "Your input cannot be empty, Did not Save!";
            }
        }

        private void Events_Focused(object sender, FocusEventArgs e)
        {
            events.ErrorText = string.Empty;
        }

        private void RegisterBtn_Clicked(object sender, EventArgs e)
        {
            // Each check runs on its own with no early return, so one click marks every empty
            // field at once.
            if (source.SelectedItem==null)
            {
                sourceLbl.TextColor = Color.Red;
            }
            if (string.IsNullOrWhiteSpace(events.Text))
            {
                events.ErrorText = "Please select \"Source\"";
            }

            if (string.IsNullOrWhiteSpace(entry.Text))
            {
                sourceEntryLbl.TextColor = Color.Red;
            }
        }

        private void Entry_Focused(object sender, FocusEventArgs e)
        {
            sourceEntryLbl.TextColor = Color.Gray;
        }

        private void Source_Focused(object sender, FocusEventArgs e)
        {
            sourceLbl.TextColor = sourceEntryLbl.TextColor = Color.Gray;
            events.ErrorText = string.Empty;
        }

        private void Source_Unfocused(object sender, FocusEventArgs e)
        {
            if (source.SelectedItem==null)
            {
                sourceLbl.TextColor = Color.Red;
            }
        }

        void Handle_Navigating(object sender, WebNavigatingEventArgs e)
        {
            // Stops the web view from loading the link itself and passes the URL to
            // ExecuteNavigation.
            e.Cancel = true;
            (sender as View).ExecuteNavigation(e.Url);
        }

        void ComboEvents_Tapped(System.Object sender, System.EventArgs e)
        {
            // Unfocusing first fires Events_Unfocused on the old text. The text and error are then
            // cleared, leaving an empty, focused box for new input.
            events.Unfocus();
            events.Text = string.Empty;
            events.ErrorText = string.Empty;
            events.Focus();
        }
    }
}
