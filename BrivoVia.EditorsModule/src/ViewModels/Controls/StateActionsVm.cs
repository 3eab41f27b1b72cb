/*
 * View model for a state's entry-action list. Add, delete, up and down are shared composite
 * commands, so every instance receives every execution and acts only when the command's state id
 * equals its own StateId. Each change edits Actions and then PublishUpdatedActions turns the rows,
 * in order, into ECActions and publishes them as the state's EntryActions through
 * UpdateStateMachineElement. LoadFromModel builds rows from the model without publishing, and
 * UnregisterCommands detaches this instance from the shared commands.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel.Composition;
using System.Linq;
using System.Windows.Input;
using BrivoVia.Editors.Infrastructure.FBDefinition;
using BrivoVia.EditorsModule.Commands;
using BrivoVia.EditorsModule.Events;
using BrivoVia.EditorsModule.Interfaces;
using BrivoVia.Infrastructure.Common;
using Prism.Commands;
using Prism.Events;

// ReSharper disable UnusedAutoPropertyAccessor.Global - autoproperty raised events

namespace BrivoVia.EditorsModule.ViewModels.Controls
{
    [Export]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public class StateActionsVm
    {
        /// <summary>
        /// Field and property imports are filled by MEF after the constructor returns, so the
        /// constructor cannot use them; only the handlers, which run later, do.
        /// </summary>
        [Import]
        private IEventAggregator _eventAggregator;
        

        public string DisplayName { get; set; }
        public Guid FunctionBlockId { get; set; }
        public Guid StateId { get; set; }
        public ObservableCollection<StateActionVm> Actions { get; set; }

        public ObservableCollection<string> OutEvents { get; set; }
        public ICommand AddActionCommand { get; set; }
        public ICommand DeleteActionCommand { get; set; }

        [Import]
        ExportFactory<StateActionVm>  StateActionFactory{ get; set; }

        private readonly FunctionBlockCommandsProxy _fbCommands;
        private readonly DelegateCommand<StateActionsVm> _addActionCommand;
        private readonly DelegateCommand<StateActionVm> _deleteActionCommand;
        private readonly DelegateCommand<StateActionVm> _actionUpCommand;
        private readonly DelegateCommand<StateActionVm> _actionDownCommand;

        [ImportingConstructor]
        public StateActionsVm(
            FunctionBlockCommandsProxy fbCommands
        )
        {
            DisplayName = "Entry Actions";
            Actions = new ObservableCollection<StateActionVm>();

            // These are shared composite commands, so every instance receives each execution. Each
            // handler ignores commands meant for other states; UnregisterCommands releases them.
            _fbCommands = fbCommands;
            _addActionCommand = new DelegateCommand<StateActionsVm>(AddActionHandler);
            _deleteActionCommand = new DelegateCommand<StateActionVm>(DeleteActionHandler);
            _actionUpCommand = new DelegateCommand<StateActionVm>(ActionUpHandler);
            _actionDownCommand = new DelegateCommand<StateActionVm>(ActionDownHandler);
            fbCommands.AddAction.RegisterCommand(_addActionCommand);
            fbCommands.DeleteAction.RegisterCommand(_deleteActionCommand);
            fbCommands.ActionUp.RegisterCommand(_actionUpCommand);
            fbCommands.ActionDown.RegisterCommand(_actionDownCommand);


        }

        /// <summary>
        /// Called when the state goes: its editor closes, it is deleted or the editor reloads.
        /// </summary>
        public void UnregisterCommands()
        {
            _fbCommands.AddAction.UnregisterCommand(_addActionCommand);
            _fbCommands.DeleteAction.UnregisterCommand(_deleteActionCommand);
            _fbCommands.ActionUp.UnregisterCommand(_actionUpCommand);
            _fbCommands.ActionDown.UnregisterCommand(_actionDownCommand);
        }

        private void ActionUpHandler(StateActionVm obj)
        {
            // The row's Parent must be set, since the state check reads obj.Parent.StateId.
            if (StateId != obj.Parent.StateId) return;
            var action = Actions.FirstOrDefault(entry => entry.Id == obj.Id);
            if (action == null) return;
            var currentIndex = Actions.IndexOf(action);
            // Example: a row at index 2 moves to index 1; at index 0 nothing moves and nothing is
            // published.
            if (currentIndex < 1) return; // first item
            var nextIndex = currentIndex - 1;
            Actions.Move(currentIndex, nextIndex);
            PublishUpdatedActions();
        }

        private void ActionDownHandler(StateActionVm obj)
        {
            if (StateId != obj.Parent.StateId) return;

            var action = Actions.FirstOrDefault(entry => entry.Id == obj.Id);
            if (action == null) return;

            var currentIndex = Actions.IndexOf(action);
            // Example: with three rows, index 2 is last and stays put, while index 0 moves to
            // index 1.
            if (currentIndex >= Actions.Count - 1) return; // last item

            var nextIndex = currentIndex + 1;
            Actions.Move(currentIndex, nextIndex);
            PublishUpdatedActions();

        }

        private void AddActionHandler(StateActionsVm obj)
        {
            // The command parameter is the target list itself, matched by StateId rather than by
            // reference.
            if (StateId != obj.StateId) return;
            
            // The new row starts with no algorithm or output, so it shows None and is published
            // with empty strings.
            var newAction = StateActionFactory.CreateExport().Value;
            newAction.Parent = this;
            Actions.Add(newAction);
            PublishUpdatedActions();
        }

        private void DeleteActionHandler(StateActionVm obj)
        {

            if (StateId != obj.Parent.StateId) return;
            
            var item = Actions.FirstOrDefault(entry => entry.Id == obj.Id);
            if (item != null)
            {
                Actions.Remove(item);
            }

            // Publishes even when no row matched, sending the current list again.
            PublishUpdatedActions();
        }


        public void PublishUpdatedActions()
        {
            // Example: a row with no algorithm and output CNF becomes an ECAction with an empty
            // Algorithm and Output CNF. The row getters return None for empty fields, which is why
            // None is mapped back to empty here.
            var newActions = Actions.Select(entry => new ECAction
            {
                Algorithm = entry.Algorithm == StateActionVm.NoneString ? string.Empty : entry.Algorithm,
                Output = entry.OutEvent == StateActionVm.NoneString ? string.Empty : entry.OutEvent
            }).ToList();

            var elementArgs = new StateMachineElementInfo
            {
                FunctionBlockId = FunctionBlockId,
                EntryId = StateId,
                EntryType = StateMachineElementType.State,
                PropertyType = StateMachineElementPropertyType.EntryActions,
                NewStateActions = newActions
            };

            // Every change sends the full ordered list, not just the row that changed.
            _eventAggregator.GetEvent<UpdateStateMachineElement>().Publish(elementArgs);

        }

        public void LoadFromModel(List<ECAction> ecAction)
        {
            // Appends without clearing Actions, so rows already present stay.
            foreach (var action in ecAction)
            {
                var newAction = StateActionFactory.CreateExport().Value;
                newAction.LoadFromModel(action);
                newAction.Parent = this;
                Actions.Add(newAction);
            }
        }
    }
}
