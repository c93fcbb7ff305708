/*
 * Shows a XAML-compiled page that cancels each web navigation it is handed and passes the target
 * URL to ExecuteNavigation.
 */
using System;
using EldeVia.Extensions;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace EldeVia.Views.Account
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class RAFPage : ContentPage
    {
        public RAFPage()
        {
            try
            {
                InitializeComponent();
            }
            catch (Exception)
            {
            }
        }

        void Handle_Navigating(object sender, WebNavigatingEventArgs e)
        {
            // Cancelling stops the sender from loading the URL itself, so ExecuteNavigation gets
            // the URL instead.
            e.Cancel = true;
            (sender as View).ExecuteNavigation(e.Url);
        }
    }
}
