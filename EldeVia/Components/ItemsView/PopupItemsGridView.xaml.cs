/*
 * Sets up each child added to the flex layout. It widens the child's "productView" grid to the
 * main page width minus 8 and points its "qty" picker at a shared done command, which hides the
 * picker once "More" is chosen. It also focuses the child's "qtyEntry" half a second after the
 * entry becomes visible. Only children added after the constructor subscribes to ChildAdded get
 * this setup.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Input;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using EldeVia.Components.PelteDex;
using EldeVia.Components.PRINORAPicker;
using EldeVia.Services.Crashes;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

[assembly: XamlCompilation(XamlCompilationOptions.Compile)]
namespace EldeVia.Components.ItemsView
{
    public partial class PopupItemsGridView : ContentView
    {
        /// <summary>
        /// One instance serves every picker, because each picker passes itself as the command
        /// parameter.
        /// </summary>
        ICommand DoneCommand;

        public PopupItemsGridView()
        {
            InitializeComponent();

            this.flex.ChildAdded += Flex_ChildAdded;
            DoneCommand = new Command<PRINORAPicker.PRINORAPicker>((obj) =>
            {
                if (obj != null)
                {

                    // Any other selection leaves the picker visible, and "More".Equals returns
                    // false for a null SelectedItem.
                    if ("More".Equals(obj.SelectedItem))
                    {
                        obj.IsVisible = false;
                    }
                }

            });
        }

        void Flex_ChildAdded(object sender, ElementEventArgs e)
        {
            try
            {
                if (e != null)
                {
                    {
                        // Each lookup is independent, so a child without one of the named elements
                        // skips only that step.
                        Grid productView = e.Element.FindByName("productView") as Grid;
                        if (productView != null)
                        {
                            // For example, a 400-wide page gives the grid a requested width of
                            // 392.
                            productView.WidthRequest = Application.Current.MainPage.Width - 8;
                        }

                        PRINORAPicker.PRINORAPicker qtyPicker = e.Element.FindByName("qty") as PRINORAPicker.PRINORAPicker;
                        if (qtyPicker != null)
                        {
                            qtyPicker.DoneCommandParameter = qtyPicker;
                            qtyPicker.DoneCommand = DoneCommand;
                        }

                        Entry qtyEntry = e.Element.FindByName("qtyEntry") as Entry;
                        if (qtyEntry != null)
                        {
                            qtyEntry.PropertyChanged += QtyEntry_PropertyChanged;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                var crashesService = new CrashesService();
                // A failure is logged, not rethrown, with an empty user name when none is set.
                crashesService.LogError(ex, Settings.Username ?? string.Empty, nameof(ItemsGridView), nameof(Flex_ChildAdded));
            }
        }

        async void QtyEntry_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e != null && e.PropertyName.Equals("IsVisible"))
            {
                var entry = sender as Entry;
                if (entry != null)
                {
                    if (entry.IsVisible)
                    {
                        // The wait gives the newly shown entry time before focus is requested.
                        await Task.Delay(500);
                        entry.Focus();
                    }
                }
            }
        }
    }
}
