// Stand-in for Rg.Plugins.Popup (Pages.PopupPage, Contracts.IPopupNavigation, Services.PopupNavigation.Instance,
// Animations.ScaleAnimation, Enums.MoveAnimationOptions): a real popup stack without drawing. Each popup shown is
// also registered with Xamarin.Forms.Internals.DialogHost as kind "popup" (title = the page's Title or type name, Content = the page)
// so the device can print it; answering that dialog closes the popup. Popup.Init / SendBackPressed belong to the
// Android side. Prism.Plugin.Popups and Rg.Plugins.Popup.Extensions appear in the shared part only as usings.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using Rg.Plugins.Popup.Animations;
using Rg.Plugins.Popup.Contracts;
using Rg.Plugins.Popup.Enums;
using Rg.Plugins.Popup.Pages;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace Rg.Plugins.Popup.Enums
{
    public enum MoveAnimationOptions { Center, Left, Top, Right, Bottom }
}

namespace Rg.Plugins.Popup.Animations
{
    public interface IPopupAnimation { }

    public class FadeAnimation : IPopupAnimation
    {
        public uint DurationIn { get; set; } = 200;
        public uint DurationOut { get; set; } = 200;
        public Easing EasingIn { get; set; } = Easing.Linear;
        public Easing EasingOut { get; set; } = Easing.Linear;
        public bool HasBackgroundAnimation { get; set; } = true;
    }

    public class ScaleAnimation : FadeAnimation
    {
        public MoveAnimationOptions PositionIn { get; set; } = MoveAnimationOptions.Center;
        public MoveAnimationOptions PositionOut { get; set; } = MoveAnimationOptions.Center;
        public double ScaleIn { get; set; } = 0.8;
        public double ScaleOut { get; set; } = 0.8;
    }
}

namespace Rg.Plugins.Popup.Pages
{
    public class PopupPage : ContentPage
    {
        public static readonly BindableProperty AnimationProperty =
            BindableProperty.Create(nameof(Animation), typeof(IPopupAnimation), typeof(PopupPage), null);

        public IPopupAnimation Animation { get => (IPopupAnimation)GetValue(AnimationProperty); set => SetValue(AnimationProperty, value); }
    }
}

namespace Rg.Plugins.Popup.Contracts
{
    public interface IPopupNavigation
    {
        IReadOnlyList<PopupPage> PopupStack { get; }
        Task PushAsync(PopupPage page, bool animate = true);
        Task PopAsync(bool animate = true);
        Task PopAllAsync(bool animate = true);
        Task RemovePageAsync(PopupPage page, bool animate = true);
    }
}

namespace Rg.Plugins.Popup.Services
{
    public static class PopupNavigation
    {
        public static IPopupNavigation Instance { get; } = new Stack();

        sealed class Stack : IPopupNavigation
        {
            readonly List<PopupPage> pages = new List<PopupPage>();
            readonly Dictionary<PopupPage, Dialog> dialogs = new Dictionary<PopupPage, Dialog>();

            // A popup's dialog answered by the device or a test closes the popup (on the main thread).
            public Stack() { DialogHost.Closed += (s, d) => { if (d.Content is PopupPage p) MainThread.RunOrPost(() => RemovePageAsync(p)); }; }

            public IReadOnlyList<PopupPage> PopupStack => new ReadOnlyCollection<PopupPage>(pages.ToArray());

            public Task PushAsync(PopupPage page, bool animate = true)
            {
                if (page == null) throw new ArgumentNullException(nameof(page));
                if (pages.Contains(page)) throw new InvalidOperationException("The page has been pushed already.");
                pages.Add(page);
                if (page.Parent == null) page.Parent = Application.Current;
                var dialog = DialogHost.Show("popup", string.IsNullOrEmpty(page.Title) ? page.GetType().Name : page.Title, null);
                dialog.Content = page;
                dialogs[page] = dialog;
                page.SendAppearing();
                return Task.CompletedTask;
            }

            public Task PopAsync(bool animate = true)
            {
                if (pages.Count == 0) throw new InvalidOperationException("No Page in PopupStack");
                return RemovePageAsync(pages[pages.Count - 1], animate);
            }

            public async Task PopAllAsync(bool animate = true)
            {
                while (pages.Count > 0) await RemovePageAsync(pages[pages.Count - 1], animate);
            }

            public Task RemovePageAsync(PopupPage page, bool animate = true)
            {
                if (page == null || !pages.Remove(page)) return Task.CompletedTask;
                if (dialogs.Remove(page, out var dialog) && dialog.IsOpen) dialog.Answer(null);
                page.SendDisappearing();
                if (ReferenceEquals(page.Parent, Application.Current)) page.Parent = null;
                return Task.CompletedTask;
            }
        }
    }
}

namespace Rg.Plugins.Popup.Extensions
{
    // The shared part has `using Rg.Plugins.Popup.Extensions;` but calls none of its extension methods.
    public static class NavigationExtension { }
}

namespace Prism.Plugin.Popups
{
    // The shared part has `using Prism.Plugin.Popups;` (CartPageViewModel) and uses nothing from it.
    public static class PopupNavigationServiceExtensions { }
}
