// Stand-in for Xamarin.Forms (Element, NavigableElement, VisualElement, View, Effect, RoutingEffect): the logical
// element tree (parents, children, names, effects, resources, styles, triggers, behaviors, focus). No layout or drawing.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms.Internals;

namespace Xamarin.Forms
{
    /// <summary>
    /// Setting Parent or replacing a Resources dictionary re-resolves implicit styles and dynamic
    /// resources for the element and every logical descendant. The effect, trigger, behavior and
    /// gesture lists are OwnedList instances, so adding to or removing from one attaches or
    /// detaches the item at once.
    /// </summary>
    public class ElementEventArgs : EventArgs
    {
        public ElementEventArgs(Element element) { Element = element; }
        public Element Element { get; }
    }

    public class FocusEventArgs : EventArgs
    {
        public FocusEventArgs(VisualElement visualElement, bool isFocused) { VisualElement = visualElement; IsFocused = isFocused; }
        public bool IsFocused { get; }
        public VisualElement VisualElement { get; }
    }

    /// <summary>A list that tells its owner about adds and removes (children, toolbar items, gestures, behaviors...).</summary>
    internal class OwnedList<T> : ObservableCollection<T>
    {
        readonly Action<T> _added, _removed;
        public OwnedList(Action<T> added, Action<T> removed) { _added = added; _removed = removed; }
        protected override void InsertItem(int index, T item) { base.InsertItem(index, item); _added?.Invoke(item); }
        protected override void RemoveItem(int index) { var it = this[index]; base.RemoveItem(index); _removed?.Invoke(it); }
        protected override void SetItem(int index, T item) { var it = this[index]; base.SetItem(index, item); _removed?.Invoke(it); _added?.Invoke(item); }
        protected override void ClearItems() { var all = this.ToList(); base.ClearItems(); foreach (var it in all) _removed?.Invoke(it); }
    }

    public abstract class Element : BindableObject
    {
        Element _parent;
        readonly List<Element> _logical = new List<Element>();
        IList<Effect> _effects;

        public string StyleId { get; set; }
        public Guid Id { get; } = Guid.NewGuid();

        public event EventHandler<ElementEventArgs> ChildAdded;
        public event EventHandler<ElementEventArgs> ChildRemoved;

        public Element Parent
        {
            get => _parent;
            set
            {
                if (ReferenceEquals(_parent, value)) return;
                OnPropertyChanging(nameof(Parent));
                _parent = value;
                OnParentSet();
                OnPropertyChanged(nameof(Parent));
            }
        }

        protected virtual void OnParentSet() { RefreshResourcesDeep(); }

        /// <summary>The Resources of VisualElement and Application: a change re-resolves the dynamic resources below.</summary>
        internal ResourceDictionary OwnResources
        {
            get
            {
                if (_resources == null) { _resources = new ResourceDictionary(); _resources.ValuesChanged += OnResourcesChanged; }
                return _resources;
            }
            set
            {
                if (_resources != null) _resources.ValuesChanged -= OnResourcesChanged;
                _resources = value;
                if (_resources != null) _resources.ValuesChanged += OnResourcesChanged;
                OnResourcesChanged(this, EventArgs.Empty);
            }
        }
        internal ResourceDictionary ResourcesIfCreated => _resources;
        ResourceDictionary _resources;
        void OnResourcesChanged(object sender, EventArgs e) => RefreshResourcesDeep();

        /// <summary>Re-resolves dynamic resources and implicit styles of this element and all below it.</summary>
        internal void RefreshResourcesDeep()
        {
            foreach (var e in new[] { this }.Concat(Descendants()))
            {
                e.RefreshImplicitStyle();
                e.ResolveDynamicResources();
                foreach (var a in e.AttachedObjects?.ToList() ?? new List<BindableObject>()) a.ResolveDynamicResources();
            }
        }

        internal virtual void RefreshImplicitStyle() { }

        public IReadOnlyList<Element> LogicalChildren => _logical.AsReadOnly();

        internal override IEnumerable<BindableObject> InheritingChildren
            => _logical.Cast<BindableObject>().Concat((IEnumerable<BindableObject>)AttachedObjects ?? Array.Empty<BindableObject>());

