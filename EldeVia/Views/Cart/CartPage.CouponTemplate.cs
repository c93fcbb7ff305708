/*
 * Builds the cart page's coupon section as a DataTemplate: a grid holding a coupon code entry, an
 * apply button and a busy spinner, each bound by property name to the item's BindingContext. The
 * button's look and text are switched by data triggers on CpnBtnIsEnabled and CouponIsBusy.
 * Styles, colors and the converter come from LookupResource, which checks the page's resources
 * before the application's.
 */
using Prism.Navigation;
using Rg.Plugins.Popup.Pages;
using EldeVia.Components;
using EldeVia.Components.PelteDex;
using EldeVia.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace EldeVia.Views.Cart
{
    public partial class CartPage : ContentPage
    {
        /// <summary>
        /// Each instantiation of the returned template runs the factory lambda, so every item gets
        /// its own controls and handler subscriptions.
        /// </summary>
        private DataTemplate CreateCouponTemplate()
        {
            return new DataTemplate(() =>
            {
                var grid = new Grid();

                var entry = new CustomEntry
                {
                    StyleId = "entry",
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    Style = (Style)LookupResource("PrimaryTextColorEntryStyle"),
                    Placeholder = "",
                    IsSpellCheckEnabled = false
                };
                Grid.SetRow(entry, 0);
                // TwoWay, so typed text is written back to CouponCode on the bound context as well
                // as shown from it.
                entry.SetBinding(Entry.TextProperty, "CouponCode", BindingMode.TwoWay);
                // Focus on the entry and on the button both go to the same Qty_Focused handler.
                entry.Focused += Qty_Focused;
                AutomationProperties.SetIsInAccessibleTree(entry, true);
                AutomationProperties.SetName(entry, "coupon entry field");
                AutomationProperties.SetHelpText(entry, "double tap to start entry");
                grid.Children.Add(entry);

                var button = new Button
                {
                    StyleId = "btn",
                    VerticalOptions = LayoutOptions.Start,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    Padding = new Thickness(5),
                    HeightRequest = 44,
                    Text = "APPLY COUPON",
                    BorderColor = Color.White,
                    BorderWidth = 1,
                    FontAttributes = FontAttributes.Bold,
                    TextColor = Color.White,
                    BackgroundColor = Color.Black
                };
                // The button and the indicator both sit in row 1, so the spinner is drawn over the
                // button. The busy trigger below blanks the button text so it does not show under
                // the spinner.
                Grid.SetRow(button, 1);
                button.Focused += Qty_Focused;
                button.Clicked += Qty_Clicked;
                // The inverse converter hides the button whenever CustomerOrderIsLocked is true,
                // for example once the order is locked.
                button.SetBinding(VisualElement.IsVisibleProperty,
                    new Binding("CustomerOrderIsLocked", converter: (IValueConverter)LookupResource("InverseBooleanConverter")));
                button.SetBinding(Button.CommandProperty, "ApplyCouponCommand");

                // This trigger and the next both read CpnBtnIsEnabled: one gives the primeColor
                // background with white text, the other a black background with dark gray text.
                var enabledTrigger = new DataTrigger(typeof(Button))
                {
                    Binding = new Binding("CpnBtnIsEnabled"),
                    Value = "true"
                };
                enabledTrigger.Setters.Add(new Setter { Property = VisualElement.BackgroundColorProperty, Value = LookupResource("primeColor") });
                enabledTrigger.Setters.Add(new Setter { Property = Button.TextColorProperty, Value = Color.White });
                button.Triggers.Add(enabledTrigger);

                var disabledTrigger = new DataTrigger(typeof(Button))
                {
                    Binding = new Binding("CpnBtnIsEnabled"),
                    Value = "false"
                };
                disabledTrigger.Setters.Add(new Setter { Property = VisualElement.BackgroundColorProperty, Value = Color.Black });
                disabledTrigger.Setters.Add(new Setter { Property = Button.TextColorProperty, Value = Color.DarkGray });
                button.Triggers.Add(disabledTrigger);

                var busyTrigger = new DataTrigger(typeof(Button))
                {
                    Binding = new Binding("CouponIsBusy"),
                    Value = "true"
                };
                // The idle trigger below puts the label back when CouponIsBusy returns to false.
                busyTrigger.Setters.Add(new Setter { Property = Button.TextProperty, Value = "" });
                button.Triggers.Add(busyTrigger);

                var idleTrigger = new DataTrigger(typeof(Button))
                {
                    Binding = new Binding("CouponIsBusy"),
                    Value = "false"
                };
                idleTrigger.Setters.Add(new Setter { Property = Button.TextProperty, Value = "APPLY COUPON" });
                button.Triggers.Add(idleTrigger);

                grid.Children.Add(button);

                var indicator = new ActivityIndicator
                {
                    Color = (Color)LookupResource("primeColor")
                };
                Grid.SetRow(indicator, 1);
                // Visibility and spinning both follow CouponIsBusy, so the indicator shows only
                // while it is busy.
                indicator.SetBinding(VisualElement.IsVisibleProperty, "CouponIsBusy");
                indicator.SetBinding(ActivityIndicator.IsRunningProperty, "CouponIsBusy");
                grid.Children.Add(indicator);

                return grid;
            });
        }

        /// <summary>
        /// A page-level entry with the same key overrides the application-wide one.
        /// </summary>
        private object LookupResource(string key)
        {
            if (Resources != null && Resources.TryGetValue(key, out var value))
                return value;
            // Callers cast the result to Style, Color or IValueConverter, so a resource of another
            // type makes that cast throw.
            return Application.Current.Resources[key];
        }
    }
}
