/*
 * Code-behind for the alerts page: it keeps list rows unselected, sizes the list from a stored
 * device height, and passes link taps to a navigation helper.
 */
using Prism.Commands;
using EldeVia.Extensions;
using EldeVia.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace EldeVia.Views.Alerts
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AlertsPage : ContentPage
    {
        public AlertsPage()
        {
            InitializeComponent();
            
            // Clearing the selection lets the same row be tapped again.
            MyList.ItemSelected += (sender, e) =>
            {
                ((ListView) sender).SelectedItem = null;
            };

            // Values of -1 or lower leave the list at its layout height.
            if (Settings.DeviceHeight > -1)
            {
                MyList.HeightRequest = Settings.DeviceHeight;
            }
        }
        void Handle_Navigating(object sender, WebNavigatingEventArgs e)
        {
            // Cancelling stops the web view from loading the URL itself; ExecuteNavigation
            // receives it instead.
            e.Cancel = true;
            (sender as View).ExecuteNavigation(e.Url);
        }
    }

}
