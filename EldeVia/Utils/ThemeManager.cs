using EldeVia.Services.Themes;
using EldeVia.Themes;
using Xamarin.Forms;

namespace EldeVia.Utils
{
    /// <summary>
    /// Applies themes by merging ResourceDictionary instances into Application.Current.Resources,
    /// so it needs Application.Current to exist first.
    /// </summary>
    public class ThemeManager
    {
        // Singleton instance of ThemeManager.
        private static ThemeManager _instance = new ThemeManager();

        /// <summary>
        /// Constructor has to be private to ensure that this class
        /// cannot be instantiated from anywhere else.
        /// </summary>
        private ThemeManager() { }

        /// <summary>
        /// Singleton class provider.
        /// </summary>
        public ThemeManager Instance { get { return _instance; } }

        /// <summary>
        /// Method to change the application theme.
        /// </summary>
        /// <param name="theme">
        /// The theme to apply.
        /// </param>
        public static void ChangeTheme(Theme theme)
        {
            // Get the application merged resource dictionaries.
            var mergedDictionaries = Application.Current.Resources.MergedDictionaries;

            // Since we handle resource dictionaries dynamically, we must be sure
            // that the MergedDictionaries property isn't null.
            if (mergedDictionaries != null)
            {
                // Each call adds a dictionary and removes none, so dictionaries from earlier calls
                // stay merged.
                switch (theme)
                {
                    case Theme.Light:
                        {
                            // In every branch, Settings.IsPRINORA chooses between the Prinora and
                            // Alp theme families.
                            if (Settings.IsPRINORA)
                                mergedDictionaries.Add(new PrinoraLightTheme());
                            else
                                mergedDictionaries.Add(new AlpLightTheme());
                        }
                        break;
                    case Theme.Dark:
                        {
                            if (Settings.IsPRINORA)
                                mergedDictionaries.Add(new PrinoraDarkTheme());
                            else
                                mergedDictionaries.Add(new AlpDarkTheme());
                        }
                        break;
                    // Any other Theme value gets the light theme.
                    default:
                        if (Settings.IsPRINORA)
                            mergedDictionaries.Add(new PrinoraLightTheme());
                        else
                            mergedDictionaries.Add(new AlpLightTheme());

                        break;
                }
            }
        }

        /// <summary>
        /// Method to load the application theme.
        /// </summary>
        /// <param name="theme">
        /// The theme to apply.
        /// </param>
        public static void LoadTheme(Theme theme)
        {
            // Change the application theme.
            ChangeTheme(theme);
        }
    }
}
