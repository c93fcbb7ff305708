// Stand-in for Prism.Navigation of Prism.Forms 7.2 (INavigationService, PageNavigationService, NavigationParameters,
// INavigationAware & co, the page registry) and Prism.IActiveAware: navigation really happens on the Xamarin.Forms
// pages (MainPage, NavigationPage stacks, the modal stack, TabbedPage tabs) and calls the pages' and view models' lifecycle.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Prism.Common;
using Prism.Ioc;
using Xamarin.Forms;

namespace Prism
{
    public interface IActiveAware
    {
        bool IsActive { get; set; }
        event EventHandler IsActiveChanged;
    }
}

namespace Prism.Navigation
{
    /// <summary>
    /// Prism's NavigationMode also has Forward and Refresh. In this stub Navigate sets only New and
    /// the back operations set only Back.
    /// </summary>
    public enum NavigationMode { Back, New }

    /// <summary>
    /// Prism's interface also declares GetValues&lt;T&gt; for all values under one key. Here only
    /// the first value under a key that converts to T is reachable through TryGetValue.
    /// </summary>
    public interface INavigationParameters : IEnumerable<KeyValuePair<string, object>>
    {
        void Add(string key, object value);
        bool ContainsKey(string key);
        int Count { get; }
        IEnumerable<string> Keys { get; }
        object this[string key] { get; }
        T GetValue<T>(string key);
        bool TryGetValue<T>(string key, out T value);
    }

    public class NavigationParameters : INavigationParameters
    {
        readonly List<KeyValuePair<string, object>> _entries = new List<KeyValuePair<string, object>>();
        internal NavigationMode Mode = NavigationMode.New;

        public NavigationParameters() { }
        /// <summary>Parses a query such as "?selectedTab=CartPage&amp;id=3".</summary>
        public NavigationParameters(string query)
        {
            foreach (var pair in (query ?? "").TrimStart('?').Split('&', StringSplitOptions.RemoveEmptyEntries))
            {
                var kv = pair.Split('=', 2);
                Add(Uri.UnescapeDataString(kv[0]), kv.Length > 1 ? Uri.UnescapeDataString(kv[1]) : null);
            }
        }

        public void Add(string key, object value) => _entries.Add(new KeyValuePair<string, object>(key, value));
        public bool ContainsKey(string key) => _entries.Any(e => e.Key == key);
        public int Count => _entries.Count;
        public IEnumerable<string> Keys => _entries.Select(e => e.Key);
        public object this[string key] => _entries.FirstOrDefault(e => e.Key == key).Value;
        public T GetValue<T>(string key) => TryGetValue<T>(key, out var v) ? v : default;
        public bool TryGetValue<T>(string key, out T value)
        {
            foreach (var e in _entries) if (e.Key == key && TryConvert(e.Value, out value)) return true;
            value = default;
            return false;
        }

        static bool TryConvert<T>(object o, out T value)
        {
            value = default;
            if (o is T t) { value = t; return true; }
            if (o == null) return !typeof(T).IsValueType || Nullable.GetUnderlyingType(typeof(T)) != null;
            var target = Nullable.GetUnderlyingType(typeof(T)) ?? typeof(T);
            try
            {
                value = (T)(target.IsEnum ? Enum.Parse(target, o.ToString(), true)
                    : Convert.ChangeType(o, target, System.Globalization.CultureInfo.InvariantCulture));
                return true;
            }
            catch (Exception) { return false; }
        }

        public IEnumerator<KeyValuePair<string, object>> GetEnumerator() => _entries.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

        internal static NavigationParameters From(INavigationParameters source, string query, NavigationMode mode)
        {
            var p = new NavigationParameters(query) { Mode = mode };
            if (source != null) foreach (var e in source) p.Add(e.Key, e.Value);
            return p;
        }
    }

    public static class NavigationParametersExtensions
    {
        public static NavigationMode GetNavigationMode(this INavigationParameters parameters) => (parameters as NavigationParameters)?.Mode ?? NavigationMode.New;
    }

    public interface INavigationResult { bool Success { get; } Exception Exception { get; } }
    public class NavigationResult : INavigationResult { public bool Success { get; set; } public Exception Exception { get; set; } }
    public class NavigationException : Exception { public NavigationException(string message, Exception inner = null) : base(message, inner) { } }

