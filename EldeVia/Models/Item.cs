/*
 * Bindable product models. BaseItem holds identity, category, brand and pricing fields. Item adds
 * the state a product tile needs: quantities already ordered, quick-add and badge visibility,
 * pre-order data, inventory messages and a spoken accessibility text. Derived values such as
 * ShowQuickAdd, ShowItemBadge, QuickAddIcon and AutomationText are computed on each read, so the
 * setters of the values they depend on raise notifications for them by name. The visibility rules
 * also read the shared Settings state.
 */
using System;
using System.Windows.Input;
using Prism.Mvvm;
using Xamarin.Forms;

namespace EldeVia.Models
{
    public class BaseItem : ObservableModel
    {
        private int _itemId;
        public int ItemId
        {
            get => this._itemId;
            set
            {
                // Each setter returns early when the value is unchanged, so PropertyChanged fires
                // only on a real change; string setters compare ordinally, so case changes count.
                if (this._itemId.Equals(value))
                    return;
                this._itemId = value;
                OnPropertyChanged("ItemId");
            }
        }

        private string _name;
        public string Name
        {
            get => this._name;
            set
            {
                if (string.Equals(this._name, value, StringComparison.Ordinal))
                    return;
                this._name = value;
                OnPropertyChanged("Name");
            }
        }

        private string _sku;
        public string SKU
        {
            get => this._sku;
            set
            {
                if (string.Equals(this._sku, value, StringComparison.Ordinal))
                    return;
                this._sku = value;
                OnPropertyChanged("SKU");
            }
        }

        private int _qtyAnalytics;
        public virtual int QtyAnalytics
        {
            get => this._qtyAnalytics;
            set
            {
                if (this._qtyAnalytics.Equals(value))
                    return;
                this._qtyAnalytics = value;
                OnPropertyChanged("QtyAnalytics");
            }
        }

        private string _frequency;
        public virtual string Frequency
        {
            get => this._frequency;
            set
            {
                if (string.Equals(this._frequency, value, StringComparison.Ordinal))
                    return;
                this._frequency = value;
                OnPropertyChanged("Frequency");
            }
        }

        private decimal? _price;
        /// <summary>
        /// Price and FullPrice raise no change notification, so bindings to them, or to values
        /// built from them, refresh only when some other notification causes a re-read.
        /// </summary>
        public virtual decimal? Price { get => this._price; set => this._price = value; }

        private decimal? _fullPrice;
        public virtual decimal? FullPrice { get => _fullPrice; set => _fullPrice = value; }

        private string _salesCategory;
        public string SalesCategory
        {
            get => this._salesCategory;
            set
            {
                if (string.Equals(this._salesCategory, value, StringComparison.Ordinal))
                    return;
                this._salesCategory = value;
                OnPropertyChanged("SalesCategory");
            }
        }

        private string _salesSubCategory;
        public string SalesSubCategory
        {
            get => this._salesSubCategory;
            set
            {
                if (string.Equals(this._salesSubCategory, value, StringComparison.Ordinal))
                    return;
                this._salesSubCategory = value;
                OnPropertyChanged("SalesSubCategory");
            }
        }

        private string _brandName;
        public string BrandName
        {
            get => this._brandName;
            set
            {
                if (string.Equals(this._brandName, value, StringComparison.Ordinal))
                    return;
                this._brandName = value;
                OnPropertyChanged("BrandName");
            }
        }
    }

    /// <summary>
    /// Extends BaseItem with per-tile display and ordering state; most setters notify only their
    /// own name, while those that send extra names keep derived properties in step.
    /// </summary>
    public class Item : BaseItem
    {
        private string _discountMsg;
        public string DiscountMsg
        {
            get => this._discountMsg;
            set
            {
                if (string.Equals(this._discountMsg, value, StringComparison.Ordinal))
                    return;
                this._discountMsg = value;
                OnPropertyChanged("DiscountMsg");
            }
        }

        private bool _isBusy;
        public bool IsBusy
        {
            get => this._isBusy;
            set
            {
                if (_isBusy.Equals(value))
                    return;
                _isBusy = value;
                OnPropertyChanged("IsBusy");
            }
        }

