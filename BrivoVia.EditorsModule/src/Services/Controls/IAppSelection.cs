/*
 * Declares selecting, toggling, deleting and clearing of elements and connectors, plus showing the
 * properties of the selection.
 */
using System;
using BrivoVia.EditorsModule.ViewModels.Controls;

namespace BrivoVia.EditorsModule.Services.Controls
{
    public interface IAppSelection
    {
        void SelectElement(Guid id);
        void SelectConnector(Guid id);
        void ChangeSelectionForElement(Guid id);
        void ChangeSelectionForConnector(Guid id);
        void DeleteSelection();
        void ClearSelection();
        bool HasSelection();
        void ShowSelectionProperties();
    }
}
