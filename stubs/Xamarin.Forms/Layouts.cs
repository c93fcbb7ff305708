// Stand-in for Xamarin.Forms layouts (Layout, Layout<T>, StackLayout, Grid, AbsoluteLayout, FlexLayout, ScrollView,
// ContentView, Frame, BindableLayout): lists of children and attached values only; nothing is measured or arranged.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;

namespace Xamarin.Forms
{
    /// <summary>
    /// Keeps layout children in owned lists that register each child as a logical child. Grid,
    /// absolute and bindable-layout settings live as bindable or attached values. The Grid and
    /// AbsoluteLayout add helpers write those attached values before adding the child.
    /// BindableLayout fills a layout's children from ItemsSource and ItemTemplate.
    /// </summary>
    public abstract class Layout : View
    {
        public static readonly BindableProperty PaddingProperty = BindableProperty.P<Layout, Thickness>(nameof(Padding));
        public Thickness Padding { get => (Thickness)GetValue(PaddingProperty); set => SetValue(PaddingProperty, value); }
    }

    [ContentProperty(nameof(Children))]
    public abstract class Layout<T> : Layout where T : View
    {
        IList<T> _children;
        public IList<T> Children => _children ??= CreateChildren();
        internal virtual IList<T> CreateChildren() => new OwnedList<T>(Added, Removed);
        internal void Added(T v) => AddLogicalChild(v);
        internal void Removed(T v) => RemoveLogicalChild(v);
    }

    public class StackLayout : Layout<View>
    {
        public static readonly BindableProperty OrientationProperty = BindableProperty.P<StackLayout, StackOrientation>(nameof(Orientation));
        public static readonly BindableProperty SpacingProperty = BindableProperty.P<StackLayout, double>(nameof(Spacing), 6d);
        public StackOrientation Orientation { get => (StackOrientation)GetValue(OrientationProperty); set => SetValue(OrientationProperty, value); }
        public double Spacing { get => (double)GetValue(SpacingProperty); set => SetValue(SpacingProperty, value); }
    }

    public interface IDefinition { }

    public sealed class RowDefinition : BindableObject, IDefinition
    {
        public static readonly BindableProperty HeightProperty = BindableProperty.P<RowDefinition, GridLength>(nameof(Height), GridLength.Star);
        public GridLength Height { get => (GridLength)GetValue(HeightProperty); set => SetValue(HeightProperty, value); }
    }

    public sealed class ColumnDefinition : BindableObject, IDefinition
    {
        public static readonly BindableProperty WidthProperty = BindableProperty.P<ColumnDefinition, GridLength>(nameof(Width), GridLength.Star);
        public GridLength Width { get => (GridLength)GetValue(WidthProperty); set => SetValue(WidthProperty, value); }
    }

    public class DefinitionCollection<T> : ObservableCollection<T> where T : IDefinition { }
    public sealed class RowDefinitionCollection : DefinitionCollection<RowDefinition> { }
    public sealed class ColumnDefinitionCollection : DefinitionCollection<ColumnDefinition> { }

    public interface IGridList<T> : IList<T> where T : View
    {
        void Add(View view, int left, int top);
        void Add(View view, int left, int right, int top, int bottom);
    }

    public class Grid : Layout<View>
    {
        sealed class GridList : OwnedList<View>, IGridList<View>
        {
            public GridList(Grid g) : base(g.Added, g.Removed) { }
            /// <summary>
            /// In Xamarin.Forms this overload throws for a negative left or top, and it also resets
            /// RowSpan and ColumnSpan to 1. This stub checks nothing, and any spans already set on
            /// the view are kept.
            /// </summary>
            public void Add(View view, int left, int top) { SetRow(view, top); SetColumn(view, left); Add(view); }
            public void Add(View view, int left, int right, int top, int bottom)
            {
                // Xamarin.Forms throws when left >= right, when top >= bottom, or when either
                // start is negative. This stub never throws and clamps each span to at least 1, so
                // Add(v, 2, 2, 0, 1) puts v in column 2 with ColumnSpan 1.
                SetRow(view, top); SetColumn(view, left); SetRowSpan(view, Math.Max(1, bottom - top)); SetColumnSpan(view, Math.Max(1, right - left)); Add(view);
            }
        }

