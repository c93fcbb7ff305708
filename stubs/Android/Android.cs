// Stand-in for the Android platform types the EldeVia head calls (Android.App, .Content, .OS, .Views,
// .Widget, .Graphics, .Webkit, .Runtime, .Text, .Net, Java.Lang): plain objects, no drawing.
using System;
using System.Collections.Generic;

namespace Java.Lang
{
    public class Object : Android.Runtime.IJavaObject { }
}

namespace Android.Runtime
{
    public interface IJavaObject { }

    [AttributeUsage(AttributeTargets.All)]
    public sealed class GeneratedEnumAttribute : Attribute { }

    public static class Extensions
    {
        /// <summary>
        /// A plain C# cast, which throws InvalidCastException unless the object already is a T.
        /// Xamarin.Android's JavaCast converts through Java and can wrap an interface the Java
        /// object implements.
        /// </summary>
        public static T JavaCast<T>(this IJavaObject instance) where T : class, IJavaObject => (T)instance;
    }
}

namespace Android.Net
{
    public class Uri : Java.Lang.Object
    {
        readonly string _text;
        Uri(string text) { _text = text; }
        public static Uri Parse(string text) => new Uri(text);
        public override string ToString() => _text;
    }
}

namespace Android.Text
{
    public class TextChangedEventArgs : EventArgs
    {
        public TextChangedEventArgs(string text) { Text = text; }
        public string Text { get; }
    }
}

namespace Android.OS
{
    public interface IParcelable : Runtime.IJavaObject { }

    public enum BuildVersionCodes { M = 23, O = 26, R = 30 }

    public static class Build
    {
        public static class VERSION
        {
            public static BuildVersionCodes SdkInt { get; set; } = BuildVersionCodes.R;
            public static string Sdk => ((int)SdkInt).ToString();
        }
        public static string Manufacturer { get; set; } = "Google";
        public static string Model { get; set; } = "Android SDK built for x86_64";
    }

    /// <summary>A key/value bag (strings and parcelables).</summary>
    public class Bundle : Java.Lang.Object, IParcelable
    {
        readonly Dictionary<string, object> _values = new Dictionary<string, object>();
        public ICollection<string> KeySet() => _values.Keys;
        public void PutString(string key, string value) => _values[key] = value;
        public void PutParcelable(string key, IParcelable value) => _values[key] = value;
        public string GetString(string key) => GetString(key, null);
        public string GetString(string key, string defaultValue) => _values.TryGetValue(key, out var v) && v is string s ? s : defaultValue;
        public IParcelable GetParcelable(string key) => _values.TryGetValue(key, out var v) ? v as IParcelable : null;
        public void Clear() => _values.Clear();
    }
}

namespace Android.Graphics
{
    public struct Color
    {
        public Color(int r, int g, int b, int a = 255) { R = (byte)r; G = (byte)g; B = (byte)b; A = (byte)a; }
        public byte R { get; }
        public byte G { get; }
        public byte B { get; }
        public byte A { get; }
        public static Color Transparent => new Color(0, 0, 0, 0);
        public static Color Black => new Color(0, 0, 0);
        public override string ToString() => $"#{A:X2}{R:X2}{G:X2}{B:X2}";
    }
}

namespace Android.Graphics.Drawables
{
    /// <summary>A drawable resource: only its id is kept.</summary>
    public class Drawable : Java.Lang.Object
    {
        public Drawable(int resourceId = 0) { ResourceId = resourceId; }
        public int ResourceId { get; }
    }

    public class ColorDrawable : Drawable
    {
        public ColorDrawable(Color color) { Color = color; }
        public Color Color { get; }
    }
}

namespace Android.Content.Res
{
    public class ColorStateList : Java.Lang.Object
    {
        public ColorStateList(int resourceId = 0) { ResourceId = resourceId; }
        public int ResourceId { get; }
    }

    /// <summary>Resources: identifiers by name, colour state lists by id.</summary>
    public class Resources : Java.Lang.Object
    {
        public class Theme : Java.Lang.Object { }
        readonly Dictionary<string, int> _ids = new Dictionary<string, int>();
        public static Resources System { get; } = new Resources();
        public int GetIdentifier(string name, string defType, string defPackage)
        {
            lock (_ids)
            {
                // Any unknown name gets a new id, counting up from 0x01020001 for the first,
                // whatever defType and defPackage say, so 0 never comes back. Android returns 0
                // for a missing resource.
                if (!_ids.TryGetValue(name, out var id)) _ids[name] = id = 0x01020000 + _ids.Count + 1;
                return id;
            }
        }
        /// <summary>
        /// Any id yields a new object here, while Android throws Resources.NotFoundException for an
        /// id it does not have.
        /// </summary>
        public ColorStateList GetColorStateList(int id) => new ColorStateList(id);
        public ColorStateList GetColorStateList(int id, Theme theme) => new ColorStateList(id);
        public Graphics.Drawables.Drawable GetDrawable(int id) => new Graphics.Drawables.Drawable(id);
    }
}

