/*
 * Registers the Android implementations of the shared service interfaces in Prism's container.
 * MainActivity passes an instance of this class to the App constructor, and Prism calls
 * RegisterTypes during startup so view models can resolve these services.
 */
using EldeVia.Droid.Services;
using Prism;
using Prism.Ioc;
using EldeVia.Services.Analytics;
using EldeVia.Services.Permissions;
using EldeVia.Services.Badges;
using EldeVia.Services.Dialogs;
using EldeVia.Services.Themes;
using EldeVia.Services.Sanner;

namespace EldeVia.Droid
{
    public class AndroidInitializer : IPlatformInitializer
    {
        public void RegisterTypes(IContainerRegistry containerRegistry)
        {
            // Each mapping is a singleton, so every resolve of an interface returns the same
            // platform object for the life of the container.
            containerRegistry.RegisterSingleton<IAnalyticsService, FirebaseAnalyticsService>();
            containerRegistry.RegisterSingleton<IPermissionsService, DroidPermissionsServices>();
            containerRegistry.RegisterSingleton<IApplicationBadgeService, DroidApplicationBadgeService>();
            containerRegistry.RegisterSingleton<ICustomDialogService, DroidCustomDialogService>();
            containerRegistry.RegisterSingleton<ICustomActionSheetService, DroidCustomActionSheetService>();
            containerRegistry.RegisterSingleton<IThemeService, DroidThemeService>();
            containerRegistry.RegisterSingleton<ICardService, CardService>();
        }
    }
}
