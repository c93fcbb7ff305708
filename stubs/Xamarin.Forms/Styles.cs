// Stand-in for Xamarin.Forms (Style, Setter, TriggerBase, Trigger, DataTrigger, Behavior, Behavior<T>, DataTemplate,
// DataTemplateSelector): styles and triggers are applied to elements and reverted; templates create content.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using Xamarin.Forms.Internals;

namespace Xamarin.Forms
{
    [ContentProperty(nameof(Value))]
    public sealed class Setter
    {
        public BindableProperty Property { get; set; }
        public object Value { get; set; }

        internal void ApplyTo(BindableObject target, int level)
        {
            if (Property == null) return;
            switch (Value)
            {
                case DynamicResource dr: target.SetDynamicResourceCore(Property, dr.Key, level); break;
                case BindingBase b: target.SetBinding(Property, b); break;
                default: target.SetValueCore(Property, Value, level, keepBinding: level == BindableObject.LevelLocal); break;
            }
        }
    }

    [ContentProperty(nameof(Setters))]
    public sealed class Style
    {
        public Style(Type targetType) { TargetType = targetType; }
        public Type TargetType { get; }
        public Style BasedOn { get; set; }
        public bool ApplyToDerivedTypes { get; set; }
        public IList<Setter> Setters { get; } = new List<Setter>();
        public IList<TriggerBase> Triggers { get; } = new List<TriggerBase>();

        internal void Apply(BindableObject target)
        {
            BasedOn?.Apply(target);
            foreach (var s in Setters.ToList()) s.ApplyTo(target, BindableObject.LevelStyle);
            foreach (var t in Triggers.ToList()) t.AttachTo(target);
        }

        internal void Unapply(BindableObject target)
        {
            foreach (var t in Triggers.ToList()) t.DetachFrom(target);
            foreach (var s in Setters.ToList()) if (s.Property != null) target.ClearStyleValue(s.Property);
            BasedOn?.Unapply(target);
        }
    }

    public abstract class TriggerBase : BindableObject
    {
        internal sealed class Saved { public BindableProperty P; public bool IsSet; public object Value; public int Level; public string Dyn; public int DynLevel; }

        internal sealed class Instance
        {
            public BindableObject Target; public bool Active; public Action Detach;
        }

        readonly ConditionalWeakTable<BindableObject, Instance> _instances = new ConditionalWeakTable<BindableObject, Instance>();

        internal TriggerBase(Type targetType) { TargetType = targetType; }
        public Type TargetType { get; }
        public IList<Setter> Setters { get; } = new List<Setter>();
        public bool IsSealed { get; private set; }

        internal void AttachTo(BindableObject target)
        {
            IsSealed = true;
            if (_instances.TryGetValue(target, out _)) return;
            var inst = new Instance { Target = target };
            _instances.Add(target, inst);
            Hook(inst);
        }

        internal void DetachFrom(BindableObject target)
        {
            if (!_instances.TryGetValue(target, out var inst)) return;
            inst.Detach?.Invoke();
            SetActive(inst, false);
            _instances.Remove(target);
        }

        internal abstract void Hook(Instance inst);

        // Per element and property: the value from before any trigger, and the active trigger setters in order (last wins).
        sealed class Stack { public Saved Base; public List<(Instance inst, Setter setter)> Active = new List<(Instance, Setter)>(); }
        static readonly ConditionalWeakTable<BindableObject, Dictionary<BindableProperty, Stack>> Stacks = new ConditionalWeakTable<BindableObject, Dictionary<BindableProperty, Stack>>();

        internal void SetActive(Instance inst, bool active)
        {
            if (inst.Active == active) return;
            inst.Active = active;
            var t = inst.Target;
            var stacks = Stacks.GetOrCreateValue(t);
            foreach (var s in Setters)
            {
                if (s.Property == null) continue;
                if (!stacks.TryGetValue(s.Property, out var st)) stacks[s.Property] = st = new Stack();
                if (active)
                {
                    if (st.Active.Count == 0)
                    {
                        var slot = t.GetSlot(s.Property, true);
                        st.Base = new Saved { P = s.Property, IsSet = slot.IsSet, Value = slot.Value, Level = slot.Level, Dyn = slot.DynamicKey, DynLevel = slot.DynamicLevel };
                    }
                    st.Active.Add((inst, s));
                    s.ApplyTo(t, BindableObject.LevelLocal);
                }
                else
                {
                    var idx = st.Active.FindIndex(a => a.inst == inst && a.setter == s);
                    if (idx < 0) continue;
                    st.Active.RemoveAt(idx);
                    if (st.Active.Count > 0) { st.Active[st.Active.Count - 1].setter.ApplyTo(t, BindableObject.LevelLocal); continue; }
                    var sv = st.Base;
                    if (sv.IsSet) { t.GetSlot(sv.P, true).Level = BindableObject.LevelDefault; t.SetValueCore(sv.P, sv.Value, sv.Level, keepDynamic: true, keepBinding: true); }
                    else { var slot = t.GetSlot(sv.P, true); var keep = slot.Binding; t.ClearValue(sv.P); slot.Binding = keep; }
                    var s2 = t.GetSlot(sv.P, true);
                    s2.DynamicKey = sv.Dyn; s2.DynamicLevel = sv.DynLevel;
                    if (sv.Dyn != null) t.ResolveDynamic(sv.P, s2);
                }
            }
        }

