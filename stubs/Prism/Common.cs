// Stand-in for Prism.Common of Prism.Forms 7.2 (UriParsingHelper, PageUtilities): parsing navigation uris and calling
// the lifecycle interfaces on pages and their view models; also what Prism's page behaviors do (IActiveAware on tabs
// and NavigationPage stacks, the lifecycle when a page is popped by Back or by the app itself).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Prism.Mvvm;
using Prism.Navigation;
using Xamarin.Forms;

namespace Prism.Common
{
    public static class UriParsingHelper
    {
        /// <summary>"A/B?x=1", "/A" and "app:///A?selectedTab=B" → (absolute, [(name, query)]).</summary>
        public static (bool Absolute, List<(string Name, string Query)> Segments) Parse(string uri)
        {
            if (string.IsNullOrWhiteSpace(uri)) throw new NavigationException("The navigation uri is empty.");
            uri = uri.Trim();
            var absolute = false;
            var scheme = uri.IndexOf("://", StringComparison.Ordinal);
            if (scheme >= 0)
            {
                var rest = uri.Substring(scheme + 3);
                var slash = rest.IndexOf('/');
                uri = slash < 0 ? "" : rest.Substring(slash + 1);
                absolute = true;
            }
            else if (uri.StartsWith("/")) absolute = true;
            var segments = new List<(string, string)>();
            foreach (var part in uri.Split('/', StringSplitOptions.RemoveEmptyEntries))
            {
                var q = part.IndexOf('?');
                segments.Add(q < 0 ? (Uri.UnescapeDataString(part), null) : (Uri.UnescapeDataString(part.Substring(0, q)), part.Substring(q)));
            }
            return (absolute, segments);
        }

        public static (bool Absolute, List<(string Name, string Query)> Segments) Parse(Uri uri) => Parse(uri.OriginalString);
    }

    public static class PageUtilities
    {
        static int _ownOperations;
        static readonly ConditionalWeakTable<Page, object> _prepared = new ConditionalWeakTable<Page, object>();

        /// <summary>Runs a push/pop of the navigation service (the system-Back handling then stays out of it).</summary>
        internal static async Task Own(Func<Task> op) { _ownOperations++; try { await op(); } finally { _ownOperations--; } }
        internal static async Task<T> Own<T>(Func<Task<T>> op) { _ownOperations++; try { return await op(); } finally { _ownOperations--; } }

        /// <summary>The page and its view model (unless the view model is only inherited from the parent).</summary>
        static IEnumerable<object> ViewAndViewModel(Page page)
        {
            yield return page;
            var vm = page.BindingContext;
            // Prism calls the action on any BindingContext that is a T, even one inherited from
            // the parent. This stub skips that case and also a page that is its own
            // BindingContext.
            if (vm != null && !ReferenceEquals(vm, page) && !(page.Parent is BindableObject parent && ReferenceEquals(parent.BindingContext, vm)))
                yield return vm;
        }

        public static void InvokeViewAndViewModelAction<T>(Page page, Action<T> action) where T : class
        {
            if (page == null) return;
            foreach (var o in ViewAndViewModel(page).ToList()) if (o is T t) action(t);
        }

        static IEnumerable<Page> ChildPages(Page page) =>
            page is TabbedPage tp ? tp.Children.ToList()
            : page is NavigationPage np ? np.Navigation.NavigationStack.ToList()
            : Enumerable.Empty<Page>();

        /// <summary>IInitializeAsync, IInitialize, INavigatingAware on the page, its tabs and its NavigationPage stack.</summary>
        public static async Task OnInitializedAsync(Page page, INavigationParameters parameters)
        {
            foreach (var o in ViewAndViewModel(page).ToList())
            {
                if (o is IInitializeAsync ia) await ia.InitializeAsync(parameters);
                if (o is IInitialize i) i.Initialize(parameters);
                if (o is INavigatingAware na) na.OnNavigatingTo(parameters);
            }
            foreach (var child in ChildPages(page)) await OnInitializedAsync(child, parameters);
        }

        public static void OnNavigatedTo(Page page, INavigationParameters parameters, bool intoCurrentChild)
        {
            InvokeViewAndViewModelAction<INavigatedAware>(page, a => a.OnNavigatedTo(parameters));
            if (intoCurrentChild && CurrentChild(page) is Page child) OnNavigatedTo(child, parameters, true);
        }

        public static void OnNavigatedFrom(Page page, INavigationParameters parameters, bool intoCurrentChild)
        {
            InvokeViewAndViewModelAction<INavigatedAware>(page, a => a.OnNavigatedFrom(parameters));
            if (intoCurrentChild && CurrentChild(page) is Page child) OnNavigatedFrom(child, parameters, true);
        }

