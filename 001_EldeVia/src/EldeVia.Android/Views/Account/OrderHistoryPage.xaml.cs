using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using EldeVia.Components;


namespace EldeVia.Views.Account
{
    [XamlCompilation(XamlCompilationOptions.Compile)]

    public partial class OrderHistoryPage : ContentPage
    {
        public OrderHistoryPage()
        {
            InitializeComponent();
        }
    }
}
