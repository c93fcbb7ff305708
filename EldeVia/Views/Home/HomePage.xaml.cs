/*
 * Sets up the home page so that web navigation is handed to ExecuteNavigation and a "Scroll"
 * message scrolls the page back to the top. OnAppearing registers the message handler, which calls
 * ScrollToTop.
 */
using System;
using Xamarin.Forms;
using EldeVia.Extensions;
using EldeVia.ValueConverters;
using Xamarin.Essentials;
using Xamarin.Forms.Xaml;
namespace EldeVia.Views.Home
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class HomePage : ContentPage
    {
        /// <summary>
        /// Set on the first appearance so the handler is registered once.
        /// </summary>
        bool _subscribed;
        public HomePage()
        {
            try
            {
                InitializeComponent();
            }
            catch(Exception) {
            }
        }

        /// <summary>
        /// Cancels the web view's own navigation and passes the requested URL to ExecuteNavigation.
        /// </summary>
        void Handle_Navigating(object sender, WebNavigatingEventArgs e)
        {
            e.Cancel = true;
            (sender as View).ExecuteNavigation(e.Url);
        }
        protected override void OnAppearing()
        {
            base.OnAppearing();

            if (!_subscribed)
            {
                _subscribed = true;

                // The callback receives the message's sender.
                MessagingCenter.Subscribe<object>(this, "Scroll", (service) =>
                {
                    // Only senders that are HomePage instances trigger the scroll.
                    if (!(service is HomePage))
                        return;
                    ScrollToTop();

                });
            }
        }

        void ScrollToTop()
        {
            
                // The scroll runs on the main thread, jumping to (0, 0) without animation.
                Device.BeginInvokeOnMainThread(async () =>
                {
                  try
                {
                    await scroll.ScrollToAsync(0, 0, false);
                }
                catch(Exception e)
                {
                  
                    // A failed scroll is logged with the username, or an empty string if it is
                    // null.
                    Services.Crashes.CrashesService crashesService = new Services.Crashes.CrashesService();
                          crashesService.LogError(e,Settings.Username != null ? Settings.Username : string.Empty,"HomePage","ScrollTopHomePage");
                 }
                });
        }
    }
}