    public interface INavigatedAware { void OnNavigatedFrom(INavigationParameters parameters); void OnNavigatedTo(INavigationParameters parameters); }
    public interface INavigatingAware { void OnNavigatingTo(INavigationParameters parameters); }
    public interface INavigationAware : INavigatedAware { }
    public interface IInitialize { void Initialize(INavigationParameters parameters); }
    public interface IInitializeAsync { Task InitializeAsync(INavigationParameters parameters); }
    public interface IConfirmNavigation { bool CanNavigate(INavigationParameters parameters); }
    public interface IConfirmNavigationAsync { Task<bool> CanNavigateAsync(INavigationParameters parameters); }
    public interface IDestructible { void Destroy(); }
    public interface IPageAware { Page Page { get; set; } }

    public interface INavigationService
    {
        Task<INavigationResult> GoBackAsync();
        Task<INavigationResult> GoBackAsync(INavigationParameters parameters);
        Task<INavigationResult> NavigateAsync(Uri uri);
        Task<INavigationResult> NavigateAsync(Uri uri, INavigationParameters parameters);
        Task<INavigationResult> NavigateAsync(string name);
        Task<INavigationResult> NavigateAsync(string name, INavigationParameters parameters);
    }

    /// <summary>The overloads with useModalNavigation/animated, and GoBackToRootAsync.</summary>
    public interface IPlatformNavigationService : INavigationService
    {
        Task<INavigationResult> GoBackAsync(INavigationParameters parameters, bool? useModalNavigation, bool animated);
        Task<INavigationResult> GoBackToRootAsync(INavigationParameters parameters);
        Task<INavigationResult> NavigateAsync(string name, INavigationParameters parameters, bool? useModalNavigation, bool animated);
        Task<INavigationResult> NavigateAsync(Uri uri, INavigationParameters parameters, bool? useModalNavigation, bool animated);
    }

    public static class INavigationServiceExtensions
    {
        /// <summary>
        /// A service that does not implement IPlatformNavigationService gets NotSupportedException
        /// here, while Prism casts it directly and throws InvalidCastException.
        /// </summary>
        static IPlatformNavigationService P(INavigationService s) =>
            s as IPlatformNavigationService ?? throw new NotSupportedException("This navigation service has no platform overloads.");
        public static Task<INavigationResult> GoBackAsync(this INavigationService s, INavigationParameters parameters = null, bool? useModalNavigation = null, bool animated = true)
            => P(s).GoBackAsync(parameters, useModalNavigation, animated);
        public static Task<INavigationResult> GoBackToRootAsync(this INavigationService s, INavigationParameters parameters = null)
            => P(s).GoBackToRootAsync(parameters);
        public static Task<INavigationResult> NavigateAsync(this INavigationService s, string name, INavigationParameters parameters = null, bool? useModalNavigation = null, bool animated = true)
            => P(s).NavigateAsync(name, parameters, useModalNavigation, animated);
        public static Task<INavigationResult> NavigateAsync(this INavigationService s, Uri uri, INavigationParameters parameters = null, bool? useModalNavigation = null, bool animated = true)
            => P(s).NavigateAsync(uri, parameters, useModalNavigation, animated);
    }

    /// <summary>Navigation names → page types (filled by RegisterForNavigation).</summary>
    public static class PageNavigationRegistry
    {
        static readonly Dictionary<string, Type> _pages = new Dictionary<string, Type>();
        public static void Register(string name, Type pageType) { lock (_pages) _pages[name] = pageType; }
        /// <summary>
        /// Falls back to a case-insensitive match when the exact name is not registered, so
        /// "cartpage" finds a page registered as "CartPage". Prism's registry matches names
        /// exactly. If several keys differ only by case, the first in the dictionary's enumeration
        /// order wins.
        /// </summary>
        public static Type GetPageType(string name)
        {
            lock (_pages)
                return _pages.TryGetValue(name, out var t) ? t
                    : _pages.FirstOrDefault(kv => string.Equals(kv.Key, name, StringComparison.OrdinalIgnoreCase)).Value;
        }
    }

    /// <summary>A navigation service bound to one page (the page whose view model received it); null = the application's.</summary>
    public class PageNavigationService : IPlatformNavigationService, IPageAware
    {
        readonly IContainerProvider _container;
        Page _page;
        internal Element View; // a view (not a page) whose view model received this service: its page is found through its parents

        public PageNavigationService(IContainerProvider container) { _container = container; }

        /// <summary>
        /// Prism's service returns only the page assigned to it. Here a service given to a view's
        /// view model finds its page by walking up the parents of View when no page was set.
        /// </summary>
        public Page Page { get => _page ?? PageUtilities.GetParentPage(View); set => _page = value; }

