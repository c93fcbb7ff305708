// Stand-in for Xamarin.Forms item views, cells and gestures (ListView, Cell, ViewCell, TextCell, ItemsView, CarouselView,
// GestureRecognizer, TapGestureRecognizer, PinchGestureRecognizer): a row per item, built from the templates, readable
// and selectable by the device stand-in; gestures are fired through public Send* methods.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Windows.Input;
using Xamarin.Forms.Internals;

namespace Xamarin.Forms
{
    /// <summary>
    /// Builds one cell or view per source item by running the item template, binding the result to
    /// the item and adding it as a logical child. The whole set is rebuilt whenever ItemsSource,
    /// ItemTemplate or the observed collection changes. ListView places its header and footer
    /// around the rows, and CarouselView keeps Position and CurrentItem in step. The Send* methods
    /// take the place of the platform raising taps, refreshes and pinches.
    /// </summary>
    public abstract class Cell : Element
    {
        IList<MenuItem> _actions;
        public static readonly BindableProperty IsEnabledProperty = BindableProperty.P<Cell, bool>(nameof(IsEnabled), true);
        public bool IsEnabled { get => (bool)GetValue(IsEnabledProperty); set => SetValue(IsEnabledProperty, value); }
        public IList<MenuItem> ContextActions => _actions ??= new OwnedList<MenuItem>(AddLogicalChild, RemoveLogicalChild);
        public event EventHandler Tapped;
        protected internal virtual void OnTapped() => Tapped?.Invoke(this, EventArgs.Empty);
    }

    [ContentProperty(nameof(View))]
    public class ViewCell : Cell
    {
        View _view;
        public View View
        {
            get => _view;
            set
            {
                if (ReferenceEquals(_view, value)) return;
                OnPropertyChanging();
                RemoveLogicalChild(_view);
                _view = value;
                AddLogicalChild(value);
                OnPropertyChanged();
            }
        }
    }

    public class TextCell : Cell
    {
        public static readonly BindableProperty TextProperty = BindableProperty.P<TextCell, string>(nameof(Text));
        public static readonly BindableProperty DetailProperty = BindableProperty.P<TextCell, string>(nameof(Detail));
        public static readonly BindableProperty TextColorProperty = BindableProperty.P<TextCell, Color>(nameof(TextColor), Color.Default);
        public static readonly BindableProperty CommandProperty = BindableProperty.P<TextCell, ICommand>(nameof(Command));
        public static readonly BindableProperty CommandParameterProperty = BindableProperty.P<TextCell, object>(nameof(CommandParameter));
        public string Text { get => (string)GetValue(TextProperty); set => SetValue(TextProperty, value); }
        public string Detail { get => (string)GetValue(DetailProperty); set => SetValue(DetailProperty, value); }
        public Color TextColor { get => (Color)GetValue(TextColorProperty); set => SetValue(TextColorProperty, value); }
        public ICommand Command { get => (ICommand)GetValue(CommandProperty); set => SetValue(CommandProperty, value); }
        public object CommandParameter { get => GetValue(CommandParameterProperty); set => SetValue(CommandParameterProperty, value); }
        protected internal override void OnTapped()
        {
            base.OnTapped();
            if (Command != null && Command.CanExecute(CommandParameter)) Command.Execute(CommandParameter);
        }
    }

    public enum ListViewSelectionMode { None, Single }

    public class ListView : View
    {
        readonly List<Cell> _rows = new List<Cell>();
        INotifyCollectionChanged _observed;
        Element _headerElement, _footerElement;

