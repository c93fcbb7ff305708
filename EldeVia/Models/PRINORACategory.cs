/*
 * Bindable category node for a tree-style list. Each instance can hold child categories, track
 * whether it is expanded, and carry its own commands, label color and font attributes for display.
 * Every setter returns early when the value is unchanged and otherwise raises PropertyChanged, and
 * setters that feed a computed property notify that property too. The constructor reads the label
 * color from the application resources, so an instance can only be built once Application.Current
 * exists and holds that key.
 */
using System;
using System.Collections.Generic;
using System.Windows.Input;
using Prism.Mvvm;
using Xamarin.Forms;

namespace EldeVia.Models
{
    public class PRINORACategory : BindableBase
    {
        private int _id;
        public int Id
        {
            get { return _id; }
            set
            {
                if (_id == value)
                    return;
                _id = value;
                OnPropertyChanged();
            }
        }

        private string _name;
        public string Name
        {
            get { return _name; }
            set
            {
                if (string.Equals(_name, value, StringComparison.Ordinal))
                    return;

                _name = value;
                // FullName depends on Name, so it is notified too; without this, bound text would
                // keep showing the old label.
                OnPropertyChanged(nameof(FullName));
                OnPropertyChanged();
            }
        }

        private int? _productCount;
        public int? ProductCount
        {
            get { return _productCount; }
            set
            {
                if (Equals(ProductCount, value))
                    return;

                _productCount = value;
                OnPropertyChanged(nameof(FullName));
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Appends the count in parentheses when one is set: Name "Dairy" with ProductCount 12
        /// gives "Dairy (12)", a null count gives just "Dairy", and a count of 0 still shows "(0)".
        /// </summary>
        public string FullName
        {
            get
            {
                if (ProductCount.HasValue)
                {
                    return $@"{Name} ({ProductCount})";
                }
                return Name;
            }
        }

        private IList<PRINORACategory> _categories;
        public IList<PRINORACategory> Categories
        {
            get { return _categories; }
            set
            {
                // Compares references, so assigning the same list instance does nothing, and
                // adding or removing children in place never re-raises ShowArrow.
                if (Equals(Categories, value))
                    return;

                _categories = value;
                OnPropertyChanged(nameof(ShowArrow));
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Not linked to Categories; nothing in this class expands or collapses on its own.
        /// </summary>
        bool _isExpanded;
        public bool IsExpanded
        {
            get { return _isExpanded; }
            set
            {
                if (_isExpanded == value)
                    return;

                _isExpanded = value;
                OnPropertyChanged();
            }
        }

        public bool ShowArrow
        {
            get
            {
                // True only for a non-null list with at least one child; null and empty lists both
                // give false.
                if (Categories != null && Categories.Count > 0)
                {
                    return true;
                }
                return false;
            }
        }

        private ICommand _arrowSelectedCommand;
        public ICommand ArrowSelectedCommand
        {
            get { return _arrowSelectedCommand; }
            set
            {
                if (Equals(_arrowSelectedCommand, value))
                    return;

                _arrowSelectedCommand = value;
                OnPropertyChanged();
            }
        }

        private ICommand _labelSelectedCommand;
        public ICommand LabelSelectedCommand
        {
            get { return _labelSelectedCommand; }
            set
            {
                if (Equals(_labelSelectedCommand, value))
                    return;

                _labelSelectedCommand = value;
                OnPropertyChanged();
            }
        }

        private Color _labelColor;
        public Color LabelColor
        {
            get { return _labelColor; }
            set
            {
                if (_labelColor == value)
                    return;

                _labelColor = value;
                OnPropertyChanged();
            }
        }

        private FontAttributes _fontAttr = FontAttributes.None;
        public FontAttributes FontAttr
        {
            get { return _fontAttr; }
            set
            {
                if (_fontAttr == value)
                    return;

                _fontAttr = value;
                OnPropertyChanged();
            }
        }

        public PRINORACategory()
        {
            // Fails if no resource named primaryTextColor exists or if it is not a Color, because
            // the value is cast directly.
            _labelColor = (Color)Application.Current.Resources["primaryTextColor"];
        }
    }

}
