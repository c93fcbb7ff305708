// Stand-in for the Xamarin.Forms run-time XAML loader (Xamarin.Forms.Xaml.XamlLoader): reads the .xaml embedded for a
// class and builds its element tree on the existing root object: elements, literal conversions, attached properties,
// property elements, content properties, resources (StaticResource, DynamicResource, merged theme dictionaries),
// {Binding}, {x:Reference}, OnPlatform (Android's value), x:Arguments, x:TypeArguments, x:Name, DataTemplates with
// their own name scope, and event handlers on the root.
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Xml;
using System.Xml.Linq;
using Xamarin.Forms.Internals;

namespace Xamarin.Forms.Xaml
{
    static class XamlLoader
    {
        const string FormsNs = "http://xamarin.com/schemas/2014/forms";
        const string ClrPrefix = "clr-namespace:";
        /// <summary>
        /// Every OnPlatform, in element or {OnPlatform} form, takes the Android value no matter
        /// where the code runs. Xamarin.Forms picks the value for the running platform from
        /// Device.RuntimePlatform.
        /// </summary>
        const string Platform = "Android";
        static readonly CultureInfo Inv = CultureInfo.InvariantCulture;
        static readonly ConcurrentDictionary<Type, (XDocument doc, string path)> Docs = new ConcurrentDictionary<Type, (XDocument, string)>();
        static readonly ConcurrentDictionary<string, Type> Types = new ConcurrentDictionary<string, Type>();
        static readonly HashSet<string> LoadedReferences = new HashSet<string>();

        static readonly Dictionary<string, Type> XTypes = new Dictionary<string, Type>
        {
            ["String"] = typeof(string), ["Double"] = typeof(double), ["Int32"] = typeof(int), ["Boolean"] = typeof(bool),
            ["Object"] = typeof(object), ["Single"] = typeof(float), ["Int64"] = typeof(long), ["Int16"] = typeof(short),
            ["Decimal"] = typeof(decimal), ["Char"] = typeof(char), ["Byte"] = typeof(byte), ["TimeSpan"] = typeof(TimeSpan),
            ["Uri"] = typeof(Uri), ["DateTime"] = typeof(DateTime),
        };

        // What a {DynamicResource key} evaluates to until it is applied to a bindable property.
        sealed class DynamicMarker { public string Key; }
        // Thrown by {x:Reference} for a name not yet registered: the assignment is retried once the tree is built.
        sealed class PendingReference : Exception { }

        sealed class Ctx
        {
            public object Root;
            public string Path;           // project-relative path of the .xaml, for Source="..." lookups
            public Assembly Assembly;
            public NameScope Scope = new NameScope();
            public Ctx Outer;             // the enclosing scope of a DataTemplate
            public List<object> ResourceOwners = new List<object>();
            public List<Action> Deferred = new List<Action>();
            public bool Finishing;
            public Type TargetType;       // of the enclosing Style/Trigger, for Setter Property="..."

            // A fresh name scope for one instance of a template defined here (owners/target as they were then).
            public Ctx ForTemplate(List<object> owners, Type target) => new Ctx
            {
                Root = Root, Path = Path, Assembly = Assembly, Outer = this, TargetType = target, ResourceOwners = owners.ToList(),
            };

            public object FindName(string name)
            {
                for (var c = this; c != null; c = c.Outer)
                {
                    object o = null;
                    try { o = c.Scope.FindByName(name); } catch (Exception) { }
                    if (o != null) return o;
                }
                return null;
            }

            public void RunDeferred()
            {
                Finishing = true;
                foreach (var a in Deferred.ToList()) a();
                Deferred.Clear();
            }
        }

        // A property, bindable property, attached property (static SetX) or the lot, found by name.
        sealed class Member
        {
            public string Name;
            public BindableProperty BP;
            public PropertyInfo Prop;
            public MethodInfo StaticSetter, StaticGetter;
            public Type Type;
        }

        // ---- entry points ----

        public static void Load(object root, Type callingType)
        {
            var (doc, path) = Docs.GetOrAdd(callingType, t => Read(t));
            LoadDocument(root, doc, path, callingType.Assembly);
        }

        public static void Load(object root, string xaml)
        {
            var doc = XDocument.Parse(xaml, LoadOptions.SetLineInfo);
            LoadDocument(root, doc, "", root.GetType().Assembly);
        }

        static void LoadDocument(object root, XDocument doc, string path, Assembly assembly)
        {
            EnsureReferencesLoaded(assembly);
            var ctx = new Ctx { Root = root, Path = path, Assembly = assembly };
            if (root is BindableObject bo) NameScope.SetNameScope(bo, ctx.Scope);
            Apply(root, doc.Root, ctx, new HashSet<string>());
            ctx.RunDeferred();
        }

        static (XDocument, string) Read(Type type)
        {
            var asm = type.Assembly;
            var ids = asm.GetCustomAttributes<XamlResourceIdAttribute>().ToList();
            var id = ids.FirstOrDefault(a => a.Type == type);
            if (id == null)
            {
                var file = type.GetCustomAttribute<XamlFilePathAttribute>()?.FilePath?.Replace('\\', '/');
                if (file != null) id = ids.FirstOrDefault(a => file.EndsWith(a.Path, StringComparison.OrdinalIgnoreCase)
                                                              || a.Path.EndsWith("/" + file.TrimStart('/'), StringComparison.OrdinalIgnoreCase));
            }
            if (id == null)
                throw new XamlParseException($"No XAML is embedded for {type.FullName} (no XamlResourceId names it; is XamlStep.targets imported?)");
            return (ReadResource(asm, id), id.Path);
        }