        public Task<INavigationResult> GoBackAsync() => GoBackAsync(null, null, true);
        public Task<INavigationResult> GoBackAsync(INavigationParameters parameters) => GoBackAsync(parameters, null, true);
        public Task<INavigationResult> NavigateAsync(Uri uri) => NavigateAsync(uri, null, null, true);
        public Task<INavigationResult> NavigateAsync(Uri uri, INavigationParameters parameters) => NavigateAsync(uri, parameters, null, true);
        public Task<INavigationResult> NavigateAsync(string name) => NavigateAsync(name, null, null, true);
        public Task<INavigationResult> NavigateAsync(string name, INavigationParameters parameters) => NavigateAsync(name, parameters, null, true);

        public Task<INavigationResult> NavigateAsync(string name, INavigationParameters parameters, bool? useModalNavigation, bool animated)
            => Run("navigate to " + name, () => Navigate(UriParsingHelper.Parse(name), parameters, useModalNavigation, animated));
        public Task<INavigationResult> NavigateAsync(Uri uri, INavigationParameters parameters, bool? useModalNavigation, bool animated)
            => Run("navigate to " + uri, () => Navigate(UriParsingHelper.Parse(uri), parameters, useModalNavigation, animated));
        public Task<INavigationResult> GoBackAsync(INavigationParameters parameters, bool? useModalNavigation, bool animated)
            => Run("go back", () => GoBack(parameters, useModalNavigation, animated));
        public Task<INavigationResult> GoBackToRootAsync(INavigationParameters parameters)
            => Run("go back to root", () => GoBackToRoot(parameters));

        /// <summary>
        /// Besides returning the exception in the result, a failure is written to Console.Error,
        /// which Prism does not do. The active-aware state is synced after every attempt, whether
        /// it succeeded or failed.
        /// </summary>
        static async Task<INavigationResult> Run(string what, Func<Task> action)
        {
            try
            {
                await action();
                return new NavigationResult { Success = true };
            }
            catch (Exception e)
            {
                Console.Error.WriteLine($"[Prism] could not {what}: {e.GetBaseException().Message}");
                return new NavigationResult { Exception = e };
            }
            finally { PageUtilities.SyncActiveAware(); }
        }

        static Application App => Application.Current ?? throw new NavigationException("There is no Application.Current.");

        /// <summary>The page to navigate from: this service's page when it is on screen, else the page showing.</summary>
        protected virtual Page GetCurrentPage()
        {
            // Prism navigates from the assigned page, or MainPage when none is set. This stub
            // navigates from the visible leaf page instead when the assigned page is not on
            // screen, for example a page in a tab that is not selected.
            var page = Page;
            if (page == null) return Application.Current?.MainPage;
            return PageUtilities.IsShown(page) ? page : PageUtilities.VisibleLeaf() ?? page;
        }

        Page CreatePage(string name)
        {
            var type = PageNavigationRegistry.GetPageType(name)
                ?? throw new NavigationException($"No page is registered for navigation with the name '{name}'.");
            var page = (Page)_container.Resolve(type);
            PageUtilities.Prepare(page);
            return page;
        }

