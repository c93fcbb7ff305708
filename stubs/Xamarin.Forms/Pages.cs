// Stand-in for Xamarin.Forms pages and navigation (Page, ContentPage, NavigationPage, MultiPage<T>, TabbedPage,
// INavigation, MenuItem, ToolbarItem): real stacks, lifecycle hooks, back button and dialogs through DialogHost.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms.Internals;

namespace Xamarin.Forms
{
    public interface INavigation
    {
        IReadOnlyList<Page> ModalStack { get; }
        IReadOnlyList<Page> NavigationStack { get; }
        void InsertPageBefore(Page page, Page before);
        Task<Page> PopAsync();
        Task<Page> PopAsync(bool animated);
        Task<Page> PopModalAsync();
        Task<Page> PopModalAsync(bool animated);
        Task PopToRootAsync();
        Task PopToRootAsync(bool animated);
        Task PushAsync(Page page);
        Task PushAsync(Page page, bool animated);
        Task PushModalAsync(Page page);
        Task PushModalAsync(Page page, bool animated);
        void RemovePage(Page page);
    }

    /// <summary>A page's INavigation: stack operations go to the nearest NavigationPage, modal ones to the Application.</summary>
    internal sealed class NavigationProxy : INavigation
    {
        internal static readonly NavigationProxy Detached = new NavigationProxy(null);
        readonly Page _page;
        public NavigationProxy(Page page) { _page = page; }

        NavigationPage Nav
        {
            get
            {
                for (Element e = _page; e != null; e = e.Parent) if (e is NavigationPage np) return np;
                return null;
            }
        }
        NavigationPage NavOrThrow => Nav ?? throw new InvalidOperationException("PushAsync is not supported globally on Android, please use a NavigationPage.");
        static Application App => Application.Current ?? throw new InvalidOperationException("No Application.Current");

        public IReadOnlyList<Page> ModalStack => Application.Current?.ModalStack ?? new List<Page>();
        public IReadOnlyList<Page> NavigationStack => Nav?.Pages.ToList() ?? new List<Page>();
        public void InsertPageBefore(Page page, Page before) => NavOrThrow.InsertPageBefore(page, before);
        public Task<Page> PopAsync() => NavOrThrow.PopAsync();
        public Task<Page> PopAsync(bool animated) => NavOrThrow.PopAsync(animated);
        public Task<Page> PopModalAsync() => App.PopModalAsync();
        /// <summary>
        /// The animated flag is dropped here, and in the overload at 61, so the Application call is
        /// the same with or without animation; Xamarin.Forms passes the flag on.
        /// </summary>
        public Task<Page> PopModalAsync(bool animated) => App.PopModalAsync();
        public Task PopToRootAsync() => NavOrThrow.PopToRootAsync();
        public Task PopToRootAsync(bool animated) => NavOrThrow.PopToRootAsync(animated);
        public Task PushAsync(Page page) => NavOrThrow.PushAsync(page);
        public Task PushAsync(Page page, bool animated) => NavOrThrow.PushAsync(page, animated);
        public Task PushModalAsync(Page page) => App.PushModalAsync(page);
        public Task PushModalAsync(Page page, bool animated) => App.PushModalAsync(page);
        public void RemovePage(Page page) => NavOrThrow.RemovePage(page);
    }

    public class Page : VisualElement
    {
        IList<ToolbarItem> _toolbar;
        internal readonly NavigationProxy PageNavigation;

        public Page() { PageNavigation = new NavigationProxy(this); }

        public static readonly BindableProperty TitleProperty = BindableProperty.P<Page, string>(nameof(Title));
        public static readonly BindableProperty IconImageSourceProperty = BindableProperty.P<Page, ImageSource>(nameof(IconImageSource));
        public static readonly BindableProperty IconProperty = IconImageSourceProperty;
        public static readonly BindableProperty IsBusyProperty = BindableProperty.P<Page, bool>(nameof(IsBusy));
        public static readonly BindableProperty PaddingProperty = BindableProperty.P<Page, Thickness>(nameof(Padding));

