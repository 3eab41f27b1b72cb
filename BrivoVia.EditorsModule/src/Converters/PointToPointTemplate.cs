/*
 * A WPF value converter that maps a ConnectorPointType or ConnectorPointBehaviour value to a fixed
 * string key, and any other value to an empty string.
 */
using System;
using System.Globalization;
using System.Windows.Data;

using BrivoVia.Infrastructure.Common;

namespace BrivoVia.EditorsModule.Converters {
    public sealed class PointToPointTemplate : IValueConverter {
        public string CursorNs {
            get;
            set;
        }
        public string CursorWe {
            get;
            set;
        }
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) {
            // The is checks keep the casts from throwing: null fails both checks, and each value
            // matches at most one of the two enum types.
            if(value is ConnectorPointType) {
                switch((ConnectorPointType)value) {
                    case ConnectorPointType.FloatingPoint: return "Mouse";
                    case ConnectorPointType.EndPoint: return "Intrerrupt";
                }
            }

            if(value is ConnectorPointBehaviour) {
                switch((ConnectorPointBehaviour)value) {
                    case ConnectorPointBehaviour.Movable: return "Free";
                    case ConnectorPointBehaviour.MarginalMin: return "LeftPoint";
                    case ConnectorPointBehaviour.MarginalMax: return "RightPoint";
                }
            }

            // This line is reached by null, by other types and by enum members with no case, for
            // example a ConnectorPointBehaviour other than Movable, MarginalMin or MarginalMax.
            return string.Empty;
        }
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) {
            throw new NotImplementedException();
        }
    }
}
