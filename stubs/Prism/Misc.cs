// Stand-in for Prism.Events (IEventAggregator, PubSubEvent<T>), Prism.Commands (DelegateCommand),
// Prism.Behaviors (EventToCommandBehavior) of Prism.Forms 7.2, plus the namespaces the app only imports:
// Prism.AppModel, Prism.Logging, Prism.Services.Dialogs, Prism.Plugin.Popups, DryIoc.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;

namespace Prism.Events
{
    public enum ThreadOption { PublisherThread, UIThread, BackgroundThread }
    public sealed class SubscriptionToken { }
    public abstract class EventBase { }

    public interface IEventAggregator { TEventType GetEvent<TEventType>() where TEventType : EventBase, new(); }

    public class EventAggregator : IEventAggregator
    {
        readonly Dictionary<Type, EventBase> _events = new Dictionary<Type, EventBase>();
        public TEventType GetEvent<TEventType>() where TEventType : EventBase, new()
        {
            lock (_events)
            {
                if (!_events.TryGetValue(typeof(TEventType), out var e)) _events[typeof(TEventType)] = e = new TEventType();
                return (TEventType)e;
            }
        }
    }

    public class PubSubEvent<TPayload> : EventBase
    {
        readonly List<(SubscriptionToken Token, Action<TPayload> Action, ThreadOption Thread, Predicate<TPayload> Filter)> _subscriptions =
            new List<(SubscriptionToken, Action<TPayload>, ThreadOption, Predicate<TPayload>)>();

        /// <summary>
        /// The keepSubscriberReferenceAlive argument is ignored, so every subscriber is held by a
        /// strong reference until it unsubscribes. Prism keeps only a weak reference to the
        /// delegate when that argument is false, so here a subscriber that never unsubscribes is
        /// never collected.
        /// </summary>
        public SubscriptionToken Subscribe(Action<TPayload> action, ThreadOption threadOption = ThreadOption.PublisherThread,
            bool keepSubscriberReferenceAlive = false, Predicate<TPayload> filter = null)
        {
            var token = new SubscriptionToken();
            lock (_subscriptions) _subscriptions.Add((token, action, threadOption, filter));
            return token;
        }

        public void Publish(TPayload payload)
        {
            List<(SubscriptionToken Token, Action<TPayload> Action, ThreadOption Thread, Predicate<TPayload> Filter)> subs;
            lock (_subscriptions) subs = _subscriptions.ToList();
            foreach (var s in subs.Where(s => s.Filter == null || s.Filter(payload)))
            {
                if (s.Thread == ThreadOption.UIThread) Device.BeginInvokeOnMainThread(() => s.Action(payload));
                else if (s.Thread == ThreadOption.BackgroundThread) Task.Run(() => s.Action(payload));
                else s.Action(payload);
            }
        }

        /// <summary>
        /// Removes every subscription whose delegate is equal to the one given, while Prism removes
        /// only the first match. A handler subscribed twice is therefore dropped entirely by one
        /// call here, but only once per call in Prism.
        /// </summary>
        public void Unsubscribe(Action<TPayload> subscriber) { lock (_subscriptions) _subscriptions.RemoveAll(s => s.Action == subscriber); }
        public void Unsubscribe(SubscriptionToken token) { lock (_subscriptions) _subscriptions.RemoveAll(s => s.Token == token); }
    }
}

namespace Prism.Commands
{
    public class DelegateCommand<T> : ICommand
    {
        readonly Action<T> _execute;
        readonly Func<T, bool> _canExecute;
        /// <summary>
        /// Prism's constructor throws ArgumentNullException for a null canExecute and
        /// InvalidCastException when T is a non-nullable value type such as int. This stub accepts
        /// a null canExecute, meaning always executable, and any T.
        /// </summary>
        public DelegateCommand(Action<T> execute, Func<T, bool> canExecute = null) { _execute = execute ?? throw new ArgumentNullException(nameof(execute)); _canExecute = canExecute; }
        public event EventHandler CanExecuteChanged;
        public void Execute(T parameter) => _execute(parameter);
        public bool CanExecute(T parameter) => _canExecute?.Invoke(parameter) ?? true;
        /// <summary>
        /// Raises the event synchronously on the calling thread, whereas Prism posts it to the
        /// SynchronizationContext captured at construction when one exists.
        /// </summary>
        public void RaiseCanExecuteChanged() => CanExecuteChanged?.Invoke(this, EventArgs.Empty);
        /// <summary>
        /// An argument of another type becomes default(T), which is null for reference types, and
        /// Execute still runs with it. Prism casts with (T)parameter and throws
        /// InvalidCastException instead.
        /// </summary>
        static T Cast(object p) => p is T t ? t : default;
        void ICommand.Execute(object parameter) => Execute(Cast(parameter));
        bool ICommand.CanExecute(object parameter) => CanExecute(Cast(parameter));
    }

    public class DelegateCommand : DelegateCommand<object>
    {
        /// <summary>
        /// A null canExecute is allowed here and makes CanExecute always true, unlike Prism, which
        /// throws ArgumentNullException when either delegate is null.
        /// </summary>
        public DelegateCommand(Action execute, Func<bool> canExecute = null)
            : base(_ => execute(), canExecute == null ? null : _ => canExecute()) { if (execute == null) throw new ArgumentNullException(nameof(execute)); }
        public void Execute() => Execute(null);
        public bool CanExecute() => CanExecute(null);
    }
}

