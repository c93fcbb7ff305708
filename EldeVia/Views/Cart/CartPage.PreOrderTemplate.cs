/*
 * Builds, in code, the view for one pre-order cart row: a six-column grid with a quantity picker
 * and a typed-quantity entry, a product image, the name with pre-order and inventory messages, and
 * a tappable delivery date, all bound to the row's binding context. CartItemTemplate keeps its
 * CartPage in root, which supplies the focus handlers and the first place to look for styles and
 * converters, so root has to be assigned before LoadDataTemplate runs. Each call to
 * LoadDataTemplate creates a new view tree and a new name scope, so no two rows share controls.
 * FindResource resolves resource keys against the page first and the application second.
 */
using System;
using System.Collections.Generic;

using Xamarin.Forms;
using Xamarin.Forms.Internals;

using FFImageLoading.Forms;

namespace EldeVia.Views.Cart
{
    public partial class CartPage : ContentPage
    {
        private sealed partial class CartItemTemplate
        {
            /// <summary>
            /// The owning page: LoadDataTemplate subscribes its Qty_Focused and Qty_Unfocused
            /// handlers, and FindResource reads its Resources, so a null root makes the first
            /// resource lookup throw.
            /// </summary>
            internal CartPage root;

            /// <summary>
            /// Returns a new StackLayout that wraps the row grid, with nothing cached between
            /// calls; every binding is path-based, so the row shows whatever item later becomes its
            /// binding context.
            /// </summary>
            internal object LoadDataTemplate()
            {
                var itemRoot = new StackLayout();
                // A new scope per call lets every row register the same names, "qty" and
                // "qtyEntry", without clashing with the names registered by other rows.
                INameScope nameScope = new NameScope();
                NameScope.SetNameScope(itemRoot, nameScope);

                // With ColumnSpacing 0, the fixed columns take 55+50+60+40+65 = 270 units and the
                // star column takes the rest. For example, a 360-unit-wide grid leaves 90 for
                // column 2, so the details area, which spans columns 2 to 4, gets 90+60+40 = 190.
                var grid = new Grid
                {
                    HorizontalOptions = LayoutOptions.Fill,
                    VerticalOptions = LayoutOptions.Fill,
                    Margin = new Thickness(0, 5),
                    ColumnSpacing = 0,
                    RowDefinitions =
                    {
                        new RowDefinition { Height = GridLength.Star }
                    },
                    ColumnDefinitions =
                    {
                        new ColumnDefinition { Width = new GridLength(55) },
                        new ColumnDefinition { Width = new GridLength(50) },
                        new ColumnDefinition { Width = GridLength.Star },
                        new ColumnDefinition { Width = new GridLength(60) },
                        new ColumnDefinition { Width = new GridLength(40) },
                        new ColumnDefinition { Width = new GridLength(65) }
                    }
                };

                // Added first, so it is drawn beneath every later child; spanning all six columns
                // gives the whole row one backdrop colour.
                var background = new BoxView();
                Grid.SetRow(background, 0);
                Grid.SetColumn(background, 0);
                Grid.SetColumnSpan(background, 6);
                background.SetBinding(BoxView.ColorProperty, new Binding("BkColor", BindingMode.TwoWay));
                grid.Children.Add(background);

                // Qty//
                var qtyLayout = new StackLayout
                {
                    Orientation = StackOrientation.Horizontal,
                    WidthRequest = 50,
                    HorizontalOptions = LayoutOptions.StartAndExpand,
                    VerticalOptions = LayoutOptions.CenterAndExpand,
                    Padding = new Thickness(5, 10)
                };
                Grid.SetRow(qtyLayout, 0);
                Grid.SetColumn(qtyLayout, 0);
                // Each cell layout binds the same BkColor as the backdrop, so its own background
                // matches the row colour instead of covering it with a different one.
                qtyLayout.SetBinding(VisualElement.BackgroundColorProperty, new Binding("BkColor"));
                AutomationProperties.SetIsInAccessibleTree(qtyLayout, true);
                // The accessible name is built from the title; for example, a SelectedQtyTitle of
                // 3 is read as "Quantity: 3".
                qtyLayout.SetBinding(AutomationProperties.NameProperty, new Binding("SelectedQtyTitle", stringFormat: "Quantity: {0}"));
                AutomationProperties.SetHelpText(qtyLayout, "Double tap to change quantity, picker will open, select open picker");

