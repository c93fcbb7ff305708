/*
 * Code-behind that stops each web view navigation and hands its URL to the ExecuteNavigation
 * extension. It also closes any open popups, and scrolls the page to the top on the main thread,
 * logging failures.
 */
using System;
using EldeVia.Components;
using EldeVia.Extensions;
using Xamarin.Forms;

namespace EldeVia.Views.ItemListing
{
    public partial class CategoryItemListing
    {
        public CategoryItemListing()
        {
            InitializeComponent();
        }

        void Handle_Navigating(object sender, Xamarin.Forms.WebNavigatingEventArgs e)
        {
            // Cancel the navigation
            e.Cancel = true;

            //Go to the clicked url
            (sender as View).ExecuteNavigation(e.Url);

            //When the user navigate we also want to close the popup
            if (Rg.Plugins.Popup.Services.PopupNavigation.Instance?.PopupStack?.Count > 0)
            {
                // Not awaited, so the handler returns before the popups finish closing.
                Rg.Plugins.Popup.Services.PopupNavigation.Instance.PopAllAsync();
            }
        }

        void ScrollToTop()
        {
            // The try/catch sits inside the lambda because nothing awaits it.
            Device.BeginInvokeOnMainThread(async () =>
            {
                try
                {
                    await scroll.ScrollToAsync(0, 0, false);
                }
                catch (Exception e)
                {
                    // A null username is logged as an empty string.
                    new Services.Crashes.CrashesService().LogError(e, Settings.Username ?? string.Empty,
                        "CategoryItemListing", "ScrollTopCategoryPage");
                }
            });
        }
    }
}