        public static readonly BindableProperty ItemsSourceProperty = BindableProperty.P<ListView, IEnumerable>(nameof(ItemsSource), changed: (l, o, n) => l.Resubscribe(n));
        public static readonly BindableProperty ItemTemplateProperty = BindableProperty.P<ListView, DataTemplate>(nameof(ItemTemplate), changed: (l, o, n) => l.Rebuild());
        public static readonly BindableProperty SelectedItemProperty = BindableProperty.P<ListView, object>(nameof(SelectedItem), null, BindingMode.OneWayToSource,
            (l, o, n) => l.ItemSelected?.Invoke(l, new SelectedItemChangedEventArgs(n, l.IndexOf(n))));
        public static readonly BindableProperty HasUnevenRowsProperty = BindableProperty.P<ListView, bool>(nameof(HasUnevenRows));
        public static readonly BindableProperty SeparatorColorProperty = BindableProperty.P<ListView, Color>(nameof(SeparatorColor), Color.Default);
        public static readonly BindableProperty SeparatorVisibilityProperty = BindableProperty.P<ListView, SeparatorVisibility>(nameof(SeparatorVisibility));
        public static readonly BindableProperty HeaderProperty = BindableProperty.P<ListView, object>(nameof(Header), changed: (l, o, n) => l.SetDecor(ref l._headerElement, n));
        public static readonly BindableProperty FooterProperty = BindableProperty.P<ListView, object>(nameof(Footer), changed: (l, o, n) => l.SetDecor(ref l._footerElement, n));
        public static readonly BindableProperty SelectionModeProperty = BindableProperty.P<ListView, ListViewSelectionMode>(nameof(SelectionMode), ListViewSelectionMode.Single);
        public static readonly BindableProperty IsRefreshingProperty = BindableProperty.P<ListView, bool>(nameof(IsRefreshing), false, BindingMode.TwoWay);
        public static readonly BindableProperty RefreshCommandProperty = BindableProperty.P<ListView, ICommand>(nameof(RefreshCommand));
        public static readonly BindableProperty RefreshControlColorProperty = BindableProperty.P<ListView, Color>(nameof(RefreshControlColor), Color.Default);
        public static readonly BindableProperty VerticalScrollBarVisibilityProperty = BindableProperty.P<ListView, ScrollBarVisibility>(nameof(VerticalScrollBarVisibility));
        public static readonly BindableProperty HorizontalScrollBarVisibilityProperty = BindableProperty.P<ListView, ScrollBarVisibility>(nameof(HorizontalScrollBarVisibility));

        public IEnumerable ItemsSource { get => (IEnumerable)GetValue(ItemsSourceProperty); set => SetValue(ItemsSourceProperty, value); }
        public DataTemplate ItemTemplate { get => (DataTemplate)GetValue(ItemTemplateProperty); set => SetValue(ItemTemplateProperty, value); }
        public object SelectedItem { get => GetValue(SelectedItemProperty); set => SetValue(SelectedItemProperty, value); }
        public bool HasUnevenRows { get => (bool)GetValue(HasUnevenRowsProperty); set => SetValue(HasUnevenRowsProperty, value); }
        public Color SeparatorColor { get => (Color)GetValue(SeparatorColorProperty); set => SetValue(SeparatorColorProperty, value); }
        public SeparatorVisibility SeparatorVisibility { get => (SeparatorVisibility)GetValue(SeparatorVisibilityProperty); set => SetValue(SeparatorVisibilityProperty, value); }
        public object Header { get => GetValue(HeaderProperty); set => SetValue(HeaderProperty, value); }
        public object Footer { get => GetValue(FooterProperty); set => SetValue(FooterProperty, value); }
        public ListViewSelectionMode SelectionMode { get => (ListViewSelectionMode)GetValue(SelectionModeProperty); set => SetValue(SelectionModeProperty, value); }
        public bool IsRefreshing { get => (bool)GetValue(IsRefreshingProperty); set => SetValue(IsRefreshingProperty, value); }
        public ICommand RefreshCommand { get => (ICommand)GetValue(RefreshCommandProperty); set => SetValue(RefreshCommandProperty, value); }
        public Color RefreshControlColor { get => (Color)GetValue(RefreshControlColorProperty); set => SetValue(RefreshControlColorProperty, value); }
        public ScrollBarVisibility VerticalScrollBarVisibility { get => (ScrollBarVisibility)GetValue(VerticalScrollBarVisibilityProperty); set => SetValue(VerticalScrollBarVisibilityProperty, value); }
        public ScrollBarVisibility HorizontalScrollBarVisibility { get => (ScrollBarVisibility)GetValue(HorizontalScrollBarVisibilityProperty); set => SetValue(HorizontalScrollBarVisibilityProperty, value); }

        public event EventHandler<SelectedItemChangedEventArgs> ItemSelected;
        public event EventHandler<ItemTappedEventArgs> ItemTapped;
        public event EventHandler Refreshing;

        /// <summary>The rows, one cell per item, in order (for the device to read and select).</summary>
        public IReadOnlyList<Cell> Rows => _rows.AsReadOnly();
        /// <summary>The header and footer elements as shown (a View, or the template's content for data).</summary>
        public Element HeaderElement => _headerElement;
        public Element FooterElement => _footerElement;

        int IndexOf(object item) => item == null ? -1 : (ItemsSource?.Cast<object>().ToList().IndexOf(item) ?? -1);

