// Stand-in for Xamarin.Forms (Application, AppLinks/AppLinkEntry, MessagingCenter, DependencyService): the app object
// with MainPage, Resources, the modal stack, lifecycle hooks the host calls, and page appearing/disappearing.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Xamarin.Forms.Internals;

namespace Xamarin.Forms
{
    /// <summary>
    /// Mimics the parts of Xamarin.Forms' Application that the app drives: MainPage and a modal
    /// stack whose changes recompute the chain of shown pages and send Appearing/Disappearing,
    /// lifecycle calls made by the host, an in-memory link registry, MessagingCenter over weak
    /// subscriber references, and a DependencyService that asks a resolver first and then falls
    /// back to registered or [Dependency] types.
    /// </summary>
    public interface IAppLinkEntry
    {
        Uri AppLinkUri { get; set; }
        string Description { get; set; }
        bool IsLinkActive { get; set; }
        string Title { get; set; }
    }

    public class AppLinkEntry : IAppLinkEntry
    {
        public Uri AppLinkUri { get; set; }
        public string Description { get; set; }
        public bool IsLinkActive { get; set; }
        public string Title { get; set; }
        public static AppLinkEntry FromUri(Uri uri) => new AppLinkEntry { AppLinkUri = uri };
        public override string ToString() => AppLinkUri?.ToString();
    }

    public interface IAppLinks
    {
        void DeregisterLink(IAppLinkEntry appLink);
        void DeregisterLink(Uri appLinkUri);
        void RegisterLink(IAppLinkEntry appLink);
    }

    /// <summary>Keeps registered links in a list (no OS index here).</summary>
    public sealed class AppLinksRegistry : IAppLinks
    {
        public List<IAppLinkEntry> Links { get; } = new List<IAppLinkEntry>();
        public void DeregisterLink(IAppLinkEntry appLink) => Links.Remove(appLink);
        public void DeregisterLink(Uri appLinkUri) => Links.RemoveAll(l => l.AppLinkUri == appLinkUri);
        public void RegisterLink(IAppLinkEntry appLink) { DeregisterLink(appLink.AppLinkUri); Links.Add(appLink); }
    }

    public class Application : Element
    {
        static Application _current;
        Page _mainPage;
        readonly List<Page> _modal = new List<Page>();
        List<Page> _visible = new List<Page>();

        public Application() { Current = this; }

        public static Application Current { get => _current; set => _current = value; }
        /// <summary>
        /// Xamarin.Forms has a get-only AppLinks that comes from the platform and throws
        /// ArgumentException when none is set up; here it is settable and defaults to an in-memory
        /// AppLinksRegistry.
        /// </summary>
        public IAppLinks AppLinks { get; set; } = new AppLinksRegistry();
        public bool IsStarted { get; private set; }

        public event EventHandler<ModalPushedEventArgs> ModalPushed;
        public event EventHandler<ModalPoppedEventArgs> ModalPopped;

        public Page MainPage
        {
            get => _mainPage;
            set
            {
                if (ReferenceEquals(_mainPage, value)) return;
                OnPropertyChanging();
                if (_mainPage != null) RemoveLogicalChild(_mainPage);
                _mainPage = value;
                if (value != null) AddLogicalChild(value);
                OnPropertyChanged();
                UpdateVisiblePages();
            }
        }

        public ResourceDictionary Resources { get => OwnResources; set => OwnResources = value; }

        // ---- modal stack -----------------------------------------------------------------------------------------
        public IReadOnlyList<Page> ModalStack => _modal.ToList();

        internal Task PushModalAsync(Page page)
        {
            _modal.Add(page);
            AddLogicalChild(page);
            UpdateVisiblePages();
            ModalPushed?.Invoke(this, new ModalPushedEventArgs(page));
            return Task.CompletedTask;
        }

        internal Task<Page> PopModalAsync()
        {
            if (_modal.Count == 0) throw new InvalidOperationException("PopModalAsync failed because modal stack is currently empty.");
            var page = _modal[_modal.Count - 1];
            _modal.RemoveAt(_modal.Count - 1);
            UpdateVisiblePages();
            RemoveLogicalChild(page);
            ModalPopped?.Invoke(this, new ModalPoppedEventArgs(page));
            return Task.FromResult(page);
        }

