// Stand-in for Xamarin.Forms (Device) plus the stand-in's own main-thread dispatcher (Internals.MainThread) and
// dialog host (Internals.DialogHost): one UI thread with a SynchronizationContext, and every alert/sheet/popup kept
// where the device program and the tests can print and answer it.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms.Internals;

namespace Xamarin.Forms
{
    public static class Device
    {
        public const string iOS = "iOS", Android = "Android", UWP = "UWP", macOS = "macOS", GTK = "GTK", Tizen = "Tizen", WPF = "WPF";
        public static string RuntimePlatform { get; set; } = Android;

        public static void BeginInvokeOnMainThread(Action action) => MainThread.Post(action);

        static readonly HashSet<Timer> Timers = new HashSet<Timer>();
        public static void StartTimer(TimeSpan interval, Func<bool> callback)
        {
            Timer timer = null;
            void Stop() { lock (Timers) Timers.Remove(timer); timer.Dispose(); }
            timer = new Timer(_ => MainThread.Post(() =>
            {
                bool again;
                try { again = callback(); } catch { Stop(); throw; }
                if (again) timer.Change(interval, Timeout.InfiniteTimeSpan); else Stop();
            }), null, Timeout.InfiniteTimeSpan, Timeout.InfiniteTimeSpan);
            lock (Timers) Timers.Add(timer);
            timer.Change(interval, Timeout.InfiniteTimeSpan);
        }

        public static double GetNamedSize(NamedSize size, Element targetElement) => GetNamedSize(size, targetElement?.GetType());
        public static double GetNamedSize(NamedSize size, Type targetElementType)
        {
            switch (size)
            {
                case NamedSize.Micro: return 10;
                case NamedSize.Small: return 14;
                case NamedSize.Medium: return 17;
                case NamedSize.Large: return 22;
                case NamedSize.Body: return 16;
                case NamedSize.Header: return 96;
                case NamedSize.Title: return 24;
                case NamedSize.Subtitle: return 16;
                case NamedSize.Caption: return 12;
                default: return targetElementType == typeof(Button) ? 14 : 14;
            }
        }
    }
}

namespace Xamarin.Forms.Internals
{
    /// <summary>The one UI thread: everything UI runs here, in order, with a SynchronizationContext.</summary>
    public static class MainThread
    {
        static readonly object Gate = new object();
        static readonly Queue<Action> Queue = new Queue<Action>();
        static Thread _thread;
        static int _executing, _outstanding;
        static readonly Context Ctx = new Context();

        sealed class Context : SynchronizationContext
        {
            public override void Post(SendOrPostCallback d, object state) => MainThread.Post(() => d(state));
            public override void Send(SendOrPostCallback d, object state) => Invoke(() => d(state));
            public override void OperationStarted() { lock (Gate) _outstanding++; }
            public override void OperationCompleted() { lock (Gate) { _outstanding--; Monitor.PulseAll(Gate); } }
            public override SynchronizationContext CreateCopy() => this;
        }

        public static SynchronizationContext SynchronizationContext => Ctx;
        /// <summary>Async void operations started on the main thread and not finished yet.</summary>
        public static int OutstandingOperations { get { lock (Gate) return _outstanding; } }
        public static bool IsMainThread => Thread.CurrentThread == _thread;
        /// <summary>Raised (on the main thread) for exceptions escaping posted work and async void methods.</summary>
        public static event Action<Exception> UnhandledException;
        public static List<Exception> Errors { get; } = new List<Exception>();

        static void EnsureStarted()
        {
            lock (Gate)
            {
                if (_thread != null) return;
                _thread = new Thread(Loop) { IsBackground = true, Name = "Forms main thread" };
                _thread.Start();
            }
        }

        static void Loop()
        {
            SynchronizationContext.SetSynchronizationContext(Ctx);
            while (true)
            {
                Action next;
                lock (Gate)
                {
                    while (Queue.Count == 0) Monitor.Wait(Gate);
                    next = Queue.Dequeue();
                    _executing++;
                }
                Run(next);
            }
        }

        static void Run(Action a)
        {
            try { a(); }
            catch (Exception e)
            {
                lock (Errors) Errors.Add(e);
                if (UnhandledException != null) UnhandledException(e); else Console.Error.WriteLine("[main thread] unhandled: " + e);
            }
            finally { lock (Gate) { _executing--; Monitor.PulseAll(Gate); } }
        }

        public static void Post(Action action)
        {
            if (action == null) return;
            EnsureStarted();
            lock (Gate) { Queue.Enqueue(action); Monitor.PulseAll(Gate); }
        }

        /// <summary>Runs the action now when already on the main thread (or nothing is running yet), else posts it.</summary>
        public static void RunOrPost(Action action)
        {
            if (_thread == null || IsMainThread) action(); else Post(action);
        }

