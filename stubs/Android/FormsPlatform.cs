// Stand-in for Xamarin.Forms.Platform.Android (+AppLinks): FormsAppCompatActivity, Forms.Init, the renderer base
// classes the head subclasses, ColorExtensions.ToAndroid. Plain: renderers keep a native stand-in view in step with
// their element; nothing is drawn. Platform.CreateRenderer finds a renderer by [ExportRenderer].
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Widget;
using Xamarin.Forms;
using AView = Android.Views.View;
using AViewGroup = Android.Views.ViewGroup;

namespace Xamarin.Forms.Platform.Android
{
    public static class Forms
    {
        public static bool IsInitialized { get; private set; }
        public static Context Context { get; private set; }
        public static IReadOnlyList<string> Flags { get; private set; } = Array.Empty<string>();
        public static void SetFlags(params string[] flags) => Flags = flags ?? Array.Empty<string>();
        public static void Init(Context activity, Bundle bundle)
        {
            // Only the context and the flag are stored. The library's Init also sets up Device,
            // resources and renderer registration.
            Context = activity;
            IsInitialized = true;
        }
    }

    public static class ColorExtensions
    {
        static int Byte(double v) => (int)Math.Round(Math.Clamp(v, 0, 1) * 255);
        public static global::Android.Graphics.Color ToAndroid(this Color self) =>
            self.Equals(Color.Default) ? global::Android.Graphics.Color.Black : new global::Android.Graphics.Color(Byte(self.R), Byte(self.G), Byte(self.B), Byte(self.A));
    }

    /// <summary>The activity that hosts a Forms application: it runs the application's lifecycle and hardware Back.</summary>
    public class FormsAppCompatActivity : Activity
    {
        Application _application;
        bool _started, _sleeping;

        public static int TabLayoutResource { get; set; }
        public static int ToolbarResource { get; set; }

        protected void LoadApplication(Application application)
        {
            _application = application ?? throw new ArgumentNullException(nameof(application));
            if (Application.Current != application) Application.Current = application;
            // LoadApplication here only makes the application current and checks the launch intent
            // for a link. The library's version also creates the platform and renders MainPage.
            CheckForAppLink(Intent);
        }

        protected override void OnNewIntent(Intent intent)
        {
            base.OnNewIntent(intent);
            CheckForAppLink(intent);
        }

        /// <summary>An ActionView intent's data is an app link: the application gets it in OnAppLinkRequestReceived.</summary>
        void CheckForAppLink(Intent intent)
        {
            var link = intent?.Data?.ToString();
            if (intent?.Action != Intent.ActionView || string.IsNullOrWhiteSpace(link)) return;
            _application?.SendOnAppLinkRequestReceived(new Uri(link));
        }

        protected override void OnCreate(Bundle savedInstanceState) => base.OnCreate(savedInstanceState);

        protected override void OnStart()
        {
            base.OnStart();
            if (_application == null || _started) return;
            _started = true;
            _application.SendStart();
        }

        protected override void OnResume()
        {
            base.OnResume();
            if (_application != null && _sleeping) { _sleeping = false; _application.SendResume(); }
        }

        protected override void OnPause()
        {
            if (_application != null && _started && !_sleeping) { _sleeping = true; _application.SendSleep(); }
            base.OnPause();
        }

        /// <summary>Back: the top page (modal or main) handles it; when nothing does, the activity closes.</summary>
        public override void OnBackPressed()
        {
            if (_application == null || !_application.SendBackButtonPressed()) base.OnBackPressed();
        }
    }

    public class ElementChangedEventArgs<TElement> : EventArgs where TElement : Element
    {
        public ElementChangedEventArgs(TElement oldElement, TElement newElement) { OldElement = oldElement; NewElement = newElement; }
        public TElement OldElement { get; }
        public TElement NewElement { get; }
    }

    public interface IVisualElementRenderer
    {
        VisualElement Element { get; }
        AViewGroup ViewGroup { get; }
        void SetElement(VisualElement element);
    }

    /// <summary>Finds and creates the renderer exported for an element's type (or its nearest base type).</summary>
    public static class Platform
    {
        static readonly Dictionary<Type, Type> Renderers = new Dictionary<Type, Type>();

        public static Type GetRendererType(Type elementType)
        {
            lock (Renderers)
            {
                if (Renderers.Count == 0)
                    foreach (var asm in AppDomain.CurrentDomain.GetAssemblies())
                        foreach (var a in asm.GetCustomAttributes<ExportRendererAttribute>())
                            Renderers[a.HandlerType] = a.TargetType;
                for (var t = elementType; t != null; t = t.BaseType)
                    if (Renderers.TryGetValue(t, out var r)) return r;
                return null;
            }
        }

