/*
 * Backs the order confirmation screen: it loads the customer's status, confirmation texts, cart
 * totals, payment and delivery details into bindable string properties, applies or removes a cart
 * coupon, and submits the order. OnRefreshListing is the loader. It runs when the page is
 * navigated to, and again when the tab becomes active without a navigation; _viaNavigating decides
 * which of the two triggers it, so one arrival does not load twice. Confirm first checks whether
 * the customer is in a Pending status, which sends them straight to the welcome page, and
 * otherwise asks the server to validate the order. Coupon changes go through ApplyCouponAction,
 * which reloads everything through OnRefreshListing on success, and IsRefreshingListing is the
 * busy flag these methods share.
 */
namespace EldeVia.ViewModels {
    using Acr.UserDialogs;

    using Polly.Timeout;

    using Prism;
    using Prism.Commands;
    using Prism.Navigation;

    using Rg.Plugins.Popup.Contracts;

    using EldeVia.Exceptions;
    using EldeVia.Extensions;
    using EldeVia.Models;
    using EldeVia.Services.Analytics;
    using EldeVia.Services.Api;
    using EldeVia.Services.Crashes;

    using System;
    using System.Collections.Generic;
    using System.Threading;
    using System.Threading.Tasks;
    using System.Windows.Input;

    using Xamarin.Forms;

    /// <summary>
    /// Implements IActiveAware so a tab host can set IsActive. Every bindable property below raises
    /// OnPropertyChanged only when the new value differs from the stored one.
    /// </summary>
    public class ConfirmOrderPageViewModel : BaseConnectedVM, IActiveAware {
        #region Commands

        /// <summary>
        /// The commands are created once in the constructor; their setters still raise change
        /// notification, so a binding would see a replaced command.
        /// </summary>
        ICommand confirmCommand;
        public ICommand ConfirmCommand { get => confirmCommand; set { if (object.Equals(confirmCommand, value)) { return; } confirmCommand = value; OnPropertyChanged(nameof(ConfirmCommand)); } }

        ICommand editDeliveryCommand;
        public ICommand EditDeliveryCommand { get => editDeliveryCommand; set { if (object.Equals(editDeliveryCommand, value)) { return; } editDeliveryCommand = value; OnPropertyChanged(nameof(EditDeliveryCommand)); } }

        ICommand editPaymentCommand;
        public ICommand EditPaymentCommand { get => editPaymentCommand; set { if (object.Equals(editPaymentCommand, value)) { return; } editPaymentCommand = value; OnPropertyChanged(nameof(EditPaymentCommand)); } }

        ICommand editOrderCommand;
        public ICommand EditOrderCommand { get => editOrderCommand; set { if (object.Equals(editOrderCommand, value)) { return; } editOrderCommand = value; OnPropertyChanged(nameof(EditOrderCommand)); } }

        ICommand applyCouponCommand;
        public ICommand ApplyCouponCommand { get => applyCouponCommand; set { if (object.Equals(applyCouponCommand, value)) { return; } applyCouponCommand = value; OnPropertyChanged(nameof(ApplyCouponCommand)); } }

        ICommand deleteCouponCommand;
        public ICommand DeleteCouponCommand { get => deleteCouponCommand; set { if (object.Equals(deleteCouponCommand, value)) { return; } deleteCouponCommand = value; OnPropertyChanged(nameof(DeleteCouponCommand)); } }

        #endregion

        #region Model

        /// <summary>
        /// The three ReturnItem responses are kept whole and replaced on every OnRefreshListing;
        /// Confirm reuses the loaded CartItems for its checkout analytics instead of fetching the
        /// cart again.
        /// </summary>
        ReturnItem<CartItems> cartItems;
        public ReturnItem<CartItems> CartItems { get => cartItems; set { if (Equals(CartItems, value)) { return; } cartItems = value; OnPropertyChanged(nameof(CartItems)); } }

        ReturnItem<PaymentInfo> paymentInfo;
        public ReturnItem<PaymentInfo> PaymentInfo { get => paymentInfo; set { if (Equals(PaymentInfo, value)) { return; } paymentInfo = value; OnPropertyChanged(nameof(PaymentInfo)); } }

        ReturnItem<CustomerInfo> deliveryInfo;
        public ReturnItem<CustomerInfo> DeliveryInfo { get => deliveryInfo; set { if (Equals(DeliveryInfo, value)) { return; } deliveryInfo = value; OnPropertyChanged(nameof(DeliveryInfo)); } }

