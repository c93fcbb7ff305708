// Stand-in for AndroidX (ContextCompat, ViewPager), Google.Android.Material (BottomNavigationView),
// Android.Gms.Common (GoogleApiAvailability), Firebase (FirebaseApp, FirebaseMessagingService) and Card.IO (CardIOActivity, CreditCard): plain.
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Views;

namespace AndroidX.Core.Content
{
    public static class ContextCompat
    {
        /// <summary>
        /// A null context falls back to the application context here; AndroidX's
        /// ContextCompat.GetDrawable calls into the context and fails on null.
        /// </summary>
        public static Android.Graphics.Drawables.Drawable GetDrawable(Context context, int id) => (context ?? Android.App.Application.Context).GetDrawable(id);
    }
}

namespace AndroidX.ViewPager.Widget
{
    public class ViewPager : ViewGroup
    {
        public ViewPager(Context context) : base(context) { }
        public int OffscreenPageLimit { get; set; } = 1;
    }
}

namespace Google.Android.Material.BottomNavigation
{
    /// <summary>The bottom tab bar: one menu item per tab; Select(i) is a tap on tab i.</summary>
    public class BottomNavigationView : global::Android.Widget.FrameLayout
    {
        public interface IOnNavigationItemSelectedListener { bool OnNavigationItemSelected(IMenuItem item); }
        public interface IOnNavigationItemReselectedListener { void OnNavigationItemReselected(IMenuItem item); }

        sealed class MenuItem : Java.Lang.Object, IMenuItem
        {
            public int ItemId { get; set; }
            public string TitleFormatted { get; set; }
        }

        readonly List<IMenuItem> _menu = new List<IMenuItem>();
        IOnNavigationItemSelectedListener _selected;
        IOnNavigationItemReselectedListener _reselected;

        public BottomNavigationView(Context context) : base(context) { }
        public global::Android.Content.Res.ColorStateList ItemIconTintList { get; set; }
        public IReadOnlyList<IMenuItem> Menu => _menu;
        /// <summary>
        /// Setting SelectedItemId only stores it here; Material's setter acts as a tap and calls
        /// the selected listener.
        /// </summary>
        public int SelectedItemId { get; set; }
        public void AddMenuItem(int id, string title) => _menu.Add(new MenuItem { ItemId = id, TitleFormatted = title });
        public void ClearMenu() => _menu.Clear();
        public void SetOnNavigationItemSelectedListener(IOnNavigationItemSelectedListener listener) => _selected = listener;
        public void SetOnNavigationItemReselectedListener(IOnNavigationItemReselectedListener listener) => _reselected = listener;

        public void Select(int itemId)
        {
            var item = _menu.Find(m => m.ItemId == itemId);
            if (item == null) return;
            if (itemId == SelectedItemId && _reselected != null) { _reselected.OnNavigationItemReselected(item); return; }
            if (_selected == null || _selected.OnNavigationItemSelected(item)) SelectedItemId = itemId;
        }
    }
}

namespace Android.Gms.Common
{
    public static class ConnectionResult
    {
        public const int Success = 0;
    }

    /// <summary>Play services are present on this device.</summary>
    public class GoogleApiAvailability : Java.Lang.Object
    {
        public static GoogleApiAvailability Instance { get; } = new GoogleApiAvailability();
        public int Result { get; set; } = ConnectionResult.Success;
        public int IsGooglePlayServicesAvailable(Context context) => Result;
        public bool IsUserResolvableError(int errorCode) => errorCode != ConnectionResult.Success;
        /// <summary>
        /// Every non-zero code is "SERVICE_MISSING" here and counts as user-resolvable. Play
        /// services give each code its own name and treat only some as resolvable.
        /// </summary>
        public string GetErrorString(int errorCode) => errorCode == ConnectionResult.Success ? "SUCCESS" : "SERVICE_MISSING";
    }
}

namespace Firebase
{
    public class FirebaseApp : Java.Lang.Object
    {
        public static FirebaseApp Instance { get; private set; }
        /// <summary>The push token Firebase gives this device.</summary>
        public static string Token { get; set; } = "fcm-device-token-5554";

        /// <summary>Starts Firebase; the device's token goes to the app's messaging service (the service whose intent
        /// filter takes MESSAGING_EVENT).</summary>
        public static FirebaseApp InitializeApp(Context context)
        {
            // Each matching service class is created here and told the fixed Token at once,
            // whereas Firebase delivers a token later through its own running service.
            foreach (var t in context.GetType().Assembly.GetTypes())
                if (t.IsSubclassOf(typeof(Messaging.FirebaseMessagingService)) && t.GetCustomAttributes(typeof(IntentFilterAttribute), false)
                    .Cast<IntentFilterAttribute>().Any(f => f.Actions.Contains("com.google.firebase.MESSAGING_EVENT")))
                    ((Messaging.FirebaseMessagingService)System.Activator.CreateInstance(t)).OnNewToken(Token);
            return Instance ??= new FirebaseApp();
        }
    }
}

namespace Firebase.Messaging
{
    /// <summary>The service Firebase hands the device's push token to.</summary>
    public class FirebaseMessagingService : Android.App.Service
    {
        public virtual void OnNewToken(string token) { }
    }
}

namespace Card.IO
{
    /// <summary>The card scanner activity; there is no camera here, so it never returns a result on its own.</summary>
    public class CardIOActivity : Android.App.Activity
    {
        public const string ExtraScanResult = "io.card.payment.scanResult";
        public const string ExtraRequireExpiry = "io.card.payment.requireExpiry";
    }

    public class CreditCard : Java.Lang.Object, Android.OS.IParcelable
    {
        public string CardNumber { get; set; }
        public int ExpiryMonth { get; set; }
        public int ExpiryYear { get; set; }
    }
}
