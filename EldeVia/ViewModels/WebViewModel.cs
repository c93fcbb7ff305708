/*
 * Shows a web address in a custom web view and tracks its loading state. The "Link" navigation
 * parameter sets MyUrl. NavigatedCommand clears IsLoading, and InterceptCommand, used only while
 * not loading, marks a URL event as intercepted and makes its address the new MyUrl. ClosedCommand
 * pops the page, and the _back flag clears IsLoading again when the user returns here.
 */
using Acr.UserDialogs;
using Microsoft.AppCenter.Analytics;
using Microsoft.AppCenter.Crashes;
using Plugin.GoogleClient.Shared;
using Rg.Plugins.Popup.Contracts;
using Xamarin.Essentials;
using EldeVia.Components.PRINORAWebView;
using EldeVia.Services.Analytics;
using EldeVia.Services.Api;
using EldeVia.Services.Crashes;
using Polly.Timeout;
using EldeVia.Exceptions;
using EldeVia.Models;
using System.Windows.Input;
using Xamarin.Forms;
using System;
using Plugin.DeviceInfo;
using EldeVia.Utils;
using Prism.Navigation;
using Prism.Services;
using System.Net.Http;
using EldeVia.Services.Dialogs;
using Prism.Services.Dialogs;

namespace EldeVia.ViewModels
{
    public class WebViewModel : BaseItemListingViewModel
    {
        private ICommand _interceptCommand;
        private ICommand _closedCommand;
        private ICommand _navigatedCommand;
        private string _myUrl;

        /// <summary>
        /// Called with an InterceptUrlEvent and handled by InterceptUrl.
        /// </summary>
        public ICommand InterceptCommand
        {
            get { return _interceptCommand; }
            set
            {
                if (object.Equals(_interceptCommand, value))
                {
                    return;
                }
                _interceptCommand = value;
                OnPropertyChanged(nameof(InterceptCommand));
            }
        }

        public ICommand ClosedCommand
        {
            get { return _closedCommand; }
            set
            {
                if (object.Equals(_closedCommand, value))
                {
                    return;
                }
                _closedCommand = value;
                OnPropertyChanged(nameof(ClosedCommand));
            }
        }

        /// <summary>
        /// Runs NavigatedEvent, which ends the loading state.
        /// </summary>
        public ICommand NavigatedCommand
        {
            get { return _navigatedCommand; }
            set
            {
                if (object.Equals(_navigatedCommand, value))
                {
                    return;
                }
                _navigatedCommand = value;
                OnPropertyChanged(nameof(NavigatedCommand));
            }
        }

        /// <summary>
        /// The address shown. It is set from the "Link" parameter and replaced by each intercepted
        /// URL.
        /// </summary>
        public string MyUrl
        {
            get { return _myUrl; }
            set
            {
                if (string.Equals(_myUrl, value, System.StringComparison.Ordinal))
                {
                    return;
                }
                _myUrl = value;
                OnPropertyChanged(nameof(MyUrl));
            }
        }

        public WebViewModel(IDataServices dataService,
           
            INavigationService navigationService,
             IAnalyticsService analyticsService,
            ICrashesService crashesService,
            IUserDialogs userDialog,
            ICustomActionSheetService customActionSheetService,
            IPageDialogService dialogService,
            IPopupNavigation popupNavigation
            ) : base(dataService, navigationService, crashesService, analyticsService, userDialog, customActionSheetService, dialogService,popupNavigation)
        {

            InterceptCommand = new Xamarin.Forms.Command<InterceptUrlEvent>((InterceptUrlEvent obj) =>
            {
                InterceptUrl(obj);
            });

            NavigatedCommand = new Xamarin.Forms.Command(() =>
            {
                NavigatedEvent();
            });

            // Closing goes back one step in the navigation stack.
            ClosedCommand = new Command(async () =>
            {
                await _navigationService.GoBackAsync();
            });
        }

        private void NavigatedEvent()
        {
            IsLoading = false;   
        }

        #region Methods
        /// <summary>
        /// Set when leaving the page. OnNavigatedTo uses it to tell a return to this page apart
        /// from the first arrival.
        /// </summary>
        bool _back = false;
        public override void OnNavigatedFrom(INavigationParameters parameters)
        {
            _back = true;
        }

        public override void OnNavigatedTo(INavigationParameters parameters)
        {
            if (_back)
            {
                // On a return, both _back and IsLoading are reset.
                _back = IsLoading = false;
            }

        }

        /// <summary>
        /// When there is no "Link" parameter, MyUrl keeps its current value.
        /// </summary>
        public override void OnNavigatingTo(INavigationParameters parameters)
        {

            var url = string.Empty;
            if (parameters.TryGetValue("Link", out url))
            {
                MyUrl = url;
            }
        }

        /// <summary>
        /// Acts only while IsLoading is false and the event is non-null. It marks the event as
        /// intercepted and makes its Url the new MyUrl, and a null Url is stored as given.
        /// </summary>
        public void InterceptUrl(InterceptUrlEvent interceptUrlEvent)
        {
            if (!IsLoading)
            {
                if(interceptUrlEvent !=null){
                    IsLoading = false;
                interceptUrlEvent.Intercepted = true;
                    MyUrl = interceptUrlEvent.Url;
                }
            }
        }

        /// <summary>
        /// Reconnecting does not reload the page.
        /// </summary>
        protected override void OnInternetConnectionBack(bool refresh)
        {
        }
        #endregion
    }
}
