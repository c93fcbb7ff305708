/*
 * Drives a lock page with two commands: Update opens this app's listing in the platform's app
 * store, and Cancel navigates back through the Prism navigation service. The store address is
 * chosen by the device platform reported by the DeviceInfo plugin, and it is opened through the
 * Share plugin's browser call.
 */
using Acr.UserDialogs;
using Prism.Navigation;
using Prism.Services;
using Rg.Plugins.Popup.Contracts;
using EldeVia.Models;
using EldeVia.Services.Analytics;
using EldeVia.Services.Api;
using EldeVia.Services.Crashes;
using EldeVia.Services.Dialogs;
using Plugin.DeviceInfo;
using Plugin.DeviceInfo.Abstractions;
using Plugin.Share;
using Plugin.Share.Abstractions;
using System;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;

namespace EldeVia.ViewModels
{
    public class LockPageViewModel : BaseItemListingViewModel
    {
        ICommand _updateCommand;
        ICommand _cancelCommand;

        /// <summary>
        /// Public field read and written only from outside this class.
        /// </summary>
        public string ViewType;
        public ICommand UpdateCommand
        {
            get => _updateCommand;
            set
            {
                if (Equals(_updateCommand, value))
                    return;
                _updateCommand = value;
                OnPropertyChanged();
            }
        }
        public ICommand CancelCommand
        {
            get => _cancelCommand;
            set
            {
                if (Equals(_cancelCommand, value))
                    return;
                _cancelCommand = value;
                OnPropertyChanged();
            }
        }


        public LockPageViewModel(
            IDataServices dataService,
            INavigationService navigationService,
            ICrashesService crashesService,
            IAnalyticsService analyticsService,
            IUserDialogs userDialog,
            ICustomActionSheetService customActionSheetService,
            IPageDialogService dialogService,
            IPopupNavigation popupNavigation)
            : base(dataService,
                   navigationService,
                   crashesService,
                   analyticsService,
                   userDialog,
                   customActionSheetService,
                   dialogService,
                   popupNavigation)
        {
            // Both commands are async lambdas, so the command returns before the browser opens or
            // the back navigation finishes.
            UpdateCommand = new Command(async () => await GoToStore());
            CancelCommand = new Command(async () => await _navigationService.GoBackAsync());
        }

        /// <summary>
        /// Picks the store URI for iOS or Android. Any other platform leaves it empty, and the
        /// method then returns without opening anything.
        /// </summary>
        async Task GoToStore()
        {
            string uri = string.Empty;
            if (CrossDeviceInfo.Current.Platform== Platform.iOS)
            { 
                uri = "itms-apps://itunes.apple.com/us/app/apple-store/id0000000000?mt=8";
            }
            else if (CrossDeviceInfo.Current.Platform == Platform.Android)
            { 
                uri = "https://play.google.com/store/apps/details?id=com.example.farmapp&hl=en_US";
            }
            
            if (string.IsNullOrWhiteSpace(uri))
                return;

            // Passes UseSafariWebViewController as false, so on iOS the plugin is told not to use
            // the in-app Safari view to open the store link.
            await CrossShare.Current.OpenBrowser(uri, new BrowserOptions
            {
                UseSafariWebViewController = false
            });
        }

        /// <summary>
        /// The lock page does nothing on reconnection or on navigation events; it acts only through
        /// its two commands.
        /// </summary>
        protected override void OnInternetConnectionBack(bool refresh)
        {
            
        }

        public override void OnNavigatedTo(INavigationParameters parameters)
        {
        }

        public override void OnNavigatingTo(INavigationParameters parameters)
        {
        }

        public override void OnNavigatedFrom(INavigationParameters parameters)
        {
        }
    }
}
