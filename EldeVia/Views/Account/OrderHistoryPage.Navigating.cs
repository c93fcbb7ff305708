/*
 * Intercepts web view navigation, cancelling it and passing the URL to ExecuteNavigation.
 */
using EldeVia.Components;
using EldeVia.Extensions;
using Xamarin.Forms;

namespace EldeVia.Views.Account
{
    public partial class OrderHistoryPage : ContentPage
    {
        void Handle_Navigating(object sender, Xamarin.Forms.WebNavigatingEventArgs e)
        {
            // Cancelling stops the web view loading the page itself.
            e.Cancel = true;
            (sender as View).ExecuteNavigation(e.Url);
        }
    }
}
