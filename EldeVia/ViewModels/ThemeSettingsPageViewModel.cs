/*
 * Backs a dark-mode switch bound to IsDarKMode. OnNavigatingTo sets the switch from the theme
 * service's current theme. OnNavigatedTo then sets _init, and only after that does a change to the
 * switch take effect. Each change saves the theme number in Settings, loads it through
 * ThemeManager, and forces it through the theme service.
 */
using Acr.UserDialogs;
using Microsoft.AppCenter.Analytics;
using Microsoft.AppCenter.Crashes;
using Polly;
using Polly.Timeout;
using Prism.Navigation;
using Rg.Plugins.Popup.Contracts;
using EldeVia.Services.Analytics;
using EldeVia.Services.Api;
using EldeVia.Services.Crashes;
using EldeVia.Services.Themes;
using EldeVia.Utils;
using Xamarin.Forms;

namespace EldeVia.ViewModels
{
    public class ThemeSettingsPageViewModel : BaseViewModel
    {
        private readonly IThemeService _themeService;
        private bool _isDarkMode;
        /// <summary>
        /// False until OnNavigatedTo runs. This lets OnNavigatingTo set the switch from the current
        /// theme without applying that theme again.
        /// </summary>
        private bool _init;

        public bool IsDarKMode
        {
            get { return _isDarkMode; }
            set
            {
                if (_isDarkMode == value)
                {
                    return;
                }
                // The property-changed notice is raised even before _init is set, so the switch
                // shows the current theme.
                _isDarkMode = value;
                OnPropertyChanged(nameof(IsDarKMode));

                if (_init)
                {
                    // Applies the theme in three steps: the saved setting, the loaded theme, and
                    // the theme service, each given the same Theme value.
                    if (_isDarkMode)
                    {
                        Settings.Theme = (int)Theme.Dark;
                        ThemeManager.LoadTheme(Theme.Dark);
                        _themeService.ForceTheme(Theme.Dark, false);
                    }
                    else
                    {
                        Settings.Theme = (int)Theme.Light;
                        ThemeManager.LoadTheme(Theme.Light);
                        _themeService.ForceTheme(Theme.Light, false);
                    }
                }
            }
        }

        public ThemeSettingsPageViewModel(IDataServices dataService,
            INavigationService navigationService,
             IAnalyticsService analyticsService,
            ICrashesService crashesService,
            IUserDialogs userDialog,
            IThemeService themeService,
            IPopupNavigation popupNavigation
            ) : base(dataService, navigationService, crashesService, analyticsService, userDialog, popupNavigation)
        {
            _themeService = themeService;
        }

        #region Property Methods

        public override void OnNavigatedFrom(INavigationParameters parameters)
        {

        }

        public override void OnNavigatedTo(INavigationParameters parameters)
        {
            // Runs after OnNavigatingTo, so from here on, user changes to the switch apply the
            // theme.
            _init = true;
        }

        public override void OnNavigatingTo(INavigationParameters parameters)
        {
            if (Device.RuntimePlatform == Device.iOS)
            {
                // Both platform branches read the current theme the same way. A dark theme turns
                // the switch on.
                IsDarKMode = _themeService.GetCurrentTheme() == Theme.Dark;
            }
            else
            {
            IsDarKMode = _themeService.GetCurrentTheme() == Theme.Dark;
            }
        }

        #endregion
    }
}
