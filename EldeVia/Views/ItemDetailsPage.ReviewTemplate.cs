/*
 * Builds one review row in code as a three-row grid. The top row holds a centred bold title across
 * the full width. The middle row puts a star rating beside a right-aligned date. The review text
 * fills the bottom row across all columns. Each child binds to a property of the row's inherited
 * binding context (Title, Rating, RatingTxt, Date, Text), so the grid shows data only once a
 * context is set. Styles are looked up by key in the application resources, and a missing key
 * gives a null style rather than an error.
 */
using EldeVia.Components.Rating;
using Xamarin.Forms;

namespace EldeVia.Views
{
    public partial class ItemDetailsPage : ContentPage
    {
        private sealed class ReviewItemTemplate
        {
            internal object LoadDataTemplate()
            {
                // Column 0 is fixed at 160 units for the stars, and the two star-sized columns
                // split the remaining width equally. The rows are 30 and 34 units, and the last
                // row gets whatever height is left.
                var grid = new Grid() {
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    Padding = new Thickness(0, 10),
                    Style = GetStyle("GridSecondaryStyle"),
                    ColumnDefinitions =
                    {
                        new ColumnDefinition { Width = (GridLength)new GridLengthTypeConverter().ConvertFromInvariantString("160") },
                        new ColumnDefinition { Width = (GridLength)new GridLengthTypeConverter().ConvertFromInvariantString("*") },
                        new ColumnDefinition { Width = (GridLength)new GridLengthTypeConverter().ConvertFromInvariantString("*") },
                    },
                    RowDefinitions =
                    {
                        new RowDefinition { Height = (GridLength)new GridLengthTypeConverter().ConvertFromInvariantString("30") },
                        new RowDefinition { Height = (GridLength)new GridLengthTypeConverter().ConvertFromInvariantString("34") },
                        new RowDefinition { Height = (GridLength)new GridLengthTypeConverter().ConvertFromInvariantString("*") },
                    },
                };

                var titleLabel = new Label {
                    Style = GetStyle("PrimaryTextColorLabelStyle"),
                    FontSize = 18,
                    FontAttributes = FontAttributes.Bold,
                    HorizontalTextAlignment = TextAlignment.Center,
                    VerticalOptions = LayoutOptions.End,
                    HorizontalOptions = LayoutOptions.Center,
                };
                titleLabel.SetBinding(Label.TextProperty, "Title");
                Grid.SetRow(titleLabel, 0);
                // Spanning all three columns lets HorizontalOptions.Center centre the title across
                // the whole row, not just inside the 160-unit first column.
                Grid.SetColumnSpan(titleLabel, 3);
                grid.Children.Add(titleLabel);

                var rating = new StarRatingViewGry {
                    VerticalOptions = LayoutOptions.StartAndExpand,
                    HorizontalOptions = LayoutOptions.StartAndExpand,
                    Margin = new Thickness(5, 0, 0, 0),
                };
                rating.SetBinding(StarRatingViewGry.RatingProperty, "Rating");
                rating.SetValue(Grid.ColumnSpacingProperty, 0d);
                AutomationProperties.SetIsInAccessibleTree(rating, true);
                // With the view placed in the accessibility tree, screen readers read the bound
                // RatingTxt string instead of trying to describe the star graphics.
                rating.SetBinding(AutomationProperties.NameProperty, "RatingTxt");
                Grid.SetRow(rating, 1);
                Grid.SetColumn(rating, 0);
                grid.Children.Add(rating);

                var dateLabel = new Label {
                    Style = GetStyle("PrimaryTextColorLabelStyle"),
                    FontSize = 16,
                    FontAttributes = FontAttributes.Bold,
                    HorizontalOptions = LayoutOptions.EndAndExpand,
                    VerticalOptions = LayoutOptions.Center,
                    Margin = new Thickness(0, 0, 10, 0),
                };
                dateLabel.SetBinding(Label.TextProperty, "Date");
                // The date shares row 1 with the rating but takes columns 1 and 2. EndAndExpand
                // plus the 10-unit right margin pushes it against the right edge.
                Grid.SetColumn(dateLabel, 1);
                Grid.SetColumnSpan(dateLabel, 2);
                Grid.SetRow(dateLabel, 1);
                grid.Children.Add(dateLabel);

                var textLabel = new Label {
                    HorizontalTextAlignment = TextAlignment.Start,
                    HorizontalOptions = LayoutOptions.StartAndExpand,
                    TextColor = Color.FromHex("#FF909095"),
                    FontSize = 16,
                    Margin = new Thickness(10, 0, 10, 10),
                };
                textLabel.SetBinding(Label.TextProperty, "Text");
                // No Grid.SetColumn call is made, so the label starts at column 0 and spans all
                // three.
                Grid.SetColumnSpan(textLabel, 3);
                Grid.SetRow(textLabel, 2);
                grid.Children.Add(textLabel);

                return grid;
            }

            /// <summary>
            /// Returns null when there is no current application, no resource dictionary, no entry
            /// for the key, or an entry that is not a Style. A null style leaves the control's
            /// default look.
            /// </summary>
            static Style GetStyle(string key)
            {
                object value = null;
                // The boolean result of TryGetValue is ignored, since a miss already leaves value
                // null.
                Application.Current?.Resources?.TryGetValue(key, out value);
                return value as Style;
            }
        }
    }
}
