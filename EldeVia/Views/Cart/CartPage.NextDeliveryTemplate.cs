/*
 * Builds in code the row view for one next-delivery cart item: a five-column grid holding a
 * quantity picker and entry, the product image, the name and inventory message, a frequency
 * button, and the price labels. Each control binds by property name to the row's binding context.
 * The nested template keeps a reference to the owning CartPage in root. That page supplies the
 * focus handlers and is the first place FindResource looks for styles and converters before it
 * falls back to application resources. When the picker's selection is "More", the picker hides
 * itself and the typed-quantity entry appears in its place.
 */
#pragma warning disable 1591

namespace EldeVia.Views.Cart {
    using System;
    using System.Collections.Generic;
    using FFImageLoading.Forms;
    using EldeVia.Components.Behaviors;
    using EldeVia.Components.PelteDex;
    using EldeVia.ValueConverters;
    using Xamarin.Forms;
    
    
    public partial class CartPage : ContentPage {
        
        private sealed partial class NextDeliveryItemTemplate {
            /// <summary>
            /// Owning page: its Qty_Focused and Qty_Unfocused handlers are subscribed during
            /// LoadDataTemplate, so it must be assigned before that call. FindResource alone
            /// tolerates it being null by skipping to application resources.
            /// </summary>
            internal CartPage root;

            /// <summary>
            /// Each call creates a fresh control tree and a fresh name scope, so every row gets its
            /// own "qty" and "qtyEntry" names without clashing with other rows. The result is an
            /// outer StackLayout holding a single grid.
            /// </summary>
            internal object LoadDataTemplate() {
                StackLayout rowLayout = new StackLayout();
                Grid grid = new Grid();
                Xamarin.Forms.Internals.INameScope nameScope = new Xamarin.Forms.Internals.NameScope();
                // Names registered below resolve inside this row only, because the scope is
                // attached to the returned root element.
                Xamarin.Forms.Internals.NameScope.SetNameScope(rowLayout, nameScope);

