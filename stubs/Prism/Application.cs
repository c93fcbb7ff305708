// Stand-in for Prism.PrismApplicationBase, Prism.IPlatformInitializer (Prism.Forms 7.2) and
// Prism.DryIoc.PrismApplication (Prism.DryIoc.Forms): the app's start-up, with the container of Prism.Ioc.
using System;
using Prism.Events;
using Prism.Ioc;
using Prism.Mvvm;
using Prism.Navigation;
using Prism.Services;
using Xamarin.Forms;

namespace Prism
{
    /// <summary>
    /// Sets up the app object: the subclass creates the container, view models are resolved from it
    /// with a navigation service bound to their view, DependencyService lookups go to it with
    /// failures giving null, and the app gets its own navigation service.
    /// </summary>
    public interface IPlatformInitializer
    {
        void RegisterTypes(IContainerRegistry containerRegistry);
    }

    public abstract class PrismApplicationBase : Application
    {
        public new static PrismApplicationBase Current => Application.Current as PrismApplicationBase;

        public IContainerProvider Container => ContainerExtension;
        protected IContainerExtension ContainerExtension { get; private set; }
        protected INavigationService NavigationService { get; set; }
        readonly IPlatformInitializer _platformInitializer;

        /// <summary>Creates the container, registers Prism's services, then the platform's and the app's types, then OnInitialized().</summary>
        protected PrismApplicationBase(IPlatformInitializer platformInitializer = null)
        {
            _platformInitializer = platformInitializer;
            ContainerExtension = CreateContainerExtension();
            ContainerExtension.RegisterInstance(typeof(Application), this);
            ConfigureViewModelLocator();
            Xamarin.Forms.Internals.DependencyResolver.ResolveUsing(t => { try { return Container.Resolve(t); } catch { return null; } });
            RegisterRequiredTypes(ContainerExtension);
            _platformInitializer?.RegisterTypes(ContainerExtension);
            RegisterTypes(ContainerExtension);
            NavigationService = CreateNavigationService(null);
            ModalPopped += (s, e) => Prism.Common.PageUtilities.OnModalPopped(e.Modal);
            OnInitialized();
        }

        protected abstract IContainerExtension CreateContainerExtension();

        /// <summary>View models come from the container, each with a navigation service bound to its view's page.</summary>
        protected virtual void ConfigureViewModelLocator() =>
            ViewModelLocationProvider.SetDefaultViewModelFactory((view, type) =>
                Container.Resolve(type, (typeof(INavigationService), CreateNavigationService(view))));

        INavigationService CreateNavigationService(object view)
        {
            var service = (INavigationService)Container.Resolve(typeof(INavigationService));
            if (service is PageNavigationService pns)
            {
                if (view is Page page) pns.Page = page;
                else pns.View = view as Element;
            }
            return service;
        }

        /// <summary>
        /// Prism's own method registers more services than these three; only these three are
        /// registered here.
        /// </summary>
        protected virtual void RegisterRequiredTypes(IContainerRegistry containerRegistry)
        {
            containerRegistry.Register(typeof(INavigationService), typeof(PageNavigationService));
            containerRegistry.RegisterSingleton(typeof(IPageDialogService), typeof(PageDialogService));
            containerRegistry.RegisterSingleton(typeof(IEventAggregator), typeof(EventAggregator));
        }

        /// <summary>Virtual (not abstract): the app has no override yet.</summary>
        protected virtual void RegisterTypes(IContainerRegistry containerRegistry) { }

        protected abstract void OnInitialized();
    }
}

namespace Prism.DryIoc
{
    public abstract class PrismApplication : PrismApplicationBase
    {
        protected PrismApplication(IPlatformInitializer initializer = null) : base(initializer) { }
        /// <summary>
        /// Prism.DryIoc's class builds a DryIoc container here; this stub builds a
        /// MicrosoftDependencyInjectionExtension instead.
        /// </summary>
        protected override IContainerExtension CreateContainerExtension() => new MicrosoftDependencyInjectionExtension();
    }
}
