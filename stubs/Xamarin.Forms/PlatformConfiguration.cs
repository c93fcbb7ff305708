// Stand-in for Xamarin.Forms platform-specifics (IConfigPlatform, IPlatformElementConfiguration, PlatformConfiguration.Android/iOS,
// AndroidSpecific.Application.UseWindowSoftInputModeAdjust, AndroidSpecific.TabbedPage attached properties): values are only stored.
using System;
using System.Runtime.CompilerServices;

namespace Xamarin.Forms
{
    public interface IConfigPlatform { }
    public interface IConfigElement<out T> where T : Element { T Element { get; } }
    public interface IPlatformElementConfiguration<out TPlatform, out TElement> : IConfigElement<TElement>
        where TPlatform : IConfigPlatform where TElement : Element { }

    internal static class PlatformConfigurationRegistry<TPlatform, TElement> where TPlatform : IConfigPlatform where TElement : Element
    {
        sealed class Config : IPlatformElementConfiguration<TPlatform, TElement>
        {
            public Config(TElement e) { Element = e; }
            public TElement Element { get; }
        }
        static readonly ConditionalWeakTable<TElement, Config> Table = new ConditionalWeakTable<TElement, Config>();
        public static IPlatformElementConfiguration<TPlatform, TElement> For(TElement element) => Table.GetValue(element, e => new Config(e));
    }
}

namespace Xamarin.Forms.PlatformConfiguration
{
    public sealed class Android : IConfigPlatform { }
    public sealed class iOS : IConfigPlatform { }
}

namespace Xamarin.Forms.PlatformConfiguration.AndroidSpecific
{
    using FormsApplication = Xamarin.Forms.Application;
    using FormsTabbedPage = Xamarin.Forms.TabbedPage;

    public enum WindowSoftInputModeAdjust { Pan, Resize, Unspecified }
    public enum ToolbarPlacement { Default, Top, Bottom }

    public static class Application
    {
        /// <summary>
        /// The value is only stored and read back by the getters in this stub, whereas on Android
        /// Xamarin.Forms applies it to the activity window's soft input mode.
        /// </summary>
        public static readonly BindableProperty WindowSoftInputModeAdjustProperty = BindableProperty.CreateAttached("WindowSoftInputModeAdjust",
            typeof(WindowSoftInputModeAdjust), typeof(Application), WindowSoftInputModeAdjust.Pan);
        public static WindowSoftInputModeAdjust GetWindowSoftInputModeAdjust(BindableObject element) => (WindowSoftInputModeAdjust)element.GetValue(WindowSoftInputModeAdjustProperty);
        public static void SetWindowSoftInputModeAdjust(BindableObject element, WindowSoftInputModeAdjust value) => element.SetValue(WindowSoftInputModeAdjustProperty, value);
        public static WindowSoftInputModeAdjust GetWindowSoftInputModeAdjust(this IPlatformElementConfiguration<Android, FormsApplication> config) => GetWindowSoftInputModeAdjust(config.Element);
        public static IPlatformElementConfiguration<Android, FormsApplication> UseWindowSoftInputModeAdjust(this IPlatformElementConfiguration<Android, FormsApplication> config, WindowSoftInputModeAdjust value)
        {
            SetWindowSoftInputModeAdjust(config.Element, value);
            return config;
        }
    }

    public static class TabbedPage
    {
        public static readonly BindableProperty ToolbarPlacementProperty = BindableProperty.CreateAttached("ToolbarPlacement", typeof(ToolbarPlacement), typeof(TabbedPage), ToolbarPlacement.Top);
        public static readonly BindableProperty IsSwipePagingEnabledProperty = BindableProperty.CreateAttached("IsSwipePagingEnabled", typeof(bool), typeof(TabbedPage), true);
        public static readonly BindableProperty IsSmoothScrollEnabledProperty = BindableProperty.CreateAttached("IsSmoothScrollEnabled", typeof(bool), typeof(TabbedPage), true);

        public static ToolbarPlacement GetToolbarPlacement(BindableObject element) => (ToolbarPlacement)element.GetValue(ToolbarPlacementProperty);
        public static void SetToolbarPlacement(BindableObject element, ToolbarPlacement value) => element.SetValue(ToolbarPlacementProperty, value);
        public static bool GetIsSwipePagingEnabled(BindableObject element) => (bool)element.GetValue(IsSwipePagingEnabledProperty);
        public static void SetIsSwipePagingEnabled(BindableObject element, bool value) => element.SetValue(IsSwipePagingEnabledProperty, value);
        public static bool GetIsSmoothScrollEnabled(BindableObject element) => (bool)element.GetValue(IsSmoothScrollEnabledProperty);
        public static void SetIsSmoothScrollEnabled(BindableObject element, bool value) => element.SetValue(IsSmoothScrollEnabledProperty, value);

        public static ToolbarPlacement GetToolbarPlacement(this IPlatformElementConfiguration<Android, FormsTabbedPage> config) => GetToolbarPlacement(config.Element);
        public static IPlatformElementConfiguration<Android, FormsTabbedPage> SetToolbarPlacement(this IPlatformElementConfiguration<Android, FormsTabbedPage> config, ToolbarPlacement value)
        { SetToolbarPlacement(config.Element, value); return config; }
        public static bool IsSwipePagingEnabled(this IPlatformElementConfiguration<Android, FormsTabbedPage> config) => GetIsSwipePagingEnabled(config.Element);
        public static IPlatformElementConfiguration<Android, FormsTabbedPage> SetIsSwipePagingEnabled(this IPlatformElementConfiguration<Android, FormsTabbedPage> config, bool value)
        { SetIsSwipePagingEnabled(config.Element, value); return config; }
        public static bool IsSmoothScrollEnabled(this IPlatformElementConfiguration<Android, FormsTabbedPage> config) => GetIsSmoothScrollEnabled(config.Element);
        public static IPlatformElementConfiguration<Android, FormsTabbedPage> SetIsSmoothScrollEnabled(this IPlatformElementConfiguration<Android, FormsTabbedPage> config, bool value)
        { SetIsSmoothScrollEnabled(config.Element, value); return config; }
    }
}
