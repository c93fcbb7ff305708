/*
 * Runs a cart tab: it loads the customer's cart and a cross-sell item list from the data service,
 * exposes totals, titles and flags for binding, and sends quantity, frequency, coupon and checkout
 * changes back. Activation (IsActive) and navigation callbacks start OnRefreshListing, which asks
 * CheckStatus for the customer status and uses it to choose between the _GS and regular cart
 * endpoints. Item edits go through OnChangeQtyAsync or OnModelSelected into UpdateCart, which
 * posts the change and reloads through OnRefreshItems. Response is the shared state that later
 * updates, colouring, checkout analytics and the cross-sell pass all read.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using EldeVia.Extensions;
using Xamarin.Forms;
using Rg.Plugins.Popup.Contracts;
using Prism;
using Prism.Navigation;
using Prism.Services;
using EldeVia.Services.Analytics;
using EldeVia.Services.Api;
using EldeVia.Services.Crashes;
using EldeVia.Services.Dialogs;
using EldeVia.Models;
using Prism.Plugin.Popups;
using Acr.UserDialogs;
using static EldeVia.ViewModels.ManageSkipsPageViewModel;
using EldeVia.Exceptions;
using System.Threading.Tasks;
using Polly.Timeout;
using EldeVia.Views.TormeLio;

namespace EldeVia.ViewModels
{
    /// <summary>
    /// Implements Prism's IActiveAware so a tabbed host can toggle IsActive; the class hides the
    /// base IsActive and IsActiveChanged with its own versions declared below.
    /// </summary>
    public class CartPageViewModel : BaseItemListingViewModel, IActiveAware
    {
        #region -- Public properties --

        private string _cartTitle;
        public string CartTitle
        {
            get => _cartTitle;
            set
            {
                if (!string.Equals(_cartTitle, value, StringComparison.Ordinal))
                {
                    _cartTitle = value;
                    OnPropertyChanged(nameof(CartTitle));
                }
            }
        }

        /// <summary>
        /// Holds the response's NDTitle as a new line followed by the upper-cased title in
        /// parentheses, or an empty string when the response has none; for example a title "week a"
        /// becomes "(WEEK A)" on its own line.
        /// </summary>
        private string _NDTitle;
        public string NDTitle
        {
            get => _NDTitle;
            set
            {
                if (!string.Equals(_NDTitle, value, StringComparison.Ordinal))
                {
                    _NDTitle = value;
                    OnPropertyChanged(nameof(NDTitle));
                }
            }
        }

        /// <summary>
        /// Set from the response's DeliveryFeeMsg on each successful refresh, so it can become null
        /// when the response carries none.
        /// </summary>
        private string _deliveryFeeMsg = string.Empty;
        public string DeliveryFeeMsg
        {
            get => _deliveryFeeMsg;
            set
            {
                if (!string.Equals(_deliveryFeeMsg, value, StringComparison.Ordinal))
                {
                    _deliveryFeeMsg = value;
                    OnPropertyChanged(nameof(DeliveryFeeMsg));
                }
            }
        }

        /// <summary>
        /// SubTotal, ShippingTotal and OrderTotal hold display strings already formatted by the
        /// server; OnRefreshListing writes the literal "--Nul--" when a value comes back blank.
        /// </summary>
        private string _subTotal;
        public string SubTotal
        {
            get => _subTotal;
            set
            {
                if (!string.Equals(_subTotal, value, StringComparison.Ordinal))
                {
                    _subTotal = value;
                    OnPropertyChanged(nameof(SubTotal));
                }
            }
        }

        private string _shippingTotal;
        public string ShippingTotal
        {
            get => _shippingTotal;
            set
            {
                if (!string.Equals(_shippingTotal, value, StringComparison.Ordinal))
                {
                    _shippingTotal = value;
                    OnPropertyChanged(nameof(ShippingTotal));
                }
            }
        }

        private string _orderTotal;
        public string OrderTotal
        {
            get => _orderTotal;
            set
            {
                if (!string.Equals(_orderTotal, value, StringComparison.Ordinal))
                {
                    _orderTotal = value;
                    OnPropertyChanged(nameof(OrderTotal));
                }
            }
        }

        /// <summary>
        /// Filled from the response's NDMessage, falling back to an empty string, on each
        /// successful refresh.
        /// </summary>
        private string _cartIsEmptyMsg = string.Empty;
        public string CartIsEmptyMsg
        {
            get => _cartIsEmptyMsg;
            set
            {
                if (!string.Equals(_cartIsEmptyMsg, value, StringComparison.Ordinal))
                {
                    _cartIsEmptyMsg = value;
                    OnPropertyChanged(nameof(CartIsEmptyMsg));
                }
            }
        }

        /// <summary>
        /// Outside the get-started statuses this is true only when TotalQtyInND parses to a number
        /// above zero; within them it tracks whether NextDelivery is non-null.
        /// </summary>
        private bool _cartIsNotEmpty = false;
        public bool CartIsNotEmpty
        {
            get => _cartIsNotEmpty;
            set
            {
                if (_cartIsNotEmpty != value)
                {
                    _cartIsNotEmpty = value;
                    OnPropertyChanged(nameof(CartIsNotEmpty));
                }
            }
        }

        /// <summary>
        /// HasInternetAndIsNotGuest and HasInternetAndIsGuest are kept exclusive: refreshes and
        /// connection callbacks set one true and the other false, and both go false when the
        /// connection is lost.
        /// </summary>
        private bool _hasInternetAndIsNotGuest = false;
        public bool HasInternetAndIsNotGuest
        {
            get => _hasInternetAndIsNotGuest;
            set
            {
                if (_hasInternetAndIsNotGuest != value)
                {
                    _hasInternetAndIsNotGuest = value;
                    OnPropertyChanged(nameof(HasInternetAndIsNotGuest));
                }
            }
        }

        private bool _hasInternetAndIsGuest = false;
        public bool HasInternetAndIsGuest
        {
            get => _hasInternetAndIsGuest;
            set
            {
                if (_hasInternetAndIsGuest != value)
                {
                    _hasInternetAndIsGuest = value;
                    OnPropertyChanged(nameof(HasInternetAndIsGuest));
                }
            }
        }

        /// <summary>
        /// Only the get-started branch of OnRefreshListing changes this; the constructor starts it
        /// false.
        /// </summary>
        private bool _showCheckoutBtn = false;
        public bool ShowCheckoutBtn
        {
            get => _showCheckoutBtn;
            set
            {
                if (_showCheckoutBtn != value)
                {
                    _showCheckoutBtn = value;
                    OnPropertyChanged(nameof(ShowCheckoutBtn));
                }
            }
        }

        /// <summary>
        /// True for regular customers and false during the get-started statuses, as set by
        /// OnRefreshListing.
        /// </summary>
        private bool _showStandingOrder = false;
        public bool ShowStandingOrder
        {
            get => _showStandingOrder;
            set
            {
                if (_showStandingOrder != value)
                {
                    _showStandingOrder = value;
                    OnPropertyChanged(nameof(ShowStandingOrder));
                }
            }
        }

        /// <summary>
        /// Turned true at the end of every OnRefreshListing that gets past the connectivity check,
        /// whether the request succeeded or threw.
        /// </summary>
        private bool _loaded = false;
        public bool Loaded
        {
            get => _loaded;
            set
            {
                if (_loaded != value)
                {
                    _loaded = value;
                    OnPropertyChanged(nameof(Loaded));
                }
            }
        }

        /// <summary>
        /// Raised by UpdateBkColor before each cart update and consumed by OnRefreshItems, which
        /// then waits a second and reloads both listings instead of taking the plain refresh path.
        /// </summary>
        bool _changeBkColor = false;
        public bool ChangeBkColor
        {
            get => _changeBkColor;
            set
            {
                if (_changeBkColor != value)
                {
                    _changeBkColor = value;
                    OnPropertyChanged(nameof(ChangeBkColor));
                }

            }
        }

        /// <summary>
        /// True only when the cross-sell list, fresh or previously loaded, has at least one item.
        /// </summary>
        bool _interestedTitleVisible = false;
        public bool InterestedTitleVisible
        {
            get => _interestedTitleVisible;
            set
            {
                if (_interestedTitleVisible != value)
                {
                    _interestedTitleVisible = value;
                    OnPropertyChanged(nameof(InterestedTitleVisible));
                }
            }
        }

        bool _showCouponError;
        public bool ShowCouponError
        {
            get => _showCouponError;
            set
            {
                if (_showCouponError != value)
                {
                    _showCouponError = value;
                    OnPropertyChanged(nameof(ShowCouponError));
                }
            }
        }

        /// <summary>
        /// Opened to show coupon errors and closed after a successful apply or whenever the tab's
        /// active state changes for a signed-in user.
        /// </summary>
        private bool _couponEntryExpanded = false;
        public bool CuponEntryExpanded
        {
            get => _couponEntryExpanded;
            set
            {
                if (_couponEntryExpanded != value)
                {
                    _couponEntryExpanded = value;
                    OnPropertyChanged(nameof(CuponEntryExpanded));
                }
            }
        }

        bool _couponIsBusy;
        public bool CouponIsBusy
        {
            get => _couponIsBusy;
            set
            {
                if (_couponIsBusy != value)
                {
                    _couponIsBusy = value;
                    OnPropertyChanged(nameof(CouponIsBusy));
                }
            }
        }

        /// <summary>
        /// Serves as both the apply button state and a re-entry guard: ApplyCouponAction returns
        /// early for "Create" while it is false, and only the CouponCode setter turns it back on.
        /// </summary>
        bool _cpnBtnIsEnabled;
        public bool CpnBtnIsEnabled
        {
            get => _cpnBtnIsEnabled;
            set
            {
                if (_cpnBtnIsEnabled != value)
                {
                    _cpnBtnIsEnabled = value;
                    OnPropertyChanged(nameof(CpnBtnIsEnabled));
                }
            }
        }

        /// <summary>
        /// Gate for the delete-coupon action, backed by _enableDeleteCoupon and starting true;
        /// ApplyCouponAction clears it while a delete runs and sets it back once a status code
        /// returns or an exception is caught.
        /// </summary>
        bool _enableDeleteCoupon = true;
        public bool _deleteCoupon
        {
            get => _enableDeleteCoupon;
            set
            {
                if (_enableDeleteCoupon != value)
                {
                    _enableDeleteCoupon = value;
                    OnPropertyChanged(nameof(_deleteCoupon));
                }
            }
        }

        private string _couponErrorText;
        public string CouponErrorText
        {
            get => _couponErrorText;
            set
            {
                if (!string.Equals(_couponErrorText, value, StringComparison.Ordinal))
                {
                    _couponErrorText = value;
                    OnPropertyChanged(nameof(CouponErrorText));
                }
            }
        }

        string _couponCode;
        public string CouponCode
        {
            get => _couponCode;
            set
            {
                // Blank or whitespace input is stored as an empty string and disables the apply
                // button; any other text is stored as typed and enables it. Example: "  " becomes
                // "" with CpnBtnIsEnabled false, while "SAVE5" is kept with CpnBtnIsEnabled true.
                if (string.Equals(_couponCode, value, StringComparison.Ordinal))
                    return;
                else if (string.IsNullOrWhiteSpace(value))
                {
                    _couponCode = string.Empty;
                    OnPropertyChanged(nameof(CouponCode));
                    CpnBtnIsEnabled = false;
                }
                else
                {
                    _couponCode = value;
                    OnPropertyChanged(nameof(CouponCode));
                    CpnBtnIsEnabled = true;
                }
            }
        }

        /// <summary>
        /// Summary text built by GetAutomationText after each successful refresh and cleared when
        /// UpdateCart starts a request.
        /// </summary>
        private string _automationNDTotalText;
        public string AutomationNDTotalText
        {
            get => _automationNDTotalText;
            set
            {
                if (!string.Equals(_automationNDTotalText, value, StringComparison.Ordinal))
                {
                    _automationNDTotalText = value;
                    OnPropertyChanged(nameof(AutomationNDTotalText));
                }
            }
        }

        Color _backgroundColor;
        public Color BackgroundColor
        {
            get => _backgroundColor;
            set
            {
                if (_backgroundColor != value)
                {
                    _backgroundColor = value;
                    OnPropertyChanged(nameof(BackgroundColor));
                }
            }
        }

        /// <summary>
        /// Uses the "primeColor" resource while the get-started cart has no next-delivery list, and
        /// black when it has one.
        /// </summary>
        Color _continueShopingColor;
        public Color ContinueShopingColor
        {
            get => _continueShopingColor;
            set
            {
                if (_continueShopingColor != value)
                {
                    _continueShopingColor = value;
                    OnPropertyChanged(nameof(ContinueShopingColor));
                }
            }
        }

        private CartItems _cartItem;
        public CartItems CartItem
        {
            get => _cartItem;
            set
            {
                if (Equals(_cartItem, value))
                {
                    return;
                }

                _cartItem = value;
                OnPropertyChanged(nameof(CartItem));
            }
        }

        private List<DeliverySkipModel> _deliveriesSkip = new List<DeliverySkipModel>();
        public List<DeliverySkipModel> DeliveriesSkip
        {
            get => _deliveriesSkip;
            set
            {
                if (Equals(DeliveriesSkip, value))
                {
                    return;
                }

                _deliveriesSkip = value;
                OnPropertyChanged(nameof(DeliveriesSkip));
            }
        }

        /// <summary>
        /// The last cart response. UpdateCart, DisableItems, UpdateBkColor, SelectWeek, Checkout
        /// and the cross-sell pass all read it, so they depend on OnRefreshListing having loaded it
        /// first.
        /// </summary>
        private ReturnItem<CartItems> _response;
        public ReturnItem<CartItems> Response
        {
            get => _response;
            set
            {
                if (Equals(Response, value))
                {
                    return;
                }

                _response = value;
                OnPropertyChanged(nameof(Response));
            }
        }

        /// <summary>
        /// Result of the last UpdateCart request; its StatusCode decides between analytics on 200,
        /// an error alert on 422 and the same alert for any other code.
        /// </summary>
        private ReturnItem<UpdateCartConfirmation> _confirmation;
        public ReturnItem<UpdateCartConfirmation> Confirmation
        {
            get => _confirmation;
            set
            {
                if (Equals(Confirmation, value))
                {
                    return;
                }

                _confirmation = value;
                OnPropertyChanged(nameof(Confirmation));
            }
        }

        private string _nextDeliveryDate;
        public string NextDeliveryDate
        {
            get => _nextDeliveryDate;
            set
            {
                if (!string.Equals(_nextDeliveryDate, value, StringComparison.Ordinal))
                {
                    _nextDeliveryDate = value;
                    OnPropertyChanged(nameof(NextDeliveryDate));
                }
            }
        }

        private ICommand _refreshListingCommand;
        public ICommand RefreshListingCommand
        {
            get => _refreshListingCommand;
            set
            {
                if (Equals(_refreshListingCommand, value))
                {
                    return;
                }

                _refreshListingCommand = value;
                OnPropertyChanged(nameof(RefreshListingCommand));
            }
        }

        private ICommand _continueShoppingCommand;
        public ICommand ContinueShoppingCommand
        {
            get => _continueShoppingCommand;
            set
            {
                if (Equals(_continueShoppingCommand, value))
                {
                    return;
                }

                _continueShoppingCommand = value;
                OnPropertyChanged(nameof(ContinueShoppingCommand));
            }
        }

        private ICommand _checkoutCommand;
        public ICommand CheckoutCommand
        {
            get => _checkoutCommand;
            set
            {
                if (Equals(_checkoutCommand, value))
                {
                    return;
                }

                _checkoutCommand = value;
                OnPropertyChanged(nameof(CheckoutCommand));
            }
        }

        private ICommand _updateCartCommand;
        public ICommand UpdateCartCommand
        {
            get => _updateCartCommand;
            set
            {
                if (Equals(_updateCartCommand, value))
                {
                    return;
                }
                _updateCartCommand = value;
                OnPropertyChanged(nameof(UpdateCartCommand));
            }
        }

        private ICommand _doneTypingCommand;
        public ICommand DoneTypingCommand
        {
            get => _doneTypingCommand;
            set
            {
                if (Equals(_doneTypingCommand, value))
                {
                    return;
                }
                _doneTypingCommand = value;
                OnPropertyChanged(nameof(DoneTypingCommand));
            }
        }

        private ICommand _selectFreqCommand;
        public ICommand SelectFreqCommand
        {
            get => _selectFreqCommand;
            set
            {
                if (Equals(_selectFreqCommand, value))
                {
                    return;
                }
                _selectFreqCommand = value;
                OnPropertyChanged(nameof(SelectFreqCommand));
            }
        }

        private ICommand _applyCouponCommand;
        public ICommand ApplyCouponCommand
        {
            get => _applyCouponCommand;
            set
            {
                if (Equals(_applyCouponCommand, value))
                {
                    return;
                }
                _applyCouponCommand = value;
                OnPropertyChanged(nameof(ApplyCouponCommand));
            }
        }

        private ICommand _deleteCouponCommand;
        public ICommand DeleteCouponCommand
        {
            get => _deleteCouponCommand;
            set
            {
                if (Equals(_deleteCouponCommand, value))
                {
                    return;
                }
                _deleteCouponCommand = value;
                OnPropertyChanged(nameof(DeleteCouponCommand));
            }
        }

        /// <summary>
        /// Drives the busy indicator; refreshes and updates set it true and reset it on the main
        /// thread when they finish.
        /// </summary>
        bool _isRefreshing = false;
        public bool IsRefreshing
        {
            get => _isRefreshing;
            set
            {
                if (_isRefreshing == value)
                {
                    return;
                }

                _isRefreshing = value;
                OnPropertyChanged(nameof(IsRefreshing));
            }
        }

        /// <summary>
        /// Set true when a refresh or update finds no connection; no member of this class sets it
        /// back to false.
        /// </summary>
        bool _theresNothingToShow = false;
        public bool TheresNothingToShow
        {
            get => _theresNothingToShow;
            set
            {
                if (_theresNothingToShow == value)
                {
                    return;
                }

                _theresNothingToShow = value;
                OnPropertyChanged(nameof(TheresNothingToShow));
            }
        }

        /// <summary>
        /// Follows whether the response has a PreOrder list: true when the list is non-null, even
        /// if it holds no items.
        /// </summary>
        bool _showPreOrders = false;
        public bool ShowPreOrders
        {
            get => _showPreOrders;
            set
            {
                if (_showPreOrders == value)
                {
                    return;
                }

                _showPreOrders = value;
                OnPropertyChanged(nameof(ShowPreOrders));
            }
        }

        /// <summary>
        /// Half opacity while NextDeliverySkiped is true, full opacity otherwise.
        /// </summary>
        public double MainOpacity => NextDeliverySkiped ? 0.5 : 1;

        #endregion -- Public properties --

        #region -- Lyfe cycle --

        /// <summary>
        /// Hides the base event; RaiseIsActiveChangedAsync raises it only after its connectivity
        /// check passes, so subscribers hear nothing while offline.
        /// </summary>
        public new event EventHandler IsActiveChanged;
        bool _isActive;
        /// <summary>
        /// Hides the base IsActive; the equality check returns before SetProperty so an unchanged
        /// value starts no activation work.
        /// </summary>
        public new bool IsActive
        {
            get => _isActive;
            set
            {
                if (_isActive == value)
                    return;

                // SetProperty stores the value, raises the notification and then calls the async
                // lambda, so RaiseIsActiveChangedAsync runs without the setter waiting for it; the
                // bool SetProperty returns is discarded.
                _ = SetProperty(ref _isActive, value, async () =>
                   await RaiseIsActiveChangedAsync(),
                       nameof(IsActive));
            }
        }

        /// <summary>
        /// Tracks whether the next activation as a guest should open the login screen: cleared when
        /// that navigation starts, and set again on deactivation unless NavToLogScreen is true.
        /// </summary>
        bool _firstTap = true;
        private bool firstTap
        {
            get => _firstTap;
            set
            {
                if (_firstTap != value)
                {
                    _firstTap = value;
                    OnPropertyChanged(nameof(firstTap));
                }
            }
        }

        /// <summary>
        /// Reacts to activation in four cases split by IsActive and Settings.IsGuest: a guest gets
        /// the login screen once per cycle, a signed-in user gets both listings reloaded and the
        /// coupon entry reset, and a signed-in user leaving the tab only gets the coupon entry
        /// reset.
        /// </summary>
        protected virtual async Task RaiseIsActiveChangedAsync()
        {
            // Offline, all connection flags are cleared and nothing else happens, including
            // raising IsActiveChanged.
            if (IsDisconnected())
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    HasInternetAndIsNotGuest = false;
                    HasInternetAndIsGuest = false;
                    HasInternetConnection = false;
                });
                return;
            }

            IsActiveChanged?.Invoke(this, EventArgs.Empty);

            if (IsActive && Settings.IsGuest)
            {
                // Example: a guest opens the tab with firstTap true, so firstTap becomes false and
                // the login screen opens; on the next activation firstTap is false and only
                // NavToLogScreen is cleared.
                if (firstTap)
                {
                    firstTap = !firstTap;
                    await OnNavToLoginScreen();
                }
                else
                    NavToLogScreen = false;
            }
            else if (!IsActive && Settings.IsGuest)
                firstTap = !NavToLogScreen;
            else if (IsActive && !Settings.IsGuest)
            {
                // Tab-visit analytics are recorded on each activation by a signed-in user, even
                // when the reload below is skipped.
                _analyticsService.GA_TabNavigation("CartTab", "CartPage");

                // When NavToLogScreen is set, this activation only clears it and skips the reload.
                if (NavToLogScreen)
                    NavToLogScreen = false;
                else
                {
                    // The cart is loaded before the cross-sell list because
                    // OnRefreshCrossSellListing reads the lock state and badge count from
                    // Response.
                    Device.BeginInvokeOnMainThread(() => IsRefreshing = true);
                    await OnRefreshListing();
                    await OnRefreshCrossSellListing();
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        IsRefreshing = false;
                        CuponEntryExpanded = false;
                        CouponCode = string.Empty;
                    });
                }
            }
            else if (!IsActive && !Settings.IsGuest)
            {
                // Leaving the tab as a signed-in user clears any half-entered coupon and collapses
                // the entry, so neither is still there on return.
                CuponEntryExpanded = false;
                CouponCode = string.Empty;
            }
        }

        #endregion -- Lyfe cycle --

        /// <summary>
        /// Wires every command to its handler and sets the starting colour and flags; no data is
        /// loaded here, loading starts from navigation or activation.
        /// </summary>
        public CartPageViewModel(IDataServices dataService,
                           INavigationService navigationService,
                           ICrashesService crashesService,
                           IAnalyticsService analyticsService,
                           IUserDialogs userDialog,
                           ICustomActionSheetService customActionSheetService,
                           IPageDialogService dialogService,
                           IPopupNavigation popupNavigation)
                           : base(dataService, navigationService, crashesService,
                                  analyticsService, userDialog, customActionSheetService,
                                  dialogService, popupNavigation)
        {
            CartTitle = "MY NEXT DELIVERY";

            // Item-level commands take the tapped CartItem as their parameter; OnRefreshListing
            // attaches them to each item it loads.
            SelectFreqCommand = new Command<CartItem>(async (i) => await OnChangeFq(i));
            RefreshListingCommand = new Command(async () => await OnRefreshListing());
            CheckoutCommand = new Command(async () => await Checkout());
            UpdateCartCommand = new Command<CartItem>(async (i) => await OnChangeQtyAsync(i));
            ApplyCouponCommand = new Command(async () => await ApplyCoupon());
            DeleteCouponCommand = new Command(async () => await DeleteCoupon());
            DoneTypingCommand = new Command<CartItem>(async (i) => await DoneTyping(i));

            // Needs a "primeColor" entry in the application resources; the resource dictionary
            // indexer throws when the key is missing.
            ContinueShopingColor = (Color)Application.Current.Resources["primeColor"];

            IsRefreshing = false;

            CartIsNotEmpty = false;
            ShowCheckoutBtn = false;
        }

        /// <summary>
        /// Joins the three totals into one sentence, inserting the discount only when the first
        /// response entry has ShowDiscount set. Example: SubTotal "$10.00", ShippingTotal "$2.00"
        /// and OrderTotal "$12.00" with no discount give "Order summary: Subtotal: $10.00.
        /// Delivery: $2.00. Total: $12.00".
        /// </summary>
        private string GetAutomationText()
        {
            string text =
                                                                $"Order summary: Subtotal: {this.SubTotal}. Delivery: {this.ShippingTotal}";

            // A null Response, Data or first entry counts as no discount instead of stopping the
            // text.
            if (this.Response?.Data?[0]?.ShowDiscount ?? false)
            {
                text = $"{text}. Discount: {Response.Data[0].AppliedDiscountWithDollarSign}";
            }

            return $"{text}. Total: {this.OrderTotal}";
        }

        #region -- Public helpers --

        /// <summary>
        /// DeleteCoupon and ApplyCoupon are the command targets; both share ApplyCouponAction and
        /// differ only in the UpdateType they send.
        /// </summary>
        public async Task DeleteCoupon() => await ApplyCouponAction("Delete");

        public async Task ApplyCoupon() => await ApplyCouponAction("Create");

        /// <summary>
        /// Sends a coupon create or delete request and restores the coupon UI afterwards. The
        /// action is compared exactly, so only "Create" takes the apply path and any other
        /// non-blank value is handled as a delete. Offline or with a blank action it returns before
        /// touching any state.
        /// </summary>
        public async Task ApplyCouponAction(string action)
        {
            if (IsDisconnected())
                return;

            if (string.IsNullOrWhiteSpace(action))
                return;

            ShowCouponError = false;

            //This is for both but on the diff. Action
            if (action.Equals("Create") && string.IsNullOrWhiteSpace(CouponCode))
            {
                // An empty code on create shows the error in the expanded entry for three seconds,
                // then hides it, without calling the server.
                CouponErrorText = "Invalid Coupon Code.";
                Device.BeginInvokeOnMainThread(() => CuponEntryExpanded = ShowCouponError = true);
                await Task.Delay(TimeSpan.FromSeconds(3));
                CouponErrorText = string.Empty;
                ShowCouponError = false;
                return;
            }

            //First check for each action!
            if (action.Equals("Create"))
            {
                // The button flag doubles as a re-entry guard: it is cleared before the request,
                // so a second tap while one is pending returns here.
                if (!CpnBtnIsEnabled)
                    return;

                Device.BeginInvokeOnMainThread(() =>
                {
                    CpnBtnIsEnabled = false;
                    CouponIsBusy = true;
                });
            }
            else
            {
                if (!_deleteCoupon)
                    return;

                // The delete gate stays closed until the request outcome reopens it.
                Device.BeginInvokeOnMainThread(() => _deleteCoupon = false);
            }

            // The current CouponCode is sent for deletes as well; UpdateType carries the action
            // string.
            var requestBody = new Dictionary<string, string>
            {
                { "CouponCode", CouponCode },
                { "UpdateType", action }
            };

            try
            {
                ReturnItem<Dummy> response = await _dataService
                    .UpdateCartCoupon(Settings.NST, Settings.Token, requestBody);

                if (response != null)
                {
                    if (response.StatusCode == 200)
                    {
                        // On status 200 the cart is reloaded before the entry is reset, so the
                        // totals already include the coupon change.
                        await OnRefreshListing();

                        if (action.Equals("Create"))
                        {
                            // After a successful create the code and entry are cleared; the apply
                            // button stays disabled until new text is typed into CouponCode.
                            Device.BeginInvokeOnMainThread(() =>
                            {
                                CouponCode = string.Empty;
                                CuponEntryExpanded = false;
                                CpnBtnIsEnabled = CouponIsBusy = false;
                            });

                        }
                        else Device.BeginInvokeOnMainThread(() => _deleteCoupon = true);
                    }
                    else
                    {
                        if (action.Equals("Create"))
                        {
                            // A failed create shows the server's first error message, or an empty
                            // message when ErrorList is null, for three seconds.
                            Device.BeginInvokeOnMainThread(async () =>
                            {
                                CouponIsBusy = false;
                                CouponErrorText = response.ErrorList?.FirstOrDefault() ?? string.Empty;
                                CuponEntryExpanded = ShowCouponError = true;
                                await Task.Delay(TimeSpan.FromSeconds(3));
                                CouponErrorText = string.Empty;
                                ShowCouponError = false;
                            });
                        }
                        else
                            Device.BeginInvokeOnMainThread(() => _deleteCoupon = true);
                    }

                }
            }
            catch (NoConnectivityException ncex)
            {
                // Connectivity, empty-result, cancellation and other failures restore the busy
                // state or delete gate and log the exception; only the timeout case also alerts
                // the user.
                if (action.Equals("Create"))
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        CouponErrorText = string.Empty;
                        CouponIsBusy = false;
                    });
                }
                else
                    Device.BeginInvokeOnMainThread(() => _deleteCoupon = true);

                _crashesService.LogError(ncex, Settings.Username ?? string.Empty, nameof(CartPageViewModel), nameof(ApplyCouponAction));
            }
            catch (EmptyResultException erex)
            {
                if (action.Equals("Create"))
                {
                    Device.BeginInvokeOnMainThread(() => CouponIsBusy = false);
                }
                else
                    Device.BeginInvokeOnMainThread(() => _deleteCoupon = true);

                _crashesService.LogError(erex, Settings.Username ?? string.Empty, nameof(CartPageViewModel), nameof(ApplyCouponAction));
            }
            catch (TaskCanceledException tcex)
            {
                if (action.Equals("Create"))
                {
                    Device.BeginInvokeOnMainThread(() => CouponIsBusy = false);
                }
                else Device.BeginInvokeOnMainThread(() => _deleteCoupon = true);

                _crashesService.LogError(tcex, Settings.Username ?? string.Empty, nameof(CartPageViewModel), nameof(ApplyCouponAction));
            }
            catch (TimeoutRejectedException trex)
            {
                if (action.Equals("Create"))
                {
                    Device.BeginInvokeOnMainThread(() => CouponIsBusy = false);
                }
                else Device.BeginInvokeOnMainThread(() => _deleteCoupon = true);

                // AlertAsync completes when the user dismisses the alert, so the timeout is logged
                // only after that.
                await _userDialog.AlertAsync("There was a communication error, request timed out, please try to submit again.", "Communication Error");
                _crashesService.LogError(trex, Settings.Username ?? string.Empty, nameof(CartPageViewModel), nameof(ApplyCouponAction));
            }
            catch (Exception ex)
            {
                if (action.Equals("Create"))
                {
                    Device.BeginInvokeOnMainThread(() => CouponIsBusy = false);
                }
                else Device.BeginInvokeOnMainThread(() => _deleteCoupon = true);

                _crashesService.LogError(ex, Settings.Username ?? string.Empty, nameof(CartPageViewModel), nameof(ApplyCouponAction));
            }

            // Runs after every path that did not return early, so the busy indicator is cleared
            // even when the response was null.
            Device.BeginInvokeOnMainThread(() => CouponIsBusy = false);
        }

        /// <summary>
        /// Asks the server to begin checkout and, on status 200, routes by Settings.Status: the
        /// zip-complete status opens delivery info after checkout analytics, the address-complete
        /// status opens payment, and any other status goes to order confirmation. Non-200 replies
        /// show the server's errors; exceptions are only logged.
        /// </summary>
        private async Task Checkout()
        {
            if (IsDisconnected())
                return;

            try
            {
                ReturnItem<Dummy> response = await _dataService
                                        .UpdateCartCheckout_GS(Settings.NST, Settings.Token);

                if (response != null)
                {
                    if (response.StatusCode == 200)
                    {
                        if (Settings.Status.Equals("Get Started-Delivery Zip Complete"))
                        {
                            //Analytics start
                            if (Response.Data?[0]?.NextDelivery != null)
                            {
                                foreach (var itm in Response.Data[0].NextDelivery)
                                {
                                    // Quantities are parsed into QtyAnalytics before the checkout
                                    // event; a non-numeric Qty such as "More" leaves that item's
                                    // previous QtyAnalytics untouched.
                                    if (int.TryParse(itm.Qty, out int qt))
                                        itm.QtyAnalytics = qt;
                                }
                                _analyticsService.GA_Checkout_Started(Response?.Data);
                            }
                            //Analytics end
                            await _navigationService.NavigateAsync("DeliveryInfoPage");
                        }
                        else if (Settings.Status.Equals("Get Started-Delivery Address Complete"))
                        {
                            await _navigationService.NavigateAsync("PaymentPage");
                        }
                        else
                        {
                            await _navigationService.NavigateAsync("ConfirmOrderPage");
                        }
                    }
                    else if (response.StatusCode == 422)
                    {
                        // The 422 branch and the other-status branch build the same message, each
                        // error followed by a new line. Example: errors "Out of stock" and "Limit
                        // reached" give two lines; a null ErrorList gives an empty alert.
                        string errorMsg = string.Empty;

                        if (response.ErrorList != null)
                        {
                            foreach (var msg in response.ErrorList)
                            {
                                errorMsg += msg + Environment.NewLine;
                            }
                        }

                        await _userDialog.AlertAsync(errorMsg);
                    }
                    else
                    {
                        string errorMsg = string.Empty;

                        if (response.ErrorList != null)
                        {
                            foreach (var msg in response.ErrorList)
                            {
                                errorMsg += msg + Environment.NewLine;
                            }
                        }

                        await _userDialog.AlertAsync(errorMsg);
                    }
                }
            }
            catch (NoConnectivityException ncex)
            {
                _crashesService.LogError(ncex, Settings.Username ?? string.Empty, nameof(CartPageViewModel), nameof(Checkout));
            }
            catch (EmptyResultException erex)
            {
                _crashesService.LogError(erex, Settings.Username ?? string.Empty, nameof(CartPageViewModel), nameof(Checkout));
            }
            catch (TaskCanceledException tcex)
            {
                _crashesService.LogError(tcex, Settings.Username ?? string.Empty, nameof(CartPageViewModel), nameof(Checkout));
            }
            catch (TimeoutRejectedException trex)
            {
                _crashesService.LogError(trex, Settings.Username ?? string.Empty, nameof(CartPageViewModel), nameof(Checkout));
            }
            catch (Exception ex)
            {
                _crashesService.LogError(ex, Settings.Username ?? string.Empty, nameof(CartPageViewModel), nameof(Checkout));
            }

            // Resets the busy indicator on every path past the connectivity check.
            Device.BeginInvokeOnMainThread(() => IsRefreshing = false);
        }

        /// <summary>
        /// Builds a quick-update request from the item's quantity and frequency, posts it to the
        /// _GS or regular endpoint chosen by Response.CustomerStatus, records add, remove or
        /// frequency analytics on 200 and shows server errors otherwise, then reloads through
        /// OnRefreshItems. Failed preconditions go through AbortUpdateCart; exceptions are logged
        /// without a reload.
        /// </summary>
        private async Task UpdateCart(CartItem model)
        {
            // Offline, the busy indicator is cleared and the empty state shown; items locked by
            // DisableItems stay locked until a later refresh replaces them.
            if (IsDisconnected())
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    IsRefreshing = false;
                    TheresNothingToShow = true;
                });
                return;
            }

            string _qtys = string.Empty;

            // A typed quantity, which holds the real value for items shown as "More", takes
            // precedence over the picker value.
            if (!string.IsNullOrWhiteSpace(model.TypedQty))
            {
                _qtys = model.TypedQty;
            }
            else _qtys = model.Qty;

            try
            {
                // Frequency mapping: a missing value aborts; "NDOnly" and "PreOrder" pass through;
                // "Weekly" becomes "EW"; anything else becomes "EoW". Example: the "EOW" choice
                // from OnChangeFq maps to "EoW", which then also sends IsOdd.
                string frequency = "NDOnly";

                if (!string.IsNullOrWhiteSpace(model.Frequency))
                {
                    if (!model.Frequency.Equals(frequency) && !model.Frequency.Equals("PreOrder"))
                    {
                        frequency = model.Frequency == "Weekly" ? "EW" : "EoW";
                    }
                    else if (model.Frequency.Equals("PreOrder"))
                        frequency = "PreOrder";
                }
                else { await AbortUpdateCart(); return; } //No Selected

                // frequency is never blank by this point, so one of the two bodies below is always
                // built.
                Dictionary<string, string> requestBody = null;

                if (!string.IsNullOrWhiteSpace(frequency))
                {
                    // The comparison is case-insensitive through ToLower. Only the
                    // every-other-week body carries IsOdd, sent as "True" or "False" from
                    // bool.ToString, or "false" when the item has no value.
                    if (frequency.ToLower().Equals("eow"))
                    {
                        requestBody = new Dictionary<string, string>
                        {
                            { "UpdateType", "Quick" },
                            { "Frequency", frequency },
                            { "ItemId", $"{model.ItemId}" },
                            { "Qty", _qtys },
                            { "IsOdd", model.IsOdd?.ToString() ?? "false" }
                        };
                    }
                    else
                    {
                        requestBody = new Dictionary<string, string>
                        {
                            { "UpdateType", "Quick" },
                            { "Frequency", frequency },
                            { "ItemId", $"{model.ItemId}" },
                            { "Qty", _qtys }
                        };
                    }
                }

                // Without a loaded cart or customer status the endpoint cannot be chosen, so the
                // change is dropped and the listing reloaded.
                if (Response == null)
                {
                    await AbortUpdateCart();
                    return;
                }

                if (string.IsNullOrWhiteSpace(Response.CustomerStatus))
                {
                    await AbortUpdateCart();
                    return;
                }

                // Cleared here so the summary text is rebuilt by the refresh that follows.
                AutomationNDTotalText = string.Empty;

                // The three get-started statuses use the _GS update endpoint; every other status
                // uses the regular one.
                if (Response.CustomerStatus.Equals("Get Started-Delivery Zip Complete") ||
                    Response.CustomerStatus.Equals("Get Started-Delivery Address Complete") ||
                    Response.CustomerStatus.Equals("Get Started-Payment Info Complete"))
                {
                    Confirmation = await _dataService
                        .UpdateCart_GS(Settings.NST, Settings.Token, requestBody);
                }
                else
                {
                    Confirmation = await _dataService
                        .UpdateCart(Settings.NST, Settings.Token, requestBody);
                }

                // A null reply, or one without a status code, aborts and reloads.
                if (Confirmation == null)
                {
                    await AbortUpdateCart();
                    return;
                }

                if (!Confirmation.StatusCode.HasValue)
                {
                    await AbortUpdateCart();
                    return;
                }

                if (Confirmation.StatusCode == 200)
                {
                    try
                    {
                        // _qtyChk holds the quantity before the change, saved by OnChangeQtyAsync;
                        // frequency-only changes do not save it, so it falls back to the new
                        // quantity and the difference is zero. Example: old "3" and new "5" give
                        // QtyAnalytics 2 and an add-to-cart event; "5" and "5" record the
                        // frequency instead.
                        if (string.IsNullOrWhiteSpace(_qtyChk))
                            _qtyChk = _qtys;

                        if (int.TryParse(_qtys, out int newQty) && int.TryParse(_qtyChk, out int oldQty))
                        {
                            // Negative for removals: going from 5 to 2 stores -3.
                            model.QtyAnalytics = newQty - oldQty;

                            if (newQty > oldQty)
                                _analyticsService.GA_AddToCart(model);
                            else if (newQty < oldQty)
                                _analyticsService.GA_RemoveFromCart(model);
                            else
                                _analyticsService.GA_SelectedFrequency(frequency);
                        }
                    }
                    catch (Exception ex)
                    {
                        _crashesService.LogError(ex, Settings.Username ?? string.Empty, nameof(CartPageViewModel), "UpdateCart.GA_...");
                    }
                }
                else if (Confirmation.StatusCode == 422)
                {
                    // Same error joining as Checkout: each message followed by a new line, empty
                    // when ErrorList is null.
                    string errorMsg = string.Empty;

                    if (Confirmation.ErrorList != null)
                    {
                        foreach (var msg in Confirmation.ErrorList)
                        {
                            errorMsg += msg + Environment.NewLine;
                        }
                    }

                    await _userDialog.AlertAsync(errorMsg);
                }
                else
                {
                    string errorMsg = string.Empty;

                    if (Confirmation.ErrorList != null)
                    {
                        foreach (var msg in Confirmation.ErrorList)
                        {
                            errorMsg += msg + Environment.NewLine;
                        }

                    }

                    await _userDialog.AlertAsync(errorMsg);
                }

                // Reloads after 200, 422 and other statuses alike, so the list shows what the
                // server kept.
                await OnRefreshItems();
            }
            catch (NoConnectivityException ncex)
            {
                // Connectivity loss is the only exception that changes the UI here; the others are
                // logged and fall through to the common reset below.
                Device.BeginInvokeOnMainThread(() =>
                {
                    IsRefreshing = false;
                    TheresNothingToShow = true;
                    HasInternetAndIsNotGuest = false;
                });
                _crashesService.LogError(ncex, Settings.Username ?? string.Empty, nameof(CartPageViewModel), nameof(UpdateCart));
            }
            catch (EmptyResultException erex)
            {
                _crashesService.LogError(erex, Settings.Username ?? string.Empty, nameof(CartPageViewModel), nameof(UpdateCart));
            }
            catch (TaskCanceledException tcex)
            {
                _crashesService.LogError(tcex, Settings.Username ?? string.Empty, nameof(CartPageViewModel), nameof(UpdateCart));
            }
            catch (TimeoutRejectedException trex)
            {
                // DisplayAlert completes when the user taps OK, so logging waits for the
                // dismissal.
                await Application.Current.MainPage.DisplayAlert("Communication Error", "There was a communication error, request timed out, please try to submit again.", "OK");
                _crashesService.LogError(trex, Settings.Username ?? string.Empty, nameof(CartPageViewModel), nameof(UpdateCart));
            }
            catch (Exception ex)
            {
                _crashesService.LogError(ex, Settings.Username ?? string.Empty, nameof(CartPageViewModel), nameof(UpdateCart));
            }

            Device.BeginInvokeOnMainThread(() => IsRefreshing = false);

            // Cleared so a later frequency-only update does not compare against this change's old
            // quantity.
            _qtyChk = string.Empty;
        }

        /// <summary>
        /// Shared exit for failed preconditions in UpdateCart: reloads the items, clears the busy
        /// indicator and forgets the saved old quantity, matching the end of a normal update.
        /// </summary>
        private async Task AbortUpdateCart()
        {
            await OnRefreshItems();
            Device.BeginInvokeOnMainThread(() => IsRefreshing = false);
            _qtyChk = string.Empty;
        }

        /// <summary>
        /// Sets CustomerOrderIsLocked on each item and skips a null list; OnRefreshListing later
        /// gives freshly loaded items the server's lock value.
        /// </summary>
        private void LockItemsWhileRefreshing(IEnumerable<CartItem> items)
        {
            if (items == null)
                return;
            foreach (var i in items)
                i.CustomerOrderIsLocked = true;
        }

        /// <summary>
        /// Locks the standing-order, next-delivery and pre-order lists of the current cart;
        /// OnChangeQtyAsync calls it just before posting an update. A missing Response or Data
        /// returns without locking.
        /// </summary>
        private void DisableItems()
        {
            if (Response == null || Response.Data == null)
                return;

            LockItemsWhileRefreshing(Response.Data[0]?.StandingOrder);
            LockItemsWhileRefreshing(Response.Data[0]?.NextDelivery);
            LockItemsWhileRefreshing(Response.Data[0]?.PreOrder);
        }

        /// <summary>
        /// Loads the cart and maps it onto the bound properties. The endpoint follows CheckStatus;
        /// a failed status check returns an empty string, which falls to the regular GetCart. Only
        /// a reply that passes DataIsNotNull with status 200 changes anything, so other replies
        /// leave the previous values on screen. Each list pass wires item commands and folds
        /// quantities above ten into "More".
        /// </summary>
        public async Task OnRefreshListing()
        {
            if (IsDisconnected())
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    IsRefreshing = false;
                    TheresNothingToShow = true;

                    HasInternetAndIsNotGuest = false;
                    HasInternetAndIsGuest = false;
                });

                return;
            }

            // Guests get their flag set but no busy indicator, and the cart request is still made
            // for them.
            if (Settings.IsGuest)
            {
                HasInternetAndIsNotGuest = false;
                HasInternetAndIsGuest = true;
            }
            else
            {
                HasInternetAndIsGuest = false;
                HasInternetAndIsNotGuest = true;
                Device.BeginInvokeOnMainThread(() => IsRefreshing = true);
            }

            try
            {
                var status = await CheckStatus();

                if (status.Equals("Get Started-Delivery Zip Complete") ||
                    status.Equals("Get Started-Delivery Address Complete") ||
                    status.Equals("Get Started-Payment Info Complete"))
                {
                    Response = await _dataService.GetCart_GS(Settings.NST, Settings.Token);
                }
                else
                {
                    Response = await _dataService.GetCart(Settings.NST, Settings.Token);
                }

                //Rebuilding on purpose. OrderTotalWithDollarSign Etc
                if (ResponseExtensions.DataIsNotNull<CartItems>(Prism.PrismApplicationBase.Current, Response))
                {
                    if (Response.StatusCode == 200)
                    {
                        CartIsEmptyMsg = Response.Data[0]?.NDMessage ?? string.Empty;
                        HTMLBelowTitle = Response.HTMLBelowTitle;
                        HTMLAboveTitle = Response.HTMLAboveTitle;
                        NextDeliveryDate = Response.CustomerNDDate;
                        CustomerStatus = Response.CustomerStatus;

                        //Update Badge Properly
                        Application.Current.UpdateCartBadge(Response.TotalQtyInND, Settings.IsGuest);

                        //Title
                        NDTitle = string.IsNullOrWhiteSpace(Response.Data[0]?.NDTitle) ? string.Empty
                                        : $"{Environment.NewLine}({Response.Data[0]?.NDTitle.ToUpper()})";

                        DeliveryFeeMsg = Response.Data[0]?.DeliveryFeeMsg;

                        // Get-started customers see the cart as a standing order: the
                        // standing-order section is hidden, and both the empty state and checkout
                        // button follow whether NextDelivery is present.
                        if (status.Equals("Get Started-Delivery Zip Complete") ||
                            status.Equals("Get Started-Delivery Address Complete") ||
                            status.Equals("Get Started-Payment Info Complete"))
                        {
                            Device.BeginInvokeOnMainThread(() =>
                            {
                                CartTitle = "MY STANDING ORDER";
                                ShowStandingOrder = false;
                                if (Response.Data[0]?.NextDelivery == null)
                                {
                                    CartIsNotEmpty = false;
                                    ShowCheckoutBtn = false;
                                    ContinueShopingColor = (Color)Application.Current.Resources["primeColor"];
                                }
                                else
                                {
                                    CartIsNotEmpty = true;
                                    ShowCheckoutBtn = true;
                                    ContinueShopingColor = Color.Black;
                                }
                            });
                        }
                        else
                        {
                            Device.BeginInvokeOnMainThread(() =>
                            {
                                CartTitle = "MY NEXT DELIVERY";
                                ShowStandingOrder = true;
                            });

                            // Example: TotalQtyInND "4" gives 4 and a non-empty cart; "0", null or
                            // a non-number give 0 and an empty cart.
                            if (ConvertStringToInt(Response.TotalQtyInND) > 0)
                            {
                                Device.BeginInvokeOnMainThread(() => CartIsNotEmpty = true);
                            }
                            else Device.BeginInvokeOnMainThread(() => CartIsNotEmpty = false);
                        }

                        // Awaited before the totals and item lists are queued for the main thread.
                        await CustomerStatusExtensions.CheckCustomerStatus(Response.CustomerStatus);

                        Device.BeginInvokeOnMainThread(() =>
                        {
                            // Blank totals are shown as the literal "--Nul--" instead of an empty
                            // label.
                            if (string.IsNullOrWhiteSpace(Response.Data[0].SubTotalWithDollarSign))
                            {
                                SubTotal = "--Nul--";
                            }
                            else SubTotal = Response.Data[0].SubTotalWithDollarSign;

                            if (string.IsNullOrWhiteSpace(Response.Data[0].ShippingTotalWithDollarSign))
                            {
                                ShippingTotal = "--Nul--";
                            }
                            else ShippingTotal = Response.Data[0].ShippingTotalWithDollarSign;

                            if (string.IsNullOrWhiteSpace(Response.Data[0].OrderTotalWithDollarSign))
                            {
                                OrderTotal = "--Nul--";
                            }
                            else OrderTotal = Response.Data[0].OrderTotalWithDollarSign;
                        });

                        //Set Collection View
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            // Standing-order items get the same quantity folding as the other
                            // lists plus the frequency command, and take the order lock from the
                            // response.
                            if (Response.Data[0]?.StandingOrder != null
                              && Response.Data[0]?.StandingOrder.Count() > 0)
                            {
                                foreach (var item in Response.Data[0].StandingOrder)
                                {
                                    // Example: Qty "12" sets QtyAnalytics 12, copies "12" into
                                    // TypedQty and BackupQty and shows "More"; Qty "7" is kept as
                                    // shown. Convert.ToInt32 expects a numeric Qty here.
                                    if (!string.IsNullOrWhiteSpace(item.Qty) && !item.Qty.Equals("More"))
                                    {
                                        item.QtyAnalytics = Convert.ToInt32(item.Qty);
                                        if (item.QtyAnalytics > 10)
                                        {
                                            item.TypedQty = item.Qty;
                                            item.BackupQty = item.Qty;
                                            item.Qty = "More";
                                        }
                                    }

                                    item.CartItemType = CartItemType.StandingOrder;
                                    // QtyChk snapshots the shown value so OnChangeQtyAsync can
                                    // tell whether the picker value changed.
                                    item.QtyChk = item.Qty;
                                    item.SelectedCommand = ListingSelectedCommand;
                                    item.FrequencyChangedCommand = SelectFreqCommand;
                                    item.QtyChangedCommand = UpdateCartCommand;
                                    item.DoneTypingCommand = DoneTypingCommand;
                                    item.CustomerOrderIsLocked = Response.CustomerOrderIsLocked;
                                    item.SelectedQtyTitle = item.QtyInND;
                                }
                            }
                        });

                        Device.BeginInvokeOnMainThread(() =>
                        {
                            // Next-delivery items also set the skipped state and the page-level
                            // lock and message, and send the cart-view analytics event once per
                            // refresh.
                            if (Response.Data[0]?.NextDelivery != null)
                            {
                                NextDeliverySkiped = Response.Data[0].NDIsSkipped;

                                CustomerOrderIsLocked = Response.CustomerOrderIsLocked;
                                CustomerOrderLockedMsg = Response.CustomerOrderLockedMsg;

                                foreach (var item in Response.Data[0].NextDelivery)
                                {
                                    if (!string.IsNullOrWhiteSpace(item.Qty) && !item.Qty.Equals("More"))
                                    {
                                        item.QtyAnalytics = Convert.ToInt32(item.Qty);
                                        if (item.QtyAnalytics > 10)
                                        {
                                            item.TypedQty = item.Qty;
                                            item.BackupQty = item.Qty;
                                            item.Qty = "More";
                                        }
                                    }

                                    item.CartItemType = CartItemType.NextDelivery;
                                    item.QtyChk = item.Qty;
                                    item.QtyChangedCommand = UpdateCartCommand;
                                    item.SelectedCommand = ListingSelectedCommand;
                                    item.FrequencyChangedCommand = SelectFreqCommand;
                                    item.DoneTypingCommand = DoneTypingCommand;
                                    item.SelectedQtyTitle = item.QtyInND;
                                    item.CustomerOrderIsLocked = Response.CustomerOrderIsLocked;
                                }

                                _analyticsService.GA_ViewedCart(Response.Data);
                            }
                        });

                        Device.BeginInvokeOnMainThread(() =>
                        {
                            // Pre-order items get no frequency command; their Frequency is forced
                            // to "PreOrder" so UpdateCart sends that value.
                            if (Response.Data[0]?.PreOrder != null)
                            {
                                ShowPreOrders = true;

                                foreach (var item in Response.Data[0].PreOrder)
                                {
                                    if (!string.IsNullOrWhiteSpace(item.Qty) && !item.Qty.Equals("More"))
                                    {

                                        item.QtyAnalytics = Convert.ToInt32(item.Qty);
                                        if (item.QtyAnalytics > 10)
                                        {
                                            item.TypedQty = item.Qty;
                                            item.BackupQty = item.Qty;
                                            item.Qty = "More";
                                        }
                                    }

                                    item.CartItemType = CartItemType.PreOrder;
                                    item.Frequency = "PreOrder";
                                    item.QtyChk = item.Qty;
                                    item.SelectedCommand = ListingSelectedCommand;
                                    item.QtyChangedCommand = UpdateCartCommand;
                                    item.DoneTypingCommand = DoneTypingCommand;
                                    item.SelectedQtyTitle = item.QtyInND;
                                    item.CustomerOrderIsLocked = Response.CustomerOrderIsLocked;
                                }
                            }
                            else
                            {
                                ShowPreOrders = false;
                            }
                        });
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            // Queued after the totals block, so it reads the totals that block
                            // set.
                            AutomationNDTotalText = GetAutomationText();
                        });
                    }
                }
            }
            catch (NoConnectivityException ncex)
            {
                // Offline during the request: clear the busy state and both connection flags;
                // other exceptions are only logged.
                Device.BeginInvokeOnMainThread(() =>
                {
                    IsRefreshing = false;
                    TheresNothingToShow = true;
                    HasInternetAndIsNotGuest = false;
                    HasInternetAndIsGuest = false;
                });
                _crashesService.LogError(ncex, Settings.Username ?? string.Empty, nameof(CartPageViewModel), nameof(OnRefreshListing));
            }
            catch (EmptyResultException erex)
            {
                _crashesService.LogError(erex, Settings.Username ?? string.Empty, nameof(CartPageViewModel), nameof(OnRefreshListing));
            }
            catch (Exception ex)
            {
                _crashesService.LogError(ex, Settings.Username ?? string.Empty, nameof(CartPageViewModel), nameof(OnRefreshListing));
            }

            // Runs on every path past the initial connectivity check.
            Device.BeginInvokeOnMainThread(() =>
            {
                IsRefreshing = false;
                Loaded = true;
            });
        }

        /// <summary>
        /// Holds the last cross-sell listing response; only OnRefreshCrossSellListing reads it.
        /// </summary>
        private ReturnItem<DataListing> _r;
        public ReturnItem<DataListing> r { get => _r; set { if (Equals(_r, value)) return; _r = value; OnPropertyChanged(nameof(r)); } }

        /// <summary>
        /// Loads the cross-sell list and binds it to Articles. It reads the lock state, badge count
        /// and, on a failed reply, the skipped flag from Response, so each caller runs
        /// OnRefreshListing first. A reply that fails DataIsNotNull keeps the previous Articles and
        /// only refreshes their quick-add state.
        /// </summary>
        private async Task OnRefreshCrossSellListing()
        {
            try
            {
                if (IsDisconnected())
                    return;

                Device.BeginInvokeOnMainThread(() => IsRefreshing = true);

                // Only the ListType selects the list; ListId stays null.
                var req = new RequestItems() { ListType = "CrossSellCart", ListId = null };
            r = await _dataService.GetItems(Settings.NST, Settings.Token, req);

            if (ResponseExtensions.DataIsNotNull<DataListing>(Prism.PrismApplicationBase.Current, r))
            {
                if (r.StatusCode == 200)
                {
                    // A null or empty item list hides InterestedTitleVisible, yet the list is
                    // still assigned to Articles below.
                    if (r.Data[0].Items != null)
                    {
                        if (r.Data[0].Items.Count > 0)
                        {
                            foreach (var item in r.Data[0].Items)
                            {
                                item.ItemSelectedCommand = ListingSelectedCommand;
                                // Quick add is offered only while r.NDIsSkipped is false.
                                item.ShowQuickAddEnabled = !r.NDIsSkipped;
                                item.NavFrom = "CrossSellCart";
                            }

                            InterestedTitleVisible = true;
                        }
                        else InterestedTitleVisible = false;
                    }
                    else InterestedTitleVisible = false;

                    Articles = r.Data[0].Items;

                    CustomerOrderIsLocked = Response.CustomerOrderIsLocked;
                    CustomerOrderLockedMsg = Response.CustomerOrderLockedMsg;

                    //Update Badge Properly
                    Application.Current.UpdateCartBadge(Response.TotalQtyInND, Settings.IsGuest);
                }
            }
            else
            {
                // Fallback: existing articles stay on screen and take their quick-add state from
                // the cart's NDIsSkipped instead.
                if (Articles != null)
                {
                    if (Articles.Count > 0)
                    {
                        foreach (var item in Articles)
                        {
                            item.ShowQuickAddEnabled = !Response.Data[0].NDIsSkipped;
                        }
                        InterestedTitleVisible = true;


                        if (Response != null)
                        {
                            CustomerOrderIsLocked = Response.CustomerOrderIsLocked;
                            CustomerOrderLockedMsg = Response.CustomerOrderLockedMsg;

                            //Update Badge Properly
                            Application.Current.UpdateCartBadge(Response.TotalQtyInND, Settings.IsGuest);
                        }
                    }
                    else InterestedTitleVisible = false;
                }
                else InterestedTitleVisible = false;
            }
        }
            catch(NoConnectivityException ncex)
        {
            _crashesService.LogError(ncex, Settings.Username ?? string.Empty, nameof(CartPageViewModel), nameof(OnRefreshCrossSellListing));
        }
            catch (EmptyResultException erex)
        {
            _crashesService.LogError(erex, Settings.Username ?? string.Empty, nameof(CartPageViewModel), nameof(OnRefreshCrossSellListing));
        }
            catch (Exception ex)
        {
            _crashesService.LogError(ex, Settings.Username ?? string.Empty, nameof(CartPageViewModel), nameof(OnRefreshCrossSellListing));
        }

            // Clears the busy indicator after the load or a logged exception; the early offline
            // return skips it.
            Device.BeginInvokeOnMainThread(() => IsRefreshing = false);
        }

        #endregion -- Public helpers --

        #region -- Overrides --

        /// <summary>
        /// Leaving the page does nothing here.
        /// </summary>
        public override void OnNavigatedFrom(INavigationParameters parameters) { }

        /// <summary>
        /// Handles parameters from login and payment: after login the pages are refreshed and, for
        /// users who are not sales reps, device info is sent; after a completed payment the
        /// confirmation page opens. Otherwise the connection flags are cleared when offline.
        /// </summary>
        public async override void OnNavigatedTo(INavigationParameters parameters)
        {
            // Presence of "fromLogin" is enough; its value is not checked.
            if (parameters.TryGetValue("fromLogin", out bool fromLogin))
            {
                RefreshPages();

                //Update Device ANALYTICS here
                if (!Settings.IsSalesRep)
                    await UpdateDeviceInfo.UpdateCustomerDevice(_dataService);
            }

            // A completed payment opens the confirmation page without the offline check below.
            if (parameters.TryGetValue("fromPaymentCompleted", out bool completed))
            {
                await _navigationService.NavigateAsync("ConfirmOrderPage");
            }
            else if (IsDisconnected())
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    HasInternetAndIsNotGuest = false;
                    HasInternetAndIsGuest = false;
                    HasInternetConnection = false;
                });
                return;
            }

            // Reached on the online paths, including after navigating to the confirmation page.
            Device.BeginInvokeOnMainThread(() => IsRefreshing = false);
        }

        /// <summary>
        /// Guests only get their connection flags. Others may first switch the root tab when
        /// goToSales is true, and then load the cart.
        /// </summary>
        public override async void OnNavigatingTo(INavigationParameters parameters)
        {
            if (Settings.IsGuest)
            {
                Device.BeginInvokeOnMainThread(() => IsRefreshing = false);
                // The chained assignment gives both flags the current IsConnected result.
                HasInternetConnection = HasInternetAndIsGuest = IsConnected();
                return;
            }

            // goToSales must be present and true to switch tabs.
            if (parameters.TryGetValue("goToSales", out bool sales))
            {
                if (sales)
                {
                    try
                    {
                        // SRTabbedPage roots switch to the SalesTab index and PRINORATabbedPage
                        // roots to the AlertTab index; exceptions from the switch are swallowed so
                        // the cart still loads.
                        if (PrismApplicationBase.Current.MainPage is SRTabbedPage tabroot)
                        {
                            tabroot.SetSelectedTab((int)PRINORATabs.SalesTab);
                        }
                        else if (PrismApplicationBase.Current.MainPage is PRINORATabbedPage root)
                        {
                            root.SetSelectedTab((int)PRINORATabs.AlertTab);
                        }
                    }
                    catch (Exception) { }
                }
            }

            await OnRefreshListing();
        }

        #endregion -- Overrides --

        #region -- Private Helpers --

        /// <summary>
        /// Offers a delivery-frequency choice when the order is not locked. "Weekly" applies at
        /// once, keeping the item's IsOdd; "Every Other Week" applies at once with IsOdd false
        /// during the get-started statuses and otherwise asks for a start week through SelectWeek.
        /// Cancel calls OnModelSelected with nulls, which returns at its guard.
        /// </summary>
        private async Task OnChangeFq(CartItem model)
        {
            try
            {
                if (!CustomerOrderIsLocked)
                {
                    // Broadcasts "TappedAway" before the sheet opens; subscribers live outside
                    // this class.
                    MessagingCenter.Send<object>(this, "TappedAway");
                    List<IActionSheetButton> buttons = new List<IActionSheetButton>();
                    buttons.Add(ActionSheetButton.CreateButton("Weekly", async () => await OnModelSelected(model.IsOdd, "Weekly", model)));

                    if (!Settings.Status.Equals("Get Started-Delivery Zip Complete") &&
                        !Settings.Status.Equals("Get Started-Delivery Address Complete") &&
                        !Settings.Status.Equals("Get Started-Payment Info Complete"))
                    {
                        buttons.Add(ActionSheetButton.CreateButton("Every Other Week", async () => await SelectWeek("EOW", model)));
                    }
                    else buttons.Add(ActionSheetButton.CreateButton("Every Other Week", async () => await OnModelSelected(false, "EOW", model)));


                    //Add Cancel Button
                    buttons.Add(ActionSheetButton.CreateCancelButton("Cancel", async () => await OnModelSelected(false, null, null)));

                    // iOS uses the custom action-sheet service and returns; other platforms use
                    // the Prism page dialog service.
                    if (Device.RuntimePlatform == Device.iOS)
                    {
                        await _customActionSheetService.DisplayActionSheetAsync("Select Delivery Frequency", buttons.ToArray());
                        return;
                    }
                    await _dialogService.DisplayActionSheetAsync("Select Delivery Frequency", buttons.ToArray());
                }
            }
            catch (Exception ex)
            {
                _crashesService.LogError(ex, Settings.Username ?? string.Empty, nameof(CartPageViewModel), nameof(OnChangeFq));
            }
        }

        /// <summary>
        /// Asks when an every-other-week schedule should start. Pending-Routing and Pending-Review
        /// customers skip the question and apply with IsOdd false. Otherwise the two choices pass
        /// opposite odd-week flags: the next delivery uses CustomerNDDateIsInOddWeek, and the week
        /// after uses its negation and also clears IsND.
        /// </summary>
        private async Task SelectWeek(string frq, CartItem model)
        {
            if (Response == null)
                return;
            if (string.IsNullOrWhiteSpace(Response.CustomerStatus))
                return;

            try
            {
                if (Response.CustomerStatus.Equals("Pending-Routing") || Response.CustomerStatus.Equals("Pending-Review"))
                {
                    await OnModelSelected(false, frq, model);
                    return;
                }

                List<IActionSheetButton> buttons = new List<IActionSheetButton>();

                // DateTime.Parse follows the current culture; an unparsable date throws, is logged
                // by the catch below, and no sheet is shown.
                var currWeekDate = DateTime.Parse(Response.CustomerNDDate);

                buttons.Add(ActionSheetButton.CreateButton($"My Next Delivery ({currWeekDate.ToString("M/dd/yy")})",
                    async () => await OnModelSelected(Response.CustomerNDDateIsInOddWeek, frq, model)));

                // The second option is seven days after the first and uses the same M/dd/yy
                // format.
                buttons.Add(ActionSheetButton.CreateButton($"One Week Later ({currWeekDate.AddDays(7).ToString("M/dd/yy")})",
                    async () => await OnModelSlectedAndRemoveND(!Response.CustomerNDDateIsInOddWeek, frq, model)));

                //Add Cancel Button
                buttons.Add(ActionSheetButton.CreateCancelButton("Cancel", async () => await OnModelSelected(false, null, null)));

                await _dialogService.DisplayActionSheetAsync("When would you like to start?", buttons.ToArray());
            }
            catch (Exception ex)
            {
                _crashesService.LogError(ex, Settings.Username ?? string.Empty, nameof(CartPageViewModel), nameof(SelectWeek));
            }
        }

        /// <summary>
        /// Clears IsND before applying, which makes UpdateBkColor paint the matching next-delivery
        /// entry with the failure colour while the edited item gets the success colour.
        /// </summary>
        private async Task OnModelSlectedAndRemoveND(bool? isOdd, string frq, CartItem model)
        {
            try
            {
                model.IsND = false;
                await OnModelSelected(isOdd, frq, model);
            }
            catch (Exception ex)
            {
                _crashesService.LogError(ex, Settings.Username ?? string.Empty, nameof(CartPageViewModel), nameof(OnModelSlectedAndRemoveND));
            }
        }

        /// <summary>
        /// Quantity before the latest change, saved by OnChangeQtyAsync for UpdateCart's analytics
        /// and cleared when the update ends.
        /// </summary>
        string _qtyChk;
        /// <summary>
        /// Handles a picked quantity: classifies the change against QtyChk, locks the lists,
        /// colours the row and posts the update. Example: QtyChk "3" and Qty "1" give Decrease; Qty
        /// "0" gives Remove; "3" to "3" returns without a request.
        /// </summary>
        private async Task OnChangeQtyAsync(CartItem model)
        {
            // A Qty of "More" means the value is still being typed; DoneTyping calls back with the
            // typed number.
            if (model == null || (!string.IsNullOrWhiteSpace(model.Qty) && model.Qty.Equals("More", StringComparison.InvariantCultureIgnoreCase)))
                return;

            // When either value is blank the action is Unkown, and the update still goes ahead.
            if (!string.IsNullOrWhiteSpace(model.QtyChk) && !string.IsNullOrWhiteSpace(model.Qty))
            {
                if (model.QtyChk.Equals(model.Qty))
                    return;

                var oldQty = ConvertStringToInt(model.QtyChk);
                var newQty = ConvertStringToInt(model.Qty);

                // Non-numeric values count as 0 through ConvertStringToInt, so an unparsable new
                // quantity is classed as a removal.
                if (newQty == 0)
                    model.CartItemAction = CartItemAction.Remove;
                else if (oldQty > newQty)
                    model.CartItemAction = CartItemAction.Decrease;
                else
                    model.CartItemAction = CartItemAction.Increase;
            }
            else
                model.CartItemAction = CartItemAction.Unkown;

            Device.BeginInvokeOnMainThread(() => IsRefreshing = true);

            //Saving Qtychk to validate the change
            _qtyChk = model.QtyChk;

            // The old value has just been moved to _qtyChk; QtyChk and the title now take the new
            // value, so a repeated event with the same quantity returns early.
            model.QtyChk = model.Qty;
            model.SelectedQtyTitle = model.Qty;

            // Runs before UpdateCart is awaited, so every listed item stays locked until a reload
            // replaces the items.
            DisableItems();

            UpdateBkColor(model);
            await UpdateCart(model);
        }

        /// <summary>
        /// Completes a typed quantity. A blank entry on Android restores the previous value, into
        /// TypedQty when no AllowedQty entry contains it and into Qty otherwise. A non-blank entry
        /// replaces a "More" placeholder, and on iOS it is sent straight to OnChangeQtyAsync.
        /// </summary>
        private async Task DoneTyping(CartItem model)
        {
            if (string.IsNullOrWhiteSpace(model?.TypedQty))
            {
                //From Android
                if (Device.RuntimePlatform == Device.Android)
                {
                    // Example: if no AllowedQty entry contains BackupQty "12", FirstOrDefault
                    // returns null and "12" goes back into TypedQty. Contains matches substrings,
                    // so "1" would also match an entry "10".
                    if (string.IsNullOrWhiteSpace(model.AllowedQty.FirstOrDefault(x => x.Contains(model.BackupQty ?? model.QtyChk))))
                    {
                        model.TypedQty = model.BackupQty ?? model.QtyChk;
                    }
                    else model.Qty = model.BackupQty ?? model.QtyChk;
                }
                return;
            }

            if (model.Qty.Equals("More", StringComparison.InvariantCultureIgnoreCase))
            {
                model.Qty = model.TypedQty;
            }

            // Only iOS submits from here; on other platforms this method only updates Qty.
            if (Device.RuntimePlatform == Device.iOS)
                await OnChangeQtyAsync(model);
        }

        /// <summary>
        /// Colours the edited item and its matching next-delivery entry. Quantity "0" uses
        /// "failureColor"; otherwise the item gets "sucessColor", and the matching entry gets the
        /// same colour when IsND is true or "failureColor" when it is false. Items with no match
        /// are coloured alone.
        /// </summary>
        private void UpdateBkColor(CartItem model)
        {
            try
            {
                // Set before any check, so even an early return sends the following OnRefreshItems
                // through its delayed reload.
                ChangeBkColor = true;

                // Looks up the edited item in NextDelivery by ItemId; null when there is no
                // response, list or match.
                var orderedItem = Response?.Data?[0]?.NextDelivery?.FirstOrDefault(m => m.ItemId == model.ItemId);

                if (model == null || string.IsNullOrWhiteSpace(model.Qty))
                    return;

                if (model.Qty.Equals("0"))
                {
                    if (orderedItem != null)
                        orderedItem.BkColor = model.BkColor = (Color)Application.Current.Resources["failureColor"];
                    else
                        model.BkColor = (Color)Application.Current.Resources["failureColor"];
                }
                else if (orderedItem != null && model.IsND)
                    orderedItem.BkColor = model.BkColor = (Color)Application.Current.Resources["sucessColor"];
                else if (orderedItem != null && !model.IsND)
                {
                    model.BkColor = (Color)Application.Current.Resources["sucessColor"];
                    orderedItem.BkColor = (Color)Application.Current.Resources["failureColor"];
                }
                else
                    model.BkColor = (Color)Application.Current.Resources["sucessColor"];
            }
            catch (Exception ex)
            {
                _crashesService.LogError(ex, Settings.Username ?? string.Empty, nameof(CartPageViewModel), nameof(UpdateBkColor));
            }
        }

        /// <summary>
        /// Applies a chosen frequency and odd-week flag to the item, colours it and posts the
        /// update. A null model or blank frequency, as Cancel sends, does nothing.
        /// </summary>
        private async Task OnModelSelected(bool? isOdd, string frq, CartItem model)
        {
            if (model == null || string.IsNullOrWhiteSpace(frq))
                return;

            Device.BeginInvokeOnMainThread(() => IsRefreshing = true);

            model.Frequency = frq;
            // NextDelivery items also record the choice in SOFrequency.
            if (model is NextDelivery nd) nd.SOFrequency = frq;
            model.IsOdd = isOdd;

            UpdateBkColor(model);
            await UpdateCart(model);
        }

        /// <summary>
        /// Returns 0 for anything int.TryParse rejects. Example: "7" gives 7; "More", "" and null
        /// give 0.
        /// </summary>
        int ConvertStringToInt(string intString)
        {
            if (int.TryParse(intString, out int i))
                return i;

            return 0;
        }

        #endregion -- Private Helpers --

        #region -- Color Swap Background Flow --

        /// <summary>
        /// Restores the guest or signed-in connection flag and, when refresh is true, reloads the
        /// cart; the cross-sell list is not reloaded here.
        /// </summary>
        protected async override void OnInternetConnectionBack(bool refresh)
        {
            if (Settings.IsGuest)
            {
                HasInternetAndIsGuest = true;
                HasInternetAndIsNotGuest = false;
            }
            else
            {
                HasInternetAndIsGuest = false;
                HasInternetAndIsNotGuest = true;
            }

            if (refresh)
                await OnRefreshListing();
        }

        /// <summary>
        /// Runs the base handling first, then clears both tab flags.
        /// </summary>
        protected override void OnInternetConnectionLost()
        {
            base.OnInternetConnectionLost();
            HasInternetAndIsNotGuest = false;
            HasInternetAndIsGuest = false;
        }

        /// <summary>
        /// Reloads after an update. After a colour change it clears ChangeBkColor, waits one second
        /// with the new row colours on screen and reloads both listings. Otherwise it reloads the
        /// cart, and the cross-sell list only when the tab is not active.
        /// </summary>
        protected async Task OnRefreshItems()
        {
            if (ChangeBkColor)
            {
                ChangeBkColor = false;
                await Task.Delay(TimeSpan.FromSeconds(1));
                await OnRefreshListing();
                await OnRefreshCrossSellListing();
            }
            else
            {
                await OnRefreshListing();
                if (!IsActive)
                {
                    await OnRefreshCrossSellListing();
                }
            }
        }

        /// <summary>
        /// Full reload for the base listing flow: the cart, then the cross-sell list, then user
        /// analytics from the cart response when one was loaded.
        /// </summary>
        public override async Task OnRefreshItemListing()
        {
            Device.BeginInvokeOnMainThread(() => IsRefreshing = true);

            await OnRefreshListing();
            await OnRefreshCrossSellListing();

            if (Response != null)
            {
                _analyticsService.GA_SetUser(Response.CustomerGuid, Response.CustomerRegDate, Response.CustomerStatus);
            }

            Device.BeginInvokeOnMainThread(() => IsRefreshing = false);
        }

        #endregion -- Color Swap Background Flow --

        #region -- Check customer status --

        /// <summary>
        /// Fetches the customer status and returns it through SetStatus on status 200, recording a
        /// status-change analytics event for non-guests when it differs from Settings.Status. Any
        /// other reply or an exception returns an empty string, which OnRefreshListing treats as a
        /// status outside the get-started steps.
        /// </summary>
        async Task<string> CheckStatus()
        {
            try
            {
                var response = (await _dataService.GetCustomerStatus(Settings.NST, Settings.Token).ConfigureAwait(true));

                if (response != null)
                {
                    if (response.StatusCode == 200)
                    {
                        if (!Settings.Status.Equals(response.CustomerStatus) && !Settings.IsGuest)
                            _analyticsService.GA_SetUserStatus(response.CustomerStatus);

                        return SetStatus(response.CustomerStatus);
                    }
                }
            }
            catch (NoConnectivityException ncex)
            {
                _crashesService.LogError(ncex, Settings.Username ?? string.Empty, nameof(LoginPageViewModel), nameof(CheckStatus));
            }
            catch (EmptyResultException erex)
            {
                _crashesService.LogError(erex, Settings.Username ?? string.Empty, nameof(LoginPageViewModel), nameof(CheckStatus));
            }
            catch (TaskCanceledException tcex)
            {
                _crashesService.LogError(tcex, Settings.Username ?? string.Empty, nameof(LoginPageViewModel), nameof(CheckStatus));
            }
            catch (TimeoutRejectedException trex)
            {
                _crashesService.LogError(trex, Settings.Username ?? string.Empty, nameof(LoginPageViewModel), nameof(CheckStatus));
            }
            catch (Exception ex)
            {
                _crashesService.LogError(ex, Settings.Username ?? string.Empty, nameof(LoginPageViewModel), nameof(CheckStatus));
            }

            // Reached only on failure paths; clears the busy indicator the caller may have set.
            Device.BeginInvokeOnMainThread(() => IsRefreshing = false);
            return string.Empty;
        }
        #endregion -- Check customer status --
    }
}
