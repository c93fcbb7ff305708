// Stand-in for Acr.UserDialogs (IUserDialogs, UserDialogs.Instance: Alert, AlertAsync, ActionSheetAsync,
// ConfirmAsync, Toast): every dialog goes to Xamarin.Forms.Internals.DialogHost, where the device or a test sees
// and answers it; the awaiting code waits until it is answered. The CancellationToken arguments are accepted
// and not used (every caller passes null). UserDialogs.Init(Activity) belongs to the Android side.
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms.Internals;

namespace Acr.UserDialogs
{
    public interface IUserDialogs
    {
        IDisposable Alert(string message, string title = null, string okText = null);
        Task AlertAsync(string message, string title = null, string okText = null, CancellationToken? cancelToken = null);
        Task<string> ActionSheetAsync(string title, string cancel, string destructive, CancellationToken? cancelToken = null, params string[] buttons);
        Task<bool> ConfirmAsync(string message, string title = null, string okText = null, string cancelText = null, CancellationToken? cancelToken = null);
        IDisposable Toast(string message, TimeSpan? dismissTimer = null);
    }

    public class UserDialogs : IUserDialogs
    {
        public static IUserDialogs Instance { get; set; } = new UserDialogs();

        const string Ok = "OK", Cancel = "Cancel";

        public virtual IDisposable Alert(string message, string title = null, string okText = null)
            => new Closer(DialogHost.Show("alert", title, message, okText ?? Ok), okText ?? Ok);

        public virtual Task AlertAsync(string message, string title = null, string okText = null, CancellationToken? cancelToken = null)
            => DialogHost.Show("alert", title, message, okText ?? Ok).Result;

        public virtual Task<string> ActionSheetAsync(string title, string cancel, string destructive, CancellationToken? cancelToken = null, params string[] buttons)
        {
            var all = new List<string>();
            if (destructive != null) all.Add(destructive);
            all.AddRange(buttons ?? Array.Empty<string>());
            if (cancel != null) all.Add(cancel);
            return DialogHost.Show("actionsheet", title, null, all.ToArray()).Result;
        }

        public virtual async Task<bool> ConfirmAsync(string message, string title = null, string okText = null, string cancelText = null, CancellationToken? cancelToken = null)
            => await DialogHost.Show("confirm", title, message, okText ?? Ok, cancelText ?? Cancel).Result == (okText ?? Ok);

        /// <summary>
        /// dismissTimer is ignored, so the toast stays open in DialogHost until it is answered or
        /// disposed, while Acr.UserDialogs hides it once its time runs out.
        /// </summary>
        public virtual IDisposable Toast(string message, TimeSpan? dismissTimer = null)
            => new Closer(DialogHost.Show("toast", null, message), null);

        sealed class Closer : IDisposable
        {
            readonly Dialog dialog; readonly string answer;
            public Closer(Dialog dialog, string answer) { this.dialog = dialog; this.answer = answer; }
            public void Dispose() { if (dialog.IsOpen) dialog.Answer(answer); }
        }
    }
}