        /// <summary>
        /// Confirmation response from GetConfirmation_GS. When it has data, its ListName is
        /// defaulted and its HTML texts are copied to the inherited HTMLAboveTitle and
        /// HTMLBelowTitle.
        /// </summary>
        ReturnItem<Confirmation> response;
        public ReturnItem<Confirmation> Response { get => response; set { if (object.Equals(Response, value)) { return; } response = value; OnPropertyChanged(nameof(Response)); } }

        /// <summary>
        /// Recreated on each OnRefreshListing; its token is handed only to the confirmation
        /// request.
        /// </summary>
        CancellationTokenSource userCancellationSource;

        /// <summary>
        /// The display strings below are built with their labels already prefixed, for example
        /// "Num.: " followed by the card value, so the view binds them directly.
        /// </summary>
        string cardNumber;
        public string CardNumber { get => cardNumber; set { if (string.Equals(cardNumber, value, StringComparison.Ordinal)) { return; } cardNumber = value; OnPropertyChanged(nameof(CardNumber)); } }

        /// <summary>
        /// Read from Settings on every access and never raises a change notification, so a binding
        /// sees a new value only when the view reads it again.
        /// </summary>
        public bool IsSalesRepMode => Settings.IsSalesRep;

        /// <summary>
        /// The totals hold the server's formatted dollar strings, or the placeholder "--Nul--" when
        /// the server sends a blank value.
        /// </summary>
        string subTotal;
        public string SubTotal { get => subTotal; set { if (string.Equals(subTotal, value, StringComparison.Ordinal)) { return; } subTotal = value; OnPropertyChanged(nameof(SubTotal)); } }

        string shippingTotal;
        public string ShippingTotal { get => shippingTotal; set { if (string.Equals(shippingTotal, value, StringComparison.Ordinal)) { return; } shippingTotal = value; OnPropertyChanged(nameof(ShippingTotal)); } }

        string orderTotal;
        public string OrderTotal { get => orderTotal; set { if (string.Equals(orderTotal, value, StringComparison.Ordinal)) { return; } orderTotal = value; OnPropertyChanged(nameof(OrderTotal)); } }

        /// <summary>
        /// Starts as an empty string rather than null and is overwritten from the first cart row on
        /// each load that has data.
        /// </summary>
        string deliveryFeeMsg = string.Empty;
        public string DeliveryFeeMsg { get => deliveryFeeMsg; set { if (string.Equals(deliveryFeeMsg, value, StringComparison.Ordinal)) { return; } deliveryFeeMsg = value; OnPropertyChanged(nameof(DeliveryFeeMsg)); } }

        string cardExpiration;
        public string CardExpiration { get => cardExpiration; set { if (string.Equals(cardExpiration, value, StringComparison.Ordinal)) { return; } cardExpiration = value; OnPropertyChanged(nameof(CardExpiration)); } }

        string paymentCityStateZip;
        public string PaymentCityStateZip { get => paymentCityStateZip; set { if (string.Equals(paymentCityStateZip, value, StringComparison.Ordinal)) { return; } paymentCityStateZip = value; OnPropertyChanged(nameof(PaymentCityStateZip)); } }

        string deliveryCityStateZip;
        public string DeliveryCityStateZip { get => deliveryCityStateZip; set { if (string.Equals(deliveryCityStateZip, value, StringComparison.Ordinal)) { return; } deliveryCityStateZip = value; OnPropertyChanged(nameof(DeliveryCityStateZip)); } }

        string customerMail;
        public string CustomerMail { get => customerMail; set { if (string.Equals(customerMail, value, StringComparison.Ordinal)) { return; } customerMail = value; OnPropertyChanged(nameof(CustomerMail)); } }

        string customerPhone;
        public string CustomerPhone { get => customerPhone; set { if (string.Equals(customerPhone, value, StringComparison.Ordinal)) { return; } customerPhone = value; OnPropertyChanged(nameof(CustomerPhone)); } }

        /// <summary>
        /// Set to true for three seconds after a failed coupon attempt, then cleared together with
        /// CouponErrorText.
        /// </summary>
        bool showCouponError;
        public bool ShowCouponError { get => showCouponError; set { if (showCouponError == value) { return; } showCouponError = value; OnPropertyChanged(nameof(ShowCouponError)); } }

        /// <summary>
        /// Expanded together with the error message, and collapsed after a coupon is accepted.
        /// </summary>
        bool cuponEntryExpanded;
        public bool CuponEntryExpanded { get => cuponEntryExpanded; set { if (cuponEntryExpanded == value) { return; } cuponEntryExpanded = value; OnPropertyChanged(nameof(CuponEntryExpanded)); } }

        bool couponIsBusy;
        public bool CouponIsBusy { get => couponIsBusy; set { if (couponIsBusy == value) { return; } couponIsBusy = value; OnPropertyChanged(nameof(CouponIsBusy)); } }

