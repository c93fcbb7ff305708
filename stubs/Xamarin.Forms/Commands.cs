// Stand-in for Xamarin.Forms (Command, Command<T>, OnPlatform<T>, On, AutomationProperties, and the export
// attributes ExportRenderer/ExportEffect/ResolutionGroupName/Preserve): plain, with Android as the running platform.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using Xamarin.Forms.Internals;

namespace Xamarin.Forms
{
    public class Command : ICommand
    {
        readonly Action<object> _execute;
        readonly Func<object, bool> _canExecute;
        public Command(Action<object> execute) { _execute = execute ?? throw new ArgumentNullException(nameof(execute)); }
        public Command(Action execute) : this(o => execute()) { if (execute == null) throw new ArgumentNullException(nameof(execute)); }
        /// <summary>
        /// Here and in the next constructor, a null canExecute is accepted and means the command
        /// can always execute, where Xamarin.Forms throws an ArgumentNullException.
        /// </summary>
        public Command(Action<object> execute, Func<object, bool> canExecute) : this(execute) { _canExecute = canExecute; }
        public Command(Action execute, Func<bool> canExecute) : this(execute) { if (canExecute != null) _canExecute = o => canExecute(); }
        public bool CanExecute(object parameter) => _canExecute == null || _canExecute(parameter);
        public void Execute(object parameter) => _execute(parameter);
        public event EventHandler CanExecuteChanged;
        public void ChangeCanExecute() => CanExecuteChanged?.Invoke(this, EventArgs.Empty);
    }

    public sealed class Command<T> : Command
    {
        public Command(Action<T> execute) : base(o => { if (Valid(o)) execute(Cast(o)); }) { if (execute == null) throw new ArgumentNullException(nameof(execute)); }
        public Command(Action<T> execute, Func<T, bool> canExecute) : base(o => { if (Valid(o)) execute(Cast(o)); }, o => Valid(o) && canExecute(Cast(o))) { }
        static bool Valid(object o)
        {
            // Besides null and instances of T, a parameter that TypeConversion can turn into T
            // also counts as valid, so the string "5" is accepted by a Command<int>. Xamarin.Forms
            // accepts only instances of T, and null only when T is a reference or nullable type.
            if (o == null) return !typeof(T).IsValueType || Nullable.GetUnderlyingType(typeof(T)) != null;
            if (o is T) return true;
            try { return TypeConversion.ConvertTo(o, typeof(T)) is T; } catch { return false; }
        }
        static T Cast(object o) => o == null ? default : o is T t ? t : (T)TypeConversion.ConvertTo(o, typeof(T));
    }

    [ContentProperty(nameof(Value))]
    public class On
    {
        [TypeConverter(typeof(ListStringTypeConverter))]
        public IList<string> Platform { get; set; } = new List<string>();
        public object Value { get; set; }
    }

    public class ListStringTypeConverter : TypeConverter
    {
        public override object ConvertFromInvariantString(string value)
            => (value ?? "").Split(',').Select(s => s.Trim()).Where(s => s.Length > 0).ToList();
    }

    [ContentProperty(nameof(Platforms))]
    public class OnPlatform<T>
    {
        bool _hasDefault; T _default;
        public IList<On> Platforms { get; } = new List<On>();
        public T Default { get => _default; set { _default = value; _hasDefault = true; } }
        public T Android { get; set; }
        public T iOS { get; set; }
        bool _androidSet;
        public T GetValue()
        {
            var on = Platforms.FirstOrDefault(o => o.Platform != null && o.Platform.Contains(Device.RuntimePlatform));
            if (on != null) return on.Value is T t ? t : (T)TypeConversion.ConvertTo(on.Value, typeof(T));
            if (!EqualityComparer<T>.Default.Equals(Android, default) || _androidSet) return Android;
            return _hasDefault ? _default : default;
        }
        public static implicit operator T(OnPlatform<T> onPlatform) => onPlatform == null ? default : onPlatform.GetValue();
    }

    public class AutomationProperties
    {
        public static readonly BindableProperty NameProperty = BindableProperty.A<AutomationProperties, string>("Name");
        public static readonly BindableProperty HelpTextProperty = BindableProperty.A<AutomationProperties, string>("HelpText");
        public static readonly BindableProperty IsInAccessibleTreeProperty = BindableProperty.CreateAttached("IsInAccessibleTree", typeof(bool?), typeof(AutomationProperties), null);
        public static string GetName(BindableObject b) => (string)b.GetValue(NameProperty);
        public static void SetName(BindableObject b, string value) => b.SetValue(NameProperty, value);
        public static string GetHelpText(BindableObject b) => (string)b.GetValue(HelpTextProperty);
        public static void SetHelpText(BindableObject b, string value) => b.SetValue(HelpTextProperty, value);
        public static bool? GetIsInAccessibleTree(BindableObject b) => (bool?)b.GetValue(IsInAccessibleTreeProperty);
        public static void SetIsInAccessibleTree(BindableObject b, bool? value) => b.SetValue(IsInAccessibleTreeProperty, value);
    }

    [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
    public sealed class ExportRendererAttribute : Attribute
    {
        public ExportRendererAttribute(Type handler, Type target) { HandlerType = handler; TargetType = target; }
        public Type HandlerType { get; }
        public Type TargetType { get; }
    }

    [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
    public sealed class ExportEffectAttribute : Attribute
    {
        public ExportEffectAttribute(Type effectType, string uniqueName) { EffectType = effectType; Id = uniqueName; }
        public Type EffectType { get; }
        public string Id { get; }
    }

    [AttributeUsage(AttributeTargets.Assembly)]
    public sealed class ResolutionGroupNameAttribute : Attribute
    {
        public ResolutionGroupNameAttribute(string name) { ShortName = name; }
        public string ShortName { get; }
    }
}

namespace Xamarin.Forms.Internals
{
    [AttributeUsage(AttributeTargets.All)]
    public sealed class PreserveAttribute : Attribute
    {
        public bool AllMembers;
        public bool Conditional;
        public PreserveAttribute(bool allMembers, bool conditional) { AllMembers = allMembers; Conditional = conditional; }
        public PreserveAttribute() { }
    }
}
