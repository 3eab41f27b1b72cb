/*
 * A WPF value converter that returns ReturnVisibility when the bound EditorType equals CompareTo,
 * and DefaultVisibility otherwise, including for null or non-EditorType input.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

using BrivoVia.Infrastructure.Common;

namespace BrivoVia.EditorsModule.Converters {
    public sealed class EditorTypeToVisibility : IValueConverter {
        public EditorType CompareTo {
            get;
            set;
        }
        /// <summary>
        /// Unset Visibility properties keep default(Visibility), which is Visible, so both branches
        /// show the element until at least one of them is set.
        /// </summary>
        public Visibility ReturnVisibility {
            get;
            set;
        }
        public Visibility DefaultVisibility {
            get;
            set;
        }
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) {
            return (value as EditorType?) == CompareTo ? this.ReturnVisibility : this.DefaultVisibility;
        }
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) {
            throw new NotImplementedException();
        }
    }
}