        public static IVisualElementRenderer CreateRenderer(VisualElement element, Context context)
        {
            var type = GetRendererType(element.GetType());
            // When no renderer is found this gives null, while Xamarin.Forms falls back to a
            // default renderer.
            if (type == null) return null;
            var renderer = (IVisualElementRenderer)Activator.CreateInstance(type, context);
            renderer.SetElement(element);
            return renderer;
        }
    }

    /// <summary>A renderer: a view group for its element, with ElementChanged / ElementPropertyChanged.</summary>
    public class VisualElementRenderer<TElement> : AViewGroup, IVisualElementRenderer where TElement : VisualElement
    {
        public VisualElementRenderer(Context context) : base(context) { }

        public TElement Element { get; private set; }
        VisualElement IVisualElementRenderer.Element => Element;
        public AViewGroup ViewGroup => this;
        public event EventHandler<ElementChangedEventArgs<TElement>> ElementChanged;

        void IVisualElementRenderer.SetElement(VisualElement element) => SetElement((TElement)element);

        public void SetElement(TElement element)
        {
            var old = Element;
            if (old != null) old.PropertyChanged -= OnElementPropertyChanged;
            Element = element;
            if (element != null) element.PropertyChanged += OnElementPropertyChanged;
            OnElementChanged(new ElementChangedEventArgs<TElement>(old, element));
            // Forms sets the element's Renderer attached property once it is rendered; renderers listen for it.
            if (element != null) OnElementPropertyChanged(element, new PropertyChangedEventArgs("Renderer"));
        }