namespace Prism.Behaviors
{
    /// <summary>A behavior whose BindingContext follows the element it is attached to.</summary>
    public class BehaviorBase<T> : Behavior<T> where T : BindableObject
    {
        public T AssociatedObject { get; private set; }
        protected override void OnAttachedTo(T bindable)
        {
            base.OnAttachedTo(bindable);
            AssociatedObject = bindable;
            BindingContext = bindable.BindingContext;
            bindable.BindingContextChanged += OnBindingContextChanged;
        }
        protected override void OnDetachingFrom(T bindable)
        {
            bindable.BindingContextChanged -= OnBindingContextChanged;
            AssociatedObject = null;
            base.OnDetachingFrom(bindable);
        }
        void OnBindingContextChanged(object sender, EventArgs e) => BindingContext = AssociatedObject?.BindingContext;
    }

    /// <summary>Runs Command when the element raises EventName; the parameter is CommandParameter, else the event args
    /// converted by EventArgsConverter, else the EventArgsParameterPath property of the event args, else the event args.</summary>
    public class EventToCommandBehavior : BehaviorBase<BindableObject>
    {
        public static readonly BindableProperty EventNameProperty = BindableProperty.Create(nameof(EventName), typeof(string), typeof(EventToCommandBehavior));
        public static readonly BindableProperty CommandProperty = BindableProperty.Create(nameof(Command), typeof(ICommand), typeof(EventToCommandBehavior));
        public static readonly BindableProperty CommandParameterProperty = BindableProperty.Create(nameof(CommandParameter), typeof(object), typeof(EventToCommandBehavior));
        public static readonly BindableProperty EventArgsConverterProperty = BindableProperty.Create(nameof(EventArgsConverter), typeof(IValueConverter), typeof(EventToCommandBehavior));
        public static readonly BindableProperty EventArgsConverterParameterProperty = BindableProperty.Create(nameof(EventArgsConverterParameter), typeof(object), typeof(EventToCommandBehavior));
        public static readonly BindableProperty EventArgsParameterPathProperty = BindableProperty.Create(nameof(EventArgsParameterPath), typeof(string), typeof(EventToCommandBehavior));

        public string EventName { get => (string)GetValue(EventNameProperty); set => SetValue(EventNameProperty, value); }
        public ICommand Command { get => (ICommand)GetValue(CommandProperty); set => SetValue(CommandProperty, value); }
        public object CommandParameter { get => GetValue(CommandParameterProperty); set => SetValue(CommandParameterProperty, value); }
        public IValueConverter EventArgsConverter { get => (IValueConverter)GetValue(EventArgsConverterProperty); set => SetValue(EventArgsConverterProperty, value); }
        public object EventArgsConverterParameter { get => GetValue(EventArgsConverterParameterProperty); set => SetValue(EventArgsConverterParameterProperty, value); }
        public string EventArgsParameterPath { get => (string)GetValue(EventArgsParameterPathProperty); set => SetValue(EventArgsParameterPathProperty, value); }

        EventInfo _event;
        Delegate _handler;

        protected override void OnAttachedTo(BindableObject bindable)
        {
            base.OnAttachedTo(bindable);
            _event = bindable.GetType().GetRuntimeEvent(EventName ?? "")
                ?? throw new ArgumentException($"EventToCommandBehavior: no event '{EventName}' on {bindable.GetType().Name}.");
            _handler = typeof(EventToCommandBehavior).GetTypeInfo().GetDeclaredMethod(nameof(OnEventRaised)).CreateDelegate(_event.EventHandlerType, this);
            _event.AddEventHandler(bindable, _handler);
        }

        protected override void OnDetachingFrom(BindableObject bindable)
        {
            _event?.RemoveEventHandler(bindable, _handler);
            _event = null; _handler = null;
            base.OnDetachingFrom(bindable);
        }

        void OnEventRaised(object sender, EventArgs e)
        {
            var command = Command;
            if (command == null) return;
            var parameter = CommandParameter;
            if (parameter == null && EventArgsConverter != null)
                parameter = EventArgsConverter.Convert(e, typeof(object), EventArgsConverterParameter, CultureInfo.CurrentUICulture);
            else if (parameter == null && !string.IsNullOrEmpty(EventArgsParameterPath))
            {
                object value = e;
                foreach (var name in EventArgsParameterPath.Split('.'))
                    value = value?.GetType().GetRuntimeProperty(name)?.GetValue(value);
                parameter = value;
            }
            else if (parameter == null) parameter = e;
            if (command.CanExecute(parameter)) command.Execute(parameter);
        }
    }
}

namespace Prism.AppModel
{
    /// <summary>Only imported by the app (nothing calls it here).</summary>
    public interface IPageLifecycleAware { void OnAppearing(); void OnDisappearing(); }
}

namespace Prism.Logging
{
    /// <summary>Only imported by the app; a logger interface (category and priority as strings here).</summary>
    public interface ILoggerFacade { void Log(string message, string category, string priority); }
}

namespace Prism.Services.Dialogs
{
    /// <summary>Only imported by the app; part of the dialog-aware view model contract.</summary>
    public interface IDialogAware { bool CanCloseDialog(); void OnDialogClosed(); }
}

namespace Prism.Plugin.Popups
{
    /// <summary>Only imported by the app (Prism.Plugin.Popups): its PopupPage navigation is not used; popups go through Rg.Plugins.Popup.</summary>
    public static class PopupNavigationMarker { }
}

namespace DryIoc
{
    /// <summary>Only imported by the app (DryIoc, the container under Prism.DryIoc; here Microsoft.Extensions.DependencyInjection does its work).</summary>
    public interface IResolver { object Resolve(Type serviceType); }
}