        static XDocument ReadResource(Assembly asm, XamlResourceIdAttribute id)
        {
            using (var s = asm.GetManifestResourceStream(id.ResourceId))
            {
                if (s == null) throw new XamlParseException($"Embedded resource {id.ResourceId} ({id.Path}) is missing");
                return XDocument.Load(s, LoadOptions.SetLineInfo);
            }
        }

        // ---- building elements ----

        static object Build(XElement el, Ctx ctx)
        {
            try { return BuildCore(el, ctx); }
            catch (Exception e) when (!(e is XamlParseException) && !(e is PendingReference))
            {
                var li = (IXmlLineInfo)el;
                var inner = e is TargetInvocationException t && t.InnerException != null ? t.InnerException : e;
                throw new XamlParseException($"{ctx.Path} ({li.LineNumber}:{li.LinePosition}) <{el.Name.LocalName}>: {inner.Message}", inner);
            }
        }

        static object BuildCore(XElement el, Ctx ctx)
        {
            string ns = el.Name.NamespaceName, local = el.Name.LocalName;
            if (IsX(ns))
            {
                if (local == "Null") return null;
                if (local == "Reference") return ctx.FindName(Attr(el, "Name") ?? el.Value.Trim()) ?? throw new XamlParseException($"{ctx.Path}: x:Reference to an unknown name");
                if (local == "Type") return ResolveTypeName(Attr(el, "TypeName") ?? el.Value.Trim(), el);
                if (XTypes.TryGetValue(local, out var xt)) return ConvertText(el.Value.Trim(), xt, el, ctx, null);
                // Only x:Null, x:Reference, x:Type and the primitive x: types are built as
                // elements, so x:Array and x:Static fail here. Xamarin.Forms supports both as
                // elements.
                throw new XamlParseException($"x:{local} is not supported");
            }
            if (ns == FormsNs)
            {
                switch (local)
                {
                    case "StaticResource": return FindResource(Attr(el, "Key"), ctx);
                    case "DynamicResource": return new DynamicMarker { Key = Attr(el, "Key") };
                    case "Binding": return MakeBinding(el.Attributes().Where(a => !a.IsNamespaceDeclaration)
                        .ToDictionary(a => a.Name.LocalName, a => EvalAttribute(a.Value, el, ctx, null)));
                    case "OnPlatform": return OnPlatform(el, ctx, null);
                    case "DataTemplate": return MakeTemplate(el, ctx);
                }
            }
            var type = ResolveType(el.Name, el, Attr(el, "TypeArguments", true));
            if (typeof(ResourceDictionary).IsAssignableFrom(type) && Attr(el, "Source") != null)
                return SourcedDictionary(Attr(el, "Source"), ctx);

            var text = el.Nodes().OfType<XText>().Aggregate("", (s, t) => s + t.Value).Trim();
            if (!el.HasElements && text.Length > 0 &&
                (type.IsValueType || type == typeof(string) || type.GetConstructor(Type.EmptyTypes) == null))
                return ConvertText(text, type, el, ctx, null);

            object inst;
            var consumed = new HashSet<string>();
            var args = el.Elements().FirstOrDefault(k => IsX(k.Name.NamespaceName) && k.Name.LocalName == "Arguments");
            var targetType = Attr(el, "TargetType");
            if (args != null)
                inst = CreateWithArguments(type, args.Elements().Select(c => Build(c, ctx)).ToArray());
            else if (targetType != null && type.GetConstructor(new[] { typeof(Type) }) != null)
            {
                inst = Activator.CreateInstance(type, ResolveTypeName(targetType, el));
                consumed.Add("TargetType");
            }
            else inst = Activator.CreateInstance(type, true);
            Apply(inst, el, ctx, consumed);
            return inst;
        }

        static object CreateWithArguments(Type type, object[] args)
        {
            foreach (var c in type.GetConstructors())
            {
                var ps = c.GetParameters();
                if (ps.Length != args.Length) continue;
                var converted = new object[args.Length];
                bool ok = true;
                for (int i = 0; i < ps.Length && ok; i++)
                {
                    try { converted[i] = ConvertObject(args[i], ps[i].ParameterType); }
                    catch (Exception) { ok = false; }
                    ok = ok && (converted[i] == null ? !ps[i].ParameterType.IsValueType : ps[i].ParameterType.IsInstanceOfType(converted[i]));
                }
                if (ok) return c.Invoke(converted);
            }
            throw new XamlParseException($"No constructor of {type.Name} takes the {args.Length} x:Arguments given");
        }

        // Sets x:Name, attributes, property elements and content of el on inst.
        static void Apply(object inst, XElement el, Ctx ctx, HashSet<string> consumed)
        {
            var name = Attr(el, "Name", true);
            if (name != null) RegisterName(inst, name, ctx);
            var savedTarget = ctx.TargetType;
            ctx.ResourceOwners.Add(inst);
            try
            {
                if (PropValue(inst, "TargetType") is Type tt) ctx.TargetType = tt;
                var kids = el.Elements().ToList();
                foreach (var k in kids.Where(k => IsPropertyElement(k) && k.Name.LocalName.EndsWith(".Resources", StringComparison.Ordinal)))
                    ApplyPropertyElement(inst, k, ctx);
                foreach (var a in el.Attributes().OrderBy(a => a.Name.LocalName == "Property" ? 0 : 1))
                    if (!consumed.Contains(a.Name.LocalName)) ApplyAttribute(inst, a, el, ctx);
                foreach (var k in kids)
                {
                    if (IsX(k.Name.NamespaceName) && k.Name.LocalName == "Arguments") continue;
                    if (!IsPropertyElement(k)) AddContent(inst, k, ctx);
                    else if (!k.Name.LocalName.EndsWith(".Resources", StringComparison.Ordinal)) ApplyPropertyElement(inst, k, ctx);
                }
                var text = el.HasElements ? "" : el.Value.Trim();
                if (text.Length > 0)
                {
                    var cp = ContentPropertyName(inst.GetType());
                    if (cp == null) throw new XamlParseException($"{inst.GetType().Name} takes no text content");
                    AssignRaw(inst, FindMember(inst.GetType(), cp, inst), text, el, ctx);
                }
            }
            finally
            {
                ctx.ResourceOwners.RemoveAt(ctx.ResourceOwners.Count - 1);
                ctx.TargetType = savedTarget;
            }
        }

