/*
 * Bindable product-detail model that adds description, pricing text, stock, preorder,
 * standing-order, review and image data to the inherited item. Each setter returns early when the
 * value is unchanged, using ordinal comparison for strings and Nullable.Equals for nullable
 * values, and otherwise raises PropertyChanged through the inherited OnPropertyChanged. Computed
 * properties such as HasPreOrder, QtyLbl, Img, ShowInventoryStatusMsg and AutomationText have no
 * setter, so the setters of the values they read also raise their names and bound views read them
 * again. Price, FullPrice and Name come from the base type.
 */
using System;
using System.Collections.Generic;
namespace EldeVia.Models
{
    public class ItemDetails : BaseItem
    {
        /// <summary>
        /// Named on/off feature with an image URL, used as the element type of Attributes.
        /// </summary>
        public class Feature
        {
            public string Name { get; set; }
            public bool Value { get; set; }
            public string ImgURL { get; set; }
        }

        /// <summary>
        /// Single review entry held in Reviews; its date is kept as a DateTime but exposed as text.
        /// </summary>
        public class Review
        {
            public string Title { get; set; }
            public string Text { get; set; }
            public decimal? Rating { get; set; }
            public string RatingTxt
            {
                get
                {
                    // A null Rating makes this lifted comparison false, as does zero or a negative
                    // value, so all three read "No Rating available"; a Rating of 4.5 gives
                    // "Rating 4.5 stars".
                    if (this.Rating > 0)
                        return $"Rating {this.Rating} stars";
                    else
                        return "No Rating available";
                }
            }
            /// <summary>
            /// Backing value for Date; it holds DateTime's default until Date is assigned, so an
            /// unset review shows that default formatted.
            /// </summary>
            private DateTime _date { get; set; }
            public string Date {
                // Custom pattern: the month has no leading zero and the day always has two digits;
                // "/" is replaced by the current culture's date separator.
                get { return _date.ToString("M/dd/yyyy"); }
                // DateTime.Parse uses the current culture and throws on null or unreadable text,
                // so a bad value aborts the assignment.
                set { _date = DateTime.Parse(value); }
            }
        }

        public class Image
        {
            public string ImgUrl360 { get; set; }
        }

        #region Properties

        private string _shortDesc;
        public string ShortDesc
        {
            get { return _shortDesc; }
            set
            {
                // Ordinal comparison, so a change in letter case alone counts as new text and
                // notifies, while null to null does not.
                if (string.Equals(_shortDesc, value, StringComparison.Ordinal))
                    return;
                _shortDesc = value;
                OnPropertyChanged("ShortDesc");
            }
        }

        private string _fullDesc;
        public string FullDesc
        {
            get { return _fullDesc; }
            set
            {
                if (string.Equals(_fullDesc, value, StringComparison.Ordinal))
                    return;
                _fullDesc = value;
                OnPropertyChanged("FullDesc");
            }
        }

        public string FullPriceWithDollarSign
        {
            get
            {
                // {0:C} uses the current culture's currency format, so the symbol follows the
                // device culture; if FullPrice is null, string.Format renders it as an empty
                // string.
                return string.Format("{0:C}", FullPrice);
            }
        }

        public string PriceWithDollarSign
        {
            get
            {
                // When the two prices are equal, both branches print the same amount, so the
                // result is effectively the current Price in currency form; HasDiscount uses the
                // same comparison.
                if (this.Price != this.FullPrice)
                {
                    return string.Format("{0:C}", Price);
                }

                return string.Format("{0:C}", FullPrice);
            }
        }

        private bool? _notSOEligible;
        public bool? NotSOEligible
        {
            get { return _notSOEligible; }
            set
            {
                // Nullable.Equals treats two nulls as equal and otherwise compares values, so
                // going from null to false still notifies.
                if (Nullable.Equals(_notSOEligible, value))
                    return;
                _notSOEligible = value;
                OnPropertyChanged("NotSOEligible");
            }
        }

        private string _pageUrl;
        public string PageUrl
        {
            get { return _pageUrl; }
            set
            {
                if (string.Equals(_pageUrl, value, StringComparison.Ordinal))
                    return;
                _pageUrl = value;
                OnPropertyChanged("PageUrl");
            }
        }

        private decimal? _reviewRatingAvg;
        public decimal? ReviewRatingAvg
        {
            get { return _reviewRatingAvg; }
            set
            {
                if (Nullable.Equals(_reviewRatingAvg, value))
                    return;
                _reviewRatingAvg = value;
                OnPropertyChanged("ReviewRatingAvg");
            }
        }