        public static async Task<bool> CanNavigateAsync(Page page, INavigationParameters parameters)
        {
            foreach (var o in ViewAndViewModel(page).ToList())
            {
                if (o is IConfirmNavigationAsync ca && !await ca.CanNavigateAsync(parameters)) return false;
                if (o is IConfirmNavigation c && !c.CanNavigate(parameters)) return false;
            }
            return true;
        }

        /// <summary>IDestructible on the page's children, then on the page and its view model.</summary>
        public static void DestroyPage(Page page)
        {
            // Prism's DestroyPage also clears the page's Behaviors and sets its BindingContext to
            // null; this stub leaves both in place.
            foreach (var child in ChildPages(page).Reverse()) DestroyPage(child);
            InvokeViewAndViewModelAction<IDestructible>(page, d => d.Destroy());
        }

        static Page CurrentChild(Page page) => page is TabbedPage tp ? tp.CurrentPage : page is NavigationPage np ? np.CurrentPage : null;

        /// <summary>The innermost current page: through NavigationPage.CurrentPage and TabbedPage.CurrentPage.</summary>
        public static Page Leaf(Page page) => CurrentChild(page) is Page child ? Leaf(child) : page;

        static IReadOnlyList<Page> ModalStack => Application.Current?.MainPage?.Navigation.ModalStack ?? Array.Empty<Page>();

        /// <summary>The page on screen: the innermost current page of the top modal page, else of MainPage.</summary>
        public static Page VisibleLeaf()
        {
            var modals = ModalStack;
            var top = modals.Count > 0 ? modals[modals.Count - 1] : Application.Current?.MainPage;
            return top == null ? null : Leaf(top);
        }

        /// <summary>True when the page is MainPage, a modal page, or inside one of them.</summary>
        public static bool IsShown(Page page)
        {
            var root = page;
            while (root.Parent is Page parent) root = parent;
            return root == Application.Current?.MainPage || ModalStack.Contains(root);
        }

        public static Page GetParentPage(Element element)
        {
            for (var e = element; e != null; e = e.Parent) if (e is Page p) return p;
            return null;
        }

        /// <summary>The tab showing the page registered as <paramref name="name"/> (or of that type name).</summary>
        public static Page FindTab(TabbedPage tabbedPage, string name)
        {
            var type = PageNavigationRegistry.GetPageType(name);
            bool Is(Page p) => p != null && (p.GetType() == type || p.GetType().Name == name);
            return tabbedPage.Children.FirstOrDefault(c => Is(c) || (c is NavigationPage np && Is(np.RootPage)));
        }

        /// <summary>A page made by navigation: view models autowired (also its XAML tabs and stack), behaviors attached.</summary>
        public static void Prepare(Page page)
        {
            if (ViewModelLocator.GetAutowireViewModel(page) == null) ViewModelLocator.SetAutowireViewModel(page, true);
            foreach (var child in ChildPages(page)) Prepare(child);
            if (_prepared.TryGetValue(page, out _)) return;
            _prepared.Add(page, null);
            if (page is TabbedPage tabs) tabs.PropertyChanged += (s, e) => { if (e.PropertyName == nameof(TabbedPage.CurrentPage)) SyncActiveAware(); };
            if (page is NavigationPage nav)
            {
                nav.Pushed += (s, e) => { if (_ownOperations == 0) SyncActiveAware(); };
                nav.Popped += (s, e) => { if (_ownOperations == 0) SystemGoBack(e.Page, nav.CurrentPage); };
                nav.PoppedToRoot += (s, e) => { if (_ownOperations == 0) SyncActiveAware(); };
            }
        }

        /// <summary>A modal page popped by Back or by the app itself (Application.ModalPopped).</summary>
        public static void OnModalPopped(Page modal) { if (_ownOperations == 0) SystemGoBack(modal, VisibleLeaf()); }

        /// <summary>A page popped by Back or by the app itself: the lifecycle Prism's go-back would have run.</summary>
        static void SystemGoBack(Page popped, Page current)
        {
            var p = new NavigationParameters { Mode = NavigationMode.Back };
            OnNavigatedFrom(Leaf(popped), p, false);
            if (current != null) OnNavigatedTo(current, p, false);
            DestroyPage(popped);
            SyncActiveAware();
        }

        /// <summary>IActiveAware: the current tab of a TabbedPage and the current page of a NavigationPage are active, the others not.</summary>
        public static void SyncActiveAware()
        {
            var app = Application.Current;
            if (app?.MainPage == null) return;
            foreach (var root in new[] { app.MainPage }.Concat(ModalStack).ToList()) SyncChildren(root, true);
        }

        static void SyncChildren(Page page, bool active)
        {
            var current = CurrentChild(page);
            foreach (var child in ChildPages(page))
            {
                var childActive = active && child == current;
                InvokeViewAndViewModelAction<IActiveAware>(child, a => { if (a.IsActive != childActive) a.IsActive = childActive; });
                SyncChildren(child, childActive);
            }
        }
    }
}
