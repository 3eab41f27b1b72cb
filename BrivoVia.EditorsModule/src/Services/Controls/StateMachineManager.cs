/*
 * Owns the view models of one state machine editor (states, transitions, connectors and anchors)
 * and tracks the current selection. It also serves as every element service those view models use.
 * Elements come from MEF export factories and receive this manager for their service parameters,
 * so lookups by id lead back to the collections held here. Deletion cascades: a transition deletes
 * its connector, the connector deletes its three anchors, and a deleted state disconnects its
 * anchors. Selection requests and start-state changes arrive through the event aggregator, are
 * filtered by FunctionBlockId or by state membership, and the selection is kept as an id-to-type
 * dictionary.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel.Composition;
using System.Linq;
using System.Windows;
using BrivoVia.EditorsModule.Events;
using BrivoVia.EditorsModule.ViewModels.Controls;
using BrivoVia.Infrastructure.Common;
using Prism.Events;

namespace BrivoVia.EditorsModule.Services.Controls
{
    /// <summary>
    /// NonShared, so each editor gets its own manager and its own element collections.
    /// </summary>
    [Export]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public class StateMachineManager : IStateMachineServices, IStatesService, ITransitionsService, IConnectorsService, IAnchorsService, ISelectionService
    {
        // 
        // Members
        //
        [Import]
        private ExportFactory<StateMachineConnectorVm> _connectorFactory;

        /// <summary>
        /// Like the connector factory above, this and the following factory fields are filled by
        /// MEF after the constructor returns, so the Create methods cannot be used from the
        /// constructor.
        /// </summary>
        [Import]
        private ExportFactory<StateMachineAnchorVm> _anchorFactory;

        [Import]
        private ExportFactory<StateMachineTransitionVm> _transitionFactory;

        [Import]
        private ExportFactory<StateMachineStateVm> _stateFactory;

        /// <summary>
        /// Maps each selected element id to its element type. An id can appear only once, which
        /// SelectionRequestHandler relies on.
        /// </summary>
        private readonly Dictionary<Guid, StateMachineElementType> _selection;
        private readonly IEventAggregator _eventAggregator;
        /// <summary>
        /// Selection requests with a different FunctionBlockId are ignored, so this must be set
        /// before selection works.
        /// </summary>
        public Guid FunctionBlockId { get; set; }

        [ImportingConstructor]
        public StateMachineManager(IEventAggregator eventAggregator)
        {
            _eventAggregator = eventAggregator;
            States = new ObservableCollection<StateMachineStateVm>();
            Transitions = new ObservableCollection<StateMachineTransitionVm>();
            Connectors = new ObservableCollection<StateMachineConnectorVm>();
            Anchors = new ObservableCollection<StateMachineAnchorVm>();

            _selection = new Dictionary<Guid, StateMachineElementType>();

            eventAggregator.GetEvent<StateMachineSelectionRequest>().Subscribe(SelectionRequestHandler);
            eventAggregator.GetEvent<UpdateStateMachineElement>().Subscribe(ElementChangedHandler);
        }

        /// <summary>
        /// Keeps a single start state when one is set through this event. When a state held here
        /// gets NewValue equal to bool.TrueString ("True"), StartState is cleared on every other
        /// state. Ids of states not in this manager fail the GetState check and are ignored.
        /// </summary>
        private void ElementChangedHandler(StateMachineElementInfo obj)
        {
            // Start state changed
            if (obj.EntryType == StateMachineElementType.State && obj.PropertyType == StateMachineElementPropertyType.SetStartState &&
                obj.NewValue == bool.TrueString && GetState(obj.EntryId) != null)
            {
                foreach (var state in States.Where(state => state.Id != obj.EntryId))
                    state.StartState = false;
            }
        }

        private void SelectionRequestHandler(StateMachineSelectionInfo obj)
        {
            if (obj.FunctionBlockId != FunctionBlockId) return;

            // A plain click replaces the selection; with Ctrl held, the element is added to it.
            if (obj.Selected == true)
            {
                if (obj.CtrlKey == false)
                {
                    // Reset all old selections
                    ResetSelection();
                }

                // Add new selection
                try
                {
                    // Dictionary.Add throws on an id already present. The exception is swallowed,
                    // so reselecting an element keeps its existing entry and still publishes the
                    // change.
                    _selection.Add(obj.Id, obj.Type);
                }
                catch (Exception)
                {
                }
            }
            else
            {
                // Remove selection
                _selection.Remove(obj.Id);
            }

            // The request is republished as a selection change in every case, including
            // deselecting an id that was not selected.
            _eventAggregator.GetEvent<StateMachineSelectionChanged>().Publish(obj);
        }
        /// <summary>
        /// Clears the Selected flag on selected states and transitions that still exist, then
        /// empties the dictionary. Entries of other element types are dropped without touching
        /// their view models.
        /// </summary>
        public void ResetSelection()
        {
            foreach (var element in _selection)
            {
                switch (element.Value)
                {
                    case StateMachineElementType.State:
                        var state = GetState(element.Key);
                        if (state != null)
                            state.Selected = false;

                        break;
                    case StateMachineElementType.Transition:
                        var transition = GetTransition(element.Key);
                        if (transition != null)
                            transition.Selected = false;

                        break;
                }
            }

            _selection.Clear();
        }

        /// <summary>
        /// Unregisters each state's entry-action commands before clearing all four collections. The
        /// selection dictionary is left as it is.
        /// </summary>
        public void Reset()
        {
            foreach (var state in States)
            {
                state.EntryActions.UnregisterCommands();
            }
            States.Clear();
            Transitions.Clear();
            Connectors.Clear();
            Anchors.Clear();
        }

        //
        // State elements
        //
        public ObservableCollection<StateMachineStateVm> States { get; set; }
        /// <summary>
        /// The new view model receives this manager for all four of its service parameters before
        /// it is added to States.
        /// </summary>
        public StateMachineStateVm CreateState(Guid id, Guid functionBlockId, bool startState)
        {
            var newStateVm = _stateFactory.CreateExport().Value;
            newStateVm.Initialize(id, functionBlockId, startState, this, this, this, this);
            States.Add(newStateVm);

            return newStateVm;
        }
        public StateMachineStateVm GetState(Guid id)
        {
            return States.FirstOrDefault(state => state.Id == id);
        }
        /// <summary>
        /// If several states share the name, the first one in collection order is returned.
        /// </summary>
        public StateMachineStateVm GetState(string name)
        {
            return States.FirstOrDefault(element => element.Name == name);
        }
        /// <summary>
        /// Hit test that returns the first state, in collection order, whose boundaries contain the
        /// point, or null.
        /// </summary>
        public StateMachineStateVm GetStateContaining(double left, double top)
        {
            return States.FirstOrDefault(element => element.GetBoundaries().Contains(new Point(left, top)));
        }
        /// <summary>
        /// Detaches the state's anchors and unregisters its entry-action commands before removing
        /// it, then drops it from the selection. An unknown id does nothing.
        /// </summary>
        public void DeleteState(Guid elementId)
        {
            var state = GetState(elementId);
            if (state == null)
                return;

            state.AnchorsManager.DisconnectAll();
            state.EntryActions.UnregisterCommands();

            States.Remove(state);
            _selection.Remove(state.Id);
        }

        //
        // Transition elements
        //
        public ObservableCollection<StateMachineTransitionVm> Transitions { get; set; }
        public StateMachineTransitionVm CreateTransition(Guid id, Guid functionBlockId)
        {
            var newTransitionVm = _transitionFactory.CreateExport().Value;
            newTransitionVm.Initialize(id, functionBlockId, this, this, this);
            Transitions.Add(newTransitionVm);

            return newTransitionVm;
        }
        public StateMachineTransitionVm GetTransition(Guid id)
        {
            return Transitions.FirstOrDefault(transition => transition.Id == id);
        }
        /// <summary>
        /// Deleting the connector first also deletes its start, transition and end anchors.
        /// </summary>
        public void DeleteTransition(Guid elementId)
        {
            var transition = GetTransition(elementId);
            if (transition == null)
                return;

            DeleteConnector(transition.ConnectorId);

            Transitions.Remove(transition);
            _selection.Remove(transition.Id);
        }

        //
        // Connector elements
        //
        public ObservableCollection<StateMachineConnectorVm> Connectors { get; set; }
        public StateMachineConnectorVm CreateConnector()
        {
            var newConnectorVm = _connectorFactory.CreateExport().Value;
            newConnectorVm.Initialize(this, this);
            Connectors.Add(newConnectorVm);

            return newConnectorVm;
        }
        public StateMachineConnectorVm GetConnector(Guid groupId)
        {
            return Connectors.FirstOrDefault(connector => connector.Id == groupId);
        }
        /// <summary>
        /// DeleteAnchor skips any of the three anchor ids it cannot find.
        /// </summary>
        public void DeleteConnector(Guid connectorId)
        {
            var connector = GetConnector(connectorId);
            if (connector == null)
                return;

            DeleteAnchor(connector.StartAnchorId);
            DeleteAnchor(connector.TransitionAnchorId);
            DeleteAnchor(connector.EndAnchorId);

            Connectors.Remove(connector);
        }
        
        //
        // Anchor elements
        //
        public ObservableCollection<StateMachineAnchorVm> Anchors { get; set; }
        /// <summary>
        /// FunctionBlockId is assigned before Initialize so it is already in place during
        /// initialisation.
        /// </summary>
        public StateMachineAnchorVm CreateAnchorElement(Guid functionBlockId)
        {
            var newAnchorVm = _anchorFactory.CreateExport().Value;
            newAnchorVm.FunctionBlockId = functionBlockId;
            newAnchorVm.Initialize(this, this, this);
            Anchors.Add(newAnchorVm);

            return newAnchorVm;
        }
        public StateMachineAnchorVm GetAnchor(Guid anchorId)
        {
            return Anchors.FirstOrDefault(anchor => anchor.Id == anchorId);
        }
        /// <summary>
        /// The anchor's HostId is set to a freshly generated id, which matches no existing host,
        /// before the anchor leaves the collection.
        /// </summary>
        public void DeleteAnchor(Guid anchorId)
        {
            var anchor = GetAnchor(anchorId);
            if (anchor == null)
                return;

            anchor.HostId = Guid.NewGuid();

            Anchors.Remove(anchor);
        }

        //
        // Misc operations
        //
        public bool IsStateSelected()
        {
            // ContainsValue scans every entry of the dictionary.
            return _selection.ContainsValue(StateMachineElementType.State);
        }
        public bool IsTransitionSelected()
        {
            return _selection.ContainsValue(StateMachineElementType.Transition);
        }

        /// <summary>
        /// Builds a new list of selected state ids on each call, so callers can change the
        /// selection while iterating the result.
        /// </summary>
        public List<Guid> GetSelectedStates()
        {
            return _selection.Where(element => element.Value == StateMachineElementType.State)
                .Select(element => element.Key).ToList();
        }
        public List<Guid> GetSelectedTransitions()
        {
            return _selection.Where(element => element.Value == StateMachineElementType.Transition)
                .Select(element => element.Key).ToList();
        }
    }
}
