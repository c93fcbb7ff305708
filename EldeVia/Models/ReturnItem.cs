/*
 * Generic bindable result wrapper holding a typed Data list plus customer, delivery, order-lock,
 * message and list-title fields, all raising PropertyChanged through OnPropertyChanged from the
 * ObservableModel base. Each setter returns early on an unchanged value, and string fields compare
 * ordinally, so a change of case alone counts as a change. ListName, ListDesc and the two HTML
 * title fields are normalized so they never hold null. ServerTime can only be filled by writing
 * text to CurrentDateTime, which parses it. CurrentBalanceWithDollarSign is derived from
 * CurrentBalance and is notified whenever the balance changes.
 */
using System;
using System.Collections.Generic;

namespace EldeVia.Models
{
    public class ReturnItem<T> : ObservableModel
    {
        private List<T> _listItems;
        public List<T> Data
        {
            get { return _listItems; }
            set
            {
                // List<T> does not override Equals, so this is a reference check: the same
                // instance is ignored even after its contents change, while a new list with
                // identical items still notifies.
                if (Equals(Data, value))
                    return;

                _listItems = value;
                OnPropertyChanged();
            }
        }

        private string _customerNum;
        public string CustomerNum
        {
            get { return _customerNum; }
            set
            {
                if (string.Equals(_customerNum, value, StringComparison.Ordinal))
                    return;

                _customerNum = value;
                OnPropertyChanged();
            }
        }

