/*
 * Holds undo and redo history for an application diagram as paired stacks, one pair each for
 * function blocks, IO blocks, connectors, endpoint collections and UndoRedoEventType values. The
 * class keeps no logic beyond creating the empty stacks and ClearRedo, and AppID is stored
 * alongside them as a Guid.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using BrivoVia.EditorsModule.ViewModels.Controls;
using BrivoVia.Infrastructure.Common;

namespace BrivoVia.EditorsModule.Services.Controls
{
    public class UndoRedoItems
    {
      


        public Stack<ApplicationBlockElementVm<InterfaceViewModel>> FunctionBlockUndoStack { get; set; }
        public Stack<ApplicationBlockElementVm<InterfaceViewModel>> FunctionBlockRedoStack { get; set; }


        /// <summary>
        /// Stacks of event types, kept in their own pair beside the element stacks.
        /// </summary>
        public Stack<UndoRedoEventType> UndoStackEvent { get; set; }
        public Stack<UndoRedoEventType> RedoStackEvent { get; set; }


        public Stack<ApplicationBlockElementVm<IoBlockViewModel>> IoBlockUndoStack { get; set; }
        public Stack<ApplicationBlockElementVm<IoBlockViewModel>> IoBlockRedoStack { get; set; }


        public Stack<ApplicationBlockConnectorVm> ConnectorsUndoStack { get; set; }
        public Stack<ApplicationBlockConnectorVm> ConnectorsRedoStack { get; set; }


        /// <summary>
        /// Each entry is an entire collection of endpoints rather than a single endpoint.
        /// </summary>
        public Stack<ObservableCollection<ApplicationBlockEndPointVm>> EndPointUndoStack { get; set; }
        public Stack<ObservableCollection<ApplicationBlockEndPointVm>> EndPointRedoStack { get; set; }

        public System.Guid AppID { get; set; }

        /// <summary>
        /// All ten stacks start empty and non-null; the setters are public, so a caller may still
        /// replace any of them.
        /// </summary>
        public UndoRedoItems()
        {
            FunctionBlockUndoStack = new Stack<ApplicationBlockElementVm<InterfaceViewModel>>();
            FunctionBlockRedoStack = new Stack<ApplicationBlockElementVm<InterfaceViewModel>>();

            UndoStackEvent = new Stack<UndoRedoEventType>();
            RedoStackEvent = new Stack<UndoRedoEventType>();

            IoBlockUndoStack = new Stack<ApplicationBlockElementVm<IoBlockViewModel>>();
            IoBlockRedoStack = new Stack<ApplicationBlockElementVm<IoBlockViewModel>>();

            ConnectorsUndoStack = new Stack<ApplicationBlockConnectorVm>();
            ConnectorsRedoStack = new Stack<ApplicationBlockConnectorVm>();

            EndPointUndoStack = new Stack<ObservableCollection<ApplicationBlockEndPointVm>>();
            EndPointRedoStack = new Stack<ObservableCollection<ApplicationBlockEndPointVm>>();
        }

        /// <summary>
        /// A new action makes the undone steps stale, so every redo stack is emptied.
        /// </summary>
        public void ClearRedo()
        {
            // Only redo stacks are cleared; every undo stack keeps its history.
            FunctionBlockRedoStack.Clear();
            RedoStackEvent.Clear();
            IoBlockRedoStack.Clear();
            ConnectorsRedoStack.Clear();
            EndPointRedoStack.Clear();
        }
    }
}
