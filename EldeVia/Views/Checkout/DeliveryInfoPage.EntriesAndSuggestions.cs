/*
 * Handles focus events on the zip and phone entries and builds the row template for address
 * suggestions. The focus handlers reset each entry's text color from the application resource
 * "primaryTextColor". Leaving the second phone blank clears its type field. The template factory
 * builds a fresh cell per item and binds its color, tap command and texts to that item's
 * properties.
 */
using EldeVia.Components;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace EldeVia.Views.Checkout
{
    public partial class DeliveryInfoPage : ContentPage
    {
        private void OnZipEntryFocused(object sender, FocusEventArgs e)
        {
            // The cast throws if the key is missing or holds a value that is not a Color.
            ZipEntry.TextColor = (Color)Application.Current.Resources["primaryTextColor"];
        }

        private void OnPhone1EntryFocused(object sender, FocusEventArgs e)
        {
            Phone1Entry.TextColor = (Color)Application.Current.Resources["primaryTextColor"];
        }

        private void OnPhone2EntryFocused(object sender, FocusEventArgs e)
        {
            Phone2Entry.TextColor = (Color)Application.Current.Resources["primaryTextColor"];
        }

        private void OnPhone2EntryUnfocused(object sender, FocusEventArgs e)
        {
            // Whitespace-only text also counts as blank here.
            if (string.IsNullOrWhiteSpace(Phone2Entry.Text))
            {
                Phone2TypeEntry.PlaceholderColor = Color.FromHex("#bababa");
                // Clearing the text lets the placeholder show, in the grey set just above.
                Phone2TypeEntry.Text = string.Empty;
            }
        }

        private DataTemplate CreateAddressSuggestionTemplate()
        {
            return new DataTemplate(() =>
            {
                var root = new StackLayout { Orientation = StackOrientation.Vertical };
                root.SetBinding(VisualElement.BackgroundColorProperty, "BkCellColor");

                var tap = new TapGestureRecognizer();
                // The command comes from the item's own SelectedItem property, and "." passes the
                // whole item as the parameter, so each row invokes that command with itself.
                tap.SetBinding(TapGestureRecognizer.CommandProperty, "SelectedItem");
                tap.SetBinding(TapGestureRecognizer.CommandParameterProperty, ".");
                root.GestureRecognizers.Add(tap);

                var grid = new Grid
                {
                    Padding = new Thickness(15),
                    RowSpacing = 2,
                    ColumnSpacing = 15
                };
                grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
                // The auto column sizes to the icon, and the star column gives the remaining width
                // to the text.
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });

                var icon = new Image
                {
                    Source = "ic_location",
                    HeightRequest = 20,
                    WidthRequest = 20,
                    VerticalOptions = LayoutOptions.Start
                };
                Grid.SetRow(icon, 0);
                Grid.SetColumn(icon, 0);
                // Spanning both rows keeps the icon beside both text lines, top-aligned by
                // VerticalOptions.Start.
                Grid.SetRowSpan(icon, 2);
                grid.Children.Add(icon);

                var mainText = new Label
                {
                    LineBreakMode = LineBreakMode.MiddleTruncation,
                    TextColor = Color.Black
                };
                // This binding path reads MainText from a nested StructuredFormatting object on
                // each item.
                mainText.SetBinding(Label.TextProperty, "StructuredFormatting.MainText");
                Grid.SetRow(mainText, 0);
                Grid.SetColumn(mainText, 1);
                grid.Children.Add(mainText);

                var secondaryText = new Label
                {
                    LineBreakMode = LineBreakMode.MiddleTruncation,
                    TextColor = Color.Gray
                };
                secondaryText.SetBinding(Label.TextProperty, "StructuredFormatting.SecondaryText");
                Grid.SetRow(secondaryText, 1);
                Grid.SetColumn(secondaryText, 1);
                grid.Children.Add(secondaryText);

                root.Children.Add(grid);

                object separatorStyle;
                // The page's own resources are checked first. Otherwise the application resource
                // is used, and its indexer throws if the key is absent there too.
                if (!Resources.TryGetValue("SeparatorBoxViewStyle", out separatorStyle))
                {
                    separatorStyle = Application.Current.Resources["SeparatorBoxViewStyle"];
                }

                var separator = new BoxView
                {
                    Margin = new Thickness(0),
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.CenterAndExpand,
                    HeightRequest = 1,
                    Opacity = 0.2,
                    Style = (Style)separatorStyle
                };

                var separatorLayout = new StackLayout();
                separatorLayout.Children.Add(separator);
                // The separator's wrapper is added after the grid, so it draws below both text
                // lines.
                root.Children.Add(separatorLayout);

                return root;
            });
        }
    }
}
