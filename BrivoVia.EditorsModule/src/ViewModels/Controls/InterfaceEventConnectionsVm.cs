/*
 * Tracks, for one event of one function block, which interface data entries are tied to that
 * event, as rows of bindable connectors. InterfaceEventConnectionsVm holds a row of event
 * connectors and one connector per data entry. When an InterfaceEventConnectorVm is switched, it
 * publishes UpdateInterfaceConnection with the toggled state. InterfaceEventConnectionsVm is
 * subscribed to that event, applies the change to the matching data connector and recomputes the
 * AnyConnection and PassThrough flags. FunctionBlockId and EventId must be set before the create
 * methods run and before updates arrive, because both the new connectors and the filtering depend
 * on them.
 */
using BrivoVia.EditorsModule.Events;
using BrivoVia.EditorsModule.Interfaces;
using BrivoVia.Infrastructure.Common;
using Prism.Events;
using System;
using System.Collections.ObjectModel;
using System.ComponentModel.Composition;
using System.Linq;

namespace BrivoVia.EditorsModule.ViewModels.Controls
{
    [Export]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public class InterfaceEventConnectionsVm: Prism.Mvvm.BindableBase
    {
        #region Data
        private bool _anyConnection;
        #endregion

        #region Imports
        private IEventAggregator _eventAggregator;
        private IFunctionBlockService _functionBlockService;
        #endregion

        #region Properties
        public Guid EventId { get; set; }
        public Guid FunctionBlockId { get; set; }

        /// <summary>
        /// We can send event if there is any data connected.
        /// </summary>
        public bool AnyConnection
        {
            get
            {
                return _anyConnection;
            }
            set
            {
                SetProperty(ref _anyConnection, value);
            }
        }

        /// <summary>
        /// Collection of event connectors (inputs followed by one output)
        /// </summary>
        public ObservableCollection<InterfaceEventConnectorVm> EventConnections { get; set; }

        /// <summary>
        /// Collection of data connectors.
        /// </summary>
        public ObservableCollection<InterfaceEventConnectorVm> DataConnections { get; set; }
        #endregion

        #region Constructor
        [ImportingConstructor]
        public InterfaceEventConnectionsVm(IEventAggregator eventAggregator, IFunctionBlockService functionBlockService)
        {
            _eventAggregator = eventAggregator;
            _functionBlockService = functionBlockService;
            EventConnections = new ObservableCollection<InterfaceEventConnectorVm>();
            DataConnections = new ObservableCollection<InterfaceEventConnectorVm>();
            // Subscribe to events
            eventAggregator.GetEvent<UpdateInterfaceConnection>().Subscribe(ConnectionsChangedHandler);
        }
        #endregion

        #region Event handlers
        private void ConnectionsChangedHandler(ConnectionChangedPayload obj)
        {
            // Payloads for other blocks or events are ignored. The check uses the EventId
            // property, not the event passed to CreateDataConnections, so the two must agree for
            // updates to apply.
            if (obj.FunctionBlockId != FunctionBlockId || obj.EventId != EventId)
                return;

            // A payload whose DataId has no connector here still triggers a flag refresh, which
            // then changes nothing.
            var connector = DataConnections.FirstOrDefault(entry => entry.DataId == obj.DataId);
            if (connector != null)
            {
                connector.Connected = obj.Connected;
            }
            UpdateFlags();
        }
        #endregion

        #region Helper methods
        /// <summary>
        /// PassThrough is set by scanning from the last connector backwards: a connector passes
        /// through when it or any later one is connected. Example: Connected [false, true, false,
        /// false] gives PassThrough [true, true, false, false]. With none connected, every flag and
        /// AnyConnection are false.
        /// </summary>
        private void UpdateFlags()
        {
            AnyConnection = DataConnections.Any(entry => entry.Connected == true);
            bool flag = false;
            foreach (var connector in DataConnections.Reverse())
            {
                if (connector.Connected)
                    flag = true;
                connector.PassThrough = flag;
            }
        }
        #endregion

        #region Internal methods
        /// <summary>
        /// Builds startIndex placeholder connectors followed by one event connector. Example:
        /// startIndex 2 gives [Empty, Empty, EventConnection], while zero or a negative value gives
        /// only the event connector. These connectors get no block, event or data ids.
        /// </summary>
        internal void CreateEventConnections(int startIndex)
        {
            EventConnections.Clear();
            for (int i = 0; i < startIndex; i++)
            {
                EventConnections.Add(new InterfaceEventConnectorVm (_functionBlockService, _eventAggregator)
                    {
                        ConnectorType = EConnectorType.Empty
                    });
            }

            EventConnections.Add(new InterfaceEventConnectorVm(_functionBlockService, _eventAggregator)
            {
                ConnectorType = EConnectorType.EventConnection
            });
        }

        /// <summary>
        /// Rebuilds one data connector per entry of dataList, in list order. Each is marked
        /// connected when the event's ConnectedWith has that entry's Id as a key, and the flags are
        /// refreshed afterwards. An empty list leaves no connectors and AnyConnection false.
        /// </summary>
        internal void CreateDataConnections(InterfaceEventModel eventModel, ObservableCollection<InterfaceVariableModel> dataList, bool inConnection)
        {
            DataConnections.Clear();

            foreach (var item in dataList)
            {
                InterfaceEventConnectorVm connector = new InterfaceEventConnectorVm(_functionBlockService, _eventAggregator) 
                    { 
                        ConnectorType = EConnectorType.DataConnection,
                        FunctionBlockId = FunctionBlockId,
                        EventId = eventModel.Id,
                        DataId = item.Id,
                        InConnector = inConnection,
                        Connected = eventModel.ConnectedWith.ContainsKey(item.Id)
                    };
                DataConnections.Add(connector);
            }
            UpdateFlags();
        }
        #endregion
    }

