/*
 * Builds the coupon section of the order confirmation page in code: a text entry two-way bound to
 * CouponCode, with an apply button and an activity indicator sharing the row below it. How the
 * section looks follows the binding context. CustomerOrderIsLocked hides the button,
 * CpnBtnIsEnabled switches its colours, and CouponIsBusy blanks its text while the indicator
 * spins. FindResource supplies styles, colours and the converter, checking the page's own
 * resources before the application's.
 */
using EldeVia.Components.PelteDex;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace EldeVia.Views.Checkout
{
    public partial class ConfirmOrderPage : ContentPage
    {
        /// <summary>
        /// No binding context is set here, so every binding below resolves against whatever context
        /// the returned grid inherits or is given.
        /// </summary>
        private object LoadCouponTemplate()
        {
            var grid = new Grid();

            var entry = new CustomEntry { StyleId = "entry" };
            Grid.SetRow(entry, 0);
            entry.HorizontalOptions = LayoutOptions.FillAndExpand;
            entry.Style = (Style)FindResource("PrimaryTextColorEntryStyle");
            entry.SetBinding(Entry.TextProperty, "CouponCode", BindingMode.TwoWay);
            entry.IsSpellCheckEnabled = false;
            grid.Children.Add(entry);

            var btn = new Button { StyleId = "btn" };
            // The indicator also goes in row 1, so while CouponIsBusy is true the spinner draws
            // over this button, whose text the busy trigger empties.
            Grid.SetRow(btn, 1);
            btn.VerticalOptions = LayoutOptions.Start;
            btn.HorizontalOptions = LayoutOptions.FillAndExpand;
            btn.Padding = new Thickness(5);
            btn.HeightRequest = 44;
            btn.Text = "APPLY COUPON";
            btn.BorderColor = Color.White;
            btn.BorderWidth = 1;
            btn.FontAttributes = FontAttributes.Bold;
            btn.TextColor = Color.White;
            btn.BackgroundColor = Color.Black;
            btn.SetBinding(VisualElement.IsVisibleProperty,
                new Binding("CustomerOrderIsLocked", converter: (IValueConverter)FindResource("InverseBooleanConverter")));

            // These colour triggers change only appearance; IsEnabled is not bound, so the button
            // stays tappable when CpnBtnIsEnabled is false.
            var enabledTrigger = new DataTrigger(typeof(Button))
            {
                Binding = new Binding("CpnBtnIsEnabled"),
                Value = "true"
            };
            enabledTrigger.Setters.Add(new Setter { Property = VisualElement.BackgroundColorProperty, Value = FindResource("primeColor") });
            enabledTrigger.Setters.Add(new Setter { Property = Button.TextColorProperty, Value = Color.White });
            btn.Triggers.Add(enabledTrigger);

            var disabledTrigger = new DataTrigger(typeof(Button))
            {
                Binding = new Binding("CpnBtnIsEnabled"),
                Value = "false"
            };
            disabledTrigger.Setters.Add(new Setter { Property = VisualElement.BackgroundColorProperty, Value = Color.Black });
            disabledTrigger.Setters.Add(new Setter { Property = Button.TextColorProperty, Value = Color.DarkGray });
            btn.Triggers.Add(disabledTrigger);

            var busyTrigger = new DataTrigger(typeof(Button))
            {
                Binding = new Binding("CouponIsBusy"),
                Value = "true"
            };
            busyTrigger.Setters.Add(new Setter { Property = Button.TextProperty, Value = "" });
            btn.Triggers.Add(busyTrigger);

            // This restores the same text as the initial Text above, so the two literals must be
            // changed together.
            var idleTrigger = new DataTrigger(typeof(Button))
            {
                Binding = new Binding("CouponIsBusy"),
                Value = "false"
            };
            idleTrigger.Setters.Add(new Setter { Property = Button.TextProperty, Value = "APPLY COUPON" });
            btn.Triggers.Add(idleTrigger);

            grid.Children.Add(btn);

            var indicator = new ActivityIndicator();
            Grid.SetRow(indicator, 1);
            indicator.SetBinding(VisualElement.IsVisibleProperty, "CouponIsBusy");
            // The cast requires primeColor to hold a Color value, while the trigger setter above
            // takes it as a plain object.
            indicator.Color = (Color)FindResource("primeColor");
            indicator.SetBinding(ActivityIndicator.IsRunningProperty, "CouponIsBusy");
            grid.Children.Add(indicator);

            return grid;
        }

        /// <summary>
        /// Page-level keys win over application-level ones with the same name, and the application
        /// indexer throws KeyNotFoundException when a key is in neither dictionary.
        /// </summary>
        private object FindResource(string key)
        {
            if (Resources != null && Resources.TryGetValue(key, out var value))
                return value;
            return Application.Current.Resources[key];
        }
    }
}
