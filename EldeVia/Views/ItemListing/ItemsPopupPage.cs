/*
 * Popup page that passes the returned listing to its view model and sends web view link
 * navigations through ExecuteNavigation instead of loading them.
 */
using Rg.Plugins.Popup.Extensions;
using EldeVia.Extensions;
using EldeVia.Models;
using EldeVia.ViewModels;
using Xamarin.Forms;
namespace EldeVia.Views.ItemListing
{
    public partial class ItemsPopupPage
    {
        public ItemsPopupPage(ReturnItem<DataRecentListing> r)
        {
            InitializeComponent();
            ((ItemsPopupViewModel)BindingContext).Init(r);
        }

        void Handle_Navigating(object sender, WebNavigatingEventArgs e)
        {
            // Cancelling stops the web view from loading the URL itself, so the URL is handled
            // only by ExecuteNavigation.
            e.Cancel = true;
            (sender as View).ExecuteNavigation(e.Url);
        }
    }
}
