// Stand-in for Xamarin.Forms (ResourceDictionary, ContentPropertyAttribute, NameScope, DynamicResource and resource lookup):
// dictionaries with merged dictionaries and implicit styles; changes re-resolve dynamic resources.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using Xamarin.Forms.Internals;

namespace Xamarin.Forms
{
    [AttributeUsage(AttributeTargets.Class, Inherited = true)]
    public sealed class ContentPropertyAttribute : Attribute
    {
        public ContentPropertyAttribute(string name) { Name = name; }
        public string Name { get; }
    }

    public class ResourceDictionary : IDictionary<string, object>
    {
        readonly Dictionary<string, object> _inner = new Dictionary<string, object>();
        readonly ObservableCollection<ResourceDictionary> _merged = new ObservableCollection<ResourceDictionary>();
        Uri _source;

        public ResourceDictionary()
        {
            _merged.CollectionChanged += (s, e) =>
            {
                if (e.OldItems != null) foreach (ResourceDictionary d in e.OldItems) d.ValuesChanged -= OnChildChanged;
                if (e.NewItems != null) foreach (ResourceDictionary d in e.NewItems) d.ValuesChanged += OnChildChanged;
                RaiseChanged();
            };
        }

        /// <summary>Raised when this dictionary or any merged one changes.</summary>
        public event EventHandler ValuesChanged;
        void OnChildChanged(object s, EventArgs e) => RaiseChanged();
        void RaiseChanged() => ValuesChanged?.Invoke(this, EventArgs.Empty);

        public ICollection<ResourceDictionary> MergedDictionaries => _merged;

        /// <summary>The XAML loader creates the dictionary named by the Uri and merges it; here it is only stored.</summary>
        public Uri Source { get => _source; set => _source = value; }

        public object this[string key]
        {
            get
            {
                if (TryGetValue(key, out var v)) return v;
                throw new KeyNotFoundException($"The resource '{key}' is not present in the dictionary.");
            }
            set { _inner[key] = value; RaiseChanged(); }
        }

        public void Add(string key, object value)
        {
            if (_inner.ContainsKey(key)) throw new ArgumentException($"A resource with the key '{key}' is already present in the ResourceDictionary.");
            _inner.Add(key, value); RaiseChanged();
        }
        public void Add(Style style)
        {
            if (style?.TargetType == null) throw new ArgumentException("implicit style needs a TargetType");
            this[style.TargetType.FullName] = style;
        }
        public void Add(ResourceDictionary mergedResourceDictionary) => _merged.Add(mergedResourceDictionary);

        public bool TryGetValue(string key, out object value)
        {
            if (key != null && _inner.TryGetValue(key, out value)) return true;
            foreach (var d in _merged.Reverse()) if (d != null && d.TryGetValue(key, out value)) return true;
            value = null; return false;
        }

        /// <summary>
        /// Merged dictionaries count here, since the check goes through TryGetValue. In
        /// Xamarin.Forms, ContainsKey checks only the dictionary's own entries.
        /// </summary>
        public bool ContainsKey(string key) => TryGetValue(key, out _);
        public bool Remove(string key) { var r = _inner.Remove(key); if (r) RaiseChanged(); return r; }
        public void Clear() { _inner.Clear(); RaiseChanged(); }
        public int Count => _inner.Count;
        public bool IsReadOnly => false;
        public ICollection<string> Keys => _inner.Keys;
        public ICollection<object> Values => _inner.Values;
        public void Add(KeyValuePair<string, object> item) => Add(item.Key, item.Value);
        public bool Contains(KeyValuePair<string, object> item) => ((ICollection<KeyValuePair<string, object>>)_inner).Contains(item);
        public void CopyTo(KeyValuePair<string, object>[] array, int arrayIndex) => ((ICollection<KeyValuePair<string, object>>)_inner).CopyTo(array, arrayIndex);
        public bool Remove(KeyValuePair<string, object> item) => Remove(item.Key);
        public IEnumerator<KeyValuePair<string, object>> GetEnumerator() => _inner.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public static class NameScopeExtensions
    {
        public static T FindByName<T>(this Element element, string name) => element.FindByName(name) is T t ? t : default;
    }
}

namespace Xamarin.Forms.Internals
{
    public interface INameScope
    {
        object FindByName(string name);
        void RegisterName(string name, object scopedElement);
        void UnregisterName(string name);
    }

    public class NameScope : INameScope
    {
        readonly Dictionary<string, object> _names = new Dictionary<string, object>();
        public static readonly BindableProperty NameScopeProperty = BindableProperty.CreateAttached("NameScope", typeof(INameScope), typeof(NameScope), null);
        public static INameScope GetNameScope(BindableObject bindable) => (INameScope)bindable.GetValue(NameScopeProperty);
        public static void SetNameScope(BindableObject bindable, INameScope value) => bindable.SetValue(NameScopeProperty, value);

        public object FindByName(string name) => name != null && _names.TryGetValue(name, out var o) ? o : null;
        public void RegisterName(string name, object scopedElement)
        {
            if (_names.ContainsKey(name)) throw new ArgumentException($"An element with the name \"{name}\" already exists in this NameScope");
            _names[name] = scopedElement;
            if (scopedElement is Element e && e.StyleId == null) e.StyleId = name;
        }
        public void UnregisterName(string name) => _names.Remove(name);
    }

    /// <summary>A value for Setter.Value meaning "take this key from the resources, and follow it when it changes".</summary>
    public class DynamicResource
    {
        public DynamicResource(string key) { Key = key; }
        public string Key { get; }
    }

    public static class ResourcesExtensions
    {
        /// <summary>Looks a key up in e, its parents, then Application.Current.Resources.</summary>
        public static bool TryGetResource(this Element element, string key, out object value)
        {
            for (var e = element; e != null; e = e.Parent)
            {
                var rd = e.ResourcesIfCreated;
                if (rd != null && rd.TryGetValue(key, out value)) return true;
                if (e is Application) { value = null; return false; }
            }
            var cur = Application.Current?.ResourcesIfCreated;
            if (cur != null && cur.TryGetValue(key, out value)) return true;
            value = null; return false;
        }

        internal static bool TryGetResourceAny(this BindableObject o, string key, out object value)
        {
            if (o is Element e) return e.TryGetResource(key, out value);
            if (o is IAttachedToElement a && a.AttachedTo != null) return a.AttachedTo.TryGetResource(key, out value);
            var cur = Application.Current?.ResourcesIfCreated;
            if (cur != null && cur.TryGetValue(key, out value)) return true;
            value = null; return false;
        }
    }

    internal interface IAttachedToElement { Element AttachedTo { get; } }
}