        /// <summary>
        /// Set to true only by the CouponCode setter, when the code is not blank. ApplyCouponAction
        /// clears it while a create request runs and refuses to start a create while it is false,
        /// so it also serves as the in-flight guard for creates.
        /// </summary>
        bool cpnBtnIsEnabled;
        public bool CpnBtnIsEnabled { get => cpnBtnIsEnabled; set { if (cpnBtnIsEnabled == value) { return; } cpnBtnIsEnabled = value; OnPropertyChanged(nameof(CpnBtnIsEnabled)); } }

        /// <summary>
        /// Guard for delete requests: true means a delete may start. It starts true, is cleared
        /// when a delete begins, and is set back in the response and exception branches of
        /// ApplyCouponAction.
        /// </summary>
        bool deleteCoupon = true;
        public bool _deleteCoupon { get => deleteCoupon; set { if (deleteCoupon == value) { return; } deleteCoupon = value; OnPropertyChanged(nameof(_deleteCoupon)); } }

        string couponErrorText;
        public string CouponErrorText { get => couponErrorText; set { if (string.Equals(couponErrorText, value, StringComparison.Ordinal)) { return; } couponErrorText = value; OnPropertyChanged(nameof(CouponErrorText)); } }

        string couponCode;
        /// <summary>
        /// Blank or whitespace input is stored as an empty string and disables the coupon button;
        /// any other text is stored as typed and enables it. For example, setting "  " while the
        /// code is "AB" stores "" and sets CpnBtnIsEnabled to false. The equality check runs on the
        /// raw value, before this normalisation.
        /// </summary>
        public string CouponCode {
            get => couponCode;
            set {
                if (string.Equals(couponCode, value, StringComparison.Ordinal)) { return; }
                if (string.IsNullOrWhiteSpace(value)) {
                    couponCode = string.Empty;
                    OnPropertyChanged(nameof(CouponCode));
                    CpnBtnIsEnabled = false;
                } else {
                    couponCode = value;
                    OnPropertyChanged(nameof(CouponCode));
                    CpnBtnIsEnabled = true;
                }
            }
        }

        /// <summary>
        /// Busy flag for the whole page. Confirm and OnRefreshListing raise it at their start and
        /// lower it through the main thread when they finish or fail.
        /// </summary>
        bool isRefreshingListing;
        public bool IsRefreshingListing { get => isRefreshingListing; set { if (isRefreshingListing == value) { return; } isRefreshingListing = value; OnPropertyChanged(nameof(IsRefreshingListing)); } }


        /// <summary>
        /// True only when the last confirmation response passed ResponseExtensions.DataIsNotNull;
        /// it gates the title and HTML texts.
        /// </summary>
        bool topContentIsVisible;
        public bool TopContentIsVisible { get => topContentIsVisible; set { if (topContentIsVisible == value) { return; } topContentIsVisible = value; OnPropertyChanged(nameof(TopContentIsVisible)); } }

        #endregion

        #region View Base

        /// <summary>
        /// Raised before the reload logic in RaiseIsActiveChangedAsync, so listeners see every
        /// change even when no reload follows.
        /// </summary>
        public event EventHandler IsActiveChanged;

        bool _isActive;
        /// <summary>
        /// Changes go through SetProperty with a callback, so RaiseIsActiveChangedAsync runs only
        /// when the value differs. The outer check skips SetProperty entirely for equal values.
        /// </summary>
        public bool IsActive {
            get => _isActive;
            set {
                if (_isActive != value) {
                    SetProperty(ref _isActive, value, async () => { await RaiseIsActiveChangedAsync(); });
                }
            }
        }

        /// <summary>
        /// On activation, the page reloads only when _viaNavigating is false, that is, when the tab
        /// was selected rather than navigated to, because OnNavigatingTo already loads in that
        /// case. On deactivation, _viaNavigating is cleared so the next selection counts as a tab
        /// switch. Example: after OnNavigatingTo sets the flag, an activation sends nothing and
        /// does not reload. A deactivation then clears the flag, and the next activation logs the
        /// tab event and reloads once.
        /// </summary>
        protected virtual async System.Threading.Tasks.Task RaiseIsActiveChangedAsync() {
            IsActiveChanged?.Invoke(this, EventArgs.Empty);

            if (IsActive) {
                if (!_viaNavigating) {
                    _analyticsService.GA_TabNavigation("CartTab", "ConfirmOrderPage");
                    await OnRefreshListing();
                }
            } else
                _viaNavigating = false;
        }