        public static readonly BindableProperty RowProperty = BindableProperty.A<Grid, int>("Row", 0);
        public static readonly BindableProperty ColumnProperty = BindableProperty.A<Grid, int>("Column", 0);
        public static readonly BindableProperty RowSpanProperty = BindableProperty.A<Grid, int>("RowSpan", 1);
        public static readonly BindableProperty ColumnSpanProperty = BindableProperty.A<Grid, int>("ColumnSpan", 1);
        public static readonly BindableProperty RowSpacingProperty = BindableProperty.P<Grid, double>(nameof(RowSpacing), 6d);
        public static readonly BindableProperty ColumnSpacingProperty = BindableProperty.P<Grid, double>(nameof(ColumnSpacing), 6d);
        public static readonly BindableProperty RowDefinitionsProperty = BindableProperty.Create(nameof(RowDefinitions), typeof(RowDefinitionCollection), typeof(Grid), null,
            defaultValueCreator: b => new RowDefinitionCollection());
        public static readonly BindableProperty ColumnDefinitionsProperty = BindableProperty.Create(nameof(ColumnDefinitions), typeof(ColumnDefinitionCollection), typeof(Grid), null,
            defaultValueCreator: b => new ColumnDefinitionCollection());

        public new IGridList<View> Children => (IGridList<View>)base.Children;
        internal override IList<View> CreateChildren() => new GridList(this);
        public RowDefinitionCollection RowDefinitions { get => (RowDefinitionCollection)GetValue(RowDefinitionsProperty); set => SetValue(RowDefinitionsProperty, value); }
        public ColumnDefinitionCollection ColumnDefinitions { get => (ColumnDefinitionCollection)GetValue(ColumnDefinitionsProperty); set => SetValue(ColumnDefinitionsProperty, value); }
        public double RowSpacing { get => (double)GetValue(RowSpacingProperty); set => SetValue(RowSpacingProperty, value); }
        public double ColumnSpacing { get => (double)GetValue(ColumnSpacingProperty); set => SetValue(ColumnSpacingProperty, value); }

        public static int GetRow(BindableObject b) => (int)b.GetValue(RowProperty);
        public static void SetRow(BindableObject b, int value) => b.SetValue(RowProperty, value);
        public static int GetColumn(BindableObject b) => (int)b.GetValue(ColumnProperty);
        public static void SetColumn(BindableObject b, int value) => b.SetValue(ColumnProperty, value);
        public static int GetRowSpan(BindableObject b) => (int)b.GetValue(RowSpanProperty);
        public static void SetRowSpan(BindableObject b, int value) => b.SetValue(RowSpanProperty, value);
        public static int GetColumnSpan(BindableObject b) => (int)b.GetValue(ColumnSpanProperty);
        public static void SetColumnSpan(BindableObject b, int value) => b.SetValue(ColumnSpanProperty, value);
    }

    public interface IAbsoluteList<T> : IList<T> where T : View
    {
        void Add(View view, Rectangle bounds, AbsoluteLayoutFlags flags = AbsoluteLayoutFlags.None);
    }

    public class AbsoluteLayout : Layout<View>
    {
        public const double AutoSize = -1;
        sealed class AbsList : OwnedList<View>, IAbsoluteList<View>
        {
            public AbsList(AbsoluteLayout l) : base(l.Added, l.Removed) { }
            public void Add(View view, Rectangle bounds, AbsoluteLayoutFlags flags = AbsoluteLayoutFlags.None) { SetLayoutBounds(view, bounds); SetLayoutFlags(view, flags); Add(view); }
        }
        public static readonly BindableProperty LayoutBoundsProperty = BindableProperty.A<AbsoluteLayout, Rectangle>("LayoutBounds", new Rectangle(0, 0, AutoSize, AutoSize));
        public static readonly BindableProperty LayoutFlagsProperty = BindableProperty.A<AbsoluteLayout, AbsoluteLayoutFlags>("LayoutFlags");
        public new IAbsoluteList<View> Children => (IAbsoluteList<View>)base.Children;
        internal override IList<View> CreateChildren() => new AbsList(this);
        public static Rectangle GetLayoutBounds(BindableObject b) => (Rectangle)b.GetValue(LayoutBoundsProperty);
        public static void SetLayoutBounds(BindableObject b, Rectangle bounds) => b.SetValue(LayoutBoundsProperty, bounds);
        public static AbsoluteLayoutFlags GetLayoutFlags(BindableObject b) => (AbsoluteLayoutFlags)b.GetValue(LayoutFlagsProperty);
        public static void SetLayoutFlags(BindableObject b, AbsoluteLayoutFlags flags) => b.SetValue(LayoutFlagsProperty, flags);
    }