        private string _selectedQtyTitle;
        public string SelectedQtyTitle
        {
            get => this._selectedQtyTitle;
            set
            {
                if (string.Equals(this._selectedQtyTitle, value, StringComparison.Ordinal))
                    return;
                this._selectedQtyTitle = value;
                OnPropertyChanged("SelectedQtyTitle");
            }
        }

        private string _qtyChk;
        public virtual string QtyChk
        {
            get => this._qtyChk;
            set
            {
                if (string.Equals(this._qtyChk, value, StringComparison.Ordinal))
                    return;
                this._qtyChk = value;
                OnPropertyChanged("QtyChk");
            }
        }

        /// <summary>
        /// This public field backs QtyInND; writing it directly skips the setter, so no
        /// notifications fire and QtyChk is not updated.
        /// </summary>
        public string _qtyInND;

        public virtual string QtyInND
        {
            get => this._qtyInND;
            set
            {
                if (string.Equals(this._qtyInND, value, StringComparison.Ordinal))
                    return;
                this._qtyInND = value;
                // ShowQuickAdd and ShowItemBadge both depend on QtyInND, so they are announced
                // together with it.
                OnPropertyChanged("ShowQuickAdd");
                OnPropertyChanged("ShowItemBadge");
                OnPropertyChanged("QtyInND");
                // Only a non-blank quantity is copied to QtyChk; setting QtyInND to null, "" or
                // spaces leaves the previous QtyChk in place, so "4" followed by null leaves
                // QtyChk at "4".
                if (!string.IsNullOrWhiteSpace(value))
                {
                    this.QtyChk = value;
                }
            }
        }

        private decimal? _price;

        /// <summary>
        /// Item keeps its price in its own field, separate from the one in BaseItem; the base
        /// property is replaced rather than called.
        /// </summary>
        public override decimal? Price { get => this._price; set => this._price = value; }

        private string _imgUrl360;
        public string ImgUrl360
        {
            get => this._imgUrl360;
            set
            {
                if (string.Equals(this._imgUrl360, value, StringComparison.Ordinal))
                    return;
                this._imgUrl360 = value;
                OnPropertyChanged("ImgUrl360");
            }
        }

        /// <summary>
        /// These defaults are exposed through QuickAddTime, StartQuickAddTimer and
        /// ShowQuickAddEnabled further down.
        /// </summary>
        private int _quickAddTime = 3;

        private string _imgStitchUrlValue;
        /// <summary>
        /// This private property notifies under both its own name and ImgStitchUrl, so a change
        /// here refreshes bindings to the public property.
        /// </summary>
        private string _imgStitchUrl
        {
            get => this._imgStitchUrlValue;
            set
            {
                if (string.Equals(this._imgStitchUrlValue, value, StringComparison.Ordinal))
                    return;
                this._imgStitchUrlValue = value;
                OnPropertyChanged("ImgStitchUrl");
                OnPropertyChanged("_imgStitchUrl");
            }
        }

        private bool _startQuickAddTimer =  true;

        /// <summary>
        /// This public field backs ShowQuickAddEnabled; assigning it directly raises none of the
        /// four notifications the setter sends.
        /// </summary>
        public bool _showQuickAddEnabled = true;

        public string ImgStitchUrl
        {
            get => this._imgStitchUrl;
            set
            {
                if (string.Equals(this.ImgStitchUrl, value, StringComparison.Ordinal))
                    return;
                // A null value is ignored, so the URL can be changed through this setter but not
                // cleared; the notification is still raised when null replaces a set value.
                if (value != null) { this._imgStitchUrl = value; }
                OnPropertyChanged("ImgStitchUrl");
            }
        }

        /// <summary>
        /// Both strings use the current culture's currency pattern, and a null price formats as an
        /// empty string.
        /// </summary>
        public virtual string FullPriceWithDollarSign => string.Format("{0:C}", FullPrice);
        public virtual string PriceWithDollarSign => string.Format("{0:C}", this.Price);