        /// <summary>
        /// Starts true, so an activation that follows the first navigation does not load on top of
        /// it; OnNavigatingTo sets it again on each navigation.
        /// </summary>
        bool _viaNavigating = true;
        #endregion
        #region Constructors

        public ConfirmOrderPageViewModel(IDataServices dataService, INavigationService navigationService, ICrashesService crashesService, IAnalyticsService analyticsService, IUserDialogs userDialog, IPopupNavigation popupNavigation)
            : base(dataService, navigationService, crashesService, analyticsService, userDialog, popupNavigation) {
            // Each command wraps its task in an async lambda. None has a CanExecute, so repeated
            // taps are held off only by the coupon flags inside ApplyCouponAction.
            ConfirmCommand = new Command(async () => await Confirm());
            EditDeliveryCommand = new Command(async () => await EditDelivery());
            EditPaymentCommand = new Command(async () => await EditPayment());
            EditOrderCommand = new Command(async () => await EditOrder());
            ApplyCouponCommand = new Command(async () => await ApplyCoupon());
            DeleteCouponCommand = new Command(async () => await DeleteCoupon());
        }
        #endregion
        #region Abstract methods implementation

        /// <summary>
        /// Loading is driven from OnNavigatingTo and IsActive, so these overrides do nothing.
        /// </summary>
        public override void OnNavigatedFrom(INavigationParameters parameters) {
        }

        public override void OnNavigatedTo(INavigationParameters parameters) {
        }

        /// <summary>
        /// async void because the overridden method returns void. It marks the arrival as a
        /// navigation before loading, so the activation that follows does not reload a second time.
        /// </summary>
        public override async void OnNavigatingTo(INavigationParameters parameters) {
            _viaNavigating = true;
            await OnRefreshListing();
        }
        #endregion
        #region Methods

        /// <summary>
        /// Pops back to the root of the navigation stack rather than to the previous page.
        /// </summary>
        public async System.Threading.Tasks.Task EditOrder() {
            await _navigationService.GoBackToRootAsync();
        }

        /// <summary>
        /// Both edit methods pass an isEdit value of true to the target page.
        /// </summary>
        public async System.Threading.Tasks.Task EditPayment() {
            await _navigationService.NavigateAsync("PaymentPage", new NavigationParameters { { "isEdit", true } });
        }

        public async System.Threading.Tasks.Task EditDelivery() {
            await _navigationService.NavigateAsync("DeliveryInfoPage", new NavigationParameters { { "isEdit", true } });
        }

        #endregion
        #region Tasks

