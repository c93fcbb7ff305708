/*
 * Code-behind for a checkout delivery form that chains keyboard focus across its entries and
 * manages an address suggestion list. Each entry's Completed event moves focus on: name, addr1,
 * addr2, city, zip, then the first phone; residence type, instructions, how-did-you-hear, then the
 * button's command. The suggestion list is hidden when addr1 is completed, loses focus or goes
 * blank. Focusing the address area scrolls it into view. The constructor casts BindingContext to
 * DeliveryInfoPageViewModel, so the XAML must set it before then.
 */
using System;
using System.ComponentModel;
using System.Threading.Tasks;
using EldeVia.Extensions;
using EldeVia.Services.Crashes;
using EldeVia.ViewModels;
using Xamarin.Forms;

namespace EldeVia.Views.Checkout
{
    public partial class DeliveryInfoPage : ContentPage
    {
        public DeliveryInfoPage()
        {
            InitializeComponent();
            // Each suggestion in the list is rendered with the template built by
            // CreateAddressSuggestionTemplate.
            BindableLayout.SetItemTemplate(list, CreateAddressSuggestionTemplate());

            ZipEntry.Focused += (s, e) =>
            {
                // Focusing resets the text to the application's primary text color; the cast fails
                // if that resource is missing or is not a Color.
                ZipEntry.TextColor = (Color)Application.Current.Resources["primaryTextColor"];
            };

            Phone1Entry.Focused += (s, e) =>
            {
                Phone1Entry.TextColor = (Color)Application.Current.Resources["primaryTextColor"];
            };
            
            Phone2Entry.Focused += (s, e) =>
            {
                Phone2Entry.TextColor = (Color)Application.Current.Resources["primaryTextColor"];
            };

            Phone2Entry.Unfocused += (s, e) =>
            {
                // A blank second phone number also clears its phone type and restores the grey
                // placeholder.
                if (string.IsNullOrWhiteSpace(Phone2Entry.Text))
                {
                    Phone2TypeEntry.PlaceholderColor = Color.FromHex("#bababa");
                    Phone2TypeEntry.Text = string.Empty;
                }
            };
            
            name.Completed += Name_Completed;
            addr1.Focused += Addr1_Focused;
            addr1.PropertyChanged += Addr1_PropertyChanged;
            addr1.Completed += Addr1_Completed;
            addr2.Completed += Addr2_Completed;
            city.Completed += City_Completed;
            ZipEntry.Completed += ZipEntry_Completed;
            ResidenceTypeEntry.Completed += ResidenceTypeEntry_Completed;
            SpDelInstrEntry.Completed += SpDelInstrEntry_Completed;
            HowDidYouHearEntry.Completed += HowDidYouHearEntry_Completed;
            addr1.Unfocused += Addr1_Unfocused;

            ((DeliveryInfoPageViewModel)BindingContext).FocusAddr2Command = new Command(OnSecondAddressLineFocus);
        }

        private void Name_Completed(object sender, EventArgs e)
        {
            addr1.Focus();
        }

        private void Addr1_Unfocused(object sender, FocusEventArgs e)
        {
            list.IsVisible = false;
        }

        private void HowDidYouHearEntry_Completed(object sender, EventArgs e)
        {
            // Completing the last field runs the button's bound command with a null parameter, as
            // a tap would.
            btn.Command.Execute(null);
        }

        private void SpDelInstrEntry_Completed(object sender, EventArgs e)
        {
            HowDidYouHearEntry.Focus();
        }

        private void ResidenceTypeEntry_Completed(object sender, EventArgs e)
        {
            SpDelInstrEntry.Focus();
        }

        private void ZipEntry_Completed(object sender, EventArgs e)
        {
            Phone1Entry.Focus();
        }

        private void City_Completed(object sender, EventArgs e)
        {
            ZipEntry.Focus();
        }

        private void Addr2_Completed(object sender, EventArgs e)
        {
            city.Focus();
        }

        /// <summary>
        /// Runs through the view model's FocusAddr2Command; it focuses the first phone entry and
        /// scrolls the address grid back into view.
        /// </summary>
        private void OnSecondAddressLineFocus()
        {
            Phone1Entry.Focus();
            ScrollToTopAddress();
        }

        private void Addr1_Completed(object sender, EventArgs e)
        {
            // These steps touch views, so they run on the main thread: hide the list, wait 100 ms,
            // focus addr2, scroll.
            Device.BeginInvokeOnMainThread(async () => {
                list.IsVisible = false;
                await Task.Delay(100);
                addr2.Focus();
                ScrollToTopAddress();
             });
        }

        void Addr1_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only Text changes matter; empty or whitespace-only text hides the suggestions.
            if (e.PropertyName == "Text" ) {
                if (string.IsNullOrWhiteSpace(addr1.Text))
                {
                    Device.BeginInvokeOnMainThread(() => {
                        list.IsVisible = false;
                     });
                }
            }
        }

        private void Addr1_Focused(object sender, FocusEventArgs e)
        {
            ScrollToTopAddress();
        }

        private void ScrollToTopAddress()
        {
            Device.BeginInvokeOnMainThread(async () => {
                try
                {
                    // Jumps without animation to 50 units below the grid's top; with gridAddr.Y at
                    // 300 the view scrolls to 350.
                    await scroll.ScrollToAsync(0, gridAddr.Y + 50, false);
                } catch (Exception ex)
                {
                    // A failed scroll is logged with the username, or an empty string when none is
                    // set, and is not rethrown.
                    var ce = new CrashesService();
                    ce.LogError(ex, Settings.Username ?? string.Empty, nameof(DeliveryInfoPage), "ScrollTopAddressPage");
                }
            });
            
        }

        private void Handle_Navigating(object sender, WebNavigatingEventArgs e)
        {
            // The web view never navigates itself; the URL goes to ExecuteNavigation, with a null
            // view when the sender is not a View.
            e.Cancel = true;
            PageExtensions.ExecuteNavigation(sender as View, e.Url);
        }
    }
}
