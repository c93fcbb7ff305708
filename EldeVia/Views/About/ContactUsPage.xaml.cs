/*
 * Shows a contact page whose web view never loads links itself: each navigation is cancelled and
 * its URL passed to ExecuteNavigation.
 */
using EldeVia.Extensions;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace EldeVia.Views.About
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ContactUsPage : ContentPage
    {
        public ContactUsPage()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The sender must be a View, since it is cast to one to call ExecuteNavigation.
        /// </summary>
        void Handle_Navigating(object sender, Xamarin.Forms.WebNavigatingEventArgs e)
        {
            e.Cancel = true; // Avoid opening inside the app
            (sender as View).ExecuteNavigation(e.Url);
        }
    }
}