        static void RegisterName(object inst, string name, Ctx ctx)
        {
            // A duplicate x:Name is ignored here and the first element keeps the name.
            // Xamarin.Forms instead raises a XamlParseException saying an element with that name
            // already exists in the name scope.
            try { ctx.Scope.RegisterName(name, inst); }
            catch (ArgumentException) { } // a name given twice keeps its first element
        }

        static void ApplyAttribute(object inst, XAttribute a, XElement el, Ctx ctx)
        {
            if (a.IsNamespaceDeclaration) return;
            string ns = a.Name.NamespaceName, local = a.Name.LocalName;
            if (IsX(ns)) return; // x:Class, x:Key, x:Name, x:TypeArguments, x:DataType, x:FieldModifier
            if (ns.Length > 0 && ns != FormsNs && !ns.StartsWith(ClrPrefix, StringComparison.Ordinal)) return; // mc:, d:
            Member m;
            int dot = local.LastIndexOf('.');
            if (dot > 0)
            {
                var owner = ResolveType(XName.Get(local.Substring(0, dot), ns.Length > 0 ? ns : el.GetDefaultNamespace().NamespaceName), el, null);
                m = FindMember(owner, local.Substring(dot + 1), inst);
            }
            else
            {
                var ev = inst.GetType().GetEvent(local);
                if (ev != null) { WireEvent(inst, ev, a.Value, ctx); return; }
                m = FindMember(inst.GetType(), local, inst);
            }
            try { AssignRaw(inst, m, a.Value, el, ctx); }
            catch (Exception e) when (!(e is XamlParseException))
            {
                var li = (IXmlLineInfo)a;
                var inner = e is TargetInvocationException t && t.InnerException != null ? t.InnerException : e;
                throw new XamlParseException($"{ctx.Path} ({li.LineNumber}:{li.LinePosition}) {local}=\"{a.Value}\": {inner.Message}", inner);
            }
        }

        static void WireEvent(object inst, EventInfo ev, string handler, Ctx ctx)
        {
            MethodInfo mi = null;
            for (var t = ctx.Root.GetType(); t != null && mi == null; t = t.BaseType)
                mi = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                      .FirstOrDefault(m => m.Name == handler && m.GetParameters().Length == 2);
            if (mi == null) throw new XamlParseException($"{ctx.Path}: no method {handler}(object, EventArgs) on {ctx.Root.GetType().Name} for event {ev.Name}");
            var d = Delegate.CreateDelegate(ev.EventHandlerType, ctx.Root, mi, false)
                    ?? throw new XamlParseException($"{ctx.Path}: {handler} does not fit event {ev.Name} ({ev.EventHandlerType.Name})");
            ev.AddEventHandler(inst, d);
        }

        static void ApplyPropertyElement(object inst, XElement pe, Ctx ctx)
        {
            var local = pe.Name.LocalName;
            int dot = local.LastIndexOf('.');
            var owner = ResolveType(XName.Get(local.Substring(0, dot), pe.Name.NamespaceName), pe, null);
            var m = FindMember(owner, local.Substring(dot + 1), inst);
            var kids = pe.Elements().ToList();
            if (kids.Count == 0)
            {
                var text = pe.Value.Trim();
                if (text.Length > 0) AssignRaw(inst, m, text, pe, ctx);
                return;
            }
            if (typeof(ResourceDictionary).IsAssignableFrom(m.Type))
            {
                var rd = GetMember(inst, m) as ResourceDictionary;
                if (rd == null) { rd = new ResourceDictionary(); SetDirect(inst, m, rd); }
                foreach (var k in kids) AddToDictionary(rd, k, ctx);
                return;
            }
            foreach (var k in kids) Put(inst, m, Build(k, ctx), pe, ctx, kids.Count > 1);
        }

        static void AddContent(object inst, XElement kid, Ctx ctx)
        {
            if (inst is ResourceDictionary rd) { AddToDictionary(rd, kid, ctx); return; }
            var cp = ContentPropertyName(inst.GetType());
            var v = Build(kid, ctx);
            if (cp != null) Put(inst, FindMember(inst.GetType(), cp, inst), v, kid, ctx, false);
            else if (!AddTo(inst, v)) throw new XamlParseException($"{inst.GetType().Name} has no content property for <{kid.Name.LocalName}>");
        }

        // Sets the member to v, or adds v to the collection the member holds.
        static void Put(object inst, Member m, object v, XElement el, Ctx ctx, bool several)
        {
            if (!(v is BindingBase) && !(v is DynamicMarker) && (several || v == null || !m.Type.IsInstanceOfType(v)))
            {
                var current = GetMember(inst, m);
                if (current != null && !(current is string) && AddTo(current, v)) return;
            }
            Assign(inst, m, v, el, ctx);
        }