        internal void AddLogicalChild(Element child)
        {
            if (child == null || _logical.Contains(child)) return;
            _logical.Add(child);
            child.Parent = this;
            child.SetInheritedBindingContext(BindingContext);
            OnChildAdded(child);
        }

        internal void MoveLogicalChild(Element child, int index)
        {
            if (child == null || !_logical.Remove(child)) return;
            _logical.Insert(Math.Max(0, Math.Min(index, _logical.Count)), child);
        }

        internal void RemoveLogicalChild(Element child)
        {
            if (child == null || !_logical.Remove(child)) return;
            if (ReferenceEquals(child.Parent, this)) child.Parent = null;
            OnChildRemoved(child);
        }

        protected virtual void OnChildAdded(Element child)
        {
            ChildAdded?.Invoke(this, new ElementEventArgs(child));
        }
        protected virtual void OnChildRemoved(Element child)
        {
            ChildRemoved?.Invoke(this, new ElementEventArgs(child));
        }

        /// <summary>All logical descendants, depth first (used by the device to print the screen).</summary>
        public IEnumerable<Element> Descendants()
        {
            foreach (var c in _logical.ToList())
            {
                yield return c;
                foreach (var d in c.Descendants()) yield return d;
            }
        }

        /// <summary>
        /// Unlike Xamarin.Forms, this stub has a fallback: when no name scope on the way up finds
        /// the name, it returns the first logical descendant whose StyleId equals it.
        /// </summary>
        public object FindByName(string name)
        {
            for (Element e = this; e != null; e = e.Parent)
            {
                var ns = NameScope.GetNameScope(e);
                if (ns != null) { var o = ns.FindByName(name); if (o != null) return o; }
            }
            return Descendants().FirstOrDefault(d => d.StyleId == name);
        }

        public IList<Effect> Effects => _effects ??= new OwnedList<Effect>(e => e.AttachTo(this), e => e.DetachFrom());
        internal bool HasEffects => _effects != null && _effects.Count > 0;
    }

    public abstract class NavigableElement : Element
    {
        Style _implicit, _applied;
        public static readonly BindableProperty StyleProperty = BindableProperty.P<NavigableElement, Style>(nameof(Style), changed: (e, o, n) => e.ApplyStyles());
        public Style Style { get => (Style)GetValue(StyleProperty); set => SetValue(StyleProperty, value); }

        public INavigation Navigation
        {
            get
            {
                for (Element e = this; e != null; e = e.Parent) if (e is Page p) return p.PageNavigation;
                return NavigationProxy.Detached;
            }
        }

        internal override void RefreshImplicitStyle()
        {
            Style found = null;
            if (Style == null)
                for (var t = GetType(); t != null && t != typeof(object) && found == null; t = t.BaseType)
                    if (this.TryGetResourceAny(t.FullName, out var v) && v is Style st && (t == GetType() || st.ApplyToDerivedTypes)) found = st;
            if (!ReferenceEquals(found, _implicit)) { _implicit = found; ApplyStyles(); }
        }

        void ApplyStyles()
        {
            var want = Style ?? _implicit;
            if (ReferenceEquals(want, _applied)) return;
            _applied?.Unapply(this);
            _applied = want;
            want?.Apply(this);
        }
    }

    public class VisualElement : NavigableElement
    {
        static VisualElement _focusedElement;
        IList<TriggerBase> _triggers;
        IList<Behavior> _behaviors;

