/*
 * Backs the screen shown after a cart update. OnNavigatingTo copies the UpdateCartConfirmation
 * navigation parameter into bindable properties, then OnRefreshListing loads cross-sell items for
 * the updated item into Articles. The GoToCart command resets the cart tab and asks its cart page
 * to scroll. The ContinueShopping command, and the tab becoming active again while Navigated is
 * set, both run CloseView, which walks the current tab's navigation stack to refresh an earlier
 * listing page and go back to it. Navigated is shared by the navigation callbacks, GoToCartTab and
 * RaiseIsActiveChangedAsync, and each async path sets IsRefreshingListing on the main thread
 * before and after its work.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Input;
using Acr.UserDialogs;
using Prism;
using Prism.Navigation;
using Prism.Services;
using Rg.Plugins.Popup.Contracts;
using EldeVia.Exceptions;
using EldeVia.Extensions;
using EldeVia.Models;
using EldeVia.Services.Analytics;
using EldeVia.Services.Api;
using EldeVia.Services.Crashes;
using EldeVia.Services.Dialogs;
using EldeVia.Views;
using EldeVia.Views.Cart;
using EldeVia.Views.ConfirmationPage;
using Xamarin.Forms;

namespace EldeVia.ViewModels
{
    /// <summary>
    /// Implementing IActiveAware exposes IsActive and IsActiveChanged, so whatever host sets
    /// IsActive can make this page close itself when it becomes active again.
    /// </summary>
    public class ConfirmationPageViewModel : BaseItemListingViewModel, IActiveAware
    {
        /* 
        *    Properties 
        */
        //xaml bindable commands
        ICommand goToCart;
        /// <summary>
        /// Both commands are assigned once in the constructor, and the setter raises a change only
        /// when a different instance is assigned.
        /// </summary>
        public ICommand GoToCart
        {
            get { return goToCart; }
            set
            {
                if (object.Equals(goToCart, value))
                    return;
                goToCart = value;
                OnPropertyChanged(nameof(GoToCart));
            }
        }

        ICommand continueShopping;
        public ICommand ContinueShopping
        {
            get { return continueShopping; }
            set
            {
                if (object.Equals(continueShopping, value))
                    return;
                continueShopping = value;
                OnPropertyChanged(nameof(ContinueShopping));
            }
        }

        /// <summary>
        /// Holds the confirmation payload received through navigation, and OnNavigatingTo derives
        /// Item, ConfirmationMsg, AutomationText, StitchIsVisible and the customer flags from it.
        /// </summary>
        UpdateCartConfirmation ucc;
        public UpdateCartConfirmation Ucc
        {
            get => ucc;
            set
            {
                if (object.Equals(ucc, value))
                    return;
                ucc = value;
                OnPropertyChanged(nameof(Ucc));
            }
        }

        ItemDetails item;
        public ItemDetails Item
        {
            get => item;
            set
            {
                if (object.Equals(item, value))
                    return;
                item = value;
                OnPropertyChanged(nameof(Item));
            }
        }

        /// <summary>
        /// Starts true, so the busy state shows from construction until OnNavigatedTo,
        /// OnRefreshListing or one of the navigation methods clears it.
        /// </summary>
        bool isRefreshingListing = true;
        public bool IsRefreshingListing
        {
            get => isRefreshingListing;
            set
            {
                if (isRefreshingListing == value)
                    return;
                isRefreshingListing = value;
                OnPropertyChanged(nameof(IsRefreshingListing));
            }
        }

        string confirmationMsg;
        public string ConfirmationMsg
        {
            get => confirmationMsg;
            set
            {
                // The comparison is ordinal, so a message that differs only in letter case still
                // counts as new and raises a notification.
                if (string.Equals(confirmationMsg, value, StringComparison.Ordinal))
                    return;
                confirmationMsg = value;
                OnPropertyChanged(nameof(ConfirmationMsg));
            }
        }
        
        /// <summary>
        /// True only when the item has a non-empty ImgStitchUrl, as set in OnNavigatingTo.
        /// </summary>
        bool stitchIsVisible;
        public bool StitchIsVisible
        {
            get => stitchIsVisible;
            set
            {
                if (stitchIsVisible == value)
                    return;
                stitchIsVisible = value;
                OnPropertyChanged(nameof(StitchIsVisible));
            }
        }

        /// <summary>
        /// Set true when the cross-sell request returns at least one item and false when it returns
        /// an empty list; a null list leaves it unchanged.
        /// </summary>
        bool showRelatedContent;
        public bool ShowRelatedContent
        {
            get => showRelatedContent;
            set
            {
                if (showRelatedContent == value)
                    return;
                showRelatedContent = value;
                OnPropertyChanged(nameof(ShowRelatedContent));
            }
        }
        
        /// <summary>
        /// Built in OnNavigatingTo by joining name, message and quantity label with " . ", for
        /// example "Apples . Added to cart . 2 lbs".
        /// </summary>
        string automationText;
        public string AutomationText
        {
            get => automationText;
            set
            {
                if (string.Equals(automationText, value, StringComparison.Ordinal))
                    return;
                automationText = value;
                OnPropertyChanged(nameof(AutomationText));
            }
        }
        
         // Navigation awareness
        public event EventHandler IsActiveChanged;
        bool _isActive;
        /// <summary>
        /// The value is stored only when it changes, and SetProperty then runs the callback, so
        /// RaiseIsActiveChangedAsync sees the new value.
        /// </summary>
        public bool IsActive
        {
            get { return _isActive; }
            set
            {
                if (_isActive != value)
                { 
                     SetProperty(ref _isActive, value, async () => await RaiseIsActiveChangedAsync()); 
                 }
            }
        }
        /// <summary>
        /// Notifies IsActiveChanged listeners first, then closes the confirmation screen if the
        /// page has just become active while Navigated is still set.
        /// </summary>
        protected virtual async Task RaiseIsActiveChangedAsync()
        {
            IsActiveChanged?.Invoke(this, EventArgs.Empty);
            if (IsActive && Navigated) await CloseView();
        }
        /// <summary>
        /// Set by OnNavigatedTo and GoToCartTab and cleared by OnNavigatedFrom, so returning to
        /// this page after either of the first two makes it close itself.
        /// </summary>
        bool Navigated;
        /* 
         * Constructor
         */
        public ConfirmationPageViewModel(IDataServices dataService,
                                         INavigationService navigationService,
                                         ICrashesService crashesService,
                                         IAnalyticsService analyticsService,
                                         IUserDialogs userDialog,
                                         ICustomActionSheetService customActionSheetService,
                                         IPageDialogService dialogService,
                                         IPopupNavigation popupNavigation) : base(dataService,
                                                                                  navigationService,
                                                                                  crashesService,
                                                                                  analyticsService,
                                                                                  userDialog,
                                                                                  customActionSheetService,
                                                                                  dialogService,
                                                                                  popupNavigation) {
            //go to cart command
            GoToCart = new Command(async()=>{
                // GoToCartTab sets Navigated before switching tabs, so coming back to this tab
                // later triggers CloseView.
                await GoToCartTab();
            });

            //continue shopping command
            ContinueShopping = new Command(async () =>
            {
                // The same path that IsActive uses when the page becomes active while Navigated is
                // set.
                await CloseView();
            });
        }//contructor

        /* 
         * Methods
         */
        /**
        * CloseView method
        * Navigate to previous page
        **/
        async Task CloseView()
        {
            // Chooses where to return by reading the current tab's stack, e.g. [HomePage,
            // ItemDetailsPage, ConfirmationPage] gives count 3, index 1 is the details page, which
            // is removed, and index 0 (HomePageViewmodel) is refreshed before going back. Any
            // shape other than a details page with a known listing below it goes back to root.
            try
            {
                // The busy state is raised on the main thread before any navigation, so the view
                // shows it while pages are removed and refreshed.
                Device.BeginInvokeOnMainThread(() =>
                {
                    IsRefreshingListing = true;
                });
                //fire analytics
                var NavPage = Prism.PrismApplicationBase.Current?.MainPage?.GetNavigationPage(PRINORATabs.CurrentTab);
                // When no navigation page is found for the current tab, no navigation happens and
                // only the busy state is reset at the end.
                if (NavPage != null)
                {
                    AnalyticsExtensions.GA_ContinueShopping(_analyticsService);
                    // A tab rooted at the cart page skips the stack inspection and always returns
                    // to its root.
                    if (NavPage.RootPage is CartPage)
                        await _navigationService.GoBackToRootAsync();
                    else
                    {
                        var confirmationPage = NavPage.CurrentPage as ConfirmationPage;
                        if (confirmationPage?.Navigation?.NavigationStack != null)
                        {
                            // The variable first holds the stack count and is then turned into an
                            // index.
                            var previousPage = confirmationPage.Navigation.NavigationStack.Count;
                            if (previousPage > 1)
                            {
                                // Count minus two is the index of the page directly below this
                                // confirmation page.
                                previousPage -= 2;
                                if (previousPage > -1)
                                {
                                    var itemDetails = confirmationPage.Navigation.NavigationStack[previousPage] as ItemDetailsPage;
                                    if (itemDetails != null)
                                    {
                                        // Removing the details page makes the later GoBackAsync
                                        // land on the page beneath it. That page's index is lower,
                                        // so removal does not shift it.
                                        confirmationPage.Navigation.RemovePage(itemDetails);
                                        if (previousPage > 0)
                                        {
                                            previousPage--;

                                            if (confirmationPage.Navigation.NavigationStack[previousPage].BindingContext is ItemDetailsPageViewModel itemsDetailsPage)
                                            {
                                                // A previous item details page is refreshed and
                                                // scrolled to its related products before going
                                                // back.
                                                await itemsDetailsPage.OnRefreshItemListing();

                                                if (confirmationPage.Navigation.NavigationStack[previousPage] is ItemDetailsPage PreviousItemDetails)
                                                    PreviousItemDetails.ScrollToRelatedProducts();
                                                //go back to previous page
                                                await _navigationService.GoBackAsync();
                                                // Returning here skips the busy-state reset at the
                                                // end of the method, and OnNavigatedFrom clears it
                                                // once this page is left.
                                                return;
                                            }
                                            else if (confirmationPage.Navigation.NavigationStack[previousPage].BindingContext is CategoryItemListingViewModel categoryItemListingPage)
                                            {//refresh previous page
                                                await categoryItemListingPage.OnRefreshItemListing();
                                                //go back to previous page
                                                await _navigationService.GoBackAsync();
                                                return;
                                            }
                                            else if (confirmationPage.Navigation.NavigationStack[previousPage].BindingContext is HomePageViewmodel homePage)
                                            {//refresh previous page
                                                await homePage.OnRefreshItemListing();
                                                //go back to previous page
                                                await _navigationService.GoBackAsync();
                                                return;
                                            }
                                            else await _navigationService.GoBackToRootAsync();
                                        }
                                        else await _navigationService.GoBackToRootAsync();
                                    }
                                    else await _navigationService.GoBackToRootAsync();
                                }
                                else await _navigationService.GoBackToRootAsync();
                            }
                            else await _navigationService.GoBackToRootAsync();

                        }
                        else await _navigationService.GoBackToRootAsync();
                    }

                }//navpage
            }
            catch (System.Exception)
            {
                // Any exception during navigation falls back to a plain GoBackAsync carrying
                // "fromLogin" = true.
                await _navigationService.GoBackAsync(new NavigationParameters { { "fromLogin", true } }); //go to previous page
            }
            // Queued on the main thread after every non-returning path, including the catch.
            Device.BeginInvokeOnMainThread(() => { IsRefreshingListing = false; });
        }

        /// <summary>
        /// Resets the cart tab to its root page and asks that page to scroll. The current page is
        /// not popped here; it closes itself later through IsActive.
        /// </summary>
        async Task GoToCartTab()
        {
            Navigated = true;
            try
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    IsRefreshingListing = true;
                });
                //Update Cart tab
                var CartNavPage = Prism.PrismApplicationBase.Current?.MainPage?.GetNavigationPage(PRINORATabs.CartTab);
                if (CartNavPage != null) { 
                    AnalyticsExtensions.GA_ReviewOrder(_analyticsService);
                    // Pops without animation so the cart tab shows its root page immediately.
                    await CartNavPage.Navigation.PopToRootAsync(false);
                    if (CartNavPage?.CurrentPage?.Navigation?.NavigationStack != null
                        && CartNavPage.CurrentPage.Navigation.NavigationStack.Count > 0)
                    {
                        // Only a CartPage at stack index 0 receives the "Scroll" message, with
                        // itself as sender, and subscribers of that message decide what scrolling
                        // happens.
                        if (CartNavPage.CurrentPage.Navigation.NavigationStack[0] is CartPage currentTab)
                            MessagingCenter.Send<object>(currentTab, "Scroll");
                    }
                }
            }
            catch (System.Exception)
            {
                await _navigationService.GoBackAsync(new NavigationParameters { { "fromLogin", true } }); //go to previous page
            }
            Device.BeginInvokeOnMainThread(() => { IsRefreshingListing = false; });
        }

        /// <summary>
        /// Clears both flags in one main-thread call, so a later activation of this page no longer
        /// triggers CloseView.
        /// </summary>
        public override void OnNavigatedFrom(INavigationParameters parameters)
        {
            //When we're leaving this page we wont be active anymore
            Device.BeginInvokeOnMainThread(() => { IsRefreshingListing = Navigated = false; });
        }

        public override void OnNavigatedTo(INavigationParameters parameters)
        {
            // The busy state is cleared on arrival only when Navigated was not already set.
            if (!Navigated)
                Device.BeginInvokeOnMainThread(() => { IsRefreshingListing = false; });
            Navigated = true;
        }//OnNavigatedTo

        //called before OnNavigatedTo
        public async override void OnNavigatingTo(INavigationParameters parameters)
        {
            // A "ToItemListing" parameter means this page is only passed through: after a 100 ms
            // delay on the main thread it goes back and forwards the same parameters, and no
            // confirmation data is read.
            if (parameters.TryGetValue<bool>("ToItemListing", out bool ToItemListing))
            {
                Device.BeginInvokeOnMainThread(async () =>
                {
                    await Task.Delay(100);
                    await _navigationService.GoBackAsync(parameters);
                });
                return;
            }

            // Without the confirmation parameter, or with a null value, the view keeps its earlier
            // state and no cross-sell request is made.
            if (parameters.TryGetValue<UpdateCartConfirmation>(ScreensNavigationParameters.Confirmation, out UpdateCartConfirmation updateCartConfirmation))
            {
                Ucc = updateCartConfirmation;

                if (Ucc != null)
                {
                    Item = Ucc.ItemData;
                    ConfirmationMsg = Ucc.UpdateMsg;
                    AutomationText = $"{Item.Name} . {ConfirmationMsg} . {Item.QtyLbl}";

                    // Visibility follows only whether the stitch image URL is null or empty.
                    if (string.IsNullOrEmpty(Item.ImgStitchUrl))
                    {
                        StitchIsVisible = false;
                    }
                    else
                    {
                        StitchIsVisible = true;
                    }

                    // Images are appended to ImgUrl without clearing it first, so any URLs already
                    // in the list stay.
                    foreach (var item in Item.Img)
                    {
                        ImgUrl.Add(item);
                    }

                    // Customer status and the skipped-delivery flag come from the payload first;
                    // OnRefreshListing may overwrite NextDeliverySkiped with the server value.
                    CustomerStatus = Ucc.CustomerStatus;
                    NextDeliverySkiped = Ucc.NDIsSkipped;

                    await OnRefreshListing();
                }

            }
        }//on navigatingto

        /// <summary>
        /// Empty override, so regaining the connection does not reload the cross-sell list on this
        /// page.
        /// </summary>
        protected override void OnInternetConnectionBack(bool refresh)
        {
        }

        /// <summary>
        /// Requests the "CrossSellUpdateCart" list for the current item and applies the first
        /// result set to the bindable listing and the cart state.
        /// </summary>
        async Task OnRefreshListing()
        {
            try
            {
                //if there is no connection stop
                if (IsDisconnected()) return;

                Device.BeginInvokeOnMainThread(() => { IsRefreshingListing = true; });

                // Relies on Item having been set by OnNavigatingTo; a null Item throws here and is
                // caught by the general handler below.
                var cartSearch = new RequestItems
                {
                    ListType = "CrossSellUpdateCart",
                    ListId = Item.ItemId
                };

                #region Service call
                // The request uses the stored NST and Token settings along with the list request.
                var crosssell = await _dataService.GetItems(Settings.NST, Settings.Token, cartSearch);
                if (Prism.PrismApplicationBase.Current.DataIsNotNull(crosssell))
                {
                    // Only a 200 status updates the listing and cart state; any other status falls
                    // through to the busy-state reset.
                    if (crosssell.StatusCode == 200)
                    {
                        // Only the first element of Data is read.
                        if (crosssell.Data[0].Items != null) { 
                            if (crosssell.Data[0].Items.Count > 0)
                            {
                                foreach (var item in crosssell.Data[0].Items)
                                {
                                    // Quick add is disabled on every item when the response says
                                    // the next delivery is skipped.
                                    item.ShowQuickAddEnabled = !crosssell.NDIsSkipped;
                                    // Items reuse the base listing's selection command and are
                                    // tagged with their source list.
                                    item.ItemSelectedCommand = ListingSelectedCommand;
                                    item.NavFrom = "CrossSellUpdateCart";
                                }
                                Articles = crosssell.Data[0].Items;
                                ShowRelatedContent = true;
                            }
                            else ShowRelatedContent = false;
                        }
                        // These fields are applied on any 200 response, even when the item list is
                        // null.
                        NextDeliverySkiped = crosssell.NDIsSkipped;
                        CustomerOrderIsLocked = crosssell.CustomerOrderIsLocked;
                        CustomerOrderLockedMsg = crosssell.CustomerOrderLockedMsg;

                        //update cart badge
                        Prism.PrismApplicationBase.Current.UpdateCartBadge(crosssell.TotalQtyInND, Settings.IsGuest);
                    }
                }
                else return; //IMPORTANT: this handles if the response is not valid, to make sure it doesnt reset the refreshing state below
                #endregion
            }
            catch (NoConnectivityException ex)
            {
                // None of the handlers rethrow, so after logging the busy state is still reset
                // below.
                _crashesService.LogError(ex, Settings.Username ?? string.Empty, "ConfirmOrderPageViewModel", "OnRefreshListing");
            }
            catch (EmptyResultException ex)
            {
                _crashesService.LogError(ex, Settings.Username ?? string.Empty, "ConfirmOrderPageViewModel", "OnRefreshListing");
            }
            catch (System.Exception ex)
            {
                _crashesService.LogError(ex, Settings.Username ?? string.Empty, "ConfirmOrderPageViewModel", "OnRefreshListing");
            }
            // Reached after success, non-200 responses and caught exceptions, but not after the
            // early returns above.
            Device.BeginInvokeOnMainThread(() => { IsRefreshingListing = false; });
        }
    }//class
}