        /// <summary>The page the user sees: the top modal page, else MainPage.</summary>
        public Page TopPage => _modal.LastOrDefault() ?? _mainPage;

        /// <summary>Recomputes which pages show and sends Disappearing/Appearing to those that changed.</summary>
        public void UpdateVisiblePages()
        {
            var now = new List<Page>();
            for (var p = TopPage; p != null && !now.Contains(p); p = ShownChild(p)) now.Add(p);
            var old = _visible;
            _visible = now;
            // a handler may navigate again; then the nested call has taken over
            foreach (var p in Enumerable.Reverse(old)) if (!now.Contains(p) && ReferenceEquals(_visible, now)) p.SendDisappearing();
            foreach (var p in now) if (!old.Contains(p) && ReferenceEquals(_visible, now)) p.SendAppearing();
        }

        static Page ShownChild(Page p) => p is NavigationPage np ? np.CurrentPage : p is IPageContainer<Page> mp ? mp.CurrentPage : null;

        /// <summary>What Android's Back does: asks the top page; returns false when nothing handled it (the app would close).</summary>
        public bool SendBackButtonPressed() => TopPage?.SendBackButtonPressed() ?? false;

        // ---- lifecycle -------------------------------------------------------------------------------------------
        public void SendStart() { IsStarted = true; OnStart(); }
        /// <summary>
        /// Xamarin.Forms also saves Application.Properties on sleep; this stub only calls OnSleep.
        /// </summary>
        public void SendSleep() => OnSleep();
        public void SendResume() => OnResume();
        public void SendOnAppLinkRequestReceived(Uri uri) => OnAppLinkRequestReceived(uri);
        protected virtual void OnStart() { }
        protected virtual void OnSleep() { }
        protected virtual void OnResume() { }
        protected virtual void OnAppLinkRequestReceived(Uri uri) { }

        public IPlatformElementConfiguration<T, Application> On<T>() where T : IConfigPlatform => PlatformConfigurationRegistry<T, Application>.For(this);
    }

    public interface IPageContainer<out T> where T : Page { T CurrentPage { get; } }

    public static class MessagingCenter
    {
        sealed class Sub { public WeakReference Subscriber; public string Message; public Type SenderType; public Type ArgType; public Delegate Callback; public object Source; }
        static readonly List<Sub> Subs = new List<Sub>();

        /// <summary>
        /// Xamarin.Forms throws ArgumentNullException for a null sender; this stub delivers it,
        /// reaching only subscriptions that have no source.
        /// </summary>
        public static void Send<TSender, TArgs>(TSender sender, string message, TArgs args) where TSender : class => Deliver(typeof(TSender), typeof(TArgs), sender, message, args, true);
        public static void Send<TSender>(TSender sender, string message) where TSender : class => Deliver(typeof(TSender), null, sender, message, null, false);

        public static void Subscribe<TSender, TArgs>(object subscriber, string message, Action<TSender, TArgs> callback, TSender source = null) where TSender : class
            => Add(subscriber, message, typeof(TSender), typeof(TArgs), callback, source);
        public static void Subscribe<TSender>(object subscriber, string message, Action<TSender> callback, TSender source = null) where TSender : class
            => Add(subscriber, message, typeof(TSender), null, callback, source);

        public static void Unsubscribe<TSender, TArgs>(object subscriber, string message) where TSender : class => Remove(subscriber, message, typeof(TSender), typeof(TArgs));
        public static void Unsubscribe<TSender>(object subscriber, string message) where TSender : class => Remove(subscriber, message, typeof(TSender), null);

        static void Add(object subscriber, string message, Type sender, Type arg, Delegate cb, object source)
        {
            // Xamarin.Forms also rejects a null callback; this stub stores it, and a later send to
            // that subscription then throws.
            if (subscriber == null) throw new ArgumentNullException(nameof(subscriber));
            lock (Subs) Subs.Add(new Sub { Subscriber = new WeakReference(subscriber), Message = message, SenderType = sender, ArgType = arg, Callback = cb, Source = source });
        }

        static void Remove(object subscriber, string message, Type sender, Type arg)
        {
            lock (Subs) Subs.RemoveAll(s => s.Message == message && s.SenderType == sender && s.ArgType == arg && (!s.Subscriber.IsAlive || ReferenceEquals(s.Subscriber.Target, subscriber)));
        }

