// Stand-in for Prism.Mvvm (BindableBase, ViewModelLocator, ViewModelLocationProvider) of Prism.Forms 7.2.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Xamarin.Forms;

namespace Prism.Mvvm
{
    public abstract class BindableBase : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual bool SetProperty<T>(ref T storage, T value, [CallerMemberName] string propertyName = null)
        {
            if (EqualityComparer<T>.Default.Equals(storage, value)) return false;
            storage = value;
            RaisePropertyChanged(propertyName);
            return true;
        }

        protected virtual bool SetProperty<T>(ref T storage, T value, Action onChanged, [CallerMemberName] string propertyName = null)
        {
            if (EqualityComparer<T>.Default.Equals(storage, value)) return false;
            storage = value;
            onChanged?.Invoke();
            RaisePropertyChanged(propertyName);
            return true;
        }

        protected void RaisePropertyChanged([CallerMemberName] string propertyName = null) => OnPropertyChanged(new PropertyChangedEventArgs(propertyName));
        protected void OnPropertyChanged([CallerMemberName] string propertyName = null) => OnPropertyChanged(new PropertyChangedEventArgs(propertyName));
        protected virtual void OnPropertyChanged(PropertyChangedEventArgs args) => PropertyChanged?.Invoke(this, args);
    }

    /// <summary>Attached property: when true the view's view model is created and set as its BindingContext.</summary>
    public static class ViewModelLocator
    {
        public static readonly BindableProperty AutowireViewModelProperty =
            BindableProperty.CreateAttached("AutowireViewModel", typeof(bool?), typeof(ViewModelLocator), null,
                propertyChanged: (bindable, oldValue, newValue) =>
                {
                    if (newValue is bool b && b)
                        ViewModelLocationProvider.AutoWireViewModelChanged(bindable, (view, vm) => ((BindableObject)view).BindingContext = vm);
                });

        public static bool? GetAutowireViewModel(BindableObject bindable) => (bool?)bindable.GetValue(AutowireViewModelProperty);
        public static void SetAutowireViewModel(BindableObject bindable, bool? value) => bindable.SetValue(AutowireViewModelProperty, value);
    }

    public static class ViewModelLocationProvider
    {
        static readonly Dictionary<string, Type> _viewModelTypes = new Dictionary<string, Type>();
        static readonly Dictionary<string, Func<object>> _factories = new Dictionary<string, Func<object>>();
        static Func<object, Type, object> _defaultFactory = (view, type) => Activator.CreateInstance(type);
        static Func<Type, Type> _defaultResolver = DefaultViewTypeToViewModelType;

        public static void SetDefaultViewModelFactory(Func<object, Type, object> factory) => _defaultFactory = factory;
        public static void SetDefaultViewModelFactory(Func<Type, object> factory) => _defaultFactory = (view, type) => factory(type);
        public static void SetDefaultViewTypeToViewModelTypeResolver(Func<Type, Type> resolver) => _defaultResolver = resolver;

        public static void Register<TView, TViewModel>() => Register(typeof(TView).ToString(), typeof(TViewModel));
        public static void Register(string viewTypeName, Type viewModelType) { lock (_viewModelTypes) _viewModelTypes[viewTypeName] = viewModelType; }
        public static void Register<TView>(Func<object> factory) => Register(typeof(TView).ToString(), factory);
        public static void Register(string viewTypeName, Func<object> factory) { lock (_viewModelTypes) _factories[viewTypeName] = factory; }

        /// <summary>The view model type for a view: its registration, else the naming convention.</summary>
        public static Type GetViewModelType(Type viewType)
        {
            lock (_viewModelTypes)
                if (_viewModelTypes.TryGetValue(viewType.ToString(), out var t)) return t;
            return _defaultResolver(viewType);
        }

        public static void AutoWireViewModelChanged(object view, Action<object, object> setDataContext)
        {
            Func<object> factory;
            lock (_viewModelTypes) _factories.TryGetValue(view.GetType().ToString(), out factory);
            var vm = factory?.Invoke();
            if (vm == null)
            {
                var type = GetViewModelType(view.GetType());
                if (type == null) return;
                vm = _defaultFactory(view, type);
            }
            setDataContext(view, vm);
        }

        /// <summary>Naming convention: X.Views.YPage → X.ViewModels.YPageViewModel (…View → …ViewModel) in the view's assembly.</summary>
        static Type DefaultViewTypeToViewModelType(Type viewType)
        {
            var name = viewType.FullName.Replace(".Views.", ".ViewModels.");
            return viewType.Assembly.GetType(name + (name.EndsWith("View") ? "Model" : "ViewModel"), false);
        }
    }
}
