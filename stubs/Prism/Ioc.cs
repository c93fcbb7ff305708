// Stand-in for Prism.Ioc (IContainerRegistry, IContainerProvider, IContainerExtension, RegisterForNavigation)
// and for the container behind Prism.DryIoc: registrations go into a Microsoft.Extensions.DependencyInjection
// ServiceCollection; the provider is built on first resolve and rebuilt after later registrations (singletons
// keep their instance across rebuilds). An unregistered concrete class is constructed as DryIoc would.
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Extensions.DependencyInjection;
using Prism.Mvvm;
using Prism.Navigation;

namespace Prism.Ioc
{
    /// <summary>
    /// Prism 7.2's provider also resolves by name; only the unnamed overloads are declared here.
    /// </summary>
    public interface IContainerProvider
    {
        object Resolve(Type type);
        object Resolve(Type type, params (Type Type, object Instance)[] parameters);
    }

    /// <summary>
    /// Named registrations and IsRegistered with a name, both in Prism 7.2, are not declared here.
    /// </summary>
    public interface IContainerRegistry
    {
        IContainerRegistry RegisterInstance(Type type, object instance);
        IContainerRegistry RegisterSingleton(Type from, Type to);
        IContainerRegistry RegisterSingleton(Type type, Func<IContainerProvider, object> factory);
        IContainerRegistry Register(Type from, Type to);
        IContainerRegistry Register(Type type, Func<IContainerProvider, object> factory);
        bool IsRegistered(Type type);
    }

    public interface IContainerExtension : IContainerProvider, IContainerRegistry { }

    /// <summary>The container: Microsoft.Extensions.DependencyInjection does lifetimes and lookup.</summary>
    public sealed class MicrosoftDependencyInjectionExtension : IContainerExtension, IServiceProvider, IServiceProviderIsService
    {
        readonly IServiceCollection _services = new ServiceCollection();
        readonly Dictionary<Type, Type> _transientTypes = new Dictionary<Type, Type>();
        readonly object _gate = new object();
        ServiceProvider _provider;

        public MicrosoftDependencyInjectionExtension()
        {
            RegisterInstance(typeof(IContainerExtension), this);
            RegisterInstance(typeof(IContainerProvider), this);
            RegisterInstance(typeof(IContainerRegistry), this);
        }

        IServiceProvider Provider { get { lock (_gate) return _provider ??= _services.BuildServiceProvider(); } }

        IContainerRegistry Add(ServiceDescriptor descriptor, Type transientImpl = null)
        {
            lock (_gate)
            {
                _services.Add(descriptor);
                if (transientImpl != null) _transientTypes[descriptor.ServiceType] = transientImpl;
                else _transientTypes.Remove(descriptor.ServiceType);
                _provider = null; // rebuilt on the next resolve
            }
            return this;
        }

        static Func<IServiceProvider, object> Once(Func<object> create)
        {
            object instance = null; var gate = new object();
            return _ => { lock (gate) return instance ??= create(); };
        }

        public IContainerRegistry RegisterInstance(Type type, object instance) => Add(ServiceDescriptor.Singleton(type, instance));
        public IContainerRegistry RegisterSingleton(Type from, Type to) => Add(ServiceDescriptor.Singleton(from, Once(() => Create(to))));
        public IContainerRegistry RegisterSingleton(Type type, Func<IContainerProvider, object> factory) => Add(ServiceDescriptor.Singleton(type, Once(() => factory(this))));
        public IContainerRegistry Register(Type from, Type to) => Add(ServiceDescriptor.Transient(from, _ => Create(to)), to);
        public IContainerRegistry Register(Type type, Func<IContainerProvider, object> factory) => Add(ServiceDescriptor.Transient(type, _ => factory(this)));

        public bool IsRegistered(Type type) { lock (_gate) return _services.Any(d => d.ServiceType == type); }

        object Create(Type type, params object[] args) => ActivatorUtilities.CreateInstance(this, type, args);