        public string Title { get => (string)GetValue(TitleProperty); set => SetValue(TitleProperty, value); }
        public ImageSource IconImageSource { get => (ImageSource)GetValue(IconImageSourceProperty); set => SetValue(IconImageSourceProperty, value); }
        public FileImageSource Icon { get => GetValue(IconImageSourceProperty) as FileImageSource; set => SetValue(IconImageSourceProperty, value); }
        public bool IsBusy { get => (bool)GetValue(IsBusyProperty); set => SetValue(IsBusyProperty, value); }
        public Thickness Padding { get => (Thickness)GetValue(PaddingProperty); set => SetValue(PaddingProperty, value); }

        public IList<ToolbarItem> ToolbarItems => _toolbar ??= new OwnedList<ToolbarItem>(AddLogicalChild, RemoveLogicalChild);

        /// <summary>True between SendAppearing and SendDisappearing.</summary>
        public bool HasAppeared { get; private set; }
        public event EventHandler Appearing;
        public event EventHandler Disappearing;

        public void SendAppearing()
        {
            if (HasAppeared) return;
            HasAppeared = true;
            OnAppearing();
            Appearing?.Invoke(this, EventArgs.Empty);
        }

        public void SendDisappearing()
        {
            if (!HasAppeared) return;
            HasAppeared = false;
            OnDisappearing();
            Disappearing?.Invoke(this, EventArgs.Empty);
        }

        protected virtual void OnAppearing() { }
        protected virtual void OnDisappearing() { }

        public bool SendBackButtonPressed() => OnBackButtonPressed();
        protected virtual bool OnBackButtonPressed()
        {
            var app = Parent as Application;
            if (app == null || ReferenceEquals(this, app.MainPage) || !app.ModalStack.Contains(this)) return false;
            if (!ReferenceEquals(app.ModalStack.LastOrDefault(), this)) return false;
            _ = app.PopModalAsync();
            return true;
        }

        public Task DisplayAlert(string title, string message, string cancel)
            => DialogHost.Show("alert", title, message, cancel).Result;
        public async Task<bool> DisplayAlert(string title, string message, string accept, string cancel)
            => await DialogHost.Show("confirm", title, message, accept, cancel).Result == accept;
        public Task<string> DisplayActionSheet(string title, string cancel, string destruction, params string[] buttons)
            => DialogHost.Show("actionsheet", title, null, new[] { destruction }.Concat(buttons ?? new string[0]).Concat(new[] { cancel }).ToArray()).Result;
    }

    public class TemplatedPage : Page { }

    [ContentProperty(nameof(Content))]
    public class ContentPage : TemplatedPage
    {
        public static readonly BindableProperty ContentProperty = BindableProperty.P<ContentPage, View>(nameof(Content), changed: (p, o, n) =>
        {
            p.RemoveLogicalChild(o); p.AddLogicalChild(n);
        });
        public View Content { get => (View)GetValue(ContentProperty); set => SetValue(ContentProperty, value); }
    }

    public class NavigationPage : Page, IPageContainer<Page>
    {
        readonly List<Page> _stack = new List<Page>();

        public NavigationPage() { }
        public NavigationPage(Page root) { PushAsync(root); }

        public static readonly BindableProperty BarBackgroundColorProperty = BindableProperty.P<NavigationPage, Color>(nameof(BarBackgroundColor), Color.Default);
        public static readonly BindableProperty BarTextColorProperty = BindableProperty.P<NavigationPage, Color>(nameof(BarTextColor), Color.Default);
        public static readonly BindableProperty HasBackButtonProperty = BindableProperty.A<NavigationPage, bool>("HasBackButton", true);
        public static readonly BindableProperty HasNavigationBarProperty = BindableProperty.A<NavigationPage, bool>("HasNavigationBar", true);
        public static readonly BindableProperty TitleViewProperty = BindableProperty.A<NavigationPage, View>("TitleView", changed: (b, o, n) =>
        {
            if (b is Element e) { e.RemoveLogicalChild(o); e.AddLogicalChild(n); }
        });

        public Color BarBackgroundColor { get => (Color)GetValue(BarBackgroundColorProperty); set => SetValue(BarBackgroundColorProperty, value); }
        public Color BarTextColor { get => (Color)GetValue(BarTextColorProperty); set => SetValue(BarTextColorProperty, value); }
        public Page CurrentPage => _stack.LastOrDefault();
        public Page RootPage => _stack.FirstOrDefault();
        internal IReadOnlyList<Page> Pages => _stack;

