/*
 * Code-behind for a compiled XAML page; its constructor only builds the declared controls.
 */
using Xamarin.Forms.Xaml;

namespace EldeVia.Views.Account
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class OrderDetailsPage
    {
        public OrderDetailsPage()
        {
            InitializeComponent();
        }
    }
}
