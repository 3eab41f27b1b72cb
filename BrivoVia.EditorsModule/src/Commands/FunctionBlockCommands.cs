/*
 * Declares the function block editor's shared Prism composite commands and publishes them through
 * a MEF-exported proxy. The commands cover adding interface items, states, transitions, actions,
 * algorithms and internal variables, plus reordering actions and transitions. Each proxy getter
 * returns the static field of the same name, so a child command registered on a field is reached
 * through any proxy instance. Executing a composite passes its parameter to every registered
 * child. The composite can execute only when at least one child is registered and every registered
 * child can execute.
 */
using System.ComponentModel.Composition;

using Prism.Commands;

namespace BrivoVia.EditorsModule.Commands {
    public static class FunctionBlockCommands {
        /// <summary>
        /// The six Add commands for events, data, plug and socket are independent composites, so a
        /// handler registered on AddInEvent is not run by AddOutEvent.
        /// </summary>
        public static CompositeCommand AddInEvent = new CompositeCommand();
        public static CompositeCommand AddInData = new CompositeCommand();
        public static CompositeCommand AddPlug = new CompositeCommand();
        public static CompositeCommand AddOutEvent = new CompositeCommand();
        public static CompositeCommand AddOutData = new CompositeCommand();
        public static CompositeCommand AddSocket = new CompositeCommand();
        public static CompositeCommand AddState = new CompositeCommand();
        public static CompositeCommand AddTransition = new CompositeCommand();
        /// <summary>
        /// The Disconnect commands are composites distinct from the Add ones above, so a handler
        /// that must react to both adding and disconnecting has to register on each.
        /// </summary>
        public static CompositeCommand DisconnectState = new CompositeCommand();
        public static CompositeCommand DisconnectTransition = new CompositeCommand();
        public static CompositeCommand AddAction = new CompositeCommand();
        public static CompositeCommand DeleteAction = new CompositeCommand();
        /// <summary>
        /// Up and Down are separate composites. A handler meant to reorder in both directions has
        /// to register a child on each, because no direction is passed by these commands
        /// themselves.
        /// </summary>
        public static CompositeCommand ActionUp = new CompositeCommand();
        public static CompositeCommand ActionDown = new CompositeCommand();
        public static CompositeCommand TransitionUp = new CompositeCommand();
        public static CompositeCommand TransitionDown = new CompositeCommand();

        /// <summary>
        /// The algorithm and internal variable commands come in add and delete pairs, each an
        /// independent composite with its own registered children.
        /// </summary>
        public static CompositeCommand AddAlgorithm = new CompositeCommand();
        public static CompositeCommand DeleteAlgorithm = new CompositeCommand();
        
        public static CompositeCommand AddInternalVariable = new CompositeCommand();
        public static CompositeCommand DeleteInternalVariable = new CompositeCommand();
    }

    /// <summary>
    /// Exported with MEF. The getters are virtual, so a derived proxy can override them to return
    /// other commands, while this class returns the static fields.
    /// </summary>
    [Export]
    public class FunctionBlockCommandsProxy {
        public virtual CompositeCommand AddInEvent {
            get {
                return FunctionBlockCommands.AddInEvent;
            }
        }
        public virtual CompositeCommand AddInData {
            get {
                return FunctionBlockCommands.AddInData;
            }
        }
        public virtual CompositeCommand AddPlug {
            get {
                return FunctionBlockCommands.AddPlug;
            }
        }
        public virtual CompositeCommand AddOutEvent {
            get {
                return FunctionBlockCommands.AddOutEvent;
            }
        }
        public virtual CompositeCommand AddOutData {
            get {
                return FunctionBlockCommands.AddOutData;
            }
        }
        public virtual CompositeCommand AddSocket {
            get {
                return FunctionBlockCommands.AddSocket;
            }
        }
        public virtual CompositeCommand AddState {
            get {
                return FunctionBlockCommands.AddState;
            }
        }
        public virtual CompositeCommand AddTransition {
            get {
                return FunctionBlockCommands.AddTransition;
            }
        }
        public virtual CompositeCommand DisconnectState {
            get {
                return FunctionBlockCommands.DisconnectState;
            }
        }
        public virtual CompositeCommand DisconnectTransition {
            get {
                return FunctionBlockCommands.DisconnectTransition;
            }
        }
        public virtual CompositeCommand AddAction {
            get {
                return FunctionBlockCommands.AddAction;
            }
        }
        public virtual CompositeCommand DeleteAction {
            get {
                return FunctionBlockCommands.DeleteAction;
            }
        }
        public virtual CompositeCommand ActionUp {
            get {
                return FunctionBlockCommands.ActionUp;
            }
        }
        public virtual CompositeCommand ActionDown {
            get {
                return FunctionBlockCommands.ActionDown;
            }
        }
        public virtual CompositeCommand TransitionUp {
            get {
                return FunctionBlockCommands.TransitionUp;
            }
        }
        public virtual CompositeCommand TransitionDown {
            get {
                return FunctionBlockCommands.TransitionDown;
            }
        }
        public virtual CompositeCommand AddAlgorithm {
            get {
                return FunctionBlockCommands.AddAlgorithm;
            }
        }
        public virtual CompositeCommand DeleteAlgorithm {
            get {
                return FunctionBlockCommands.DeleteAlgorithm;
            }
        }
        public virtual CompositeCommand AddInternalVariable {
            get {
                return FunctionBlockCommands.AddInternalVariable;
            }
        }
        public virtual CompositeCommand DeleteInternalVariable {
            get {
                return FunctionBlockCommands.DeleteInternalVariable;
            }
        }
    }
}
