/*
 * A WPF value converter that chooses among seven ControlTemplate properties by EditorType,
 * covering the interface, application, device and configuration editors and monitors. A binding
 * hands it the editor type and receives the template to apply, and properties left unset produce
 * null. ConvertBack throws NotImplementedException, so the binding must not write back.
 */
using System;
using System.Globalization;
using System.Windows.Controls;
using System.Windows.Data;

using BrivoVia.Infrastructure.Common;

namespace BrivoVia.EditorsModule.Converters {
    public sealed class EditorTypeToControlTemplate : IValueConverter {
        public ControlTemplate InterfaceEditorTemplate {
            get;
            set;
        }
        public ControlTemplate ApplicationEditorTemplate {
            get;
            set;
        }
        public ControlTemplate ApplicationMonitorTemplate {
            get;
            set;
        }
        public ControlTemplate DeviceEditorTemplate {
            get;
            set;
        }
        public ControlTemplate DeviceMonitorTemplate {
            get;
            set;
        }
        public ControlTemplate ConfigurationEditorTemplate {
            get;
            set;
        }
        public ControlTemplate ConfigurationMonitorTemplate {
            get;
            set;
        }
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) {

            // A null value or a value of another type yields a null nullable, which ?? turns into
            // InterfaceEditor. For example, a null source returns InterfaceEditorTemplate, not
            // null.
            var editorType =  value as EditorType?;
            switch(editorType ?? EditorType.InterfaceEditor) {
                case EditorType.InterfaceEditor: return this.InterfaceEditorTemplate;
                case EditorType.ApplicationEditor: return this.ApplicationEditorTemplate;
                case EditorType.ApplicationMonitor: return this.ApplicationMonitorTemplate;
                case EditorType.ConfigurationEditor: return this.ConfigurationEditorTemplate;
                case EditorType.ConfigurationMonitor: return this.ConfigurationMonitorTemplate;
                case EditorType.DeviceEditor: return this.DeviceEditorTemplate;
                case EditorType.DeviceMonitor: return this.DeviceMonitorTemplate;
                // Only an EditorType value outside the seven cases reaches here, and it gets null.
                default: return null;
            }
        }
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) {
            throw new NotImplementedException();
        }
    }
}
