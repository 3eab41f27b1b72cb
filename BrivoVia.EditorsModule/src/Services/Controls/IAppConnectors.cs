/*
 * Declares the set of application-block connectors, an edit-mode flag, and the currently selected
 * IO blocks and function blocks.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using BrivoVia.Editors.Infrastructure.ABDefinition;
using BrivoVia.EditorsModule.ViewModels.Controls;
using Connector = BrivoVia.Editors.Infrastructure.ABDefinition.Connector;

namespace BrivoVia.EditorsModule.Services.Controls
{
    public interface IAppConnectors
    {
        bool EditMode { get; set; }
        ObservableCollection<ApplicationBlockConnectorVm> Connectors { get; set; }
        List<ApplicationBlockElementVm<IoBlockViewModel>> SelectedIoBlocks { get; }
        List<ApplicationBlockElementVm<InterfaceViewModel>> SelectedFunctionBlocks { get; }

        void AddConnector(Connector connection);
        /// <summary>
        /// Takes the moved block's id and how far it moved, as a vector, so the connectors attached
        /// to it can follow.
        /// </summary>
        void FunctionBlockMoved(Guid functionBlockId, Vector moveVector);
    }
}