        public static void Invoke(Action action) => Invoke<object>(() => { action(); return null; });

        public static T Invoke<T>(Func<T> func)
        {
            if (IsMainThread) return func();
            EnsureStarted();
            T result = default; Exception error = null;
            using (var done = new ManualResetEventSlim())
            {
                lock (Gate)
                {
                    Queue.Enqueue(() =>
                    {
                        try { result = func(); } catch (Exception e) { error = e; }
                        finally { done.Set(); }
                    });
                    Monitor.PulseAll(Gate);
                }
                done.Wait();
            }
            if (error != null) System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(error).Throw();
            return result;
        }

        /// <summary>Waits until no work is queued or running and no async operation is outstanding (or the only thing
        /// outstanding waits on an open dialog). Returns false on timeout.</summary>
        public static bool RunUntilIdle(TimeSpan timeout)
        {
            EnsureStarted();
            var end = DateTime.UtcNow + timeout;
            // let work that other threads are about to post (continuations of finished I/O) arrive
            while (true)
            {
                Action inline = null;
                lock (Gate)
                {
                    bool queueIdle = Queue.Count == 0 && (_executing == 0 || (IsMainThread && _executing == 1));
                    if (queueIdle && (_outstanding <= 0 || DialogHost.HasBlockingDialog)) return true;
                    if (IsMainThread && Queue.Count > 0) { inline = Queue.Dequeue(); _executing++; }
                    else
                    {
                        var left = end - DateTime.UtcNow;
                        if (left <= TimeSpan.Zero) return false;
                        Monitor.Wait(Gate, left < TimeSpan.FromMilliseconds(50) ? left : TimeSpan.FromMilliseconds(50));
                    }
                }
                if (inline != null) Run(inline);
            }
        }

        internal static void Pulse() { lock (Gate) Monitor.PulseAll(Gate); }
    }

    public sealed class Dialog
    {
        readonly TaskCompletionSource<string> _tcs = new TaskCompletionSource<string>(TaskCreationOptions.RunContinuationsAsynchronously);
        internal Dialog(string kind, string title, string message, IList<string> buttons)
        {
            Kind = kind; Title = title; Message = message; Buttons = buttons;
        }
        /// <summary>"alert", "actionsheet", "confirm", "prompt", "toast" or "popup".</summary>
        public string Kind { get; }
        public string Title { get; }
        public string Message { get; }
        public IList<string> Buttons { get; }
        /// <summary>What is shown for a popup (e.g. the popup page); free for the caller's use.</summary>
        public object Content { get; set; }
        public Task<string> Result => _tcs.Task;
        public bool IsOpen => !_tcs.Task.IsCompleted;
        public void Answer(string buttonText) => DialogHost.Close(this, buttonText);
        public override string ToString() => $"[{Kind}] {Title}: {Message} ({string.Join(" | ", Buttons ?? new string[0])})";
        internal void Complete(string text) => _tcs.TrySetResult(text);
    }

    /// <summary>The one place every alert, action sheet, prompt, toast and popup shown to the user is kept.</summary>
    public static class DialogHost
    {
        static readonly List<Dialog> _open = new List<Dialog>();
        public static event EventHandler<Dialog> Opened;
        public static event EventHandler<Dialog> Closed;
        public static TimeSpan ToastDuration { get; set; } = TimeSpan.FromSeconds(3);

        public static IReadOnlyList<Dialog> Open { get { lock (_open) return _open.ToList(); } }
        // a popup page does not hold up what pushed it (PushAsync returns at once), so work behind it is waited for
        internal static bool HasBlockingDialog { get { lock (_open) return _open.Any(d => d.Kind != "toast" && d.Kind != "popup"); } }

        public static Dialog Show(string kind, string title, string message, params string[] buttons)
        {
            var d = new Dialog(kind, title, message, (buttons ?? new string[0]).Where(b => b != null).ToList());
            lock (_open) _open.Add(d);
            Opened?.Invoke(null, d);
            if (kind == "toast")
            {
                d.Complete(null);
                Task.Delay(ToastDuration).ContinueWith(_ => { lock (_open) _open.Remove(d); MainThread.Pulse(); });
            }
            MainThread.Pulse();
            return d;
        }

        /// <summary>Answers the top open dialog (not a toast). Returns false when none is open.</summary>
        public static bool Answer(string text)
        {
            Dialog top;
            lock (_open) top = _open.LastOrDefault(d => d.Kind != "toast");
            if (top == null) return false;
            Close(top, text);
            return true;
        }

        /// <summary>Closes every open dialog (answering null), e.g. between tests.</summary>
        public static void CloseAll() { foreach (var d in Open) Close(d, null); }

        internal static void Close(Dialog d, string text)
        {
            lock (_open) _open.Remove(d);
            d.Complete(text);
            Closed?.Invoke(null, d);
            MainThread.Pulse();
        }
    }
}
