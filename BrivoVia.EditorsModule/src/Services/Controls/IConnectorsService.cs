/*
 * Declares the observable list of state machine connectors, with creation, lookup and deletion by
 * Guid.
 */
using BrivoVia.EditorsModule.ViewModels.Controls;
using System;
using System.Collections.ObjectModel;

namespace BrivoVia.EditorsModule.Services.Controls
{
    public interface IConnectorsService
    {
        ObservableCollection<StateMachineConnectorVm> Connectors { get; set; }

        StateMachineConnectorVm CreateConnector();
        StateMachineConnectorVm GetConnector(Guid groupId);
        void DeleteConnector(Guid connectorId);
    }
}
