/*
 * Holds a bindable list of PRINORACategory items. Assigning the same list instance raises no
 * change notification, and neither do edits made to the list in place.
 */
using System.Collections.Generic;
using Prism.Mvvm;

namespace EldeVia.Models
{
    public class DataCategory : BindableBase
    {
        private IList<PRINORACategory> _categories;
        public IList<PRINORACategory> Categories
        {
            get { return _categories; }
            set
            {
                if (Equals(Categories, value))
                    return;

                _categories = value;
                OnPropertyChanged();
            }
        }
    }
}
