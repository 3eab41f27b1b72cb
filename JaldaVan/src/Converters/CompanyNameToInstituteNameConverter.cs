/*
 * Turns an organisation type string into the label shown before its name field: "Commercial" gives
 * "Company Name:", "Education" gives "Institute Name:", anything else gives an empty label.
 */
using System;
using System.Windows.Data;
using System.Windows;

namespace JaldaVan.Converters
{
    public class CompanyNameToInstituteNameConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // The cast throws if value is not a string; a null string passes the cast and falls to
            // the default, giving "".
            switch ((string)value)
            {

                case "Commercial":
                    return "Company Name:";
                case "Education":
                    return "Institute Name:";
            
                default:
                    return "";
            }
        
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return true;
        }
    }
}