        async Task Navigate((bool Absolute, List<(string Name, string Query)> Segments) uri, INavigationParameters parameters, bool? useModal, bool animated)
        {
            var segments = uri.Segments;
            if (segments.Count == 0) throw new NavigationException("Nothing to navigate to.");
            var current = uri.Absolute ? null : GetCurrentPage();
            var leaving = uri.Absolute ? PageUtilities.VisibleLeaf() : current;
            var firstParams = NavigationParameters.From(parameters, segments[0].Query, NavigationMode.New);
            if (leaving != null && !await PageUtilities.CanNavigateAsync(leaving, firstParams))
                throw new NavigationException("The current page declined to navigate away.");

            int i = 0;
            while (i < segments.Count)
            {
                var created = new List<(Page Page, NavigationParameters Parameters)>();
                async Task<Page> Make((string Name, string Query) s)
                {
                    var p = NavigationParameters.From(parameters, s.Query, NavigationMode.New);
                    var pg = CreatePage(s.Name);
                    if (pg is TabbedPage tp && p.TryGetValue<string>("selectedTab", out var tab) && PageUtilities.FindTab(tp, tab) is Page t)
                        tp.CurrentPage = t;
                    await PageUtilities.OnInitializedAsync(pg, p);
                    created.Add((pg, p));
                    return pg;
                }

                var page = await Make(segments[i++]);
                var tail = page;
                while (i < segments.Count && tail is NavigationPage np)   // "NavigationPage/Page": the page goes inside
                {
                    var child = await Make(segments[i++]);
                    await PageUtilities.Own(() => np.Navigation.PushAsync(child, false));
                    tail = child;
                }
                if (i < segments.Count && tail is TabbedPage tabs && PageUtilities.FindTab(tabs, segments[i].Name) is Page selected)
                {
                    tabs.CurrentPage = selected;
                    i++;
                }

                if (current == null)
                {
                    var app = App;
                    var old = app.MainPage;
                    var gone = new List<Page>();
                    while (old != null && old.Navigation.ModalStack.Count > 0) gone.Add(await PageUtilities.Own(() => old.Navigation.PopModalAsync(false)));
                    app.MainPage = page;
                    if (leaving != null) PageUtilities.OnNavigatedFrom(leaving, firstParams, false);
                    if (old != null) gone.Add(old);
                    foreach (var g in gone) PageUtilities.DestroyPage(g);
                }
                else
                {
                    var host = current as NavigationPage ?? current.Parent as NavigationPage;
                    if (page is NavigationPage || host == null || useModal == true)
                        await PageUtilities.Own(() => (App.MainPage ?? current).Navigation.PushModalAsync(page, animated));
                    else
                    {
                        await PageUtilities.Own(() => host.Navigation.PushAsync(page, animated));
                        PageUtilities.SyncActiveAware(); // as in Forms, the pushed page is current (and active) before OnNavigatedTo
                    }
                    PageUtilities.OnNavigatedFrom(current, created[0].Parameters, false);
                }

                foreach (var (pg, p) in created)
                {
                    PageUtilities.OnNavigatedTo(pg, p, false);
                    if (pg is TabbedPage tp && tp.CurrentPage != null) PageUtilities.OnNavigatedTo(tp.CurrentPage, p, true);
                }
                PageUtilities.SyncActiveAware();
                current = PageUtilities.Leaf(page); // the rest of the uri continues from the page just shown
                useModal = null;
            }
        }

        async Task GoBack(INavigationParameters parameters, bool? useModal, bool animated)
        {
            var app = App;
            var page = GetCurrentPage() ?? throw new NavigationException("There is no page to go back from.");
            var p = NavigationParameters.From(parameters, null, NavigationMode.Back);
            if (!await PageUtilities.CanNavigateAsync(page, p)) throw new NavigationException("The current page declined to navigate away.");
            var host = page as NavigationPage ?? page.Parent as NavigationPage;
            var modal = useModal ?? (host == null || host.Navigation.NavigationStack.Count <= 1);
            Page popped, target;
            if (!modal)
            {
                if (host == null || host.Navigation.NavigationStack.Count <= 1) throw new NavigationException("There is no page to go back to.");
                popped = await PageUtilities.Own(() => host.Navigation.PopAsync(animated));
                target = host.CurrentPage;
            }
            else
            {
                var modals = app.MainPage?.Navigation.ModalStack ?? Array.Empty<Page>();
                if (modals.Count == 0) throw new NavigationException("There is no modal page to go back from.");
                target = modals.Count > 1 ? modals[modals.Count - 2] : app.MainPage;
                popped = await PageUtilities.Own(() => app.MainPage.Navigation.PopModalAsync(animated));
            }
            PageUtilities.OnNavigatedFrom(page, p, false);
            PageUtilities.OnNavigatedTo(PageUtilities.Leaf(target), p, false);
            if (popped != null) PageUtilities.DestroyPage(popped);
        }

        async Task GoBackToRoot(INavigationParameters parameters)
        {
            var page = GetCurrentPage() ?? throw new NavigationException("There is no page to go back from.");
            var host = page as NavigationPage ?? page.Parent as NavigationPage ?? throw new NavigationException("The page is not in a NavigationPage.");
            var stack = host.Navigation.NavigationStack.ToList();
            if (stack.Count <= 1) return;
            var p = NavigationParameters.From(parameters, null, NavigationMode.Back);
            if (!await PageUtilities.CanNavigateAsync(page, p)) throw new NavigationException("The current page declined to navigate away.");
            await PageUtilities.Own(() => host.Navigation.PopToRootAsync(false));
            PageUtilities.OnNavigatedFrom(page, p, false);
            PageUtilities.OnNavigatedTo(stack[0], p, false);
            foreach (var gone in Enumerable.Reverse(stack.Skip(1))) PageUtilities.DestroyPage(gone);
        }
    }
}
