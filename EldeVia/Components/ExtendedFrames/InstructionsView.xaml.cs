/*
 * Code-behind for a Xamarin.Forms view whose content is declared in XAML.
 */
using Xamarin.Forms;

namespace EldeVia.Components.ExtendedFrames
{
    public partial class InstructionsView : ContentView
    {
        public InstructionsView()
        {
            // Builds the XAML-declared children before anything uses them.
            InitializeComponent();
        }
    }
}
