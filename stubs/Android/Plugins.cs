// Stand-in for the Android side of the plugins the head initialises in MainActivity: Xamarin.Essentials.Platform,
// Rg.Plugins.Popup.Popup, FFImageLoading CachedImageRenderer, Plugin.GoogleClient / FacebookClient managers,
// Plugin.CurrentActivity, ImageCircle, Xfx, PullToRefresh, XamForms Calendar, Stormlion PhotoBrowser, HtmlLabel and
// Plugin.Badge renderers. Plain: Init calls record the activity; nothing is drawn.
using System;
using System.ComponentModel;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Views;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using BottomNavigationView = Google.Android.Material.BottomNavigation.BottomNavigationView;

namespace Xamarin.Essentials
{
    public static class Platform
    {
        public static Activity CurrentActivity { get; private set; }
        public static void Init(Activity activity, Bundle bundle) => CurrentActivity = activity;
        /// <summary>
        /// Empty here, whereas Xamarin.Essentials uses this call to complete pending permission
        /// requests, so no permission request is answered through it in this stub.
        /// </summary>
        public static void OnRequestPermissionsResult(int requestCode, string[] permissions, Permission[] grantResults) { }
    }
}

namespace Rg.Plugins.Popup
{
    public static class Popup
    {
        public static Activity Activity { get; private set; }
        public static void Init(Activity activity) => Activity = activity;
        /// <summary>True when popups are showing, so that Back is theirs.</summary>
        public static bool SendBackPressed(Action backPressedHandler = null)
        {
            // Rg.Plugins.Popup hands Back to the top popup and pops it unless that popup keeps it;
            // this stub only reports that a popup is showing and closes none.
            var showing = Services.PopupNavigation.Instance?.PopupStack?.Count > 0;
            if (!showing) backPressedHandler?.Invoke();
            return showing;
        }
    }
}

namespace FFImageLoading.Forms.Platform
{
    public static class CachedImageRenderer
    {
        public static bool? FastRenderers { get; private set; }
        public static void Init(bool? enableFastRenderer) => FastRenderers = enableFastRenderer;
    }
}

namespace Plugin.GoogleClient
{
    public static class GoogleClientManager
    {
        public static Activity CurrentActivity { get; private set; }
        public static void Initialize(Activity activity, string serverClientId = null, string clientId = null) => CurrentActivity = activity;
        public static void OnAuthCompleted(int requestCode, Result resultCode, Intent data) { }
    }
}

namespace Plugin.FacebookClient
{
    public static class FacebookClientManager
    {
        public static Activity CurrentActivity { get; private set; }
        public static void Initialize(Activity activity) => CurrentActivity = activity;
        public static void OnActivityResult(int requestCode, Result resultCode, Intent intent) { }
    }
}

namespace Plugin.CurrentActivity
{
    public interface ICurrentActivity
    {
        Activity Activity { get; set; }
        void Init(Activity activity, Bundle bundle);
    }

    public static class CrossCurrentActivity
    {
        sealed class Current_ : ICurrentActivity
        {
            public Activity Activity { get; set; }
            public void Init(Activity activity, Bundle bundle) => Activity = activity;
        }
        public static ICurrentActivity Current { get; } = new Current_();
    }
}

namespace ImageCircle.Forms.Plugin.Droid
{
    public static class ImageCircleRenderer { public static void Init() { } }
}

namespace Xfx
{
    public static class XfxControls { public static void Init() { } }
}

namespace Refractored.XamForms.PullToRefresh.Droid
{
    public static class PullToRefreshLayoutRenderer { public static void Init() { } }
}

namespace XamForms.Controls.Droid
{
    public static class Calendar { public static void Init() { } }
}

namespace Stormlion.PhotoBrowser.Droid
{
    public static class Platform
    {
        public static Activity Activity { get; private set; }
        public static void Init(Activity activity) => Activity = activity;
    }
}

namespace LabelHtml.Forms.Plugin.Droid
{
    /// <summary>HtmlLabel renderer: the native text is the label's text with its HTML tags removed.</summary>
    public class HtmlLabelRenderer : LabelRenderer
    {
        public static void Initialize() { }
        public HtmlLabelRenderer(Context context) : base(context) { }
        /// <summary>
        /// Unlike the plugin, which renders the HTML as formatted text, tags are stripped here:
        /// "&lt;b&gt;A&lt;/b&gt;&lt;br&gt;B &amp;amp; C" becomes "A", a newline, then "B &amp; C".
        /// </summary>
        static string Plain(string html) => html == null ? string.Empty
            : System.Net.WebUtility.HtmlDecode(System.Text.RegularExpressions.Regex.Replace(
                System.Text.RegularExpressions.Regex.Replace(html, @"<\s*(br|/p|/div|/li)\s*/?\s*>", "\n", System.Text.RegularExpressions.RegexOptions.IgnoreCase), "<[^>]*>", string.Empty));
        protected override void OnElementChanged(ElementChangedEventArgs<Label> e)
        {
            base.OnElementChanged(e);
            if (e.NewElement != null) Control.Text = Plain(e.NewElement.Text);
        }
        protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            base.OnElementPropertyChanged(sender, e);
            if (e.PropertyName == "Text" && Control != null) Control.Text = Plain(Element.Text);
        }
    }
}

namespace Plugin.Badge.Droid
{
    /// <summary>A bottom-tab renderer that selects the tapped tab (it is the bar's item-selected listener).</summary>
    public class BadgedTabbedPageRenderer : TabbedPageRenderer, BottomNavigationView.IOnNavigationItemSelectedListener
    {
        public BadgedTabbedPageRenderer(Context context) : base(context) { }
        protected override void OnElementChanged(ElementChangedEventArgs<TabbedPage> e)
        {
            base.OnElementChanged(e);
            BottomNavigationView?.SetOnNavigationItemSelectedListener(this);
        }
        protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e) => base.OnElementPropertyChanged(sender, e);
        public bool OnNavigationItemSelected(IMenuItem item)
        {
            // Plugin.Badge's renderer also draws tab badges; this one draws none and takes a menu
            // item's id as the index of the child to select.
            if (Element == null || item.ItemId < 0 || item.ItemId >= Element.Children.Count) return false;
            Element.CurrentPage = Element.Children[item.ItemId];
            return true;
        }
    }
}

/// <summary>
/// Acr.UserDialogs.UserDialogs.Init(Activity): the UserDialogs class belongs to the shared stand-in (stubs/Libraries),
/// so its Android Init is a static extension member here, in the global namespace so the qualified call finds it.
/// </summary>
public static class AcrUserDialogsAndroid
{
    public static Activity Activity { get; private set; }

    extension(Acr.UserDialogs.UserDialogs)
    {
        public static void Init(Activity activity) => AcrUserDialogsAndroid.Activity = activity;
    }
}