        /// <summary>
        /// Submits the order. The busy flag is raised on the main thread before any request is
        /// sent.
        /// </summary>
        public async System.Threading.Tasks.Task Confirm() {
            // Without a connection, the busy flag is lowered and an alert is shown on the main
            // thread, and no request is sent.
            if (IsDisconnected()) {
                Device.BeginInvokeOnMainThread(async () => {
                    IsRefreshingListing = false;
                    await _userDialog.AlertAsync("Please check your internet connection and try again.", "Conectivity Issues", null);
                });

                return;
            }

            Device.BeginInvokeOnMainThread(() => { IsRefreshingListing = true; });

            try {
                ReturnItem<Dummy> validationResponse;

                try {
                    // A customer who is not a guest and whose status starts with Pending gets the
                    // checkout analytics and goes straight to the welcome page; server validation
                    // is skipped for them.
                    var response = await _dataService.GetCustomerStatus(Settings.NST, Settings.Token);

                    if (response is not null
                        && response.StatusCode == 200
                        && response.CustomerStatus.StartsWith("Pending", StringComparison.InvariantCultureIgnoreCase)
                        && !Settings.IsGuest) {

                        // The loaded cart is used when it is a 200 response whose first row has
                        // NextDelivery items. The cart is fetched again only when none was loaded
                        // at all, so a loaded but unusable cart sends no checkout event.
                        if (this.CartItems != null && this.CartItems.StatusCode == 200 && this.CartItems.Data?[0]?.NextDelivery is not null) {
                            foreach (var ni in this.CartItems.Data[0].NextDelivery) {
                                // Qty arrives as text. Each quantity that parses as an int is
                                // copied to QtyAnalytics; one that does not, such as "2.5", keeps
                                // its previous QtyAnalytics.
                                if (int.TryParse(ni.Qty, out var qtyAnalytics)) { ni.QtyAnalytics = qtyAnalytics; }
                            }

                            _analyticsService.GA_Checkout_Completed(this.CartItems?.Data, this.CartItems?.CustomerGuid);
                        } else if (this.CartItems == null) {
                            // A failure while fetching the cart is logged and does not stop the
                            // status event and navigation below.
                            try {
                                var cart = await _dataService.GetCart(Settings.NST, Settings.Token);
                                if (cart is not null && cart.StatusCode == 200 && cart.Data?[0]?.NextDelivery != null) {
                                    foreach (var ni in cart.Data[0].NextDelivery) {
                                        if (int.TryParse(ni.Qty, out var qtyAnalytics)) { ni.QtyAnalytics = qtyAnalytics; }
                                    }

                                    _analyticsService.GA_Checkout_Completed(cart?.Data, cart?.CustomerGuid);
                                }
                            } catch (Exception ex) { _crashesService.LogError(ex, Settings.Username ?? string.Empty, "DeliveryInfoPageViewModel", "Confirm.GetCart"); }
                        }

                        _analyticsService.GA_SetUserStatus(SetStatus(response.CustomerStatus));
                        // Modal navigation to the welcome page, followed by a return before the
                        // server validation below.
                        await _navigationService.NavigateAsync("WelcomePage", useModalNavigation: true);

                        return;
                    } else
                        validationResponse = null;
                } catch (Exception ex) { _crashesService.LogError(ex, Settings.Username ?? string.Empty, "ConfirmOrderPageViewModel", "Confirm.GetCustomerStatus"); }

                // Server validation of the order: 200 opens the welcome page, 422 shows the
                // returned errors, and any other status or a null response shows nothing.
                validationResponse = await _dataService.ValidateConfirm_GS(Settings.NST, Settings.Token);

                if (validationResponse is not null && validationResponse.StatusCode == 200) {
                    await _navigationService.NavigateAsync("WelcomePage", useModalNavigation: true);
                } else if (validationResponse is not null && validationResponse.StatusCode == 422) {
                    var alertMessage = string.Empty;

                    // Errors are joined one per line, each followed by a newline; for example,
                    // ["A","B"] gives "A", newline, "B", newline. A null ErrorList leaves the
                    // message empty.
                    if (validationResponse.ErrorList is not null) {
                        foreach (var el in validationResponse.ErrorList) {
                            alertMessage += el + Environment.NewLine;
                        }
                    }

                    await _userDialog.AlertAsync(alertMessage, null, null);
                }
            } catch (NoConnectivityException exc) {
                _crashesService.LogError(exc, Settings.Username ?? string.Empty, "ConfirmOrderPageViewModel", "Confirm");
                await _userDialog.AlertAsync("There was a communication error, request timed out, please try to submit again.", "Communication Error", null);
            } catch (EmptyResultException erc) { _crashesService.LogError(erc, Settings.Username ?? string.Empty, "ConfirmOrderPageViewModel", "Confirm"); }
            catch (TimeoutRejectedException trex) {
                _crashesService.LogError(trex, Settings.Username ?? string.Empty, "ConfirmOrderPageViewModel", "Confirm");
                await _userDialog.AlertAsync("There was a communication error, request timed out, please try to submit again.", "Communication Error", null);
            } catch (Exception ex) {
                _crashesService.LogError(ex, Settings.Username ?? string.Empty, "ConfirmOrderPageViewModel", "Confirm");
                await _userDialog.AlertAsync(ex.Message, null, null);
            }

            // Runs on every path that reaches the end of the method, including the caught
            // exceptions.
            Device.BeginInvokeOnMainThread(() => { IsRefreshingListing = false; });
        }