        /// <summary>The user taps row index: ItemTapped, the cell's Tapped, then selection (ItemSelected).</summary>
        public void SendItemTapped(int index)
        {
            if (index < 0 || index >= _rows.Count || !IsEnabled) return;
            var cell = _rows[index];
            var item = cell.BindingContext;
            // The group argument is always null, because this stub has no grouping.
            ItemTapped?.Invoke(this, new ItemTappedEventArgs(null, item, index));
            cell.OnTapped();
            if (SelectionMode != ListViewSelectionMode.None) SelectedItem = item;
        }
        public void SendItemTapped(object item) => SendItemTapped(IndexOf(item));

        public void SendRefreshing()
        {
            IsRefreshing = true;
            if (RefreshCommand != null && RefreshCommand.CanExecute(null)) RefreshCommand.Execute(null);
            Refreshing?.Invoke(this, EventArgs.Empty);
        }

        protected virtual Cell CreateDefault(object item) => new TextCell { Text = item?.ToString() };
        protected virtual void SetupContent(Cell content, int index) { }
        protected virtual void UnhookContent(Cell content) { }

        void Resubscribe(IEnumerable n)
        {
            if (_observed != null) _observed.CollectionChanged -= OnCollectionChanged;
            _observed = n as INotifyCollectionChanged;
            if (_observed != null) _observed.CollectionChanged += OnCollectionChanged;
            Rebuild();
        }
        void OnCollectionChanged(object s, NotifyCollectionChangedEventArgs e) => MainThread.RunOrPost(Rebuild);

        /// <summary>
        /// Every change rebuilds all rows, so cells are never reused, and a cell taken from Rows
        /// before a change no longer belongs to the list afterwards. Xamarin.Forms updates only the
        /// items that changed.
        /// </summary>
        void Rebuild()
        {
            foreach (var c in _rows) { UnhookContent(c); RemoveLogicalChild(c); }
            _rows.Clear();
            var src = ItemsSource;
            if (src == null) return;
            int i = 0;
            foreach (var item in src.Cast<object>().ToList())
            {
                var content = ItemTemplate?.For(item, this)?.CreateContent();
                // A template whose content is a View rather than a Cell is wrapped in a ViewCell
                // here. Xamarin.Forms requires a Cell and fails with an invalid cast.
                var cell = content as Cell ?? (content is View v ? new ViewCell { View = v } : CreateDefault(item));
                _rows.Add(cell);
                AddLogicalChild(cell);
                cell.BindingContext = item;
                SetupContent(cell, i);
                i++;
            }
            KeepOrder();
        }

        // header first, then the rows, then the footer
        void KeepOrder() { MoveLogicalChild(_headerElement, 0); MoveLogicalChild(_footerElement, int.MaxValue); }

        void SetDecor(ref Element slot, object value)
        {
            RemoveLogicalChild(slot);
            slot = null;
            if (value is Element e) slot = e;
            else if (value != null) slot = new Label { Text = value.ToString() };
            AddLogicalChild(slot);
            KeepOrder();
        }
    }

    public abstract class ItemsView : View
    {
        readonly List<View> _views = new List<View>();
        INotifyCollectionChanged _observed;
        public static readonly BindableProperty ItemsSourceProperty = BindableProperty.P<ItemsView, IEnumerable>(nameof(ItemsSource), changed: (v, o, n) => v.Resubscribe(n));
        public static readonly BindableProperty ItemTemplateProperty = BindableProperty.P<ItemsView, DataTemplate>(nameof(ItemTemplate), changed: (v, o, n) => v.Rebuild());
        public static readonly BindableProperty HorizontalScrollBarVisibilityProperty = BindableProperty.P<ItemsView, ScrollBarVisibility>(nameof(HorizontalScrollBarVisibility));
        public static readonly BindableProperty VerticalScrollBarVisibilityProperty = BindableProperty.P<ItemsView, ScrollBarVisibility>(nameof(VerticalScrollBarVisibility));
        public IEnumerable ItemsSource { get => (IEnumerable)GetValue(ItemsSourceProperty); set => SetValue(ItemsSourceProperty, value); }
        public DataTemplate ItemTemplate { get => (DataTemplate)GetValue(ItemTemplateProperty); set => SetValue(ItemTemplateProperty, value); }
        public ScrollBarVisibility HorizontalScrollBarVisibility { get => (ScrollBarVisibility)GetValue(HorizontalScrollBarVisibilityProperty); set => SetValue(HorizontalScrollBarVisibilityProperty, value); }
        public ScrollBarVisibility VerticalScrollBarVisibility { get => (ScrollBarVisibility)GetValue(VerticalScrollBarVisibilityProperty); set => SetValue(VerticalScrollBarVisibilityProperty, value); }
        /// <summary>One view per item, built from ItemTemplate.</summary>
        public IReadOnlyList<View> ItemViews => _views.AsReadOnly();

