/*
 * Supplies fixed sample content for the block interface view: plain getters return constant text
 * and the editor kind, and getter-only collections are built by initializers, so each instance
 * gets its own lists. The lists are unlinked, but their sizes match on purpose: four input events
 * get four input rows in EdInConnections, and two output events get two rows in EdOutConnections.
 * Each input row has two data connectors, one per entry in DataInModels; each output row has
 * three, one per entry in DataOutModels. The class implements no change notification, so only the
 * collections' own add and remove events reach the view.
 */
using System.Collections.ObjectModel;
using BrivoVia.EditorsModule.ViewModels.Controls;
using BrivoVia.Infrastructure.Common;

using System.Windows.Media;

namespace BrivoVia.EditorsModule.ViewModels.MockViewModels
{
    /// <summary>
    /// Design-time data for a block interface view; every collection is filled when the object is
    /// built, and the models get a null argument.
    /// </summary>
    public class MockInterfaceViewModel
    {
        /// <summary>
        /// Returns a new reference to the same literal on every read, so the header text never
        /// changes and any binding to it needs no update.
        /// </summary>
        public string InstanceName
        {
            get { return "Instance Name"; }
        }

        // EventInput or EventOutput
        public EditorType EditorType
        {
            // Fixed to the interface editor value, the same one MockInterfaceEventVm sets, so the
            // whole block and a single sample event are drawn for the same editor.
            get { return EditorType.InterfaceEditor; }
        }

        /// <summary>
        /// A constant type label shown with the instance name; no validation runs on it, so any
        /// text would be shown as it is.
        /// </summary>
        public string FunctionBlockType
        {
            get { return "BrivoVia"; }
        }
        /// <summary>
        /// False keeps the adapter socket and plug sections visible, so the sample adapters below
        /// are drawn.
        /// </summary>
        public bool NoAdapters { get { return false; } }


        /// <summary>
        /// The four input events against two output events give the two sides different heights,
        /// which tests the layout when they don't match.
        /// </summary>
        public ObservableCollection<InterfaceEventModel> EventInModels { get; } = new ObservableCollection<InterfaceEventModel>()
        {
            new InterfaceEventModel(null){EventName = "EV_1", EntryType = InterfaceEntryType.InEvent},
            new InterfaceEventModel(null){EventName = "EV_2", EntryType = InterfaceEntryType.InEvent},
            new InterfaceEventModel(null){EventName = "EV_3", EntryType = InterfaceEntryType.InEvent},
            new InterfaceEventModel(null){EventName = "EV_4", EntryType = InterfaceEntryType.InEvent}
        };
        /// <summary>
        /// Two output events against four inputs; the names EV_1 and EV_2 repeat those on the input
        /// side, so names here are not unique across the two lists and nothing relies on them as
        /// keys.
        /// </summary>
        public ObservableCollection<InterfaceEventModel> EventOutModels { get; } = new ObservableCollection<InterfaceEventModel>()
        {
            new InterfaceEventModel(null){EventName = "EV_1", EntryType = InterfaceEntryType.OutEvent},
            new InterfaceEventModel(null){EventName = "EV_2", EntryType = InterfaceEntryType.OutEvent},

        };
        /// <summary>
        /// Two data inputs, matching the two data connectors in each EdInConnections row; changing
        /// this count without changing the rows would leave the connectors and the inputs out of
        /// line.
        /// </summary>
        public ObservableCollection<InterfaceVariableModel> DataInModels { get; } = new ObservableCollection<InterfaceVariableModel>()
        {
            new InterfaceVariableModel(null){DataName = "IN_1", EntryType = InterfaceEntryType.InputVariable},
            new InterfaceVariableModel(null){DataName = "IN_2", EntryType = InterfaceEntryType.InputVariable},

        };
        /// <summary>
        /// Three data outputs, one more than the inputs, so the data sections also differ in
        /// height; each EdOutConnections row carries three data connectors to match.
        /// </summary>
        public ObservableCollection<InterfaceVariableModel> DataOutModels { get; } = new ObservableCollection<InterfaceVariableModel>()
        {
            new InterfaceVariableModel(null){DataName = "OUT_1", EntryType = InterfaceEntryType.OutputVariable},
            new InterfaceVariableModel(null){DataName = "OUT_2", EntryType = InterfaceEntryType.OutputVariable},
            new InterfaceVariableModel(null){DataName = "OUT_3", EntryType = InterfaceEntryType.OutputVariable}
        };

