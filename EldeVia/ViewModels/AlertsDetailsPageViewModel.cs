/*
 * Shows an alert's linked page in a web view and routes links tapped inside it. The link arrives
 * as the "Link" navigation parameter and becomes MyUrl, and IsLoading stays true until the web
 * view raises NavigatedCommand. Tapped links come through InterceptCommand: they are marked
 * intercepted and, if they are absolute HTTPS URLs, handed to the CheckNavigation extension with
 * the data and navigation services. The _back flag clears the loading state when the user returns
 * from a page opened over this one.
 */
using Prism.Navigation;
using Prism.Services;
using Rg.Plugins.Popup.Contracts;
using EldeVia.Extensions;
using EldeVia.Services.Analytics;
using EldeVia.Services.Api;
using EldeVia.Services.Crashes;
using EldeVia.Services.Dialogs;
using System;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;
using Acr.UserDialogs;
using EldeVia.Components.PRINORAWebView;

namespace EldeVia.ViewModels
{
    public class AlertsDetailsPageViewModel : BaseItemListingViewModel
    {
        /// <summary>
        /// Set when this page is navigated away from and consumed on the next OnNavigatedTo, so
        /// loading is cleared only on a return.
        /// </summary>
        private bool _back;

        /// <summary>
        /// The backing field is named _url while the bound property is MyUrl, and the change
        /// notification uses PropertyNames.MyUrl.
        /// </summary>
        private string _url;
        public string MyUrl
        {
            get { return _url; }
            set
            {
                if (string.Equals(_url, value, StringComparison.Ordinal))
                    return;

                _url = value;
                OnPropertyChanged(PropertyNames.MyUrl);
            }
        }

        private ICommand _interceptCommand;
        public ICommand InterceptCommand
        {
            get { return _interceptCommand; }
            set
            {
                if (Object.Equals(_interceptCommand, value))
                    return;

                _interceptCommand = value;
                OnPropertyChanged(PropertyNames.InterceptCommand);
            }
        }

        private ICommand _navigatedCommand;
        public ICommand NavigatedCommand
        {
            get { return _navigatedCommand; }
            set
            {
                if (Object.Equals(_navigatedCommand, value))
                    return;

                _navigatedCommand = value;
                OnPropertyChanged(PropertyNames.NavigatedCommand);
            }
        }

        private bool _isViewIsVisible;
        public bool IsViewIsVisible
        {
            get { return _isViewIsVisible; }
            set
            {
                if (_isViewIsVisible == value)
                    return;

                _isViewIsVisible = value;
                OnPropertyChanged(PropertyNames.IsViewIsVisible);
            }
        }

        public AlertsDetailsPageViewModel(IDataServices listingService,
                                          INavigationService navigationService,
                                          ICrashesService crashesService,
                                          IAnalyticsService analyticsService,
                                          IUserDialogs userDialog,
                                          ICustomActionSheetService customActionSheetService,
                                          IPageDialogService dialogService,
                                          IPopupNavigation popupNavigation)
                                          : base(listingService,
                                                 navigationService,
                                                 crashesService,
                                                 analyticsService,
                                                 userDialog,
                                                 customActionSheetService,
                                                 dialogService,
                                                 popupNavigation)
        {
            InterceptCommand = new Command<InterceptUrlEvent>(async (InterceptUrlEvent obj) => await InterceptUrl(obj));
            NavigatedCommand = new Command(() => NavigatedEvent());
        }

        #region Intercept

        /// <summary>
        /// Ends the loading state that OnNavigatingTo started once the web view reports that a page
        /// finished navigating.
        /// </summary>
        private void NavigatedEvent()
        {
            IsLoading = false;
        }

        /// <summary>
        /// Only absolute HTTPS URLs are accepted. Anything else leaves MyUrl unchanged without
        /// notice.
        /// </summary>
        public void WebNavigate(string url)
        {
            if (CheckHttps(url))
                MyUrl = url;
        }


        #endregion

        #region Override

        public override void OnNavigatedFrom(INavigationParameters parameters)
        {
            _back = true;
        }

        public override void OnNavigatedTo(INavigationParameters parameters)
        {
            // Without this reset, a page pushed from an intercepted link could leave IsLoading
            // true on return, and InterceptUrl would then ignore every later tap.
            if (_back)
            {
                IsLoading = false;

                _back = false;
            }
        }

        public override void OnNavigatingTo(INavigationParameters parameters)
        {
            // Loading starts before the web view has a URL and stays on until NavigatedEvent runs.
            IsLoading = true;

            // The link from parameters is assigned directly, without the CheckHttps test that
            // WebNavigate applies.
            if (parameters.TryGetValue<string>("Link", out string link))
            {
                MyUrl = link;
            }
        }

        public async Task InterceptUrl(InterceptUrlEvent interceptUrlEvent)
        {
            // Acts as a re-entrancy guard. While a page is loading or another interception is
            // running, the event returns before Intercepted is set.
            if (IsLoading)
                return;

            if (interceptUrlEvent == null)
                return;

            IsLoading = true;
            // Intercepted is set before the scheme check, so a non-HTTPS link is still marked, and
            // no navigation follows here.
            interceptUrlEvent.Intercepted = true;

            if (CheckHttps(interceptUrlEvent.Url))
                await interceptUrlEvent.Url.CheckNavigation(_dataService, _navigationService, false);

            // Reached after CheckNavigation completes normally, which allows the next tapped link
            // to be handled.
            IsLoading = false;
        }

        /// <summary>
        /// Tapping away from this page has no effect.
        /// </summary>
        public override void TappedAway()
        {
          
        }

        /// <summary>
        /// Regaining connectivity does not reload the web view.
        /// </summary>
        protected override void OnInternetConnectionBack(bool refresh)
        {
        }


        #endregion


        #region Helper

        bool CheckHttps(string url)
        {
            Uri.TryCreate(url, UriKind.Absolute, out Uri result);
            return !string.IsNullOrWhiteSpace(url) && (result != null && result.Scheme == Uri.UriSchemeHttps);
        }

        #endregion
    }
}
