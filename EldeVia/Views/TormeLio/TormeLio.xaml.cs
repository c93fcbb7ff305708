/*
 * Code-behind for a XAML-defined NavigationPage whose constructor only loads its markup.
 */
using Xamarin.Forms;

namespace EldeVia.Views.TormeLio
{
    public partial class TormeLio : NavigationPage
    {
        public TormeLio()
        {
            InitializeComponent();
        }
    }
}