        void Resubscribe(IEnumerable n)
        {
            if (_observed != null) _observed.CollectionChanged -= Changed;
            _observed = n as INotifyCollectionChanged;
            if (_observed != null) _observed.CollectionChanged += Changed;
            Rebuild();
        }
        void Changed(object s, NotifyCollectionChangedEventArgs e) => MainThread.RunOrPost(Rebuild);
        /// <summary>
        /// As in ListView, each change recreates all item views instead of updating only the
        /// changed ones.
        /// </summary>
        internal virtual void Rebuild()
        {
            foreach (var v in _views) RemoveLogicalChild(v);
            _views.Clear();
            if (ItemsSource == null) return;
            foreach (var item in ItemsSource.Cast<object>().ToList())
            {
                var v = ItemsViewHelpers.CreateView(ItemTemplate, item, this);
                _views.Add(v);
                AddLogicalChild(v);
            }
        }
    }

    public class CarouselView : ItemsView
    {
        public static readonly BindableProperty PositionProperty = BindableProperty.P<CarouselView, int>(nameof(Position), 0, BindingMode.TwoWay, (c, o, n) => c.OnPosition(o, n));
        public static readonly BindableProperty CurrentItemProperty = BindableProperty.P<CarouselView, object>(nameof(CurrentItem), null, BindingMode.TwoWay, (c, o, n) => c.OnCurrent(o, n));
        public int Position { get => (int)GetValue(PositionProperty); set => SetValue(PositionProperty, value); }
        public object CurrentItem { get => GetValue(CurrentItemProperty); set => SetValue(CurrentItemProperty, value); }

        List<object> Items => ItemsSource?.Cast<object>().ToList() ?? new List<object>();
        void OnPosition(int o, int n)
        {
            var items = Items;
            if (n >= 0 && n < items.Count) CurrentItem = items[n];
        }
        void OnCurrent(object o, object n)
        {
            var i = Items.IndexOf(n);
            if (i >= 0) Position = i;
        }
        internal override void Rebuild()
        {
            base.Rebuild();
            var items = Items;
            if (items.Count > 0) CurrentItem = items[Math.Max(0, Math.Min(Position, items.Count - 1))];
        }
    }

    public interface IGestureRecognizer : INotifyPropertyChanged { }

    public class GestureRecognizer : Element, IGestureRecognizer { }

    public sealed class TapGestureRecognizer : GestureRecognizer
    {
        readonly Action<View, object> _callback;
        public TapGestureRecognizer() { }
        public TapGestureRecognizer(Action<View> tappedCallback) { _callback = (v, o) => tappedCallback(v); }
        public TapGestureRecognizer(Action<View, object> tappedCallback) { _callback = tappedCallback; }
        public static readonly BindableProperty CommandProperty = BindableProperty.P<TapGestureRecognizer, ICommand>(nameof(Command));
        public static readonly BindableProperty CommandParameterProperty = BindableProperty.P<TapGestureRecognizer, object>(nameof(CommandParameter));
        public static readonly BindableProperty NumberOfTapsRequiredProperty = BindableProperty.P<TapGestureRecognizer, int>(nameof(NumberOfTapsRequired), 1);
        public ICommand Command { get => (ICommand)GetValue(CommandProperty); set => SetValue(CommandProperty, value); }
        public object CommandParameter { get => GetValue(CommandParameterProperty); set => SetValue(CommandParameterProperty, value); }
        public int NumberOfTapsRequired { get => (int)GetValue(NumberOfTapsRequiredProperty); set => SetValue(NumberOfTapsRequiredProperty, value); }
        public object TappedCallbackParameter { get; set; }
        public event EventHandler Tapped;

        /// <summary>The user tapped sender: the Command (with CommandParameter), the constructor callback, then Tapped.</summary>
        public void SendTapped(View sender)
        {
            var c = Command;
            if (c != null && c.CanExecute(CommandParameter)) c.Execute(CommandParameter);
            _callback?.Invoke(sender, TappedCallbackParameter);
            Tapped?.Invoke(sender, new TappedEventArgs(CommandParameter));
        }
    }

    public sealed class PinchGestureRecognizer : GestureRecognizer
    {
        public event EventHandler<PinchGestureUpdatedEventArgs> PinchUpdated;
        /// <summary>
        /// Xamarin.Forms raises pinch updates from the platform with a scale change and an origin
        /// point. Here the caller chooses the status and scale directly, and no origin is passed.
        /// </summary>
        public void SendPinch(View sender, GestureStatus status, double scale = 1)
            => PinchUpdated?.Invoke(sender, new PinchGestureUpdatedEventArgs(status, scale));
    }
}
