using System;
using System.Threading.Tasks;
using Acr.UserDialogs;
using Prism.Navigation;
using Rg.Plugins.Popup.Contracts;
using EldeVia.Extensions;
using EldeVia.Services.Analytics;
using EldeVia.Services.Api;
using EldeVia.Services.Badges;
using EldeVia.Services.Crashes;

namespace EldeVia.ViewModels
{
    public class LogOutViewModel : BaseConnectedVM
    {
        private readonly IApplicationBadgeService _applicationBadgeService;

        private bool isLoading;
        public bool IsLoading
        {
            get => isLoading;
            set
            {
                if (isLoading == value) return;

                isLoading = value;
                OnPropertyChanged(nameof(IsLoading));
            }
        }

        public LogOutViewModel(
            IDataServices dataService,
            INavigationService navigationService,
            ICrashesService crashesService,
            IAnalyticsService analyticsService,
            IUserDialogs userDialog,
            IApplicationBadgeService applicationBadgeService,
            IPopupNavigation popupNavigation)
            : base(
                dataService,
                navigationService,
                crashesService,
                analyticsService,
                userDialog,
                popupNavigation
            )
        {
            _applicationBadgeService = applicationBadgeService;

            LogOut().GetAwaiter();
        }

        public async Task LogOut()
        {
            Settings.Token = null;
            Settings.Username = null;
            Settings.Status = "Not Available";
            Settings.ZipCode = null;
            Settings.IsGuest = true;
            Settings.InstructionsExpanded = true;
            Settings.SocailData = null;
            Settings.Name = string.Empty;

            Prism.PrismApplicationBase.Current.UpdateCartBadge("0", true);
            Prism.PrismApplicationBase.Current.UpdateAlertBadge("0", true);
            _applicationBadgeService.ApplicationIconBadgeNumber = 0;

            await _navigationService.NavigateAsync(new Uri($"{Screens.AbsoluteURI}/SplashPage", UriKind.Absolute));
        }

        protected override void OnInternetConnectionBack(bool refresh)
        {
        }

        public override void OnNavigatedTo(INavigationParameters parameters)
        {
            Xamarin.Forms.Device.BeginInvokeOnMainThread(() =>
            {
                IsLoading = true;
            });
        }

        public override void OnNavigatingTo(INavigationParameters parameters)
        {
            Xamarin.Forms.Device.BeginInvokeOnMainThread(() =>
            {
                IsLoading = true;
            });
        }

        public override void OnNavigatedFrom(INavigationParameters parameters)
        {
            Xamarin.Forms.Device.BeginInvokeOnMainThread(() =>
            {
                IsLoading = false;
            });
        }
    }
}
