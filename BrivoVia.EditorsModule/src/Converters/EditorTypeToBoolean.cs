/*
 * A WPF value converter that yields true when an EditorType equals CompareTo, or the opposite when
 * Inverted is set. ConvertBack throws, so bindings must be one-way.
 */
using System;
using System.Globalization;
using System.Windows.Data;

using BrivoVia.Infrastructure.Common;

namespace BrivoVia.EditorsModule.Converters {
    public sealed class EditorTypeToBoolean : IValueConverter {
        public EditorType CompareTo {
            get;
            set;
        }
        public bool Inverted {
            get;
            set;
        }
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) {
            // A null or non-EditorType value becomes null, which never equals CompareTo, so such
            // input yields true when Inverted and false otherwise.
            if(Inverted)
                return (value as EditorType?) == CompareTo ? false : true;

            return (value as EditorType?) == CompareTo ? true : false;
        }
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) {
            throw new NotImplementedException();
        }
    }
}
