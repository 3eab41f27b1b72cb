/*
 * Declares the device editor's shared Prism composite commands and exposes them through a
 * MEF-exported proxy whose virtual getters return the static instances. Because the commands are
 * static, a child registered through one proxy, or through the static class, is run by an execute
 * call made through any other. Registration and unregistration go through the composite command's
 * own methods, and nothing here registers handlers.
 */
using System.ComponentModel.Composition;

using Prism.Commands;

namespace BrivoVia.EditorsModule.Commands {
    /// <summary>
    /// Every field starts with no registered children, so its CanExecute reports false until some
    /// handler registers one.
    /// </summary>
    public static class DeviceCommands {
        public static CompositeCommand SelectElement = new CompositeCommand();
        public static CompositeCommand SelectService = new CompositeCommand();
        public static CompositeCommand ClearSelection = new CompositeCommand();
        public static CompositeCommand OpenAppConfiguration = new CompositeCommand();
        public static CompositeCommand ShowAppBar = new CompositeCommand();
        public static CompositeCommand AddApp = new CompositeCommand();
        public static CompositeCommand AddProvider = new CompositeCommand();
        public static CompositeCommand AddService = new CompositeCommand();
        public static CompositeCommand MouseMoveEvent = new CompositeCommand();
        public static CompositeCommand OpenDeviceServices = new CompositeCommand();
        public static CompositeCommand OpenAppOrServiceEditor = new CompositeCommand();
        public static CompositeCommand ShowDashboard = new CompositeCommand();
    }

    /// <summary>
    /// Exported with MEF so that consumers can import one proxy and bind to its properties instead
    /// of naming the static class. Every instance yields the same command objects.
    /// </summary>
    [Export]
    public class DeviceCommandsProxy {
        public virtual CompositeCommand SelectElement {
            get {
                return DeviceCommands.SelectElement;
            }
        }
        public virtual CompositeCommand SelectService {
            get {
                return DeviceCommands.SelectService;
            }
        }
        public virtual CompositeCommand ClearSelection {
            get {
                return DeviceCommands.ClearSelection;
            }
        }
        public virtual CompositeCommand OpenAppConfiguration {
            get {
                return DeviceCommands.OpenAppConfiguration;
            }
        }
        public virtual CompositeCommand ShowAppBar {
            get {
                return DeviceCommands.ShowAppBar;
            }
        }
        /// <summary>
        /// AddApp, AddProvider and AddService are separate composites, and executing one runs only
        /// the children registered on it.
        /// </summary>
        public virtual CompositeCommand AddApp {
            get {
                return DeviceCommands.AddApp;
            }
        }
        public virtual CompositeCommand AddProvider {
            get {
                return DeviceCommands.AddProvider;
            }
        }
        public virtual CompositeCommand AddService {
            get {
                return DeviceCommands.AddService;
            }
        }
        public virtual CompositeCommand MouseMoveEvent {
            get {
                return AppCommands.MouseMoveEvent;
            }
        }
        public virtual CompositeCommand OpenDeviceServices {
            get {
                return DeviceCommands.OpenDeviceServices;
            }
        }
        public virtual CompositeCommand OpenAppOrServiceEditor {
            get {
                return DeviceCommands.OpenAppOrServiceEditor;
            }
        }
        public virtual CompositeCommand ShowDashboard {
            get {
                return DeviceCommands.ShowDashboard;
            }
        }
    }
}