namespace Android.Content.PM
{
    public enum LaunchMode { Multiple = 0, SingleTop = 1, SingleTask = 2, SingleInstance = 3 }
    public enum ScreenOrientation { Unspecified = -1, Landscape = 0, Portrait = 1 }
    [Flags] public enum ConfigChanges { Orientation = 0x80, ScreenLayout = 0x100, UiMode = 0x200, ScreenSize = 0x400 }
    public enum Permission { Denied = -1, Granted = 0 }
}

namespace Android.Content
{
    using Android.OS;

    public enum TrimMemory { Complete = 80, Moderate = 60, Background = 40, UiHidden = 20, RunningCritical = 15, RunningLow = 10, RunningModerate = 5 }

    /// <summary>The context: resources, theme, drawables and system services.</summary>
    public class Context : Java.Lang.Object
    {
        public const string NotificationService = "notification";
        readonly Dictionary<string, object> _services = new Dictionary<string, object>();
        public virtual Context ApplicationContext => App.Application.Context;
        public virtual Res.Resources Resources { get; } = Res.Resources.System;
        public virtual Res.Resources.Theme Theme { get; } = new Res.Resources.Theme();
        public string PackageName { get; set; } = "com.farmshop.eldevia";
        public Graphics.Drawables.Drawable GetDrawable(int id) => Resources.GetDrawable(id);
        /// <summary>
        /// Only "notification" is known here. It is made once on the application context and
        /// shared, and any other name gives null, where Android supplies many services.
        /// </summary>
        public virtual object GetSystemService(string name)
        {
            if (this != ApplicationContext && ApplicationContext != null) return ApplicationContext.GetSystemService(name);
            lock (_services)
            {
                if (!_services.TryGetValue(name, out var s) && name == NotificationService) _services[name] = s = new App.NotificationManager();
                return s;
            }
        }
        /// <summary>Activities asked to start (nothing runs them here).</summary>
        public List<Intent> StartedActivities { get; } = new List<Intent>();
        public virtual void StartActivity(Intent intent) => StartedActivities.Add(intent);
    }

    public class Intent : Java.Lang.Object, IParcelable
    {
        public const string ActionView = "android.intent.action.VIEW";
        public const string ActionMain = "android.intent.action.MAIN";
        public const string CategoryDefault = "android.intent.category.DEFAULT";
        public const string CategoryBrowsable = "android.intent.category.BROWSABLE";
        public Intent() { }
        public Intent(string action) { Action = action; }
        public string Action { get; set; }
        public Net.Uri Data { get; set; }
        /// <summary>The extras (the live bundle, null until one is put).</summary>
        public Bundle Extras { get; private set; }
        /// <summary>
        /// PutExtra writes into the very bundle Extras returns, so edits made through either show
        /// in the other. Android's Extras hands back a copy.
        /// </summary>
        public Intent PutExtra(string name, string value) { (Extras ??= new Bundle()).PutString(name, value); return this; }
        public Intent PutExtra(string name, IParcelable value) { (Extras ??= new Bundle()).PutParcelable(name, value); return this; }
        public IParcelable GetParcelableExtra(string name) => Extras?.GetParcelable(name);
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class IntentFilterAttribute : Attribute
    {
        public IntentFilterAttribute(string[] actions) { Actions = actions; }
        public string[] Actions { get; }
        public string[] Categories { get; set; }
        public string DataScheme { get; set; }
        public string DataHost { get; set; }
        public bool AutoVerify { get; set; }
    }
}

namespace Android.Views
{
    using Android.Content;
    using Android.Graphics.Drawables;

    [Flags]
    public enum GravityFlags { NoGravity = 0, CenterHorizontal = 1, Left = 3, Right = 5, CenterVertical = 16, Top = 48, Bottom = 80, Center = 17, Start = 8388611, End = 8388613 }
    public enum TextAlignment { Inherit = 0, Gravity = 1, TextStart = 2, TextEnd = 3, Center = 4, ViewStart = 5, ViewEnd = 6 }
    public enum WindowFeatures { OptionsPanel = 0, NoTitle = 1, ActionBar = 8 }

    public interface IMenuItem : Runtime.IJavaObject
    {
        int ItemId { get; }
        string TitleFormatted { get; }
    }

    public class Window : Java.Lang.Object
    {
        public List<WindowFeatures> Features { get; } = new List<WindowFeatures>();
        public bool RequestFeature(WindowFeatures feature) { Features.Add(feature); return true; }
    }