                grid.HorizontalOptions = LayoutOptions.Fill;
                grid.VerticalOptions = LayoutOptions.Fill;
                grid.Margin = new Thickness(5);
                grid.ColumnSpacing = 0;
                grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
                // Columns from left: quantity 55, image 50, details take the remaining star width,
                // frequency sizes to its button, and price takes 69. The three fixed columns use
                // 174 units, and the details column gets what is left after those and the Auto
                // column.
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(55) });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(50) });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(69) });

                BoxView background = new BoxView();
                Grid.SetRow(background, 0);
                Grid.SetColumn(background, 0);
                // Spanning all five columns puts a single colour band behind the whole row, and
                // adding it first keeps it beneath the later children.
                Grid.SetColumnSpan(background, 5);
                background.SetBinding(BoxView.ColorProperty, new Binding("BkColor", BindingMode.TwoWay));
                grid.Children.Add(background);

                StackLayout qtyLayout = new StackLayout();
                qtyLayout.Orientation = StackOrientation.Horizontal;
                Grid.SetRow(qtyLayout, 0);
                Grid.SetColumn(qtyLayout, 0);
                qtyLayout.WidthRequest = 50;
                qtyLayout.HorizontalOptions = LayoutOptions.StartAndExpand;
                qtyLayout.VerticalOptions = LayoutOptions.CenterAndExpand;
                // Thickness(5, 10) gives 5 units left and right and 10 top and bottom.
                qtyLayout.Padding = new Thickness(5, 10);
                qtyLayout.SetBinding(VisualElement.BackgroundColorProperty, new Binding("BkColor"));
                AutomationProperties.SetIsInAccessibleTree(qtyLayout, true);
                // With SelectedQtyTitle "3", screen readers announce "Quantity: 3".
                qtyLayout.SetBinding(AutomationProperties.NameProperty, new Binding("SelectedQtyTitle", stringFormat: "Quantity: {0}"));
                AutomationProperties.SetHelpText(qtyLayout, "Double tap to change quantity, picker will open, select open picker");

                EldeVia.Components.PRINORAPicker.PRINORAPicker qtyPicker = new EldeVia.Components.PRINORAPicker.PRINORAPicker();
                nameScope.RegisterName("qty", qtyPicker);
                // The registered name is copied into StyleId only when nothing has set one
                // already.
                if (qtyPicker.StyleId == null) {
                    qtyPicker.StyleId = "qty";
                }
                qtyPicker.Unfocused += root.Qty_Unfocused;
                qtyPicker.Focused += root.Qty_Focused;
                qtyPicker.SetBinding(EldeVia.Components.PRINORAPicker.PRINORAPicker.DoneCommandProperty, new Binding("QtyChangedCommand"));
                // The "." binding passes the row's item itself as the command parameter, so
                // QtyChangedCommand knows which item changed.
                qtyPicker.SetBinding(EldeVia.Components.PRINORAPicker.PRINORAPicker.DoneCommandParameterProperty, new Binding("."));
                // The picker is enabled only while CustomerOrderIsLocked is false. FindResource
                // throws KeyNotFoundException if neither the page nor the application defines
                // InverseBooleanConverter.
                qtyPicker.SetBinding(VisualElement.IsEnabledProperty, new Binding("CustomerOrderIsLocked", converter: (IValueConverter)FindResource("InverseBooleanConverter")));
                qtyPicker.WidthRequest = 50;
                qtyPicker.HorizontalOptions = LayoutOptions.Center;
                qtyPicker.Style = (Style)FindResource("PrimaryTextColorPickerStyle");
                qtyPicker.SetBinding(Picker.ItemsSourceProperty, new Binding("AllowedQty"));
                // Two-way, so a choice in the picker is written back to the item's Qty.
                qtyPicker.SetBinding(Picker.SelectedItemProperty, new Binding("Qty", BindingMode.TwoWay));
                qtyPicker.SetBinding(Picker.TitleProperty, new Binding("SelectedQtyTitle"));
                // This explicit value is what the "More" trigger restores when the selection moves
                // away from "More".
                qtyPicker.IsVisible = true;
                qtyPicker.HeightRequest = QtyRowHeight();
                Trigger moreSelectedTrigger = new Trigger(typeof(Picker));
                moreSelectedTrigger.Property = Picker.SelectedItemProperty;
                // When SelectedItem equals "More", the setter hides the picker. That change in
                // IsVisible is what the entry's data trigger watches.
                moreSelectedTrigger.Value = "More";
                moreSelectedTrigger.Setters.Add(new Setter { Property = VisualElement.IsVisibleProperty, Value = false });
                qtyPicker.Triggers.Add(moreSelectedTrigger);
                qtyLayout.Children.Add(qtyPicker);

                ExtendedEntry qtyEntry = new ExtendedEntry();
                nameScope.RegisterName("qtyEntry", qtyEntry);
                if (qtyEntry.StyleId == null) {
                    qtyEntry.StyleId = "qtyEntry";
                }
                // Hidden by default; the data trigger below makes it visible only while the picker
                // is hidden, so exactly one of the two shows at a time.
                qtyEntry.IsVisible = false;
                qtyEntry.WidthRequest = 50;
                // Typed text goes back to the item's TypedQty through the two-way binding.
                qtyEntry.SetBinding(Entry.TextProperty, new Binding("TypedQty", BindingMode.TwoWay));
                qtyEntry.HorizontalTextAlignment = TextAlignment.Center;
                qtyEntry.Placeholder = "Qty";
                qtyEntry.Keyboard = Keyboard.Numeric;
                qtyEntry.IsPlatformEnabled = true;
                qtyEntry.PlaceholderColor = Color.FromRgb(186, 186, 186);
                // Only Focused is wired here, unlike the picker, which also reports Unfocused to
                // the page.
                qtyEntry.Focused += root.Qty_Focused;
                qtyEntry.Style = (Style)FindResource("PrimaryTextColorEntryStyle");
                qtyEntry.SetBinding(VisualElement.IsEnabledProperty, new Binding("CustomerOrderIsLocked", converter: (IValueConverter)FindResource("InverseBooleanConverter")));
                // DoneTypingCommand receives the row's item as its parameter, mirroring the
                // picker's QtyChangedCommand.
                qtyEntry.SetBinding(ExtendedEntry.DoneCommandProperty, new Binding("DoneTypingCommand"));
                qtyEntry.SetBinding(ExtendedEntry.DoneCommandParameterProperty, new Binding("."));
                qtyEntry.FontSize = 16;
                qtyEntry.HeightRequest = QtyRowHeight();
                // The mask string of five characters is handed to MaskedBehavior, whose own code
                // decides how it shapes the typed text.
                qtyEntry.Behaviors.Add(new MaskedBehavior { Mask = "xxxxx" });
                DataTrigger pickerHiddenTrigger = new DataTrigger(typeof(Entry));
                // Its source is the picker control itself rather than the binding context, so the
                // entry reacts directly to the "More" trigger.
                pickerHiddenTrigger.Binding = new Binding("IsVisible", source: qtyPicker);
                pickerHiddenTrigger.Value = false;
                pickerHiddenTrigger.Setters.Add(new Setter { Property = VisualElement.IsVisibleProperty, Value = true });
                qtyEntry.Triggers.Add(pickerHiddenTrigger);
                qtyLayout.Children.Add(qtyEntry);
                grid.Children.Add(qtyLayout);

                StackLayout imageLayout = new StackLayout();
                Grid.SetRow(imageLayout, 0);
                Grid.SetColumn(imageLayout, 1);
                imageLayout.HorizontalOptions = LayoutOptions.StartAndExpand;
                imageLayout.VerticalOptions = LayoutOptions.CenterAndExpand;
                imageLayout.Padding = new Thickness(5, 0);
                imageLayout.SetBinding(VisualElement.BackgroundColorProperty, new Binding("BkColor"));
                AutomationProperties.SetIsInAccessibleTree(imageLayout, true);
                // Screen readers announce the product name for the image cell, since the image
                // itself carries no name.
                imageLayout.SetBinding(AutomationProperties.NameProperty, new Binding("Name"));

                CachedImage productImage = new CachedImage();
                productImage.SetBinding(CachedImage.SourceProperty, new Binding("ImgUrl80"));
                productImage.Aspect = Aspect.AspectFit;
                // Decoding at the 50 by 50 view size keeps image memory small, whatever the size
                // of the image behind ImgUrl80.
                productImage.DownsampleToViewSize = true;
                productImage.HeightRequest = 50;
                productImage.WidthRequest = 50;
                productImage.HorizontalOptions = LayoutOptions.CenterAndExpand;
                productImage.VerticalOptions = LayoutOptions.CenterAndExpand;
                imageLayout.Children.Add(productImage);
                grid.Children.Add(imageLayout);

                StackLayout detailsLayout = new StackLayout();
                detailsLayout.VerticalOptions = LayoutOptions.FillAndExpand;
                detailsLayout.HorizontalOptions = LayoutOptions.FillAndExpand;
                Grid.SetRow(detailsLayout, 0);
                Grid.SetColumn(detailsLayout, 2);
                // ColSpan overrides the default span of 1. For example, a value of 2 lets the
                // details stretch across the frequency column too.
                detailsLayout.SetBinding(Grid.ColumnSpanProperty, new Binding("ColSpan"));
                AutomationProperties.SetIsInAccessibleTree(detailsLayout, true);
                detailsLayout.SetBinding(AutomationProperties.NameProperty, new Binding("AutomationText"));
                AutomationProperties.SetHelpText(detailsLayout, "Double Tap to navigate to item details or change quantity with the picker on the left");
                TapGestureRecognizer detailsTap = new TapGestureRecognizer();
                // Tapping the details area runs SelectedCommand with the row's item; the price
                // area below is wired the same way.
                detailsTap.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("SelectedCommand"));
                detailsTap.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("."));
                detailsLayout.GestureRecognizers.Add(detailsTap);

                StackLayout nameLayout = new StackLayout();
                nameLayout.VerticalOptions = LayoutOptions.CenterAndExpand;
                nameLayout.HorizontalOptions = LayoutOptions.StartAndExpand;
                Label nameLabel = new Label();
                nameLabel.SetBinding(Label.TextProperty, new Binding("Name"));
                nameLabel.FontAttributes = FontAttributes.Bold;
                nameLabel.Style = (Style)FindResource("PrimaryTextColorLabelStyle");
                nameLabel.HorizontalTextAlignment = TextAlignment.Start;
                nameLabel.HorizontalOptions = LayoutOptions.StartAndExpand;
                nameLabel.VerticalOptions = LayoutOptions.CenterAndExpand;
                nameLabel.VerticalTextAlignment = TextAlignment.Center;
                nameLabel.FontSize = 14;
                nameLayout.Children.Add(nameLabel);
                detailsLayout.Children.Add(nameLayout);

                StackLayout inventoryLayout = new StackLayout();
                inventoryLayout.VerticalOptions = LayoutOptions.CenterAndExpand;
                inventoryLayout.HorizontalOptions = LayoutOptions.StartAndExpand;
                // The red inventory message takes space only while ShowInventoryStatusMsg is true.
                inventoryLayout.SetBinding(VisualElement.IsVisibleProperty, new Binding("ShowInventoryStatusMsg"));
                Label inventoryLabel = new Label();
                inventoryLabel.SetBinding(Label.TextProperty, new Binding("InventoryStatusMsg"));
                inventoryLabel.FontAttributes = FontAttributes.Bold;
                inventoryLabel.TextColor = Color.Red;
                inventoryLabel.HorizontalTextAlignment = TextAlignment.Start;
                inventoryLabel.HorizontalOptions = LayoutOptions.Start;
                inventoryLabel.FontSize = 12;
                inventoryLayout.Children.Add(inventoryLabel);
                detailsLayout.Children.Add(inventoryLayout);
                grid.Children.Add(detailsLayout);

                StackLayout frequencyLayout = new StackLayout();
                Grid.SetRow(frequencyLayout, 0);
                Grid.SetColumn(frequencyLayout, 3);
                frequencyLayout.HorizontalOptions = LayoutOptions.CenterAndExpand;
                frequencyLayout.VerticalOptions = LayoutOptions.CenterAndExpand;
                frequencyLayout.Padding = new Thickness(5, 10);
                // When ShowFreq is false the whole frequency block is hidden, not just disabled.
                frequencyLayout.SetBinding(VisualElement.IsVisibleProperty, new Binding("ShowFreq"));

                Button frequencyButton = new Button();
                frequencyButton.HorizontalOptions = LayoutOptions.EndAndExpand;
                frequencyButton.SetBinding(Button.TextProperty, new Binding("Frequency"));
                frequencyButton.VerticalOptions = LayoutOptions.CenterAndExpand;
                frequencyButton.Style = (Style)FindResource("ButtonStyle");
                frequencyButton.FontAttributes = FontAttributes.Bold;
                // Focusing the button is reported through the same page handler as the quantity
                // controls.
                frequencyButton.Focused += root.Qty_Focused;
                frequencyButton.FontSize = 11;
                frequencyButton.WidthRequest = 60;
                frequencyButton.SetBinding(Button.CommandProperty, new Binding("FrequencyChangedCommand"));
                // FrequencyChangedCommand also receives the row's item as its parameter.
                frequencyButton.SetBinding(Button.CommandParameterProperty, new Binding("."));
                frequencyButton.BorderColor = Color.FromRgb(232, 232, 233);
                frequencyButton.BorderWidth = 1;
                // Matching the picker and entry heights keeps the controls aligned across the row.
                frequencyButton.HeightRequest = QtyRowHeight();
                frequencyLayout.Children.Add(frequencyButton);
                grid.Children.Add(frequencyLayout);

                StackLayout priceLayout = new StackLayout();
                priceLayout.Spacing = 0;
                priceLayout.HorizontalOptions = LayoutOptions.EndAndExpand;
                priceLayout.VerticalOptions = LayoutOptions.CenterAndExpand;
                Grid.SetRow(priceLayout, 0);
                Grid.SetColumn(priceLayout, 4);
                priceLayout.Padding = new Thickness(0, 0, 5, 0);
                InverseBooleanConverter inverseBooleanConverter = new InverseBooleanConverter();
                // The instance is stored in this layout's resources, but FindResource never
                // searches here; the price labels below use the local variable directly.
                priceLayout.Resources.Add("InverseBooleanConverter", inverseBooleanConverter);
                TapGestureRecognizer priceTap = new TapGestureRecognizer();
                priceTap.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("SelectedCommand"));
                priceTap.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("."));
                priceLayout.GestureRecognizers.Add(priceTap);

                Label fullPriceLabel = new Label();
                fullPriceLabel.SetBinding(Label.TextProperty, new Binding("FullPriceWithDollarSign"));
                fullPriceLabel.HorizontalTextAlignment = TextAlignment.End;
                fullPriceLabel.VerticalTextAlignment = TextAlignment.Center;
                fullPriceLabel.FontSize = 14;
                fullPriceLabel.FontAttributes = FontAttributes.Bold;
                fullPriceLabel.Style = (Style)FindResource("PrimaryTextColorLabelStyle");
                // Shown only when ShowDiscountedSubTotal is false, so an undiscounted row shows a
                // single plain price.
                fullPriceLabel.SetBinding(VisualElement.IsVisibleProperty, new Binding("ShowDiscountedSubTotal", converter: inverseBooleanConverter));
                priceLayout.Children.Add(fullPriceLabel);

                Label struckPriceLabel = new Label();
                struckPriceLabel.SetBinding(Label.TextProperty, new Binding("FullPriceWithDollarSign"));
                struckPriceLabel.HorizontalTextAlignment = TextAlignment.End;
                // With Spacing 0, bottom alignment here and top alignment on the next label pull
                // the struck and discounted prices together as one block.
                struckPriceLabel.VerticalTextAlignment = TextAlignment.End;
                struckPriceLabel.FontSize = 14;
                struckPriceLabel.FontAttributes = FontAttributes.Bold;
                struckPriceLabel.TextDecorations = TextDecorations.Strikethrough;
                struckPriceLabel.Style = (Style)FindResource("PrimaryTextColorLabelStyle");
                // Visible together with the discounted label whenever ShowDiscountedSubTotal is
                // true, showing the full price struck through above the lower one.
                struckPriceLabel.SetBinding(VisualElement.IsVisibleProperty, new Binding("ShowDiscountedSubTotal"));
                priceLayout.Children.Add(struckPriceLabel);

                Label discountedPriceLabel = new Label();
                discountedPriceLabel.SetBinding(Label.TextProperty, new Binding("PriceWithDollarSign"));
                discountedPriceLabel.HorizontalTextAlignment = TextAlignment.End;
                discountedPriceLabel.VerticalTextAlignment = TextAlignment.Start;
                discountedPriceLabel.FontSize = 14;
                discountedPriceLabel.FontAttributes = FontAttributes.Bold;
                // The resource is cast to Color, so a primeColor entry of any other type throws
                // InvalidCastException here.
                discountedPriceLabel.TextColor = (Color)FindResource("primeColor");
                discountedPriceLabel.SetBinding(VisualElement.IsVisibleProperty, new Binding("ShowDiscountedSubTotal"));
                priceLayout.Children.Add(discountedPriceLabel);
                grid.Children.Add(priceLayout);

                rowLayout.Children.Add(grid);
                return rowLayout;
            }

            /// <summary>
            /// Builds a new OnPlatform value each call and converts it implicitly to a double for
            /// the running platform: 40 on iOS and 45 on Android. Any other platform gets the unset
            /// Default, which is 0 for a double.
            /// </summary>
            private static double QtyRowHeight() {
                OnPlatform<double> height = new OnPlatform<double>();
                height.Platforms.Add(new On { Platform = new List<string> { "iOS" }, Value = 40d });
                height.Platforms.Add(new On { Platform = new List<string> { "Android" }, Value = 45d });
                return height;
            }

            /// <summary>
            /// Looks in the owning page's resources first, then the application's, so a page-level
            /// key with the same name wins. A key found in neither throws KeyNotFoundException
            /// naming the key. Callers then cast the result, so a wrong value type surfaces there
            /// as an InvalidCastException.
            /// </summary>
            private object FindResource(string key) {
                object value;
                if (root != null && root.Resources.TryGetValue(key, out value)) {
                    return value;
                }
                if (Application.Current != null && Application.Current.Resources != null && Application.Current.Resources.TryGetValue(key, out value)) {
                    return value;
                }
                throw new KeyNotFoundException("StaticResource not found for key " + key);
            }
        }
    }
}
#pragma warning restore 1591
