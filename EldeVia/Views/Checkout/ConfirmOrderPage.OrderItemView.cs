/*
 * Builds the row view for one order item on the confirm-order page entirely in code: a tappable
 * stack that wraps a four-column grid showing quantity, thumbnail, name and prices. No binding has
 * an explicit source, so every value resolves against whatever BindingContext the returned view
 * receives, normally the order item it displays. Styles and the price color are looked up by key
 * through FindResource. Two data triggers on HasDiscount choose between a single plain price and a
 * struck-through full price shown above the discounted price.
 */
using FFImageLoading.Forms;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace EldeVia.Views.Checkout
{
    public partial class ConfirmOrderPage : ContentPage
    {
        private View CreateOrderItemView()
        {
            var root = new StackLayout();
            var tapGesture = new TapGestureRecognizer();
            // The command is read from the bound item's SelectedCommand property, not from the
            // page, so each item supplies its own tap handler.
            tapGesture.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("SelectedCommand"));
            // The path "." passes the whole bound item as the command parameter, letting the
            // handler know which row was tapped.
            tapGesture.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("."));
            root.GestureRecognizers.Add(tapGesture);

            var grid = new Grid
            {
                HorizontalOptions = LayoutOptions.Fill,
                VerticalOptions = LayoutOptions.Fill,
                Margin = new Thickness(10, 5, 15, 5)
            };
            // A single star row lets each column stack fill the full row height so the vertical
            // centering options take effect.
            grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
            // Column widths are Auto for quantity, a fixed 50 for the image, star for the name,
            // and a fixed 100 for prices, so only the name column stretches or shrinks with the
            // screen width.
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(50) });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(100) });

            var qtyLayout = new StackLayout
            {
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand
            };
            var qtyLabel = new Label
            {
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                HorizontalTextAlignment = TextAlignment.Center,
                Style = (Style)FindResource("PrimaryTextColorLabelStyle"),
                FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
                WidthRequest = 40
            };
            qtyLabel.SetBinding(Label.TextProperty, new Binding("Qty"));
            qtyLayout.Children.Add(qtyLabel);
            Grid.SetRow(qtyLayout, 0);
            Grid.SetColumn(qtyLayout, 0);
            grid.Children.Add(qtyLayout);

            var imageLayout = new StackLayout
            {
                HorizontalOptions = LayoutOptions.StartAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand
            };
            var image = new CachedImage
            {
                Aspect = Aspect.AspectFit,
                DownsampleToViewSize = true,
                HeightRequest = 50,
                WidthRequest = 50,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                HorizontalOptions = LayoutOptions.CenterAndExpand
            };
            // The image source is bound to the item's ImgUrl80 property, and the image's
            // aspect-fit setting keeps the picture inside the 50x50 box.
            image.SetBinding(CachedImage.SourceProperty, new Binding("ImgUrl80"));
            imageLayout.Children.Add(image);
            Grid.SetRow(imageLayout, 0);
            Grid.SetColumn(imageLayout, 1);
            grid.Children.Add(imageLayout);

            var nameLayout = new StackLayout
            {
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.StartAndExpand
            };
            var nameLabel = new Label
            {
                FontAttributes = FontAttributes.Bold,
                Style = (Style)FindResource("PrimaryTextColorLabelStyle"),
                FontSize = 12
            };
            nameLabel.SetBinding(Label.TextProperty, new Binding("Name"));
            nameLayout.Children.Add(nameLabel);
            Grid.SetRow(nameLayout, 0);
            Grid.SetColumn(nameLayout, 2);
            grid.Children.Add(nameLayout);

            var priceColumn = new StackLayout
            {
                HorizontalOptions = LayoutOptions.EndAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                Orientation = StackOrientation.Vertical
            };
            var priceLayout = new StackLayout
            {
                Orientation = StackOrientation.Vertical,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };

            var fullPriceLabel = new Label
            {
                HorizontalOptions = LayoutOptions.EndAndExpand,
                HorizontalTextAlignment = TextAlignment.End,
                FontSize = 12,
                FontAttributes = FontAttributes.Bold,
                Style = (Style)FindResource("PrimaryTextColorLabelStyle")
            };
            fullPriceLabel.SetBinding(Label.TextProperty, new Binding("FullPriceWithDollarSign"));
            // When HasDiscount matches "True", the full price is drawn with a strikethrough to
            // show it has been replaced by the discounted price below it.
            var strikeTrigger = new DataTrigger(typeof(Label))
            {
                Binding = new Binding("HasDiscount"),
                Value = "True"
            };
            strikeTrigger.Setters.Add(new Setter { Property = Label.TextDecorationsProperty, Value = TextDecorations.Strikethrough });
            fullPriceLabel.Triggers.Add(strikeTrigger);
            priceLayout.Children.Add(fullPriceLabel);

            var priceLabel = new Label
            {
                HorizontalTextAlignment = TextAlignment.End,
                HorizontalOptions = LayoutOptions.EndAndExpand,
                VerticalOptions = LayoutOptions.End,
                FontSize = 12,
                TextColor = (Color)FindResource("primeColor"),
                FontAttributes = FontAttributes.Bold
            };
            priceLabel.SetBinding(Label.TextProperty, new Binding("PriceWithDollarSign"));
            // When HasDiscount matches "False", the discounted price label is hidden, so only the
            // full price remains visible and it carries no strike.
            var hideTrigger = new DataTrigger(typeof(Label))
            {
                Binding = new Binding("HasDiscount"),
                Value = "False"
            };
            // Hiding the label removes it from the vertical layout, so the full price alone fills
            // the price stack.
            hideTrigger.Setters.Add(new Setter { Property = VisualElement.IsVisibleProperty, Value = false });
            priceLabel.Triggers.Add(hideTrigger);
            priceLayout.Children.Add(priceLabel);
            priceColumn.Children.Add(priceLayout);

            // The frequency label sits beneath the price stack in the same right-hand column and
            // is capped at a requested width of 50.
            var frequencyLabel = new Label
            {
                HorizontalOptions = LayoutOptions.EndAndExpand,
                HorizontalTextAlignment = TextAlignment.End,
                FontSize = 12,
                Style = (Style)FindResource("PrimaryTextColorLabelStyle"),
                WidthRequest = 50
            };
            frequencyLabel.SetBinding(Label.TextProperty, new Binding("Frequency"));
            priceColumn.Children.Add(frequencyLabel);
            Grid.SetRow(priceColumn, 0);
            Grid.SetColumn(priceColumn, 3);
            grid.Children.Add(priceColumn);

            // The grid is placed inside root so that the tap recognizer attached to root applies
            // to the whole row.
            root.Children.Add(grid);
            return root;
        }
    }
}
