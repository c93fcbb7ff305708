/*
 * A StackLayout whose contents come from its XAML, which is compiled at build time.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace EldeVia.Components
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class NoInternetView : StackLayout
    {
        public NoInternetView()
        {
            // Builds the children declared in XAML; without this call the layout stays empty.
            InitializeComponent();
        }
    }
}
