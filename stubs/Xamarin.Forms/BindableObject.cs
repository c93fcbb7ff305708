// Stand-in for Xamarin.Forms (BindableObject, BindableProperty, BindingMode): plain property bags with
// defaults, change callbacks, bindings, dynamic resources and an inherited BindingContext. No rendering.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using Xamarin.Forms.Internals;

namespace Xamarin.Forms
{
    public enum BindingMode { Default, TwoWay, OneWay, OneWayToSource, OneTime }

    public class PropertyChangingEventArgs : EventArgs
    {
        public PropertyChangingEventArgs(string propertyName) { PropertyName = propertyName; }
        public virtual string PropertyName { get; }
    }
    public delegate void PropertyChangingEventHandler(object sender, PropertyChangingEventArgs e);

    public sealed class BindableProperty
    {
        public delegate void BindingPropertyChangedDelegate(BindableObject bindable, object oldValue, object newValue);
        public delegate void BindingPropertyChangingDelegate(BindableObject bindable, object oldValue, object newValue);
        public delegate bool ValidateValueDelegate(BindableObject bindable, object value);
        public delegate object CoerceValueDelegate(BindableObject bindable, object value);
        public delegate object CreateDefaultValueDelegate(BindableObject bindable);

        public static readonly object UnsetValue = new object();
        public string PropertyName { get; private set; }
        public Type ReturnType { get; private set; }
        public Type DeclaringType { get; private set; }
        public object DefaultValue { get; private set; }
        public BindingMode DefaultBindingMode { get; private set; }
        public bool IsReadOnly { get; private set; }
        public bool IsAttached { get; private set; }
        internal BindingPropertyChangedDelegate Changed;
        internal BindingPropertyChangingDelegate Changing;
        internal ValidateValueDelegate Validate;
        internal CoerceValueDelegate Coerce;
        internal CreateDefaultValueDelegate DefaultCreator;

        BindableProperty() { }

        static BindableProperty Make(string name, Type type, Type decl, object def, BindingMode mode, ValidateValueDelegate validate,
            BindingPropertyChangedDelegate changed, BindingPropertyChangingDelegate changing, CoerceValueDelegate coerce,
            CreateDefaultValueDelegate creator, bool readOnly, bool attached)
        {
            // A default value whose type does not match the return type is converted here, where
            // Xamarin.Forms throws an ArgumentException. A null return type fails with a
            // NullReferenceException instead of the ArgumentNullException that Forms throws, and a
            // null property name is accepted.
            if (def == null && type.IsValueType && Nullable.GetUnderlyingType(type) == null) def = Activator.CreateInstance(type);
            else if (def != null && !type.IsInstanceOfType(def)) def = TypeConversion.ConvertTo(def, type);
            return new BindableProperty
            {
                PropertyName = name, ReturnType = type, DeclaringType = decl, DefaultValue = def,
                DefaultBindingMode = mode == BindingMode.Default ? BindingMode.OneWay : mode, Validate = validate, Changed = changed,
                Changing = changing, Coerce = coerce, DefaultCreator = creator, IsReadOnly = readOnly, IsAttached = attached,
            };
        }

        public static BindableProperty Create(string propertyName, Type returnType, Type declaringType, object defaultValue = null,
            BindingMode defaultBindingMode = BindingMode.OneWay, ValidateValueDelegate validateValue = null,
            BindingPropertyChangedDelegate propertyChanged = null, BindingPropertyChangingDelegate propertyChanging = null,
            CoerceValueDelegate coerceValue = null, CreateDefaultValueDelegate defaultValueCreator = null)
            => Make(propertyName, returnType, declaringType, defaultValue, defaultBindingMode, validateValue, propertyChanged, propertyChanging, coerceValue, defaultValueCreator, false, false);

