/*
 * Provides a shared base view model for pages that list items, with bindable commands and state
 * for item selection, an image gallery, delivery-skip navigation and in-place quantity changes.
 * The order-edit flags are plain booleans whose setters also notify the derived CanEditOrder and
 * NextDeliverySkipedButCanEdit properties, so bindings on those stay in step. A quantity change
 * goes from IncrementItemQuantity or DecrementItemQuantity through ChangeItemQuantity. That method
 * posts a form to the data service, updates the item and the cart badge on the main thread,
 * reports analytics, and starts StartTimerForItem, which hides the item's edit and success UI
 * after a short countdown. Failures are logged through the crashes service, and some exception
 * types are also shown to the user.
 */
namespace EldeVia.ViewModels
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Text.RegularExpressions;
    using System.Threading.Tasks;
    using System.Net.Http;
    using System.Windows.Input;
    using Xamarin.Essentials;
    using Xamarin.Forms;
    using Prism;
    using Prism.Navigation;
    using Prism.Services;
    using ImageCircle.Forms.Plugin.Abstractions;
    using EldeVia.Extensions;
    using EldeVia.Models;
    using EldeVia.Services.Api;
    using EldeVia.Services.Crashes;
    using EldeVia.Services.Analytics;
    using EldeVia.Services.Dialogs;
    using EldeVia.Views;
    using Stormlion.PhotoBrowser;
    using Acr.UserDialogs;
    using Polly.Timeout;
    using EldeVia.Exceptions;
    using Rg.Plugins.Popup.Contracts;

    public abstract class BaseItemListingViewModel : BaseConnectedVM
    {
        ICommand _manageSkipCommand;
        /// <summary>
        /// Like the other bindable properties below, the setter raises a change notification only
        /// when the new value differs from the stored one, so rebinding the same command does not
        /// refresh the view.
        /// </summary>
        public ICommand ManageSkipCommand
        {
            get => _manageSkipCommand;
            set
            {
                if (Equals(_manageSkipCommand, value))
                    return;

                _manageSkipCommand = value;
                OnPropertyChanged();
            }
        }

        ICommand _listingSelectedCommand;
        public ICommand ListingSelectedCommand
        {
            get => _listingSelectedCommand;
            set
            {
                if (Equals(_listingSelectedCommand, value))
                    return;

                _listingSelectedCommand = value;
                OnPropertyChanged();
            }
        }

        ICommand _tappedAwayCommand;
        public ICommand TappedAwayCommand
        {
            get => _tappedAwayCommand;
            set
            {
                if (Equals(_tappedAwayCommand, value))
                    return;

                _tappedAwayCommand = value;
                OnPropertyChanged();
            }
        }

        ICommand _showGallery;
        public ICommand ShowGallery
        {
            get => _showGallery;
            set
            {
                if (Equals(_showGallery, value))
                    return;

                _showGallery = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Holds the index of the image currently shown in the carousel; ShowGallery reads it when
        /// the command runs, so the gallery opens on that image.
        /// </summary>
        int _carouselPosition;
        public int CarouselPosition
        {
            get => _carouselPosition;
            set
            {
                if (_carouselPosition == value)
                    return;

                _carouselPosition = value;
                OnPropertyChanged();
            }
        }

        string _searchBoxWidth = null;
        public string SearchBoxWidth
        {
            get => _searchBoxWidth;
            set
            {
                if (string.Equals(_searchBoxWidth, value, StringComparison.Ordinal))
                    return;

                _searchBoxWidth = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Starts as an empty string rather than null, so the Equals calls in ChangeItemQuantity
        /// have a non-null receiver until something assigns null.
        /// </summary>
        string _customerStatus = string.Empty;
        protected string CustomerStatus
        {
            get => _customerStatus;
            set
            {
                if (string.Equals(_customerStatus, value, StringComparison.Ordinal))
                    return;

                _customerStatus = value;
                OnPropertyChanged();
            }
        }

        string _customerOrderLockedMsg = null;
        public string CustomerOrderLockedMsg
        {
            get => _customerOrderLockedMsg;
            set
            {
                if (string.Equals(_customerOrderLockedMsg, value, StringComparison.Ordinal))
                    return;

                _customerOrderLockedMsg = value;
                OnPropertyChanged();
            }
        }

        IList<Item> _articles;
        public IList<Item> Articles
        {
            get => _articles;
            set
            {
                if (Equals(Articles, value))
                    return;

                _articles = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Starts as an empty observable collection, so Gallery has a list to walk before any URLs
        /// are assigned; the setter still accepts null, which Gallery checks for.
        /// </summary>
        IList<string> _imgUrl = new ObservableCollection<string>();
        public IList<string> ImgUrl
        {
            get => _imgUrl;
            set
            {
                if (Equals(ImgUrl, value))
                    return;

                _imgUrl = value;
                OnPropertyChanged();
            }
        }

        bool _isLoading = false;
        public bool IsLoading
        {
            get => _isLoading;
            set
            {
                if (_isLoading == value)
                    return;

                _isLoading = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Changing the lock state also changes both derived edit flags, so all three names are
        /// announced.
        /// </summary>
        bool _customerOrderIsLocked = false;
        public bool CustomerOrderIsLocked
        {
            get => _customerOrderIsLocked;
            set
            {
                if (_customerOrderIsLocked == value)
                    return;

                _customerOrderIsLocked = value;
                RaisePropertyChanged(nameof(CustomerOrderIsLocked));
                RaisePropertyChanged(nameof(CanEditOrder));
                RaisePropertyChanged(nameof(NextDeliverySkipedButCanEdit));
            }
        }

        /// <summary>
        /// Pre-order short-circuits to true; otherwise editing needs the next delivery to be
        /// neither skipped nor locked. For example, skipped=false and locked=true gives false.
        /// </summary>
        public bool CanEditOrder
        {
            get
            {
                // The pre-order always allow editing
                if(IsPreOrder)
                    return true;

                return !NextDeliverySkiped && !CustomerOrderIsLocked;
            }
        }

        /// <summary>
        /// Setting the pre-order flag changes both derived properties, so they are announced
        /// together with IsPreOrder itself.
        /// </summary>
        bool _isPreOrder = false;
        public bool IsPreOrder
        {
            get { return _isPreOrder; }
            set
            {
                if (_isPreOrder == value)
                    return;

                _isPreOrder = value;
                OnPropertyChanged(nameof(CanEditOrder));
                OnPropertyChanged(nameof(NextDeliverySkipedButCanEdit));
                OnPropertyChanged(nameof(IsPreOrder));
            }
        }

        /// <summary>
        /// Is true only for a regular order whose next delivery is skipped but not locked. For
        /// example, skipped=true and locked=false gives true, while any pre-order gives false.
        /// </summary>
        public bool NextDeliverySkipedButCanEdit
        {
            get
            {
                if(IsPreOrder)
                    return false;
                
                return NextDeliverySkiped && !CustomerOrderIsLocked;
            }
        }

        /// <summary>
        /// Announces CanEditOrder and NextDeliverySkipedButCanEdit as well, because both read this
        /// flag.
        /// </summary>
        bool _nextDeliverySkiped = false;
        public bool NextDeliverySkiped
        {
            get => _nextDeliverySkiped;
            set
            {
                if (_nextDeliverySkiped == value)
                    return;
                
                _nextDeliverySkiped = value;
                OnPropertyChanged(nameof(CanEditOrder));
                RaisePropertyChanged(nameof(NextDeliverySkiped));
                RaisePropertyChanged(nameof(NextDeliverySkiped));
                RaisePropertyChanged(nameof(NextDeliverySkipedButCanEdit));
            }
        }

        protected readonly ICustomActionSheetService _customActionSheetService;
        protected readonly IPageDialogService _dialogService;

        /// <summary>
        /// Only the services used here are kept in fields; the others go to BaseConnectedVM, which
        /// supplies _navigationService, _analyticsService, _dataService, _crashesService and
        /// _userDialog.
        /// </summary>
        public BaseItemListingViewModel(
            IDataServices listingService,
            INavigationService navigationService,
            ICrashesService crashesService,
            IAnalyticsService analyticsService,
            IUserDialogs userDialog,
            ICustomActionSheetService customActionSheetService,
            IPageDialogService dialogService,
            IPopupNavigation popupNavigation)
            : base (listingService, navigationService, crashesService, analyticsService, userDialog, popupNavigation)
        {
            ListingSelectedCommand = new Command<Item>(async (Item item) => { await OnListingSelected(item); });
            ManageSkipCommand = new Command(async () => { await ManageSkips(); });
            
            _customActionSheetService = customActionSheetService;
            _dialogService = dialogService;
            // The lambda reads CarouselPosition when the command runs, not when it is built, so
            // the gallery opens on whichever image is showing at tap time.
            ShowGallery = new Command(() => { Gallery(CarouselPosition); });
            TappedAwayCommand = new Command(() => { TappedAway(); });
        }

        /// <summary>
        /// Ignores a null item. Otherwise it shows the loading state on the main thread and opens
        /// ItemDetailsPage with the item passed under the SelectedItem parameter key.
        /// </summary>
        protected virtual async Task OnListingSelected(Item item)
        {
            if (item == null)
                return;

            Device.BeginInvokeOnMainThread(() => { IsLoading = true; });

            // A related-product analytics event is sent only when the item records where it was
            // opened from.
            if (!string.IsNullOrWhiteSpace(item.NavFrom))
                _analyticsService.GA_RelatedProduct(item.Name, item.NavFrom);

            await _navigationService.NavigateAsync(nameof(ItemDetailsPage), new NavigationParameters
            {
                { ScreensNavigationParameters.SelectedItem, item  }
            });
        }

        public override async Task OnRefreshItemListing()
        {
            await base.OnRefreshItemListing();
        }

        /// <summary>
        /// Builds a photo list from the non-blank URLs in ImgUrl and opens a full-screen browser at
        /// index i. Blank entries are left out, so StartIndex counts positions in the filtered
        /// list. Nothing opens when no usable URL remains, and any exception is logged instead of
        /// thrown.
        /// </summary>
        public void Gallery(int i)
        {
            try
            {
                if (ImgUrl != null)
                {
                    List<Photo> li = new List<Photo>();
                    foreach (string m in ImgUrl)
                    {
                        if (!string.IsNullOrWhiteSpace(m))
                            li.Add(new Photo() { URL = m });
                    }

                    if (li.Count > 0)
                    {
                        PhotoBrowser photoBrowser = new PhotoBrowser()
                        {
                            Photos = li,
                            StartIndex = i
                        };

                        photoBrowser.Show();
                    }
                    else
                        li = null;
                }
            }
            catch (Exception ex)
            {
                _crashesService.LogError(ex, Settings.Username ?? string.Empty, nameof(BaseItemListingViewModel), nameof(Gallery));
            }
        }

        /// <summary>
        /// Broadcasts a "TappedAway" message with this view model as sender, then closes the
        /// quantity editor on every listed article.
        /// </summary>
        public virtual void TappedAway()
        {
            MessagingCenter.Send<object>(this, "TappedAway");
            if (Articles != null)
                foreach (var item in Articles)
                {
                    item.ShowEditQtyOption = false;
                }
        }

        /// <summary>
        /// Moves the user to the delivery-skips screen inside the More tab. It returns early if
        /// that tab is already showing it.
        /// </summary>
        public async Task NavigateToManageDeliverySkips()
        {
            // Reset back to the first tab
            var morePage = PrismApplicationBase.Current.MainPage.GetNavigationPage(PRINORATabs.MoreTab);
            if (morePage != null)
            {
                if (morePage.CurrentPage is Views.Account.ManageSkipsPage)
                    return;

                // The tab's root page view model is taken as MyPageViewModel, so its navigation
                // service pushes the new page onto the More tab's own stack rather than the
                // current page's.
                var basePageViewModel = morePage.Navigation?.NavigationStack?[0]?.BindingContext as MyPageViewModel;

                // Pops to the root without animation first; the continuation can run off the UI
                // thread, so the push is marshalled back with BeginInvokeOnMainThread.
                await morePage.Navigation?.PopToRootAsync(false).ContinueWith((t) =>
                {
                    Device.BeginInvokeOnMainThread(async () => await basePageViewModel?._navigationService?.NavigateAsync(nameof(Views.Account.ManageSkipsPage)));
                });
            }
        }

        /// <summary>
        /// Virtual so derived view models can change what the skip command does; by default it only
        /// navigates.
        /// </summary>
        protected virtual async Task ManageSkips()
        {
            await NavigateToManageDeliverySkips();
        }

        /// <summary>
        /// Returns at once while the item is busy, so an item with a change already under way does
        /// not get a second one. QtyInND is stored as a string, so it is converted before adding
        /// one; for example, "2" becomes 3. Convert.ToInt32 turns a null string into 0.
        /// </summary>
        public async Task IncrementItemQuantity(Item item)
        {
            if (item.IsBusy)
                return;

            Device.BeginInvokeOnMainThread(() => { item.IsBusy = true; });
            
            int qty = Convert.ToInt32(item.QtyInND) + 1;
            await ChangeItemQuantity(item, qty);
            
            Device.BeginInvokeOnMainThread(() => { item.IsBusy = false; });
        }

        /// <summary>
        /// Mirrors IncrementItemQuantity but subtracts one; for example, "2" becomes 1. The busy
        /// flag is cleared after ChangeItemQuantity returns.
        /// </summary>
        public async Task DecrementItemQuantity(Item item)
        {
            if (item.IsBusy)
                return;

            Device.BeginInvokeOnMainThread(() => { item.IsBusy = true; });

            int qty = Convert.ToInt32(item.QtyInND) - 1;
            await ChangeItemQuantity(item, qty);

            Device.BeginInvokeOnMainThread(() => { item.IsBusy = false; });
        }

        /// <summary>
        /// Sends the new absolute quantity for one item, not a delta, and updates the item's UI
        /// from the reply. Exceptions are caught here, so callers always get to clear IsBusy.
        /// </summary>
        async Task ChangeItemQuantity(Item item, int qty)
        {
            // Hides any earlier success banner before the request, so a stale message is not shown
            // while the call runs.
            Device.BeginInvokeOnMainThread(() => {item.ShowOperationSuccess = false;});

            #region Declarations
            ReturnItem<UpdateCartConfirmation> updateConfirmation = null;
            #endregion

            try
            {
                // Get Started
                if(CustomerStatus.Equals("Get Started-Delivery Zip Complete")
                    || CustomerStatus.Equals("Get Started-Delivery Address Complete")
                    || CustomerStatus.Equals("Get Started-Payment Info Complete"))
                {
                    item.Frequency = "EW";
                    var postForm = new Dictionary<string, string>
                    {
                        { "UpdateType", "Quick" },
                        { "Frequency", item.Frequency }
                    };
                    postForm.Add("ItemId", item.ItemId.ToString());
                    postForm.Add("Qty", qty.ToString());

                    updateConfirmation = await _dataService.UpdateCart_GS(Settings.NST, Settings.Token, postForm);
                }
                else
                {
                    item.Frequency = "NDOnly";
                    var postForm = new Dictionary<string, string>
                    {
                        { "UpdateType", "Quick" },
                        { "Frequency", item.Frequency }
                    };
                    postForm.Add("ItemId", item.ItemId.ToString());
                    postForm.Add("Qty", qty.ToString());

                    updateConfirmation = await _dataService.UpdateCart(Settings.NST, Settings.Token, postForm);
                }

                // The countdown is reset to 3 on every call, whatever the response status. If a
                // timer is already running, StartTimerForItem does not start another, so repeated
                // taps just extend the existing countdown.
                item.QuickAddTime = 3;
                StartTimerForItem(item);

                if(updateConfirmation?.StatusCode == 200)
                {
                    // Replaces the first confirmation entry's item data with the id and the
                    // quantity just sent, so the reply reflects what was requested.
                    updateConfirmation.Data[0].ItemData = new ItemDetails
                    {
                        ItemId = item.ItemId,
                        QtyInND = qty
                    };

                    // Only the cart page reloads its whole listing after a change; other listings
                    // update just the touched item below.
                    if (this is CartPageViewModel cartPage)
                        await cartPage.OnRefreshListing();

                    // QtyInND still holds the old value here, because the new one is written later
                    // on the main thread, so the difference is the change just made. For example,
                    // old "2" and qty 3 give +1, which is reported as add-to-cart; old "2" and qty
                    // 1 give -1, which is reported as remove-from-cart.
                    if(int.TryParse(item.QtyInND, out int qtyInND))
                    {
                        item.QtyAnalytics = qty - qtyInND;

                        await Task.Run(() =>
                        {
                            if(item.QtyAnalytics > 0)
                                _analyticsService.GA_AddToCart(item);
                            else
                                _analyticsService.GA_RemoveFromCart(item);
                        });
                    }

                    Device.BeginInvokeOnMainThread(() =>
                    {
                        // Uses the "sucessColor" resource when the new quantity is above zero and
                        // "failureColor" when it is zero or less. Both keys must exist in the
                        // application resources or the cast throws.
                        item.OperationSuccessBkg = qty > 0 ? (Color)Xamarin.Forms.Application.Current.Resources["sucessColor"] : (Color)Xamarin.Forms.Application.Current.Resources["failureColor"];
                        item.OperationSuccessText = updateConfirmation.Data[0].UpdateMsg;
                        item.QtyInND = qty.ToString();
                        item.ShowOperationSuccess = true;
                    });

                    // The cart badge takes the server's total quantity from the confirmation, not
                    // a local count.
                    PrismApplicationBase.Current.UpdateCartBadge(updateConfirmation.TotalQtyInND, Settings.IsGuest);
                }
                else if (updateConfirmation.StatusCode == 422)
                {
                    //some input in the request is invalid
                    Device.BeginInvokeOnMainThread(async () =>
                    {
                        // A 422 reply carries validation messages; each is put on its own line and
                        // all of them are shown in one alert.
                        string errormsg = string.Empty;
                        foreach (string ss in updateConfirmation.ErrorList)
                        {
                            errormsg = errormsg + ss + Environment.NewLine;
                        }
                        await _userDialog.AlertAsync(errormsg);
                    });
                }
                else
                {
                    //some other error
                    Device.BeginInvokeOnMainThread(async () =>
                    {
                        // For other status codes the error list may be null, so it is checked
                        // first, and an empty alert is shown when there are no messages.
                        string errormsg = string.Empty;
                        if (updateConfirmation.ErrorList != null)
                        {
                            foreach (string ss in updateConfirmation.ErrorList)
                            {
                                errormsg = errormsg + ss + Environment.NewLine;
                            }
                        }
                        await _userDialog.AlertAsync(errormsg);
                    });
                }
            }
            catch (NoConnectivityException nocon)
            {
                // Connectivity failures and cancelled tasks are only logged here, with no alert
                // and no UI reset.
                _crashesService.LogError(nocon, Settings.Username ?? string.Empty, nameof(BaseItemListingViewModel), nameof(ChangeItemQuantity));
            }
            catch (EmptyResultException emEx)
            {
                // An empty result shows a generic alert and then hides the item's editor and
                // banner on the main thread. The nested try logs any failure there instead of
                // letting it escape the UI callback.
                await Application.Current.MainPage.DisplayAlert("Error", "Unable to update your order at this time", "OK");
                Device.BeginInvokeOnMainThread(() =>
                {
                    try
                    {
                        item.ShowEditQtyOption = false;
                        item.ShowOperationSuccess = false;
                    }
                    catch (Exception e)
                    {
                        _crashesService.LogError(e, Settings.Username ?? string.Empty, nameof(BaseItemListingViewModel), nameof(StartTimerForItem));
                    }
                });
                _crashesService.LogError(emEx, Settings.Username ?? string.Empty, nameof(BaseItemListingViewModel), nameof(ChangeItemQuantity));
            }
            catch (TaskCanceledException taskEx)
            {
                _crashesService.LogError(taskEx, Settings.Username ?? string.Empty, nameof(BaseItemListingViewModel), nameof(ChangeItemQuantity));
            }
            catch (TimeoutRejectedException touEx)
            {
                // A Polly timeout asks the user to resubmit and resets the item's UI in the same
                // way as the empty-result case.
                await Application.Current.MainPage.DisplayAlert("Communication Error", "There was a communication error, request timed out, please try to submit again.", "OK");
                Device.BeginInvokeOnMainThread(() =>
                {
                    try
                    {
                        item.ShowEditQtyOption = false;
                        item.ShowOperationSuccess = false;
                    }
                    catch (Exception e)
                    {
                        _crashesService.LogError(e, Settings.Username ?? string.Empty, nameof(BaseItemListingViewModel), nameof(StartTimerForItem));
                    }
                });
                _crashesService.LogError(touEx, Settings.Username ?? string.Empty, nameof(BaseItemListingViewModel), nameof(ChangeItemQuantity));
            }
            catch (Exception ex)
            {
                // Any other exception is logged first and then resets the item's UI, without
                // showing an alert.
                _crashesService.LogError(ex, Settings.Username ?? string.Empty, nameof(BaseItemListingViewModel), nameof(ChangeItemQuantity));
                Device.BeginInvokeOnMainThread(() =>
                {
                    try
                    {
                        item.ShowEditQtyOption = false;
                        item.ShowOperationSuccess = false;
                    }
                    catch (Exception e)
                    {
                        _crashesService.LogError(e, Settings.Username ?? string.Empty, nameof(BaseItemListingViewModel), nameof(StartTimerForItem));
                    }
                });
            }
        }

        /// <summary>
        /// Runs a one-second UI timer that counts QuickAddTime down and, once it is zero, hides the
        /// item's edit and success UI. The lock and the StartQuickAddTimer flag let only one timer
        /// start per item at a time, and a new one starts only while the flag is true. From 3,
        /// ticks at 1, 2 and 3 seconds leave 2, 1 and 0, and the tick at 4 seconds hides the UI.
        /// </summary>
        public void StartTimerForItem(Item item)
        {
            lock (item)
            {
                if (item.StartQuickAddTimer)
                {
                    item.StartQuickAddTimer = false;
                    Device.StartTimer(TimeSpan.FromSeconds(1), () =>
                    {
                        if (item.QuickAddTime == 0)
                        {
                            // Sets the flag back before stopping and resets the countdown to 3, so
                            // the next quantity change can start a fresh timer; returning false
                            // stops Device.StartTimer.
                            item.StartQuickAddTimer = true;
                            Device.BeginInvokeOnMainThread(() =>
                            {
                                try
                                {
                                    item.ShowEditQtyOption = false;
                                    item.ShowOperationSuccess = false;
                                }
                                catch (Exception e)
                                {
                                    _crashesService.LogError(e, Settings.Username ?? string.Empty, nameof(BaseItemListingViewModel), nameof(StartTimerForItem));
                                }
                            });
                            item.QuickAddTime = 3;
                            return false;
                        }
                        else
                        {
                            item.QuickAddTime--;
                        }

                        return true;
                    });
                }
            }
        }

        /// <summary>
        /// Removes anything between angle brackets using a non-greedy match, so each tag is removed
        /// on its own; "&lt;b&gt;Hi&lt;/b&gt; there" becomes "Hi there". Null, empty or whitespace
        /// input gives an empty string.
        /// </summary>
        public static string StripHTML(string input)
        {
            if (!string.IsNullOrWhiteSpace(input))
                return Regex.Replace(input, "<.*?>", string.Empty);

            return string.Empty;
        }
    }
}
