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
        public static DeviceHost Launch(string api)
        {
            var host = new DeviceHost();
            MainThread.Invoke(() =>
            {
                Settings.API = api;
                host.Activity = new EldeVia.Droid.MainActivity();
                host.Activity.PerformCreate(null);
                host.Activity.PerformStart();
                host.Activity.PerformResume();
            });
            host.Settle();
            return host;
        }

        /// <summary>Waits until the app has finished what it was doing (or waits on a dialog).</summary>
        public void Settle() => MainThread.RunUntilIdle(Timeout);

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
                case Label l: return string.IsNullOrWhiteSpace(l.DisplayText) ? null : $"label {name}{l.DisplayText.Trim()}";
                case Cell _: return "row:";
                default: return null;
            }
        }

        Element Find(string target)
        {
            var page = TopPage;
            var all = Visible(page).ToList();
            return all.FirstOrDefault(e => e.StyleId == target)
                ?? all.FirstOrDefault(e => e is Button b && string.Equals(b.Text, target, StringComparison.OrdinalIgnoreCase))
                ?? all.FirstOrDefault(e => e is Label l && string.Equals(l.DisplayText?.Trim(), target, StringComparison.OrdinalIgnoreCase))
                ?? all.FirstOrDefault(e => e is Label l && (l.DisplayText?.IndexOf(target, StringComparison.OrdinalIgnoreCase) ?? -1) >= 0);
        }

        /// <summary>Runs what the element (by name or text), tab or toolbar item is wired to.</summary>
        public void Tap(string target)
        {
            MainThread.Invoke(() =>
            {
                var tabs = FindTabs(Application.Current?.TopPage);
                var tab = tabs?.Children.FirstOrDefault(t => string.Equals(t.Title, target, StringComparison.OrdinalIgnoreCase));
                if (tab != null) { tabs.CurrentPage = tab; return; }
                var page = TopPage;
                var tool = page?.ToolbarItems.FirstOrDefault(t => string.Equals(t.Text, target, StringComparison.OrdinalIgnoreCase));
                if (tool != null) { tool.Activate(); return; }
                var e = Find(target) ?? throw new InvalidOperationException($"nothing named or showing \"{target}\"");
                for (var cur = e; cur != null; cur = cur.Parent)
                {
                    if (cur is Button b) { b.SendClicked(); return; }
                    if (cur is View v && v.GestureRecognizers.OfType<TapGestureRecognizer>().FirstOrDefault() is TapGestureRecognizer g) { g.SendTapped(v); return; }
                    if (cur is Cell cell && cell.Parent is ListView list) { list.SendItemTapped(cell.BindingContext); return; }
                    if (cur is Page) break;
                }
                throw new InvalidOperationException($"\"{target}\" is not wired to anything");
            });
            Settle();
        }

        /// <summary>Types text into an entry (by name or placeholder).</summary>
        public void Type(string target, string text)
        {
            MainThread.Invoke(() =>
            {
                var all = Visible(TopPage).ToList();
                var input = all.OfType<InputView>().FirstOrDefault(i => i.StyleId == target)
                    ?? all.OfType<InputView>().FirstOrDefault(i => string.Equals(i.Placeholder, target, StringComparison.OrdinalIgnoreCase))
                    ?? throw new InvalidOperationException($"no entry \"{target}\"");
                input.Focus();
                input.Text = text;
                input.Unfocus();
            });
            Settle();
        }

        /// <summary>Answers the open alert or action sheet with the button text.</summary>
        public void Answer(string text)
        {
            if (!DialogHost.Answer(text)) throw new InvalidOperationException("no dialog is open");
            Settle();
        }

        /// <summary>Presses Back.</summary>
        public void Back()
        {
            MainThread.Invoke(() => Activity.OnBackPressed());
            Settle();
        }
    }
}