                var qty = new Components.PRINORAPicker.PRINORAPicker
                {
                    StyleId = "qty",
                    WidthRequest = 50,
                    HorizontalOptions = LayoutOptions.Center,
                    Style = (Style)FindResource("PrimaryTextColorPickerStyle"),
                    IsVisible = true,
                    HeightRequest = new OnPlatform<double>
                    {
                        Platforms = {
                            new On { Platform = new List<string> { Device.iOS }, Value = 40d },
                            new On { Platform = new List<string> { Device.Android }, Value = 45d }
                        }
                    },
                    Triggers = {
                        new Trigger(typeof(Picker))
                        {
                            // When the selected item equals the string "More", this trigger hides
                            // the picker itself; the entry's DataTrigger below watches this
                            // picker's IsVisible to take over its place.
                            Property = Picker.SelectedItemProperty,
                            Value = "More",
                            Setters = { new Setter { Property = VisualElement.IsVisibleProperty, Value = false } }
                        }
                    }
                };
                // The name is registered in the row's own scope, so a lookup for "qty" finds this
                // row's picker.
                nameScope.RegisterName("qty", qty);
                // Both handlers belong to the page, so every row reports its focus changes to the
                // same CartPage methods.
                qty.Unfocused += root.Qty_Unfocused;
                qty.Focused += root.Qty_Focused;
                qty.SetBinding(Components.PRINORAPicker.PRINORAPicker.DoneCommandProperty, new Binding("QtyChangedCommand"));
                // Binding "." passes the row's whole binding context as the command parameter, so
                // the shared command knows which item changed.
                qty.SetBinding(Components.PRINORAPicker.PRINORAPicker.DoneCommandParameterProperty, new Binding("."));
                // Enablement is driven by CustomerOrderIsLocked, passed through the converter
                // stored under InverseBooleanConverter.
                qty.SetBinding(VisualElement.IsEnabledProperty, new Binding("CustomerOrderIsLocked", converter: (IValueConverter)FindResource("InverseBooleanConverter")));
                qty.SetBinding(Picker.ItemsSourceProperty, new Binding("AllowedQty"));
                // TwoWay writes the user's choice back to Qty, and a Qty set by the item shows up
                // as the picker's selection.
                qty.SetBinding(Picker.SelectedItemProperty, new Binding("Qty", BindingMode.TwoWay));
                qty.SetBinding(Picker.TitleProperty, new Binding("SelectedQtyTitle"));
                qtyLayout.Children.Add(qty);

                // Starts hidden; it is only meant to be seen when the picker is not, so the entry
                // and the picker share column 0.
                var qtyEntry = new Components.PelteDex.ExtendedEntry
                {
                    StyleId = "qtyEntry",
                    IsVisible = false,
                    WidthRequest = 50,
                    HorizontalTextAlignment = TextAlignment.Center,
                    Placeholder = "Qty",
                    Keyboard = Keyboard.Numeric,
                    IsPlatformEnabled = true,
                    PlaceholderColor = Color.FromRgb(186, 186, 186),
                    FontSize = 16,
                    Style = (Style)FindResource("PrimaryTextColorEntryStyle"),
                    HeightRequest = new OnPlatform<double>
                    {
                        Platforms = {
                            new On { Platform = new List<string> { Device.iOS }, Value = 40d },
                            new On { Platform = new List<string> { Device.Android }, Value = 45d }
                        }
                    },
                    Behaviors = { new Components.Behaviors.MaskedBehavior { Mask = "xxxxx" } },
                    Triggers = {
                        new DataTrigger(typeof(Entry))
                        {
                            // Source is the picker itself rather than the row's item, so the
                            // entry's visibility follows the picker's state, not a property of the
                            // item.
                            Binding = new Binding("IsVisible", source: qty),
                            Value = "false",
                            Setters = { new Setter { Property = VisualElement.IsVisibleProperty, Value = true } }
                        }
                    }
                };
                nameScope.RegisterName("qtyEntry", qtyEntry);
                // TwoWay keeps TypedQty in step with what is typed; DoneTypingCommand then
                // receives the row's item through the "." parameter.
                qtyEntry.SetBinding(Entry.TextProperty, new Binding("TypedQty", BindingMode.TwoWay));
                qtyEntry.Focused += root.Qty_Focused;
                qtyEntry.SetBinding(VisualElement.IsEnabledProperty, new Binding("CustomerOrderIsLocked", converter: (IValueConverter)FindResource("InverseBooleanConverter")));
                qtyEntry.SetBinding(Components.PelteDex.ExtendedEntry.DoneCommandProperty, new Binding("DoneTypingCommand"));
                qtyEntry.SetBinding(Components.PelteDex.ExtendedEntry.DoneCommandParameterProperty, new Binding("."));
                qtyLayout.Children.Add(qtyEntry);
                grid.Children.Add(qtyLayout);