    public enum FlexDirection { Column, ColumnReverse, Row, RowReverse }
    public enum FlexWrap { NoWrap, Wrap, Reverse }
    public enum FlexAlignItems { Stretch, Center, Start, End }
    public enum FlexAlignContent { Stretch, Center, Start, End, SpaceBetween, SpaceAround, SpaceEvenly }

    public class FlexLayout : Layout<View>
    {
        public static readonly BindableProperty DirectionProperty = BindableProperty.P<FlexLayout, FlexDirection>(nameof(Direction), FlexDirection.Row);
        public static readonly BindableProperty WrapProperty = BindableProperty.P<FlexLayout, FlexWrap>(nameof(Wrap));
        public static readonly BindableProperty AlignItemsProperty = BindableProperty.P<FlexLayout, FlexAlignItems>(nameof(AlignItems));
        public static readonly BindableProperty AlignContentProperty = BindableProperty.P<FlexLayout, FlexAlignContent>(nameof(AlignContent));
        public FlexDirection Direction { get => (FlexDirection)GetValue(DirectionProperty); set => SetValue(DirectionProperty, value); }
        public FlexWrap Wrap { get => (FlexWrap)GetValue(WrapProperty); set => SetValue(WrapProperty, value); }
        public FlexAlignItems AlignItems { get => (FlexAlignItems)GetValue(AlignItemsProperty); set => SetValue(AlignItemsProperty, value); }
        public FlexAlignContent AlignContent { get => (FlexAlignContent)GetValue(AlignContentProperty); set => SetValue(AlignContentProperty, value); }
    }

    public class TemplatedView : Layout { }

    [ContentProperty(nameof(Content))]
    public class ContentView : TemplatedView
    {
        public static readonly BindableProperty ContentProperty = BindableProperty.P<ContentView, View>(nameof(Content), changed: (v, o, n) =>
        {
            v.RemoveLogicalChild(o); v.AddLogicalChild(n);
        });
        public View Content { get => (View)GetValue(ContentProperty); set => SetValue(ContentProperty, value); }
    }

    public class Frame : ContentView
    {
        public static readonly BindableProperty HasShadowProperty = BindableProperty.P<Frame, bool>(nameof(HasShadow), true);
        public static readonly BindableProperty CornerRadiusProperty = BindableProperty.P<Frame, float>(nameof(CornerRadius), -1f);
        public static readonly BindableProperty BorderColorProperty = BindableProperty.P<Frame, Color>(nameof(BorderColor), Color.Default);
        public Frame() { Padding = new Thickness(20); }
        public bool HasShadow { get => (bool)GetValue(HasShadowProperty); set => SetValue(HasShadowProperty, value); }
        public float CornerRadius { get => (float)GetValue(CornerRadiusProperty); set => SetValue(CornerRadiusProperty, value); }
        public Color BorderColor { get => (Color)GetValue(BorderColorProperty); set => SetValue(BorderColorProperty, value); }
    }

