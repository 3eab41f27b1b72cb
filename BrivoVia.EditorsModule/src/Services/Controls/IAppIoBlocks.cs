/*
 * Declares the observable list of IO blocks in an application block and adding a port for an
 * editor type.
 */
using System.Collections.ObjectModel;
using BrivoVia.Editors.Infrastructure.ABDefinition;
using BrivoVia.EditorsModule.ViewModels.Controls;
using BrivoVia.Infrastructure.Common;

namespace BrivoVia.EditorsModule.Services.Controls
{
    public interface IAppIoBlocks
    {
        ObservableCollection<ApplicationBlockElementVm<IoBlockViewModel>> IoBlocks { get; }

        void AddIoBlock(IOBlock port, EditorType editorType);
    }
}
