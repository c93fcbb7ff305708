/*
 * Content view built from its compiled XAML that cancels in-place web navigation and hands each
 * requested URL to the ExecuteNavigation extension on the sending view.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using EldeVia.Extensions;
using EldeVia.Components;

namespace EldeVia.Components.ExtendedFrames
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ExtendedFrameAboveTitle : ContentView
    {
        public ExtendedFrameAboveTitle()
        {
            InitializeComponent();
        }      

        void Handle_Navigating(object sender, Xamarin.Forms.WebNavigatingEventArgs e)
        {
            // Cancelling before forwarding keeps the embedded web content from loading the link
            // itself.
            e.Cancel = true;
            (sender as View).ExecuteNavigation(e.Url);
        }
    }
}
