/*
 * Code-behind for a Xamarin.Forms page whose content comes entirely from its compiled XAML.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace EldeVia.Views.Account
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ThemeSettingsPage : ContentPage
    {
        public ThemeSettingsPage()
        {
            // Builds the XAML-defined content, so it must run before named elements are touched.
            InitializeComponent();
        }
    }
}
