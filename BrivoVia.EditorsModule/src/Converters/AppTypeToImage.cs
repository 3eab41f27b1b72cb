/*
 * A WPF value converter that picks one of its string properties for an EidtorTarget value. It
 * returns AppFzIcon for App and for any unmatched member, and AppUiIcon for Service.
 */
using System;
using System.Globalization;
using System.Windows.Data;

using BrivoVia.Infrastructure.Common;

namespace BrivoVia.EditorsModule.Converters {
    public sealed class AppTypeToImage : IValueConverter {
        public string AppFzIcon {
            get;
            set;
        }
        public string AppUiIcon {
            get;
            set;
        }
        public string AppLinuxIcon {
            get;
            set;
        }
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) {

            // The unboxing cast throws on null or on a boxed value of any other type, so the
            // binding source must be an EidtorTarget.
            var appType = (EidtorTarget)value;
            switch(appType) {
                case EidtorTarget.App: return this.AppFzIcon;
                case EidtorTarget.Service: return this.AppUiIcon;
                default: return this.AppFzIcon;
            }
        }
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) {
            throw new NotImplementedException();
        }
    }
}
