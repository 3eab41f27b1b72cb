/*
 * Edits the state machine (ECC) of one function block by keeping a StateMachineManager's states,
 * transitions, connectors and anchors in step with the model and with user actions. LoadFromModel
 * clears the manager and rebuilds every element from a BasicFB's ECC. Toolbar commands and delete
 * requests change nothing directly: they publish AddStateMachineElement, StateMachineConnection or
 * StateMachineDelete messages, and the subscribed handlers below apply them to the manager. Add
 * and connect handlers first check the message's function block id. Selection changes refresh
 * command states, publish selection info and attach the property grid, but only while IsActive.
 * The class also serves pan and zoom, keeping ZoomFactor and the percentage ZoomEdit in step.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel.Composition;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using BrivoVia.EditorsModule.Commands;
using BrivoVia.EditorsModule.Events;
using BrivoVia.EditorsModule.Interfaces;
using BrivoVia.EditorsModule.Services;
using BrivoVia.EditorsModule.Services.Controls;
using BrivoVia.EditorsModule.Utils;
using BrivoVia.EditorsModule.Views.Controls;
using Prism.Commands;
using Prism.Events;
using Prism.Mvvm;
using BrivoVia.Editors.Infrastructure.Interfaces;
using BrivoVia.Editors.Infrastructure.FBDefinition;
using BrivoVia.Infrastructure.Common;

namespace BrivoVia.EditorsModule.ViewModels.Controls
{
    /// <summary>
    /// Exported as NonShared, so each MEF import gets a new instance.
    /// </summary>
    [Export(typeof(StateMachineViewModel))]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public class StateMachineViewModel : BindableBase, IPanAndZoom
    {
        #region Fields

        /// <summary>
        /// Stays Guid.Empty until LoadFromModel finds the function block; the add and connect
        /// handlers compare incoming FunctionBlockId values against it to ignore messages for other
        /// blocks.
        /// </summary>
        private Guid _functionBlockId;
        private readonly DelegateCommand _addStateCommand;
        private readonly DelegateCommand _addTransitionCommand;
        private readonly DelegateCommand _disconnectStateCommand;
        private readonly DelegateCommand _disconnectTransitionCommand;
        private bool _isActive;
        private readonly IEventAggregator _eventAggregator;

        /// <summary>
        /// MEF sets these field imports after the importing constructor has run, so the constructor
        /// must not use them.
        /// </summary>
        [Import] private StateMachineManager _manager;
        [Import] private IFunctionBlockService _functionBlockService;
        [Import] private ZoomService _zoomService;
        [Import] private IPropertyGrid _propertyGrid;

        private double _zoomFactor;
        private int _zoomEdit;
        #endregion

        #region Properties

        /// <summary>
        /// Setting it to true refreshes command states, selection info and the property grid;
        /// setting it to false triggers the same calls, but each returns at once when inactive.
        /// </summary>
        public bool IsActive
        {
            get => _isActive;
            set
            {
                _isActive = value;
                RequestToolbarUpdate();
                PublishSelectionInfo();
                ShowSelectionProperties();
            }
        }

        public bool ReadOnly { get; set; }

        public string Name { get; set; }

        /// <summary>
        /// These are the manager's own collections, so bindings see every change made through the
        /// manager, including the clear done by Reset.
        /// </summary>
        public ObservableCollection<StateMachineStateVm> States => _manager.States;
        public ObservableCollection<StateMachineTransitionVm> Transitions => _manager.Transitions;
        public ObservableCollection<StateMachineConnectorVm> Connectors => _manager.Connectors;
        public ObservableCollection<StateMachineAnchorVm> Anchors => _manager.Anchors;
        /// <summary>
        /// Position given to states and transitions created from the toolbar.
        /// </summary>
        public Point Center { get; set; }

        #endregion

        [ImportingConstructor]
        public StateMachineViewModel(IEventAggregator eventAggregator, FunctionBlockCommandsProxy functionBlockCommandProxy)
        {
            _eventAggregator = eventAggregator;
            _functionBlockId = Guid.Empty;

            // Each command is registered with a proxy command shared by every editor instance; the
            // Can… methods and handlers test IsActive, so only the active editor does the work.
            _addStateCommand = new DelegateCommand(AddStateHandler, CanAddState);
            functionBlockCommandProxy.AddState.RegisterCommand(_addStateCommand);
            _disconnectStateCommand = new DelegateCommand(DisconnectStateHandler, CanDisconnectState);
            functionBlockCommandProxy.DisconnectState.RegisterCommand(_disconnectStateCommand);
            _addTransitionCommand = new DelegateCommand(AddTransitionHandler, CanAddTransition);
            functionBlockCommandProxy.AddTransition.RegisterCommand(_addTransitionCommand);
            _disconnectTransitionCommand = new DelegateCommand(DisconnectTransitionHandler, CanDisconnectTransition);
            functionBlockCommandProxy.DisconnectTransition.RegisterCommand(_disconnectTransitionCommand);

            RegisterForEvents();

            // The ZoomFactor setter already sets ZoomEdit to 100, so the next line finds the value
            // unchanged and returns early.
            ZoomFactor = 1.0;
            ZoomEdit = 100;
            ZoomLevels = new List<int> { 25, 50, 100, 150, 200 };
        }

        /// <summary>
        /// Removes the four commands from FunctionBlockCommands, then lets each state's entry
        /// actions remove their own commands.
        /// </summary>
        public void UnregisterCommands()
        {
            FunctionBlockCommands.AddState.UnregisterCommand(_addStateCommand);
            FunctionBlockCommands.DisconnectState.UnregisterCommand(_disconnectStateCommand);
            FunctionBlockCommands.AddTransition.UnregisterCommand(_addTransitionCommand);
            FunctionBlockCommands.DisconnectTransition.UnregisterCommand(_disconnectTransitionCommand);
            foreach (var state in States)
            {
                state.EntryActions.UnregisterCommands();
            }
        }

        private void RegisterForEvents()
        {
            _eventAggregator.GetEvent<AddStateMachineElement>().Subscribe(AddStateMachineElement);
            _eventAggregator.GetEvent<StateMachineConnection>().Subscribe(ConnectStateMachineElement);
            _eventAggregator.GetEvent<StateMachineDelete>().Subscribe(DeleteStateMachineElement);
            _eventAggregator.GetEvent<StateMachineSelectionChanged>().Subscribe(SelectionChangedHandler);
            _eventAggregator.GetEvent<FunctionBlockDeleteSelection>().Subscribe(DeleteSelectionHandler);
        }

        #region Toolbar

        /// <summary>
        /// An inactive editor answers true, leaving the decision to the active one; its handler
        /// ignores the call anyway.
        /// </summary>
        private bool CanAddState()
        {
            if (!IsActive)
                return true;

            return !ReadOnly;
        }

        private bool CanAddTransition()
        {
            if (!IsActive)
                return true;

            return !ReadOnly;
        }

        /// <summary>
        /// Disconnecting also needs at least one selected state, and disconnecting a transition
        /// needs a selected transition.
        /// </summary>
        private bool CanDisconnectState()
        {
            if (!IsActive)
                return true;

            return !ReadOnly && _manager.IsStateSelected();
        }

        private bool CanDisconnectTransition()
        {
            if (!IsActive)
                return true;

            return !ReadOnly && _manager.IsTransitionSelected();
        }

        /// <summary>
        /// The service supplies the new element's info, and null means nothing is added; the state
        /// itself is created in AddStateMachineElement when the published message comes back with
        /// this block's id.
        /// </summary>
        protected void AddStateHandler()
        {
            if (!IsActive)
                return;

            var smei = _functionBlockService.GenerateNewStateMachineElement(StateMachineElementType.State, _functionBlockId);
            if (smei == null)
                return;
            smei.NewPosition = Center;
            _eventAggregator.GetEvent<AddStateMachineElement>().Publish(smei);
        }

        private void DisconnectStateHandler()
        {
            if (!IsActive)
                return;

            // Sends one Disconnect message per selected state, handled by
            // ConnectStateMachineElement; the Select runs lazily inside the foreach.
            var smcis = _manager.GetSelectedStates().Select(stateId => new StateMachineConnectInfo
            {
                FunctionBlockId = _functionBlockId,
                ConnectType = ConnectType.Disconnect,
                IdState = stateId
            });

            foreach (var smci in smcis)
                _eventAggregator.GetEvent<StateMachineConnection>().Publish(smci);
        }

        protected void AddTransitionHandler()
        {
            if (!IsActive)
                return;

            var smei = _functionBlockService.GenerateNewStateMachineElement(StateMachineElementType.Transition, _functionBlockId);
            if (smei == null)
                return;
            smei.NewPosition = Center;
            _eventAggregator.GetEvent<AddStateMachineElement>().Publish(smei);
        }

        private void DisconnectTransitionHandler()
        {
            if (!IsActive)
                return;

            // Sends one UnlinkTransition message per selected transition, so the transition stays
            // but loses its links to states.
            var smcis = _manager.GetSelectedTransitions().Select(transitionId => new StateMachineConnectInfo
            {
                FunctionBlockId = _functionBlockId,
                ConnectType = ConnectType.UnlinkTransition,
                IdTransition = transitionId
            });

            foreach (var smci in smcis)
                _eventAggregator.GetEvent<StateMachineConnection>().Publish(smci);
        }

        #endregion

        #region Load from model

        public void LoadFromModel(Guid functionBlockId)
        {
            // The manager is cleared before the lookup, so if the block is not found the editor is
            // empty while _functionBlockId, ReadOnly and the zoom registration keep their previous
            // values.
            _manager.Reset();

            var fbType = _functionBlockService.GetFunctionBlock(functionBlockId);

            if (fbType == null)
                return;

            _functionBlockId = functionBlockId;
            _manager.FunctionBlockId = functionBlockId;
            ReadOnly = _functionBlockService.IsReadOnly(functionBlockId);
            _zoomService.RegisterService(this, functionBlockId);

            // Only a block whose type is exactly BasicFB gets an ECC loaded; any other item leaves
            // the editor empty.
            if (fbType.Item == null || fbType.Item.GetType() != typeof(BasicFB))
                return;

            var smFb = fbType.Item as BasicFB;
            if (smFb == null)
                return;

            // The third CreateState argument is true only for the first ECState in document order.
            var firstState = true;
            foreach (var ecState in smFb.ECC.ECState)
            {
                var x = GetCoordiante(ecState.x);
                var y = GetCoordiante(ecState.y);

                _manager.CreateState(ecState.ID, _functionBlockId, firstState).LoadFromModel(ecState, new Vector(x, y));
                firstState = false;
            }

            // Transitions are loaded after all states, because each one looks up its source and
            // destination states by name.
            foreach (var transition in smFb.ECC.ECTransition)
            {
                var x = GetCoordiante(transition.x);
                var y = GetCoordiante(transition.y);

                var stateTransition = _manager.CreateTransition(transition.ID, _functionBlockId);
                stateTransition.LoadFromModel(transition, new Vector(x, y));

                // Each transition gets its own connector, which links three anchors: one on the
                // transition itself, a start anchor and an end anchor.
                var stateConnectorVm = _manager.CreateConnector();

                stateTransition.ConnectorId = stateConnectorVm.Id;
                stateConnectorVm.TransitionId = stateTransition.Id;
                stateConnectorVm.TransitionAnchorId = stateTransition.CreateAnchor(stateConnectorVm.Id);
                var sourceState = _manager.GetState(transition.Source);
                if (sourceState != null)
                {
                    // The source state's out-transition list receives transitions in ECTransition
                    // order.
                    sourceState.OutTransitions.AddTransition(stateTransition.Id);
                    stateConnectorVm.StartAnchorId = sourceState.CreateAnchor(AnchorTo.Transition, stateConnectorVm.Id, true);
                }
                else
                {
                    // When the source cannot be resolved, the connector starts at a free anchor on
                    // the transition itself; the end is handled the same way.
                    stateConnectorVm.StartAnchorId = stateTransition.CreateStartAnchor(stateConnectorVm.Id);
                }

                var destinationState = _manager.GetState(transition.Destination);

                stateConnectorVm.EndAnchorId = destinationState?.CreateAnchor(AnchorTo.StateFrom, stateConnectorVm.Id) ?? stateTransition.CreateEndAnchor(stateConnectorVm.Id);
            }
        }

        /// <summary>
        /// TryParse uses the current culture, and on failure it leaves 0, so a null or unparsable
        /// value gives 0; a parsed value is divided by 6, for example "600" gives 100.
        /// </summary>
        private static double GetCoordiante(string value)
        {
            double coordinate;
            if (double.TryParse(value, out coordinate))
            {
                coordinate = coordinate / 6;
            }
            return coordinate;
        }

        #endregion

        #region Selector/properties support

        private void RequestToolbarUpdate()
        {
            if (!IsActive)
                return;

            _addStateCommand.RaiseCanExecuteChanged();
            _addTransitionCommand.RaiseCanExecuteChanged();
            _disconnectStateCommand.RaiseCanExecuteChanged();
            _disconnectTransitionCommand.RaiseCanExecuteChanged();
        }

        private void ShowSelectionProperties()
        {
            if (!IsActive)
                return;

            var items = GetSelectedItems();
            // The grid shows an element only when exactly one is selected; with none or several it
            // is detached by passing null.
            _propertyGrid.AttachToObject(items.Count == 1 ? items[0] : null);
        }

        private void PublishSelectionInfo()
        {
            if (!IsActive)
                return;

            var fbname = _functionBlockService.GetFunctionBlockFile(_functionBlockId);
            var items = GetSelectedItems();
            var message = new FunctionBlockSelectionUpdateInfo { FileName = fbname, HasSelection = items.Count > 0 };
            _eventAggregator.GetEvent<FunctionBlockSelectionUpdate>().Publish(message);
        }

        /// <summary>
        /// Builds a new list each time, with selected states first and then selected transitions;
        /// connectors and anchors are never counted.
        /// </summary>
        private List<StateMachineElementVm> GetSelectedItems()
        {
            var items = new List<StateMachineElementVm>();
            items.AddRange(States.Where(item => item.Selected));
            items.AddRange(Transitions.Where(item => item.Selected));
            return items;
        }

        private void SelectionChangedHandler(StateMachineSelectionInfo obj)
        {
            RequestToolbarUpdate();
            PublishSelectionInfo();
            ShowSelectionProperties();
        }

        #endregion

        #region State machine events

        #region Add state machine element

        private void AddStateMachineElement(StateMachineElementInfo obj)
        {
            if (_functionBlockId != obj.FunctionBlockId)
                return;

            switch (obj.EntryType)
            {
                case StateMachineElementType.State:
                    {
                        var state = _manager.CreateState(obj.EntryId, _functionBlockId, false);
                        state.Name = obj.NewValue;
                        state.RelativePosition = new Vector(obj.NewPosition.X, obj.NewPosition.Y);
                    }
                    break;
                case StateMachineElementType.Transition:
                    {
                        // A new transition starts unconnected: its start and end anchors belong to
                        // the transition itself until a TransitionSource or TransitionDestination
                        // message hosts them on states. Its condition is initialized to "1".
                        var connector = _manager.CreateConnector();
                        var transition = _manager.CreateTransition(obj.EntryId, _functionBlockId);
                        transition.Name = obj.NewValue;
                        transition.Condition.Initialize(_functionBlockId, transition.Id, "1");
                        transition.RelativePosition = new Vector(obj.NewPosition.X, obj.NewPosition.Y);
                        transition.ConnectorId = connector.Id;
                        connector.TransitionAnchorId = transition.CreateAnchor(connector.Id);
                        connector.StartAnchorId = transition.CreateStartAnchor(connector.Id);
                        connector.EndAnchorId = transition.CreateEndAnchor(connector.Id);
                        connector.TransitionId = transition.Id;
                    }
                    break;
                // Unknown element types throw. Anchor is accepted but adds nothing here.
                default:
                    throw new ArgumentOutOfRangeException();
                case StateMachineElementType.Anchor:
                    break;
            }
        }

        #endregion

        #region Connect state machine element

        private void ConnectStateMachineElement(StateMachineConnectInfo obj)
        {
            if (_functionBlockId != obj.FunctionBlockId)
                return;

            // Both lookups are done up front; which of them may be null depends on the connect
            // type checked in each case below.
            var state = _manager.GetState(obj.IdState);
            var transition = _manager.GetTransition(obj.IdTransition);

            switch (obj.ConnectType)
            {
                case ConnectType.TransitionSource:
                    if (state == null || transition == null)
                        return;
                    // The transition is added before counting, so Count is its 1-based position
                    // and becomes the anchor number; for example, a state that already has two out
                    // transitions gives the new one "3".
                    state.OutTransitions.AddTransition(transition.Id);
                    ConnectTransition(state, transition, true, state.OutTransitions.Transitions.Count);
                    break;
                case ConnectType.TransitionDestination:
                    if (state == null || transition == null)
                        return;
                    // Passing 0 leaves the end anchor's Number unchanged.
                    ConnectTransition(state, transition, false, 0);
                    break;
                // Frees the connector's start and end anchors from their host states, and the
                // source state drops the transition from its out list (which renumbers the rest);
                // the transition and connector themselves remain.
                case ConnectType.UnlinkTransition:
                    {
                        if (transition == null)
                            return;
                        var connector = _manager.GetConnector(transition.ConnectorId);
                        if (connector == null)
                            return;
                        var anchorSource = _manager.GetAnchor(connector.StartAnchorId);
                        if (anchorSource != null && anchorSource.Connected)
                        {
                            var sourceState = _manager.GetState(anchorSource.HostId);
                            if (sourceState != null)
                                sourceState.OutTransitions.RemoveTransition(transition.Id);
                            anchorSource.NoHost();
                        }

                        var anchorDest = _manager.GetAnchor(connector.EndAnchorId);
                        if (anchorDest?.Connected == true)
                            anchorDest.NoHost();
                    }
                    break;
                case ConnectType.Disconnect:
                    {
                        if (state == null)
                            return;

                        // Clear empties the list directly, so unlike RemoveTransition it does not
                        // renumber start anchors.
                        state.AnchorsManager.DisconnectAll();
                        state.OutTransitions.Transitions.Clear();
                    }
                    break;
            }
        }

        /// <summary>
        /// source selects the connector's start anchor, otherwise its end anchor; number 0 means
        /// keep the anchor's current Number.
        /// </summary>
        private void ConnectTransition(StateMachineStateVm state, StateMachineTransitionVm transition, bool source, int number)
        {
            var connector = _manager.GetConnector(transition.ConnectorId);

            if (connector == null)
                return;

            var anchor = _manager.GetAnchor(source ? connector.StartAnchorId : connector.EndAnchorId);
            if (anchor == null)
                return;

            anchor.HostId = state.Id;
            anchor.Connected = true;
            if (number != 0)
                anchor.Number = number.ToString(CultureInfo.InvariantCulture);
            // Reassigns the state's current Left and Top as its RelativePosition after the anchor
            // is hosted.
            state.RelativePosition = new Vector(state.Left, state.Top);

        }
        #endregion

        #region Delete state machine element

        /// <summary>
        /// Deletes by id through the manager, so other entry types fall through the switch;
        /// afterwards the toolbar and selection info refresh, and both are no-ops when inactive.
        /// </summary>
        private void DeleteStateMachineElement(StateMachineElementInfo smei)
        {
            switch (smei.EntryType)
            {
                case StateMachineElementType.State:
                    _manager.DeleteState(smei.EntryId);
                    break;
                case StateMachineElementType.Transition:
                    _manager.DeleteTransition(smei.EntryId);
                    break;
            }

            RequestToolbarUpdate();
            PublishSelectionInfo();
        }

        private void DeleteSelectionHandler(Guid functionBlockId)
        {
            if (!IsActive)
                return;

            if (ReadOnly)
                return;

            if (_functionBlockId != functionBlockId)
                return;

            // GetSelectedItems returns a fresh list, so deletions made while the messages are
            // published do not change the sequence being enumerated.
            var messages = GetSelectedItems().Select(item => new StateMachineElementInfo
            {
                FunctionBlockId = functionBlockId,
                EntryType = item.Type,
                EntryId = item.Id
            });

            foreach (var message in messages)
            {
                _eventAggregator.GetEvent<StateMachineDelete>().Publish(message);
            }
        }
        #endregion

        #endregion

        #region Selector

        /// <summary>
        /// Clicking empty canvas clears the selection and refreshes everything that depends on it.
        /// </summary>
        public void ResetSelection(object source, MouseEventArgs args)
        {
            if (!IsActive)
                return;

            _manager.ResetSelection();
            RequestToolbarUpdate();
            PublishSelectionInfo();
            ShowSelectionProperties();
        }

        #endregion

        #region IPanAndZoom

        /// <summary>
        /// ZoomIn lowers the factor by 0.25 while it is at least 0.5, so from 1.0 it reaches at
        /// most 0.25; ZoomOut raises it by 0.25 while it is at most 1.75, up to 2.0.
        /// </summary>
        public double ZoomIn()
        {
            if (ZoomFactor >= 0.5)
                ZoomFactor -= 0.25;
            return ZoomFactor;
        }

        public double ZoomOut()
        {
            if (ZoomFactor <= 1.75)
                ZoomFactor += 0.25;
            return ZoomFactor;
        }

        /// <summary>
        /// Panning is refused when the pressed element lies within a state, connector, transition
        /// or anchor point view, so those elements keep their own mouse handling.
        /// </summary>
        public bool CanPan(DependencyObject dependencyObject)
        {
            if (dependencyObject.FindAnchestor<StateMachineStateView>() != null)
                return false;

            if (dependencyObject.FindAnchestor<StateMachineConnectorView>() != null)
                return false;

            if (dependencyObject.FindAnchestor<StateMachineTransitionView>() != null)
                return false;

            if (dependencyObject.FindAnchestor<StateMachineAnchorPointView>() != null)
                return false;

            return true;
        }

        public double ZoomFactor
        {
            get => _zoomFactor;
            set
            {
                SetProperty(ref _zoomFactor, value);
                // The factor is truncated to a whole percentage; ZoomEdit then writes ZoomFactor
                // back, and the recursion stops when ZoomEdit finds its value unchanged. For
                // example, setting ZoomEdit to 150 gives a factor of 1.5, which yields 150 again
                // and stops.
                ZoomEdit = (int)(_zoomFactor * 100);
            }
        }

        public int ZoomEdit
        {
            get => _zoomEdit;
            set
            {
                if (_zoomEdit == value)
                    return;
                SetProperty(ref _zoomEdit, value);
                ZoomFactor = _zoomEdit / 100.0;
            }
        }

        /// <summary>
        /// Preset percentages offered for ZoomEdit; the constructor sets them to 25 through 200.
        /// </summary>
        public List<int> ZoomLevels { get; set; }

        #endregion
    }
}
