/*
 * Code-behind for a XAML-defined Xamarin.Forms content page, adding no logic of its own.
 */
using Xamarin.Forms;

namespace EldeVia.Views.PRINORAWebView
{
    public partial class WebViewPage : ContentPage
    {
        public WebViewPage()
        {
            InitializeComponent();
        }
    }
}
