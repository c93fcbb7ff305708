/*
 * Builds the view for one order-history row as a grid with three equal columns, showing Type, Date
 * and AmountWithDollarSign, each bound by property path to the row's binding context. Every label
 * gets its style from FindStyle, which searches the elements in parentValues before falling back
 * to application resources, so parentValues must be set before LoadDataTemplate runs for
 * page-level styles to apply. A data trigger turns the Type label red when Type equals Invoice.
 */
using Xamarin.Forms;

namespace EldeVia.Views.Account
{
    public partial class OrderHistoryPage : ContentPage
    {
        private sealed partial class OrderItemTemplate
        {
            /// <summary>
            /// FindStyle scans this in array order, skipping entries that are null or not
            /// VisualElements; if the array is null, only application resources are searched.
            /// </summary>
            internal object[] parentValues;

            /// <summary>
            /// Creates a new Grid on each call, so every row gets its own labels and bindings
            /// instead of sharing one view.
            /// </summary>
            internal object LoadDataTemplate()
            {
                Grid grid = new Grid
                {
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.StartAndExpand,
                    Padding = new Thickness(20.0, 10.0)
                };
                // All three cells share this one row, which has a fixed height of 20 units.
                grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(20.0) });
                // Three star columns of weight 1 split the width equally: a 360-wide row minus 20
                // padding on each side leaves 320, so each column is about 106.7 units.
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1.0, GridUnitType.Star) });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1.0, GridUnitType.Star) });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1.0, GridUnitType.Star) });

                StackLayout stackLayout = new StackLayout
                {
                    HorizontalOptions = LayoutOptions.StartAndExpand,
                    VerticalOptions = LayoutOptions.CenterAndExpand
                };
                Grid.SetRow(stackLayout, 0);
                Grid.SetColumn(stackLayout, 0);
                Label label1 = new Label
                {
                    FontSize = 14.0,
                    HorizontalOptions = LayoutOptions.StartAndExpand,
                    VerticalOptions = LayoutOptions.CenterAndExpand,
                    HorizontalTextAlignment = TextAlignment.Start,
                    Style = FindStyle("PrimaryTextColorLabelStyle")
                };
                label1.SetBinding(Label.TextProperty, new Binding("Type"));
                // The trigger compares the bound Type with the string Invoice; while they match,
                // the red setter overrides the style's text color, and the color reverts once Type
                // holds anything else.
                DataTrigger invoiceTrigger = new DataTrigger(typeof(Label))
                {
                    Binding = new Binding("Type"),
                    Value = "Invoice"
                };
                invoiceTrigger.Setters.Add(new Setter
                {
                    Property = Label.TextColorProperty,
                    Value = Color.FromHex("#e56363")
                });
                label1.Triggers.Add(invoiceTrigger);
                stackLayout.Children.Add(label1);
                grid.Children.Add(stackLayout);

                StackLayout stackLayout1 = new StackLayout
                {
                    HorizontalOptions = LayoutOptions.StartAndExpand,
                    VerticalOptions = LayoutOptions.CenterAndExpand
                };
                Grid.SetRow(stackLayout1, 0);
                Grid.SetColumn(stackLayout1, 1);
                Label label2 = new Label
                {
                    FontSize = 14.0,
                    HorizontalOptions = LayoutOptions.StartAndExpand,
                    VerticalOptions = LayoutOptions.CenterAndExpand,
                    HorizontalTextAlignment = TextAlignment.Start,
                    Style = FindStyle("PrimaryTextColorLabelStyle")
                };
                label2.SetBinding(Label.TextProperty, new Binding("Date"));
                stackLayout1.Children.Add(label2);
                grid.Children.Add(stackLayout1);

                StackLayout stackLayout2 = new StackLayout
                {
                    HorizontalOptions = LayoutOptions.EndAndExpand,
                    VerticalOptions = LayoutOptions.CenterAndExpand
                };
                Grid.SetRow(stackLayout2, 0);
                Grid.SetColumn(stackLayout2, 2);
                // A WidthRequest of 100 makes this label slightly narrower than its one-third
                // column, and end alignment keeps the amount flush right.
                Label label3 = new Label
                {
                    FontSize = 14.0,
                    HorizontalOptions = LayoutOptions.EndAndExpand,
                    VerticalOptions = LayoutOptions.CenterAndExpand,
                    HorizontalTextAlignment = TextAlignment.End,
                    WidthRequest = 100.0,
                    Style = FindStyle("PrimaryTextColorLabelStyle")
                };
                label3.SetBinding(Label.TextProperty, new Binding("AmountWithDollarSign"));
                stackLayout2.Children.Add(label3);
                grid.Children.Add(stackLayout2);
                return grid;
            }

            /// <summary>
            /// Returns the first matching resource found among the parent elements; a value under
            /// the key that is not a Style throws InvalidCastException at the cast.
            /// </summary>
            private Style FindStyle(string key)
            {
                if (parentValues != null)
                {
                    foreach (object value in parentValues)
                    {
                        if (value is VisualElement element && element.Resources != null && element.Resources.TryGetValue(key, out object resource))
                            return (Style)resource;
                    }
                }
                // This fallback is reached when no parent element defines the key, so the key is
                // expected to exist in the application's resources.
                return (Style)Application.Current.Resources[key];
            }
        }
    }
}
