// Stand-in for Xamarin.Forms (BindingBase, Binding, IValueConverter and the binding engine): paths with dots and
// indexers, all modes, converters, StringFormat and Source, updated both ways through INotifyPropertyChanged.
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Reflection;
using Xamarin.Forms.Internals;

namespace Xamarin.Forms
{
    public interface IValueConverter
    {
        object Convert(object value, Type targetType, object parameter, CultureInfo culture);
        object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture);
    }

    /// <summary>
    /// Mode, StringFormat and the other settings can be changed here at any time, while
    /// Xamarin.Forms throws an InvalidOperationException once the binding has been applied.
    /// </summary>
    public abstract class BindingBase
    {
        public BindingMode Mode { get; set; }
        public string StringFormat { get; set; }
        public object TargetNullValue { get; set; }
        public object FallbackValue { get; set; }
    }

    [ContentProperty(nameof(Path))]
    public sealed class Binding : BindingBase
    {
        public Binding() { }
        /// <summary>
        /// A null or blank path is accepted, and Parse turns it into an empty path that binds to
        /// the source itself. Xamarin.Forms throws an ArgumentNullException for a null path and an
        /// ArgumentException for an empty or whitespace one.
        /// </summary>
        public Binding(string path, BindingMode mode = BindingMode.Default, IValueConverter converter = null, object converterParameter = null,
            string stringFormat = null, object source = null)
        {
            Path = path; Mode = mode; Converter = converter; ConverterParameter = converterParameter; StringFormat = stringFormat; Source = source;
        }
        public string Path { get; set; }
        public IValueConverter Converter { get; set; }
        public object ConverterParameter { get; set; }
        public object Source { get; set; }
    }

    internal sealed class BindingExpression
    {
        sealed class Part { public string Name; public string Index; }

        readonly BindableObject _target;
        readonly BindableProperty _property;
        public readonly Binding Binding;
        readonly Part[] _parts;
        readonly List<(INotifyPropertyChanged obj, PropertyChangedEventHandler h)> _subs = new List<(INotifyPropertyChanged, PropertyChangedEventHandler)>();
        object _source;
        bool _busy;

        public BindingExpression(BindableObject target, BindableProperty property, Binding binding)
        {
            _target = target; _property = property; Binding = binding;
            _parts = Parse(binding.Path);
        }

        public BindingMode Mode => Binding.Mode == BindingMode.Default ? _property.DefaultBindingMode : Binding.Mode;

        static Part[] Parse(string path)
        {
            var list = new List<Part>();
            if (string.IsNullOrWhiteSpace(path) || path.Trim() == ".") return list.ToArray();
            foreach (var raw in path.Trim().Split('.'))
            {
                var seg = raw.Trim();
                if (seg.Length == 0) continue;
                var b = seg.IndexOf('[');
                if (b < 0) { list.Add(new Part { Name = seg }); continue; }
                if (b > 0) list.Add(new Part { Name = seg.Substring(0, b) });
                while (b >= 0)
                {
                    var e = seg.IndexOf(']', b);
                    list.Add(new Part { Index = seg.Substring(b + 1, e - b - 1).Trim() });
                    b = seg.IndexOf('[', e);
                }
            }
            return list.ToArray();
        }

        public void Apply(object source)
        {
            Detach();
            _source = Binding.Source ?? source;
            var mode = Mode;
            if (mode == BindingMode.OneWayToSource) { PushToSource(_target.GetValue(_property)); Subscribe(false); return; }
            Update();
        }

        public void Detach()
        {
            foreach (var (o, h) in _subs) o.PropertyChanged -= h;
            _subs.Clear();
        }

        void Subscribe(bool includeLast)
        {
            if (Mode == BindingMode.OneTime) return;
            object cur = _source;
            for (int i = 0; i < _parts.Length && cur != null; i++)
            {
                if (i == _parts.Length - 1 && !includeLast) break;
                var part = _parts[i];
                if (cur is INotifyPropertyChanged npc)
                {
                    var name = part.Name;
                    PropertyChangedEventHandler h = (s, e) =>
                    {
                        var n = e.PropertyName;
                        if (string.IsNullOrEmpty(n) || n == name || (name == null && (n == "Item[]" || n == "Item" || n == "Item[" + part.Index + "]")))
                            OnSourceChanged();
                    };
                    npc.PropertyChanged += h; _subs.Add((npc, h));
                }
                if (!TryGet(cur, part, out cur)) cur = null;
            }
        }

        void OnSourceChanged()
        {
            if (_busy) return;
            if (Mode == BindingMode.OneWayToSource) { Detach(); Subscribe(false); return; }
            MainThread.RunOrPost(Update);
        }

        void Update()
        {
            Detach();
            Subscribe(true);
            var mode = Mode;
            if (mode == BindingMode.OneWayToSource) return;
            object value;
            bool ok = TryResolve(out value);
            if (!ok) value = Binding.FallbackValue ?? _property.DefaultValue;
            else
            {
                if (Binding.Converter != null)
                    value = Binding.Converter.Convert(value, _property.ReturnType, Binding.ConverterParameter, CultureInfo.CurrentUICulture);
                if (value == null && Binding.TargetNullValue != null) value = Binding.TargetNullValue;
                if (Binding.StringFormat != null && (_property.ReturnType == typeof(string) || _property.ReturnType == typeof(object)))
                {
                    try { value = string.Format(CultureInfo.CurrentCulture, Binding.StringFormat, value); } catch (FormatException) { }
                }
            }
            if (ReferenceEquals(value, BindableProperty.UnsetValue)) return;
            try { value = TypeConversion.ConvertTo(value, _property.ReturnType); } catch { return; } // as Forms: a value it can't convert is not applied
            _busy = true;
            try { _target.SetValueCore(_property, value, BindableObject.LevelLocal, fromBinding: true); }
            finally { _busy = false; }
        }

        static object SafeConvert(object v, Type t)
        {
            try { return TypeConversion.ConvertTo(v, t); } catch { return t.IsValueType ? Activator.CreateInstance(t) : null; }
        }

        bool TryResolve(out object value)
        {
            value = _source;
            if (_source == null && _parts.Length > 0) return false;
            foreach (var p in _parts)
            {
                if (value == null) return false;
                if (!TryGet(value, p, out value)) return false;
            }
            return true;
        }

        public void PushToSource(object value)
        {
            var mode = Mode;
            if (_busy || (mode != BindingMode.TwoWay && mode != BindingMode.OneWayToSource) || _parts.Length == 0) return;
            object owner = _source;
            for (int i = 0; i < _parts.Length - 1 && owner != null; i++) if (!TryGet(owner, _parts[i], out owner)) owner = null;
            if (owner == null) return;
            var last = _parts[_parts.Length - 1];
            _busy = true;
            try
            {
                var type = MemberType(owner, last) ?? typeof(object);
                if (Binding.Converter != null) value = Binding.Converter.ConvertBack(value, type, Binding.ConverterParameter, CultureInfo.CurrentUICulture);
                TrySet(owner, last, SafeConvert(value, type));
            }
            finally { _busy = false; }
        }

        static PropertyInfo FindProperty(Type t, string name)
        {
            for (var cur = t; cur != null; cur = cur.BaseType)
            {
                var p = cur.GetProperty(name, BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly);
                if (p != null && p.GetIndexParameters().Length == 0) return p;
            }
            if (t.IsInterface)
                foreach (var i in t.GetInterfaces()) { var p = i.GetProperty(name); if (p != null) return p; }
            return null;
        }

        static PropertyInfo FindIndexer(Type t, out Type argType)
        {
            foreach (var p in t.GetProperties(BindingFlags.Public | BindingFlags.Instance))
            {
                var ps = p.GetIndexParameters();
                if (ps.Length == 1) { argType = ps[0].ParameterType; return p; }
            }
            argType = null; return null;
        }

        static Type MemberType(object owner, Part part)
        {
            if (part.Name != null) return FindProperty(owner.GetType(), part.Name)?.PropertyType;
            return FindIndexer(owner.GetType(), out _)?.PropertyType;
        }

        static bool TryGet(object obj, Part part, out object value)
        {
            value = null;
            if (part.Name != null)
            {
                var p = FindProperty(obj.GetType(), part.Name);
                if (p == null || !p.CanRead) return false;
                value = p.GetValue(obj); return true;
            }
            if (obj is IList list && !(obj is Array a && a.Rank != 1) && int.TryParse(part.Index, out var i))
            {
                if (i < 0 || i >= list.Count) return false;
                value = list[i]; return true;
            }
            var ix = FindIndexer(obj.GetType(), out var at);
            if (ix != null)
            {
                try { value = ix.GetValue(obj, new[] { TypeConversion.ConvertTo(part.Index, at) }); return true; }
                catch { return false; }
            }
            if (obj is IDictionary d && d.Contains(part.Index)) { value = d[part.Index]; return true; }
            return false;
        }

        static void TrySet(object obj, Part part, object value)
        {
            if (part.Name != null)
            {
                var p = FindProperty(obj.GetType(), part.Name);
                if (p != null && p.CanWrite) p.SetValue(obj, value);
                return;
            }
            if (obj is IList list && int.TryParse(part.Index, out var i)) { list[i] = value; return; }
            var ix = FindIndexer(obj.GetType(), out var at);
            if (ix != null && ix.CanWrite) ix.SetValue(obj, value, new[] { TypeConversion.ConvertTo(part.Index, at) });
        }
    }
}