        static void Deliver(Type senderType, Type argType, object sender, string message, object args, bool hasArgs)
        {
            List<Sub> list;
            lock (Subs) { Subs.RemoveAll(s => !s.Subscriber.IsAlive); list = Subs.Where(s => s.Message == message && s.SenderType == senderType && s.ArgType == argType).ToList(); }
            foreach (var s in list)
            {
                if (s.Source != null && !ReferenceEquals(s.Source, sender)) continue;
                if (hasArgs) s.Callback.DynamicInvoke(sender, args); else s.Callback.DynamicInvoke(sender);
            }
        }
    }

    public enum DependencyFetchTarget { GlobalInstance, NewInstance }

    [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
    public class DependencyAttribute : Attribute
    {
        public DependencyAttribute(Type implementorType) { Implementor = implementorType; }
        public Type Implementor { get; }
    }

    public static class DependencyService
    {
        static readonly object Gate = new object();
        static readonly List<Type> Types = new List<Type>();
        static readonly Dictionary<Type, Type> Map = new Dictionary<Type, Type>();
        static readonly Dictionary<Type, object> Singletons = new Dictionary<Type, object>();
        static readonly HashSet<Assembly> Scanned = new HashSet<Assembly>();

        /// <summary>Optional resolver consulted first by Resolve (e.g. the app's container).</summary>
        public static Func<Type, object> Resolver { get; set; }

        public static void Register<T>() where T : class => Register(typeof(T), typeof(T));
        public static void Register<T, TImpl>() where T : class where TImpl : class, T => Register(typeof(T), typeof(TImpl));
        public static void RegisterSingleton<T>(T instance) where T : class { lock (Gate) { Map[typeof(T)] = instance.GetType(); Singletons[typeof(T)] = instance; } }
        static void Register(Type iface, Type impl) { lock (Gate) { Map[iface] = impl; if (!Types.Contains(impl)) Types.Add(impl); } }

        public static T Resolve<T>(DependencyFetchTarget fallbackFetchTarget = DependencyFetchTarget.GlobalInstance) where T : class
        {
            T r = null;
            // Xamarin.Forms has no Resolver property and lets a resolver's exception propagate;
            // here Resolver is asked before DependencyResolver, and an exception or a result that
            // is not a T falls back to Get.
            try { r = (Resolver?.Invoke(typeof(T)) ?? Internals.DependencyResolver.Resolve(typeof(T))) as T; } catch { }
            return r ?? Get<T>(fallbackFetchTarget);
        }

        public static T Get<T>(DependencyFetchTarget fetchTarget = DependencyFetchTarget.GlobalInstance) where T : class
        {
            lock (Gate)
            {
                Scan();
                if (!Map.TryGetValue(typeof(T), out var impl))
                {
                    impl = Types.FirstOrDefault(t => typeof(T).IsAssignableFrom(t));
                    if (impl == null) return null;
                    Map[typeof(T)] = impl;
                }
                if (fetchTarget == DependencyFetchTarget.NewInstance) return (T)Activator.CreateInstance(impl, true);
                if (!Singletons.TryGetValue(typeof(T), out var o)) Singletons[typeof(T)] = o = Activator.CreateInstance(impl, true);
                return (T)o;
            }
        }

        static void Scan()
        {
            foreach (var a in AppDomain.CurrentDomain.GetAssemblies())
            {
                if (!Scanned.Add(a) || a.IsDynamic) continue;
                IEnumerable<DependencyAttribute> attrs;
                try { attrs = a.GetCustomAttributes<DependencyAttribute>().ToList(); } catch { continue; }
                foreach (var d in attrs) if (d.Implementor != null && !Types.Contains(d.Implementor)) Types.Add(d.Implementor);
            }
        }
    }
}

namespace Xamarin.Forms.Internals
{
    /// <summary>Lets a container (Prism) answer DependencyService.Resolve.</summary>
    public static class DependencyResolver
    {
        static Func<Type, object[], object> _resolver;
        public static void ResolveUsing(Func<Type, object[], object> resolver) => _resolver = resolver;
        public static void ResolveUsing(Func<Type, object> resolver) => _resolver = (t, args) => resolver(t);
        public static object Resolve(Type type, params object[] args) => _resolver?.Invoke(type, args);
    }
}