        private int? _brandId;
        public int? BrandId
        {
            get { return _brandId; }
            set
            {
                if (Nullable.Equals(_brandId, value))
                    return;
                _brandId = value;
                OnPropertyChanged("BrandId");
            }
        }

        private string _imgUrl360;
        public string ImgUrl360
        {
            get { return _imgUrl360; }
            set
            {
                if (string.Equals(_imgUrl360, value, StringComparison.Ordinal))
                    return;
                _imgUrl360 = value;
                OnPropertyChanged("ImgUrl360");
            }
        }

        private string _imgStitchUrl;
        public string ImgStitchUrl
        {
            get { return _imgStitchUrl; }
            set
            {
                if (string.Equals(_imgStitchUrl, value, StringComparison.Ordinal))
                    return;
                _imgStitchUrl = value;
                OnPropertyChanged("ImgStitchUrl");
            }
        }

        private int? _qtyInPreOrder;
        public int? QtyInPreOrder
        {
            get { return _qtyInPreOrder; }
            set
            {
                if (Nullable.Equals(_qtyInPreOrder, value))
                    return;
                _qtyInPreOrder = value;
                // HasPreOrder is computed from this quantity, so its name is raised alongside it.
                OnPropertyChanged("HasPreOrder");
                OnPropertyChanged("QtyInPreOrder");
            }
        }

        private string _qtyChk;
        public string QtyChk
        {
            get { return _qtyChk; }
            set
            {
                if (string.Equals(_qtyChk, value, StringComparison.Ordinal))
                    return;
                _qtyChk = value;
                OnPropertyChanged("QtyChk");
            }
        }

        private int? _qtyInND;
        public int? QtyInND
        {
            get
            { return _qtyInND; }
            set
            {
                // An unchanged value leaves QtyChk and QtyLbl untouched; the check below repeats
                // the comparison on the field.
                if (this.QtyInND == value)
                    return;

                if (_qtyInND != value)
                {
                    _qtyInND = value;
                    OnPropertyChanged("QtyInND");
                }

                // A non-null quantity is mirrored into QtyChk as text (3 becomes "3"), which
                // raises that property's own change; assigning null clears QtyInND but leaves the
                // last QtyChk text in place.
                if (value != null) {
                    QtyChk = value.ToString();
                }
                // QtyLbl is computed from QtyInND, so it is raised on every real change, including
                // a change to null.
                OnPropertyChanged("QtyLbl");
            }
        }

        public bool HasPreOrder
        {
            get
            {
                // Lifted comparison: a null or zero pre-order quantity yields false.
                return this.QtyInPreOrder > 0;
            }
        }

        private string _inventoryStatusMsg;
        public string InventoryStatusMsg
        {
            get { return _inventoryStatusMsg; }
            set
            {
                if (string.Equals(_inventoryStatusMsg, value, StringComparison.Ordinal))
                    return;
                _inventoryStatusMsg = value;
                // ShowInventoryStatusMsg and AutomationText both read this message, so they are
                // announced again with it.
                OnPropertyChanged("ShowInventoryStatusMsg");
                OnPropertyChanged("AutomationText");
                OnPropertyChanged("InventoryStatusMsg");
            }
        }

        private bool _disableQtyIncrease;
        public bool DisableQtyIncrease
        {
            get { return _disableQtyIncrease; }
            set
            {
                if (_disableQtyIncrease == value)
                    return;
                _disableQtyIncrease = value;
                OnPropertyChanged("DisableQtyIncrease");
            }
        }

        private DateTime? _preOrderDeliveryDate;
        public DateTime? PreOrderDeliveryDate
        {
            get { return _preOrderDeliveryDate; }
            set
            {
                if (Nullable.Equals(_preOrderDeliveryDate, value))
                    return;
                _preOrderDeliveryDate = value;
                // IsPreOrderItem and AutomationText depend on whether a delivery date exists, so
                // both are raised here.
                OnPropertyChanged("IsPreOrderItem");
                OnPropertyChanged("AutomationText");
                OnPropertyChanged("PreOrderDeliveryDate");
            }
        }

        public bool IsPreOrderItem
        {
            get
            {
                return this.PreOrderDeliveryDate.HasValue;
            }
        }

        public string QtyLbl
        {
            // A null QtyInND interpolates as nothing, giving "Quantity: "; a value of 3 gives
            // "Quantity: 3".
            get { return $"Quantity: {QtyInND}"; }
        }

        private string _discountMsg;
        public string DiscountMsg
        {
            get { return _discountMsg; }
            set
            {
                if (string.Equals(_discountMsg, value, StringComparison.Ordinal))
                    return;
                _discountMsg = value;
                OnPropertyChanged("DiscountMsg");
            }
        }

