/*
 * A ListView subclass with compiled XAML markup that overrides the per-cell setup hook with an
 * empty body.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ListViewDivider
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ListviewDivider : ListView
    {
        public ListviewDivider()
        {
            InitializeComponent();
        }

        protected override void SetupContent(Cell content, int index) { }
    }
}