    /// <summary>A view: background, id and parent; no drawing.</summary>
    public class View : Java.Lang.Object
    {
        public View(Context context) { Context = context; }
        public Context Context { get; }
        public int Id { get; set; }
        public ViewGroup Parent { get; internal set; }
        public Drawable Background { get; set; }
        public TextAlignment TextAlignment { get; set; }
        public Content.Res.Resources Resources => Context?.Resources ?? Content.Res.Resources.System;
        public void SetBackground(Drawable background) => Background = background;
        public void SetBackgroundColor(Graphics.Color color) => Background = new ColorDrawable(color);
        /// <summary>
        /// Views start with Id 0 rather than Android's NO_ID (-1), so FindViewById(0) matches the
        /// first view with no id set, where Android finds none.
        /// </summary>
        public virtual View FindViewById(int id) => Id == id ? this : null;
    }

    public class ViewGroup : View
    {
        readonly List<View> _children = new List<View>();
        public ViewGroup(Context context) : base(context) { }
        public int ChildCount => _children.Count;
        public View GetChildAt(int index) => index >= 0 && index < _children.Count ? _children[index] : null;
        /// <summary>
        /// Nothing checks whether the child already has a parent, which Android rejects with
        /// IllegalStateException. RemoveAllViews also leaves each former child's Parent set, while
        /// Android detaches it.
        /// </summary>
        public void AddView(View child) { _children.Add(child); child.Parent = this; }
        public void RemoveAllViews() => _children.Clear();
        public override View FindViewById(int id)
        {
            if (Id == id) return this;
            foreach (var c in _children) { var f = c.FindViewById(id); if (f != null) return f; }
            return null;
        }
    }
}

namespace Android.Widget
{
    using Android.Content;
    using Android.Views;

    public class FrameLayout : ViewGroup { public FrameLayout(Context context) : base(context) { } }
    public class LinearLayout : ViewGroup { public LinearLayout(Context context) : base(context) { } }
    public class RelativeLayout : ViewGroup { public RelativeLayout(Context context) : base(context) { } }

    public class TextView : View
    {
        string _text = string.Empty;
        public TextView(Context context) : base(context) { }
        public string Text
        {
            get => _text;
            // TextChanged fires only when the text actually changes, whereas Android notifies text
            // watchers on every set, even with the same text.
            set { if (_text == (value ?? string.Empty)) return; _text = value ?? string.Empty; TextChanged?.Invoke(this, new global::Android.Text.TextChangedEventArgs(_text)); }
        }
        public string Hint { get; set; }
        public GravityFlags Gravity { get; set; }
        public Graphics.Color TextColor { get; private set; }
        public void SetTextColor(Graphics.Color color) => TextColor = color;
        public event EventHandler<global::Android.Text.TextChangedEventArgs> TextChanged;
    }

    public class EditText : TextView { public EditText(Context context) : base(context) { } }

    /// <summary>A search view: its query plate (id android:id/search_plate) and its text field are children.</summary>
    public class SearchView : LinearLayout
    {
        public SearchView(Context context) : base(context)
        {
            var plate = new LinearLayout(context) { Id = Resources.GetIdentifier("android:id/search_plate", null, null) };
            plate.AddView(QueryField = new EditText(context));
            AddView(plate);
        }
        public EditText QueryField { get; }
        public string Query => QueryField.Text;
        public void SetQuery(string query, bool submit) => QueryField.Text = query;
    }
}

namespace Android.Webkit
{
    using Android.Content;

    public interface IValueCallback : Runtime.IJavaObject { void OnReceiveValue(Java.Lang.Object value); }

    public interface IWebResourceRequest : Runtime.IJavaObject
    {
        Net.Uri Url { get; }
        bool IsForMainFrame { get; }
    }

    /// <summary>A web view that loads nothing: it asks its client about each link tapped in the page (not about a URL
    /// the app loads) and reports the page finished.</summary>
    public class WebView : Views.ViewGroup
    {
        public WebView(Context context) : base(context) { }
        public WebViewClient WebViewClient { get; private set; }
        public string Url { get; private set; }
        public List<string> EvaluatedScripts { get; } = new List<string>();
        public void SetWebViewClient(WebViewClient client) => WebViewClient = client;
        /// <summary>
        /// The script is only recorded: nothing runs and the callback is never called. Android runs
        /// the script and passes its result to the callback.
        /// </summary>
        public void EvaluateJavascript(string script, IValueCallback resultCallback) => EvaluatedScripts.Add(script);
        public void LoadUrl(string url)
        {
            Url = url;
            WebViewClient?.OnPageFinished(this, url);
        }
        /// <summary>A navigation the page starts (a tapped link): the client may take it over.</summary>
        public void FollowLink(string url)
        {
            if (WebViewClient == null || !WebViewClient.ShouldOverrideUrlLoading(this, new Request(url))) LoadUrl(url);
        }
        sealed class Request : Java.Lang.Object, IWebResourceRequest
        {
            public Request(string url) { Url = Net.Uri.Parse(url); }
            public Net.Uri Url { get; }
            public bool IsForMainFrame => true;
        }
    }