        /// <summary>
        /// Loads in a fixed order: customer status, confirmation texts, then cart, payment and
        /// delivery, then status again. The first two stages each have their own try, so a failure
        /// there is logged and loading continues. The cart, payment and delivery loads share one
        /// try, so an exception in one stops the ones after it.
        /// </summary>
        public async System.Threading.Tasks.Task OnRefreshListing() {
            // Returns without touching the busy flag or any data when offline.
            if (IsDisconnected()) { return; }

            Device.BeginInvokeOnMainThread(() => { IsRefreshingListing = true; });

            // ----- First check if customer's status has been set to the [pending] state
            // ----- If yes, there is no need for loading the main items, as they will not be populated in response
            try {
                var status = await _dataService.GetCustomerStatus(Settings.NST, Settings.Token);

                if (status is not null && status.StatusCode == 200) {
                    // The return value of SetStatus is not used here; only Confirm passes it on to
                    // analytics.
                    SetStatus(status.CustomerStatus);

                    if (status.CustomerStatus.StartsWith("Pending", StringComparison.InvariantCultureIgnoreCase)) {
                        Device.BeginInvokeOnMainThread(() => { IsRefreshingListing = false; });
                        return;
                    }
                }
            } catch (Exception ex) { _crashesService.LogError(ex, Settings.Username ?? string.Empty, "ConfirmOrderPageViewModel", "OnRefreshListing.GetCustomerStatus"); }

            try {
                // A fresh CancellationTokenSource replaces the previous one on each load; only the
                // confirmation request receives its token.
                this.userCancellationSource = new CancellationTokenSource();
                this.Response = await _dataService.GetConfirmation_GS(Settings.NST, Settings.Token, this.userCancellationSource.Token);

                this.TopContentIsVisible = ResponseExtensions.DataIsNotNull(PrismApplicationBase.Current, this.Response);

                if (this.TopContentIsVisible) {
                    // A blank list name falls back to "Confirm Your Order".
                    if (string.IsNullOrWhiteSpace(this.Response.ListName)) { this.Response.ListName = "Confirm Your Order"; }

                    this.HTMLBelowTitle = this.Response.HTMLBelowTitle;
                    this.HTMLAboveTitle = this.Response.HTMLAboveTitle;
                }
            } catch (NoConnectivityException exc) {
                _crashesService.LogError(exc, Settings.Username ?? string.Empty, "ConfirmOrderPageViewModel", "Confirm");
            } catch (EmptyResultException exc) {
                _crashesService.LogError(exc, Settings.Username ?? string.Empty, "ConfirmOrderPageViewModel", "Confirm");
            } catch (TaskCanceledException tce) {
                _crashesService.LogError(tce, Settings.Username ?? string.Empty, "ConfirmOrderPageViewModel", "Confirm");
            } catch (TimeoutRejectedException trex) {
                // At this stage only a timeout is shown to the user; the other failures are logged
                // and the cart load still runs.
                await Application.Current.MainPage.DisplayAlert("Communication Error", "There was a communication error, request timed out, please try to submit again.", "OK");
                _crashesService.LogError(trex, Settings.Username ?? string.Empty, "ConfirmOrderPageViewModel", "Confirm");
            } catch (Exception ex) {
                _crashesService.LogError(ex, Settings.Username ?? string.Empty, "ConfirmOrderPageViewModel", "Confirm");
            }

            try {
                // Settings.Status is compared as exact, case-sensitive text. The three get-started
                // states read the cart from GetCart_GS, and every other status reads it from
                // GetCart. A null Settings.Status throws here and is caught below, which skips the
                // cart, payment and delivery loads.
                if (Settings.Status.Equals("Get Started-Delivery Zip Complete")
                    || Settings.Status.Equals("Get Started-Delivery Address Complete")
                    || Settings.Status.Equals("Get Started-Payment Info Complete"))
                    CartItems = await _dataService.GetCart_GS(Settings.NST, Settings.Token);
                else
                    CartItems = await _dataService.GetCart(Settings.NST, Settings.Token);

                // The badge is updated from any non-null cart response, before its data is
                // checked.
                if (CartItems is not null) { AppExtensions.UpdateCartBadge(PrismApplicationBase.Current, CartItems.TotalQtyInND, Settings.IsGuest); }

                if (ResponseExtensions.DataIsNotNull(PrismApplicationBase.Current, CartItems)) {
                    // The totals are assigned through the main thread queue, so they may land
                    // after the payment request below has started.
                    Device.BeginInvokeOnMainThread(() => {
                        DeliveryFeeMsg = CartItems.Data[0].DeliveryFeeMsg;

                        // Each blank total shows "--Nul--" instead of an empty label; a
                        // SubTotalWithDollarSign such as "$12.50" is shown as it is.
                        if (string.IsNullOrWhiteSpace(CartItems.Data[0].SubTotalWithDollarSign)) { SubTotal = "--Nul--"; } else { SubTotal = CartItems.Data[0].SubTotalWithDollarSign; }
                        if (string.IsNullOrWhiteSpace(CartItems.Data[0].ShippingTotalWithDollarSign)) { ShippingTotal = "--Nul--"; } else { ShippingTotal = CartItems.Data[0].ShippingTotalWithDollarSign; }
                        if (string.IsNullOrWhiteSpace(CartItems.Data[0].OrderTotalWithDollarSign)) { OrderTotal = "--Nul--"; } else { OrderTotal = CartItems.Data[0].OrderTotalWithDollarSign; }
                    });
                }

                PaymentInfo = await _dataService.GetPaymentInfo(Settings.NST, Settings.Token);

                // A payment response with data but a non-200 status shows its first error. An
                // empty ErrorList would throw here and be caught below, and delivery would then
                // not load.
                if (ResponseExtensions.DataIsNotNull(PrismApplicationBase.Current, PaymentInfo)) {
                    if (PaymentInfo.StatusCode == 200) {
                        CardNumber = "Num.: " + PaymentInfo.Data[0].CardNumber;
                        CardExpiration = "Exp.: " + PaymentInfo.Data[0].ExpMonth + " / " + PaymentInfo.Data[0].ExpYear;
                        // Example: City "A", State "B" and Postal "C" give "A, B C"; the delivery
                        // address below is built the same way.
                        PaymentCityStateZip = PaymentInfo.Data[0].City + ", " + PaymentInfo.Data[0].State + " " + PaymentInfo.Data[0].Postal;
                    } else { await Application.Current.MainPage.DisplayAlert("Error", PaymentInfo.ErrorList[0], "OK"); }
                }

                // Delivery details always come from the get-started endpoint, whatever the status,
                // unlike the cart above.
                DeliveryInfo = await _dataService.GetDeliveryInfo_GS(Settings.NST, Settings.Token);

                if (ResponseExtensions.DataIsNotNull(PrismApplicationBase.Current, DeliveryInfo)) {
                    if (DeliveryInfo.StatusCode == 200) {
                        CustomerMail = "Email: " + DeliveryInfo.Data[0].Email;
                        CustomerPhone = "Primay Phone: " + DeliveryInfo.Data[0].Phone1 + " " + DeliveryInfo.Data[0].Phone1Type;
                        DeliveryCityStateZip = DeliveryInfo.Data[0].City + ", " + DeliveryInfo.Data[0].State + " " + DeliveryInfo.Data[0].Postal;
                    } else { await Application.Current.MainPage.DisplayAlert("Error", DeliveryInfo.ErrorList[0], "OK"); }
                }

                // Status is read once more after the loads and passed to SetStatus; a null
                // response skips this.
                var response = await _dataService.GetCustomerStatus(Settings.NST, Settings.Token);

                if (response is not null)
                    SetStatus(response.CustomerStatus);
            } catch (NoConnectivityException exc) {
                // Each catch lowers the busy flag right away; the delayed lowering at the end
                // still runs afterwards.
                Device.BeginInvokeOnMainThread(() => { IsRefreshingListing = false; });
                _crashesService.LogError(exc, Settings.Username ?? string.Empty, "ConfirmOrderPageViewModel", "Confirm");
            } catch (EmptyResultException exc) {
                Device.BeginInvokeOnMainThread(() => { IsRefreshingListing = false; });
                _crashesService.LogError(exc, Settings.Username ?? string.Empty, "ConfirmOrderPageViewModel", "Confirm");
            } catch (TaskCanceledException tce) {
                Device.BeginInvokeOnMainThread(() => { IsRefreshingListing = false; });
                _crashesService.LogError(tce, Settings.Username ?? string.Empty, "ConfirmOrderPageViewModel", "Confirm");
            } catch (TimeoutRejectedException trex) {
                Device.BeginInvokeOnMainThread(() => { IsRefreshingListing = false; });
                await Application.Current.MainPage.DisplayAlert("Communication Error", "There was a communication error, request timed out, please try to submit again.", "OK");
                _crashesService.LogError(trex, Settings.Username ?? string.Empty, "ConfirmOrderPageViewModel", "Confirm");
            } catch (Exception ex) {
                Device.BeginInvokeOnMainThread(() => { IsRefreshingListing = false; });
                _crashesService.LogError(ex, Settings.Username ?? string.Empty, "ConfirmOrderPageViewModel", "Confirm");
            }

            // A 200 ms pause before the final lowering of the busy flag, which runs on every path
            // that gets past the offline and Pending returns.
            await Task.Delay(200);
            Device.BeginInvokeOnMainThread(() => { IsRefreshingListing = false; });
        }

