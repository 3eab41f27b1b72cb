/*
 * Declares an observable list of state machine anchors, with creation for a function block, lookup
 * and deletion by id.
 */
using BrivoVia.EditorsModule.ViewModels;
using BrivoVia.EditorsModule.ViewModels.Controls;
using System;
using System.Collections.ObjectModel;

namespace BrivoVia.EditorsModule.Services.Controls
{
    public interface IAnchorsService
    {
        ObservableCollection<StateMachineAnchorVm> Anchors { get; set; }

        StateMachineAnchorVm CreateAnchorElement(Guid functionBlockId);
        StateMachineAnchorVm GetAnchor(Guid anchorId);
        void DeleteAnchor(Guid anchorId);
    }
}
