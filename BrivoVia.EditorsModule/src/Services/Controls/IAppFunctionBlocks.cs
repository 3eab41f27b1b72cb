/*
 * Declares the function blocks placed in an application block and their target. Blocks are added
 * from definitions for an editor type. Element and entry names are looked up by id. A data value
 * is set on a named block's interface element, with its setting and source types.
 */
using System;
using System.Collections.ObjectModel;
using BrivoVia.Editors.Infrastructure.ABDefinition;
using BrivoVia.EditorsModule.ViewModels.Controls;
using BrivoVia.Infrastructure.Common;

namespace BrivoVia.EditorsModule.Services.Controls
{
    public interface IAppFunctionBlocks
    {
        ApplicationBlockTarget Target { get; set; }
        ObservableCollection<ApplicationBlockElementVm<InterfaceViewModel>> FunctionBlocks { get; set; }

        void AddFunctionBlock(FunctionBlock entry, EditorType editorType);
        string GetElementName(Guid fbId);
        string GetEntryName(Guid fbId, Guid entryId, InterfaceEntryType type);
        void SetFunctionBlockDataValue(string functionBlock, string interfaceElement, string value,
            SettingType type, ValueSourceType sourceType); 
    }
}
