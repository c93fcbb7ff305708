/*
 * Code-behind for a Xamarin.Forms page whose layout is defined in XAML compiled at build time.
 */
using EldeVia.Components.PRINORAWebView;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace EldeVia.Views.Alerts
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AlertsDetailsPage : ContentPage
    {
        public AlertsDetailsPage()
        {
            // Builds the XAML-defined controls, so it must run before any of them are accessed.
            InitializeComponent();
        }
    }
}