        public static readonly BindableProperty IsVisibleProperty = BindableProperty.P<VisualElement, bool>(nameof(IsVisible), true);
        public static readonly BindableProperty IsEnabledProperty = BindableProperty.P<VisualElement, bool>(nameof(IsEnabled), true);
        public static readonly BindableProperty HeightRequestProperty = BindableProperty.P<VisualElement, double>(nameof(HeightRequest), -1d);
        public static readonly BindableProperty WidthRequestProperty = BindableProperty.P<VisualElement, double>(nameof(WidthRequest), -1d);
        public static readonly BindableProperty MinimumWidthRequestProperty = BindableProperty.P<VisualElement, double>(nameof(MinimumWidthRequest), -1d);
        public static readonly BindableProperty BackgroundColorProperty = BindableProperty.P<VisualElement, Color>(nameof(BackgroundColor), Color.Default);
        public static readonly BindableProperty OpacityProperty = BindableProperty.P<VisualElement, double>(nameof(Opacity), 1d);
        public static readonly BindableProperty ScaleProperty = BindableProperty.P<VisualElement, double>(nameof(Scale), 1d);
        public static readonly BindableProperty RotationProperty = BindableProperty.P<VisualElement, double>(nameof(Rotation));
        public static readonly BindableProperty TranslationXProperty = BindableProperty.P<VisualElement, double>(nameof(TranslationX));
        public static readonly BindableProperty TranslationYProperty = BindableProperty.P<VisualElement, double>(nameof(TranslationY));
        public static readonly BindableProperty InputTransparentProperty = BindableProperty.P<VisualElement, bool>(nameof(InputTransparent));
        public static readonly BindableProperty TabIndexProperty = BindableProperty.P<VisualElement, int>(nameof(TabIndex));
        static readonly BindablePropertyKey IsFocusedPropertyKey = BindableProperty.CreateReadOnly(nameof(IsFocused), typeof(bool), typeof(VisualElement), false);
        public static readonly BindableProperty IsFocusedProperty = IsFocusedPropertyKey.BindableProperty;
        public static readonly BindableProperty XProperty = BindableProperty.P<VisualElement, double>(nameof(X));
        public static readonly BindableProperty YProperty = BindableProperty.P<VisualElement, double>(nameof(Y));
        public static readonly BindableProperty WidthProperty = BindableProperty.P<VisualElement, double>(nameof(Width), -1d);
        public static readonly BindableProperty HeightProperty = BindableProperty.P<VisualElement, double>(nameof(Height), -1d);

        public bool IsVisible { get => (bool)GetValue(IsVisibleProperty); set => SetValue(IsVisibleProperty, value); }
        public bool IsEnabled { get => (bool)GetValue(IsEnabledProperty); set => SetValue(IsEnabledProperty, value); }
        public double HeightRequest { get => (double)GetValue(HeightRequestProperty); set => SetValue(HeightRequestProperty, value); }
        public double WidthRequest { get => (double)GetValue(WidthRequestProperty); set => SetValue(WidthRequestProperty, value); }
        public double MinimumWidthRequest { get => (double)GetValue(MinimumWidthRequestProperty); set => SetValue(MinimumWidthRequestProperty, value); }
        public Color BackgroundColor { get => (Color)GetValue(BackgroundColorProperty); set => SetValue(BackgroundColorProperty, value); }
        public double Opacity { get => (double)GetValue(OpacityProperty); set => SetValue(OpacityProperty, value); }
        public double Scale { get => (double)GetValue(ScaleProperty); set => SetValue(ScaleProperty, value); }
        public double Rotation { get => (double)GetValue(RotationProperty); set => SetValue(RotationProperty, value); }
        public double TranslationX { get => (double)GetValue(TranslationXProperty); set => SetValue(TranslationXProperty, value); }
        public double TranslationY { get => (double)GetValue(TranslationYProperty); set => SetValue(TranslationYProperty, value); }
        public bool InputTransparent { get => (bool)GetValue(InputTransparentProperty); set => SetValue(InputTransparentProperty, value); }
        public int TabIndex { get => (int)GetValue(TabIndexProperty); set => SetValue(TabIndexProperty, value); }
        public bool IsFocused => (bool)GetValue(IsFocusedProperty);
        public double X => (double)GetValue(XProperty);
        public double Y => (double)GetValue(YProperty);
        public double Width => (double)GetValue(WidthProperty);
        public double Height => (double)GetValue(HeightProperty);
        public bool IsPlatformEnabled { get; set; } = true;

        public event EventHandler<FocusEventArgs> Focused;
        public event EventHandler<FocusEventArgs> Unfocused;
        public event EventHandler SizeChanged;

        /// <summary>Sets X, Y, Width and Height (plain values, no layout pass).</summary>
        public void Layout(Rectangle bounds)
        {
            SetValue(XProperty, bounds.X); SetValue(YProperty, bounds.Y);
            SetValue(WidthProperty, bounds.Width); SetValue(HeightProperty, bounds.Height);
            SizeChanged?.Invoke(this, EventArgs.Empty);
        }