        internal static bool Matches(object actual, object expected)
        {
            if (Equals(actual, expected)) return true;
            if (actual == null || expected == null) return false;
            try { return Equals(actual, TypeConversion.ConvertTo(expected, actual.GetType())); } catch { return false; }
        }
    }

    [ContentProperty(nameof(Setters))]
    public sealed class Trigger : TriggerBase
    {
        public Trigger(Type targetType) : base(targetType) { }
        public BindableProperty Property { get; set; }
        public object Value { get; set; }

        internal override void Hook(Instance inst)
        {
            void Eval() { if (Property != null) SetActive(inst, Matches(inst.Target.GetValue(Property), Value)); }
            System.ComponentModel.PropertyChangedEventHandler h = (s, e) => { if (e.PropertyName == Property?.PropertyName) Eval(); };
            inst.Target.PropertyChanged += h;
            inst.Detach = () => inst.Target.PropertyChanged -= h;
            Eval();
        }
    }

    [ContentProperty(nameof(Setters))]
    public sealed class DataTrigger : TriggerBase
    {
        public DataTrigger(Type targetType) : base(targetType) { }
        public BindingBase Binding { get; set; }
        public object Value { get; set; }

        sealed class Probe : BindableObject, IAttachedToElement
        {
            public static readonly BindableProperty ValueProperty = BindableProperty.Create("Value", typeof(object), typeof(Probe), BindableProperty.UnsetValue);
            public Element AttachedTo { get; set; }
        }

        internal override void Hook(Instance inst)
        {
            var probe = new Probe { AttachedTo = inst.Target as Element };
            void Eval()
            {
                var v = probe.GetValue(Probe.ValueProperty);
                SetActive(inst, !ReferenceEquals(v, BindableProperty.UnsetValue) && Matches(v, Value));
            }
            probe.PropertyChanged += (s, e) => { if (e.PropertyName == "Value") Eval(); };
            inst.Target.AttachObject(probe);
            if (Binding != null) probe.SetBinding(Probe.ValueProperty, Binding);
            inst.Detach = () => { probe.RemoveBinding(Probe.ValueProperty); inst.Target.DetachObject(probe); };
            Eval();
        }
    }

    public abstract class Behavior : BindableObject, IAttachedToElement
    {
        internal Behavior(Type associatedType) { AssociatedType = associatedType; }
        protected Type AssociatedType { get; }
        Element IAttachedToElement.AttachedTo => _attachedTo as Element;
        BindableObject _attachedTo;

        /// <summary>
        /// The bindable is not checked against AssociatedType here, so a wrong type only fails at
        /// the cast in Behavior&lt;T&gt;, with an InvalidCastException. Xamarin.Forms throws
        /// InvalidOperationException before attaching.
        /// </summary>
        internal void AttachTo(BindableObject bindable)
        {
            _attachedTo = bindable;
            bindable.AttachObject(this);
            OnAttachedTo(bindable);
        }
        internal void DetachFrom(BindableObject bindable)
        {
            OnDetachingFrom(bindable);
            bindable.DetachObject(this);
            _attachedTo = null;
        }
        protected virtual void OnAttachedTo(BindableObject bindable) { }
        protected virtual void OnDetachingFrom(BindableObject bindable) { }
    }

    public abstract class Behavior<T> : Behavior where T : BindableObject
    {
        protected Behavior() : base(typeof(T)) { }
        protected override void OnAttachedTo(BindableObject bindable) { base.OnAttachedTo(bindable); OnAttachedTo((T)bindable); }
        protected override void OnDetachingFrom(BindableObject bindable) { OnDetachingFrom((T)bindable); base.OnDetachingFrom(bindable); }
        protected virtual void OnAttachedTo(T bindable) { }
        protected virtual void OnDetachingFrom(T bindable) { }
    }

    [ContentProperty(nameof(LoadTemplate))]
    public class DataTemplate
    {
        public DataTemplate() { }
        public DataTemplate(Func<object> loadTemplate) { LoadTemplate = loadTemplate; }
        public DataTemplate(Type type) { LoadTemplate = () => Activator.CreateInstance(type); }
        public Func<object> LoadTemplate { get; set; }
        /// <summary>
        /// With no LoadTemplate this gives null, and a selector gets NotSupportedException.
        /// Xamarin.Forms throws InvalidOperationException in both cases.
        /// </summary>
        public object CreateContent() => this is DataTemplateSelector ? throw new NotSupportedException("Use SelectTemplate first") : LoadTemplate?.Invoke();
        /// <summary>The template to use for an item (itself, or the selector's choice).</summary>
        internal DataTemplate For(object item, BindableObject container)
            => this is DataTemplateSelector sel ? sel.SelectTemplate(item, container)?.For(item, container) : this;
    }

    public abstract class DataTemplateSelector : DataTemplate
    {
        /// <summary>
        /// A selector returned by OnSelectTemplate is passed through here, and For then asks it in
        /// turn. Xamarin.Forms throws NotSupportedException when OnSelectTemplate returns another
        /// DataTemplateSelector.
        /// </summary>
        public DataTemplate SelectTemplate(object item, BindableObject container) => OnSelectTemplate(item, container);
        protected abstract DataTemplate OnSelectTemplate(object item, BindableObject container);
    }
}
