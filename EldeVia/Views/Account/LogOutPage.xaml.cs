/*
 * Sets up a logout screen with no back button or navigation bar, then loads its XAML content.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace EldeVia.Views.Account
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LogOutPage : ContentPage
    {
        public LogOutPage()
        {
            NavigationPage.SetHasBackButton(this, false);
            NavigationPage.SetHasNavigationBar(this, false);
            this.InitializeComponent();

        }
    }
}
