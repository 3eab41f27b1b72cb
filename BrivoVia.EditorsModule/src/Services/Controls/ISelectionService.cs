/*
 * Declares queries for the selected states and transitions, and a reset of the selection.
 */
using System;
using System.Collections.Generic;

namespace BrivoVia.EditorsModule.Services.Controls
{
    public interface ISelectionService
    {
        bool IsStateSelected();
        bool IsTransitionSelected();
        void ResetSelection();
        List<Guid> GetSelectedStates();
        List<Guid> GetSelectedTransitions();
    }
}
