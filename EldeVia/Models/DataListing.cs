/*
 * Models for a filterable item listing. DataListing holds the items and two filter lists, and
 * raises change notifications through ObservableModel when any of these lists is replaced.
 * RequestItems carries the list type, an optional id, the search text and the selected filters for
 * a request. Filter is a Prism BindableBase entry whose display state (color, font, applied flag)
 * a view can bind to; its command is supplied from outside.
 */
using System;
using System.Collections.Generic;
using System.Windows.Input;
using Prism.Mvvm;
using Xamarin.Forms;

namespace EldeVia.Models
{
    public class DataListing : ObservableModel
    {
        private IList<Item> _items;
        public IList<Item> Items
        {
            get => this._items;
            set
            {
                // object.Equals compares list references unless the list type overrides Equals, so
                // assigning the same instance does nothing and adding or removing entries in place
                // raises no notification here; assign a new list for bindings to refresh.
                if (object.Equals(this.Items, value))
                    return;
                this._items = value;
                OnPropertyChanged("Items");
            }
        }

        private IList<Filter> _productAttribFilter;
        /// <summary>
        /// The property name differs from its backing field, and the notification string must match
        /// the property name, not the field.
        /// </summary>
        public IList<Filter> ProductAttribFiltersAvailable
        {
            get => this._productAttribFilter;
            set
            {
                if (object.Equals(this.ProductAttribFiltersAvailable, value))
                    return;
                this._productAttribFilter = value;
                OnPropertyChanged("ProductAttribFiltersAvailable");
            }
        }

        private IList<Filter> _filters;
        public IList<Filter> CategoryFiltersAvailable
        {
            get => this._filters;
            set
            {
                if (object.Equals(this.CategoryFiltersAvailable, value))
                    return;
                this._filters = value;
                OnPropertyChanged("CategoryFiltersAvailable");
            }
        }
    }

    public class RequestItems
    {
        public string ListType { get; set; }
        public int? ListId { get; set; }
        public string SearchString { get; set; }
        /// <summary>
        /// Each dictionary maps a string key to a flag, and the list may hold several dictionaries;
        /// it stays null unless assigned.
        /// </summary>
        public List<Dictionary<string, bool>> FiltersSelected { get; set; }
    }

    public class Filter : BindableBase
    {
        private string _name;
        public string Name
        {
            get => this._name;
            set
            {
                // The comparison is ordinal, so a change of letter case counts as a new value and
                // raises a notification.
                if (string.Equals(this._name, value, StringComparison.Ordinal))
                    return;
                this._name = value;
                OnPropertyChanged(nameof(Name));
            }
        }

        private string _displayName;
        public string DisplayName
        {
            get => this._displayName;
            set
            {
                if (string.Equals(this._displayName, value, StringComparison.Ordinal))
                    return;
                this._displayName = value;
                OnPropertyChanged(nameof(DisplayName));
            }
        }

        private int? _id;
        public int? Id
        {
            get => this._id;
            set
            {
                // Nullable.Equals treats two nulls as equal and null versus any number as
                // different, so changing Id from 5 to null notifies once.
                if (Nullable.Equals(this.Id, value))
                    return;
                this._id = value;
                OnPropertyChanged(nameof(Id));
            }
        }

        private ICommand _selectFilterCommand;
        public ICommand SelectFilter
        {
            get => this._selectFilterCommand;
            set
            {
                if (object.Equals(this._selectFilterCommand, value))
                    return;
                this._selectFilterCommand = value;
                OnPropertyChanged(nameof(SelectFilter));
            }
        }

        private Color _labelColor;
        public Color LabelColor
        {
            get => this._labelColor;
            set
            {
                if (this._labelColor == value)
                    return;
                this._labelColor = value;
                OnPropertyChanged(nameof(LabelColor));
            }
        }

        private FontAttributes _fontAttr;
        public FontAttributes FontAttr
        {
            get => this._fontAttr;
            set
            {
                if (this._fontAttr == value)
                    return;
                this._fontAttr = value;
                OnPropertyChanged(nameof(FontAttr));
            }
        }

        private bool _applied;
        public bool Applied
        {
            get => _applied;
            set
            {
                if (_applied != value)
                {
                    _applied = value;
                    RaisePropertyChanged(nameof(Applied));
                }
            }
        }

        public Filter()
        {
            // The color is read from the running application's resource dictionary, so a Filter
            // can only be built once Application.Current exists and holds the "primaryTextColor"
            // entry; the value goes straight into the field, so construction raises no
            // notification.
            _labelColor = (Color)Application.Current.Resources["primaryTextColor"];
        }
    }
}
