/*
 * Loads a refer-a-friend entry from the data service as the page is navigated to, and shares its
 * link through the platform share sheet. OnNavigatingTo sets the refresh flag and awaits
 * OnRefreshListing. That method skips the call when offline, stores the response, keeps its first
 * data item in Articles and copies the HTML fields, or navigates back when the response check
 * fails. ShareCommand reads Articles, so sharing only works after a successful load.
 * OnRefreshItemListing sends customer fields from the last stored Response to analytics.
 */
using Acr.UserDialogs;
using Prism.Navigation;
using Rg.Plugins.Popup.Contracts;
using EldeVia.Extensions;
using EldeVia.Models;
using EldeVia.Services.Analytics;
using EldeVia.Services.Api;
using EldeVia.Services.Crashes;
using System;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace EldeVia.ViewModels
{
    public class RAFPageViewModel : BaseConnectedVM
    {
        #region -- Public properties -- 

        /// <summary>
        /// Last fetched result, kept even when its status code is not 200; OnRefreshItemListing
        /// reads its customer fields.
        /// </summary>
        private ReturnItem<ReferAFriend> _Response;
        public ReturnItem<ReferAFriend> Response
        {
            get => _Response;
            set => SetProperty(ref _Response, value);
        }

        /// <summary>
        /// Set only on a 200 response with at least one data item, so an empty list keeps the
        /// previous value, which may be null.
        /// </summary>
        private ReferAFriend _Articles;
        public ReferAFriend Articles
        {
            get => _Articles;
            set => SetProperty(ref _Articles, value);
        }

        private string _ShareUrl;
        public string ShareUrl
        {
            get => _ShareUrl;
            set => SetProperty(ref _ShareUrl, value);
        }

        private string _ImgUrl;
        public string ImgUrl
        {
            get => _ImgUrl;
            set => SetProperty(ref _ImgUrl, value);
        }

        /// <summary>
        /// Bound refresh indicator: set true when navigation starts, and false when a refresh ends,
        /// when offline, or in OnNavigatedTo.
        /// </summary>
        private bool _IsRefreshingListing;
        public bool IsRefreshingListing
        {
            get { return _IsRefreshingListing; }
            set
            {
                if (_IsRefreshingListing == value) return;
                _IsRefreshingListing = value;
                OnPropertyChanged(nameof(IsRefreshingListing));
            }

        }

        private bool _SpinnerIsRunning;
        public bool SpinnerIsRunning
        {
            get { return _SpinnerIsRunning; }
            set
            {
                if (_SpinnerIsRunning == value) return;
                _SpinnerIsRunning = value;
                OnPropertyChanged(nameof(SpinnerIsRunning));
            }
        }

        private System.Windows.Input.ICommand _ShareCommand;
        public System.Windows.Input.ICommand ShareCommand
        {
            get => _ShareCommand;
            set
            {
                if (_ShareCommand == value) return;
                _ShareCommand = value;
                OnPropertyChanged(nameof(ShareCommand));
            }
        }

        #endregion

        #region -- Public Helpers -- 
        
        public RAFPageViewModel(IDataServices dataService, INavigationService navigationService, IAnalyticsService analyticsService, ICrashesService crashesService, IUserDialogs userDialog, IPopupNavigation popupNavigation)
            : base(dataService, navigationService, crashesService, analyticsService, userDialog, popupNavigation)
        {
            // The command never disables itself; the missing-link case is handled inside OpenShare
            // with an alert.
            ShareCommand = new Command(() =>
            {
                OpenShare();
            });
        }

        void OpenShare()
        {
            // The share sheet and the alert are UI calls, so they are queued on the main thread
            // and OpenShare returns before either finishes.
            Device.BeginInvokeOnMainThread(async () =>
            {

                // A null Articles and an empty ShareLink both lead to the alert.
                if (Articles != null && !string.IsNullOrEmpty(Articles.ShareLink))
                {
                    await Share.RequestAsync(new ShareTextRequest
                    {
                        Uri = Articles.ShareLink,
                        Text = Articles.ShareBody
                    });
                }
                else
                {
                    await _userDialog.AlertAsync("No Link Aavailable, please refresh this page and try again.");
                }
            });
        }

        async System.Threading.Tasks.Task OnRefreshListing()
        {
            // When offline, the flag is cleared and Response and Articles keep whatever the last
            // successful fetch left.
            if (IsDisconnected())
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    IsRefreshingListing = false;
                });
                return;
            }//End of IsDisconnected

            Device.BeginInvokeOnMainThread(() =>
            {
                IsRefreshingListing = true;
            });//End of BeginInvokeOnMainThread
            
            try
            {
                // Response is replaced before any check, so a failed status still overwrites the
                // earlier result.
                Response = await _dataService.GetReferAFriend(Settings.NST, Settings.Token);

                // If this check fails, the page is popped off the navigation stack rather than
                // showing stale data.
                if (ResponseExtensions.DataIsNotNull(Prism.PrismApplicationBase.Current, Response))
                {
                    if (Response.StatusCode == 200)
                    {
                        // Only the first item is used; with three items returned, Articles becomes
                        // Data[0] and the other two are ignored.
                        if (Response.Data.Count > 0)
                        {
                            Articles = Response.Data[0];
                        }
                        HTMLBelowTitle = Response.HTMLBelowTitle;
                        HTMLAboveTitle = Response.HTMLAboveTitle;
                        // A blank or whitespace-only list name gets a default title.
                        if (string.IsNullOrWhiteSpace(Response.ListName))
                        {
                            Response.ListName = "Refer A Friend";
                        }
                    }
                }
                else
                {
                    await _navigationService.GoBackAsync();
                }

            }
            catch (Exceptions.NoConnectivityException ex)
            {
                // Each catch logs and swallows the exception, so control still reaches the flag
                // reset below.
                _crashesService.LogError(ex, Settings.Username ?? string.Empty, "ContactUsPageViewModel", "OnRefreshListing");
            }
            catch (Exceptions.EmptyResultException exe)
            {
                _crashesService.LogError(exe, Settings.Username ?? string.Empty, "ContactUsPageViewModel", "OnRefreshListing");
            }
            catch (Exception ex)
            {
                _crashesService.LogError(ex, Settings.Username ?? string.Empty, "ContactUsPageViewModel", "OnRefreshListing");
            }//End of Try-catch
            // This is reached after success and after any caught exception, so the indicator stops
            // in both cases.
            Device.BeginInvokeOnMainThread(() =>
            {
                IsRefreshingListing = false;
            });//End of BeginInvokeOnMainThread
        }//End of OnRefreshListing
        
        #endregion

        #region -- Overrides --

        protected override void OnInternetConnectionBack(bool refresh)
        {
        }
        
        public override void OnNavigatedTo(INavigationParameters parameters)
        {
            // OnNavigatingTo does not block navigation on the fetch, so this can run while the
            // request is still pending and clear the indicator early.
            IsRefreshingListing = false;
        }//End of OnNavigatedTo

        public async override void OnNavigatingTo(INavigationParameters parameters)
        {
            IsRefreshingListing = true;
            // This is an async void override, so OnRefreshListing catches its own exceptions to
            // keep them from escaping.
            await OnRefreshListing();
        }//End of OnNavigatingTo

        public override void OnNavigatedFrom(INavigationParameters parameters)
        {
        }//End of OnNavigatedFrom
        #region -- ListingBase Overrides --
        
        public async override System.Threading.Tasks.Task OnRefreshItemListing()
        {
            // Response is null until the first fetch returns; nothing is sent to analytics before
            // then.
            if (Response != null)
            {
                // Task.Run moves the analytics call onto a thread-pool thread.
                await System.Threading.Tasks.Task.Run(() =>
                {
                    _analyticsService.GA_SetUser(Response.CustomerGuid, Response.CustomerRegDate, Response.CustomerStatus);
                });//End of Task.Run
            }
        }//End of OnRefreshItemListing
        #endregion
        #endregion
    }
}
