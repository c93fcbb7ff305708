/*
 * Backs a payment form: it loads the saved card and billing address from the data service, lets
 * the user edit them or fill card data from a camera scan, checks the input and posts it back.
 * Each of the ten editable fields pairs a live value with a snapshot taken at load time and an
 * "unchanged" flag. Each setter compares the new value against its snapshot, recomputes whether
 * the submit button is enabled, and raises the edit mode to address or full; Submit sends that
 * mode as the update type. GetPaymentInfo must assign the fields before it resets the edit mode to
 * none, because the setters themselves raise it. Navigation hooks, the active-tab callback and the
 * refresh hook decide when data is reloaded, and Submit picks the next page from the stored
 * customer status.
 */
using Acr.UserDialogs;
using Polly.Timeout;
using Prism;
using Prism.Events;
using Prism.Navigation;
using Rg.Plugins.Popup.Contracts;
using EldeVia.Exceptions;
using EldeVia.Extensions;
using EldeVia.Models;
using EldeVia.Services;
using EldeVia.Services.Analytics;
using EldeVia.Services.Api;
using EldeVia.Services.Crashes;
using EldeVia.Services.Dialogs;
using EldeVia.Services.Permissions;
using EldeVia.Services.Sanner;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace EldeVia.ViewModels
{
    /// <summary>
    /// Implements IActiveAware so that a tab becoming active can trigger a reload. The Addr1,
    /// Addr2, City, State and Zip properties override base members, so assignments made through the
    /// base type also run this class's change tracking.
    /// </summary>
    public class PaymentPageViewModel : BaseConnectedGoogleVM, IActiveAware
    {
        #region My Properties

        private string subTitle;
        private string paymentBtn;
        /// <summary>
        /// Created anew for each submit and handed to UpdatePaymentInfo; CancelTask cancels it when
        /// the page is left.
        /// </summary>
        private CancellationTokenSource userCancellationSource;

        /// <summary>
        /// Drives the submit button. The field setters recompute it, Submit and OnNavigatedFrom
        /// clear it, and the end of Submit sets it back to true.
        /// </summary>
        private bool _btnIsEnabled;
        private readonly IPermissionsService _permissionsService;
        private readonly ICustomDialogService _customDialogService;
        /// <summary>
        /// True between OnNavigatedTo and OnNavigatedFrom. RaiseIsActiveChangedAsync reloads only
        /// while it is set, so a tab that becomes active before navigation has finished does not
        /// fetch.
        /// </summary>
        private bool navigated;
        /// <summary>
        /// Read from the "isEdit" navigation parameter. After a successful submit during the
        /// get-started flow, a true value sends the user back instead of on to checkout.
        /// </summary>
        private bool _isEdit;
        /// <summary>
        /// Edit mode. The constructor and GetPaymentInfo set it to none, any card-field setter sets
        /// it to full, and AddressFieldChanged sets it to address. Submit sends it as UpdateType,
        /// and ValidateInput uses it to choose which fields to check.
        /// </summary>
        private PaymentInfoEdit _paymentInfoEdit;
        private bool _sameAsDeliveryIsVisible;

        #region Name
        private string namePH;
        private Color namePHColor;
        /// <summary>
        /// Snapshot of the name as loaded from the server, or as last rejected with a 422. It stays
        /// null until data has been loaded, and while it is null the setter skips the comparison.
        /// </summary>
        private string nameChk;
        private string customerName;
        /// <summary>
        /// True while the current name matches its snapshot. It starts true in the constructor. The
        /// submit button is turned off only when all ten of these flags are true together.
        /// </summary>
        private bool _nameChg;
        #endregion

        #region Card Number
        private string cardNumberPH;
        private Color _cardNumberPHColor;
        private Color cardNumberColor;
        /// <summary>
        /// Starts as "blankcc" and is replaced by the lower-cased card type from the server when
        /// one is present.
        /// </summary>
        private string _cardType;
        private string ccnChk;
        private string ccn;
        private bool _ccnChg;

        #endregion

        #region MonthList
        /// <summary>
        /// Index 0 holds the "Month: *" placeholder and index n holds month n. This lets a numeric
        /// expiry month index the list directly and lets SelectedMonthIndex be sent unchanged as
        /// ExpMonth.
        /// </summary>
        private IList<string> monthList;
        private int selectedMonthIndex;
        private Color monthColor;
        private string monthChk;
        private string month;
        private bool _monthChg;
        #endregion

        #region YearList
        /// <summary>
        /// Index 0 is a placeholder, so ValidateInput treats SelectedYearIndex below 1 as "no year
        /// chosen".
        /// </summary>
        private IList<string> yearList;
        private int selectedYearIndex;
        private Color yearColor;
        private string yearChk;
        private string year;
        private bool _yearChg;

        #endregion
        #region CVV
        private string cvvpH;
        private Color _cVVPHColor;
        private Color cvvColor;
        private string cvvChk;
        private string cvv;
        private bool _cvvChg;

        #endregion

        #region Addr1
        private string addrPH;
        private Color addrPHColor;
        private string addr1Chk;
        private string addr1;
        private bool _addr1Chg;
        #endregion

        #region Addr2
        private string addr2Chk;
        private string addr2;
        private bool _addr2Chg;
        #endregion

        #region City
        private string cityPH;
        private Color cityPHColor;
        private Color cityColor;
        private string cityChk;
        private string city;
        private bool _cityChg;
        #endregion

        #region Zip
        private string zipPH;
        private Color zipPHColor;
        private Color zipColor;
        private string zipChk;
        private string zip;
        private bool _zipChg;

        #endregion

        #region State
        /// <summary>
        /// Index 0 is the "Select State: *" placeholder, so ValidateInput treats StateListIndex
        /// below 1 as missing.
        /// </summary>
        private IList<string> stateList;
        private int stateListIndex;
        private Color stateColor;
        private string stateChk;
        private string state;
        private bool _stateChg;
        #endregion
        private string succesMsg;
        private Color messageColor;
        /// <summary>
        /// The last reply from GetAddress, taken either from delivery info or from customer info
        /// depending on the customer status.
        /// </summary>
        private ReturnItem<CustomerInfo> _address;
        private bool isVisibleLogOutBtn;
        /// <summary>
        /// Set once in the constructor from the card service's CanScan. It stays false if that call
        /// throws.
        /// </summary>
        private bool hasCamera;

        #region Commands

        private ICommand submitCommand;
        private ICommand getAddressCommand;
        private ICommand logOutCommand;
        private ICommand openCameraCommand;

        public string SubTitle
        {
            get
            {
                return this.subTitle;
            }

            set
            {
                if (string.Equals(this.subTitle, value, StringComparison.Ordinal))
                {
                    return;
                }

                this.subTitle = value;
                this.OnPropertyChanged(nameof(this.SubTitle));
            }
        }
        public string PaymentBtn
        {
            get
            {
                return this.paymentBtn;
            }

            set
            {
                if (string.Equals(this.paymentBtn, value, StringComparison.Ordinal))
                {
                    return;
                }

                this.paymentBtn = value;
                this.OnPropertyChanged(nameof(this.PaymentBtn));
            }
        }

        /// <summary>
        /// Returns early when the value is unchanged, so notifications fire only on a real change.
        /// </summary>
        public bool BtnIsEnabled
        {
            get
            {
                return this._btnIsEnabled;
            }

            set
            {
                if (this._btnIsEnabled == value)
                {
                    return;
                }

                this.SetProperty(ref this._btnIsEnabled, value);
                this.OnPropertyChanged(new PropertyChangedEventArgs(nameof(this.BtnIsEnabled)));
            }
        }

        /// <summary>
        /// Same test as the inline checks in the card setters: name, card number, month, year and
        /// CVV must all be non-empty, and so must the address fields.
        /// </summary>
        private bool RequiredFieldsFilled =>
            !string.IsNullOrEmpty(this._customerName) &&
            !string.IsNullOrEmpty(this.CardNumber) &&
            !string.IsNullOrEmpty(this.SelectedMonth) &&
            !string.IsNullOrEmpty(this.SelectedYear) &&
            !string.IsNullOrEmpty(this.CVV) &&
            this.AddressFieldsFilled;

        /// <summary>
        /// Addr2 is not part of this test. An empty second address line never disables the button.
        /// </summary>
        private bool AddressFieldsFilled =>
            !string.IsNullOrEmpty(this.Addr1) &&
            !string.IsNullOrEmpty(this.City) &&
            !string.IsNullOrEmpty(this.State) &&
            !string.IsNullOrEmpty(this.Zip);

        /// <summary>
        /// Shared change handler for the five address setters. It updates the field's unchanged
        /// flag through the ref parameter, then chooses between three button rules. With no saved
        /// card, or in full mode, every required field must be filled. When all ten flags show
        /// nothing differs from the snapshots, the button is off. Otherwise the mode becomes
        /// address and only the address fields must be filled. Example: with a saved card and mode
        /// none, changing City from a snapshot "Salem" to "Bend" clears the city flag, switches to
        /// address mode, and enables the button if Addr1, City, State and Zip are non-empty.
        /// </summary>
        private void AddressFieldChanged(string value, string chk, ref bool chg)
        {
            // A null snapshot means nothing has been loaded. The flag then keeps its previous
            // value, which starts as true.
            if (chk != null)
            {
                // Only the incoming value is trimmed, so "Salem " still matches the snapshot
                // "Salem".
                chg = string.Equals(value?.Trim(), chk, StringComparison.Ordinal);
            }

            // A blank saved card number means there is nothing to compare against, so the full
            // required-field rule applies. Full mode also keeps that rule, which means address
            // edits cannot downgrade an edit that already touched card fields.
            if (string.IsNullOrWhiteSpace(this._ccnChk) || this._paymentInfoEdit == PaymentInfoEdit.full)
            {
                this.BtnIsEnabled = this.RequiredFieldsFilled;
            }
            else if (this._nameChg && this._ccnChg && this._monthChg && this._yearChg && this._cvvChg && this._addr1Chg && this._addr2Chg && this._cityChg && this._zipChg && this._stateChg)
            {
                // Every field is back to its loaded value, so there is nothing to save.
                this.BtnIsEnabled = false;
            }
            else
            {
                // The mode is not reset when the fields later return to their snapshots; a later
                // all-unchanged state only turns the button off.
                this._paymentInfoEdit = PaymentInfoEdit.address;
                this.BtnIsEnabled = this.AddressFieldsFilled;
            }
        }

        /// <summary>
        /// Set by PopulatePickers while the customer status is one of the three get-started
        /// statuses.
        /// </summary>
        public bool SameAsDeliveryIsVisible
        {
            get
            {
                return this._sameAsDeliveryIsVisible;
            }

            set
            {
                if (this._sameAsDeliveryIsVisible == value)
                {
                    return;
                }

                this._sameAsDeliveryIsVisible = value;
                this.OnPropertyChanged(nameof(this.SameAsDeliveryIsVisible));
            }
        }

        public string NamePH
        {
            get
            {
                return this.namePH;
            }

            set
            {
                if (string.Equals(this.namePH, value, StringComparison.Ordinal))
                {
                    return;
                }

                this.namePH = value;
                this.OnPropertyChanged(nameof(this.NamePH));
            }
        }
        public Color NamePHColor
        {
            get
            {
                return this.namePHColor;
            }

            set
            {
                if (this.namePHColor == value)
                {
                    return;
                }

                this.namePHColor = value;
                this.OnPropertyChanged(nameof(this.NamePHColor));
            }
        }

        /// <summary>
        /// Private snapshot holder. Raising a change notification for it has no binding effect
        /// beyond the notification itself.
        /// </summary>
        private string _nameChk
        {
            get
            {
                return this.nameChk;
            }

            set
            {
                if (string.Equals(this.nameChk, value, StringComparison.Ordinal))
                {
                    return;
                }

                this.nameChk = value;
                this.OnPropertyChanged(nameof(this._nameChk));
            }
        }

        /// <summary>
        /// Notifies Name as well, because Name reads straight from this backing member.
        /// </summary>
        private string _customerName
        {
            get
            {
                return this.customerName;
            }

            set
            {
                if (string.Equals(this.customerName, value, StringComparison.Ordinal))
                {
                    return;
                }

                this.customerName = value;
                this.OnPropertyChanged(nameof(this.Name));
                this.OnPropertyChanged(nameof(this._customerName));
            }
        }

        /// <summary>
        /// Setting the name is treated as a card-level edit: every accepted change switches the
        /// mode to full. Null and identical values are ignored, so a null from the server leaves
        /// the current name in place.
        /// </summary>
        public string Name
        {
            get
            {
                return this._customerName;
            }

            set
            {
                if (string.Equals(this.Name, value, StringComparison.Ordinal))
                {
                    return;
                }

                if (value == null)
                {
                    return;
                }

                if (this._customerName != value)
                {
                    this._customerName = value;

                    // When a snapshot exists, the trimmed value is compared against it. Example:
                    // with snapshot "A B", typing "A B " counts as unchanged, while "A C" counts
                    // as changed.
                    if (this._nameChk != null)
                    {
                        if (this._customerName.Trim().Equals(this._nameChk))
                        {
                            this._nameChg = true;

                            // The button is only turned off here when all ten fields match their
                            // snapshots. A partial match leaves the button's state as it was.
                            if (this._nameChg && this._ccnChg && this._monthChg && this._yearChg && this._cvvChg && this._addr1Chg && this._addr2Chg && this._cityChg && this._zipChg && this._stateChg)
                            {
                                this.BtnIsEnabled = false;
                            }
                        }
                        else
                        {
                            // A changed name invalidates a card number that starts with "****".
                            // The number is cleared and its placeholder turned red, so the full
                            // number has to be typed again before the required-field test below
                            // can pass.
                            if (!string.IsNullOrWhiteSpace(this.CardNumber))
                            {
                                if (this.CardNumber.StartsWith("****", StringComparison.CurrentCulture))
                                {
                                    this.CardNumber = string.Empty;
                                    this.CardNumberPHColor = Color.Red;
                                }
                            }

                            // Marks CVV as required again, because a changed name forces the card
                            // details to be re-entered.
                            this.CVVPHColor = Color.Red;
                            this._nameChg = false;

                            // Because the card number may just have been cleared, this normally
                            // turns the button off until the card is entered again.
                            this.BtnIsEnabled =
                                !string.IsNullOrEmpty(this._customerName) &&
                                !string.IsNullOrEmpty(this.CardNumber) &&
                                !string.IsNullOrEmpty(this.SelectedMonth) &&
                                !string.IsNullOrEmpty(this.SelectedYear) &&
#pragma warning disable S3358 // Ternary operators should not be nested
                                !string.IsNullOrEmpty(this.CVV) &&
#pragma warning restore S3358 // Ternary operators should not be nested
                                !string.IsNullOrEmpty(this.Addr1) &&
                                !string.IsNullOrEmpty(this.City) &&
                                !string.IsNullOrEmpty(this.City) &&
                                !string.IsNullOrEmpty(this.State) &&
                                !string.IsNullOrEmpty(this.Zip);
                        }
                    }
                    else
                    {
                        // No snapshot yet, as on first load: the button simply follows whether
                        // every required field is filled.
                        this.BtnIsEnabled =
                            !string.IsNullOrEmpty(this._customerName) &&
                            !string.IsNullOrEmpty(this.CardNumber) &&
                            !string.IsNullOrEmpty(this.SelectedMonth) &&
                            !string.IsNullOrEmpty(this.SelectedYear) &&
#pragma warning disable S3358 // Ternary operators should not be nested
                            !string.IsNullOrEmpty(this.CVV) &&
#pragma warning restore S3358 // Ternary operators should not be nested
                            !string.IsNullOrEmpty(this.Addr1) &&
                            !string.IsNullOrEmpty(this.City) &&
                            !string.IsNullOrEmpty(this.City) &&
                            !string.IsNullOrEmpty(this.State) &&
                            !string.IsNullOrEmpty(this.Zip);
                    }

                    // Set after the branches, so even a value that matches its snapshot leaves the
                    // mode at full.
                    this._paymentInfoEdit = PaymentInfoEdit.full;
                    this.RaisePropertyChanged(nameof(this.Name));
                }
            }
        }

        public string CardNumberPH
        {
            get
            {
                return this.cardNumberPH;
            }

            set
            {
                if (string.Equals(this.cardNumberPH, value, StringComparison.Ordinal))
                {
                    return;
                }

                this.cardNumberPH = value;
                this.OnPropertyChanged(nameof(this.CardNumberPH));
            }
        }
        public Color CardNumberPHColor
        {
            get
            {
                return this._cardNumberPHColor;
            }

            set
            {
                if (this._cardNumberPHColor == value)
                {
                    return;
                }

                this._cardNumberPHColor = value;
                this.RaisePropertyChanged(nameof(this.CardNumberPHColor));
            }
        }
        public Color CardNumberColor
        {
            get
            {
                return this.cardNumberColor;
            }

            set
            {
                if (this.cardNumberColor == value)
                {
                    return;
                }

                this.cardNumberColor = value;
                this.OnPropertyChanged(nameof(this.CardNumberColor));
            }
        }

        public string CardType
        {
            get
            {
                return this._cardType;
            }

            set
            {
                if (string.Equals(this._cardType, value, StringComparison.Ordinal))
                {
                    return;
                }

                this._cardType = value;
                this.RaisePropertyChanged(nameof(this.CardType));
            }
        }

        /// <summary>
        /// Saved card number. AddressFieldChanged and this setter test it for blank rather than
        /// null, so an empty saved number behaves like no saved card.
        /// </summary>
        private string _ccnChk
        {
            get
            {
                return this.ccnChk;
            }

            set
            {
                if (string.Equals(this.ccnChk, value, StringComparison.Ordinal))
                {
                    return;
                }

                this.ccnChk = value;
                this.OnPropertyChanged(nameof(this._ccnChk));
            }
        }

        /// <summary>
        /// Notifies CardNumber as well, because CardNumber reads this member.
        /// </summary>
        private string _ccn
        {
            get
            {
                return this.ccn;
            }

            set
            {
                if (string.Equals(this.ccn, value, StringComparison.Ordinal))
                {
                    return;
                }

                this.ccn = value;
                this.OnPropertyChanged(nameof(this.CardNumber));
                this.OnPropertyChanged(nameof(this._ccn));
            }
        }

        /// <summary>
        /// Rejects null and identical values. When there is a saved number, a value equal to it
        /// after trimming, or a blank value, counts as unchanged. Example: with snapshot
        /// "****1111", typing "4111111111111111" marks the card changed and asks for CVV, while
        /// clearing the field counts as unchanged.
        /// </summary>
        public string CardNumber
        {
            get
            {
                return _ccn;
            }

            set
            {
                if (string.Equals(this.CardNumber, value, StringComparison.Ordinal))
                {
                    return;
                }

                if (value == null)
                {
                    return;
                }

#pragma warning disable CA1416 // This call site is reachable on all platforms. 'Regex.IsMatch(string, string)' is unsupported on: 'ios', 'maccatalyst', 'tvos'

                if (this._ccn != value)
                {
                    this._ccn = value;

                    // A blank snapshot skips the comparison entirely and applies the plain
                    // required-field test.
                    if (!string.IsNullOrWhiteSpace(this._ccnChk))
                    {

                        // A blank entry counts as unchanged. Clearing the field therefore does not
                        // by itself force the full required-field check on this path.
                        if (this._ccn.Trim().Equals(this._ccnChk) || string.IsNullOrWhiteSpace(this._ccn))
                        {
                            this._ccnChg = true;

                            if (this._nameChg && this._ccnChg && this._monthChg && this._yearChg && this._cvvChg && this._addr1Chg && this._addr2Chg && this._cityChg && this._zipChg && this._stateChg)
                            {
                                this.BtnIsEnabled = false;
                            }
                        }
                        else
                        {
                            // A different card number needs its CVV, so the CVV placeholder is
                            // turned red.
                            this.CVVPHColor = Color.Red;
                            this._ccnChg = false;

                            this.BtnIsEnabled =
                                !string.IsNullOrEmpty(this._customerName) &&
                                !string.IsNullOrEmpty(this.CardNumber) &&
                                !string.IsNullOrEmpty(this.SelectedMonth) &&
                                !string.IsNullOrEmpty(this.SelectedYear) &&
                                !string.IsNullOrEmpty(this.CVV) &&
                                !string.IsNullOrEmpty(this.Addr1) &&
                                !string.IsNullOrEmpty(this.City) &&
                                !string.IsNullOrEmpty(this.City) &&
                                !string.IsNullOrEmpty(this.State) &&
                                !string.IsNullOrEmpty(this.Zip);
                        }

                        // Restores the placeholder colour on every change while a snapshot exists.
                        // This undoes the red set by the name, month or year setters once the user
                        // starts typing a number.
                        this.CardNumberPHColor = (Color)Application.Current.Resources["primaryTextColor"];
                    }
                    else
                    {
                        // Covers the case where no card was saved: the button just follows the
                        // required-field test.
                        this.BtnIsEnabled =
                            !string.IsNullOrEmpty(this._customerName) &&
                            !string.IsNullOrEmpty(this.CardNumber) &&
                            !string.IsNullOrEmpty(this.SelectedMonth) &&
                            !string.IsNullOrEmpty(this.SelectedYear) &&
#pragma warning disable S3358 // Ternary operators should not be nested
                            !string.IsNullOrEmpty(this.CVV) &&
#pragma warning restore S3358 // Ternary operators should not be nested
                            !string.IsNullOrEmpty(this.Addr1) &&
                            !string.IsNullOrEmpty(this.City) &&
                            !string.IsNullOrEmpty(this.City) &&
                            !string.IsNullOrEmpty(this.State) &&
                            !string.IsNullOrEmpty(this.Zip);
                    }

                    // Any accepted card number change, including one back to the snapshot, sets
                    // the mode to full.
                    this._paymentInfoEdit = PaymentInfoEdit.full;
                    this.RaisePropertyChanged(nameof(this.CardNumber));
                }

#pragma warning restore CA1416 // This call site is reachable on all platforms. 'Regex.IsMatch(string, string)' is unsupported on: 'ios', 'maccatalyst', 'tvos'
            }
        }
        public IList<string> MonthList
        {
            get
            {
                return this.monthList;
            }

            set
            {
                if (object.Equals(this.MonthList, value))
                {
                    return;
                }

                this.monthList = value;
                this.OnPropertyChanged(nameof(this.MonthList));
            }
        }
        /// <summary>
        /// Set by the month picker and by PopulateFromCamera. Submit sends this index as ExpMonth,
        /// so 0 means no month chosen.
        /// </summary>
        public int SelectedMonthIndex
        {
            get
            {
                return this.selectedMonthIndex;
            }

            set
            {
                if (this.selectedMonthIndex == value)
                {
                    return;
                }

                this.selectedMonthIndex = value;
                this.OnPropertyChanged(nameof(this.SelectedMonthIndex));
            }
        }
        public Color MonthColor
        {
            get
            {
                return this.monthColor;
            }

            set
            {
                if (this.monthColor == value)
                {
                    return;
                }

                this.monthColor = value;
                this.OnPropertyChanged(nameof(this.MonthColor));
            }
        }

        private string _monthChk
        {
            get
            {
                return this.monthChk;
            }

            set
            {
                if (string.Equals(this.monthChk, value, StringComparison.Ordinal))
                {
                    return;
                }

                this.monthChk = value;
                this.OnPropertyChanged(nameof(this._monthChk));
            }
        }

        private string _month
        {
            get
            {
                return this.month;
            }

            set
            {
                if (string.Equals(this.month, value, StringComparison.Ordinal))
                {
                    return;
                }

                this.month = value;
                this.OnPropertyChanged(nameof(this.SelectedMonth));
                this.OnPropertyChanged(nameof(this._month));
            }
        }

        /// <summary>
        /// Compared without trimming, since values come from the picker list. Null and identical
        /// values are ignored, and every accepted change sets the mode to full.
        /// </summary>
        public string SelectedMonth
        {
            get
            {
                return this._month;
            }

            set
            {
                if (string.Equals(this.SelectedMonth, value, StringComparison.Ordinal))
                {
                    return;
                }

                if (value == null)
                {
                    return;
                }

                if (this._month != value)
                {
                    this._month = value;

                    if (this._monthChk != null)
                    {
                        // Example: with snapshot "03 March", picking "03 March" again marks the
                        // month unchanged, while "04 April" falls to the next branch.
                        if (this._month.Equals(this._monthChk))
                        {
                            this._monthChg = true;

                            if (this._nameChg && this._ccnChg && this._monthChg && this._yearChg && this._cvvChg && this._addr1Chg && this._addr2Chg && this._cityChg && this._zipChg && this._stateChg)
                            {
                                this.BtnIsEnabled = false;
                            }
                        }
                        else if (!string.IsNullOrWhiteSpace(this.CardNumber))
                        {
                            // A changed expiry invalidates a card number starting with "*". The
                            // number is cleared and flagged so it has to be typed in full.
                            if (this.CardNumber.StartsWith("*", StringComparison.CurrentCultureIgnoreCase))
                            {
                                this.CardNumber = string.Empty;
                                this.CardNumberPHColor = Color.Red;
                            }

                            // The CVV placeholder is turned red only when CVV is still empty, so a
                            // CVV already typed is not flagged.
                            if (string.IsNullOrWhiteSpace(this.CVV))
                            {
                                this.CVVPHColor = Color.Red;
                            }

                            // Only reached when a card number is present. With a blank card
                            // number, a changed month leaves the flag and the button as they were.
                            this._monthChg = false;

                            this.BtnIsEnabled =
                                !string.IsNullOrEmpty(this._customerName) &&
                                !string.IsNullOrEmpty(this.CardNumber) &&
                                !string.IsNullOrEmpty(this.SelectedMonth) &&
                                !string.IsNullOrEmpty(this.SelectedYear) &&
#pragma warning disable S3358 // Ternary operators should not be nested
                                !string.IsNullOrEmpty(this.CVV) &&
#pragma warning restore S3358 // Ternary operators should not be nested
                                !string.IsNullOrEmpty(this.Addr1) &&
                                !string.IsNullOrEmpty(this.City) &&
                                !string.IsNullOrEmpty(this.City) &&
                                !string.IsNullOrEmpty(this.State) &&
                                !string.IsNullOrEmpty(this.Zip);
                        }
                    }
                    else
                    {
                        // Without a snapshot, the picker index must also be past the placeholder.
                        // This guards against SelectedMonth holding the "Month: *" placeholder
                        // text, which is non-empty.
                        this.BtnIsEnabled =
                            this.SelectedMonthIndex != 0 &&
                            !string.IsNullOrEmpty(this._customerName) &&
                            !string.IsNullOrEmpty(this.CardNumber) &&
                            !string.IsNullOrEmpty(this.SelectedMonth) &&
                            !string.IsNullOrEmpty(this.SelectedYear) &&
#pragma warning disable S3358 // Ternary operators should not be nested
                            !string.IsNullOrEmpty(this.CVV) &&
#pragma warning restore S3358 // Ternary operators should not be nested
                            !string.IsNullOrEmpty(this.Addr1) &&
                            !string.IsNullOrEmpty(this.City) &&
                            !string.IsNullOrEmpty(this.City) &&
                            !string.IsNullOrEmpty(this.State) &&
                            !string.IsNullOrEmpty(this.Zip);
                    }

                    // Mode goes to full on every accepted month change.
                    this._paymentInfoEdit = PaymentInfoEdit.full;
                    this.RaisePropertyChanged(nameof(this.SelectedMonth));
                }
            }
        }
        public IList<string> YearList
        {
            get
            {
                return this.yearList;
            }

            set
            {
                if (object.Equals(this.YearList, value))
                {
                    return;
                }

                this.yearList = value;
                this.OnPropertyChanged(nameof(this.YearList));
            }
        }
        public int SelectedYearIndex
        {
            get
            {
                return this.selectedYearIndex;
            }

            set
            {
                if (this.selectedYearIndex == value)
                {
                    return;
                }

                this.selectedYearIndex = value;
                this.OnPropertyChanged(nameof(this.SelectedYearIndex));
            }
        }
        public Color YearColor
        {
            get
            {
                return this.yearColor;
            }

            set
            {
                if (this.yearColor == value)
                {
                    return;
                }

                this.yearColor = value;
                this.OnPropertyChanged(nameof(this.YearColor));
            }
        }

        private string _yearChk
        {
            get
            {
                return this.yearChk;
            }

            set
            {
                if (string.Equals(this.yearChk, value, StringComparison.Ordinal))
                {
                    return;
                }

                this.yearChk = value;
                this.OnPropertyChanged(nameof(this._yearChk));
            }
        }

        private string _year
        {
            get
            {
                return this.year;
            }

            set
            {
                if (string.Equals(this.year, value, StringComparison.Ordinal))
                {
                    return;
                }

                this.year = value;
                this.OnPropertyChanged(nameof(this.SelectedYear));
                this.OnPropertyChanged(nameof(this._year));
            }
        }

        /// <summary>
        /// Same rules as SelectedMonth: an untrimmed comparison against the snapshot, clearing of a
        /// card number starting with "*" when the year differs, and a placeholder-index guard when
        /// there is no snapshot.
        /// </summary>
        public string SelectedYear
        {
            get
            {
                return this._year;
            }

            set
            {
                if (string.Equals(this.SelectedYear, value, StringComparison.Ordinal))
                {
                    return;
                }

                if (value == null)
                {
                    return;
                }

                if (this._year != value)
                {
                    this._year = value;

                    if (this._yearChk != null)
                    {
                        // Example: with snapshot "2026", choosing "2026" marks the year unchanged
                        // and "2027" marks it changed, provided a card number is present.
                        if (this._year.Equals(this._yearChk))
                        {
                            this._yearChg = true;

                            if (this._nameChg && this._ccnChg && this._monthChg && this._yearChg && this._cvvChg && this._addr1Chg && this._addr2Chg && this._cityChg && this._zipChg && this._stateChg)
                            {
                                this.BtnIsEnabled = false;
                            }
                        }
                        else if (!string.IsNullOrWhiteSpace(this.CardNumber))
                        {
                            if (this.CardNumber.StartsWith("*", StringComparison.CurrentCultureIgnoreCase))
                            {
                                this.CardNumber = string.Empty;
                                this.CardNumberPHColor = Color.Red;
                            }

                            if (string.IsNullOrWhiteSpace(this.CVV))
                            {
                                this.CVVPHColor = Color.Red;
                            }

                            this._yearChg = false;

                            this.BtnIsEnabled =
                                !string.IsNullOrEmpty(this._customerName) &&
                                !string.IsNullOrEmpty(this.CardNumber) &&
                                !string.IsNullOrEmpty(this.SelectedMonth) &&
                                !string.IsNullOrEmpty(this.SelectedYear) &&
#pragma warning disable S3358 // Ternary operators should not be nested
                                !string.IsNullOrEmpty(this.CVV) &&
#pragma warning restore S3358 // Ternary operators should not be nested
                                !string.IsNullOrEmpty(this.Addr1) &&
                                !string.IsNullOrEmpty(this.City) &&
                                !string.IsNullOrEmpty(this.City) &&
                                !string.IsNullOrEmpty(this.State) &&
                                !string.IsNullOrEmpty(this.Zip);
                        }
                    }
                    else
                    {
                        // Index 0 is "Year: *", so the button stays off while the placeholder is
                        // selected, even though the placeholder text is non-empty.
                        this.BtnIsEnabled =
                            this.SelectedYearIndex != 0 &&
                            !string.IsNullOrEmpty(this._customerName) &&
                            !string.IsNullOrEmpty(this.CardNumber) &&
                            !string.IsNullOrEmpty(this.SelectedMonth) &&
                            !string.IsNullOrEmpty(this.SelectedYear) &&
#pragma warning disable S3358 // Ternary operators should not be nested
                            !string.IsNullOrEmpty(this.CVV) &&
#pragma warning restore S3358 // Ternary operators should not be nested
                            !string.IsNullOrEmpty(this.Addr1) &&
                            !string.IsNullOrEmpty(this.City) &&
                            !string.IsNullOrEmpty(this.City) &&
                            !string.IsNullOrEmpty(this.State) &&
                            !string.IsNullOrEmpty(this.Zip);
                    }

                    this._paymentInfoEdit = PaymentInfoEdit.full;
                    this.RaisePropertyChanged(nameof(this.SelectedYear));
                }
            }
        }

        public string CVVPH
        {
            get
            {
                return this.cvvpH;
            }

            set
            {
                if (string.Equals(this.cvvpH, value, StringComparison.Ordinal))
                {
                    return;
                }

                this.cvvpH = value;
                this.OnPropertyChanged(nameof(this.CVVPH));
            }
        }
        public Color CVVPHColor
        {
            get
            {
                return this._cVVPHColor;
            }

            set
            {
                if (this._cVVPHColor == value)
                {
                    return;
                }

                this._cVVPHColor = value;
                this.RaisePropertyChanged(nameof(this.CVVPHColor));
            }
        }
        public Color CVVColor
        {
            get
            {
                return this.cvvColor;
            }

            set
            {
                if (this.cvvColor == value)
                {
                    return;
                }

                this.cvvColor = value;
                this.OnPropertyChanged(nameof(this.CVVColor));
            }
        }

        private string _cvvChk
        {
            get
            {
                return this.cvvChk;
            }

            set
            {
                if (string.Equals(this.cvvChk, value, StringComparison.Ordinal))
                {
                    return;
                }

                this.cvvChk = value;
                this.OnPropertyChanged(nameof(this._cvvChk));
            }
        }

        private string _cvv
        {
            get
            {
                return this.cvv;
            }

            set
            {
                if (string.Equals(this.cvv, value, StringComparison.Ordinal))
                {
                    return;
                }

                this.cvv = value;
                this.OnPropertyChanged(nameof(this.CVV));
                this.OnPropertyChanged(nameof(this._cvv));
            }
        }

        /// <summary>
        /// CVV is never stored by the server side of this view model. GetPaymentInfo sets its
        /// snapshot to an empty string, so an empty CVV counts as unchanged and any typed digits
        /// count as changed.
        /// </summary>
        public string CVV
        {
            get
            {
                return this._cvv;
            }

            set
            {
                if (string.Equals(this.CVV, value, StringComparison.Ordinal))
                {
                    return;
                }

                if (value == null)
                {
                    return;
                }

                if (this._cvv != value)
                {
                    this._cvv = value;

                    // Unlike the other snapshots, an empty-string CVV snapshot still takes this
                    // branch, because only null skips it.
                    if (this._cvvChk != null)
                    {
                        // Trimmed before comparing, so typing only spaces after a load still
                        // matches the empty snapshot.
                        if (this._cvv.Trim().Equals(this._cvvChk))
                        {
                            this._cvvChg = true;

                            if (this._nameChg && this._ccnChg && this._monthChg && this._yearChg && this._cvvChg && this._addr1Chg && this._addr2Chg && this._cityChg && this._zipChg && this._stateChg)
                            {
                                this.BtnIsEnabled = false;
                            }
                        }
                        else
                        {
                            this._cvvChg = false;

                            this.BtnIsEnabled =
                                !string.IsNullOrEmpty(this._customerName) &&
                                !string.IsNullOrEmpty(this.CardNumber) &&
                                !string.IsNullOrEmpty(this.SelectedMonth) &&
                                !string.IsNullOrEmpty(this.SelectedYear) &&
#pragma warning disable S3358 // Ternary operators should not be nested
                                !string.IsNullOrEmpty(this.CVV) &&
#pragma warning restore S3358 // Ternary operators should not be nested
                                !string.IsNullOrEmpty(this.Addr1) &&
                                !string.IsNullOrEmpty(this.City) &&
                                !string.IsNullOrEmpty(this.City) &&
                                !string.IsNullOrEmpty(this.State) &&
                                !string.IsNullOrEmpty(this.Zip);
                        }

                        // Any CVV change while a snapshot exists restores the placeholder colour
                        // that other setters may have turned red.
                        this.CVVPHColor = (Color)Application.Current.Resources["primaryTextColor"];
                    }
                    else
                    {
                        this.BtnIsEnabled =
                            !string.IsNullOrEmpty(this._customerName) &&
                            !string.IsNullOrEmpty(this.CardNumber) &&
                            !string.IsNullOrEmpty(this.SelectedMonth) &&
                            !string.IsNullOrEmpty(this.SelectedYear) &&
#pragma warning disable S3358 // Ternary operators should not be nested
                            !string.IsNullOrEmpty(this.CVV) &&
#pragma warning restore S3358 // Ternary operators should not be nested
                            !string.IsNullOrEmpty(this.Addr1) &&
                            !string.IsNullOrEmpty(this.City) &&
                            !string.IsNullOrEmpty(this.City) &&
                            !string.IsNullOrEmpty(this.State) &&
                            !string.IsNullOrEmpty(this.Zip);
                    }

                    this._paymentInfoEdit = PaymentInfoEdit.full;
                    this.RaisePropertyChanged(nameof(this.CVV));
                }
            }
        }
        public string AddrPH
        {
            get
            {
                return this.addrPH;
            }

            set
            {
                if (string.Equals(this.addrPH, value, StringComparison.Ordinal))
                {
                    return;
                }

                this.addrPH = value;
                this.OnPropertyChanged(nameof(this.AddrPH));
            }
        }
        public Color AddrPHColor
        {
            get
            {
                return this.addrPHColor;
            }

            set
            {
                if (this.addrPHColor == value)
                {
                    return;
                }

                this.addrPHColor = value;
                this.OnPropertyChanged(nameof(this.AddrPHColor));
            }
        }

        private string _addr1Chk
        {
            get
            {
                return this.addr1Chk;
            }

            set
            {
                if (string.Equals(this.addr1Chk, value, StringComparison.Ordinal))
                {
                    return;
                }

                this.addr1Chk = value;
                this.OnPropertyChanged(nameof(this._addr1Chk));
            }
        }

        private string _addr1
        {
            get
            {
                return this.addr1;
            }

            set
            {
                if (string.Equals(this.addr1, value, StringComparison.Ordinal))
                {
                    return;
                }

                this.addr1 = value;
                this.OnPropertyChanged(nameof(this.Addr1));
                this.OnPropertyChanged(nameof(this._addr1));
            }
        }

        /// <summary>
        /// Assigns through the backing member, which drops identical values, but
        /// AddressFieldChanged still runs on every set, including null and unchanged values.
        /// </summary>
        public override string Addr1
        {
            get
            {
                return this._addr1;
            }
            set { this._addr1 = value; this.AddressFieldChanged(value, this._addr1Chk, ref this._addr1Chg); }
        }

        private string _addr2Chk
        {
            get
            {
                return this.addr2Chk;
            }

            set
            {
                if (string.Equals(this.addr2Chk, value, StringComparison.Ordinal))
                {
                    return;
                }

                this.addr2Chk = value;
                this.OnPropertyChanged(nameof(this._addr2Chk));
            }
        }

        private string _addr2
        {
            get
            {
                return this.addr2;
            }

            set
            {
                if (string.Equals(this.addr2, value, StringComparison.Ordinal))
                {
                    return;
                }

                this.addr2 = value;
                this.OnPropertyChanged(nameof(this.Addr2));
                this.OnPropertyChanged(nameof(this._addr2));
            }
        }

        /// <summary>
        /// Same routing as Addr1. Addr2 is not required, but its unchanged flag still counts
        /// towards the all-unchanged test.
        /// </summary>
        public override string Addr2
        {
            get
            {
                return this._addr2;
            }
            set { this._addr2 = value; this.AddressFieldChanged(value, this._addr2Chk, ref this._addr2Chg); }
        }

        public string CityPH
        {
            get
            {
                return this.cityPH;
            }

            set
            {
                if (string.Equals(this.cityPH, value, StringComparison.Ordinal))
                {
                    return;
                }

                this.cityPH = value;
                this.OnPropertyChanged(nameof(this.CityPH));
            }
        }
        public Color CityPHColor
        {
            get
            {
                return this.cityPHColor;
            }

            set
            {
                if (this.cityPHColor == value)
                {
                    return;
                }

                this.cityPHColor = value;
                this.OnPropertyChanged(nameof(this.CityPHColor));
            }
        }
        public Color CityColor
        {
            get
            {
                return this.cityColor;
            }

            set
            {
                if (this.cityColor == value)
                {
                    return;
                }

                this.cityColor = value;
                this.OnPropertyChanged(nameof(this.CityColor));
            }
        }

        private string _cityChk
        {
            get
            {
                return this.cityChk;
            }

            set
            {
                if (string.Equals(this.cityChk, value, StringComparison.Ordinal))
                {
                    return;
                }

                this.cityChk = value;
                this.OnPropertyChanged(nameof(this._cityChk));
            }
        }

        private string _city
        {
            get
            {
                return this.city;
            }

            set
            {
                if (string.Equals(this.city, value, StringComparison.Ordinal))
                {
                    return;
                }

                this.city = value;
                this.OnPropertyChanged(nameof(this.City));
                this.OnPropertyChanged(nameof(this._city));
            }
        }

        /// <summary>
        /// Same routing as Addr1. The snapshot is compared against the trimmed city.
        /// </summary>
        public override string City
        {
            get
            {
                return this._city;
            }
            set { this._city = value; this.AddressFieldChanged(value, this._cityChk, ref this._cityChg); }
        }

        public string ZipPH
        {
            get
            {
                return this.zipPH;
            }

            set
            {
                if (string.Equals(this.zipPH, value, StringComparison.Ordinal))
                {
                    return;
                }

                this.zipPH = value;
                this.OnPropertyChanged(nameof(this.ZipPH));
            }
        }
        public Color ZipPHColor
        {
            get
            {
                return this.zipPHColor;
            }

            set
            {
                if (this.zipPHColor == value)
                {
                    return;
                }

                this.zipPHColor = value;
                this.OnPropertyChanged(nameof(this.ZipPHColor));
            }
        }
        public Color ZipColor
        {
            get
            {
                return this.zipColor;
            }

            set
            {
                if (this.zipColor == value)
                {
                    return;
                }

                this.zipColor = value;
                this.OnPropertyChanged(nameof(this.ZipColor));
            }
        }

        private string _zipChk
        {
            get
            {
                return this.zipChk;
            }

            set
            {
                if (string.Equals(this.zipChk, value, StringComparison.Ordinal))
                {
                    return;
                }

                this.zipChk = value;
                this.OnPropertyChanged(nameof(this._zipChk));
            }
        }

        private string _zip
        {
            get
            {
                return this.zip;
            }

            set
            {
                if (string.Equals(this.zip, value, StringComparison.Ordinal))
                {
                    return;
                }

                this.zip = value;
                this.OnPropertyChanged(nameof(this.Zip));
                this.OnPropertyChanged(nameof(this._zip));
            }
        }

        /// <summary>
        /// Same routing as Addr1. ValidateInput later requires at least five characters here.
        /// </summary>
        public override string Zip
        {
            get
            {
                return this._zip;
            }
            set { this._zip = value; this.AddressFieldChanged(value, this._zipChk, ref this._zipChg); }
        }

        public IList<string> StateList
        {
            get
            {
                return this.stateList;
            }

            set
            {
                if (object.Equals(this.StateList, value))
                {
                    return;
                }

                this.stateList = value;
                this.OnPropertyChanged(nameof(this.StateList));
            }
        }
        public int StateListIndex
        {
            get
            {
                return this.stateListIndex;
            }

            set
            {
                if (this.stateListIndex == value)
                {
                    return;
                }

                this.stateListIndex = value;
                this.OnPropertyChanged(nameof(this.StateListIndex));
            }
        }
        public Color StateColor
        {
            get
            {
                return this.stateColor;
            }

            set
            {
                if (this.stateColor == value)
                {
                    return;
                }

                this.stateColor = value;
                this.OnPropertyChanged(nameof(this.StateColor));
            }
        }

        private string _stateChk
        {
            get
            {
                return this.stateChk;
            }

            set
            {
                if (string.Equals(this.stateChk, value, StringComparison.Ordinal))
                {
                    return;
                }

                this.stateChk = value;
                this.OnPropertyChanged(nameof(this._stateChk));
            }
        }

        private string _state
        {
            get
            {
                return this.state;
            }

            set
            {
                if (string.Equals(this.state, value, StringComparison.Ordinal))
                {
                    return;
                }

                this.state = value;
                this.OnPropertyChanged(nameof(this.State));
                this.OnPropertyChanged(nameof(this._state));
            }
        }

        /// <summary>
        /// Same routing as Addr1. Because the value is set as text rather than by index,
        /// StateListIndex is tracked separately and is what ValidateInput checks.
        /// </summary>
        public override string State
        {
            get
            {
                return this._state;
            }
            set { this._state = value; this.AddressFieldChanged(value, this._stateChk, ref this._stateChg); }
        }
        /// <summary>
        /// Status line text. Most callers set it, wait two or three seconds, then clear it.
        /// </summary>
        public string SuccesMsg
        {
            get
            {
                return this.succesMsg;
            }

            set
            {
                if (string.Equals(this.succesMsg, value, StringComparison.Ordinal))
                {
                    return;
                }

                this.succesMsg = value;
                this.OnPropertyChanged(nameof(this.SuccesMsg));
            }
        }

        public Color MessageColor
        {
            get
            {
                return this.messageColor;
            }

            set
            {
                if (this.messageColor == value)
                {
                    return;
                }

                this.messageColor = value;
                this.OnPropertyChanged(nameof(this.MessageColor));
            }
        }

        /// <summary>
        /// Private holder for the GetAddress reply. The reply is kept so its Data and ErrorList can
        /// be read after the status check.
        /// </summary>
        private ReturnItem<CustomerInfo> address
        {
            get
            {
                return this._address;
            }

            set
            {
                if (object.Equals(this.address, value))
                {
                    return;
                }

                this._address = value;
                this.OnPropertyChanged(nameof(this.address));
            }
        }
        /// <summary>
        /// Set from the loaded customer status: the log-out button is shown when that status is not
        /// good.
        /// </summary>
        public bool IsVisibleLogOutBtn
        {
            get
            {
                return this.isVisibleLogOutBtn;
            }

            set
            {
                if (this.isVisibleLogOutBtn == value)
                {
                    return;
                }

                this.isVisibleLogOutBtn = value;
                this.OnPropertyChanged(nameof(this.IsVisibleLogOutBtn));
            }
        }

        public bool HasCamera
        {
            get
            {
                return this.hasCamera;
            }

            set
            {
                if (this.hasCamera == value)
                {
                    return;
                }

                this.hasCamera = value;
                this.OnPropertyChanged(nameof(this.HasCamera));
            }
        }

        public ICommand SubmitCommand
        {
            get
            {
                return this.submitCommand;
            }

            set
            {
                if (object.Equals(this.submitCommand, value))
                {
                    return;
                }

                this.submitCommand = value;
                this.OnPropertyChanged(nameof(this.SubmitCommand));
            }
        }

        public ICommand GetAddressCommand
        {
            get
            {
                return this.getAddressCommand;
            }

            set
            {
                if (object.Equals(this.getAddressCommand, value))
                {
                    return;
                }

                this.getAddressCommand = value;
                this.OnPropertyChanged(nameof(this.GetAddressCommand));
            }
        }

        public ICommand LogOutCommand
        {
            get
            {
                return this.logOutCommand;
            }

            set
            {
                if (object.Equals(this.logOutCommand, value))
                {
                    return;
                }

                this.logOutCommand = value;
                this.OnPropertyChanged(nameof(this.LogOutCommand));
            }
        }

        public ICommand OpenCameraCommand
        {
            get
            {
                return this.openCameraCommand;
            }

            set
            {
                if (object.Equals(this.openCameraCommand, value))
                {
                    return;
                }

                this.openCameraCommand = value;
                this.OnPropertyChanged(nameof(this.OpenCameraCommand));
            }
        }

        #endregion

        private ReturnItem<PaymentInfo> _paymentInfo;
        /// <summary>
        /// Last GetPaymentInfo reply. OnRefreshItemListing also reads it to report user details to
        /// analytics.
        /// </summary>
        public ReturnItem<PaymentInfo> paymentInfo
        {
            get
            {
                return this._paymentInfo;
            }

            set
            {
                if (object.Equals(this.paymentInfo, value))
                {
                    return;
                }

                this._paymentInfo = value;
                this.OnPropertyChanged(nameof(this.paymentInfo));
            }
        }
        #endregion

        #region Active Aware
        private bool _isActive;

        /// <summary>
        /// The onChanged callback of SetProperty is an Action, so the async reload it starts is not
        /// awaited by the setter.
        /// </summary>
        public bool IsActive
        {
            get
            {
                return this._isActive;
            }

            set
            {
                if (this._isActive != value)
                {
                    this.SetProperty(ref this._isActive, value, async () => await this.RaiseIsActiveChangedAsync());
                }
            }
        }

        public event EventHandler IsActiveChanged;

        /// <summary>
        /// Raises IsActiveChanged first, then reloads only when the page is both active and
        /// navigated to. This keeps switching to a tab that is merely instantiated from hitting the
        /// server.
        /// </summary>
        protected virtual async Task RaiseIsActiveChangedAsync()
        {
            this.IsActiveChanged?.Invoke(this, EventArgs.Empty);

            if (this.IsActive && this.navigated)
            {
                await GetPaymentInfo();
            }
        }
        #endregion

        /// <summary>
        /// Sets defaults on the backing members directly, so most of them raise no notifications
        /// and trigger no change tracking. Every unchanged flag starts true and the mode starts at
        /// none, so nothing counts as edited until data is loaded and the user changes a field.
        /// </summary>
        public PaymentPageViewModel(
            IDataServices dataService,
            INavigationService navigationService,
            ICrashesService crashesService,
            IAnalyticsService analyticsService,
            IUserDialogs userDialog,
            IGoogleMapsApiService googleMapsApiService,
            ICustomDialogService customDialogService,
            IPermissionsService permissionsService,
            IPopupNavigation popupNavigation)
            : base(dataService, navigationService, crashesService, analyticsService, userDialog, googleMapsApiService, popupNavigation)
        {
            // Assigned to the backing member, so no SubTitle notification is raised during
            // construction.
            this.subTitle = "Billing Address";

            this._paymentInfoEdit = PaymentInfoEdit.none;

            // Prefills the name from settings without going through the Name setter, so the mode
            // stays none and no button logic runs.
            this.customerName = Settings.Name;
            this._nameChg = true;

            // Requires the application resources to define "primaryTextColor". This cast is
            // repeated wherever a colour is reset to normal.
            this._cardNumberPHColor = (Color)Application.Current.Resources["primaryTextColor"];
            this.cardNumberColor = (Color)Application.Current.Resources["primaryTextColor"];

            // Placeholder card type until a loaded card supplies a real one.
            this._cardType = "blankcc";
            this._ccnChg = true;
            this._monthChg = true;
            this._yearChg = true;

            this._cVVPHColor = (Color)Application.Current.Resources["primaryTextColor"];
            this._cvvChg = true;
            this._addr1Chg = true;
            this._addr2Chg = true;
            this._cityChg = true;
            this._zipChg = true;
            this._stateChg = true;

            // A true refresh flag lets the first OnRefreshItemListing call load payment data.
            this._refresh = true;

            this.NamePH = "Name on Card: *";
            this.CardNumberPH = "Card Number: *";
            this.CVVPH = "CVV Number: *";
            this.AddrPH = "Street Address Line1: *";
            this.CityPH = "City: *";
            this.ZipPH = "ZIP: *";
            this.PaymentBtn = "SAVE";

            // Sets one grey for seven colours. The later assignments in this constructor replace
            // it for StateColor, MonthColor and YearColor, so only the name, address, city and zip
            // placeholders keep the grey.
            this.NamePHColor = this.AddrPHColor = this.CityPHColor = this.ZipPHColor = this.StateColor = this.MonthColor = this.YearColor = Color.FromHex("#bababa");

            // Must run before any load, because GetPaymentInfo indexes MonthList.
            this.PopulatePickers();

            this._customDialogService = customDialogService;

            this._permissionsService = permissionsService;

            // Starts disabled. The first data load or user edit recomputes it.
            this.BtnIsEnabled = false;
            // None of these commands has a can-execute predicate. Submit checks BtnIsEnabled
            // itself.
            this.GetAddressCommand = new Command(async () => await this.GetAddress());
            this.SubmitCommand = new Command(async () => await this.Submit());
            this.LogOutCommand = new Command(async () => await this.LogOut());
            // OpenCamera is async void, so the command does not wait for the permission dialog.
            this.OpenCameraCommand = new Command(OpenCamera);

            this.ZipColor = (Color)Application.Current.Resources["primaryTextColor"];
            this.CityColor = (Color)Application.Current.Resources["primaryTextColor"];
            this.StateColor = (Color)Application.Current.Resources["primaryTextColor"];
            this.YearColor = (Color)Application.Current.Resources["primaryTextColor"];
            this.MonthColor = (Color)Application.Current.Resources["primaryTextColor"];

            // Any failure resolving or calling the card service leaves HasCamera false, which
            // keeps the scan option unavailable.
            try
            {
                this.HasCamera = DependencyService.Get<ICardService>().CanScan();
            }
            catch (Exception)
            {

            }
        }

        /// <summary>
        /// Starts a card scan when camera access is already authorised. Otherwise it asks the user
        /// and opens the app's settings if they accept. Failures in the card service or dialogs are
        /// swallowed, so a broken scanner simply does nothing.
        /// </summary>
        private async void OpenCamera()
        {
            try
            {
                // The scan result arrives later through PopulateFromCamera, not as a return value
                // here.
                if (DependencyService.Get<ICardService>().IsCameraAuthorized())
                {
                    DependencyService.Get<ICardService>().StartCapture();
                }
                else
                {
                    bool answer = false;

                    // The dialog service depends on the device manufacturer string: one value uses
                    // the custom dialog service, and every other value, including a blank one,
                    // uses the Acr.UserDialogs confirm.
                    if (!string.IsNullOrWhiteSpace(DeviceInfo.Manufacturer))
                    {
                        if (DeviceInfo.Manufacturer.Equals("Apple"))
                        {
                            answer = await this._customDialogService.DisplayAlertAsync("Camera Access Not Granted.", "EldeVia. Would Like to Access the Camera", "OK", "Don't Allow");
                        }
                        else
                        {
                            answer = await this._userDialog.ConfirmAsync("EldeVia. Would Like to Access the Camera", "Camera Access Not Granted.", "OK", "Don't Allow");
                        }
                    }
                    else
                    {
                        answer = await this._userDialog.ConfirmAsync("EldeVia. Would Like to Access the Camera", "Camera Access Not Granted.", "OK", "Don't Allow");
                    }

                    // Only an accept answer leads to the settings page. Declining leaves the page
                    // unchanged.
                    if (answer)
                    {
                        this._permissionsService.GoToSettings();
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// When false, the next OnRefreshItemListing skips reloading and sets it back to true.
        /// PopulateFromCamera clears it so scanned values survive the refresh that follows the
        /// scan.
        /// </summary>
        private bool _refresh;
        private bool refresh
        {
            get
            {
                return this._refresh;
            }

            set
            {
                if (this._refresh == value)
                {
                    return;
                }

                this._refresh = value;
                this.OnPropertyChanged(nameof(this.refresh));
            }
        }

        /// <summary>
        /// Copies the scanned card number and expiry into the form. Expiry values are set directly
        /// and the card number is set on the main thread. Any exception from the card service is
        /// swallowed, leaving fields as they were.
        /// </summary>
        public void PopulateFromCamera()
        {
            // Cleared first so the next refresh does not replace the scanned data with the server
            // copy.
            this.refresh = false;
            try
            {
                string ccn = DependencyService.Get<ICardService>().GetCardNumber();
                int expMonth = DependencyService.Get<ICardService>().GetCardholderExpMonth();
                int expYear = DependencyService.Get<ICardService>().GetCardholderExpYear();

                // The month is set by index, because MonthList index n is month n. Example: 7
                // selects "07 July". Zero or a negative value selects the placeholder.
                if (expMonth > 0)
                {
                    this.SelectedMonthIndex = expMonth;
                }
                else
                {
                    this.SelectedMonthIndex = 0;
                }

                // The year is set as text, so a scanned 2026 becomes "2026" and runs through the
                // SelectedYear change tracking. A negative value falls back to the placeholder
                // index instead.
                if (expYear > -1)
                {
                    this.SelectedYear = expYear.ToString();
                }
                else
                {
                    this.SelectedYearIndex = 0;
                }

                if (!string.IsNullOrWhiteSpace(ccn))
                {
                    // Assigned on the main thread, which runs the CardNumber change tracking and
                    // notifications there.
                    Device.BeginInvokeOnMainThread(() => this.CardNumber = ccn);
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Confirms with an action sheet and navigates to the log-out page only when the "Log Out"
        /// button is chosen. Cancel or dismissal does nothing. The spinner is set off again whether
        /// or not navigation happened.
        /// </summary>
        private async Task LogOut()
        {
            Device.BeginInvokeOnMainThread(() => this.SpinnerIsRunning = true);

            try
            {
                string answer = await this._userDialog.ActionSheetAsync("Do you want to log out?", "Cancel", "Log Out");

                // Compares against the exact button label passed to the action sheet, so changing
                // one label requires changing the other.
                if (!string.IsNullOrWhiteSpace(answer) && answer.Equals(@"Log Out"))
                {
                    await this._navigationService.NavigateAsync("LogOutPage");
                }
            }
            catch (Exception ex)
            {
                // Logs through a new CrashesService instance rather than the injected one.
                CrashesService crashesServiceInstance = new CrashesService();
                crashesServiceInstance.LogError(ex, Settings.Username ?? string.Empty, "PaymentPageViewModel", "LogOut");
            }

            Device.BeginInvokeOnMainThread(() => this.SpinnerIsRunning = false);
        }

        /// <summary>
        /// Cancels the in-flight submit, if any, when the page is left. Exceptions from Cancel are
        /// swallowed and the spinner is always stopped.
        /// </summary>
        private void CancelTask()
        {
            try
            {
#pragma warning disable S1821 // "switch" statements should not be nested
                if (this.userCancellationSource != null)
#pragma warning restore S1821 // "switch" statements should not be nested
                {
                    // Skips sources that were already cancelled. A source is never disposed or
                    // cleared here, so a later call sees the same one.
                    if (!this.userCancellationSource.IsCancellationRequested)
                    {
                        this.userCancellationSource.Cancel();
                    }
                }
            }
            catch (Exception)
            {
            }

            // Queued on the main thread, because this is reached from navigation callbacks.
            Device.BeginInvokeOnMainThread(() => this.SpinnerIsRunning = false);
        }

        /// <summary>
        /// Builds the year, state and month picker lists, each with a placeholder at index 0, and
        /// shows the same-as-delivery option during the get-started flow.
        /// </summary>
        public void PopulatePickers()
        {
            // Fixed range: index 1 is "2022" and index 16 is "2037". An expiry year outside it
            // cannot be chosen from the picker.
            this.YearList = new List<string>
            {
                @"Year: *",
                "2022",
                "2023",
                "2024",
                "2025",
                "2026",
                "2027",
                "2028",
                "2029",
                "2030",
                "2031",
                "2032",
                "2033",
                "2034",
                "2035",
                "2036",
                "2037",
            };

            // The Settings.IsPRINORA flag only changes which entries lead the list, ahead of the
            // alphabetical run.
            if (!Settings.IsPRINORA)
            {
                this.StateList = new List<string>
                {
                    @"Select State: *",
                    "OR",
                    "WA",
                    "AL",
                    "AK",
                    "AZ",
                    "AR",
                    "CA",
                    "CO",
                    "CT",
                    "DE",
                    "DC",
                    "FL",
                    "GA",
                    "HI",
                    "ID",
                    "IL",
                    "IN",
                    "IA",
                    "KS",
                    "KY",
                    "LA",
                    "ME",
                    "MD",
                    "MA",
                    "MI",
                    "MN",
                    "MS",
                    "MO",
                    "MT",
                    "NE",
                    "NV",
                    "NH",
                    "NJ",
                    "NM",
                    "NY",
                    "NC",
                    "ND",
                    "OH",
                    "OK",
                    "OR",
                    "PA",
                    "RI",
                    "SC",
                    "SD",
                    "TN",
                    "TX",
                    "UT",
                    "VT",
                    "VA",
                    "WA",
                    "WV",
                    "WI",
                    "WY",
                };
            }
            else
            {
                this.StateList = new List<string>
                {
                    @"Select State: *",
                    "WA",
                    "AL",
                    "AK",
                    "AZ",
                    "AR",
                    "CA",
                    "CO",
                    "CT",
                    "DE",
                    "DC",
                    "FL",
                    "GA",
                    "HI",
                    "ID",
                    "IL",
                    "IN",
                    "IA",
                    "KS",
                    "KY",
                    "LA",
                    "ME",
                    "MD",
                    "MA",
                    "MI",
                    "MN",
                    "MS",
                    "MO",
                    "MT",
                    "NE",
                    "NV",
                    "NH",
                    "NJ",
                    "NM",
                    "NY",
                    "NC",
                    "ND",
                    "OH",
                    "OK",
                    "OR",
                    "PA",
                    "RI",
                    "SC",
                    "SD",
                    "TN",
                    "TX",
                    "UT",
                    "VT",
                    "VA",
                    "WA",
                    "WV",
                    "WI",
                    "WY",
                };
            }

            // Each month label starts with its two-digit number, and its index equals the month
            // number. Example: index 12 is "12 December".
            this.MonthList = new List<string>
            {
                @"Month: *",
                @"01 January",
                @"02 February",
                @"03 March",
                @"04 April",
                @"05 May",
                @"06 June",
                @"07 July",
                @"08 August",
                @"09 September",
                @"10 October",
                @"11 November",
                @"12 December",
            };

            // The same three get-started statuses also select the button label, the address source
            // in GetAddress and the post-submit navigation.
            if (Settings.Status.Equals("Get Started-Delivery Zip Complete") || Settings.Status.Equals("Get Started-Delivery Address Complete") || Settings.Status.Equals("Get Started-Payment Info Complete"))
            {
                this.SameAsDeliveryIsVisible = true;
            }
        }

        /// <summary>
        /// Fetches the saved payment data and writes it through the public setters. It then stores
        /// each loaded value as that field's snapshot and resets the mode to none. Failures are
        /// logged. A timeout also shows a red message for three seconds. Any later reload
        /// overwrites unsaved edits.
        /// </summary>
        public async Task GetPaymentInfo()
        {
            // Sets the selected flag and the spinner together on the main thread. The end of the
            // method clears both.
            Device.BeginInvokeOnMainThread(() => this.selected = this.SpinnerIsRunning = true);

            // When offline, nothing is loaded and the spinner is stopped directly.
            if (this.IsDisconnected())
            {
                this.SpinnerIsRunning = false;
                return;
            }

            try
            {
                // The reply is stored in paymentInfo, so OnRefreshItemListing can report from it
                // even after a non-200 status.
                this.paymentInfo = await this._dataService.GetPaymentInfo(Settings.NST, Settings.Token);

                // Only a non-null reply with status 200 changes the form. Other statuses are
                // ignored silently.
                if (PrismApplicationBase.Current.DataIsNotNull(this.paymentInfo))
                {
                    if (this.paymentInfo.StatusCode == 200)
                    {
                        // Defaults the list title when the server leaves it blank.
                        if (string.IsNullOrWhiteSpace(this.paymentInfo.ListName))
                        {
                            this.paymentInfo.ListName = "Payment Info";
                        }

                        this.HTMLBelowTitle = this.paymentInfo.HTMLBelowTitle;
                        this.HTMLAboveTitle = this.paymentInfo.HTMLAboveTitle;
                        this.MapAPIKey = this.paymentInfo.MapsAPIKey;

                        // An empty or null Data list throws here and ends in the general catch,
                        // which only logs.
                        if (this.paymentInfo.Data[0] != null)
                        {
                            // The right-hand setter runs first, while the old snapshot is still in
                            // place. The snapshot then receives the loaded value even when the
                            // setter ignored a null.
                            this._nameChk = this.Name = this.paymentInfo.Data[0].NameOnCard;

                            this._ccnChk = this.CardNumber = this.paymentInfo.Data[0].CardNumber;

                            if (!string.IsNullOrWhiteSpace(this.paymentInfo.Data[0].CardType))
                            {
                                this.CardType = this.paymentInfo.Data[0].CardType?.ToLower();
                            }

                            // The numeric expiry month indexes MonthList directly. Example: "3"
                            // selects "03 March". A null converts to 0 and selects the
                            // placeholder, and a value above 12 throws into the general catch.
                            this._monthChk = this.SelectedMonth = this.MonthList[Convert.ToInt32(this.paymentInfo.Data[0].ExpMonth)];
                            // The year is taken as text and must match a YearList entry for the
                            // picker to show it.
                            this._yearChk = this.SelectedYear = this.paymentInfo.Data[0].ExpYear;

                            this._addr1Chk = this.Addr1 = this.paymentInfo.Data[0].Addr1;
                            // A null second address line becomes empty, so the snapshot compares
                            // cleanly against an empty entry.
                            this._addr2Chk = this.Addr2 = this.paymentInfo.Data[0].Addr2 ?? string.Empty;
                            this._cityChk = this.City = this.paymentInfo.Data[0].City;
                            this._stateChk = this.State = this.paymentInfo.Data[0].State;
                            this._zipChk = this.Zip = this.paymentInfo.Data[0].Postal;
                            // An empty CVV snapshot makes a blank CVV count as unchanged and any
                            // typed CVV count as changed.
                            this._cvvChk = string.Empty;

                            // Must come after all the setters above, since each of them switches
                            // the mode to full or address.
                            this._paymentInfoEdit = PaymentInfoEdit.none;

                            if (!string.IsNullOrWhiteSpace(this.SelectedMonth))
                            {
                                this.MonthColor = (Color)Application.Current.Resources["primaryTextColor"];
                            }

                            if (!string.IsNullOrWhiteSpace(this.SelectedYear))
                            {
                                this.YearColor = (Color)Application.Current.Resources["primaryTextColor"];
                            }

                            if (!string.IsNullOrWhiteSpace(this.State))
                            {
                                this.StateColor = (Color)Application.Current.Resources["primaryTextColor"];
                            }

                            // Shows the log-out button when the customer status is not good.
                            this.IsVisibleLogOutBtn = !(this.paymentInfo?.CustomerStatus).CustomerStatusIsGood();
                        }
                    }
                }
            }
            catch (NoConnectivityException ex)
            {
                this._crashesService.LogError(ex, Settings.Username ?? string.Empty, nameof(PaymentPageViewModel), nameof(this.GetPaymentInfo));
            }
            catch (EmptyResultException ex)
            {
                this._crashesService.LogError(ex, Settings.Username ?? string.Empty, nameof(PaymentPageViewModel), nameof(this.GetPaymentInfo));
            }
            catch (TaskCanceledException ex)
            {
                this._crashesService.LogError(ex, Settings.Username ?? string.Empty, nameof(PaymentPageViewModel), nameof(this.GetPaymentInfo));
            }
            catch (TimeoutRejectedException tm)
            {
                // Only the timeout case tells the user. The message stays for three seconds while
                // the spinner keeps running.
                this.MessageColor = Color.Red;
                this.SuccesMsg = @"Failed to retrieve data.";

                await Task.Delay(TimeSpan.FromSeconds(3));

                this.SuccesMsg = string.Empty;

                this._crashesService.LogError(tm, Settings.Username ?? string.Empty, nameof(PaymentPageViewModel), nameof(this.GetPaymentInfo));
            }
            catch (Exception ex)
            {
                this._crashesService.LogError(ex, Settings.Username ?? string.Empty, nameof(PaymentPageViewModel), nameof(this.GetPaymentInfo));
            }

            // Short pause before the spinner is stopped. It also runs after any of the catches.
            await Task.Delay(100);

            Device.BeginInvokeOnMainThread(() => this.selected = this.SpinnerIsRunning = false);
        }

        /// <summary>
        /// Copies an address into the billing fields. During the get-started flow it uses the
        /// delivery address, otherwise the customer address. A non-200 reply shows the server's
        /// errors for three seconds. A timeout shows an alert, and other failures are only logged.
        /// </summary>
        public async Task GetAddress()
        {
            Device.BeginInvokeOnMainThread(() => this.selected = this.SpinnerIsRunning = true);

            if (this.IsDisconnected())
            {
                this.SpinnerIsRunning = false;
                return;
            }

            try
            {
                // Same three statuses as in PopulatePickers, so the address source matches whether
                // the same-as-delivery option is visible.
                if (Settings.Status.Equals("Get Started-Delivery Zip Complete") || Settings.Status.Equals("Get Started-Delivery Address Complete") || Settings.Status.Equals("Get Started-Payment Info Complete"))
                {
                    this.address = await this._dataService.GetDeliveryInfo_GS(Settings.NST, Settings.Token);
                }
                else
                {
                    this.address = await this._dataService.GetCustomerInfo(Settings.NST, Settings.Token);
                }

                // A null reply or null data skips both the update and the error message.
                if (PrismApplicationBase.Current.DataIsNotNull(this.address))
                {
                    if (this.address.StatusCode == 200)
                    {
                        if (!string.IsNullOrWhiteSpace(this.address.MapsAPIKey))
                        {
                            this.MapAPIKey = this.address.MapsAPIKey;
                        }

                        if (this.address.Data[0] != null)
                        {
                            // Each assignment runs AddressFieldChanged, so copying an address can
                            // switch the mode to address and recompute the button.
                            this.Addr1 = this.address.Data[0].Addr1;
                            this.Addr2 = this.address.Data[0].Addr2;
                            this.City = this.address.Data[0].City;
                            this.State = this.address.Data[0].State;
                            this.Zip = this.address.Data[0].Postal;

                            // Forces zip and state to black after copying, in place of the
                            // resource colour used elsewhere.
                            this.ZipColor = this.StateColor = Color.Black;
                        }
                    }
                    else
                    {
                        // Joins every error with a platform newline. Example: two errors become
                        // "e1\ne2\n" on Android.
                        string msg = string.Empty;

                        foreach (string err in this.address.ErrorList)
                        {
                            msg += err + Environment.NewLine;
                        }

                        this.MessageColor = Color.Red;
                        this.SuccesMsg = msg;

                        await Task.Delay(TimeSpan.FromSeconds(3));

                        this.SuccesMsg = string.Empty;
                    }
                }
            }
            catch (NoConnectivityException ex)
            {
                this._crashesService.LogError(ex, Settings.Username ?? string.Empty, nameof(PaymentPageViewModel), nameof(this.GetAddress));
            }
            catch (EmptyResultException ex)
            {
                this._crashesService.LogError(ex, Settings.Username ?? string.Empty, nameof(PaymentPageViewModel), nameof(this.GetAddress));
            }
            catch (TaskCanceledException ex)
            {
                this._crashesService.LogError(ex, Settings.Username ?? string.Empty, nameof(PaymentPageViewModel), nameof(this.GetAddress));
            }
            catch (TimeoutRejectedException tm)
            {
                await this._userDialog.AlertAsync("There was a communication error, request timed out, please try to submit again.", "Communication Error");
                this._crashesService.LogError(tm, Settings.Username ?? string.Empty, nameof(PaymentPageViewModel), nameof(this.GetAddress));
            }
            catch (Exception ex)
            {
                this._crashesService.LogError(ex, Settings.Username ?? string.Empty, nameof(PaymentPageViewModel), nameof(this.GetAddress));
            }

            Device.BeginInvokeOnMainThread(() => this.selected = this.SpinnerIsRunning = false);
        }

        /// <summary>
        /// Sequence: refuse if the button is off, stop if offline, validate, then post the form
        /// with a fresh cancellation token. On 200 it refreshes the customer status, clears CVV,
        /// saves the name and either moves on, during the get-started flow, or reloads with a green
        /// message. On 422 it colours fields by error text and re-snapshots them. The two early
        /// returns skip the final block that re-enables the button.
        /// </summary>
        public async Task Submit()
        {
            Device.BeginInvokeOnMainThread(() => this.SpinnerIsRunning = true);

            // The command has no can-execute predicate, so this check is what blocks a submit
            // while the button is off.
            if (!this.BtnIsEnabled)
            {
                Device.BeginInvokeOnMainThread(() => this.SpinnerIsRunning = false);

                this.MessageColor = Color.Red;
                this.SuccesMsg = @"Update/Provide Required fields.";

                await Task.Delay(TimeSpan.FromSeconds(3));
                this.SuccesMsg = string.Empty;
                return;
            }

            // Offline: the spinner is stopped and nothing else changes.
            if (this.IsDisconnected())
            {
                Device.BeginInvokeOnMainThread(() => this.SpinnerIsRunning = false);
                return;
            }

            #region Anychk for error
            // When validation fails, ValidateInput has already shown its message, and control goes
            // straight to the final block, which re-enables the button.
            if (await this.ValidateInput())
            {
                // Disabled while the request runs, so a second tap hits the check above.
                this.BtnIsEnabled = false;

                try
                {
                    // A new source per submit replaces the old one without disposing it.
                    // CancelTask cancels whichever source is current.
                    this.userCancellationSource = new CancellationTokenSource();

                    // UpdateType carries the mode name, such as "full" or "address". ExpMonth is
                    // the picker index, so "07 July" is sent as "7". Text fields are trimmed,
                    // while the year and state are sent as picked.
                    Dictionary<string, string> keyValues = new Dictionary<string, string>
                        {
                            { "UpdateType", this._paymentInfoEdit.ToString() },
                            { "NameOnCard", this.Name?.Trim() },
                            { "CardNumber", this.CardNumber?.Trim() },
                            { "ExpMonth", this.SelectedMonthIndex.ToString() },
                            { "ExpYear", this.SelectedYear },
                            { "CVV", this.CVV?.Trim() },
                            { "Addr1", this.Addr1?.Trim() },
                            { "Addr2", this.Addr2?.Trim() },
                            { "City", this.City?.Trim() },
                            { "State", this.State },
                            { "Postal", this.Zip?.Trim() },
                        };

                    // Only this call receives the cancellation token. The status, cart and reload
                    // calls that follow run without it.
                    ReturnItem<User> user =
                        await
                            this._dataService.UpdatePaymentInfo
                            (
                                        Settings.NST,
                                        Settings.Token,
                                        "application/json",
                                        keyValues,
                                        this.userCancellationSource.Token);

                    // A null reply falls to the generic alert branch.
                    if (user != null && user.StatusCode == 200)
                    {
                        #region get customer status
                        // A failure here is logged and does not stop the rest of the success path.
                        try
                        {
                            ReturnItem<Dummy> status =

                                        await
                                            this._dataService
                                            .GetCustomerStatus(Settings.NST, Settings.Token);

                            if (status != null)
                            {
                                if (status.StatusCode == 200)
                                {
                                    // Stored and server statuses are compared case-insensitively.
                                    // Guests never have their status changed here.
                                    if (!Settings.Status.Equals(status.CustomerStatus, StringComparison.InvariantCultureIgnoreCase))
                                    {
                                        if (!Settings.IsGuest)
                                        {
                                            this.SetStatus(status.CustomerStatus);
                                            // SetStatus is called again to get the value passed to
                                            // analytics.
                                            this._analyticsService.GA_SetUserStatus(this.SetStatus(status.CustomerStatus));
                                        }
                                    }
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            this._crashesService.LogError(ex, Settings.Username ?? string.Empty, nameof(ConfirmOrderPageViewModel), $"{nameof(Submit)}.{nameof(this._dataService.GetCustomerStatus)}");
                        }
                        #endregion

                        // CVV is cleared after a successful save, so it is not kept in the form.
                        if (!string.IsNullOrWhiteSpace(this.CVV))
                        {
                            this.CVV = string.Empty;
                        }

                        // Saved so the next construction of this view model prefills the name.
                        Settings.Name = this.Name;

                        // During the get-started flow the user moves on. Otherwise the page stays
                        // and reloads.
                        if (Settings.Status.Equals("Get Started-Delivery Zip Complete") || Settings.Status.Equals("Get Started-Delivery Address Complete") || Settings.Status.Equals("Get Started-Payment Info Complete"))
                        {
                            // Arriving with "isEdit" means the user came to edit, so they are
                            // returned to the previous page.
                            if (this._isEdit)
                            {
                                await this._navigationService.GoBackAsync();
                            }
                            else
                            {
                                #region get delivery info
                                // Cart data is fetched only for analytics. Any failure is logged
                                // and navigation still happens.
                                try
                                {
                                    ReturnItem<CartItems> cart =

                                                await
                                                    this._dataService
                                                    .GetCart_GS(Settings.NST, Settings.Token);

                                    if (cart != null)
                                    {
                                        if (cart.StatusCode == 200)
                                        {
                                            if (cart.Data?[0]?.NextDelivery != null)
                                            {
                                                // Copies each quantity that parses as an integer
                                                // into QtyAnalytics. Example: "2" gives 2, while a
                                                // non-numeric quantity leaves the field untouched.
                                                foreach (NextDelivery ndItem in cart.Data[0].NextDelivery)
                                                {
                                                    if (int.TryParse(ndItem.Qty, out int i))
                                                    {
                                                        ndItem.QtyAnalytics = i;
                                                    }
                                                }

                                                // The card type is derived from the typed number,
                                                // not from CardType.
                                                this._analyticsService.GA_Checkout_Payment_Completed(cart.Data, this.GetCardType(this.CardNumber));
                                            }
                                        }
                                    }
                                }
                                catch (Exception ex)
                                {
                                    this._crashesService.LogError(ex, Settings.Username ?? string.Empty, nameof(PaymentPageViewModel), $"{nameof(Submit)}.{nameof(this._dataService.GetCart_GS)}");
                                }
                                #endregion

                                // Android returns to the root with a "fromPaymentCompleted"
                                // parameter. Other platforms pop the cart tab and open the confirm
                                // page from there.
                                if (Device.RuntimePlatform.Equals(nameof(Device.Android)))
                                {
                                    await this._navigationService.GoBackToRootAsync(new NavigationParameters
                                    {
                                        { "fromPaymentCompleted", true },
                                    });
                                }
                                else
                                {
                                    // The cart tab's root page must have a CartPageViewModel
                                    // binding context. Otherwise no navigation happens on this
                                    // path.
                                    CartPageViewModel basePageViewModel = null;
                                    NavigationPage nav = PrismApplicationBase.Current.MainPage.GetNavigationPage(PRINORATabs.CartTab);

                                    if (nav?.Navigation?.NavigationStack != null)
                                    {
                                        basePageViewModel = nav.Navigation.NavigationStack[0].BindingContext as CartPageViewModel;

                                        if (basePageViewModel != null)
                                        {
                                            // ContinueWith runs after the pop however it ended.
                                            // The navigation is then marshalled back to the main
                                            // thread through the cart view model's navigation
                                            // service.
                                            await nav.Navigation
                                                .PopToRootAsync(false)
                                                .ContinueWith(t => Device.BeginInvokeOnMainThread(async () => await basePageViewModel._navigationService?.NavigateAsync("ConfirmOrderPage")));
                                        }
                                    }
                                }
                            }

                            // The spinner is stopped after navigation has started. The final block
                            // also re-enables the button.
                            Device.BeginInvokeOnMainThread(() => this.SpinnerIsRunning = false);
                        }
                        else
                        {
                            // Outside the get-started flow the server's message is shown in green
                            // and the form is reloaded.
                            Device.BeginInvokeOnMainThread(() => this.SpinnerIsRunning = false);

                            this.MessageColor = Color.Green;
                            this.SuccesMsg = user.Data[0].UserMsg;

                            this.BtnIsEnabled = false;

                            // Reloading resets every snapshot to the saved values and the mode to
                            // none. The message stays visible for two seconds after the update
                            // check.
                            await this.GetPaymentInfo();

                            await UpdateDeviceInfo.ChkForUpdates(this._dataService);

                            await Task.Delay(TimeSpan.FromSeconds(2));
                            this.SuccesMsg = string.Empty;
                        }
                    }
                    else if (user != null && user.StatusCode == 422)
                    {
                        // Joins every error with "\n" and colours fields by matching exact error
                        // texts. Any other text only appears in the message.
                        string msg = string.Empty;

                        foreach (string err in user.ErrorList)
                        {
                            msg += err + "\n";

                            // Each known text maps to one field colour. Changing the server's
                            // wording stops the highlighting but leaves the message intact.
                            if (err.Equals("Invalid card expiration date."))
                            {
                                this.MonthColor = this.YearColor = Color.Red;
                            }

                            if (err.Equals("Invalid Card Number"))
                            {
                                this.CardNumberColor = Color.Red;
                            }

                            if (err.Equals("Wrong cvv number"))
                            {
                                this.CVVColor = Color.Red;
                            }

                            if (err.Equals("City is required."))
                            {
                                this.CityColor = Color.Red;
                            }

                            if (err.Equals("State is required."))
                            {
                                this.StateColor = Color.Red;
                            }
                        }

                        // The message stays for three seconds while the form keeps its values.
                        this.MessageColor = Color.Red;
                        this.SuccesMsg = msg;

                        Device.BeginInvokeOnMainThread(() => this.SpinnerIsRunning = false);

                        // Takes the rejected values as the new snapshots, so the unchanged flags
                        // now compare against what was just submitted. The flags themselves are
                        // not reset.
                        this._nameChk = this.Name;
                        this._ccnChk = this.CardNumber;
                        this._monthChk = this.SelectedMonth;
                        this._yearChk = this.SelectedYear;
                        this._addr1Chk = this.Addr1;
                        this._addr2Chk = this.Addr2;
                        this._cityChk = this.City;
                        this._stateChk = this.State;
                        this._zipChk = this.Zip;
                        this._cvvChk = this.CVV;

                        await Task.Delay(TimeSpan.FromSeconds(3));
                        this.SuccesMsg = string.Empty;
                    }
                    else
                    {
                        // Any status other than 200 or 422, or a null reply, gets a generic alert.
                        await this._userDialog.AlertAsync("Could not complete the request, please try again.", "Communication Error");
                    }

                    user = null;
                }
                catch (NoConnectivityException ex)
                {
                    this._crashesService.LogError(ex, Settings.Username ?? string.Empty, nameof(PaymentPageViewModel), nameof(this.Submit));
                }
                catch (EmptyResultException ex)
                {
                    this._crashesService.LogError(ex, Settings.Username ?? string.Empty, nameof(PaymentPageViewModel), nameof(this.Submit));
                }
                catch (TaskCanceledException ex)
                {
                    this._crashesService.LogError(ex, Settings.Username ?? string.Empty, nameof(PaymentPageViewModel), nameof(this.Submit));
                }
                catch (TimeoutRejectedException tm)
                {
                    // A timed-out post shows an alert asking the user to retry. The other
                    // exception types are only logged.
                    await this._userDialog.AlertAsync("There was a communication error, request timed out, please try to submit again.", "Communication Error");
                    this._crashesService.LogError(tm, Settings.Username ?? string.Empty, nameof(PaymentPageViewModel), nameof(this.Submit));
                }
                catch (Exception ex)
                {
                    this._crashesService.LogError(ex, Settings.Username ?? string.Empty, nameof(PaymentPageViewModel), nameof(this.Submit));
                }
            #endregion
            }

            // Re-enables the button after validation failures, completed posts and caught errors
            // alike, including after a successful save that disabled it.
            Device.BeginInvokeOnMainThread(() =>
            {
                this.BtnIsEnabled = true;
                this.SpinnerIsRunning = false;
            });
        }

        /// <summary>
        /// Checks only the fields that belong to the current mode, colours each failing field red
        /// and reports all failures at once. In mode none nothing is checked and the result is
        /// true.
        /// </summary>
        public async Task<bool> ValidateInput()
        {
            // Null check
            bool err = false;

            // Card checks run only in full mode.
            if (this._paymentInfoEdit == PaymentInfoEdit.full)
            {
                if (string.IsNullOrWhiteSpace(this.Name))
                {
                    err = true;
                    this.NamePHColor = Color.Red;
                }

                // A card number must have at least 13 characters. Example: "4111" fails, while
                // "4111111111111" passes.
                if (string.IsNullOrWhiteSpace(this.CardNumber) || this.CardNumber.Length < 13)
                {
                    err = true;
                    this.CardNumberColor = this.CardNumberPHColor = Color.Red;
                }

                // Checks the picker indexes rather than the text, so the placeholder at index 0
                // counts as missing.
                if (this.SelectedMonthIndex < 1)
                {
                    err = true;

                    this.MonthColor = Color.Red;
                }

                if (this.SelectedYearIndex < 1)
                {
                    err = true;
                    this.YearColor = Color.Red;
                }

                // A CVV must have at least three characters, so "12" fails.
                if (string.IsNullOrWhiteSpace(this.CVV) || this.CVV.Length < 3)
                {
                    err = true;
                    this.CVVColor = this.CVVPHColor = Color.Red;
                }
            }

            // Address checks run in both address and full mode. Addr2 is never checked.
            if (this._paymentInfoEdit == PaymentInfoEdit.address || this._paymentInfoEdit == PaymentInfoEdit.full)
            {
                if (string.IsNullOrWhiteSpace(this.Addr1))
                {
                    err = true;
                    this.AddrPHColor = Color.Red;
                }

                if (string.IsNullOrWhiteSpace(this.City))
                {
                    err = true;
                    this.CityPHColor = Color.Red;
                }

                // A state set only by text, as GetAddress and GetPaymentInfo do, passes only if
                // StateListIndex has also moved past the placeholder.
                if (this.StateListIndex < 1)
                {
                    err = true;
                    this.StateColor = Color.Red;
                }

                // A zip must have at least five characters. Example: "9720" fails and colours both
                // the zip and its placeholder red.
                if (string.IsNullOrWhiteSpace(this.Zip) || this.Zip.Length < 5)
                {
                    err = true;
                    this.ZipColor = this.ZipPHColor = Color.Red;
                }
            }

            // On failure the spinner stops here, the message stays for three seconds, and the
            // method returns false.
            if (err)
            {
                Device.BeginInvokeOnMainThread(() => this.SpinnerIsRunning = false);

                this.MessageColor = Color.Red;
                this.SuccesMsg = @"Please provide required fields.";

                await Task.Delay(TimeSpan.FromSeconds(3));

                this.SuccesMsg = string.Empty;
                return false;
            }
            else
            {
                return true;
            }
        }

        #region Overrides
        /// <summary>
        /// Leaving the page stops the active-tab reloads, disables the button and cancels any
        /// submit in flight.
        /// </summary>
        public override void OnNavigatedFrom(INavigationParameters parameters)
        {
            this.navigated = false;
            this.BtnIsEnabled = false;
            // Also stops the spinner through CancelTask.
            this.CancelTask();
        }

        /// <summary>
        /// Enables the active-tab reload in RaiseIsActiveChangedAsync.
        /// </summary>
        public override void OnNavigatedTo(INavigationParameters parameters)
        {
            this.navigated = true;
        }

        /// <summary>
        /// With no parameters, it labels the button from the customer status and loads. With
        /// parameters, "isEdit" loads and labels SAVE, and "name" loads, fills an empty name and
        /// labels NEXT. When both parameters are present, data is loaded twice and the label ends
        /// as NEXT.
        /// </summary>
        public override async void OnNavigatingTo(INavigationParameters parameters)
        {
            // Plain navigation with no parameters ends here.
            if (!parameters.Any())
            {
                // The get-started flow continues to the next step, so the button reads NEXT there
                // and SAVE elsewhere.
                if (!Settings.Status.Equals("Get Started-Delivery Zip Complete") && !Settings.Status.Equals("Get Started-Delivery Address Complete") && !Settings.Status.Equals("Get Started-Payment Info Complete"))
                {
                    this.PaymentBtn = "SAVE";
                }
                else
                {
                    this.PaymentBtn = "NEXT";
                }

                // Async void: the navigation does not wait for this load.
                await this.GetPaymentInfo();

                Device.BeginInvokeOnMainThread(() => this.SpinnerIsRunning = false);
                return;
            }

            // Reset first, so a value from an earlier visit does not carry over.
            this._isEdit = false;

            // If the parameter is absent, the flag stays false.
            _ = parameters.TryGetValue("isEdit", out this._isEdit);

            // Editing reloads the saved data and labels the button SAVE.
            if (this._isEdit)
            {
                await this.GetPaymentInfo();

                this.PaymentBtn = "SAVE";
            }

            // A passed name is only used when the loaded payment data left the name empty.
            if (parameters.TryGetValue("name", out string name))
            {
                await this.GetPaymentInfo();

                if (!string.IsNullOrWhiteSpace(name) && string.IsNullOrWhiteSpace(this.Name))
                {
                    // Chained right to left: Name is set first, compared against the old snapshot,
                    // then the snapshot and the stored setting receive the passed name.
                    Settings.Name = this._nameChk = this.Name = name;
                }

                this.PaymentBtn = "NEXT";
            }
        }
        /// <summary>
        /// Regaining the connection does nothing here. Data is reloaded through the other hooks.
        /// </summary>
        protected override void OnInternetConnectionBack(bool refresh)
        {
        }

        /// <summary>
        /// Losing the connection sends the user back to the root page.
        /// </summary>
        protected override async void OnInternetConnectionLost()
        {
            await this._navigationService.GoBackToRootAsync();
        }

        /// <summary>
        /// Reloads only when the refresh flag is set. A pending camera scan clears that flag, so
        /// one refresh is skipped. Analytics is updated from whatever reply is stored, even a stale
        /// one.
        /// </summary>
        public override async Task OnRefreshItemListing()
        {
            // The flag is re-armed in the else branch, so only a single refresh is skipped after
            // each scan.
            if (this.refresh)
            {
                await this.GetPaymentInfo();
            }
            else
            {
                this.refresh = true;
            }

            // No report is sent before the first load has produced a reply.
            if (this.paymentInfo != null)
            {
                this._analyticsService.GA_SetUser(this.paymentInfo.CustomerGuid, this.paymentInfo.CustomerRegDate, this.paymentInfo.CustomerStatus);
            }
        }
        #endregion

        /// <summary>
        /// Picks a card brand from the leading digits, testing in order: 4 for visa, 51 to 55 for
        /// mastercard, 34 or 37 for amex, and 6011, 6221, 644 to 649 or 65 for discover. Example:
        /// "5412..." gives "mastercard" and "3712..." gives "amex".
        /// </summary>
        private string GetCardType(string ccn)
        {
            if (!string.IsNullOrWhiteSpace(ccn))
            {
#pragma warning disable CA1416 // This call site is reachable on all platforms. 'Regex.IsMatch(string, string)' is unsupported on: 'ios', 'maccatalyst', 'tvos'
                //start with numb 4
                if (Regex.IsMatch(ccn, @"^(4)"))
                {
                    return "visa";
                }
                else if (Regex.IsMatch(ccn, @"^(51|52|53|54|55)"))
                {
                    return "mastercard";
                }
                else if (Regex.IsMatch(ccn, @"^(34|37)"))
                {
                    return "amex";
                }
                else if (Regex.IsMatch(ccn, @"^(6011|6221|644|645|646|647|648|649|65)"))
                {
                    return "discover";
                }
#pragma warning restore CA1416 // This call site is reachable on all platforms. 'Regex.IsMatch(string, string)' is unsupported on: 'ios', 'maccatalyst', 'tvos'
            }

            // A blank number, or one whose prefix matches none of the patterns, such as "2221...",
            // gives "unknown".
            return "unknown";
        }

#pragma warning disable S2325 // Methods and properties that don't access instance data should be static
    }
}