    public class WebViewClient : Java.Lang.Object
    {
        public WebViewClient() { }
        public virtual bool ShouldOverrideUrlLoading(WebView view, IWebResourceRequest request) => false;
        public virtual void OnPageFinished(WebView view, string url) { }
    }
}

namespace Android.App
{
    using Android.Content;
    using Android.Content.PM;
    using Android.OS;

    public enum Result { Canceled = 0, FirstUser = 1, Ok = -1 }
    public enum NotificationImportance { None = 0, Min = 1, Low = 2, Default = 3, High = 4, Max = 5 }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ActivityAttribute : Attribute
    {
        public string Label { get; set; }
        public string Icon { get; set; }
        public string RoundIcon { get; set; }
        public string Theme { get; set; }
        public bool HardwareAccelerated { get; set; }
        public bool MainLauncher { get; set; }
        public LaunchMode LaunchMode { get; set; }
        public ScreenOrientation ScreenOrientation { get; set; }
        public ConfigChanges ConfigurationChanges { get; set; }
    }

    /// <summary>The application context (Application.Context).</summary>
    public class Application : Context
    {
        public static Context Context { get; } = new Application();
        public override Context ApplicationContext => this;
    }

    public class NotificationChannel : Java.Lang.Object
    {
        public NotificationChannel(string id, string name, NotificationImportance importance) { Id = id; Name = name; Importance = importance; }
        public string Id { get; }
        public string Name { get; }
        public NotificationImportance Importance { get; }
        public string Description { get; set; }
    }

    /// <summary>Records the channels created and the badge count.</summary>
    public class NotificationManager : Java.Lang.Object
    {
        readonly Dictionary<string, NotificationChannel> _channels = new Dictionary<string, NotificationChannel>();
        public IReadOnlyCollection<NotificationChannel> NotificationChannels => _channels.Values;
        public bool AreNotificationsEnabled() => true;
        /// <summary>
        /// A channel whose id is already present replaces the stored one outright. Android keeps
        /// most settings of an existing channel and updates little more than its name and
        /// description.
        /// </summary>
        public void CreateNotificationChannel(NotificationChannel channel) { if (channel?.Id != null) _channels[channel.Id] = channel; }
        public NotificationChannel GetNotificationChannel(string id) => id != null && _channels.TryGetValue(id, out var c) ? c : null;
        public int BadgeCount { get; set; }
    }

    public class AlertDialog : Java.Lang.Object { }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ServiceAttribute : Attribute { public bool Exported { get; set; } }

    public class Service : Context { }

    /// <summary>
    /// An activity. The Perform* methods are what the system (the device stand-in) calls to run its lifecycle.
    /// </summary>
    public class Activity : Context
    {
        public Views.Window Window { get; } = new Views.Window();
        public override Context ApplicationContext => Application.Context;
        public Intent Intent { get; set; } = new Intent(Intent.ActionMain);
        public bool IsFinishing { get; private set; }
        public virtual void Finish() => IsFinishing = true;

        protected virtual void OnCreate(Bundle savedInstanceState) { }
        protected virtual void OnStart() { }
        protected virtual void OnResume() { }
        protected virtual void OnPause() { }
        protected virtual void OnNewIntent(Intent intent) { }
        protected virtual void OnActivityResult(int requestCode, Result resultCode, Intent data) { }
        public virtual void OnBackPressed() => Finish();
        public virtual void OnRequestPermissionsResult(int requestCode, string[] permissions, [Runtime.GeneratedEnum] Permission[] grantResults) { }
        public virtual void OnTrimMemory([Runtime.GeneratedEnum] TrimMemory level) { }
        public virtual void OnLowMemory() { }

        /// <summary>
        /// The Perform methods call the overrides directly, in whatever order they are invoked.
        /// Android drives the order itself and throws SuperNotCalledException when an override
        /// skips the base call.
        /// </summary>
        public void PerformCreate(Bundle savedInstanceState) => OnCreate(savedInstanceState);
        public void PerformStart() => OnStart();
        public void PerformResume() => OnResume();
        public void PerformPause() => OnPause();
        /// <summary>A new intent for this SingleTop activity: Android sets it aside and calls OnNewIntent.</summary>
        public void PerformNewIntent(Intent intent) => OnNewIntent(intent);
        public void PerformActivityResult(int requestCode, Result resultCode, Intent data) => OnActivityResult(requestCode, resultCode, data);
    }
}