    /// <summary>
    /// Connected is written by InterfaceEventConnectionsVm, both at creation and when a change
    /// event arrives; SwitchConnection itself only publishes the request.
    /// </summary>
    [Export]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public class InterfaceEventConnectorVm : Prism.Mvvm.BindableBase
    {
        #region Data
        private bool _connected;
        private bool _passThrough;
        #endregion

        #region Imports
        private IFunctionBlockService _functionBlockService;
        private IEventAggregator _eventAggregator;
        #endregion

        #region Properties
        public bool Connected
        {
            get
            {
                return _connected;
            }
            set
            {
                SetProperty(ref _connected, value);
            }
        }
        public bool PassThrough
        {
            get
            {
                return _passThrough;
            }
            set
            {
                SetProperty(ref _passThrough, value);
            }
        }
        public EConnectorType ConnectorType { get; set; }
        public bool InConnector { get; set;}
        public Guid EventId { get; set; }
        public Guid DataId { get; set; }
        public Guid FunctionBlockId { get; set; }
        #endregion

        #region Constructor
        public InterfaceEventConnectorVm(
            IFunctionBlockService functionBlockService, 
            IEventAggregator eventAggregator)
        {
            _functionBlockService = functionBlockService;
            _eventAggregator = eventAggregator;
        }
        #endregion

        #region Methods
        public void SwitchConnection()
        {
            #region Preconditions
            // Switching on a read-only function block is refused without publishing anything.
            if (_functionBlockService.IsReadOnly(FunctionBlockId))
                return;
            #endregion

            #region Actions
            // The requested state is the inverse of the current one. InConnector is passed through
            // as it was set at creation.
            ConnectionChangedPayload payload = new ConnectionChangedPayload()
            {
                FunctionBlockId = FunctionBlockId,
                EventId = EventId,
                DataId = DataId,
                InConnector = InConnector,
                Connected = !_connected
            };

            _eventAggregator.GetEvent<UpdateInterfaceConnection>().Publish(payload);
            #endregion
        }
        #endregion
    }
}
