// Stand-in for Prism.Services (IPageDialogService, IActionSheetButton, ActionSheetButton) of Prism.Forms 7.2:
// every alert and action sheet is shown through Xamarin.Forms.Internals.DialogHost, where the device and tests answer it.
using System;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms.Internals;

namespace Prism.Services
{
    /// <summary>
    /// Each call hands DialogHost.Show a kind ("confirm", "alert" or "actionsheet") and its texts
    /// and takes its answer; a confirm is true only when the answer equals the accept text, and the
    /// button sheet runs the first button whose text was chosen.
    /// </summary>
    public interface IActionSheetButton
    {
        string Text { get; }
        bool IsCancel { get; }
        bool IsDestroy { get; }
        Task PressButtonAsync();
    }

    public class ActionSheetButton : IActionSheetButton
    {
        readonly Func<Task> _action;
        ActionSheetButton(string text, Func<Task> action, bool isCancel, bool isDestroy) { Text = text; _action = action; IsCancel = isCancel; IsDestroy = isDestroy; }
        public string Text { get; }
        public bool IsCancel { get; }
        public bool IsDestroy { get; }
        public Task PressButtonAsync() => _action?.Invoke() ?? Task.CompletedTask;

        static Func<Task> Wrap(Action a) => a == null ? null : () => { a(); return Task.CompletedTask; };
        public static IActionSheetButton CreateButton(string text, Action action) => new ActionSheetButton(text, Wrap(action), false, false);
        public static IActionSheetButton CreateButton(string text, Func<Task> action) => new ActionSheetButton(text, action, false, false);
        public static IActionSheetButton CreateCancelButton(string text, Action action = null) => new ActionSheetButton(text, Wrap(action), true, false);
        public static IActionSheetButton CreateCancelButton(string text, Func<Task> action) => new ActionSheetButton(text, action, true, false);
        public static IActionSheetButton CreateDestroyButton(string text, Action action = null) => new ActionSheetButton(text, Wrap(action), false, true);
        public static IActionSheetButton CreateDestroyButton(string text, Func<Task> action) => new ActionSheetButton(text, action, false, true);
    }

    public interface IPageDialogService
    {
        Task<bool> DisplayAlertAsync(string title, string message, string acceptButton, string cancelButton);
        Task DisplayAlertAsync(string title, string message, string cancelButton);
        Task<string> DisplayActionSheetAsync(string title, string cancelButton, string destroyButton, params string[] otherButtons);
        Task DisplayActionSheetAsync(string title, params IActionSheetButton[] buttons);
    }

    public class PageDialogService : IPageDialogService
    {
        public async Task<bool> DisplayAlertAsync(string title, string message, string acceptButton, string cancelButton)
            => await DialogHost.Show("confirm", title, message, acceptButton, cancelButton).Result == acceptButton;

        public Task DisplayAlertAsync(string title, string message, string cancelButton)
            => DialogHost.Show("alert", title, message, cancelButton).Result;

        /// <summary>As Page.DisplayActionSheet: buttons destroy, other…, cancel; returns the text of the one chosen.</summary>
        public Task<string> DisplayActionSheetAsync(string title, string cancelButton, string destroyButton, params string[] otherButtons)
            => DialogHost.Show("actionsheet", title, null, new[] { destroyButton }.Concat(otherButtons ?? new string[0]).Append(cancelButton).ToArray()).Result;

        public async Task DisplayActionSheetAsync(string title, params IActionSheetButton[] buttons)
        {
            // Prism throws ArgumentException when buttons is null or holds only nulls; this stub
            // drops the nulls and shows even an empty sheet.
            buttons = (buttons ?? new IActionSheetButton[0]).Where(b => b != null).ToArray();
            var chosen = await DisplayActionSheetAsync(title,
                buttons.FirstOrDefault(b => b.IsCancel)?.Text, buttons.FirstOrDefault(b => b.IsDestroy)?.Text,
                buttons.Where(b => !b.IsCancel && !b.IsDestroy).Select(b => b.Text).ToArray());
            var pressed = buttons.FirstOrDefault(b => b.Text == chosen);
            if (pressed != null) await pressed.PressButtonAsync();
        }
    }
}
