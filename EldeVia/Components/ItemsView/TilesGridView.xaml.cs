/*
 * Sets the width of each tile added to the flex layout to half of the main page width minus 12.
 * Any exception is logged with the username instead of being thrown.
 */
using System;
using EldeVia.Services.Crashes;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace EldeVia.Components.ItemsView {
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TilesGridView : ContentView {

        public TilesGridView() {
            InitializeComponent();
            // This has to come after InitializeComponent, because that call creates flex.
            flex.ChildAdded += Flex_ChildAdded;
        }

        void Flex_ChildAdded(object sender, ElementEventArgs e) {
            try {
                if (e != null) {
                    var grid = e.Element.FindByName("category") as Grid;
                    if (grid != null) {
                        // For example, a page width of 400 gives (400 - 12) / 2 = 194.
                        grid.WidthRequest = ((Application.Current.MainPage.Width)-12) /2;
                    }
                }
            } catch (Exception ex) {
                var crashesService = new CrashesService();
                crashesService.LogError(ex, Settings.Username ?? String.Empty, "ItemsGridView", "Flex_ChildAdded");
            }
        }
    }
}
