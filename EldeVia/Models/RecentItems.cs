/*
 * Models for a list of recently ordered items. DataRecentListing wraps the list and notifies when
 * it is replaced. RecentItems extends Item with a quantity picker, a frequency label and cart
 * commands. Qty combines the picked value with a typed one when "More" is chosen.
 */
using System;
using System.Collections.Generic;
using System.Windows.Input;

namespace EldeVia.Models
{
    public class DataRecentListing : ObservableModel
    {
        private IList<RecentItems> _recentItems;
        public IList<RecentItems> Items
        {
            get => this._recentItems;
            set
            {
                // This is a reference comparison: replacing the list notifies, but changing its
                // contents in place does not.
                if (object.Equals(this.Items, value))
                    return;
                this._recentItems = value;
                OnPropertyChanged("Items");
            }
        }
    }

    public class RecentItems : Item
    {
        private string _selectedFqLbl = "Select Frequency";
        /// <summary>
        /// The list is built anew on each read: the strings "1" through "10" followed by "More",
        /// eleven entries in all. Changes made to a returned list are not kept.
        /// </summary>
        public List<string> AllowedQty 
        { 
            get
            { 
                var list = new List<string>();
                for (var i = 1; i < 11; i++)
                {
                    list.Add(i.ToString());
                }
                list.Add("More");
                return list;
            }
        }

        private ICommand _changeFQCommand;
        public ICommand ChangeFqCommand
        {
            get => this._changeFQCommand;
            set
            {
                if (object.Equals(this._changeFQCommand, value))
                    return;
                this._changeFQCommand = value;
                OnPropertyChanged("ChangeFqCommand");
            }
        }

        private ICommand _addToCartCommand;
        public ICommand AddToCartCommand
        {
            get => this._addToCartCommand;
            set
            {
                if (object.Equals(this._addToCartCommand, value))
                    return;
                this._addToCartCommand = value;
                OnPropertyChanged("AddToCartCommand");
            }
        }

        public string SelectedFqLbl
        {
            get => this._selectedFqLbl;
            set
            {
                if (string.Equals(this._selectedFqLbl, value, StringComparison.Ordinal))
                    return;
                this._selectedFqLbl = value;
                OnPropertyChanged("SelectedFqLbl");
            }
        }

        private string _typedQty;
        public string TypedQty
        {
            get => this._typedQty;
            set
            {
                if (string.Equals(this._typedQty, value, StringComparison.Ordinal))
                    return;
                this._typedQty = value;
                // Qty is derived from TypedQty and SelectedQty, so each of their setters also
                // announces Qty.
                OnPropertyChanged("Qty");
                OnPropertyChanged("TypedQty");
            }
        }

        /// <summary>
        /// SelectedQty starts at "1", so Qty reads "1" before any choice is made.
        /// </summary>
        private string _selectedQty = "1";
        public string SelectedQty
        {
            get => this._selectedQty;
            set
            {
                if (string.Equals(this._selectedQty, value, StringComparison.Ordinal))
                    return;
                this._selectedQty = value;
                OnPropertyChanged("Qty");
                OnPropertyChanged("SelectedQty");
            }
        }

        private bool _isLoading;
        public bool IsLoading
        {
            get => this._isLoading;
            set
            {
                if (_isLoading == value)
                    return;
                this._isLoading = value;
                OnPropertyChanged("IsLoading");
            }
        }

        public string Qty
        {
            get
            {
                // Traced: SelectedQty "3" gives "3"; "More" gives TypedQty, which may be null or
                // any text, since it is not checked here; null, "" or whitespace gives an empty
                // string.
                if (!string.IsNullOrWhiteSpace(SelectedQty))
                {
                    if (SelectedQty.Equals("More"))
                    {
                        return TypedQty;
                    }
                    else
                    {
                        return SelectedQty;
                    }
                }
                return string.Empty;
            }
        }

        /// <summary>
        /// This is a public field, so changing it raises no notification.
        /// </summary>
        public string UpdateType = "Quick";

        private bool _isOdd;
        public bool IsOdd
        {
            get => _isOdd;
            set
            {
                if (this._isOdd == value)
                    return;
                _isOdd = value;
                OnPropertyChanged("IsOdd");
            }
        }
    }
}