        protected virtual void OnElementChanged(ElementChangedEventArgs<TElement> e) => ElementChanged?.Invoke(this, e);
        protected virtual void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e) { }
    }

    /// <summary>A renderer with a native control; CreateNativeControl makes it when the element is first set.</summary>
    public abstract class ViewRenderer<TView, TNativeView> : VisualElementRenderer<TView> where TView : View where TNativeView : AView
    {
        protected ViewRenderer(Context context) : base(context) { }
        public TNativeView Control { get; private set; }
        protected virtual TNativeView CreateNativeControl() => null;
        protected void SetNativeControl(TNativeView control) { RemoveAllViews(); Control = control; if (control != null) AddView(control); }
        protected override void OnElementChanged(ElementChangedEventArgs<TView> e)
        {
            if (e.NewElement != null && Control == null) SetNativeControl(CreateNativeControl());
            base.OnElementChanged(e);
        }
    }

    public class FormsEditText : EditText { public FormsEditText(Context context) : base(context) { } }

    /// <summary>Entry: the native text field mirrors Text and Placeholder.</summary>
    public class EntryRenderer : ViewRenderer<Entry, FormsEditText>
    {
        public EntryRenderer(Context context) : base(context) { }
        protected override FormsEditText CreateNativeControl() => new FormsEditText(Context);
        protected override void OnElementChanged(ElementChangedEventArgs<Entry> e)
        {
            base.OnElementChanged(e);
            if (e.NewElement != null) { Control.Text = e.NewElement.Text; Control.Hint = e.NewElement.Placeholder; }
        }
        protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            base.OnElementPropertyChanged(sender, e);
            // This goes only from element to native: typing in the native field never updates
            // Entry.Text, and later Placeholder changes are not mirrored. Xamarin.Forms copies
            // native edits back to the element.
            if (e.PropertyName == "Text" && Control != null) Control.Text = Element.Text;
        }
    }

    /// <summary>DatePicker: the native field shows the date in the element's format.</summary>
    public class DatePickerRenderer : ViewRenderer<DatePicker, EditText>
    {
        public DatePickerRenderer(Context context) : base(context) { }
        protected override EditText CreateNativeControl() => new EditText(Context);
        void Show() { if (Control != null && Element != null) Control.Text = Element.Date.ToString(string.IsNullOrEmpty(Element.Format) ? "d" : Element.Format); }
        protected override void OnElementChanged(ElementChangedEventArgs<DatePicker> e) { base.OnElementChanged(e); Show(); }
        protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            base.OnElementPropertyChanged(sender, e);
            if (e.PropertyName == "Date" || e.PropertyName == "Format") Show();
        }
    }

    /// <summary>Picker: the native field shows the selected item, or the title when none is selected.</summary>
    public class PickerRenderer : ViewRenderer<Picker, EditText>
    {
        public PickerRenderer(Context context) : base(context) { }
        protected override EditText CreateNativeControl() => new EditText(Context);
        void Show() { if (Control != null && Element != null) Control.Text = Element.SelectedIndex >= 0 ? Element.SelectedItem?.ToString() : Element.Title; }
        protected override void OnElementChanged(ElementChangedEventArgs<Picker> e) { base.OnElementChanged(e); Show(); }
        protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            base.OnElementPropertyChanged(sender, e);
            if (e.PropertyName == "SelectedIndex" || e.PropertyName == "SelectedItem" || e.PropertyName == "Title") Show();
        }
    }

    /// <summary>SearchBar: the native search view mirrors Text.</summary>
    public class SearchBarRenderer : ViewRenderer<SearchBar, SearchView>
    {
        public SearchBarRenderer(Context context) : base(context) { }
        protected override SearchView CreateNativeControl() => new SearchView(Context);
        protected override void OnElementChanged(ElementChangedEventArgs<SearchBar> e)
        {
            base.OnElementChanged(e);
            if (e.NewElement != null) Control.SetQuery(e.NewElement.Text, false);
        }
        protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            base.OnElementPropertyChanged(sender, e);
            // This is likewise one-way: a query changed in the search view does not reach
            // SearchBar.Text.
            if (e.PropertyName == "Text" && Control != null) Control.SetQuery(Element.Text, false);
        }
    }

    /// <summary>Label: the native text view mirrors Text.</summary>
    public class LabelRenderer : ViewRenderer<Label, TextView>
    {
        public LabelRenderer(Context context) : base(context) { }
        protected override TextView CreateNativeControl() => new TextView(Context);
        protected override void OnElementChanged(ElementChangedEventArgs<Label> e)
        {
            base.OnElementChanged(e);
            if (e.NewElement != null) Control.Text = e.NewElement.Text;
        }
        protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            base.OnElementPropertyChanged(sender, e);
            if (e.PropertyName == "Text" && Control != null) Control.Text = Element.Text;
        }
    }

    /// <summary>WebView: the native web view loads the element's URL source (nothing is fetched).</summary>
    public class WebViewRenderer : ViewRenderer<WebView, global::Android.Webkit.WebView>
    {
        public WebViewRenderer(Context context) : base(context) { }
        protected override global::Android.Webkit.WebView CreateNativeControl() => new global::Android.Webkit.WebView(Context);
        /// <summary>
        /// Only URL sources load; an HtmlWebViewSource, which Xamarin.Forms renders from its Html,
        /// is ignored here.
        /// </summary>
        void Load() { if (Control != null && Element?.Source is UrlWebViewSource url && !string.IsNullOrEmpty(url.Url)) Control.LoadUrl(url.Url); }
        protected override void OnElementChanged(ElementChangedEventArgs<WebView> e)
        {
            base.OnElementChanged(e);
            if (e.NewElement != null) Device.BeginInvokeOnMainThread(Load);
        }
        protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            base.OnElementPropertyChanged(sender, e);
            if (e.PropertyName == "Source") Load();
        }
    }

    /// <summary>TabbedPage with bottom tabs: a RelativeLayout holding a ViewPager (child 0) and a BottomNavigationView (child 1).</summary>
    public class TabbedPageRenderer : VisualElementRenderer<TabbedPage>
    {
        public TabbedPageRenderer(Context context) : base(context) { }
        protected global::Google.Android.Material.BottomNavigation.BottomNavigationView BottomNavigationView { get; private set; }
        protected override void OnElementChanged(ElementChangedEventArgs<TabbedPage> e)
        {
            if (e.NewElement != null && ChildCount == 0)
            {
                var bar = new RelativeLayout(Context);
                bar.AddView(new global::AndroidX.ViewPager.Widget.ViewPager(Context));
                bar.AddView(BottomNavigationView = new global::Google.Android.Material.BottomNavigation.BottomNavigationView(Context));
                AddView(bar);
            }
            if (e.NewElement != null)
            {
                BottomNavigationView.ClearMenu();
                var i = 0;
                foreach (var page in e.NewElement.Children) BottomNavigationView.AddMenuItem(i++, page.Title);
                BottomNavigationView.SelectedItemId = e.NewElement.Children.IndexOf(e.NewElement.CurrentPage);
            }
            base.OnElementChanged(e);
        }
        protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            base.OnElementPropertyChanged(sender, e);
            // No selection listener is attached, so a tap through BottomNavigationView.Select
            // changes only SelectedItemId and never TabbedPage.CurrentPage, and the ViewPager here
            // holds no pages. The library's renderer switches the page.
            if (e.PropertyName == "CurrentPage") BottomNavigationView.SelectedItemId = Element.Children.IndexOf(Element.CurrentPage);
        }
    }
}

namespace Xamarin.Forms.Platform.Android.AppLinks
{
    public static class AndroidAppLinks
    {
        public static bool IsInitialized { get; private set; }
        /// <summary>
        /// This only sets the flag, while Xamarin.Forms' version also gives the application its
        /// Android app-link store.
        /// </summary>
        public static void Init(Activity activity) => IsInitialized = true;
    }
}