        static bool AddTo(object collection, object v)
        {
            if (collection is IList list && !(collection is Array)) { list.Add(v); return true; }
            var add = collection.GetType().GetMethods().FirstOrDefault(mi => mi.Name == "Add" && mi.GetParameters().Length == 1
                       && (v == null || mi.GetParameters()[0].ParameterType.IsInstanceOfType(v)));
            if (add == null) return false;
            add.Invoke(collection, new[] { v });
            return true;
        }

        static void AddToDictionary(ResourceDictionary rd, XElement kid, Ctx ctx)
        {
            var key = Attr(kid, "Key", true);
            var v = Build(kid, ctx);
            if (key != null) rd[key] = v;
            else if (v is ResourceDictionary child)
            {
                foreach (var kv in child.ToList()) rd[kv.Key] = kv.Value;
                foreach (var md in child.MergedDictionaries.ToList()) rd.MergedDictionaries.Add(md);
            }
            else if (v is Style style) rd.Add(style);
            else throw new XamlParseException($"{ctx.Path}: <{kid.Name.LocalName}> in a ResourceDictionary needs an x:Key");
        }

        // <ResourceDictionary Source="Themes/X.xaml"/>: the x:Class of that XAML (or a plain dictionary loaded from it),
        // merged into a new dictionary.
        static ResourceDictionary SourcedDictionary(string source, Ctx ctx)
        {
            var ids = ctx.Assembly.GetCustomAttributes<XamlResourceIdAttribute>().ToList();
            var src = source.Replace('\\', '/');
            var dir = ctx.Path.Contains("/") ? ctx.Path.Substring(0, ctx.Path.LastIndexOf('/') + 1) : "";
            var candidates = new[] { NormalizePath(src.StartsWith("/") ? src.TrimStart('/') : dir + src), src.TrimStart('/') };
            var id = ids.FirstOrDefault(a => candidates.Any(c => string.Equals(a.Path, c, StringComparison.OrdinalIgnoreCase)))
                     ?? ids.FirstOrDefault(a => a.Path.EndsWith("/" + src.TrimStart('/'), StringComparison.OrdinalIgnoreCase));
            var asm = ctx.Assembly;
            if (id == null) // not in this assembly: any loaded one's
                foreach (var other in AppDomain.CurrentDomain.GetAssemblies().Where(a => !a.IsDynamic && a != ctx.Assembly))
                    if ((id = other.GetCustomAttributes<XamlResourceIdAttribute>().FirstOrDefault(a => a.Path.EndsWith("/" + src.TrimStart('/'), StringComparison.OrdinalIgnoreCase))) != null)
                    { asm = other; break; }
            if (id == null) throw new XamlParseException($"{ctx.Path}: ResourceDictionary Source=\"{source}\" names no embedded XAML");
            ResourceDictionary loaded;
            if (id.Type != null) loaded = (ResourceDictionary)Activator.CreateInstance(id.Type, true);
            else
            {
                loaded = new ResourceDictionary();
                LoadDocument(loaded, ReadResource(asm, id), id.Path, asm);
            }
            var rd = new ResourceDictionary();
            rd.MergedDictionaries.Add(loaded);
            return rd;
        }

        static string NormalizePath(string path)
        {
            var parts = new List<string>();
            foreach (var p in path.Split('/'))
                if (p == "..") { if (parts.Count > 0) parts.RemoveAt(parts.Count - 1); }
                else if (p != "." && p.Length > 0) parts.Add(p);
            return string.Join("/", parts);
        }

        static DataTemplate MakeTemplate(XElement el, Ctx ctx)
        {
            var content = el.Elements().FirstOrDefault(k => !IsPropertyElement(k));
            if (content == null) return new DataTemplate();
            var owners = ctx.ResourceOwners.ToList();
            var target = ctx.TargetType;
            return new DataTemplate(() =>
            {
                var tctx = ctx.ForTemplate(owners, target);
                var v = Build(content, tctx);
                if (v is BindableObject bo) NameScope.SetNameScope(bo, tctx.Scope);
                tctx.RunDeferred();
                return v;
            });
        }

        // OnPlatform element: Android's value (attribute or <On Platform="Android" Value=.../>), else Default, else default(T).
        static object OnPlatform(XElement el, Ctx ctx, Type hint)
        {
            var targs = Attr(el, "TypeArguments", true);
            var t = targs != null ? ResolveTypeName(targs, el) : hint ?? typeof(object);
            var on = el.Elements().FirstOrDefault(k => k.Name.LocalName == "On" &&
                        (Attr(k, "Platform") ?? "").Split(',').Any(p => p.Trim() == Platform));
            if (on != null)
            {
                var valueEl = on.Elements().FirstOrDefault();
                if (valueEl != null && valueEl.Name.LocalName == "On.Value") valueEl = valueEl.Elements().FirstOrDefault();
                if (valueEl != null) return ConvertObject(Build(valueEl, ctx), t);
                if (Attr(on, "Value") != null) return ConvertValue(EvalAttribute(Attr(on, "Value"), el, ctx, t), t, el, ctx);
            }
            var raw = Attr(el, Platform) ?? Attr(el, "Default");
            if (raw != null) return ConvertValue(EvalAttribute(raw, el, ctx, t), t, el, ctx);
            return t.IsValueType ? Activator.CreateInstance(t) : null;
        }

        // ---- members and assignment ----