                // Item Image//
                var imageLayout = new StackLayout
                {
                    HorizontalOptions = LayoutOptions.StartAndExpand,
                    VerticalOptions = LayoutOptions.CenterAndExpand,
                    Padding = new Thickness(5, 0)
                };
                Grid.SetRow(imageLayout, 0);
                Grid.SetColumn(imageLayout, 1);
                imageLayout.SetBinding(VisualElement.BackgroundColorProperty, new Binding("BkColor"));
                AutomationProperties.SetIsInAccessibleTree(imageLayout, true);
                imageLayout.SetBinding(AutomationProperties.NameProperty, new Binding("Name"));

                // DownsampleToViewSize makes FFImageLoading decode the image at about the 50x50
                // requested size rather than at full resolution, which saves memory in long lists.
                var image = new CachedImage
                {
                    Aspect = Aspect.AspectFit,
                    DownsampleToViewSize = true,
                    HeightRequest = 50,
                    WidthRequest = 50,
                    VerticalOptions = LayoutOptions.CenterAndExpand,
                    HorizontalOptions = LayoutOptions.CenterAndExpand
                };
                image.SetBinding(CachedImage.SourceProperty, new Binding("ImgUrl80"));
                imageLayout.Children.Add(image);
                grid.Children.Add(imageLayout);

                // The recognizer is created inline and fetched back by index 0 further down, so
                // the commands can be bound after the layout exists.
                var detailsLayout = new StackLayout
                {
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    HorizontalOptions = LayoutOptions.StartAndExpand,
                    GestureRecognizers = {
                        new TapGestureRecognizer()
                    }
                };
                Grid.SetRow(detailsLayout, 0);
                Grid.SetColumn(detailsLayout, 2);
                // Spanning columns 2 to 4 lets the name and the messages use the star column plus
                // the 60 and 40 columns, which hold no other child.
                Grid.SetColumnSpan(detailsLayout, 3);
                AutomationProperties.SetIsInAccessibleTree(detailsLayout, true);
                detailsLayout.SetBinding(AutomationProperties.NameProperty, new Binding("AutomationText"));
                AutomationProperties.SetHelpText(detailsLayout, "Double tap to navigate to item details");
                var detailsTap = (TapGestureRecognizer)detailsLayout.GestureRecognizers[0];
                // This tap and the delivery tap bind the same SelectedCommand with the row's item
                // as parameter, so a tap on either area raises the same action.
                detailsTap.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("SelectedCommand"));
                detailsTap.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("."));

                var nameLayout = new StackLayout
                {
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    HorizontalOptions = LayoutOptions.StartAndExpand,
                    Orientation = StackOrientation.Vertical,
                    Spacing = 0
                };

                var nameLabel = new Label
                {
                    FontAttributes = FontAttributes.Bold,
                    Style = (Style)FindResource("PrimaryTextColorLabelStyle"),
                    HorizontalTextAlignment = TextAlignment.Start,
                    VerticalTextAlignment = TextAlignment.Center,
                    HorizontalOptions = LayoutOptions.CenterAndExpand,
                    VerticalOptions = LayoutOptions.CenterAndExpand,
                    FontSize = 14
                };
                nameLabel.SetBinding(Label.TextProperty, new Binding("Name"));
                nameLayout.Children.Add(nameLabel);