        private ICommand _itemSelectedCommand;
        public ICommand ItemSelectedCommand
        {
            get => this._itemSelectedCommand;
            set
            {
                if (object.Equals(this._itemSelectedCommand, value))
                    return;
                this._itemSelectedCommand = value;
                OnPropertyChanged("ItemSelectedCommand");
            }
        }

        /// <summary>
        /// Both values are computed on each read, and ShowQuickAddEnabled's setter notifies them so
        /// the icon and color change together; the "primeColor" key must exist in the application
        /// resources.
        /// </summary>
        public string QuickAddIcon => ShowQuickAddEnabled ? "ic_quick_add" : "ic_quick_add_disabled";

        public Color QuickAddBadgeColor => ShowQuickAddEnabled ? (Color)Application.Current.Resources["primeColor"] : Color.LightGray;

        private DateTime? _preOrderDeliveryDate;

        public virtual DateTime? PreOrderDeliveryDate => this._preOrderDeliveryDate;

        private int? _qtyInPreOrder;
        public int? QtyInPreOrder
        {
            get => this._qtyInPreOrder;
            set
            {
                // Two nulls count as equal, while null to 0 is a change and also announces
                // HasPreOrder.
                if (Nullable.Equals(this.QtyInPreOrder, value))
                    return;
                this._qtyInPreOrder = value;
                OnPropertyChanged("HasPreOrder");
                OnPropertyChanged("QtyInPreOrder");
            }
        }

        /// <summary>
        /// This is a lifted comparison: null &gt; 0 is false, so HasPreOrder is false for null,
        /// zero or negative counts and true from 1 upward.
        /// </summary>
        public bool HasPreOrder => this.QtyInPreOrder > 0;

        private bool? _notSOEligible;
        public bool? NotSOEligible
        {
            get => this._notSOEligible;
            set
            {
                if (Nullable.Equals(this.NotSOEligible, value))
                    return;
                this._notSOEligible = value;
                OnPropertyChanged("NotSOEligible");
            }
        }

        private string _inventoryStatusMsg;
        public string InventoryStatusMsg
        {
            get => this._inventoryStatusMsg;
            set
            {
                if (string.Equals(this._inventoryStatusMsg, value, StringComparison.Ordinal))
                    return;
                this._inventoryStatusMsg = value;
                // The message feeds ShowInventoryStatusMsg and the tail of AutomationText, so both
                // are announced before the property itself.
                OnPropertyChanged("ShowInventoryStatusMsg");
                OnPropertyChanged("AutomationText");
                OnPropertyChanged("InventoryStatusMsg");
            }
        }

        /// <summary>
        /// True only when the message contains at least one non-whitespace character.
        /// </summary>
        public bool ShowInventoryStatusMsg => string.IsNullOrWhiteSpace(InventoryStatusMsg) ? false : true;

        private bool _disableQtyInc;
        public bool DisableQtyIncrease
        {
            get => this._disableQtyInc;
            set
            {
                if (this._disableQtyInc == value)
                    return;
                this._disableQtyInc = value;
                OnPropertyChanged("DisableQtyIncrease");
            }
        }
        private string _operationSuccessText;
        public string OperationSuccessText
        {
            get => this._operationSuccessText;
            set
            {
                if (string.Equals(this._operationSuccessText, value, StringComparison.Ordinal))
                    return;
                this._operationSuccessText = value;
                OnPropertyChanged("OperationSuccessText");
            }
        }

        private bool _showOperationSuccess;
        public bool ShowOperationSuccess
        {
            get => this._showOperationSuccess;
            set
            {
                if (this._showOperationSuccess == value)
                    return;
                this._showOperationSuccess = value;
                OnPropertyChanged("ShowOperationSuccess");
            }
        }

        private Color _operationSuccessBkg;
        public Color OperationSuccessBkg
        {
            get => this._operationSuccessBkg;
            set
            {
                if (this._operationSuccessBkg == value)
                    return;
                this._operationSuccessBkg = value;
                OnPropertyChanged("OperationSuccessBkg");
            }
        }