        private string _soFrequency;
        public string SOFrequency
        {
            get { return _soFrequency; }
            set
            {
                if (string.Equals(_soFrequency, value, StringComparison.Ordinal))
                    return;
                _soFrequency = value;
                OnPropertyChanged("SOFrequency");
            }
        }

        private bool? _soeowIsOddWeek;
        public bool? SOEOWIsOddWeek
        {
            get { return _soeowIsOddWeek; }
            set
            {
                if (Nullable.Equals(_soeowIsOddWeek, value))
                    return;
                _soeowIsOddWeek = value;
                OnPropertyChanged("SOEOWIsOddWeek");
            }
        }

        private int? _soQty;
        public int? SOQty
        {
            get { return _soQty; }
            set
            {
                if (Nullable.Equals(_soQty, value))
                    return;
                _soQty = value;
                OnPropertyChanged("SOQty");
            }
        }

        private List<Feature> _attributes;
        public List<Feature> Attributes
        {
            get { return _attributes; }
            set
            {
                // List<T> does not override Equals, so this is a reference check: adding items to
                // the same list and assigning it again raises no change.
                if (object.Equals(Attributes, value))
                    return;
                _attributes = value;
                OnPropertyChanged("Attributes");
            }
        }

        private List<Review> _reviews;
        public List<Review> Reviews
        {
            get { return _reviews; }
            set
            {
                // Same reference check as Attributes: only a different list instance notifies.
                if (object.Equals(Reviews, value))
                    return;
                _reviews = value;
                OnPropertyChanged("Reviews");
            }
        }

        private List<Item> _relatedItems;
        public List<Item> RelatedItems
        {
            get { return _relatedItems; }
            set
            {
                // Same reference check as Attributes: only a different list instance notifies.
                if (object.Equals(RelatedItems, value))
                    return;
                _relatedItems = value;
                OnPropertyChanged("RelatedItems");
            }
        }

        private List<Image> _images;
        public List<Image> Images
        {
            get { return _images; }
            set 
            {
                if (object.Equals(Images, value))
                    return;
                _images = value;
                // Img is projected from Images, so it is announced whenever the list reference
                // changes.
                OnPropertyChanged("Img");
                OnPropertyChanged("Images");
            }
        }

        public List<string> Img
        {
            get 
            { 
                // Returns null rather than an empty list when Images is unset; otherwise it builds
                // a fresh list of each image's ImgUrl360, in order, on every read.
                if (Images != null)
                {
                    var images = new List<string>();
                    foreach (var image in Images)
                    {
                        images.Add(image.ImgUrl360);
                    }
                    return images;
                }
                return null;
            }
        }

        public List<string> AllowedQty
        {
            get
            {
                // Builds a new picker source on each read: "1" through "10" (the loop stops before
                // 11) followed by "More", eleven entries in all.
                var allowedQty = new List<string>();
                for (var i = 1; i < 11; i++)
                {
                    allowedQty.Add(i.ToString());
                }
                allowedQty.Add("More");
                return allowedQty;
            }
        }

        public bool ShowInventoryStatusMsg
        {
            get
            {
                // Null, empty and whitespace-only messages count as absent, so AutomationText
                // appends the message only when it has visible text.
                if (string.IsNullOrWhiteSpace(this.InventoryStatusMsg))
                    return false;

                return true;
            }
        }

        public bool HasDiscount
        {
            get
            {
                // Compares the inherited Price and FullPrice; any difference, higher or lower,
                // counts as a discount.
                return this.Price != this.FullPrice;
            }

        }

        /// <summary>
        /// Customized field for UI automation
        /// </summary>
        public string AutomationText
        {
            get
            {
                // The text is assembled in order from the name, an optional preorder note, the
                // price text and the stock message. With a Name of "Mug", no preorder date, both
                // prices 5, a US-English culture and no status message, the result is "Mug. Price:
                // $5.00. ".
                var message = Name;
                if (PreOrderDeliveryDate.HasValue)
                    message += ". This is a preorder item. ";
                // Discounted items list both the full and the current price; otherwise only the
                // current price is added.
                if (HasDiscount)
                {
                    message = message + ". Item has discounted price. Full Price: "
                        + this.FullPriceWithDollarSign + ", Discounted price: " + this.PriceWithDollarSign + ". ";
                }
                else
                {
                    message += ". Price: " + this.PriceWithDollarSign + ". ";
                }

                if (this.ShowInventoryStatusMsg)
                {
                    message += InventoryStatusMsg;
                }

                return message;
            }
        }

        #endregion
    }
}