        public static BindableProperty CreateAttached(string propertyName, Type returnType, Type declaringType, object defaultValue,
            BindingMode defaultBindingMode = BindingMode.OneWay, ValidateValueDelegate validateValue = null,
            BindingPropertyChangedDelegate propertyChanged = null, BindingPropertyChangingDelegate propertyChanging = null,
            CoerceValueDelegate coerceValue = null, CreateDefaultValueDelegate defaultValueCreator = null)
            => Make(propertyName, returnType, declaringType, defaultValue, defaultBindingMode, validateValue, propertyChanged, propertyChanging, coerceValue, defaultValueCreator, false, true);

        public static BindablePropertyKey CreateReadOnly(string propertyName, Type returnType, Type declaringType, object defaultValue,
            BindingMode defaultBindingMode = BindingMode.OneWayToSource, ValidateValueDelegate validateValue = null,
            BindingPropertyChangedDelegate propertyChanged = null, BindingPropertyChangingDelegate propertyChanging = null,
            CoerceValueDelegate coerceValue = null, CreateDefaultValueDelegate defaultValueCreator = null)
            => new BindablePropertyKey(Make(propertyName, returnType, declaringType, defaultValue, defaultBindingMode, validateValue, propertyChanged, propertyChanging, coerceValue, defaultValueCreator, true, false));

        // compact helper for the stand-in's own properties
        internal static BindableProperty P<TDecl, T>(string name, T def = default, BindingMode mode = BindingMode.OneWay, Action<TDecl, T, T> changed = null)
            where TDecl : BindableObject
            => Create(name, typeof(T), typeof(TDecl), def, mode, propertyChanged: changed == null ? null : (b, o, n) => changed((TDecl)b, (T)o, (T)n));
        internal static BindableProperty A<TDecl, T>(string name, T def = default, Action<BindableObject, T, T> changed = null)
            => CreateAttached(name, typeof(T), typeof(TDecl), def, propertyChanged: changed == null ? null : (b, o, n) => changed(b, (T)o, (T)n));

        public override string ToString() => DeclaringType?.Name + "." + PropertyName;
    }

    public sealed class BindablePropertyKey
    {
        internal BindablePropertyKey(BindableProperty p) { BindableProperty = p; }
        public BindableProperty BindableProperty { get; }
    }

    public abstract class BindableObject : INotifyPropertyChanged
    {
        internal const int LevelDefault = 0, LevelStyle = 1, LevelLocal = 2;

        internal sealed class Slot
        {
            public object Value; public bool IsSet; public int Level;
            public BindingExpression Binding; public string DynamicKey; public int DynamicLevel;
        }

        readonly Dictionary<BindableProperty, Slot> _slots = new Dictionary<BindableProperty, Slot>();
        object _inheritedContext;
        internal List<BindableObject> AttachedObjects; // behaviors, trigger probes ... that inherit the context

        public static readonly BindableProperty BindingContextProperty = BindableProperty.Create(nameof(BindingContext), typeof(object), typeof(BindableObject), null);

        public event PropertyChangedEventHandler PropertyChanged;
        public event PropertyChangingEventHandler PropertyChanging;
        public event EventHandler BindingContextChanged;

        public object BindingContext { get => GetValue(BindingContextProperty); set => SetValue(BindingContextProperty, value); }

        internal Slot GetSlot(BindableProperty p, bool create)
        {
            if (!_slots.TryGetValue(p, out var s) && create) _slots[p] = s = new Slot();
            return s;
        }
        internal IEnumerable<KeyValuePair<BindableProperty, Slot>> Slots => _slots.ToList();

        public object GetValue(BindableProperty property)
        {
            if (property == null) throw new ArgumentNullException(nameof(property));
            var s = GetSlot(property, false);
            if (s != null && s.IsSet) return s.Value;
            if (property == BindingContextProperty) return _inheritedContext;
            if (property.DefaultCreator != null)
            {
                s = GetSlot(property, true);
                s.Value = property.DefaultCreator(this); s.IsSet = true; s.Level = LevelDefault;
                return s.Value;
            }
            return property.DefaultValue;
        }