        static Member FindMember(Type owner, string name, object inst)
        {
            var m = new Member { Name = name };
            m.BP = owner.GetField(name + "Property", BindingFlags.Public | BindingFlags.Static | BindingFlags.FlattenHierarchy)?.GetValue(null) as BindableProperty;
            if (owner.IsInstanceOfType(inst))
                for (var t = inst.GetType(); t != null && m.Prop == null; t = t.BaseType)
                    m.Prop = t.GetProperties(BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly).FirstOrDefault(p => p.Name == name && p.GetIndexParameters().Length == 0);
            m.StaticSetter = owner.GetMethods(BindingFlags.Public | BindingFlags.Static | BindingFlags.FlattenHierarchy)
                .FirstOrDefault(mi => mi.Name == "Set" + name && mi.GetParameters().Length == 2 && mi.GetParameters()[0].ParameterType.IsInstanceOfType(inst));
            m.StaticGetter = owner.GetMethods(BindingFlags.Public | BindingFlags.Static | BindingFlags.FlattenHierarchy)
                .FirstOrDefault(mi => mi.Name == "Get" + name && mi.GetParameters().Length == 1 && mi.GetParameters()[0].ParameterType.IsInstanceOfType(inst));
            m.Type = m.Prop?.PropertyType ?? m.BP?.ReturnType ?? m.StaticSetter?.GetParameters()[1].ParameterType;
            if (m.Type == null) throw new XamlParseException($"{owner.Name} has no property {name} (settable on {inst.GetType().Name})");
            return m;
        }

        static object GetMember(object inst, Member m)
        {
            if (m.Prop != null && m.Prop.CanRead) return m.Prop.GetValue(inst);
            if (m.BP != null && inst is BindableObject bo) return bo.GetValue(m.BP);
            return m.StaticGetter?.Invoke(null, new[] { inst });
        }

        // Assigns an attribute's text: a markup extension, "{}"-escaped text or a literal.
        static void AssignRaw(object inst, Member m, string raw, XElement el, Ctx ctx)
        {
            object v;
            try { v = EvalAttribute(raw, el, ctx, ValueType(inst, m)); }
            catch (PendingReference)
            {
                ctx.Deferred.Add(() => AssignRaw(inst, m, raw, el, ctx));
                return;
            }
            Assign(inst, m, v, el, ctx);
        }

        static void Assign(object inst, Member m, object v, XElement el, Ctx ctx)
        {
            if (v is DynamicMarker d)
            {
                if (m.BP != null && inst is BindableObject b) { b.SetDynamicResource(m.BP, d.Key); return; }
                SetDirect(inst, m, new DynamicResource(d.Key));
                return;
            }
            if (v is BindingBase binding)
            {
                bool direct = (m.Type != typeof(object) && m.Type.IsInstanceOfType(binding)) || m.BP == null || !(inst is BindableObject);
                if (direct) SetDirect(inst, m, binding);
                else ((BindableObject)inst).SetBinding(m.BP, binding);
                return;
            }
            SetDirect(inst, m, ConvertValue(v, ValueType(inst, m), el, ctx, inst.GetType()));
        }

        // Setter.Value / Trigger.Value take the type of their Property.
        static Type ValueType(object inst, Member m)
        {
            if (m.Type == typeof(object) && m.Name == "Value" && PropValue(inst, "Property") is BindableProperty bp)
                return bp.ReturnType;
            return m.Type;
        }

        static void SetDirect(object inst, Member m, object v)
        {
            if (m.BP != null && inst is BindableObject bo && (m.Prop == null || m.BP.ReturnType.IsAssignableFrom(m.Prop.PropertyType))) bo.SetValue(m.BP, v);
            else if (m.Prop != null && m.Prop.CanWrite && m.Prop.SetMethod.IsPublic) m.Prop.SetValue(inst, v);
            else if (m.StaticSetter != null) m.StaticSetter.Invoke(null, new[] { inst, v });
            else if (m.BP != null && inst is BindableObject bo2) bo2.SetValue(m.BP, v);
            else throw new XamlParseException($"{inst.GetType().Name}.{m.Name} cannot be set");
        }

        // ---- markup extensions ----

        static object EvalAttribute(string raw, XElement el, Ctx ctx, Type target)
        {
            return raw.StartsWith("{", StringComparison.Ordinal) && !raw.StartsWith("{}", StringComparison.Ordinal)
                ? EvalMarkup(raw, el, ctx, target) : Unescape(raw);
        }

        static object EvalMarkup(string raw, XElement el, Ctx ctx, Type target)
        {
            var (name, args) = ParseMarkup(raw);
            var colon = name.IndexOf(':');
            var ns = colon < 0 ? el.GetDefaultNamespace().NamespaceName : el.GetNamespaceOfPrefix(name.Substring(0, colon))?.NamespaceName;
            var local = colon < 0 ? name : name.Substring(colon + 1);
            string Arg(string key) => Unescape(args.FirstOrDefault(a => a.Key == key || a.Key == null).Value);
            object Value(string s) => s != null && s.StartsWith("{", StringComparison.Ordinal) && !s.StartsWith("{}", StringComparison.Ordinal)
                ? EvalMarkup(s, el, ctx, target) : Unescape(s);

