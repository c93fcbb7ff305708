/*
 * Intercepts web-view link taps: each navigation is cancelled, then either the app's contact page
 * opens or the URL goes to the sender's ExecuteNavigation extension.
 */
using Prism.Navigation;
using EldeVia.Extensions;
using EldeVia.ViewModels;
using System;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace EldeVia.Views.Survey
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SurveyPg : ContentPage
    {
        readonly INavigationService navigationService;
        public SurveyPg()
        {
            InitializeComponent();

            // The binding context must already be a BaseConnectedVM once InitializeComponent
            // returns, or this cast throws.
            navigationService = ((BaseConnectedVM)BindingContext)._navigationService;
        }

        private void Handle_Navigating(object sender, WebNavigatingEventArgs e)
        {
            if (e is object)
            {
                // Cancelling first stops the web view from loading any link itself.
                e.Cancel = true;
                if (!string.IsNullOrWhiteSpace(e.Url) && e.Url.Equals("https://www.farmstore.example/contactus"))
                {
                    // The contact-us URL opens the in-app contact page through Prism, on the main
                    // thread.
                    Device.BeginInvokeOnMainThread(async () => await navigationService?.NavigateAsync("ContactUsPage"));
                    return;
                }
                (sender as View).ExecuteNavigation(e.Url);
            }
        }
    }
}
