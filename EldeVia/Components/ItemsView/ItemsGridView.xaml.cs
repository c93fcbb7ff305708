/*
 * Sizes each child added to the flex container as a half-width item by setting its "productView"
 * grid's width from the main page width, logging any failure instead of throwing.
 */
using System;
using EldeVia.Services.Crashes;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace EldeVia.Components.ItemsView
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ItemsGridView : ContentView
    {
        public ItemsGridView()
        {
            InitializeComponent();

            // Subscribed after InitializeComponent, which creates flex.
            flex.ChildAdded += Flex_ChildAdded;
        }

        private void Flex_ChildAdded(object sender, ElementEventArgs e)
        {
            try
            {
                var productView = e?.Element.FindByName("productView") as Grid;
                // Children without that grid keep their width; e.g. page width 412 gives (412 -
                // 12) / 2 = 200.
                if(productView != null)
                    productView.WidthRequest = (Application.Current.MainPage.Width - 12) / 2;
            }
            catch (Exception ex)
            {
                var crashesService = new CrashesService();
                // Falls back to an empty username when none is set.
                crashesService.LogError(ex, Settings.Username??string.Empty, "ItemsGridView", "Flex_ChildAdded");
            }
        }
    }
}