    [ContentProperty(nameof(Content))]
    public class ScrollView : Layout
    {
        public static readonly BindableProperty ContentProperty = BindableProperty.P<ScrollView, View>(nameof(Content), changed: (v, o, n) =>
        {
            v.RemoveLogicalChild(o); v.AddLogicalChild(n);
        });
        public static readonly BindableProperty OrientationProperty = BindableProperty.P<ScrollView, ScrollOrientation>(nameof(Orientation));
        public static readonly BindableProperty ScrollXProperty = BindableProperty.P<ScrollView, double>(nameof(ScrollX));
        public static readonly BindableProperty ScrollYProperty = BindableProperty.P<ScrollView, double>(nameof(ScrollY));
        public static readonly BindableProperty VerticalScrollBarVisibilityProperty = BindableProperty.P<ScrollView, ScrollBarVisibility>(nameof(VerticalScrollBarVisibility));
        public static readonly BindableProperty HorizontalScrollBarVisibilityProperty = BindableProperty.P<ScrollView, ScrollBarVisibility>(nameof(HorizontalScrollBarVisibility));
        public View Content { get => (View)GetValue(ContentProperty); set => SetValue(ContentProperty, value); }
        public ScrollOrientation Orientation { get => (ScrollOrientation)GetValue(OrientationProperty); set => SetValue(OrientationProperty, value); }
        public double ScrollX => (double)GetValue(ScrollXProperty);
        public double ScrollY => (double)GetValue(ScrollYProperty);
        public ScrollBarVisibility VerticalScrollBarVisibility { get => (ScrollBarVisibility)GetValue(VerticalScrollBarVisibilityProperty); set => SetValue(VerticalScrollBarVisibilityProperty, value); }
        public ScrollBarVisibility HorizontalScrollBarVisibility { get => (ScrollBarVisibility)GetValue(HorizontalScrollBarVisibilityProperty); set => SetValue(HorizontalScrollBarVisibilityProperty, value); }

        /// <summary>
        /// Unlike Xamarin.Forms, nothing scrolls and no Scrolled event is raised. The animated flag
        /// is ignored, ScrollX and ScrollY take x and y as given without clamping, and the returned
        /// task is already complete.
        /// </summary>
        public Task ScrollToAsync(double x, double y, bool animated)
        {
            SetValue(ScrollXProperty, x); SetValue(ScrollYProperty, y);
            return Task.CompletedTask;
        }
    }

    public static class BindableLayout
    {
        sealed class State { public INotifyCollectionChanged Observed; public NotifyCollectionChangedEventHandler Handler; }
        static readonly ConditionalWeakTable<BindableObject, State> States = new ConditionalWeakTable<BindableObject, State>();

        public static readonly BindableProperty ItemsSourceProperty = BindableProperty.A<Layout<View>, IEnumerable>("ItemsSource", changed: (b, o, n) => Rebuild(b, true));
        public static readonly BindableProperty ItemTemplateProperty = BindableProperty.A<Layout<View>, DataTemplate>("ItemTemplate", changed: (b, o, n) => Rebuild(b, false));

        public static IEnumerable GetItemsSource(BindableObject b) => (IEnumerable)b.GetValue(ItemsSourceProperty);
        public static void SetItemsSource(BindableObject b, IEnumerable value) => b.SetValue(ItemsSourceProperty, value);
        public static DataTemplate GetItemTemplate(BindableObject b) => (DataTemplate)b.GetValue(ItemTemplateProperty);
        public static void SetItemTemplate(BindableObject b, DataTemplate value) => b.SetValue(ItemTemplateProperty, value);

        static void Rebuild(BindableObject b, bool resubscribe)
        {
            if (!(b is Layout<View> layout)) return;
            var src = GetItemsSource(b);
            var st = States.GetOrCreateValue(b);
            if (resubscribe || !ReferenceEquals(st.Observed, src))
            {
                if (st.Observed != null) st.Observed.CollectionChanged -= st.Handler;
                st.Observed = src as INotifyCollectionChanged;
                var weak = new WeakReference<BindableObject>(b);
                st.Handler = (s, e) => { if (weak.TryGetTarget(out var t)) Internals.MainThread.RunOrPost(() => Rebuild(t, false)); };
                if (st.Observed != null) st.Observed.CollectionChanged += st.Handler;
            }
            // Any collection change clears and recreates every child, whereas Xamarin.Forms
            // updates only the items that changed. Views made for earlier items are therefore not
            // kept across a change.
            layout.Children.Clear();
            if (src == null) return;
            var template = GetItemTemplate(b);
            foreach (var item in src.Cast<object>().ToList())
            {
                var view = ItemsViewHelpers.CreateView(template, item, b);
                layout.Children.Add(view);
            }
        }
    }

    internal static class ItemsViewHelpers
    {
        public static View CreateView(DataTemplate template, object item, BindableObject container)
        {
            var content = template?.For(item, container)?.CreateContent();
            var view = content as View ?? (content as ViewCell)?.View ?? new Label { Text = item?.ToString() };
            view.BindingContext = item;
            return view;
        }
    }
}
