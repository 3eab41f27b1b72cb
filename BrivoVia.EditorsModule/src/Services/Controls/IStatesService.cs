/*
 * Declares the observable list of states. States are created with an id, a function block and a
 * start-state flag, found by id or name, deleted, or found from a coordinate pair.
 */
using BrivoVia.EditorsModule.ViewModels.Controls;
using System;
using System.Collections.ObjectModel;

namespace BrivoVia.EditorsModule.Services.Controls
{
    public interface IStatesService
    {
        ObservableCollection<StateMachineStateVm> States { get; set; }

        StateMachineStateVm CreateState(Guid id, Guid functionBlockId, bool startState);
        StateMachineStateVm GetState(Guid id);
        StateMachineStateVm GetState(string name);
        void DeleteState(Guid elementId);
        StateMachineStateVm GetStateContaining(double left, double top);
    }
}