            if (IsX(ns))
            {
                switch (local)
                {
                    case "Reference": return Reference(Arg("Name"), ctx);
                    case "Null": return null;
                    case "Type": return ResolveTypeName(Arg("TypeName"), el);
                    case "Static":
                        var member = Arg("Member"); int dot = member.LastIndexOf('.');
                        var st = ResolveTypeName(member.Substring(0, dot), el); var mn = member.Substring(dot + 1);
                        // An x:Static member that does not exist gives null here. Xamarin.Forms
                        // throws a XamlParseException saying no static member was found.
                        return st.GetField(mn)?.GetValue(null) ?? st.GetProperty(mn)?.GetValue(null);
                }
            }
            switch (local)
            {
                case "StaticResource": return FindResource(Arg("Key"), ctx);
                case "DynamicResource": return new DynamicMarker { Key = Arg("Key") };
                case "Binding":
                    var props = new Dictionary<string, object>();
                    foreach (var a in args) props[a.Key ?? "Path"] = Value(a.Value);
                    return MakeBinding(props);
                case "OnPlatform":
                    var v = args.FirstOrDefault(a => a.Key == Platform).Value ?? args.FirstOrDefault(a => a.Key == "Default").Value;
                    return v == null ? (target != null && target.IsValueType ? Activator.CreateInstance(target) : null) : Value(v);
            }
            // Only the extensions listed above are recognised. Xamarin.Forms also instantiates any
            // class that implements IMarkupExtension and calls its ProvideValue, so custom
            // extensions such as {local:Translate} throw here but work there.
            throw new XamlParseException($"{ctx.Path}: markup extension {{{name}}} is not supported");
        }

        static string Unescape(string s) => s != null && s.StartsWith("{}", StringComparison.Ordinal) ? s.Substring(2) : s;

        static object Reference(string name, Ctx ctx)
        {
            var o = ctx.FindName(name);
            if (o != null) return o;
            if (!ctx.Finishing) throw new PendingReference();
            throw new XamlParseException($"{ctx.Path}: x:Reference {name}: no element has that x:Name");
        }

        // "{Name a, K=V, K2={Nested x}, S='quoted, text'}" → name and (key or null, value) pairs; quoted values come back
        // "{}"-escaped (literal).
        static (string, List<KeyValuePair<string, string>>) ParseMarkup(string raw)
        {
            var s = raw.Trim();
            if (!s.EndsWith("}", StringComparison.Ordinal)) throw new XamlParseException($"Bad markup extension {raw}");
            s = s.Substring(1, s.Length - 2).Trim();
            int sp = 0;
            while (sp < s.Length && !char.IsWhiteSpace(s[sp]) && s[sp] != ',') sp++;
            var name = s.Substring(0, sp);
            var rest = s.Substring(sp);
            var parts = new List<string>();
            int depth = 0, start = 0; char quote = '\0';
            for (int i = 0; i < rest.Length; i++)
            {
                char c = rest[i];
                if (quote != '\0') { if (c == quote) quote = '\0'; else if (c == '\\') i++; continue; }
                if (c == '\'' || c == '"') quote = c;
                else if (c == '{') depth++;
                else if (c == '}') depth--;
                else if (c == ',' && depth == 0) { parts.Add(rest.Substring(start, i - start)); start = i + 1; }
            }
            parts.Add(rest.Substring(start));
            var result = new List<KeyValuePair<string, string>>();
            foreach (var part in parts.Select(p => p.Trim()).Where(p => p.Length > 0))
            {
                int eq = -1;
                for (int i = 0; i < part.Length; i++)
                {
                    if (part[i] == '{' || part[i] == '\'' || part[i] == '"') break;
                    if (part[i] == '=') { eq = i; break; }
                }
                var key = eq < 0 ? null : part.Substring(0, eq).Trim();
                var val = (eq < 0 ? part : part.Substring(eq + 1)).Trim();
                if (val.Length >= 2 && (val[0] == '\'' || val[0] == '"') && val[val.Length - 1] == val[0]) // quoted: literal text
                    val = "{}" + val.Substring(1, val.Length - 2).Replace("\\" + val[0], val[0].ToString());
                result.Add(new KeyValuePair<string, string>(key, val));
            }
            return (name, result);
        }

        static Binding MakeBinding(Dictionary<string, object> props)
        {
            object Take(string key) { if (props.TryGetValue(key, out var v)) { props.Remove(key); return v; } return null; }
            var path = Take("Path") as string ?? ".";
            var modeText = Take("Mode") as string;
            var mode = modeText == null ? BindingMode.Default : (BindingMode)Enum.Parse(typeof(BindingMode), modeText, true);
            var binding = new Binding(path, mode, Take("Converter") as IValueConverter, Take("ConverterParameter"),
                                      Take("StringFormat") as string, Take("Source"));
            foreach (var kv in props)
            {
                var p = typeof(Binding).GetProperty(kv.Key);
                if (p == null || !p.CanWrite) throw new XamlParseException($"Binding has no settable {kv.Key}");
                p.SetValue(binding, ConvertObject(kv.Value, p.PropertyType));
            }
            return binding;
        }

        static object FindResource(string key, Ctx ctx)
        {
            for (int i = ctx.ResourceOwners.Count - 1; i >= 0; i--)
            {
                var owner = ctx.ResourceOwners[i];
                var rd = owner as ResourceDictionary ?? PropValue(owner, "Resources") as ResourceDictionary;
                if (rd != null && Lookup(rd, key, out var v)) return v;
            }
            if (ctx.Root is Element e && e.TryGetResource(key, out var found)) return found;
            var app = Application.Current?.Resources;
            if (app != null && Lookup(app, key, out var av)) return av;
            throw new XamlParseException($"{ctx.Path}: StaticResource not found for key {key}");
        }

        static bool Lookup(ResourceDictionary rd, string key, out object value)
        {
            if (rd.TryGetValue(key, out value)) return true;
            foreach (var md in Enumerable.Reverse(rd.MergedDictionaries.ToList()))
                if (md != null && Lookup(md, key, out value)) return true;
            return false;
        }

        // ---- types ----

        static object PropValue(object o, string name) =>
            o.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance).FirstOrDefault(p => p.Name == name && p.GetIndexParameters().Length == 0)?.GetValue(o);

        static bool IsX(string ns) => ns == "http://schemas.microsoft.com/winfx/2009/xaml" || ns == "http://schemas.microsoft.com/winfx/2006/xaml";

