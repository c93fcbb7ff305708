/*
 * A StackLayout with compiled XAML, built from its markup by InitializeComponent in the
 * constructor.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ListViewDivider
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SeparatorView : StackLayout
    {
        public SeparatorView()
        {
            InitializeComponent();
        }
    }
}
