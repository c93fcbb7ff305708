/*
 * Modal page whose web navigations are cancelled and redirected, passing each requested URL and
 * the sending view to PageExtensions.ExecuteNavigation.
 */
using EldeVia.Extensions;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace EldeVia.Views.About
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ContactUsModal : ContentPage
    {
        public ContactUsModal()
        {
            InitializeComponent();
        }

        void Handle_Navigating(object sender, Xamarin.Forms.WebNavigatingEventArgs e)
        {
            // Cancelling stops the web view from loading the URL itself.
            e.Cancel = true;

            PageExtensions.ExecuteNavigation(sender as View, e.Url);
        }
    }
}
