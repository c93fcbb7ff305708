/*
 * Bindable review record for a product, built on ObservableModel. Each setter compares the new
 * value with the stored field and raises PropertyChanged, passing its own property name, only when
 * the value actually changes, so assigning the same data again during a refresh causes no view
 * updates.
 */
using System;

namespace EldeVia.Models
{
    public class ProductReviewModel : ObservableModel
    {
        /// <summary>
        /// Backing fields; the ints and the decimal default to zero and the strings to null until
        /// set.
        /// </summary>
        private int _id;
        private int _productId;
        private string _date;
        private string _title;
        private string _reviewText;
        private decimal _rating;
        private string _productName;
        private string _approvalStatus;

        public int Id
        {
            get { return _id; }
            set
            {
                if (_id == value)
                    return;
                _id = value;
                OnPropertyChanged("Id");
            }
        }

        public int ProductId
        {
            get { return _productId; }
            set
            {
                if (_productId == value)
                    return;
                _productId = value;
                OnPropertyChanged("ProductId");
            }
        }

        /// <summary>
        /// Stored exactly as received, with no parsing or reformatting, so any text is accepted and
        /// shown as it is.
        /// </summary>
        public string Date
        {
            get { return _date; }
            set
            {
                if (string.Equals(_date, value, StringComparison.Ordinal))
                    return;
                _date = value;
                OnPropertyChanged("Date");
            }
        }

        public string Title
        {
            get { return _title; }
            set
            {
                if (string.Equals(_title, value, StringComparison.Ordinal))
                    return;
                _title = value;
                OnPropertyChanged("Title");
            }
        }

        public string ReviewText
        {
            get { return _reviewText; }
            set
            {
                if (string.Equals(_reviewText, value, StringComparison.Ordinal))
                    return;
                _reviewText = value;
                OnPropertyChanged("ReviewText");
            }
        }

        public decimal Rating
        {
            get { return _rating; }
            set
            {
                // decimal.Equals compares numeric value and ignores scale, so changing 4.0 to 4.00
                // raises nothing.
                if (decimal.Equals(_rating, value))
                    return;
                _rating = value;
                OnPropertyChanged("Rating");
            }
        }

        public string ProductName
        {
            get { return _productName; }
            set
            {
                if (string.Equals(_productName, value, StringComparison.Ordinal))
                    return;
                _productName = value;
                OnPropertyChanged("ProductName");
            }
        }

        public string ApprovalStatus
        {
            get { return _approvalStatus; }
            set
            {
                // Status text is kept verbatim; ordinal comparison means a change in letter case
                // alone still raises a notification.
                if (string.Equals(_approvalStatus, value, StringComparison.Ordinal))
                    return;
                _approvalStatus = value;
                OnPropertyChanged("ApprovalStatus");
            }
        }
    }
}
