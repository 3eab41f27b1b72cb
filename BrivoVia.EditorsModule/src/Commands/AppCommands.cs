/*
 * Holds process-wide Prism composite commands for the app editor and hands them out through a
 * MEF-exported proxy, so bindings and imports reach the same objects as direct static access. A
 * handler joins a command by registering a child command on it. Executing the composite then runs
 * every registered child. The composite can execute only when at least one child is registered and
 * every registered child can execute.
 */
using System.ComponentModel.Composition;

using Prism.Commands;

namespace BrivoVia.EditorsModule.Commands {
    public static class AppCommands {
        /// <summary>
        /// Each field is created once, when the class is first used, and is shared by every proxy
        /// instance and every caller in the process.
        /// </summary>
        public static CompositeCommand SelectElement = new CompositeCommand();
        public static CompositeCommand SelectService = new CompositeCommand();
        public static CompositeCommand SelectEventBindings = new CompositeCommand();
        public static CompositeCommand ClearSelection = new CompositeCommand();
        public static CompositeCommand MouseMoveEvent = new CompositeCommand();
        public static CompositeCommand SequenceUp = new CompositeCommand();
        public static CompositeCommand SequenceDown = new CompositeCommand();
    }

    [Export]
    public class AppCommandsProxy {
        public virtual CompositeCommand SelectElement {
            get {
                return AppCommands.SelectElement;
            }
        }
        public virtual CompositeCommand SelectService {
            get {
                return AppCommands.SelectService;
            }
        }
        public virtual CompositeCommand SelectEventBindings {
            get {
                return AppCommands.SelectEventBindings;
            }
        }
        public virtual CompositeCommand ClearSelection {
            get {
                return AppCommands.ClearSelection;
            }
        }
        public virtual CompositeCommand MouseMoveEvent {
            get {
                return AppCommands.MouseMoveEvent;
            }
        }
        public virtual CompositeCommand SequenceUp {
            get {
                return AppCommands.SequenceUp;
            }
        }
        public virtual CompositeCommand SequenceDown {
            get {
                return AppCommands.SequenceDown;
            }
        }
    }
}