        /// <summary>
        /// Each entry is one row of event and data connectors. Rows add one more input event
        /// connector each time (none, then one, two, three) and mix connected and free data
        /// connectors, so every combination is drawn.
        /// </summary>
        public ObservableCollection<InterfaceEventConnectionsVm> EdInConnections { get; } = new ObservableCollection<InterfaceEventConnectionsVm>()
        {
            new InterfaceEventConnectionsVm(null, null){EventConnections = new ObservableCollection<InterfaceEventConnectorVm>(){ new InterfaceEventConnectorVm(null, null){  ConnectorType = EConnectorType.EventConnection} },
                                                    DataConnections = new ObservableCollection<InterfaceEventConnectorVm>(){ new InterfaceEventConnectorVm(null, null){Connected = true, ConnectorType = EConnectorType.DataConnection},
                                                                                                                            new InterfaceEventConnectorVm(null, null) {Connected = true, ConnectorType = EConnectorType.DataConnection} } },

            new InterfaceEventConnectionsVm(null, null){EventConnections = new ObservableCollection<InterfaceEventConnectorVm>(){ new InterfaceEventConnectorVm(null, null){  ConnectorType = EConnectorType.Empty},
                                                                                                                        new InterfaceEventConnectorVm(null, null){   ConnectorType = EConnectorType.EventConnection} },
                                                    DataConnections = new ObservableCollection<InterfaceEventConnectorVm>(){  new InterfaceEventConnectorVm(null, null){Connected = true, ConnectorType = EConnectorType.DataConnection},
                                                                                                                            new InterfaceEventConnectorVm(null, null){Connected = false, ConnectorType = EConnectorType.DataConnection} } },

            new InterfaceEventConnectionsVm(null, null){EventConnections = new ObservableCollection<InterfaceEventConnectorVm>(){ new InterfaceEventConnectorVm(null, null){  ConnectorType = EConnectorType.Empty},
                                                                                                                        new InterfaceEventConnectorVm(null, null){   ConnectorType = EConnectorType.Empty},
                                                    new InterfaceEventConnectorVm(null, null){   ConnectorType = EConnectorType.EventConnection}                                         },
                                                    DataConnections = new ObservableCollection<InterfaceEventConnectorVm>(){  new InterfaceEventConnectorVm(null, null){Connected = false, ConnectorType = EConnectorType.DataConnection},
                                                                                                                            new InterfaceEventConnectorVm(null, null){Connected = true, ConnectorType = EConnectorType.DataConnection} } },

            new InterfaceEventConnectionsVm(null, null){EventConnections = new ObservableCollection<InterfaceEventConnectorVm>(){new InterfaceEventConnectorVm(null, null){  ConnectorType = EConnectorType.Empty},
                                                                                                                        new InterfaceEventConnectorVm(null, null){    ConnectorType = EConnectorType.Empty},
                                                                                                                        new InterfaceEventConnectorVm(null, null){    ConnectorType = EConnectorType.Empty},
                                                    new InterfaceEventConnectorVm(null, null){    ConnectorType = EConnectorType.EventConnection}            },
                                                    DataConnections = new ObservableCollection<InterfaceEventConnectorVm>(){  new InterfaceEventConnectorVm(null, null){Connected = false, ConnectorType = EConnectorType.DataConnection},
                                                                                                                            new InterfaceEventConnectorVm(null, null){Connected = false, ConnectorType = EConnectorType.DataConnection} } },
        };
        /// <summary>
        /// Output side rows: the first has only an output event connector, the second adds an input
        /// one; each row has three data connectors with exactly one connected.
        /// </summary>
        public ObservableCollection<InterfaceEventConnectionsVm> EdOutConnections { get; } = new ObservableCollection<InterfaceEventConnectionsVm>()
        {
            new InterfaceEventConnectionsVm(null, null){EventConnections = new ObservableCollection<InterfaceEventConnectorVm>(){   new InterfaceEventConnectorVm(null, null){ConnectorType = EConnectorType.EventConnection} },
                                                    DataConnections = new ObservableCollection<InterfaceEventConnectorVm>() { new InterfaceEventConnectorVm(null, null){Connected = true, ConnectorType = EConnectorType.DataConnection},
                                                                                                                        new InterfaceEventConnectorVm(null, null){Connected = false, ConnectorType = EConnectorType.DataConnection },
                                                                                                                        new InterfaceEventConnectorVm(null, null){Connected = false, ConnectorType = EConnectorType.DataConnection }} },

            new InterfaceEventConnectionsVm(null, null){EventConnections = new ObservableCollection<InterfaceEventConnectorVm>(){   new InterfaceEventConnectorVm(null, null){ConnectorType = EConnectorType.Empty},
                                                                                                                    new InterfaceEventConnectorVm(null, null){    ConnectorType = EConnectorType.EventConnection} },
                                                    DataConnections = new ObservableCollection<InterfaceEventConnectorVm>() { new InterfaceEventConnectorVm(null, null){Connected = false, ConnectorType = EConnectorType.DataConnection},
                                                                                                                        new InterfaceEventConnectorVm(null, null){Connected = true, ConnectorType = EConnectorType.DataConnection },
                                                                                                                        new InterfaceEventConnectorVm(null, null){Connected = false, ConnectorType = EConnectorType.DataConnection }} },
        };
        /// <summary>
        /// Two socket entries. Socket is a kind that ApplicationBlockEndPointVm.SetupFor sends to
        /// its default branch, so such entries take no part in its source and target rules.
        /// </summary>
        public ObservableCollection<InterfaceAdapterModel> AdapterSockets { get; } = new ObservableCollection<InterfaceAdapterModel>()
        {
            new InterfaceAdapterModel(null){AdapterName = "Socket_1", EntryType = InterfaceEntryType.Socket},
            new InterfaceAdapterModel(null){AdapterName = "Socket_2", EntryType = InterfaceEntryType.Socket}
        };
        /// <summary>
        /// Two plug entries, the same count as the sockets, so the socket and plug sections are
        /// drawn at equal height.
        /// </summary>
        public ObservableCollection<InterfaceAdapterModel> AdapterPlugs { get; } = new ObservableCollection<InterfaceAdapterModel>()
        {
            new InterfaceAdapterModel(null){AdapterName = "Plug_1", EntryType = InterfaceEntryType.Plug},
            new InterfaceAdapterModel(null){AdapterName = "Plug_2", EntryType = InterfaceEntryType.Plug}
        };

        /// <summary>
        /// No initializer, so this starts as null until something sets it; since the class raises
        /// no property change events, a later set is not pushed to bindings that already read it.
        /// </summary>
        public SolidColorBrush Color { get; set; }
        /// <summary>
        /// Starts false, so the sample block is drawn unselected; like Color, setting it later
        /// raises no change event.
        /// </summary>
        public bool Selected{ get; set; }
    }
}
