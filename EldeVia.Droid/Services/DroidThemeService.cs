using EldeVia.Services.Themes;
using EldeVia.Utils;

namespace EldeVia.Droid.Services
{
    /// <summary>
    /// The app's day/night mode. A forced theme wins over the saved setting;
    /// with reload the theme's resources are loaded again, as recreating the activity would.
    /// </summary>
    public class DroidThemeService : IThemeService
    {
        /// <summary>
        /// Static, so a forced theme holds for every instance. SystemDefault means nothing is
        /// forced.
        /// </summary>
        static Theme _forced = Theme.SystemDefault;

        public Theme GetCurrentTheme()
        {
            if (_forced != Theme.SystemDefault)
                return _forced;
            // Any saved value other than Dark gives Light.
            return Settings.Theme == (int)Theme.Dark ? Theme.Dark : Theme.Light;
        }

        public void ForceTheme(Theme theme, bool reload = false)
        {
            _forced = theme;
            // Without a running Forms application the force is kept, but nothing is reloaded.
            if (reload && Xamarin.Forms.Application.Current != null)
                ThemeManager.LoadTheme(GetCurrentTheme());
        }
    }
}