        private bool _showEditQtyOption;
        public bool ShowEditQtyOption
        {
            get => this._showEditQtyOption;
            set
            {
                if (this._showEditQtyOption == value)
                    return;
                this._showEditQtyOption = value;
                OnPropertyChanged("ShowEditQtyOption");
            }
        }

        public int QuickAddTime
        {
            get => this._quickAddTime;
            set
            {
                if (this._quickAddTime.Equals(value))
                    return;
                this._quickAddTime = value;
                OnPropertyChanged("QuickAddTime");
            }
        }

        public bool StartQuickAddTimer
        {
            get => this._startQuickAddTimer;
            set
            {
                if (this._startQuickAddTimer == value)
                    return;
                this._startQuickAddTimer = value;
                OnPropertyChanged("StartQuickAddTimer");
            }
        }

        public bool ShowQuickAddEnabled
        {
            get => this._showQuickAddEnabled;
            set
            {
                if (this._showQuickAddEnabled == value)
                    return;
                this._showQuickAddEnabled = value;
                // The icon and badge color derive from this flag, so they are announced with it,
                // along with ShowQuickAdd.
                OnPropertyChanged("ShowQuickAddEnabled");
                OnPropertyChanged("QuickAddIcon");
                OnPropertyChanged("QuickAddBadgeColor");
                OnPropertyChanged("ShowQuickAdd");
            }
        }

        public bool ShowQuickAdd
        {
            get
            {
                // Order matters: a non-guest sales rep always gets quick add, a guest never does,
                // and only after those checks do the stock rules apply.
                if (!Settings.IsGuest && Settings.IsSalesRep)
                {
                    return true;
                }
                else if (Settings.IsGuest) { return false; }
                // For other users, quick add shows only when there is no pre-order date,
                // Settings.Status contains neither listed phrase, and QtyInND is exactly "0"; a
                // QtyInND of null, "" or "2" hides it. Settings.Status must be non-null here.
                return !PreOrderDeliveryDate.HasValue && !Settings.Status.Contains("Unservicable") && !Settings.Status.Contains("Get Started") && !string.IsNullOrEmpty(QtyInND) && QtyInND.Equals("0");
            }
        }

        /// <summary>
        /// The badge shows for non-guests when QtyInND holds a non-empty value other than "0", such
        /// as "2"; for non-guests who are not sales reps this is the opposite case to ShowQuickAdd,
        /// so at most one of the two is true.
        /// </summary>
        public bool ShowItemBadge => !PreOrderDeliveryDate.HasValue && !Settings.IsGuest && !string.IsNullOrEmpty(QtyInND) && !QtyInND.Equals("0");

        /// <summary>
        /// This uses nullable equality: both null means no discount, one null and one set means a
        /// discount, and 2.50 against 2.5 counts as equal because decimal equality ignores scale.
        /// </summary>
        public bool HasDiscount => !Price.Equals(FullPrice);

        private string _NavFrom;
        public string NavFrom
        {
            get => this._NavFrom;
            set
            {
                if (string.Equals(this._NavFrom, value, StringComparison.Ordinal))
                    return;
                this._NavFrom = value;
                OnPropertyChanged("NavFrom");
            }
        }

        public virtual string AutomationText
        {
            get
            {
                // Builds a sentence for screen readers: Name "Milk", equal prices of 2.5 and no
                // status message give "Milk. Price: $2.50. " under a US culture.
                string _tempText = Name;

                if (PreOrderDeliveryDate.HasValue)
                {
                    // With a pre-order date, this text sits between the name and the price
                    // sentence, which still begins with its own period.
                    _tempText += ". This is a preorder item. ";
                }
                if (HasDiscount)
                {
                    _tempText += ". Item has discounted price. Full Price: " + FullPriceWithDollarSign + ", Discounted price: " + PriceWithDollarSign + ". ";
                }
                else
                {
                    _tempText += ". Price: " + PriceWithDollarSign + ". ";
                }
                if (ShowInventoryStatusMsg)
                {
                    // The status message is appended last, with no separator added.
                    _tempText += InventoryStatusMsg;
                }
                
                return _tempText;
            }
        }
    }
}
