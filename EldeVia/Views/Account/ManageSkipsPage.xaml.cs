/*
 * Code-behind for a page whose content comes wholly from its XAML.
 */
using Xamarin.Forms;

namespace EldeVia.Views.Account
{
    public partial class ManageSkipsPage : ContentPage
    {
        public ManageSkipsPage()
        {
            InitializeComponent();
        }
    }
}
