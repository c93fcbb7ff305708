/*
 * Xamarin.Forms page whose constructor only loads its XAML-declared layout through
 * InitializeComponent.
 */
using Xamarin.Forms;

namespace EldeVia.Views.Account
{
    public partial class MyPage : ContentPage
    {
        public MyPage()
        {
            InitializeComponent();
        }
    }
}
