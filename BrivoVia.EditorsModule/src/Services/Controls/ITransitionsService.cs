/*
 * Declares the observable list of transitions, created with an id and a function block, found by
 * id and deleted.
 */
using BrivoVia.EditorsModule.ViewModels.Controls;
using System;
using System.Collections.ObjectModel;

namespace BrivoVia.EditorsModule.Services.Controls
{
    public interface ITransitionsService
    {
        ObservableCollection<StateMachineTransitionVm> Transitions { get; set; }

        StateMachineTransitionVm CreateTransition(Guid id, Guid functionBlockId);
        StateMachineTransitionVm GetTransition(Guid id);
        void DeleteTransition(Guid elementId);
    }
}
