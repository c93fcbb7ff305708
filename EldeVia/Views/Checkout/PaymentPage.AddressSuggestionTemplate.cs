/*
 * Builds in code the visual tree for one address-suggestion row: a horizontal stack holding a grid
 * with a location icon beside a main and a secondary text line, followed by a faint separator
 * line. Its colour, texts and tap command are bound to the row's binding context, so one template
 * serves each suggestion. The separator's style comes from FindStyle, which searches the elements
 * in parentValues first and falls back to application resources.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace EldeVia.Views.Checkout
{
    public partial class PaymentPage : ContentPage
    {
        private sealed partial class AddressSuggestionTemplate
        {
            /// <summary>
            /// Elements searched, in array order, for a matching style resource; when null, lookup
            /// goes straight to application resources.
            /// </summary>
            internal object[] parentValues;
            internal object LoadDataTemplate()
            {
                var rootLayout = new StackLayout
                {
                    Orientation = StackOrientation.Horizontal
                };
                rootLayout.SetBinding(VisualElement.BackgroundColorProperty, new Binding("BkCellColor"));

                var tapGestureRecognizer = new TapGestureRecognizer();
                // The command comes from the context's SelectedItem property, and the "."
                // parameter binding passes the context itself, so the handler receives the tapped
                // suggestion.
                tapGestureRecognizer.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("SelectedItem"));
                tapGestureRecognizer.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("."));
                rootLayout.GestureRecognizers.Add(tapGestureRecognizer);

                var grid = new Grid
                {
                    Padding = new Thickness(15.0),
                    RowSpacing = 2.0,
                    ColumnSpacing = 15.0
                };
                // Two auto-height rows hold the two text lines; the auto column fits the icon, and
                // the star column takes the remaining width so long text truncates instead of
                // overflowing.
                grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1.0, GridUnitType.Star) });

                var image = new Image
                {
                    Source = "ic_location",
                    HeightRequest = 20.0,
                    WidthRequest = 20.0,
                    VerticalOptions = LayoutOptions.Start
                };
                Grid.SetRow(image, 0);
                Grid.SetColumn(image, 0);
                // Spanning both rows keeps the icon beside both text lines, pinned to the top by
                // VerticalOptions Start.
                Grid.SetRowSpan(image, 2);
                grid.Children.Add(image);

                var mainTextLabel = new Label
                {
                    LineBreakMode = LineBreakMode.TailTruncation,
                    TextColor = Color.Black
                };
                mainTextLabel.SetBinding(Label.TextProperty, new Binding("StructuredFormatting.MainText"));
                Grid.SetRow(mainTextLabel, 0);
                Grid.SetColumn(mainTextLabel, 1);
                grid.Children.Add(mainTextLabel);

                var secondaryTextLabel = new Label
                {
                    LineBreakMode = LineBreakMode.TailTruncation,
                    TextColor = Color.Gray
                };
                secondaryTextLabel.SetBinding(Label.TextProperty, new Binding("StructuredFormatting.SecondaryText"));
                Grid.SetRow(secondaryTextLabel, 1);
                Grid.SetColumn(secondaryTextLabel, 1);
                grid.Children.Add(secondaryTextLabel);

                rootLayout.Children.Add(grid);

                var separatorLayout = new StackLayout();
                var separator = new BoxView
                {
                    Margin = new Thickness(0.0),
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.CenterAndExpand,
                    HeightRequest = 1.0,
                    Opacity = 0.2
                };
                // Values set directly on the BoxView above take precedence over setters for the
                // same properties in this style.
                separator.Style = FindStyle("SeparatorBoxViewStyle");
                separatorLayout.Children.Add(separator);
                rootLayout.Children.Add(separatorLayout);
                return rootLayout;
            }

            private Style FindStyle(string key)
            {
                if (parentValues != null)
                {
                    foreach (object parent in parentValues)
                    {
                        // The first element whose resources contain the key wins; entries that are
                        // not VisualElements, or that have no resources, are skipped.
                        if (parent is VisualElement element && element.Resources != null && element.Resources.TryGetValue(key, out object value))
                        {
                            // Throws InvalidCastException if the resource under this key is not a
                            // Style.
                            return (Style)value;
                        }
                    }
                }
                // The application dictionary's indexer throws KeyNotFoundException when the key is
                // absent there too.
                return (Style)Application.Current.Resources[key];
            }
        }
    }
}