        public bool Focus()
        {
            if (IsFocused) return true;
            if (!IsEnabled) return false;
            var old = _focusedElement;
            if (old != null && old != this) old.Unfocus();
            _focusedElement = this;
            SetValue(IsFocusedPropertyKey, true);
            Focused?.Invoke(this, new FocusEventArgs(this, true));
            return true;
        }

        public void Unfocus()
        {
            if (!IsFocused) return;
            if (_focusedElement == this) _focusedElement = null;
            SetValue(IsFocusedPropertyKey, false);
            Unfocused?.Invoke(this, new FocusEventArgs(this, false));
        }

        public ResourceDictionary Resources { get => OwnResources; set => OwnResources = value; }

        public IList<TriggerBase> Triggers => _triggers ??= new OwnedList<TriggerBase>(t => t.AttachTo(this), t => t.DetachFrom(this));
        public IList<Behavior> Behaviors => _behaviors ??= new OwnedList<Behavior>(b => b.AttachTo(this), b => b.DetachFrom(this));
    }

    public class View : VisualElement
    {
        IList<IGestureRecognizer> _gestures;
        public static readonly BindableProperty HorizontalOptionsProperty = BindableProperty.P<View, LayoutOptions>(nameof(HorizontalOptions), LayoutOptions.Fill);
        public static readonly BindableProperty VerticalOptionsProperty = BindableProperty.P<View, LayoutOptions>(nameof(VerticalOptions), LayoutOptions.Fill);
        public static readonly BindableProperty MarginProperty = BindableProperty.P<View, Thickness>(nameof(Margin));

        public LayoutOptions HorizontalOptions { get => (LayoutOptions)GetValue(HorizontalOptionsProperty); set => SetValue(HorizontalOptionsProperty, value); }
        public LayoutOptions VerticalOptions { get => (LayoutOptions)GetValue(VerticalOptionsProperty); set => SetValue(VerticalOptionsProperty, value); }
        public Thickness Margin { get => (Thickness)GetValue(MarginProperty); set => SetValue(MarginProperty, value); }

        public IList<IGestureRecognizer> GestureRecognizers => _gestures ??= new OwnedList<IGestureRecognizer>(
            g => { if (g is Element e) AddLogicalChild(e); }, g => { if (g is Element e) RemoveLogicalChild(e); });
    }

    public abstract class Effect
    {
        protected Effect() { }
        public Element Element { get; private set; }
        public bool IsAttached { get; private set; }
        public string ResolveId { get; internal set; }
        internal void AttachTo(Element e) { Element = e; IsAttached = true; OnAttached(); }
        internal void DetachFrom() { OnDetached(); IsAttached = false; Element = null; }
        protected abstract void OnAttached();
        protected abstract void OnDetached();
        /// <summary>
        /// Unlike Xamarin.Forms, this stub never looks up registered effects. Every name gives a
        /// NullEffect that only records the name as ResolveId and does nothing when attached or
        /// detached.
        /// </summary>
        public static Effect Resolve(string name) => new NullEffect { ResolveId = name };
        sealed class NullEffect : Effect { protected override void OnAttached() { } protected override void OnDetached() { } }
    }

    public class RoutingEffect : Effect
    {
        protected RoutingEffect(string effectId) { ResolveId = effectId; }
        protected override void OnAttached() { }
        protected override void OnDetached() { }
    }

    public static class ViewExtensions
    {
        /// <summary>
        /// Unlike Xamarin.Forms, these methods do not animate. They ignore length and easing and
        /// set the final value at once, directly when called on the main thread or before it
        /// starts, and posted otherwise. The returned task is already complete with true, even when
        /// the change was only posted and has not run yet.
        /// </summary>
        static Task<bool> Done(Action a) { MainThread.RunOrPost(a); return Task.FromResult(true); }
        public static Task<bool> FadeTo(this VisualElement view, double opacity, uint length = 250, Easing easing = null) => Done(() => view.Opacity = opacity);
        public static Task<bool> ScaleTo(this VisualElement view, double scale, uint length = 250, Easing easing = null) => Done(() => view.Scale = scale);
        public static Task<bool> TranslateTo(this VisualElement view, double x, double y, uint length = 250, Easing easing = null)
            => Done(() => { view.TranslationX = x; view.TranslationY = y; });
    }
}