        /// <summary>
        /// Delete and create share one method and are told apart by the UpdateType value sent to
        /// the server.
        /// </summary>
        public async System.Threading.Tasks.Task DeleteCoupon() {
            await ApplyCouponAction("Delete");
        }

        public async System.Threading.Tasks.Task ApplyCoupon() {
            await ApplyCouponAction("Create");
        }

        /// <summary>
        /// Only "Create" is compared explicitly, so any other non-blank action, such as "Delete",
        /// takes the delete branches and uses the delete guard.
        /// </summary>
        public async System.Threading.Tasks.Task ApplyCouponAction(string action) {
            if (IsDisconnected()) { return; }
            if (string.IsNullOrWhiteSpace(action)) { return; }

            ShowCouponError = false;

            // A blank code is rejected locally: the error shows for three seconds and then clears,
            // and no request is sent.
            if (action.Equals("Create") && string.IsNullOrWhiteSpace(CouponCode)) {
                CouponErrorText = "Invalid Coupon Code.";

                Device.BeginInvokeOnMainThread(() => { CuponEntryExpanded = ShowCouponError = true; });
                await Task.Delay(TimeSpan.FromSeconds(3));
                CouponErrorText = string.Empty;
                ShowCouponError = false;

                return;
            }

            if (action.Equals("Create")) {
                // A create is refused while the button flag is false, which covers a create
                // already in progress.
                if (!CpnBtnIsEnabled) { return; }
                Device.BeginInvokeOnMainThread(() => { CpnBtnIsEnabled = false; CouponIsBusy = true; });
            } else {
                if (!_deleteCoupon) { return; }
                Device.BeginInvokeOnMainThread(() => { _deleteCoupon = false; });
            }

            // For a delete, the current CouponCode entry is sent as it stands, which may be empty.
            Dictionary<string, string> couponParameters =
                    new Dictionary<string, string> {
                        { "CouponCode", CouponCode },
                        { "UpdateType", action },
                    };

            try {
                var response = await _dataService.UpdateCartCoupon(Settings.NST, Settings.Token, couponParameters);

                if (response is not null) {
                    if (response.StatusCode == 200) {
                        // On success the whole page reloads, so the totals reflect the coupon
                        // before the entry is reset.
                        await OnRefreshListing();

                        if (action.Equals("Create")) {
                            CouponCode = string.Empty;
                            CuponEntryExpanded = false;
                            CpnBtnIsEnabled = CouponIsBusy = false;
                        } else { Device.BeginInvokeOnMainThread(() => { _deleteCoupon = true; }); }
                    } else {
                        if (action.Equals("Create")) {
                            CouponIsBusy = false;
                            // The first server error is shown for three seconds; an empty
                            // ErrorList would throw and be handled by the general catch.
                            CouponErrorText = response.ErrorList[0];

                            CuponEntryExpanded = ShowCouponError = true;
                            await Task.Delay(TimeSpan.FromSeconds(3));

                            CouponErrorText = string.Empty;
                            ShowCouponError = false;
                        } else { Device.BeginInvokeOnMainThread(() => { _deleteCoupon = true; }); }
                    }
                }
            } catch (NoConnectivityException exc) {
                // Each failure clears CouponIsBusy for a create, or restores _deleteCoupon for a
                // delete; only a timeout alerts the user.
                if (action.Equals("Create")) {
                    Device.BeginInvokeOnMainThread(() => {
                        CouponErrorText = string.Empty;
                        CouponIsBusy = false;
                    });
                } else { Device.BeginInvokeOnMainThread(() => { _deleteCoupon = true; }); }

                _crashesService.LogError(exc, Settings.Username ?? string.Empty, "CartPageViewModel", "ApplyCouponAction");
            } catch (EmptyResultException exc) {
                if (action.Equals("Create")) {
                    Device.BeginInvokeOnMainThread(() => { CouponIsBusy = false; });
                } else { Device.BeginInvokeOnMainThread(() => { _deleteCoupon = true; }); }

                _crashesService.LogError(exc, Settings.Username ?? string.Empty, "CartPageViewModel", "ApplyCouponAction");
            } catch (TaskCanceledException tce) {
                if (action.Equals("Create")) {
                    Device.BeginInvokeOnMainThread(() => { CouponIsBusy = false; });
                } else { Device.BeginInvokeOnMainThread(() => { _deleteCoupon = true; }); }

                _crashesService.LogError(tce, Settings.Username ?? string.Empty, "CartPageViewModel", "ApplyCouponAction");
            } catch (TimeoutRejectedException trex) {
                if (action.Equals("Create")) {
                    Device.BeginInvokeOnMainThread(() => { CouponIsBusy = false; });
                } else { Device.BeginInvokeOnMainThread(() => { _deleteCoupon = true; }); }

                await Application.Current.MainPage.DisplayAlert("Communication Error", "There was a communication error, request timed out, please try to submit again.", "OK");
                _crashesService.LogError(trex, Settings.Username ?? string.Empty, "CartPageViewModel", "ApplyCouponAction");
            } catch (Exception ex) {
                if (action.Equals("Create")) {
                    Device.BeginInvokeOnMainThread(() => { CouponIsBusy = false; });
                } else { Device.BeginInvokeOnMainThread(() => { _deleteCoupon = true; }); }

                _crashesService.LogError(ex, Settings.Username ?? string.Empty, "CartPageViewModel", "ApplyCouponAction");
            }

            // Reached on every path out of the try, including a null response.
            CouponIsBusy = false;
        }
        #endregion

        /// <summary>
        /// Regaining the connection does not trigger a reload from this view model.
        /// </summary>
        protected override void OnInternetConnectionBack(bool refresh) { }
    }
}
