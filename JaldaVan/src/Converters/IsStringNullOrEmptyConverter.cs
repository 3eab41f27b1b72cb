/*
 * Reports whether a bound value is a null or empty string, for bindings that switch on missing
 * text; the conversion only works one way.
 */
using System;
using System.Windows.Data;
using System.Windows;

namespace JaldaVan.Converters
{
    public class IsStringNullOrEmptyConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // The as cast turns any non-string value, such as a number, into null, so it also
            // counts as empty and returns true.
            return string.IsNullOrEmpty(value as string);
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