        private string _customerName;
        public string CustomerName
        {
            get { return _customerName; }
            set
            {
                if (string.Equals(_customerName, value, StringComparison.Ordinal))
                    return;

                _customerName = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Null is kept distinct from 0, both here and in the formatted string.
        /// </summary>
        private decimal? _currentBalance;
        public decimal? CurrentBalance
        {
            get { return _currentBalance; }
            set
            {
                if (Equals(CurrentBalance, value))
                    return;

                _currentBalance = value;
                // The formatted string is notified before the balance itself, so both bindings
                // refresh on one assignment.
                OnPropertyChanged(nameof(CurrentBalanceWithDollarSign));
                OnPropertyChanged();
            }
        }

        public string CurrentBalanceWithDollarSign
        {
            // Formats with the current culture's currency pattern, so under en-US a balance of
            // 12.5 shows as $12.50; a null balance yields an empty string rather than a zero
            // amount.
            get { return $"{CurrentBalance:C}"; }
        }

        private int? _itemCount;
        /// <summary>
        /// Set independently of Data; nothing here keeps it equal to the number of items in the
        /// list.
        /// </summary>
        public int? ListItemCount
        {
            get { return _itemCount; }
            set
            {
                if (Equals(ListItemCount, value))
                    return;

                _itemCount = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Kept as text, so no numeric range or format is enforced.
        /// </summary>
        private string _totalQtyInND;
        public string TotalQtyInND
        {
            get { return _totalQtyInND; }
            set
            {
                if (string.Equals(_totalQtyInND, value, StringComparison.Ordinal))
                    return;

                _totalQtyInND = value;
                OnPropertyChanged();
            }
        }

        private string _successMessage;
        public string SuccessMessage
        {
            get { return _successMessage; }
            set
            {
                if (string.Equals(_successMessage, value, StringComparison.Ordinal))
                    return;

                _successMessage = value;
                OnPropertyChanged();
            }
        }

        private int? _statusCode;
        /// <summary>
        /// Nullable, so a missing code stays null instead of reading as 0.
        /// </summary>
        public int? StatusCode
        {
            get { return _statusCode; }
            set
            {
                if (Equals(StatusCode, value))
                    return;

                _statusCode = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Reference comparison as with Data: adding errors to the existing list raises no
        /// notification.
        /// </summary>
        private List<string> _errorList;
        public List<string> ErrorList
        {
            get { return _errorList; }
            set
            {
                if (Equals(ErrorList, value))
                    return;

                _errorList = value;
                OnPropertyChanged();
            }
        }

        private string _customerStatus;
        public string CustomerStatus
        {
            get { return _customerStatus; }
            set
            {
                if (string.Equals(_customerStatus, value, StringComparison.Ordinal))
                    return;

                _customerStatus = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Held as raw text, not parsed like CurrentDateTime, so any format passes through
        /// unchecked.
        /// </summary>
        private string _customerNDDate;
        public string CustomerNDDate
        {
            get { return _customerNDDate; }
            set
            {
                if (string.Equals(_customerNDDate, value, StringComparison.Ordinal))
                    return;

                _customerNDDate = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Stored separately from CustomerNDDate; changing the date string never recomputes this
        /// flag, so the two can disagree unless both are set.
        /// </summary>
        private bool _customerNDDateIsInOddWeek;
        public bool CustomerNDDateIsInOddWeek
        {
            get { return _customerNDDateIsInOddWeek; }
            set
            {
                if (_customerNDDateIsInOddWeek == value)
                    return;

                _customerNDDateIsInOddWeek = value;
                OnPropertyChanged();
            }
        }

        private string _customerDeliveryDoW;
        public string CustomerDeliveryDoW
        {
            get { return _customerDeliveryDoW; }
            set
            {
                if (string.Equals(_customerDeliveryDoW, value, StringComparison.Ordinal))
                    return;

                _customerDeliveryDoW = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Independent flag; no other property changes when it is set.
        /// </summary>
        private bool _ndIsSkipped;
        public bool NDIsSkipped
        {
            get { return _ndIsSkipped; }
            set
            {
                if (_ndIsSkipped == value)
                    return;

                _ndIsSkipped = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// CustomerOrderLockedMsg is not set or cleared when this flag changes.
        /// </summary>
        private bool _customerOrderIsLocked;
        public bool CustomerOrderIsLocked
        {
            get { return _customerOrderIsLocked; }
            set
            {
                if (_customerOrderIsLocked == value)
                    return;

                _customerOrderIsLocked = value;
                OnPropertyChanged();
            }
        }

        private bool _showProductSuggestions;
        public bool ShowProductSuggestions
        {
            get { return _showProductSuggestions; }
            set
            {
                if (_showProductSuggestions == value)
                    return;

                _showProductSuggestions = value;
                OnPropertyChanged();
            }
        }

        private string _customerOrderLockedMsg;
        public string CustomerOrderLockedMsg
        {
            get { return _customerOrderLockedMsg; }
            set
            {
                if (string.Equals(_customerOrderLockedMsg, value, StringComparison.Ordinal))
                    return;

                _customerOrderLockedMsg = value;
                OnPropertyChanged();
            }
        }

        private string _productReviewMessage;
        public string ProductReviewMessage
        {
            get { return _productReviewMessage; }
            set
            {
                if (string.Equals(_productReviewMessage, value, StringComparison.Ordinal))
                    return;

                _productReviewMessage = value;
                OnPropertyChanged();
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
                OnPropertyChanged();
            }
        }

        private string _popupMsg;
        public string PopupMsg
        {
            get { return _popupMsg; }
            set
            {
                if (string.Equals(_popupMsg, value, StringComparison.Ordinal))
                    return;

                _popupMsg = value;
                OnPropertyChanged();
            }
        }

        private string _mapsAPIKey;
        public string MapsAPIKey
        {
            get { return _mapsAPIKey; }
            set
            {
                if (string.Equals(_mapsAPIKey, value, StringComparison.Ordinal))
                    return;

                _mapsAPIKey = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Starts as an empty string, so reading ListName before any assignment never gives null.
        /// </summary>
        private string _listName = String.Empty;

        public string ListName
        {
            get { return this._listName; }
            set
            {
                // Checked against the raw value before normalizing, so assigning null or
                // whitespace while the field is already empty still stores an empty string and
                // raises PropertyChanged.
                if (string.Equals(_listName, value, StringComparison.Ordinal))
                    return;

                // Null, empty and whitespace-only input all collapse to String.Empty; other text
                // is kept as is, including leading or trailing spaces.
                if (string.IsNullOrWhiteSpace(value))
                    this._listName = String.Empty;
                else
                    this._listName = value;

                OnPropertyChanged();
            }
        }

        private string _listDesc = String.Empty;

        /// <summary>
        /// Mirrors ListName: empty by default, and null or whitespace input is stored as an empty
        /// string.
        /// </summary>
        public string ListDesc
        {
            get { return this._listDesc; }
            set
            {
                if (string.Equals(_listDesc, value, StringComparison.Ordinal))
                    return;

                if (string.IsNullOrWhiteSpace(value))
                    this._listDesc = String.Empty;
                else
                    this._listDesc = value;

                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Same normalizing rules as ListName: null or whitespace becomes an empty string, and the
        /// property never holds null.
        /// </summary>
        private string _upperMsg = String.Empty;
        public string HTMLAboveTitle
        {
            get { return this._upperMsg; }
            set
            {
                // Uses the getter rather than the field for the check; the getter returns this
                // field, so the behavior matches ListName.
                if (string.Equals(HTMLAboveTitle, value, StringComparison.Ordinal))
                    return;

                if (string.IsNullOrWhiteSpace(value))
                    this._upperMsg = String.Empty;
                else this._upperMsg = value;

                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Starts empty and follows the same null and whitespace handling as HTMLAboveTitle.
        /// </summary>
        private string _belowMsg = String.Empty;
        public string HTMLBelowTitle
        {
            get
            {
                return this._belowMsg;
            }
            set
            {
                if (string.Equals(HTMLBelowTitle, value, StringComparison.Ordinal))
                    return;

                if (string.IsNullOrWhiteSpace(value))
                    this._belowMsg = String.Empty;
                else
                    this._belowMsg = value;

                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Defaults to DateTime.MinValue until CurrentDateTime is written.
        /// </summary>
        private DateTime _serverTime;
        public DateTime ServerTime
        {
            get
            {
                return _serverTime;
            }
            // Private, so the only way to set it from outside is the parsing setter on
            // CurrentDateTime.
            private set
            {
                // Equal DateTime values, such as a re-parse of the same text, return early without
                // a notification.
                if (Equals(_serverTime, value))
                    return;

                _serverTime = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Write-only: there is no getter, and the parsed result is read back through ServerTime.
        /// </summary>
        public string CurrentDateTime
        {
            set
            {
                // DateTime.Parse uses the current culture and throws on null or unparseable text,
                // so one bad value aborts the assignment and leaves ServerTime unchanged.
                this.ServerTime = DateTime.Parse(value);
            }
        }

        private string _customerGuid;
        public string CustomerGuid
        {
            get { return _customerGuid; }
            set
            {
                if (string.Equals(_customerGuid, value, StringComparison.Ordinal))
                    return;
                _customerGuid = value;
                OnPropertyChanged();
            }
        }

        private string _regDate;
        public string CustomerRegDate
        {
            get { return _regDate; }
            set
            {
                if (string.Equals(_regDate, value, StringComparison.Ordinal))
                    return;
                _regDate = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Relies on the Instructions type's own Equals, so whether an equivalent new object
        /// notifies depends on that type.
        /// </summary>
        private Instructions _instructions;
        public Instructions Instructions
        {
            get { return _instructions; }
            set
            {
                if (Equals(_instructions, value))
                    return;

                _instructions = value;
                OnPropertyChanged();
            }
        }
    }
}
