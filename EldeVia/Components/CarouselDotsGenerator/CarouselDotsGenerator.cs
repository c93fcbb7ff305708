/*
 * Shows a horizontal row of dots under a carousel, one per item of the bound collection, with the
 * dot at the current page fully opaque and the rest faded. A change to the dot color, the current
 * page or the items source rebuilds every dot from scratch. When the source raises collection
 * changes, the control subscribes to them and rebuilds on each one, dropping its subscription on
 * the source it replaces.
 */
using System.Collections;
using System.Collections.Specialized;
using Xamarin.Forms;

namespace EldeVia.Components.CarouselDotsGenerator
{
    /// <summary>A row of dots under a carousel: one per item of ItemsSource, the one at CurrentPage in DotColor.</summary>
    public class CarouselDotsGenerator : StackLayout
    {
        public static readonly BindableProperty DotColorProperty = BindableProperty.Create(
            nameof(DotColor), typeof(Color), typeof(CarouselDotsGenerator), Color.Black, propertyChanged: OnDotsChanged);

        public static readonly BindableProperty ItemsSourceProperty = BindableProperty.Create(
            nameof(ItemsSource), typeof(IEnumerable), typeof(CarouselDotsGenerator), null, propertyChanged: OnItemsSourceChanged);

        /// <summary>
        /// A page index below zero or past the last item leaves every dot faded.
        /// </summary>
        public static readonly BindableProperty CurrentPageProperty = BindableProperty.Create(
            nameof(CurrentPage), typeof(int), typeof(CarouselDotsGenerator), 0, propertyChanged: OnDotsChanged);

        public Color DotColor { get => (Color)GetValue(DotColorProperty); set => SetValue(DotColorProperty, value); }
        public IEnumerable ItemsSource { get => (IEnumerable)GetValue(ItemsSourceProperty); set => SetValue(ItemsSourceProperty, value); }
        public int CurrentPage { get => (int)GetValue(CurrentPageProperty); set => SetValue(CurrentPageProperty, value); }

        public CarouselDotsGenerator()
        {
            Orientation = StackOrientation.Horizontal;
            // Six units of space between the 8 × 8 dots.
            Spacing = 6;
        }

        private static void OnItemsSourceChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var dots = (CarouselDotsGenerator)bindable;
            // Unhooking the old collection stops it from redrawing this control after it has been
            // replaced.
            if (oldValue is INotifyCollectionChanged oldItems)
                oldItems.CollectionChanged -= dots.OnItemsChanged;
            if (newValue is INotifyCollectionChanged newItems)
                newItems.CollectionChanged += dots.OnItemsChanged;
            dots.Redraw();
        }

        private static void OnDotsChanged(BindableObject bindable, object oldValue, object newValue) =>
            ((CarouselDotsGenerator)bindable).Redraw();

        private void OnItemsChanged(object sender, NotifyCollectionChangedEventArgs e) => Redraw();

        private void Redraw()
        {
            // Children are cleared first, so a null source leaves the row empty.
            Children.Clear();
            if (ItemsSource == null)
                return;
            int i = 0;
            // Only the number of items matters: three items with CurrentPage 1 give opacities 0.3,
            // 1 and 0.3.
            foreach (var _ in ItemsSource)
            {
                Children.Add(new BoxView
                {
                    WidthRequest = 8,
                    HeightRequest = 8,
                    Color = DotColor,
                    Opacity = i == CurrentPage ? 1 : 0.3,
                });
                i++;
            }
        }
    }
}
