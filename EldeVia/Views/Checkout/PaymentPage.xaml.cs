using EldeVia.Extensions;
using EldeVia.ViewModels;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace EldeVia.Views.Checkout
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PaymentPage : ContentPage
    {
        public PaymentPage()
        {
            InitializeComponent();
            // Giving the template this page as its parent makes FindStyle check the page resources
            // before the application resources.
            BindableLayout.SetItemTemplate(list, new DataTemplate(new AddressSuggestionTemplate { parentValues = new object[] { this } }.LoadDataTemplate));

              ZipEntry.Focused += Entry_Focused;

            // Set default image if source not set
            if (string.IsNullOrWhiteSpace(CTypeEntry.Source?.ToString()))
            {
                // Starts with the blank card image until the card number text picks a brand.
                CTypeEntry.Source = "blankcc";
            }

                        // Keyboard flow
            NameEntry.Completed += (s, e) => CCEntry.Focus();
            CCEntry.Completed       += (s, e) => MonthEntry.Focus();

            NameEntry.Unfocused +=  Name_Focused_OutsideFocus;

            // The brand image and the masked-number clearing both follow each text change.
            CCEntry.TextChanged += CardNoEntry_TextChanged;
            CCEntry.Unfocused   += CardNoEntry_Unfocused;

            // Observe focus
            MonthEntry.Focused += Entry_Focused;
            MonthEntry.Unfocused += Month_Unfocused_OutsideFocus;
            YearEntry.Focused += Entry_Focused;
            YearEntry.Unfocused += Year_Unfocused_OutsideFocus;
            CVVEntry.Focused += Entry_Focused;
            CVVEntry.Unfocused   += CardVVEntry_Unfocused;

            StateEntry.Focused += Entry_Focused;       
            CityEntry.Unfocused  += Entry_Unfocused;   
            StateEntry.Unfocused += State_Unfocused_OutsideFocus;

            ZipEntry.Focused   += Entry_Focused;
            ZipEntry.Unfocused += Zip_Unfocused_OutsideFocus;

            AddrEntry.Focused += AddrEntry_Focused;
            AddrEntry.Unfocused += AddrEntry_Unfocused;

            AddrEntry.Completed += AddrEntry_Completed;
            addr2.Completed += Addr2_Completed;
            CityEntry.Completed += CityEntry_Completed;  

            // Lets the VM move focus to addr2
            ((PaymentPageViewModel)BindingContext).FocusAddr2Command =
                new Command(OnSecondAddressLineFocus);
        }

        /// <summary>
        /// Return-key chain: AddrEntry to addr2, addr2 to CityEntry, CityEntry to StateEntry.
        /// </summary>
        void CityEntry_Completed(object sender, EventArgs e) =>
    StateEntry.Focus();

        void Addr2_Completed(object sender, EventArgs e) =>
            CityEntry.Focus();

        void AddrEntry_Unfocused(object sender, FocusEventArgs e)
    {
        if (string.IsNullOrWhiteSpace(AddrEntry.Text))
            Str1Lbl.TextColor = Color.Red;
        else
            Str1Lbl.TextColor = (Color)Application.Current.Resources["primaryTextColor"];

        // The suggestion list is hidden whenever the first address line loses focus.
        list.IsVisible = false;
    }

    /// <summary>
    /// Called when the user presses Return / Next on the first address line.
    /// Moves focus to the second address line.
    /// </summary>
    void AddrEntry_Completed(object sender, EventArgs e)
    {
        // Hides the list before the delay, then focuses addr2 and scrolls.
        Device.BeginInvokeOnMainThread(async () =>
        {
            list.IsVisible = false;
            await System.Threading.Tasks.Task.Delay(100);      // allow keyboard animation
            addr2.Focus();
            ScrollToTopAddress();
        });
    }

    /// <summary>
    /// When the first address entry receives focus we scroll it into view.
    /// </summary>
    void AddrEntry_Focused(object sender, FocusEventArgs e)
    {
        ScrollToTopAddress();
    }

    /// <summary>
    /// Helper the VM uses to move focus to addr2.
    /// </summary>
    void OnSecondAddressLineFocus()
    {
        addr2.Focus();
        ScrollToTopAddress();
    }

    /// <summary>
    /// Scrolls the address section into view.
    /// </summary>
    void ScrollToTopAddress()
    {
        Device.BeginInvokeOnMainThread(async () =>
        {
            try
            {
                // Scrolls without animation to 100 units below gridAddr's Y. For example, Y 400
                // scrolls to 500.
                await scroll.ScrollToAsync(0, gridAddr.Y + 100, false);
            }
            catch (Exception ex)
            {
                // An exception escaping this async lambda would surface on the UI thread, so it is
                // logged here instead.
                var crashSvc = new Services.Crashes.CrashesService();
                crashSvc.LogError(ex, user: Settings.Username ?? string.Empty,
                                  className: nameof(DeliveryInfoPage), methodName: "ScrollTopAddressPage");
            }
        });
    }

        /// <summary>
        /// Cancels the WebView navigation and hands the URL to ExecuteNavigation.
        /// </summary>
        private void Handle_Navigating( object sender, WebNavigatingEventArgs e )
        {
            // Cancel the navigation in WebView
            e.Cancel = true;

            // Pass the URL to the ExecuteNavigation method
            (sender as View).ExecuteNavigation(e.Url);
        }
    }
}
