// Stand-in for Plugin.Badge.Abstractions.TabBadge: the attached BadgeText, BadgeColor and BadgeMargin a tab page
// carries (the Android BadgedTabbedPageRenderer, not declared here, would draw them; the device can print GetBadgeText).
using Xamarin.Forms;

namespace Plugin.Badge.Abstractions
{
    /// <summary>
    /// Only text, color and margin are declared here; the library's TabBadge also has attached
    /// BadgeTextColor, BadgeFont and BadgePosition.
    /// </summary>
    public static class TabBadge
    {
        public static readonly BindableProperty BadgeTextProperty =
            BindableProperty.CreateAttached("BadgeText", typeof(string), typeof(TabBadge), null);
        public static readonly BindableProperty BadgeColorProperty =
            BindableProperty.CreateAttached("BadgeColor", typeof(Color), typeof(TabBadge), Color.Default);
        public static readonly BindableProperty BadgeMarginProperty =
            BindableProperty.CreateAttached("BadgeMargin", typeof(Thickness), typeof(TabBadge), default(Thickness));

        public static string GetBadgeText(BindableObject view) => (string)view.GetValue(BadgeTextProperty);
        public static void SetBadgeText(BindableObject view, string value) => view.SetValue(BadgeTextProperty, value);
        public static Color GetBadgeColor(BindableObject view) => (Color)view.GetValue(BadgeColorProperty);
        public static void SetBadgeColor(BindableObject view, Color value) => view.SetValue(BadgeColorProperty, value);
        public static Thickness GetBadgeMargin(BindableObject view) => (Thickness)view.GetValue(BadgeMarginProperty);
        public static void SetBadgeMargin(BindableObject view, Thickness value) => view.SetValue(BadgeMarginProperty, value);
    }
}