        public bool IsSet(BindableProperty property) { var s = GetSlot(property, false); return s != null && s.IsSet && s.Level > LevelDefault; }

        public void SetValue(BindableProperty property, object value)
        {
            // A null property fails here with a NullReferenceException, where Xamarin.Forms throws
            // an ArgumentNullException.
            if (property.IsReadOnly) throw new InvalidOperationException("read-only property " + property.PropertyName);
            SetValueCore(property, value, LevelLocal);
        }
        public void SetValue(BindablePropertyKey propertyKey, object value) => SetValueCore(propertyKey.BindableProperty, value, LevelLocal);

        internal bool SetValueCore(BindableProperty p, object value, int level, bool fromBinding = false, bool keepDynamic = false, bool keepBinding = false)
        {
            var s = GetSlot(p, true);
            if (level == LevelStyle && s.IsSet && s.Level > LevelStyle) return false;
            if (!keepDynamic && !fromBinding && s.DynamicKey != null && level >= s.DynamicLevel) s.DynamicKey = null;
            if (!fromBinding && !keepBinding && level == LevelLocal && s.Binding != null)
            {
                var m = s.Binding.Mode;
                if (m == BindingMode.OneWay || m == BindingMode.OneTime) RemoveBinding(p);
            }
            value = TypeConversion.ConvertTo(value, p.ReturnType);
            if (value == null && p.ReturnType.IsValueType && Nullable.GetUnderlyingType(p.ReturnType) == null) value = p.DefaultValue;
            if (p.Validate != null && !p.Validate(this, value)) throw new ArgumentException("invalid value for " + p.PropertyName);
            if (p.Coerce != null) value = p.Coerce(this, value);
            var old = GetValue(p);
            s.Level = level;
            if (Equals(old, value)) { s.Value = value; s.IsSet = true; return false; }
            p.Changing?.Invoke(this, old, value);
            OnPropertyChanging(p.PropertyName);
            s.Value = value; s.IsSet = true;
            AfterChange(p, old, value);
            if (!fromBinding && s.Binding != null) s.Binding.PushToSource(s.Value); // the final value, should a change handler have set it again
            return true;
        }

        void AfterChange(BindableProperty p, object old, object value)
        {
            if (p == BindingContextProperty) BindingContextChangedCore();
            p.Changed?.Invoke(this, old, value);
            OnPropertyChanged(p.PropertyName);
        }

        /// <summary>
        /// Xamarin.Forms refuses a read-only property in this overload, and it raises
        /// PropertyChanging and calls the propertyChanging delegate only when clearing changes the
        /// value. This stub has no read-only check, always raises PropertyChanging, and never calls
        /// the propertyChanging delegate.
        /// </summary>
        public void ClearValue(BindableProperty property)
        {
            var s = GetSlot(property, false);
            if (s == null || !s.IsSet) return;
            var old = GetValue(property);
            OnPropertyChanging(property.PropertyName);
            s.IsSet = false; s.Level = LevelDefault; s.Value = null; s.DynamicKey = null;
            var now = GetValue(property);
            if (!Equals(old, now)) AfterChange(property, old, now);
        }
        public void ClearValue(BindablePropertyKey propertyKey) => ClearValue(propertyKey.BindableProperty);

        internal void ClearStyleValue(BindableProperty p)
        {
            var s = GetSlot(p, false);
            if (s != null && s.IsSet && s.Level == LevelStyle) ClearValue(p);
            if (s != null && s.DynamicKey != null && s.DynamicLevel == LevelStyle) s.DynamicKey = null;
        }

        public void SetBinding(BindableProperty targetProperty, BindingBase binding)
        {
            if (targetProperty == null) throw new ArgumentNullException(nameof(targetProperty));
            RemoveBinding(targetProperty);
            // A null binding here only removes the current binding, where Xamarin.Forms throws an
            // ArgumentNullException. Any BindingBase other than Binding fails the cast below with
            // an InvalidCastException, while Forms accepts other kinds of binding.
            if (binding == null) return;
            var s = GetSlot(targetProperty, true);
            s.Binding = new BindingExpression(this, targetProperty, (Binding)binding);
            s.Binding.Apply(BindingSourceFor(targetProperty));
        }

