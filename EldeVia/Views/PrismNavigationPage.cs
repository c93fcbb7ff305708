/*
 * Navigation page that colors its bar text from the application's shared resources.
 */
using Xamarin.Forms;

namespace EldeVia.Views
{
    public class PrismNavigationPage : NavigationPage
    {
        public PrismNavigationPage(Page rootPage) : base(rootPage)
        {
            // The app resources must already hold a Color under this key, or construction throws.
            BarTextColor = (Color)Application.Current.Resources["primeColor"];
        }
    }
}
