/*
 * A StackLayout whose child views come from its XAML markup, loaded when the constructor runs.
 */
using Xamarin.Forms;

namespace ListingModelSelection
{
    public partial class ListingModelSelectionTemplate : StackLayout
    {
        public ListingModelSelectionTemplate()
        {
            InitializeComponent();
        }
    }
}