        public static bool GetHasBackButton(Page page) => (bool)page.GetValue(HasBackButtonProperty);
        public static void SetHasBackButton(Page page, bool value) => page.SetValue(HasBackButtonProperty, value);
        public static bool GetHasNavigationBar(BindableObject page) => (bool)page.GetValue(HasNavigationBarProperty);
        public static void SetHasNavigationBar(BindableObject page, bool value) => page.SetValue(HasNavigationBarProperty, value);
        public static View GetTitleView(BindableObject bindable) => (View)bindable.GetValue(TitleViewProperty);
        public static void SetTitleView(BindableObject bindable, View value) => bindable.SetValue(TitleViewProperty, value);

        public event EventHandler<NavigationEventArgs> Pushed;
        public event EventHandler<NavigationEventArgs> Popped;
        public event EventHandler<NavigationEventArgs> PoppedToRoot;

        void Changed()
        {
            OnPropertyChanged(nameof(CurrentPage)); OnPropertyChanged(nameof(RootPage));
            Application.Current?.UpdateVisiblePages();
        }

        public Task PushAsync(Page page) => PushAsync(page, true);
        /// <summary>
        /// The returned task is already complete and the animated flag is ignored, so an await
        /// resumes at once; in Xamarin.Forms the task completes only once the platform has finished
        /// the push.
        /// </summary>
        public Task PushAsync(Page page, bool animated)
        {
            if (page == null) throw new ArgumentNullException(nameof(page));
            if (_stack.Contains(page)) throw new InvalidOperationException("Page must not already have a parent.");
            _stack.Add(page);
            AddLogicalChild(page);
            Changed();
            Pushed?.Invoke(this, new NavigationEventArgs(page));
            return Task.CompletedTask;
        }

        public Task<Page> PopAsync() => PopAsync(true);
        public Task<Page> PopAsync(bool animated)
        {
            if (_stack.Count <= 1) return Task.FromResult<Page>(null);
            var page = _stack[_stack.Count - 1];
            _stack.RemoveAt(_stack.Count - 1);
            Changed();
            RemoveLogicalChild(page);
            Popped?.Invoke(this, new NavigationEventArgs(page));
            return Task.FromResult(page);
        }

        public Task PopToRootAsync() => PopToRootAsync(true);
        public Task PopToRootAsync(bool animated)
        {
            if (_stack.Count <= 1) return Task.CompletedTask;
            var removed = _stack.Skip(1).ToList();
            _stack.RemoveRange(1, _stack.Count - 1);
            Changed();
            foreach (var p in removed) RemoveLogicalChild(p);
            PoppedToRoot?.Invoke(this, new NavigationEventArgs(RootPage));
            return Task.CompletedTask;
        }

        /// <summary>
        /// Removing the current page just drops it from the stack here. Xamarin.Forms instead pops
        /// it with PopAsync, and throws InvalidOperationException when that page is also the root.
        /// </summary>
        internal void RemovePage(Page page)
        {
            if (!_stack.Contains(page)) throw new ArgumentException("Page to remove must be contained on this Navigation Page");
            _stack.Remove(page);
            RemoveLogicalChild(page);
            Changed();
        }

        /// <summary>
        /// A page that is already in the stack is inserted a second time here, and a null page is
        /// not checked. Xamarin.Forms throws ArgumentNullException for a null page and
        /// ArgumentException for a page already on the stack.
        /// </summary>
        internal void InsertPageBefore(Page page, Page before)
        {
            var i = _stack.IndexOf(before);
            if (i < 0) throw new ArgumentException("before must be a child of the NavigationPage", nameof(before));
            _stack.Insert(i, page);
            AddLogicalChild(page);
            Changed();
        }

        protected override bool OnBackButtonPressed()
        {
            if (CurrentPage != null && CurrentPage.SendBackButtonPressed()) return true;
            if (_stack.Count > 1) { _ = PopAsync(); return true; }
            return base.OnBackButtonPressed();
        }
    }

    [ContentProperty(nameof(Children))]
    public abstract class MultiPage<T> : Page, IPageContainer<T> where T : Page
    {
        IList<T> _children;
        T _current;

        public IList<T> Children => _children ??= new OwnedList<T>(p =>
        {
            AddLogicalChild(p);
            if (_current == null) CurrentPage = p;
        }, p =>
        {
            RemoveLogicalChild(p);
            if (ReferenceEquals(_current, p)) CurrentPage = _children.FirstOrDefault();
        });

