/*
 * Binding converter that negates a boolean; it works one way only.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace EldeVia.ValueConverters
{
    public class InverseBooleanConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (targetType != typeof(bool))
                throw new InvalidOperationException("The target must be a boolean");

            // A null or non-boolean value throws on this cast.
            return !(bool)value;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Any attempt to write back through a binding throws here.
            throw new NotSupportedException();
        }
    }
}
