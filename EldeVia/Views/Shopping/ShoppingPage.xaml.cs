/*
 * Shows shopping content in a page that cancels each web navigation and passes its URL to
 * ExecuteNavigation, and scrolls `scroll` back to the top whenever a ShoppingPage sends a "Scroll"
 * message.
 */
using System;
using EldeVia.Services.Crashes;
using EldeVia.Extensions;
using Xamarin.Forms;
using EldeVia.Components;

namespace EldeVia.Views.Shopping
{
    public partial class ShoppingPage : ContentPage
    {
        private bool _subscribed;

        public ShoppingPage()
        {
            try
            {
                InitializeComponent();
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// The web view does not load the page itself; ExecuteNavigation on the sending view gets
        /// the URL.
        /// </summary>
        private void Handle_Navigating(object sender, WebNavigatingEventArgs e)
        {
            e.Cancel = true;

            (sender as View).ExecuteNavigation(e.Url);
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            // OnAppearing runs on every appearance, so this flag keeps the handler from being
            // subscribed more than once.
            if (_subscribed)
                return;

            _subscribed = true;

            MessagingCenter.Subscribe<object>(this, "Scroll", scrollHost =>
            {
                // The check is on the sender's type, so any ShoppingPage instance sending "Scroll"
                // triggers this page's scroll.
                if (!(scrollHost is ShoppingPage))
                    return;

                ScrollToTop(); 
            });
        }

        private void ScrollToTop()
        {
            // The scroll is marshalled to the main thread because the message may be sent from
            // another thread.
            Device.BeginInvokeOnMainThread(async () => 
            {
                try
                {
                    await scroll.ScrollToAsync(0, 0, false);
                }
                catch (Exception ex)
                {
                    CrashesService crashesService = new CrashesService();
                    // The error is logged with an empty username when Settings.Username is null.
                    crashesService.LogError(ex, Settings.Username ?? string.Empty, "ShoppingPage", "ScrollTopHomePage");
                }
            });
        }
    }
}
