/*
 * Holds one state's outgoing transitions in order, as entries a view can reorder. Initialize must
 * run before AddTransition, RemoveTransition or UpdateAnchorNumbers, because those calls use the
 * services it stores. The Up and Down commands are registered on shared proxy commands, so every
 * instance receives each click and acts only when the entry's Parent has its own state id. A move
 * publishes an OutTransitions switch message, reorders the list and renumbers the start anchors 1,
 * 2, 3… in list order.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel.Composition;
using System.Globalization;
using System.Linq;
using BrivoVia.EditorsModule.Commands;
using BrivoVia.EditorsModule.Events;
using BrivoVia.EditorsModule.Services.Controls;
using Prism.Commands;
using Prism.Events;
using Prism.Mvvm;

namespace BrivoVia.EditorsModule.ViewModels.Controls
{
    [Export]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public class StateOutTransitionsVm
    {
        private Guid _functionBlockId;
        private Guid _stateId;
        /// <summary>
        /// These services stay null until Initialize stores them.
        /// </summary>
        private ITransitionsService _transitionsService;
        private IAnchorsService _anchorsService;
        private IConnectorsService _connectorsService;

        private readonly IEventAggregator _eventAggregator;

        public string DisplayName { get; set; }

        public ObservableCollection<OutTransitionVm> Transitions { get; set; }

        [ImportingConstructor]
        public StateOutTransitionsVm(IEventAggregator eventAggregator, FunctionBlockCommandsProxy fbCommands)
        {
            _eventAggregator = eventAggregator;

            DisplayName = "State Transitions";
            Transitions = new ObservableCollection<OutTransitionVm>();

            // A new command is registered for each instance; TransitionUpHandler and
            // TransitionDownHandler filter by state id.
            fbCommands.TransitionUp.RegisterCommand(new DelegateCommand<OutTransitionVm>(TransitionUpHandler));
            fbCommands.TransitionDown.RegisterCommand(new DelegateCommand<OutTransitionVm>(TransitionDownHandler));

            _eventAggregator.GetEvent<UpdateStateMachineElement>().Subscribe(UpdateStateMachineElementHandler);
        }

        public void Initialize(Guid functionBlockId, Guid stateId, ITransitionsService transitionsService, IAnchorsService anchorsService, IConnectorsService connectorsService)
        {
            _functionBlockId = functionBlockId;
            _transitionsService = transitionsService;
            _anchorsService = anchorsService;
            _connectorsService = connectorsService;
            _stateId = stateId;
        }

        /// <summary>
        /// Keeps entry names in step with transition renames; entries are matched by transition id
        /// alone.
        /// </summary>
        private void UpdateStateMachineElementHandler(StateMachineElementInfo obj)
        {
            if (obj.EntryType != Infrastructure.Common.StateMachineElementType.Transition)
                return;

            if (obj.PropertyType != Infrastructure.Common.StateMachineElementPropertyType.Name)
                return;

            var t = Transitions.FirstOrDefault(tr => tr.Id == obj.EntryId);
            if (t != null)
                t.Name = obj.NewValue;
        }

        /// <summary>
        /// Appends at the end and skips unknown ids; it does not renumber, because
        /// ConnectStateMachineElement sets the new anchor's number from the list count.
        /// </summary>
        public void AddTransition(Guid transitionId)
        {
            var transition = _transitionsService.GetTransition(transitionId);
            if (transition == null)
                return;

            Transitions.Add(new OutTransitionVm(this) { Id = transitionId, Name = transition.Name });
        }

        private void TransitionDownHandler(OutTransitionVm obj)
        {
            // Compares the clicked entry's owning state with this list's state, so other states'
            // lists ignore the command.
            if (_stateId != obj.Parent._stateId)
                return;

            var vm = Transitions.FirstOrDefault(entry => entry.Id == obj.Id);
            if (vm == null)
                return;


            var oldIndex = Transitions.IndexOf(vm);

            // The last entry cannot move down; for example, with three entries, index 1 moves to 2
            // and index 2 stays.
            if (oldIndex >= Transitions.Count - 1)
                return;

            var newIndex = oldIndex + 1;

            var id1 = vm.Id;
            var id2 = Transitions[newIndex].Id;

            // The swap message names the moved transition first and its new neighbour second, and
            // it is sent before the list is reordered.
            PublishTransitionSwitch(id1, id2);
            Transitions.Move(oldIndex, newIndex);

            UpdateAnchorNumbers();
        }

        private void TransitionUpHandler(OutTransitionVm obj)
        {
            if (_stateId != obj.Parent._stateId)
                return;

            var vm = Transitions.FirstOrDefault(entry => entry.Id == obj.Id);
            if (vm == null)
                return;


            var oldIndex = Transitions.IndexOf(vm);

            // The first entry cannot move up.
            if (oldIndex < 1)
                return;

            var newIndex = oldIndex - 1;

            var id1 = vm.Id;
            var id2 = Transitions[newIndex].Id;

            PublishTransitionSwitch(id1, id2);
            Transitions.Move(oldIndex, newIndex);
            

            UpdateAnchorNumbers();
        }

        public void PublishTransitionSwitch(Guid transition1, Guid transition2)
        {
            // EntryId is the state, not a transition; the swapped transition pair travels in
            // SwitchTransitions.
            var message = new StateMachineElementInfo
            {
                FunctionBlockId = _functionBlockId,
                EntryId = _stateId,
                EntryType = Infrastructure.Common.StateMachineElementType.State,
                PropertyType = Infrastructure.Common.StateMachineElementPropertyType.OutTransitions,
                SwitchTransitions = new System.Collections.Generic.KeyValuePair<Guid, Guid>(transition1, transition2)
            };

            _eventAggregator.GetEvent<UpdateStateMachineElement>().Publish(message);
        }

        /// <summary>
        /// Numbers only transitions whose connector and start anchor both resolve, so a skipped
        /// entry uses no number; for example, if the second of three has no connector, the others
        /// get "1" and "2".
        /// </summary>
        public void UpdateAnchorNumbers()
        {
            var number = 1;
            foreach (var transition in Transitions)
            {
                var t = _transitionsService.GetTransition(transition.Id);
                if (t == null)
                    continue;
                var connector = _connectorsService.GetConnector(t.ConnectorId);
                if (connector == null)
                    continue;
                var anchor = _anchorsService.GetAnchor(connector.StartAnchorId);
                if (anchor == null)
                    continue;
                anchor.Number = number.ToString(CultureInfo.InvariantCulture);
                number++;
            }
        }

        /// <summary>
        /// Renumbers even when the id was not in the list.
        /// </summary>
        public void RemoveTransition(Guid id)
        {
            var transition = Transitions.FirstOrDefault(entry => entry.Id == id);
            if (transition != null)
                Transitions.Remove(transition);

            UpdateAnchorNumbers();
        }
    }

    /// <summary>
    /// Parent lets the shared Up and Down commands find which state's list the clicked entry
    /// belongs to.
    /// </summary>
    public class OutTransitionVm
    {
        public readonly StateOutTransitionsVm Parent;
        public Guid Id { get; set; }

        public string Name { get; set; }

        public OutTransitionVm(StateOutTransitionsVm parent)
        {
            Parent = parent;
        }
    }

    
}
