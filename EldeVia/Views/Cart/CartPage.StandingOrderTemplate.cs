/*
 * Builds in code the visual tree for one standing-order row in the cart: a six-column grid holding
 * a quantity picker or typed-quantity entry, a product image, the name and inventory message, and
 * a frequency button, all bound to the properties and commands of the row's binding context.
 * LoadDataTemplate returns a fresh tree with its own name scope on each call. FindResource
 * resolves styles and converters from the owning page first and then the application.
 * PlatformHeight gives the shared control height for each platform. The root field must be set
 * before LoadDataTemplate runs, because both resource lookup and the focus handlers dereference
 * it.
 */
using FFImageLoading.Forms;
using EldeVia.Components.Behaviors;
using EldeVia.Components.PelteDex;
using EldeVia.Components.PRINORAPicker;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace EldeVia.Views.Cart
{
	public partial class CartPage : ContentPage
	{
		private sealed partial class StandingOrderItemTemplate
		{
			/// <summary>
			/// Owning page; supplies the Qty_Focused and Qty_Unfocused handlers and the first
			/// resource dictionary searched by FindResource.
			/// </summary>
			internal CartPage root;

			/// <summary>
			/// Each call creates new controls, so every row gets its own instances; the name scope
			/// attached to the outer layout lets each row register "qty" and "qtyEntry" without
			/// clashing with the same names in other rows.
			/// </summary>
			internal object LoadDataTemplate()
			{
				var layout = new StackLayout();
				INameScope nameScope = new NameScope();
				NameScope.SetNameScope(layout, nameScope);

				var grid = new Grid
				{
					HorizontalOptions = LayoutOptions.Fill,
					VerticalOptions = LayoutOptions.Fill,
					Margin = new Thickness(0, 5),
					ColumnSpacing = 0
				};
				grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
				// Column widths in order are 55 for quantity, 50 for image, star for details, 60
				// and 40 fixed, and 65 for frequency; the fixed columns total 270 units and the
				// star column takes whatever width remains.
				grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(55) });
				grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(50) });
				grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
				grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(60) });
				grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(40) });
				grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(65) });

				// Spans all six columns and is added first, so it is drawn beneath every other
				// child and colours the whole row from BkColor.
				var background = new BoxView();
				Grid.SetRow(background, 0);
				Grid.SetColumn(background, 0);
				Grid.SetColumnSpan(background, 6);
				background.SetBinding(BoxView.ColorProperty, new Binding("BkColor", BindingMode.OneWay));
				grid.Children.Add(background);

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
				qtyLayout.SetBinding(VisualElement.BackgroundColorProperty, new Binding("BkColor"));
				AutomationProperties.SetIsInAccessibleTree(qtyLayout, true);
				// With SelectedQtyTitle of "3", screen readers announce "Quantity: 3".
				qtyLayout.SetBinding(AutomationProperties.NameProperty, new Binding("SelectedQtyTitle", stringFormat: "Quantity: {0}"));
				AutomationProperties.SetHelpText(qtyLayout, "Double tap to change quantity, picker will open, select open picker");

				var qty = new PRINORAPicker
				{
					WidthRequest = 50,
					HorizontalOptions = LayoutOptions.Center,
					Style = (Style)FindResource("PrimaryTextColorPickerStyle"),
					IsVisible = true,
					HeightRequest = PlatformHeight()
				};
				// Only the picker subscribes to Unfocused; the entry and the frequency button
				// below share just the Focused handler.
				qty.Unfocused += root.Qty_Unfocused;
				qty.Focused += root.Qty_Focused;
				qty.SetBinding(PRINORAPicker.DoneCommandProperty, new Binding("QtyChangedCommand"));
				qty.SetBinding(PRINORAPicker.DoneCommandParameterProperty, new Binding("."));
				// The inverse converter disables the picker whenever CustomerOrderIsLocked is
				// true.
				qty.SetBinding(VisualElement.IsEnabledProperty, new Binding("CustomerOrderIsLocked", converter: (IValueConverter)FindResource("InverseBooleanConverter")));
				qty.SetBinding(Picker.ItemsSourceProperty, new Binding("AllowedQty"));
				// TwoWay writes the picker's selection back to Qty, and DoneCommand then receives
				// the whole row item through the "." binding.
				qty.SetBinding(Picker.SelectedItemProperty, new Binding("Qty", BindingMode.TwoWay));
				qty.SetBinding(Picker.TitleProperty, new Binding("SelectedQtyTitle"));

				// When the selected item equals the string "More", the picker hides itself; this
				// only fires if AllowedQty contains that exact string, and the setter reverts once
				// the selection changes to something else.
				var moreTrigger = new Trigger(typeof(Picker))
				{
					Property = Picker.SelectedItemProperty,
					Value = "More"
				};
				moreTrigger.Setters.Add(new Setter { Property = VisualElement.IsVisibleProperty, Value = false });
				qty.Triggers.Add(moreTrigger);

				nameScope.RegisterName("qty", qty);
				qty.StyleId = "qty";
				qtyLayout.Children.Add(qty);

				// Starts hidden; only the data trigger below makes it visible.
				var qtyEntry = new ExtendedEntry
				{
					IsVisible = false,
					WidthRequest = 50,
					HorizontalTextAlignment = TextAlignment.Center,
					Placeholder = "Qty",
					Keyboard = Keyboard.Numeric,
					IsPlatformEnabled = true,
					PlaceholderColor = Color.FromRgb(186, 186, 186),
					Style = (Style)FindResource("PrimaryTextColorEntryStyle"),
					FontSize = 16,
					HeightRequest = PlatformHeight()
				};
				qtyEntry.Focused += root.Qty_Focused;
				// OneWay means text typed by the user is not pushed into TypedQty through this
				// binding; DoneTypingCommand receives the row item as its parameter.
				qtyEntry.SetBinding(Entry.TextProperty, new Binding("TypedQty", BindingMode.OneWay));
				qtyEntry.SetBinding(VisualElement.IsEnabledProperty, new Binding("CustomerOrderIsLocked", converter: (IValueConverter)FindResource("InverseBooleanConverter")));
				qtyEntry.SetBinding(ExtendedEntry.DoneCommandProperty, new Binding("DoneTypingCommand"));
				qtyEntry.SetBinding(ExtendedEntry.DoneCommandParameterProperty, new Binding("."));
				qtyEntry.Behaviors.Add(new MaskedBehavior { Mask = "xxxxx" });

				// Watches the picker's own IsVisible, so the entry appears exactly when the "More"
				// trigger hides the picker; together the two triggers swap the picker for a
				// free-text entry in the same slot.
				var pickerHiddenTrigger = new DataTrigger(typeof(Entry))
				{
					Binding = new Binding("IsVisible", source: qty),
					Value = false
				};
				pickerHiddenTrigger.Setters.Add(new Setter { Property = VisualElement.IsVisibleProperty, Value = true });
				qtyEntry.Triggers.Add(pickerHiddenTrigger);

				// Registered in the row's name scope so the entry can be found by name within that
				// row.
				nameScope.RegisterName("qtyEntry", qtyEntry);
				qtyEntry.StyleId = "qtyEntry";
				qtyLayout.Children.Add(qtyEntry);
				grid.Children.Add(qtyLayout);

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

				var detailsLayout = new StackLayout
				{
					VerticalOptions = LayoutOptions.FillAndExpand,
					HorizontalOptions = LayoutOptions.FillAndExpand,
					Margin = new Thickness(0, 0, 10, 0)
				};
				Grid.SetRow(detailsLayout, 0);
				Grid.SetColumn(detailsLayout, 2);
				// Spans columns 2 to 4, so the 60 and 40 columns only widen the details area
				// rather than holding their own content.
				Grid.SetColumnSpan(detailsLayout, 3);
				AutomationProperties.SetIsInAccessibleTree(detailsLayout, true);
				detailsLayout.SetBinding(AutomationProperties.NameProperty, new Binding("AutomationText"));
				AutomationProperties.SetHelpText(detailsLayout, "Double tap to navigate to item details");

				// Tapping anywhere in the details area runs SelectedCommand with the row item as
				// parameter.
				var selectTap = new TapGestureRecognizer();
				selectTap.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("SelectedCommand"));
				selectTap.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("."));
				detailsLayout.GestureRecognizers.Add(selectTap);

				var nameLayout = new StackLayout
				{
					VerticalOptions = LayoutOptions.CenterAndExpand,
					HorizontalOptions = LayoutOptions.StartAndExpand
				};

				var nameLabel = new Label
				{
					FontAttributes = FontAttributes.Bold,
					Style = (Style)FindResource("PrimaryTextColorLabelStyle"),
					HorizontalTextAlignment = TextAlignment.Start,
					HorizontalOptions = LayoutOptions.StartAndExpand,
					VerticalOptions = LayoutOptions.CenterAndExpand,
					VerticalTextAlignment = TextAlignment.Center,
					FontSize = 14
				};
				nameLabel.SetBinding(Label.TextProperty, new Binding("Name"));
				nameLayout.Children.Add(nameLabel);
				detailsLayout.Children.Add(nameLayout);

				var inventoryLayout = new StackLayout
				{
					VerticalOptions = LayoutOptions.CenterAndExpand,
					HorizontalOptions = LayoutOptions.StartAndExpand
				};
				// The whole inventory block, including its red label, is shown only while
				// ShowInventoryStatusMsg is true.
				inventoryLayout.SetBinding(VisualElement.IsVisibleProperty, new Binding("ShowInventoryStatusMsg"));

				var inventoryLabel = new Label
				{
					FontAttributes = FontAttributes.Bold,
					TextColor = Color.Red,
					HorizontalTextAlignment = TextAlignment.Start,
					HorizontalOptions = LayoutOptions.Start,
					FontSize = 14
				};
				inventoryLabel.SetBinding(Label.TextProperty, new Binding("InventoryStatusMsg"));
				inventoryLayout.Children.Add(inventoryLabel);
				detailsLayout.Children.Add(inventoryLayout);
				grid.Children.Add(detailsLayout);

				var frequencyLayout = new StackLayout
				{
					HorizontalOptions = LayoutOptions.EndAndExpand,
					VerticalOptions = LayoutOptions.CenterAndExpand,
					Padding = new Thickness(0, 10, 5, 10)
				};
				Grid.SetRow(frequencyLayout, 0);
				// Placed in the last, 65-wide column; the 60-wide button plus the 5-unit right
				// padding fills it.
				Grid.SetColumn(frequencyLayout, 5);
				frequencyLayout.SetBinding(VisualElement.BackgroundColorProperty, new Binding("BkColor"));
				AutomationProperties.SetIsInAccessibleTree(frequencyLayout, true);
				frequencyLayout.SetBinding(AutomationProperties.NameProperty, new Binding("Frequency", stringFormat: "Frequency: {0}"));
				AutomationProperties.SetHelpText(frequencyLayout, "Double tap to change frequency");

				var frequencyButton = new Button
				{
					HorizontalOptions = LayoutOptions.EndAndExpand,
					VerticalOptions = LayoutOptions.CenterAndExpand,
					Style = (Style)FindResource("ButtonStyle"),
					FontAttributes = FontAttributes.Bold,
					FontSize = 12,
					WidthRequest = 60,
					BorderColor = Color.FromRgb(232, 232, 233),
					BorderWidth = 1,
					HeightRequest = PlatformHeight()
				};
				// The frequency button reuses the quantity focus handler from the page.
				frequencyButton.Focused += root.Qty_Focused;
				frequencyButton.SetBinding(Button.TextProperty, new Binding("Frequency"));
				// FrequencyChangedCommand receives the row item, matching the other commands in
				// this row.
				frequencyButton.SetBinding(Button.CommandProperty, new Binding("FrequencyChangedCommand"));
				frequencyButton.SetBinding(Button.CommandParameterProperty, new Binding("."));
				frequencyLayout.Children.Add(frequencyButton);
				grid.Children.Add(frequencyLayout);

				layout.Children.Add(grid);
				return layout;
			}

			/// <summary>
			/// Page resources take precedence; on a miss the application dictionary's indexer is
			/// used, which throws if the key is absent there too, and the callers' casts throw if
			/// the stored value has the wrong type.
			/// </summary>
			private object FindResource(string key)
			{
				// The null check lets a page without its own dictionary fall straight through to
				// application resources.
				if (root.Resources != null && root.Resources.TryGetValue(key, out object value))
				{
					return value;
				}

				return Application.Current.Resources[key];
			}

			/// <summary>
			/// Shared by the picker, the entry and the frequency button so all three have the same
			/// height on a given platform.
			/// </summary>
			private static double PlatformHeight()
			{
				switch (Device.RuntimePlatform)
				{
					// iOS gets 40 and Android 45; any other platform gets 0.
					case Device.iOS:
						return 40;
					case Device.Android:
						return 45;
					default:
						return 0;
				}
			}
		}
	}
}
