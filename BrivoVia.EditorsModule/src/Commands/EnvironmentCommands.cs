/*
 * Declares the environment editor's shared Prism composite commands and exposes them through a
 * MEF-exported proxy, so every importer reaches the same static instances that handlers register
 * their child commands on.
 */
using System.ComponentModel.Composition;

using Prism.Commands;

namespace BrivoVia.EditorsModule.Commands {
    public static class EnvironmentCommands {
        /// <summary>
        /// Each field is initialized once per process, when the class is first touched. Executing a
        /// field runs each child registered on it, and it can execute only while at least one child
        /// is registered and all registered children can execute.
        /// </summary>
        public static CompositeCommand SelectDevice = new CompositeCommand();
        public static CompositeCommand ClearSelection = new CompositeCommand();
        public static CompositeCommand SelectServices = new CompositeCommand();
        public static CompositeCommand OpenDevice = new CompositeCommand();
        public static CompositeCommand AddDevice = new CompositeCommand();
    }

    [Export]
    public class EnvironmentCommandsProxy {
        public virtual CompositeCommand SelectDevice {
            get {
                return EnvironmentCommands.SelectDevice;
            }
        }
        public virtual CompositeCommand ClearSelection {
            get {
                return EnvironmentCommands.ClearSelection;
            }
        }
        public virtual CompositeCommand OpenDevice {
            get {
                return EnvironmentCommands.OpenDevice;
            }
        }
        public virtual CompositeCommand SelectServices {
            get {
                return EnvironmentCommands.SelectServices;
            }
        }
        public virtual CompositeCommand AddDevice {
            get {
                return EnvironmentCommands.AddDevice;
            }
        }
    }
}