                var preOrderLabel = new Label
                {
                    FontAttributes = FontAttributes.Italic | FontAttributes.Bold,
                    Style = (Style)FindResource("PrimaryTextColorLabelStyle"),
                    HorizontalTextAlignment = TextAlignment.Start,
                    VerticalTextAlignment = TextAlignment.Start,
                    HorizontalOptions = LayoutOptions.CenterAndExpand,
                    VerticalOptions = LayoutOptions.Start,
                    FontSize = 12
                };
                preOrderLabel.SetBinding(Label.TextProperty, new Binding("PreOrderDeliveryMsg"));
                nameLayout.Children.Add(preOrderLabel);
                detailsLayout.Children.Add(nameLayout);

                // Its text comes only from the binding; when InventoryStatusMsg is empty or null,
                // the label shows no text.
                var inventoryLabel = new Label
                {
                    FontAttributes = FontAttributes.Bold,
                    TextColor = Color.Red,
                    HorizontalTextAlignment = TextAlignment.Start,
                    HorizontalOptions = LayoutOptions.Start,
                    Margin = new Thickness(0, 0, 0, 0),
                    FontSize = 12
                };
                inventoryLabel.SetBinding(Label.TextProperty, new Binding("InventoryStatusMsg"));
                detailsLayout.Children.Add(inventoryLabel);
                grid.Children.Add(detailsLayout);

                var deliveryLayout = new StackLayout
                {
                    HorizontalOptions = LayoutOptions.EndAndExpand,
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    Padding = new Thickness(0, 10, 5, 10),
                    GestureRecognizers = {
                        new TapGestureRecognizer()
                    }
                };
                Grid.SetRow(deliveryLayout, 0);
                // Column 5 is the fixed 65-unit column, and the label inside asks for 60 units of
                // width, which leaves room for the 5-unit right padding.
                Grid.SetColumn(deliveryLayout, 5);
                deliveryLayout.SetBinding(VisualElement.BackgroundColorProperty, new Binding("BkColor"));
                AutomationProperties.SetIsInAccessibleTree(deliveryLayout, true);
                // The property name is used exactly as the item exposes it; for example, a value
                // of 12/05 is read as "Delivery date: 12/05".
                deliveryLayout.SetBinding(AutomationProperties.NameProperty, new Binding("DysplayPreOrderDeliveryDate", stringFormat: "Delivery date: {0}"));
                var deliveryTap = (TapGestureRecognizer)deliveryLayout.GestureRecognizers[0];
                deliveryTap.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("SelectedCommand"));
                deliveryTap.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("."));

                var deliveryLabel = new Label
                {
                    HorizontalOptions = LayoutOptions.EndAndExpand,
                    HorizontalTextAlignment = TextAlignment.End,
                    VerticalOptions = LayoutOptions.CenterAndExpand,
                    Style = (Style)FindResource("PrimaryTextColorLabelStyle"),
                    FontAttributes = FontAttributes.Bold,
                    FontSize = 12,
                    WidthRequest = 60
                };
                deliveryLabel.SetBinding(Label.TextProperty, new Binding("DysplayPreOrderDeliveryDate"));
                deliveryLayout.Children.Add(deliveryLabel);
                grid.Children.Add(deliveryLayout);

                // The grid is wrapped in itemRoot because the name scope was attached to itemRoot,
                // so the names registered above stay reachable from the returned view.
                itemRoot.Children.Add(grid);
                return itemRoot;
            }

            /// <summary>
            /// Page resources win over application resources when both define the key. If neither
            /// defines it, the Application.Current.Resources indexer throws KeyNotFoundException,
            /// so a typo in a style or converter key fails while the row is being built.
            /// </summary>
            object FindResource(string key)
            {
                // The null check covers a page that has no resource dictionary; the lookup then
                // goes straight to the application resources.
                if (root.Resources != null && root.Resources.TryGetValue(key, out var value))
                    return value;
                return Application.Current.Resources[key];
            }
        }
    }
}