        static bool IsPropertyElement(XElement e) => e.Name.LocalName.Contains(".");

        static string Attr(XElement el, string name, bool x = false) =>
            x ? el.Attributes().FirstOrDefault(a => a.Name.LocalName == name && IsX(a.Name.NamespaceName))?.Value
              : el.Attribute(name)?.Value;

        static Type ResolveType(XName name, XElement context, string typeArguments)
        {
            var ns = name.NamespaceName;
            if (IsX(ns) && XTypes.TryGetValue(name.LocalName, out var xt)) return xt;
            string clrNs = ns == FormsNs ? "Xamarin.Forms"
                : ns.StartsWith(ClrPrefix, StringComparison.Ordinal) ? ns.Substring(ClrPrefix.Length).Split(';')[0].Trim() : null;
            if (clrNs == null) throw new XamlParseException($"Unknown xmlns {ns} for {name.LocalName}");
            var full = clrNs + "." + name.LocalName;
            if (typeArguments != null)
            {
                var targs = typeArguments.Split(',').Select(t => ResolveTypeName(t.Trim(), context)).ToArray();
                var generic = FindType(full + "`" + targs.Length);
                if (generic != null) return generic.MakeGenericType(targs);
            }
            return FindType(full) ?? (ns == FormsNs ? FindType("Xamarin.Forms.Internals." + name.LocalName) : null)
                   ?? throw new XamlParseException($"Type {full} not found (xmlns {ns})");
        }

        static Type ResolveTypeName(string text, XElement context)
        {
            text = text.Trim();
            int colon = text.IndexOf(':');
            var ns = colon < 0 ? context.GetDefaultNamespace() : context.GetNamespaceOfPrefix(text.Substring(0, colon));
            if (ns == null) throw new XamlParseException($"Unknown prefix in type name {text}");
            return ResolveType(ns + text.Substring(colon + 1), context, null);
        }

        static Type FindType(string fullName)
        {
            if (Types.TryGetValue(fullName, out var t)) return t;
            for (int pass = 0; pass < 2; pass++)
            {
                foreach (var asm in AppDomain.CurrentDomain.GetAssemblies())
                {
                    try { t = asm.GetType(fullName, false); } catch (Exception) { }
                    if (t != null) return Types[fullName] = t;
                }
                if (pass == 0 && !LoadAppAssemblies()) break;
            }
            return null;
        }

        // A type still not found: load the application's own assemblies (those beside it) that nothing has loaded yet.
        static bool appAssembliesLoaded;
        static bool LoadAppAssemblies()
        {
            lock (LoadedReferences)
            {
                if (appAssembliesLoaded) return false;
                appAssembliesLoaded = true;
                var loaded = new HashSet<string>(AppDomain.CurrentDomain.GetAssemblies().Select(a => a.GetName().Name));
                foreach (var dll in System.IO.Directory.GetFiles(AppContext.BaseDirectory, "*.dll"))
                {
                    var name = System.IO.Path.GetFileNameWithoutExtension(dll);
                    if (loaded.Contains(name) || name.StartsWith("System", StringComparison.Ordinal) || name.StartsWith("Microsoft", StringComparison.Ordinal)) continue;
                    try { Assembly.Load(new AssemblyName(name)); } catch (Exception) { }
                }
                return true;
            }
        }

        // clr-namespace xmlns ignore assembly names: make sure the app's referenced assemblies are loaded to be searched.
        static void EnsureReferencesLoaded(Assembly asm)
        {
            lock (LoadedReferences) LoadReferences(asm);
        }

        static void LoadReferences(Assembly asm)
        {
            if (!LoadedReferences.Add(asm.FullName)) return;
            foreach (var r in asm.GetReferencedAssemblies())
                if (!r.Name.StartsWith("System", StringComparison.Ordinal) && !r.Name.StartsWith("Microsoft", StringComparison.Ordinal)
                    && r.Name != "netstandard" && r.Name != "mscorlib" && !LoadedReferences.Contains(r.FullName))
                    try { LoadReferences(Assembly.Load(r)); } catch (Exception) { }
        }

        static string ContentPropertyName(Type type)
        {
            for (var t = type; t != null; t = t.BaseType)
            {
                var cp = t.GetCustomAttributes(typeof(ContentPropertyAttribute), false).FirstOrDefault() as ContentPropertyAttribute;
                if (cp != null) return cp.Name;
            }
            return null;
        }

        // ---- conversions ----

        static object ConvertValue(object v, Type target, XElement el, Ctx ctx, Type owner = null) =>
            v is string s ? ConvertText(s, target, el, ctx, owner) : ConvertObject(v, target);

        static object ConvertObject(object v, Type target)
        {
            if (v == null || target == null || target.IsInstanceOfType(v)) return v;
            var under = Nullable.GetUnderlyingType(target) ?? target;
            if (under.IsInstanceOfType(v)) return v;
            var op = FindImplicit(under, v.GetType());
            if (op != null) return op.Invoke(null, new[] { v });
            if (v is IConvertible && typeof(IConvertible).IsAssignableFrom(under) && !under.IsEnum)
                return System.Convert.ChangeType(v, under, Inv);
            return v;
        }

        static MethodInfo FindImplicit(Type target, Type from) =>
            target.GetMethods(BindingFlags.Public | BindingFlags.Static).Concat(from.GetMethods(BindingFlags.Public | BindingFlags.Static))
                .FirstOrDefault(mi => mi.Name == "op_Implicit" && mi.ReturnType == target && mi.GetParameters()[0].ParameterType.IsAssignableFrom(from));

