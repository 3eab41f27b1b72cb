/*
 * A WPF value converter that maps an EditorType to one of five ContextMenu properties set on the
 * converter. ConvertBack throws NotImplementedException, so only one-way bindings work.
 */
using System;
using System.Globalization;
using System.Windows.Data;

using BrivoVia.Infrastructure.Common;
using System.Windows.Controls;

namespace BrivoVia.EditorsModule.Converters {
    public sealed class EditorTypeToContextMenu : IValueConverter {
        public ContextMenu InterfaceEditorCtxMenu {
            get;
            set;
        }
        public ContextMenu ApplicationEditorCtxMenu {
            get;
            set;
        }
        public ContextMenu ApplicationMonitorCtxMenu {
            get;
            set;
        }
        public ContextMenu ConfigurationEditorCtxMenu {
            get;
            set;
        }
        public ContextMenu ConfigurationMonitorCtxMenu {
            get;
            set;
        }
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) {

            // The as cast yields null for null or non-EditorType input, and the ?? operator makes
            // such input fall back to InterfaceEditor. For example, a string value returns
            // InterfaceEditorCtxMenu rather than null.
            var editorType = value as EditorType?;
            switch(editorType ?? EditorType.InterfaceEditor) {
                case EditorType.InterfaceEditor: return this.InterfaceEditorCtxMenu;
                case EditorType.ApplicationEditor: return this.ApplicationEditorCtxMenu;
                case EditorType.ApplicationMonitor: return this.ApplicationMonitorCtxMenu;
                case EditorType.ConfigurationEditor: return this.ConfigurationEditorCtxMenu;
                case EditorType.ConfigurationMonitor: return this.ConfigurationMonitorCtxMenu;

                // Any EditorType member without a case above returns null, as does a matched case
                // whose menu property was never set.
                default: return null;
            }
        }
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) {
            throw new NotImplementedException();
        }
    }
}
