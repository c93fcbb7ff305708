/*
 * Builds two item views for the details page in code: a zoomable image bound to the whole item,
 * and a related-item row with a colored square, a name label and a tap that runs a command.
 * FindStyle resolves a style key for the row's label.
 */
using FFImageLoading.Forms;
using EldeVia.Components.Zoom;
using Xamarin.Forms;

namespace EldeVia.Views
{
    public partial class ItemDetailsPage
    {
        private View LoadImageTemplate()
        {
            var image = new CachedImage
            {
                WidthRequest = 180,
                HeightRequest = 180,
                DownsampleToViewSize = true,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                Aspect = Aspect.AspectFit
            };
            // The "." path binds to the binding context itself, so each item must be usable as an
            // image source.
            image.SetBinding(CachedImage.SourceProperty, ".");

            // The container, not the bare image, is returned so pinch gestures can scale the
            // image.
            return new PinchToZoomContainer
            {
                Content = image
            };
        }

        private View LoadRelatedItemTemplate()
        {
            var grid = new Grid
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand
            };
            // The fixed 18-unit column fits the 18x18 marker, and the star column gives the label
            // all remaining width in the single 20-unit row.
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(18) });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(20) });

            var marker = new BoxView
            {
                BackgroundColor = Color.FromRgb(134, 13, 14),
                HeightRequest = 18,
                WidthRequest = 18,
                VerticalOptions = LayoutOptions.Center
            };
            Grid.SetRow(marker, 0);
            Grid.SetColumn(marker, 0);
            grid.Children.Add(marker);

            var label = new Label
            {
                HorizontalTextAlignment = TextAlignment.Start,
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.Center,
                VerticalTextAlignment = TextAlignment.Center,
                Style = FindStyle("PrimaryTextColorLabelStyle"),
                FontSize = 16
            };
            label.SetBinding(Label.TextProperty, "Name");
            Grid.SetRow(label, 0);
            Grid.SetColumn(label, 1);
            grid.Children.Add(label);

            var tap = new TapGestureRecognizer();
            // Both paths resolve against the row's binding context, so the item must expose
            // ItemSelectedCommand, and the item itself is passed as the parameter.
            tap.SetBinding(TapGestureRecognizer.CommandProperty, "ItemSelectedCommand");
            tap.SetBinding(TapGestureRecognizer.CommandParameterProperty, ".");
            grid.GestureRecognizers.Add(tap);

            return grid;
        }

        private Style FindStyle(string key)
        {
            object value;
            // Page resources win over application resources. If the page holds the key with a
            // non-Style value, the result is null and the application lookup is skipped.
            if (Resources != null && Resources.TryGetValue(key, out value))
            {
                return value as Style;
            }

            if (Application.Current?.Resources != null && Application.Current.Resources.TryGetValue(key, out value))
            {
                return value as Style;
            }

            return null;
        }
    }
}