        static object ConvertText(string text, Type target, XElement el, Ctx ctx, Type owner)
        {
            if (target == null || target == typeof(string) || target == typeof(object)) return text;
            var t = Nullable.GetUnderlyingType(target) ?? target;
            var s = text.Trim();
            if (t.IsEnum) return Enum.Parse(t, s, true);
            if (t == typeof(bool)) return bool.Parse(s);
            if (t == typeof(double) && !double.TryParse(s, NumberStyles.Float, Inv, out _) && Enum.TryParse<NamedSize>(s, true, out var named))
                return Device.GetNamedSize(named, owner ?? typeof(Label));
            if (t.IsPrimitive || t == typeof(decimal)) return System.Convert.ChangeType(s, t, Inv);
            if (t == typeof(TimeSpan)) return TimeSpan.Parse(s, Inv);
            if (t == typeof(Type)) return ResolveTypeName(s, el);
            if (t == typeof(Uri)) return new Uri(s, UriKind.RelativeOrAbsolute);
            if (t == typeof(BindableProperty)) return ResolveBindableProperty(s, el, ctx);
            if (t == typeof(Color) && s.StartsWith("#", StringComparison.Ordinal)) return Color.FromHex(s);
            if (t == typeof(Thickness))
            {
                var n = Numbers(s);
                return n.Length == 1 ? new Thickness(n[0]) : n.Length == 2 ? new Thickness(n[0], n[1])
                     : n.Length == 4 ? new Thickness(n[0], n[1], n[2], n[3]) : throw new FormatException($"Bad Thickness {s}");
            }
            if (t == typeof(Rectangle))
            {
                var n = Numbers(s);
                if (n.Length != 4) throw new FormatException($"Bad Rectangle {s}");
                return new Rectangle(n[0], n[1], n[2], n[3]);
            }
            if (t == typeof(GridLength)) return ParseGridLength(s);
            if (typeof(ImageSource).IsAssignableFrom(t))
            {
                var img = Uri.TryCreate(s, UriKind.Absolute, out var uri) && uri.Scheme.StartsWith("http", StringComparison.Ordinal)
                    ? ImageSource.FromUri(uri) : ImageSource.FromFile(s);
                if (t.IsInstanceOfType(img)) return img;
            }
            var conv = TypeConverterFor(t);
            if (conv != null) return conv(s);
            var op = FindImplicit(t, typeof(string));
            if (op != null) return op.Invoke(null, new object[] { s });
            var member = t.GetMembers(BindingFlags.Public | BindingFlags.Static)
                .FirstOrDefault(mi => string.Equals(mi.Name, s, StringComparison.OrdinalIgnoreCase)
                    && (mi is FieldInfo f && t.IsAssignableFrom(f.FieldType) || mi is PropertyInfo p && t.IsAssignableFrom(p.PropertyType)));
            if (member is FieldInfo fi) return fi.GetValue(null);
            if (member is PropertyInfo pi) return pi.GetValue(null);
            var parse = t.GetMethod("Parse", BindingFlags.Public | BindingFlags.Static, null, new[] { typeof(string) }, null);
            if (parse != null && t.IsAssignableFrom(parse.ReturnType)) return parse.Invoke(null, new object[] { s });
            throw new XamlParseException($"Cannot convert \"{text}\" to {t.Name}");
        }

        static double[] Numbers(string s) =>
            s.Split(',').Select(p => double.Parse(p.Trim(), NumberStyles.Float, Inv)).ToArray();

        static GridLength ParseGridLength(string s)
        {
            if (string.Equals(s, "Auto", StringComparison.OrdinalIgnoreCase)) return GridLength.Auto;
            if (s.EndsWith("*", StringComparison.Ordinal))
                return new GridLength(s.Length == 1 ? 1 : double.Parse(s.Substring(0, s.Length - 1), NumberStyles.Float, Inv), GridUnitType.Star);
            return new GridLength(double.Parse(s, NumberStyles.Float, Inv));
        }

        // A [TypeConverter(typeof(X))] on the type (Xamarin.Forms' or System.ComponentModel's): X.ConvertFromInvariantString.
        static Func<string, object> TypeConverterFor(Type t)
        {
            var attr = t.GetCustomAttributes(true).FirstOrDefault(a => a.GetType().Name == "TypeConverterAttribute");
            if (attr == null) return null;
            var ap = attr.GetType();
            var convType = ap.GetProperty("ConverterType")?.GetValue(attr) as Type
                           ?? Type.GetType(ap.GetProperty("ConverterTypeName")?.GetValue(attr) as string ?? "", false)
                           ?? FindType((ap.GetProperty("ConverterTypeName")?.GetValue(attr) as string ?? "").Split(',')[0]);
            if (convType == null) return null;
            var conv = Activator.CreateInstance(convType);
            var m = convType.GetMethod("ConvertFromInvariantString", new[] { typeof(string) });
            return m == null ? null : s => m.Invoke(conv, new object[] { s });
        }

        static BindableProperty ResolveBindableProperty(string s, XElement el, Ctx ctx)
        {
            int dot = s.LastIndexOf('.');
            var owner = dot > 0 ? ResolveTypeName(s.Substring(0, dot), el) : ctx.TargetType
                        ?? throw new XamlParseException($"Property \"{s}\" needs a TargetType");
            var name = s.Substring(dot + 1);
            return owner.GetField(name + "Property", BindingFlags.Public | BindingFlags.Static | BindingFlags.FlattenHierarchy)?.GetValue(null) as BindableProperty
                   ?? throw new XamlParseException($"{owner.Name} has no bindable property {name}");
        }
    }
}