        static bool CanConstruct(Type t) =>
            t.IsClass && !t.IsAbstract && !t.ContainsGenericParameters && t != typeof(string) && !t.IsArray
            && !typeof(Delegate).IsAssignableFrom(t) && t.GetConstructors().Length > 0;

        public object GetService(Type type)
        {
            if (type == typeof(IServiceProviderIsService)) return this;
            return Provider.GetService(type) ?? (CanConstruct(type) ? Create(type) : null);
        }

        public bool IsService(Type type) =>
            CanConstruct(type) || ((Provider.GetService(typeof(IServiceProviderIsService)) as IServiceProviderIsService)?.IsService(type) ?? false);

        /// <summary>
        /// An unresolvable type throws InvalidOperationException here, whereas DryIoc throws its
        /// own ContainerException.
        /// </summary>
        public object Resolve(Type type) => GetService(type) ?? throw new InvalidOperationException($"Nothing is registered for {type.FullName}.");

        public object Resolve(Type type, params (Type Type, object Instance)[] parameters)
        {
            if (parameters == null || parameters.Length == 0) return Resolve(type);
            Type impl;
            lock (_gate) impl = _transientTypes.TryGetValue(type, out var t) ? t : (IsRegistered(type) ? null : type);
            if (impl == null || !CanConstruct(impl)) return Resolve(type);
            // as DryIoc, an argument no constructor takes is left unused
            var args = parameters.Where(p => impl.GetConstructors().Any(c => c.GetParameters().Any(cp => cp.ParameterType.IsAssignableFrom(p.Type)))).Select(p => p.Instance).ToArray();
            return Create(impl, args);
        }
    }

    public static class ContainerRegistryExtensions
    {
        public static IContainerRegistry Register<T>(this IContainerRegistry r) => r.Register(typeof(T), typeof(T));
        public static IContainerRegistry Register<TFrom, TTo>(this IContainerRegistry r) where TTo : TFrom => r.Register(typeof(TFrom), typeof(TTo));
        public static IContainerRegistry Register<T>(this IContainerRegistry r, Func<IContainerProvider, T> factory) => r.Register(typeof(T), c => factory(c));
        public static IContainerRegistry RegisterSingleton<T>(this IContainerRegistry r) => r.RegisterSingleton(typeof(T), typeof(T));
        public static IContainerRegistry RegisterSingleton<TFrom, TTo>(this IContainerRegistry r) where TTo : TFrom => r.RegisterSingleton(typeof(TFrom), typeof(TTo));
        public static IContainerRegistry RegisterSingleton<T>(this IContainerRegistry r, Func<IContainerProvider, T> factory) => r.RegisterSingleton(typeof(T), c => factory(c));
        public static IContainerRegistry RegisterInstance<T>(this IContainerRegistry r, T instance) => r.RegisterInstance(typeof(T), instance);
        public static bool IsRegistered<T>(this IContainerRegistry r) => r.IsRegistered(typeof(T));

        /// <summary>Registers a page for navigation under <paramref name="name"/> (default: the type's name).</summary>
        public static void RegisterForNavigation(this IContainerRegistry r, Type viewType, string name = null)
        {
            PageNavigationRegistry.Register(name ?? viewType.Name, viewType);
            // Prism registers the page as object under the navigation name; here it is registered
            // under its own type, so only PageNavigationRegistry links the name to it.
            r.Register(viewType, viewType);
        }
        public static void RegisterForNavigation<TView>(this IContainerRegistry r, string name = null) where TView : Xamarin.Forms.Page
            => r.RegisterForNavigation(typeof(TView), name);
        public static void RegisterForNavigation<TView, TViewModel>(this IContainerRegistry r, string name = null) where TView : Xamarin.Forms.Page
        {
            r.RegisterForNavigation(typeof(TView), name);
            ViewModelLocationProvider.Register<TView, TViewModel>();
        }
    }

    public static class ContainerProviderExtensions
    {
        public static T Resolve<T>(this IContainerProvider c) => (T)c.Resolve(typeof(T));
        public static T Resolve<T>(this IContainerProvider c, params (Type Type, object Instance)[] parameters) => (T)c.Resolve(typeof(T), parameters);
    }
}