        public T CurrentPage
        {
            get => _current;
            set
            {
                if (ReferenceEquals(_current, value)) return;
                OnPropertyChanging();
                _current = value;
                OnPropertyChanged();
                Application.Current?.UpdateVisiblePages();
                OnCurrentPageChanged();
            }
        }

        public event EventHandler CurrentPageChanged;
        protected virtual void OnCurrentPageChanged() => CurrentPageChanged?.Invoke(this, EventArgs.Empty);

        protected override bool OnBackButtonPressed()
        {
            if (CurrentPage != null && CurrentPage.SendBackButtonPressed()) return true;
            return base.OnBackButtonPressed();
        }
    }

    public class TabbedPage : MultiPage<Page>
    {
        public static readonly BindableProperty BarBackgroundColorProperty = BindableProperty.P<TabbedPage, Color>(nameof(BarBackgroundColor), Color.Default);
        public static readonly BindableProperty BarTextColorProperty = BindableProperty.P<TabbedPage, Color>(nameof(BarTextColor), Color.Default);
        public Color BarBackgroundColor { get => (Color)GetValue(BarBackgroundColorProperty); set => SetValue(BarBackgroundColorProperty, value); }
        public Color BarTextColor { get => (Color)GetValue(BarTextColorProperty); set => SetValue(BarTextColorProperty, value); }
        public IPlatformElementConfiguration<TP, TabbedPage> On<TP>() where TP : IConfigPlatform => PlatformConfigurationRegistry<TP, TabbedPage>.For(this);
    }

    public class MenuItem : Element
    {
        public static readonly BindableProperty TextProperty = BindableProperty.P<MenuItem, string>(nameof(Text));
        public static readonly BindableProperty CommandProperty = BindableProperty.P<MenuItem, ICommand>(nameof(Command), changed: (m, o, n) => m.HookCommand(o, n));
        public static readonly BindableProperty CommandParameterProperty = BindableProperty.P<MenuItem, object>(nameof(CommandParameter));
        public static readonly BindableProperty IsDestructiveProperty = BindableProperty.P<MenuItem, bool>(nameof(IsDestructive));
        public static readonly BindableProperty IconImageSourceProperty = BindableProperty.P<MenuItem, ImageSource>(nameof(IconImageSource));
        public static readonly BindableProperty IsEnabledProperty = BindableProperty.P<MenuItem, bool>(nameof(IsEnabled), true);
        public string Text { get => (string)GetValue(TextProperty); set => SetValue(TextProperty, value); }
        public ICommand Command { get => (ICommand)GetValue(CommandProperty); set => SetValue(CommandProperty, value); }
        public object CommandParameter { get => GetValue(CommandParameterProperty); set => SetValue(CommandParameterProperty, value); }
        public bool IsDestructive { get => (bool)GetValue(IsDestructiveProperty); set => SetValue(IsDestructiveProperty, value); }
        public ImageSource IconImageSource { get => (ImageSource)GetValue(IconImageSourceProperty); set => SetValue(IconImageSourceProperty, value); }
        public FileImageSource Icon { get => GetValue(IconImageSourceProperty) as FileImageSource; set => SetValue(IconImageSourceProperty, value); }
        public bool IsEnabled { get => (bool)GetValue(IsEnabledProperty); set => SetValue(IsEnabledProperty, value); }
        public event EventHandler Clicked;

        void HookCommand(ICommand o, ICommand n)
        {
            if (o != null) o.CanExecuteChanged -= OnCanExecuteChanged;
            if (n != null) n.CanExecuteChanged += OnCanExecuteChanged;
            OnCanExecuteChanged(null, EventArgs.Empty);
        }
        void OnCanExecuteChanged(object s, EventArgs e) => IsEnabled = Command?.CanExecute(CommandParameter) ?? true;

        /// <summary>What a tap on the item does: Clicked, then the Command.</summary>
        public void Activate()
        {
            if (!IsEnabled) return;
            Clicked?.Invoke(this, EventArgs.Empty);
            if (Command != null && Command.CanExecute(CommandParameter)) Command.Execute(CommandParameter);
        }
    }

    public class ToolbarItem : MenuItem
    {
    }
}
