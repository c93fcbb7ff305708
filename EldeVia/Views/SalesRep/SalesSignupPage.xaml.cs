/*
 * Code-behind for a XAML page that stops its web view's navigations and passes each requested URL
 * to ExecuteNavigation.
 */
using EldeVia.Extensions;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace EldeVia.Views.SalesRep
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SalesSignupPage : ContentPage
    {
        public SalesSignupPage()
        {
            InitializeComponent();
        }

        void Handle_Navigating(object sender, Xamarin.Forms.WebNavigatingEventArgs e)
        {
            // Cancelling keeps the web view from loading the URL itself.
            e.Cancel = true;
            (sender as View).ExecuteNavigation(e.Url);
        }
    }
}