        public void RemoveBinding(BindableProperty property)
        {
            var s = GetSlot(property, false);
            if (s?.Binding == null) return;
            s.Binding.Detach(); s.Binding = null;
        }

        internal BindingBase GetBinding(BindableProperty p) => GetSlot(p, false)?.Binding?.Binding;

        object BindingSourceFor(BindableProperty p) => p == BindingContextProperty ? _inheritedContext : BindingContext;

        public void SetDynamicResource(BindableProperty property, string key) => SetDynamicResourceCore(property, key, LevelLocal);

        internal void SetDynamicResourceCore(BindableProperty property, string key, int level)
        {
            var s = GetSlot(property, true);
            if (level == LevelStyle && s.IsSet && s.Level > LevelStyle) return;
            s.DynamicKey = key; s.DynamicLevel = level;
            ResolveDynamic(property, s);
        }

        internal void ResolveDynamic(BindableProperty p, Slot s)
        {
            if (s.DynamicKey == null) return;
            if (this.TryGetResourceAny(s.DynamicKey, out var v)) SetValueCore(p, v, s.DynamicLevel, keepDynamic: true);
        }

        internal void ResolveDynamicResources()
        {
            foreach (var kv in _slots.ToList()) if (kv.Value.DynamicKey != null) ResolveDynamic(kv.Key, kv.Value);
        }

        internal void SetInheritedBindingContext(object context)
        {
            var s = GetSlot(BindingContextProperty, false);
            if (s != null && s.IsSet)
            {
                _inheritedContext = context;
                s.Binding?.Apply(context);
                return;
            }
            if (ReferenceEquals(_inheritedContext, context)) return;
            var old = _inheritedContext;
            OnPropertyChanging(nameof(BindingContext));
            _inheritedContext = context;
            AfterChange(BindingContextProperty, old, context);
        }

        void BindingContextChangedCore()
        {
            foreach (var kv in _slots.ToList())
                if (kv.Key != BindingContextProperty && kv.Value.Binding != null && kv.Value.Binding.Binding.Source == null)
                    kv.Value.Binding.Apply(BindingContext);
            OnBindingContextChanged();
            PropagateBindingContext();
        }

        internal virtual IEnumerable<BindableObject> InheritingChildren => (IEnumerable<BindableObject>)AttachedObjects ?? Array.Empty<BindableObject>();

        internal void PropagateBindingContext()
        {
            var ctx = BindingContext;
            foreach (var c in InheritingChildren.ToList()) c?.SetInheritedBindingContext(ctx);
        }

        internal void AttachObject(BindableObject child)
        {
            (AttachedObjects ??= new List<BindableObject>()).Add(child);
            child.SetInheritedBindingContext(BindingContext);
        }
        internal void DetachObject(BindableObject child) { AttachedObjects?.Remove(child); }

        protected virtual void OnBindingContextChanged() => BindingContextChanged?.Invoke(this, EventArgs.Empty);
        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
            => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        protected virtual void OnPropertyChanging([CallerMemberName] string propertyName = null)
            => PropertyChanging?.Invoke(this, new PropertyChangingEventArgs(propertyName));

        public static void SetInheritedBindingContext(BindableObject bindable, object value) => bindable.SetInheritedBindingContext(value);
    }

    public static class BindableObjectExtensions
    {
        public static void SetBinding(this BindableObject self, BindableProperty targetProperty, string path, BindingMode mode = BindingMode.Default,
            IValueConverter converter = null, string stringFormat = null)
            => self.SetBinding(targetProperty, new Binding(path, mode, converter, stringFormat: stringFormat));
    }
}
