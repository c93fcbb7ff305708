// Stand-in for DLToolkit.Forms.Controls.FlowListView: a ListView whose rows are made from FlowColumnTemplate,
// one per item of FlowItemsSource (the shared part always uses FlowColumnCount 1, so columns are not grouped).
// Tapping a row (ListView.SendItemTapped, which a device's `tap` uses, or TapItem(item)) runs
// FlowItemTappedCommand with the item; list selection is off, as the rows are tapped, not selected.
using System.Collections;
using System.Windows.Input;
using Xamarin.Forms;

namespace DLToolkit.Forms.Controls
{
    public class FlowListView : ListView
    {
        public static readonly BindableProperty FlowItemsSourceProperty =
            BindableProperty.Create(nameof(FlowItemsSource), typeof(IList), typeof(FlowListView), null,
                propertyChanged: (b, o, n) => ((FlowListView)b).ItemsSource = (IList)n);
        public static readonly BindableProperty FlowItemTappedCommandProperty =
            BindableProperty.Create(nameof(FlowItemTappedCommand), typeof(ICommand), typeof(FlowListView), null);
        public static readonly BindableProperty FlowColumnCountProperty =
            BindableProperty.Create(nameof(FlowColumnCount), typeof(int), typeof(FlowListView), 1);
        public static readonly BindableProperty FlowColumnTemplateProperty =
            BindableProperty.Create(nameof(FlowColumnTemplate), typeof(DataTemplate), typeof(FlowListView), null,
                propertyChanged: (b, o, n) => ((FlowListView)b).ItemTemplate = ((FlowListView)b).RowTemplate((DataTemplate)n));

        /// <summary>Nothing to set up here; kept because App.OnInitialized calls it.</summary>
        public static void Init() { }

        public FlowListView()
        {
            SelectionMode = ListViewSelectionMode.None;
            ItemTapped += (s, e) => TapItem(e.Item);
        }

        public IList FlowItemsSource { get => (IList)GetValue(FlowItemsSourceProperty); set => SetValue(FlowItemsSourceProperty, value); }
        public ICommand FlowItemTappedCommand { get => (ICommand)GetValue(FlowItemTappedCommandProperty); set => SetValue(FlowItemTappedCommandProperty, value); }
        public int FlowColumnCount { get => (int)GetValue(FlowColumnCountProperty); set => SetValue(FlowColumnCountProperty, value); }
        public DataTemplate FlowColumnTemplate { get => (DataTemplate)GetValue(FlowColumnTemplateProperty); set => SetValue(FlowColumnTemplateProperty, value); }

        /// <summary>Device/test hook: what tapping the row of <paramref name="item"/> does.</summary>
        public void TapItem(object item)
        {
            var command = FlowItemTappedCommand;
            if (command != null && command.CanExecute(item)) command.Execute(item);
        }

        DataTemplate RowTemplate(DataTemplate column)
            => column == null ? null : new DataTemplate(() => column.CreateContent() is View v ? new ViewCell { View = v } : null);
    }
}