namespace Xamarin.Forms.Internals
{
    /// <summary>Value conversions shared by bindings, setters and the XAML loader (public for the loader).</summary>
    public static class TypeConversion
    {
        public static object ConvertTo(object value, Type type)
        {
            if (type == null || type == typeof(object)) return value;
            if (value == null) return null;
            if (type.IsInstanceOfType(value)) return value;
            var under = Nullable.GetUnderlyingType(type);
            if (under != null) type = under;
            if (type.IsInstanceOfType(value)) return value;
            if (type == typeof(string)) return value is IFormattable f ? f.ToString(null, CultureInfo.InvariantCulture) : value.ToString();
            if (value is string s)
            {
                var conv = type.GetCustomAttribute<TypeConverterAttribute>();
                if (conv != null && Activator.CreateInstance(conv.ConverterType) is TypeConverter tc) return tc.ConvertFromInvariantString(s);
                if (type.IsEnum) return Enum.Parse(type, s.Trim().Replace('|', ','), true);
                if (type == typeof(double) && !double.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out _)
                    && Enum.TryParse<NamedSize>(s.Trim(), true, out var named)) return Device.GetNamedSize(named, typeof(Label));
                if (type == typeof(Uri)) return new Uri(s, UriKind.RelativeOrAbsolute);
                if (type == typeof(Type)) return Type.GetType(s);
                if (type == typeof(TimeSpan)) return TimeSpan.Parse(s, CultureInfo.InvariantCulture);
            }
            if (type.IsEnum && value is IConvertible) return Enum.ToObject(type, value);
            var op = FindImplicit(value.GetType(), value.GetType(), type) ?? FindImplicit(type, value.GetType(), type);
            if (op != null) return op.Invoke(null, new[] { value });
            if (value is IConvertible && typeof(IConvertible).IsAssignableFrom(type))
                return Convert.ChangeType(value, type, CultureInfo.InvariantCulture);
            return value;
        }

        static MethodInfo FindImplicit(Type on, Type from, Type to)
            => on.GetMethods(BindingFlags.Public | BindingFlags.Static).FirstOrDefault(m => (m.Name == "op_Implicit" || m.Name == "op_Explicit")
                && m.ReturnType == to && m.GetParameters().Length == 1 && m.GetParameters()[0].ParameterType.IsAssignableFrom(from));
    }
}
