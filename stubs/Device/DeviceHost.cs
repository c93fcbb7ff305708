// Stand-in for the Android device: creates MainActivity, runs OnCreate/OnStart/OnResume as Android would, and acts
// as the user on what the app shows (screen, tap, type, answer, back). Used by Program (stdin commands) and the tests.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows.Input;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace EldeVia.Device
{
    public sealed class DeviceHost
    {
        static readonly TimeSpan Timeout = TimeSpan.FromSeconds(30);

        public EldeVia.Droid.MainActivity Activity { get; private set; }

        /// <summary>Starts the app on the device, with Settings.API pointed at <paramref name="api"/>.</summary>
        public static DeviceHost Launch(string api) => Launch(api, null);

        /// <summary>Starts the app as a tapped app link (an https URL) or a tapped push notification (its intent) starts it.</summary>
        public static DeviceHost Launch(string api, Android.Content.Intent intent)
        {
            var host = new DeviceHost();
            // the phone's locale: en-US (prices in dollars), whatever the machine's
            System.Globalization.CultureInfo.DefaultThreadCurrentCulture = System.Globalization.CultureInfo.GetCultureInfo("en-US");
            MainThread.Invoke(() =>
            {
                Settings.API = api;
                Settings.PlacesAPI = api.TrimEnd('/') + "/maps/api/place/";
                host.Activity = new EldeVia.Droid.MainActivity();
                if (intent != null) host.Activity.Intent = intent;
                host.Activity.PerformCreate(null);
                host.Activity.PerformStart();
                host.Activity.PerformResume();
            });
            host.Settle();
            return host;
        }

        /// <summary>The messages the last command showed that are gone since (a timer cleared them): a label's text that is
        /// neither what the label showed before the command nor what it shows after, or left with its page, a toast that is gone.</summary>
        public List<string> Shown { get; private set; } = new List<string>();
        Dictionary<object, string> _shows = new Dictionary<object, string>();

        /// <summary>Waits until the app has finished what it was doing (or waits on a dialog), watching the messages it shows.</summary>
        public void Settle()
        {
            var seen = new List<KeyValuePair<object, string>>();
            var end = DateTime.UtcNow + Timeout;
            do
                while (!MainThread.RunUntilIdle(TimeSpan.FromMilliseconds(20)) && DateTime.UtcNow < end) seen.AddRange(Shows());
            while (MainThread.Invoke(Render) && DateTime.UtcNow < end);
            var before = _shows;
            _shows = Shows();
            // a label's text that is neither its text from before the command nor its text now, or gone with its page since
            Shown = seen.Where(s => s.Value != "" && s.Value != before.GetValueOrDefault(s.Key, "")
                    && (_shows.TryGetValue(s.Key, out var now) ? now != s.Value : before.ContainsKey(s.Key)))
                .Select(s => s.Value).Distinct().ToList();
        }

        // what each label of the page (or popup) on top shows ("" when hidden or blank), and the toasts
        Dictionary<object, string> Shows() => MainThread.Invoke(() =>
        {
            var shown = Visible(TopPage).ToList();
            var showing = shown.ToHashSet();
            var toasts = string.Join(" | ", DialogHost.Open.Where(d => d.Kind == "toast").Select(d => "toast: " + d.Message));
            return All(shown.FirstOrDefault()).OfType<Label>().Select(l => (Key: (object)l, Line: showing.Contains(l) ? Describe(l) ?? "" : ""))
                .Append(("toast", toasts)).ToDictionary(m => m.Key, m => m.Line);
        });

        // As Android shows a page, Forms gives each element on it, and the pages holding it (the tab shell), its exported
        // renderer, once; a web view without one gets the stock WebViewRenderer, which loads the page.
        static readonly System.Runtime.CompilerServices.ConditionalWeakTable<VisualElement, Xamarin.Forms.Platform.Android.IVisualElementRenderer> Renderers =
            new System.Runtime.CompilerServices.ConditionalWeakTable<VisualElement, Xamarin.Forms.Platform.Android.IVisualElementRenderer>();

        bool Render()
        {
            var added = false;
            var shells = new List<Element>();
            for (var p = Application.Current?.TopPage; p != null; p = p is NavigationPage n ? n.CurrentPage : (p as TabbedPage)?.CurrentPage) shells.Add(p);
            var popups = DialogHost.Open.Where(d => d.Kind == "popup").Select(d => d.Content).OfType<Element>();
            foreach (var v in shells.Concat(All(shells.LastOrDefault()).Skip(1)).Concat(popups.SelectMany(All)).OfType<VisualElement>())
            {
                if (Renderers.TryGetValue(v, out _)) continue;
                var r = Xamarin.Forms.Platform.Android.Platform.CreateRenderer(v, Activity);
                if (r == null && v is WebView w) { var stock = new Xamarin.Forms.Platform.Android.WebViewRenderer(Activity); stock.SetElement(w); r = stock; }
                if (r == null) continue;
                Renderers.Add(v, r);
                added = true;
            }
            return added;
        }

        static Xamarin.Forms.Platform.Android.WebViewRenderer WebRenderer(WebView w) =>
            Renderers.TryGetValue(w, out var r) ? r as Xamarin.Forms.Platform.Android.WebViewRenderer : null;

        static IEnumerable<Element> All(Element e) =>
            e == null ? Enumerable.Empty<Element>() : new[] { e }.Concat(e.LogicalChildren.ToList().SelectMany(All));

        /// <summary>The page on top: the modal page, else the current page of the main page's tabs and stacks.</summary>
        public Page TopPage => MainThread.Invoke(() => Inner(Application.Current?.TopPage));

        static Page Inner(Page page)
        {
            while (true)
            {
                if (page is NavigationPage nav && nav.CurrentPage != null) page = nav.CurrentPage;
                else if (page is TabbedPage tabs && tabs.CurrentPage != null) page = tabs.CurrentPage;
                else return page;
            }
        }

        IEnumerable<Element> Visible(Element root)
        {
            var popups = DialogHost.Open.Where(d => d.Kind == "popup").Select(d => d.Content).OfType<Element>().ToList();
            var roots = popups.Count > 0 ? new List<Element> { popups.Last() } : new List<Element> { root };
            foreach (var r in roots)
                foreach (var e in Walk(r)) yield return e;
        }

        static IEnumerable<Element> Walk(Element e)
        {
            if (e == null || e is VisualElement v && !v.IsVisible) yield break;
            yield return e;
            foreach (var c in e.LogicalChildren.ToList()) foreach (var d in Walk(c)) yield return d;
        }

        /// <summary>What the screen shows, a line an element.</summary>
        public string Screen() => MainThread.Invoke(() =>
        {
            var sb = new StringBuilder();
            var main = Application.Current?.TopPage;
            var tabs = FindTabs(main);
            var page = Inner(main);
            sb.AppendLine($"page: {page?.GetType().Name} \"{page?.Title}\"");
            if (tabs != null) sb.AppendLine("tabs: " + string.Join(" | ", tabs.Children.Select(t => (ReferenceEquals(t, tabs.CurrentPage) ? "*" : "") + t.Title)));
            // the badges Plugin.Badge's tab renderer draws, set on each tab's root page
            var badges = tabs?.Children.Select(t => (t.Title, Text: Plugin.Badge.Abstractions.TabBadge.GetBadgeText(t is NavigationPage n ? n.RootPage ?? t : t)))
                .Where(b => !string.IsNullOrEmpty(b.Text)).Select(b => $"{b.Title} {b.Text}").ToList();
            if (badges?.Count > 0) sb.AppendLine("badges: " + string.Join(" | ", badges));
            foreach (var e in Visible(page).Skip(1))
            {
                var line = Describe(e);
                if (line != null) sb.AppendLine(line);
            }
            foreach (var d in DialogHost.Open.Where(d => d.Kind != "popup"))
                sb.AppendLine($"{d.Kind}: {d.Title} | {d.Message} [{string.Join(" | ", d.Buttons)}]");
            return sb.ToString();
        });

        static TabbedPage FindTabs(Page page)
        {
            for (var p = page; p != null;)
            {
                if (p is TabbedPage t) return t;
                p = p is NavigationPage n ? n.CurrentPage : null;
            }
            return null;
        }

        static string Describe(Element e)
        {
            var name = string.IsNullOrEmpty(e.StyleId) ? "" : e.StyleId + ": ";
            switch (e)
            {
                case Button b: return string.IsNullOrEmpty(b.Text) ? null : $"button {name}[{b.Text}]";
                case Entry en: return $"entry {name}\"{en.Text}\" ({en.Placeholder})";
                case Editor ed: return $"editor {name}\"{ed.Text}\"";
                case Picker pk: return $"picker {name}{pk.SelectedItem} ({pk.Title})";
                case Switch sw: return $"switch {name}{(sw.IsToggled ? "on" : "off")}";
                case DatePicker dp: return $"date {name}{dp.Date:yyyy-MM-dd}";
                case ImageButton _: return string.IsNullOrEmpty(name) ? null : $"image button {e.StyleId}";
                case Label l: return string.IsNullOrWhiteSpace(l.DisplayText) ? null : $"label {name}{l.DisplayText.Trim()}";
                case Cell c: return c.ContextActions.Count == 0 ? "row:" : $"row: [{string.Join(" | ", c.ContextActions.Select(m => m.Text))}]";
                case WebView w: return $"web {name}{WebRenderer(w)?.Control?.Url ?? (w.Source as UrlWebViewSource)?.Url}";
                default: return null;
            }
        }

        /// <summary>Whether the element is <paramref name="target"/>: its name, or "name or button text@text" for the
        /// one in the list row (the element's item) that shows that text (on a label or button).</summary>
        static bool InRow(Element e, string target)
        {
            var at = target.IndexOf('@');
            var name = at < 0 ? target : target.Substring(0, at);
            if (e.StyleId != name && !(e is Button b && string.Equals(b.Text, name, StringComparison.OrdinalIgnoreCase))) return false;
            if (at < 0) return true;
            var row = e;
            while (row.Parent != null && ReferenceEquals(row.Parent.BindingContext, e.BindingContext)) row = row.Parent;
            var text = target.Substring(at + 1);
            return Walk(row).Any(x => ((x as Label)?.DisplayText ?? (x as Button)?.Text)?.IndexOf(text, StringComparison.OrdinalIgnoreCase) >= 0);
        }

        Element Find(string target)
        {
            var all = Visible(TopPage).ToList();
            return all.FirstOrDefault(e => e.StyleId == target)
                ?? all.FirstOrDefault(e => target.Contains('@') && InRow(e, target))
                ?? all.FirstOrDefault(e => e is Button b && b.Text != null && new[] { b.Text.Replace(Environment.NewLine, " "), b.Text.Split(Environment.NewLine)[0] }
                    .Any(t => string.Equals(t, target, StringComparison.OrdinalIgnoreCase)))
                ?? all.FirstOrDefault(e => e is Switch && e.Parent != null && e.Parent.LogicalChildren.OfType<Label>().Any(l => string.Equals(l.DisplayText?.Trim(), target, StringComparison.OrdinalIgnoreCase)))
                ?? all.FirstOrDefault(e => e is Label l && string.Equals(l.DisplayText?.Trim(), target, StringComparison.OrdinalIgnoreCase))
                ?? all.FirstOrDefault(e => e is InputView i && string.Equals(i.Placeholder, target, StringComparison.OrdinalIgnoreCase))
                ?? all.FirstOrDefault(e => e is Label l && (l.DisplayText?.IndexOf(target, StringComparison.OrdinalIgnoreCase) ?? -1) >= 0);
        }

        /// <summary>Runs what the element (by name or text), tab or toolbar item is wired to; a switch (by name or the
        /// label beside it) toggles.</summary>
        public void Tap(string target)
        {
            Press(target);
            Settle();
        }

        /// <summary>Taps, and returns the screen as soon as it shows <paramref name="text"/> (a message the app clears
        /// again after a while), else the screen once the app is idle; then lets the app finish.</summary>
        public string TapAndSee(string target, string text)
        {
            Press(target);
            var end = DateTime.UtcNow + Timeout;
            while (true)
            {
                var screen = Screen();
                if (screen.Contains(text)) { Settle(); return screen; }
                if (MainThread.RunUntilIdle(TimeSpan.FromMilliseconds(20)) || DateTime.UtcNow > end) return Screen();
            }
        }

        void Press(string target)
        {
            MainThread.Invoke(() =>
            {
                var tabs = FindTabs(Application.Current?.TopPage);
                var tab = tabs?.Children.FirstOrDefault(t => string.Equals(t.Title, target, StringComparison.OrdinalIgnoreCase));
                if (tab != null)
                {
                    // the tab bar of the shell's renderer takes the tap (a tap on the selected tab is a reselect)
                    if (Renderers.TryGetValue(tabs, out var r) && (r.ViewGroup.GetChildAt(0) as Android.Views.ViewGroup)?.GetChildAt(1) is Google.Android.Material.BottomNavigation.BottomNavigationView bar)
                        bar.Select(tabs.Children.IndexOf(tab));
                    else tabs.CurrentPage = tab;
                    return;
                }
                var tool = TopPage?.ToolbarItems.FirstOrDefault(t => string.Equals(t.Text, target, StringComparison.OrdinalIgnoreCase));
                if (tool != null) { tool.Activate(); return; }
                var e = Find(target) ?? throw new InvalidOperationException($"nothing named or showing \"{target}\"");
                for (var cur = e; cur != null; cur = cur.Parent)
                {
                    if (cur is Button b) { b.SendClicked(); return; }
                    if (cur is ImageButton ib) { ib.SendClicked(); return; }
                    if (cur is Switch sw) { sw.IsToggled = !sw.IsToggled; return; }
                    if (cur is View v && v.GestureRecognizers.OfType<TapGestureRecognizer>().FirstOrDefault() is TapGestureRecognizer g) { g.SendTapped(v); return; }
                    if (cur is Cell cell && cell.Parent is ListView list) { list.SendItemTapped(cell.BindingContext); return; }
                    if (cur is Page) break;
                }
                throw new InvalidOperationException($"\"{target}\" is not wired to anything");
            });
        }

        /// <summary>Types text into an entry (by name, placeholder or the label above it), or a date (yyyy-MM-dd) into a date picker (by name), or picks a picker's item (by name).</summary>
        public void Type(string target, string text, bool stay = false)
        {
            MainThread.Invoke(() =>
            {
                var all = Visible(TopPage).ToList();
                var date = all.OfType<DatePicker>().FirstOrDefault(d => d.StyleId == target);
                if (date != null) { date.Date = DateTime.Parse(text, System.Globalization.CultureInfo.InvariantCulture); return; }
                var picker = all.OfType<Picker>().FirstOrDefault(p => InRow(p, target));
                if (picker != null)
                {
                    var index = picker.Items.IndexOf(text);
                    picker.SelectedIndex = index >= 0 ? index : throw new InvalidOperationException($"\"{target}\" has no item \"{text}\"");
                    return;
                }
                var input = all.OfType<InputView>().FirstOrDefault(i => i.StyleId == target)
                    ?? all.OfType<InputView>().FirstOrDefault(i => string.Equals(i.Placeholder, target, StringComparison.OrdinalIgnoreCase))
                    ?? Below(all, target)
                    ?? throw new InvalidOperationException($"no entry \"{target}\"");
                input.Focus();
                input.Text = text;
                if (!stay) input.Unfocus();   // stay: the keyboard stays up, suggestions shown while typing stay open to tap
            });
            Settle();
        }

        /// <summary>The first entry or editor after the label showing <paramref name="label"/> (a trailing colon aside).</summary>
        static InputView Below(List<Element> all, string label)
        {
            var i = all.FindIndex(e => e is Label l && string.Equals(l.DisplayText?.Trim().TrimEnd(':').Trim(), label.Trim().TrimEnd(':').Trim(), StringComparison.OrdinalIgnoreCase));
            return i < 0 ? null : all.Skip(i + 1).OfType<InputView>().FirstOrDefault();
        }

        /// <summary>Answers the open alert or action sheet with the button text.</summary>
        public void Answer(string text)
        {
            if (!DialogHost.Answer(text)) throw new InvalidOperationException("no dialog is open");
            Settle();
        }

        /// <summary>Long-presses the list row showing <paramref name="row"/> and picks <paramref name="action"/> from its context menu.</summary>
        public void Hold(string row, string action)
        {
            MainThread.Invoke(() =>
            {
                var cell = Visible(TopPage).OfType<Cell>().FirstOrDefault(c => Walk(c).OfType<Label>().Any(l => (l.DisplayText?.IndexOf(row, StringComparison.OrdinalIgnoreCase) ?? -1) >= 0))
                    ?? throw new InvalidOperationException($"no row showing \"{row}\"");
                var item = cell.ContextActions.FirstOrDefault(m => string.Equals(m.Text, action, StringComparison.OrdinalIgnoreCase))
                    ?? throw new InvalidOperationException($"the row has no \"{action}\" action");
                item.Activate();
            });
            Settle();
        }

        /// <summary>Taps a link to <paramref name="url"/> in the web view on screen (the native web view goes there, unless its
        /// client takes the link over), else in the HTML label on screen whose text holds it.</summary>
        public void Follow(string url)
        {
            MainThread.Invoke(() =>
            {
                var all = Visible(TopPage).ToList();
                var r = all.OfType<WebView>().Select(WebRenderer).FirstOrDefault(x => x != null);
                if (r != null) { r.Control.FollowLink(url); return; }
                var html = all.OfType<LabelHtml.Forms.Plugin.Abstractions.HtmlLabel>().FirstOrDefault(l => l.Text?.Contains(url) == true)
                    ?? throw new InvalidOperationException($"no web view or link to \"{url}\" showing");
                html.SendNavigating(url);
            });
            Settle();
        }

        /// <summary>Presses Back.</summary>
        public void Back()
        {
            MainThread.Invoke(() => Activity.OnBackPressed());
            Settle();
        }

        /// <summary>The user leaves the app and comes back to it: Android pauses and resumes the activity.</summary>
        public void Resume()
        {
            MainThread.Invoke(() => { Activity.PerformPause(); Activity.PerformResume(); });
            Settle();
        }

        /// <summary>Taps, in the tile or row showing <paramref name="item"/>, what is named or showing <paramref name="target"/>
        /// (its text or image file), e.g. a listed item's quick-add icon.</summary>
        public void TapIn(string item, string target)
        {
            MainThread.Invoke(() =>
            {
                var all = Visible(TopPage).ToList();
                var label = all.FirstOrDefault(e => e is Label l && string.Equals(l.DisplayText?.Trim(), item, StringComparison.OrdinalIgnoreCase))
                    ?? throw new InvalidOperationException($"nothing showing \"{item}\"");
                bool Shows(Element e) => e.StyleId == target || e is Label l && string.Equals(l.DisplayText?.Trim(), target, StringComparison.OrdinalIgnoreCase)
                    || e is Button bt && string.Equals(bt.Text, target, StringComparison.OrdinalIgnoreCase)
                    || e is Image i && i.Source is FileImageSource f && f.File == target;
                // the tile is the outermost element bound to the same item as the label
                Element scope = label;
                while (scope.Parent != null && !(scope.Parent is Page) && ReferenceEquals(scope.Parent.BindingContext, label.BindingContext)) scope = scope.Parent;
                foreach (var e in Walk(scope).Where(Shows))
                    for (var cur = e; cur != null && !(cur is Page); cur = cur.Parent)
                    {
                        if (cur is Button b) { b.SendClicked(); return; }
                        if (cur is View v && v.GestureRecognizers.OfType<TapGestureRecognizer>().FirstOrDefault() is TapGestureRecognizer g) { g.SendTapped(v); return; }
                    }
                throw new InvalidOperationException($"nothing wired showing \"{target}\" by \"{item}\"");
            });
            Settle();
        }

        /// <summary>Types text into the search bar on screen and presses the keyboard's search key.</summary>
        public void Search(string text)
        {
            MainThread.Invoke(() =>
            {
                var bar = Visible(TopPage).OfType<SearchBar>().FirstOrDefault() ?? throw new InvalidOperationException("no search bar");
                bar.Text = text;
                bar.SendSearchButtonPressed();
            });
            Settle();
        }

        /// <summary>Opens an app link (https://www.farmshop.example/...): Android hands the running activity an ActionView intent.</summary>
        public void Link(string url)
        {
            MainThread.Invoke(() => Activity.PerformNewIntent(LinkIntent(url)));
            Settle();
        }

        /// <summary>Taps a push notification: the running activity gets an intent with its extras URL, TITLE and SentDate.</summary>
        public void Push(string url, string title)
        {
            MainThread.Invoke(() => Activity.PerformNewIntent(PushIntent(url, title)));
            Settle();
        }

        public static Android.Content.Intent LinkIntent(string url) =>
            new Android.Content.Intent(Android.Content.Intent.ActionView) { Data = Android.Net.Uri.Parse(url) };

        public static Android.Content.Intent PushIntent(string url, string title) => new Android.Content.Intent(Android.Content.Intent.ActionMain)
            .PutExtra("URL", url).PutExtra("TITLE", title).PutExtra("SentDate", DateTime.Now.ToString("MM/dd/yyyy HH:mm"));
    }
}
