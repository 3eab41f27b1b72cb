/*
 * Drives the display and editing of one function block's interface: its input and output events,
 * its input and output variables, its adapter plugs and sockets, and the grid of event-to-data
 * connections shown in the interface editor. Setup reads the block from the function block
 * service, and LoadFromModel builds child view models through MEF export factories while a loading
 * flag stops property setters from triggering renames. After that, the instance reacts to
 * aggregator events that add, delete, select or connect entries, filtering them by its Id or by
 * looking up the entry id in its own collections. Selection changes update the property grid and
 * publish a selection update event. DeInitialize releases the event and data child models and
 * unsubscribes the handlers.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel.Composition;
using System.Linq;
using System.Windows.Media;
using BrivoVia.EditorsModule.Events;
using BrivoVia.EditorsModule.Interfaces;
using BrivoVia.Editors.Infrastructure;
using BrivoVia.Editors.Infrastructure.FBDefinition;
using BrivoVia.Editors.Infrastructure.Interfaces;
using BrivoVia.Infrastructure.Common;
using BrivoVia.Infrastructure.Events.Editors;
using BrivoVia.Infrastructure.Events.ProjectExplorer;
using BrivoVia.Infrastructure.Interfaces;
using Prism.Commands;
using Prism.Events;
using Prism.Mvvm;

namespace BrivoVia.EditorsModule.ViewModels.Controls
{
    /// <summary>
    /// A non-shared export means each import or factory call creates a separate view model, so
    /// every block shown gets its own collections and its own event subscriptions.
    /// </summary>
    [Export]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public class InterfaceViewModel : BindableBase, IElementBase
    {
        #region Data

        /// <summary>
        /// True only while LoadFromModel or ChangeType runs. While it is set, the FunctionBlockType
        /// setter stores the value without renaming the project element, and UpdateInstanceName
        /// publishes nothing.
        /// </summary>
        private bool _loading;

        /// <summary>
        /// Each CreateExport call on these factories yields a new child view model, which is how
        /// LoadFromModel and AddInterfaceElementHandler get one model per interface entry.
        /// </summary>
        [Import] private ExportFactory<InterfaceAdapterModel> _adapterFactory;
        [Import] private ExportFactory<InterfaceEventModel> _eventFactory;
        [Import] private ExportFactory<InterfaceVariableModel> _variableFactory;
        [Import] private ExportFactory<InterfaceEventConnectionsVm> _connectionsFactory;

        /// <summary>
        /// Injected by MEF after construction, so these are not yet available inside the
        /// constructor; they are first used from Setup and the event handlers.
        /// </summary>
        [Import] private IFunctionBlockService _functionBlockService;
        [Import] private IProjectManagerService _projectManagerService;
        [Import] private IColorCodingService _colorCodingService;
        [Import] private IPropertyGrid _propertyGrid;
        [Import] private IComponentResolver _componenetResolver;
        /// <summary>
        /// Held so that UnsubscribeEvents can detach the same handlers that the constructor
        /// attached.
        /// </summary>
        private readonly IEventAggregator _eventAggregator;

        /// <summary>
        /// The instance id passed to Setup. Handlers compare incoming ids against it, and
        /// LoadFromModel copies it into every child's FunctionBlockId.
        /// </summary>
        public Guid Id { get; private set; }

        /// <summary>
        /// Assigned through the field in the constructor and through the property in Setup. It
        /// decides whether connection rows are built (interface editor only) and whether instance
        /// renames are published (application editor only).
        /// </summary>
        private EditorType _editorType;

        public EditorType EditorType
        {
            get => _editorType;
            set => SetProperty(ref _editorType, value);
        }

        private string _functionBlockType;

        public string FunctionBlockType
        {
            get => _functionBlockType;
            // Three paths: during loading the value is only stored; when ReadOnly the new value is
            // dropped; otherwise the project element is renamed first and the value is stored only
            // if that rename succeeds.
            set
            {
                if (_loading)
                {
                    SetProperty(ref _functionBlockType, value);
                    return;
                }

                if (ReadOnly)
                {
                    return;
                }

                // The current file of the block with this Id is the old name handed to the rename;
                // the error text from the project manager is not used here.
                var oldName = this._functionBlockService.GetFunctionBlockFile(Id);
                var errorMessage = string.Empty;
                if (!this._projectManagerService.RenameProjectElement(ProjectElementType.FunctionBlock, oldName, value, ref errorMessage))
                {
                    return;
                }

                SetProperty(ref _functionBlockType, value);
            }
        }

        private string _instanceName;

        public string InstanceName
        {
            get => _instanceName;
            // Stores the new name before calling UpdateInstanceName, so anything reading
            // InstanceName during that call sees the new value. The old value is captured first so
            // it can go into the rename event.
            set
            {
                // Returning early on an equal value means no rename event is published.
                // TriggerInstanceRename relies on this check by first setting the backing field to
                // the old name.
                if (_instanceName == value)
                {
                    return;
                }

                var oldname = _instanceName;
                SetProperty(ref _instanceName, value);
                UpdateInstanceName(value, oldname);
            }
        }


        private bool _noAdapters;

        /// <summary>
        /// Set to true when at least one socket or plug exists; each place that changes the adapter
        /// collections recomputes it with the same expression.
        /// </summary>
        public bool NoAdapters
        {
            get => _noAdapters;
            set => SetProperty(ref _noAdapters, value);
        }

        private bool _selected;

        public bool Selected
        {
            get => _selected;
            set => SetProperty(ref _selected, value);
        }

        private bool _isActive;

        public bool IsActive
        {
            get => _isActive;
            // The field is assigned directly, not through SetProperty. Setting it then publishes
            // the selection state and refreshes the property grid, and both steps read IsActive,
            // so the assignment has to come before them.
            set
            {
                _isActive = value;
                PublishSelectionInfo();
                ShowSelectionProperties();
            }
        }

        /// <summary>
        /// Taken from the function block service in Setup. It blocks type renames in the
        /// FunctionBlockType setter and blocks the delete and clear selection handlers, and
        /// OpendocumentHandler passes it on to the opened document.
        /// </summary>
        public bool ReadOnly { get; set; }

        private SolidColorBrush _color;

        public SolidColorBrush Color
        {
            get => _color;
            // Every assignment pushes the brush into all child background colors through
            // UpdateColors. Children created later through AddInterfaceElementHandler copy the
            // current Color themselves.
            set
            {
                SetProperty(ref _color, value);
                UpdateColors();
            }
        }

        /// <summary>
        /// The constructor creates these collections and they are never reassigned here. Handlers
        /// mutate them in place so bound views pick up the changes.
        /// </summary>
        public ObservableCollection<InterfaceEventModel> EventInModels { get; set; }
        public ObservableCollection<InterfaceEventModel> EventOutModels { get; set; }
        public ObservableCollection<InterfaceVariableModel> DataInModels { get; set; }
        public ObservableCollection<InterfaceVariableModel> DataOutModels { get; set; }
        public ObservableCollection<InterfaceAdapterModel> AdapterPlugs { get; set; }
        public ObservableCollection<InterfaceAdapterModel> AdapterSockets { get; set; }
        /// <summary>
        /// One connection row per event, each holding a data connector for every variable on the
        /// same side. The rows are built only in the interface editor and only when that side has
        /// at least one variable.
        /// </summary>
        public ObservableCollection<InterfaceEventConnectionsVm> EdInConnections { get; set; }
        public ObservableCollection<InterfaceEventConnectionsVm> EdOutConnections { get; set; }
        /// <summary>
        /// Both commands take an untyped parameter; the handlers check its runtime type and ignore
        /// anything that does not match.
        /// </summary>
        public DelegateCommand<object> MonitorRequestCommand { get; set; }

        public DelegateCommand<object> OpenDocument { get; set; }

        /// <summary>
        /// Called after every event or variable deletion so the document can react to the removed
        /// element.
        /// </summary>
        [Import] private IUpdateDocumentService UpdateDoucment { get; set; }

        #endregion
        #region Construction

        [ImportingConstructor]
        public InterfaceViewModel(IEventAggregator eventAggregator)
        {
            _eventAggregator = eventAggregator;

            // The collections must exist before Color is assigned below, because the Color setter
            // iterates all of them through UpdateColors.
            EventInModels = new ObservableCollection<InterfaceEventModel>();
            EventOutModels = new ObservableCollection<InterfaceEventModel>();
            DataInModels = new ObservableCollection<InterfaceVariableModel>();
            DataOutModels = new ObservableCollection<InterfaceVariableModel>();
            AdapterSockets = new ObservableCollection<InterfaceAdapterModel>();
            AdapterPlugs = new ObservableCollection<InterfaceAdapterModel>();
            EdInConnections = new ObservableCollection<InterfaceEventConnectionsVm>();
            EdOutConnections = new ObservableCollection<InterfaceEventConnectionsVm>();

            Color = Brushes.Purple;
            // Assigned through the field so no change notification is raised before the view model
            // is set up; Setup later sets the real editor type.
            _editorType = EditorType.InterfaceEditor;

            // Every instance subscribes to the same events. The handlers filter by Id or by lookup
            // in their own collections, so one published event can reach many blocks.
            eventAggregator.GetEvent<AddInterfaceElement>().Subscribe(AddInterfaceElementHandler);
            eventAggregator.GetEvent<DeleteInterfaceEntry>().Subscribe(DeleteIEHandler);
            eventAggregator.GetEvent<UpdateInterfaceConnection>().Subscribe(ConnectionChangedHandler);
            eventAggregator.GetEvent<InterfaceSelectionChanged>().Subscribe(SelectionChangedHandler);
            eventAggregator.GetEvent<FunctionBlockDeleteSelection>().Subscribe(DeleteSelectionHandler);
            eventAggregator.GetEvent<FunctionBlockClearSelection>().Subscribe(ClearSelectionHandler);
            MonitorRequestCommand = new DelegateCommand<object>(MonitorRequestHandler);
            OpenDocument = new DelegateCommand<object>(OpendocumentHandler);
        }

        #endregion

        #region Startup / Cleanup

        /// <summary>
        /// Only the event and variable models are deinitialized here; the adapters and connection
        /// rows are just dropped along with this view model.
        /// </summary>
        public void DeInitialize()
        {
            foreach (var model in EventInModels)
            {
                model.DeInitialize();

            }

            foreach (var model in EventOutModels)
            {
                model.DeInitialize();
            }

            foreach (var model in DataInModels)
            {
                model.DeInitialize();

            }

            foreach (var model in DataOutModels)
            {
                model.DeInitialize();
            }

            // Unsubscribing last stops the aggregator from delivering further add, delete, select
            // or connect events to this instance after it is torn down.
            UnsubscribeEvents();
        }

        private void UnsubscribeEvents()
        {
            _eventAggregator.GetEvent<AddInterfaceElement>().Unsubscribe(AddInterfaceElementHandler);
            _eventAggregator.GetEvent<DeleteInterfaceEntry>().Unsubscribe(DeleteIEHandler);
            _eventAggregator.GetEvent<UpdateInterfaceConnection>().Unsubscribe(ConnectionChangedHandler);
            _eventAggregator.GetEvent<InterfaceSelectionChanged>().Unsubscribe(SelectionChangedHandler);
            _eventAggregator.GetEvent<FunctionBlockDeleteSelection>().Unsubscribe(DeleteSelectionHandler);
            _eventAggregator.GetEvent<FunctionBlockClearSelection>().Unsubscribe(ClearSelectionHandler);
        }
        #endregion

        #region Event Handlers

        private void OpendocumentHandler(object obj)
        {
            // The function block's own interface editor has no other block document to open.
            if (EditorType == EditorType.InterfaceEditor)
            {
                // can't open
                return;
            }

            // The command parameter has to be another InterfaceViewModel, such as a block instance
            // shown in a larger editor; its type name is resolved to a project file.
            if (obj is InterfaceViewModel vm)
            {
                var path = this._componenetResolver.GetFileForType(vm.FunctionBlockType, ProjectElementType.FunctionBlock);

                // A type with no resolvable file opens nothing.
                if (string.IsNullOrEmpty(path))
                {
                    return;
                }

                // The opened document inherits this view model's ReadOnly flag, not the flag of
                // the block passed in.
                this._eventAggregator.GetEvent<DocumentOpen>().Publish(new DocumentInfo
                {
                    DocumentPath = path,
                    ReadOnly = ReadOnly,
                    DocumentType = ProjectElementType.FunctionBlock
                });
            }
        }

        #endregion

        #region Public Methods

        // Pass in nodel guid because this is what editor uses for inialisation
        // we need instance id to uniquely track the instances within the composite
        public void Setup(Guid modelId, Guid instanceId, EditorType type)
        {
            // An unknown model id leaves the view model untouched, so Id, ReadOnly and EditorType
            // keep their previous values.
            var model = this._functionBlockService.GetFunctionBlock(modelId);
            if (model == null)
            {
                return;
            }

            // The type name is the block file name without its folder or extension; for example, a
            // file Motor.fbt gives Motor.
            var fbType = System.IO.Path.GetFileNameWithoutExtension(this._functionBlockService.GetFunctionBlockFile(modelId));

            Id = instanceId;
            ReadOnly = this._functionBlockService.IsReadOnly(instanceId);
            // EditorType has to be set before LoadFromModel. Loading copies it into each child,
            // and the connection rows are only built when it is the interface editor.
            EditorType = type;
            LoadFromModel(model, fbType);

            // Set after loading so that UpdateColors reaches the freshly created children; the
            // colour is looked up with a project source and an empty key.
            Color = this._colorCodingService.GetFunctionBlockColor(FunctionBlockTypeSource.Project, string.Empty);
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Copies the current brush into all six child collections. Connection rows have no colour
        /// of their own here.
        /// </summary>
        private void UpdateColors()
        {
            foreach (var eventModel in EventInModels)
            {
                eventModel.BkgColor = Color;
            }

            foreach (var eventModel in EventOutModels)
            {
                eventModel.BkgColor = Color;
            }

            foreach (var dataModel in DataInModels)
            {
                dataModel.BkgColor = Color;
            }

            foreach (var dataModel in DataOutModels)
            {
                dataModel.BkgColor = Color;
            }

            foreach (var adapterModel in AdapterPlugs)
            {
                adapterModel.BkgColor = Color;
            }

            foreach (var adapterModel in AdapterSockets)
            {
                adapterModel.BkgColor = Color;
            }
        }

        /// <summary>
        /// Creates a fresh connection row from the factory. Its ids are set before the create
        /// calls, which build the event connector at position eventIndex and one data connector for
        /// each entry in dataNames on the chosen side.
        /// </summary>
        private InterfaceEventConnectionsVm CreateEventConnection(ObservableCollection<InterfaceVariableModel> dataNames, bool inConnection, int eventIndex, InterfaceEventModel eventRecord)
        {
            var eventConnections = this._connectionsFactory.CreateExport().Value;

            eventConnections.EventId = eventRecord.Id;
            eventConnections.FunctionBlockId = eventRecord.FunctionBlockId;
            eventConnections.CreateEventConnections(eventIndex);
            eventConnections.CreateDataConnections(eventRecord, dataNames, inConnection);

            return eventConnections;
        }

        private void LoadFromModel(FBType model, string fbType)
        {
            // Raising the flag first makes the FunctionBlockType assignment below a plain store
            // instead of a project rename, and it keeps InstanceName changes from being published.
            this._loading = true;

            // The name on the loaded model object is overwritten with the file-derived type name,
            // so the model and this view model agree.
            model.Name = fbType;

            FunctionBlockType = fbType;

            // Variables are loaded before events because LoadEvent receives the matching variable
            // collection to resolve each event's data links.
            DataInModels.Clear();
            foreach (var data in model.InterfaceList.InputVars)
            {
                var dataModel = this._variableFactory.CreateExport().Value;

                dataModel.EntryType = InterfaceEntryType.InputVariable;
                dataModel.FunctionBlockId = Id;
                dataModel.LoadData(data);
                dataModel.EditorType = EditorType;
                DataInModels.Add(dataModel);

            }

            DataOutModels.Clear();
            foreach (var data in model.InterfaceList.OutputVars)
            {
                var dataModel = this._variableFactory.CreateExport().Value;

                dataModel.EntryType = InterfaceEntryType.OutputVariable;
                dataModel.FunctionBlockId = Id;
                dataModel.LoadData(data);
                dataModel.EditorType = EditorType;
                DataOutModels.Add(dataModel);

            }

            // Input events are linked against DataInModels and output events against
            // DataOutModels; the same side rule holds for the connection rows.
            EventInModels.Clear();
            foreach (var eventModel in model.InterfaceList.EventInputs)
            {
                var eventItem = this._eventFactory.CreateExport().Value;
                eventItem.FunctionBlockId = Id;
                eventItem.EntryType = InterfaceEntryType.InEvent;
                eventItem.LoadEvent(eventModel, DataInModels);
                eventItem.EditorType = EditorType;
                EventInModels.Add(eventItem);
            }

            EventOutModels.Clear();
            foreach (var eventModel in model.InterfaceList.EventOutputs)
            {
                var eventItem = this._eventFactory.CreateExport().Value;
                eventItem.FunctionBlockId = Id;
                eventItem.EntryType = InterfaceEntryType.OutEvent;
                eventItem.LoadEvent(eventModel, DataOutModels);
                eventItem.EditorType = EditorType;
                EventOutModels.Add(eventItem);
            }

            AdapterPlugs.Clear();
            foreach (var adapterModel in model.InterfaceList.Plugs)
            {
                var adapterItem = this._adapterFactory.CreateExport().Value;
                adapterItem.FunctionBlockId = Id;
                adapterItem.EntryType = InterfaceEntryType.Plug;
                adapterItem.LoadAdapter(adapterModel);
                adapterItem.EditorType = EditorType;
                AdapterPlugs.Add(adapterItem);
            }

            AdapterSockets.Clear();
            foreach (var adapterModel in model.InterfaceList.Sockets)
            {
                var adapterItem = this._adapterFactory.CreateExport().Value;
                adapterItem.FunctionBlockId = Id;
                adapterItem.EntryType = InterfaceEntryType.Socket;
                adapterItem.LoadAdapter(adapterModel);
                adapterItem.EditorType = EditorType;
                AdapterSockets.Add(adapterItem);
            }

            // Recomputed once after both adapter lists are filled.
            NoAdapters = AdapterSockets.Count > 0 || AdapterPlugs.Count > 0;

            // The connection rows are rebuilt after all events and variables exist, since each row
            // needs the complete event list and variable list for its side.
            UpdateEdInConnections();
            UpdateEdOutConnections();

            // Cleared only on the normal path; an exception thrown while loading would leave the
            // flag set.
            this._loading = false;
        }

        /// <summary>
        /// Throws away every existing row and rebuilds one row per input event. With no input
        /// variables the list is left empty.
        /// </summary>
        private void UpdateEdInConnections()
        {
            if (EditorType != EditorType.InterfaceEditor)
            {
                return;
            }

            EdInConnections.Clear();

            if (DataInModels.Count == 0)
            {
                return;
            }

            // The single-element array holds a counter that the Select lambda reads. Select is
            // lazy, so each row is created while the foreach pulls it, with the index as it stands
            // at that moment; with three input events the rows get indexes 0, 1 and 2.
            var eventIndex = new int[1];

            var connections = EventInModels.Select(eventRecord =>
            {
                return CreateEventConnection(DataInModels, true, eventIndex[0], eventRecord);
            });

            foreach (var eventConnections in connections)
            {
                EdInConnections.Add(eventConnections);
                // The increment has to follow the Add. The next row is created only when the loop
                // asks for it, and it reads the updated counter then.
                eventIndex[0]++;
            }
        }

        /// <summary>
        /// The output-side twin of UpdateEdInConnections. It uses output events and output
        /// variables and builds rows with the out flag.
        /// </summary>
        private void UpdateEdOutConnections()
        {
            if (EditorType != EditorType.InterfaceEditor)
            {
                return;
            }

            EdOutConnections.Clear();

            if (DataOutModels.Count == 0)
            {
                return;
            }

            var eventIndex = new int[1];

            var connections = EventOutModels.Select(eventRecord =>
            {
                return CreateEventConnection(DataOutModels, false, eventIndex[0], eventRecord);
            });

            foreach (var eventConnections in connections)
            {
                EdOutConnections.Add(eventConnections);
                eventIndex[0]++;
            }
        }

        /// <summary>
        /// Events meant for another block are ignored by comparing the parent id with this
        /// instance's Id.
        /// </summary>
        private void AddInterfaceElementHandler(InterfaceElementInfo obj)
        {
            if (obj.ParentId != Id)
            {
                return;
            }

            switch (obj.EntryType)
            {
                    case   InterfaceEntryType.InEvent:
                    {
                        var eventItem = this._eventFactory.CreateExport().Value;
                        eventItem.FunctionBlockId = obj.ParentId;
                        eventItem.EntryType = obj.EntryType;
                        eventItem.Id = obj.EntryId;
                        eventItem.EventName = obj.NewValue;
                        eventItem.BkgColor = Color;
                        // The new row's index is the current event count, taken before the event
                        // is added. With two existing input events the new one gets index 2,
                        // matching its place at the end of the list.
                        if (DataInModels.Count > 0)
                        {
                            EdInConnections.Add(CreateEventConnection(DataInModels, true, EventInModels.Count, eventItem));
                        }
                        EventInModels.Add(eventItem);
                        break;
                    }
                    case   InterfaceEntryType.InputVariable:
                    {
                        var dataItem = this._variableFactory.CreateExport().Value;
                        dataItem.EntryType = obj.EntryType;
                        dataItem.FunctionBlockId = obj.ParentId;
                        dataItem.Id = obj.EntryId;
                        dataItem.DataName = obj.NewValue;
                        // New variables start as BOOL; the name comes from the event payload.
                        dataItem.DataType = AllDataTypes.BOOL;
                        dataItem.BkgColor = Color;
                        DataInModels.Add(dataItem);

                        // The first input variable creates the rows from scratch, because no rows
                        // exist while there are no input variables. Later variables only append an
                        // unconnected data connector to each existing row.
                        if (DataInModels.Count == 1)
                        {
                            UpdateEdInConnections();
                        }
                        else
                        {
                            foreach (var connection in EdInConnections)
                            {
                                connection.DataConnections.Add(new InterfaceEventConnectorVm(this._functionBlockService, this._eventAggregator)
                                {
                                    ConnectorType = EConnectorType.DataConnection,
                                    FunctionBlockId = Id,
                                    InConnector = true,
                                    EventId = connection.EventId,
                                    DataId = obj.EntryId,
                                    Connected = false
                                });
                            }
                        }
                        break;
                    }
                    case   InterfaceEntryType.OutEvent:
                    {
                        var eventItem = this._eventFactory.CreateExport().Value;
                        eventItem.FunctionBlockId = obj.ParentId;
                        eventItem.EntryType = obj.EntryType;
                        eventItem.Id = obj.EntryId;
                        eventItem.EventName = obj.NewValue;
                        eventItem.BkgColor = Color;
                        // Same rule as for input events: a row is added only when there are output
                        // variables to connect to, and its index is the event count before the
                        // add.
                        if (DataOutModels.Count > 0)
                        {
                            EdOutConnections.Add(CreateEventConnection(DataOutModels, false, EventOutModels.Count, eventItem));
                        }
                        EventOutModels.Add(eventItem);
                        break;
                    }
                    case   InterfaceEntryType.OutputVariable:
                    {
                        var dataItem = this._variableFactory.CreateExport().Value;
                        dataItem.EntryType = obj.EntryType;
                        dataItem.FunctionBlockId = obj.ParentId;
                        dataItem.Id = obj.EntryId;
                        dataItem.DataName = obj.NewValue;
                        dataItem.DataType = AllDataTypes.BOOL;
                        dataItem.BkgColor = Color;
                        DataOutModels.Add(dataItem);

                        // Same split as the input side: a full rebuild for the first output
                        // variable, otherwise an unconnected out connector is appended to each
                        // row.
                        if (DataOutModels.Count == 1)
                        {
                            UpdateEdOutConnections();
                        }
                        else
                        {
                            foreach (var connection in EdOutConnections)
                            {
                                connection.DataConnections.Add(new InterfaceEventConnectorVm(this._functionBlockService, this._eventAggregator)
                                {
                                    ConnectorType = EConnectorType.DataConnection,
                                    FunctionBlockId = Id,
                                    InConnector = false,
                                    EventId = connection.EventId,
                                    DataId = obj.EntryId,
                                    Connected = false
                                });
                            }
                        }
                        break;
                    }
                    // Adapters take no part in the connection rows; they are only added to their
                    // list, and NoAdapters is recomputed after the switch.
                    case   InterfaceEntryType.Socket:
                    {
                        var adapterItem = this._adapterFactory.CreateExport().Value;
                        adapterItem.FunctionBlockId = Id;
                        adapterItem.EntryType = InterfaceEntryType.Socket;
                        adapterItem.Id = obj.EntryId;
                        adapterItem.AdapterName = obj.NewValue;
                        adapterItem.BkgColor = Color;
                        AdapterSockets.Add(adapterItem);
                        break;
                    }
                    case   InterfaceEntryType.Plug:
                    {
                        var adapterItem = this._adapterFactory.CreateExport().Value;
                        adapterItem.FunctionBlockId = Id;
                        adapterItem.EntryType = InterfaceEntryType.Plug;
                        adapterItem.Id = obj.EntryId;
                        adapterItem.AdapterName = obj.NewValue;
                        adapterItem.BkgColor = Color;
                        AdapterPlugs.Add(adapterItem);
                        break;
                    }
            }

            NoAdapters = AdapterSockets.Count > 0 || AdapterPlugs.Count > 0;
        }

        /// <summary>
        /// The parent id is not checked. Another block's entry simply fails the lookup and is
        /// ignored.
        /// </summary>
        private void SelectionChangedHandler(SelectionInfo obj)
        {
            var element = GetElement(obj.Id, obj.EntryType);
            if (element == null)
            {
                return;
            }

            // The old state is read before any clearing. A click without Ctrl therefore clears
            // everything and then flips this element: an unselected one becomes the only
            // selection, and a selected one ends with nothing selected. With Ctrl the element is
            // toggled and the others keep their state.
            var status = element.Selected;

            if (!obj.CtrlKey)
            {
                foreach (var eventModel in EventInModels)
                {
                    eventModel.Selected = false;
                }

                foreach (var eventModel in EventOutModels)
                {
                    eventModel.Selected = false;
                }

                foreach (var dataModel in DataInModels)
                {
                    dataModel.Selected = false;
                }

                foreach (var dataModel in DataOutModels)
                {
                    dataModel.Selected = false;
                }

                foreach (var adapterModel in AdapterPlugs)
                {
                    adapterModel.Selected = false;
                }

                foreach (var adapterModel in AdapterSockets)
                {
                    adapterModel.Selected = false;
                }
            }

            element.Selected = !status;

            ShowSelectionProperties();
            PublishSelectionInfo();
        }

        /// <summary>
        /// Reports only from the active view model in the interface editor; in any other case
        /// nothing is published.
        /// </summary>
        private void PublishSelectionInfo()
        {
            if (!IsActive)
            {
                return;
            }

            if (EditorType != EditorType.InterfaceEditor)
            {
                return;
            }

            var fileName = this._functionBlockService.GetFunctionBlockFile(Id);
            var selection = GetSelectedItems();
            // Listeners get the block's file name and whether anything is selected, not the
            // selected items themselves.
            var info = new FunctionBlockSelectionUpdateInfo {FileName = fileName, HasSelection = selection.Count > 0 };
            this._eventAggregator.GetEvent<FunctionBlockSelectionUpdate>().Publish(info);
        }

        /// <summary>
        /// With nothing selected the grid shows this view model, and with one item it shows that
        /// item. With two or more the grid is left on whatever it showed before.
        /// </summary>
        private void ShowSelectionProperties()
        {
            var selection = GetSelectedItems();
            switch (selection.Count)
            {
                case 0:
                    this._propertyGrid.AttachToObject(this);
                    return;

                case 1:
                    this._propertyGrid.AttachToObject(selection[0]);
                    break;
            }
        }

        /// <summary>
        /// Looks up an entry by id only in the collection that matches its type; any other type
        /// gives null.
        /// </summary>
        private InterfaceElementVm GetElement(Guid id, InterfaceEntryType type)
        {
            switch (type)
            {
                case InterfaceEntryType.InEvent:
                    return EventInModels.FirstOrDefault(item => item.Id == id);
                case InterfaceEntryType.InputVariable:
                    return DataInModels.FirstOrDefault(item => item.Id == id);
                case InterfaceEntryType.OutEvent:
                    return EventOutModels.FirstOrDefault(item => item.Id == id);
                case InterfaceEntryType.OutputVariable:
                    return DataOutModels.FirstOrDefault(item => item.Id == id);
                case InterfaceEntryType.Socket:
                    return AdapterSockets.FirstOrDefault(item => item.Id == id);
                case InterfaceEntryType.Plug:
                    return AdapterPlugs.FirstOrDefault(item => item.Id == id);
            }

            return null;
        }

        /// <summary>
        /// Returns a new list in a fixed order: input events, output events, input variables,
        /// output variables, sockets, then plugs.
        /// </summary>
        private List<InterfaceElementVm> GetSelectedItems()
        {
            var items = new List<InterfaceElementVm>();
            items.AddRange(EventInModels.Where(item => item.Selected));
            items.AddRange(EventOutModels.Where(item => item.Selected));
            items.AddRange(DataInModels.Where(item => item.Selected));
            items.AddRange(DataOutModels.Where(item => item.Selected));
            items.AddRange(AdapterSockets.Where(item => item.Selected));
            items.AddRange(AdapterPlugs.Where(item => item.Selected));
            return items;
        }

        private void ConnectionChangedHandler(ConnectionChangedPayload obj)
        {
            // The payload's InConnector flag chooses both the event list and the variable side
            // that is searched.
            var list = obj.InConnector ? EventInModels : EventOutModels;

            foreach (var eventModel in list.Where(eventModel => eventModel.Id == obj.EventId))
            {
                if (obj.Connected)
                {
                    // A link is added only when the variable id resolves on the matching side; the
                    // stored name is the variable's current DataName.
                    var interfaceElement = GetElement(obj.DataId, obj.InConnector ? InterfaceEntryType.InputVariable : InterfaceEntryType.OutputVariable);

                    if (interfaceElement is InterfaceVariableModel dataModel)
                    {
                        eventModel.AddLinkTo(obj.DataId, dataModel.DataName);
                    }
                }
                else
                {
                    eventModel.RemoveLinkTo(obj.DataId);
                }
            }
        }

        /// <summary>
        /// There is no parent check. Each delete looks the entry id up in this instance's lists and
        /// does nothing if the id is not found. The selection state is republished afterwards
        /// because a selected entry may have gone.
        /// </summary>
        private void DeleteIEHandler(InterfaceElementInfo obj)
        {
            switch (obj.EntryType)
            {
                case InterfaceEntryType.InEvent:
                    DeleteEventModel(obj.EntryId, true);
                    break;
                case InterfaceEntryType.InputVariable:
                    DeleteDataModel(obj.EntryId, true);
                    break;
                case InterfaceEntryType.Socket:
                    DeleteAdapterModel(obj);
                    break;
                case InterfaceEntryType.OutEvent:
                    DeleteEventModel(obj.EntryId, false);
                    break;
                case InterfaceEntryType.OutputVariable:
                    DeleteDataModel(obj.EntryId, false);
                    break;
                case InterfaceEntryType.Plug:
                    DeleteAdapterModel(obj);
                    break;
            }
            PublishSelectionInfo();
        }

        /// <summary>
        /// Searches only the list that matches the entry type. An unknown id leaves the lists as
        /// they were, and the adapter flag is recomputed either way.
        /// </summary>
        private void DeleteAdapterModel(InterfaceElementInfo obj)
        {
            if (obj.EntryType == InterfaceEntryType.Socket)
            {
                var adapterModel = AdapterSockets.FirstOrDefault(socket => socket.Id == obj.EntryId);
                if (adapterModel != null)
                {
                    AdapterSockets.Remove(adapterModel);
                }
            }

            if (obj.EntryType == InterfaceEntryType.Plug)
            {
                var adapterModel = AdapterPlugs.FirstOrDefault(socket => socket.Id == obj.EntryId);
                if (adapterModel != null)
                {
                    AdapterPlugs.Remove(adapterModel);
                }
            }

            NoAdapters = AdapterSockets.Count > 0 || AdapterPlugs.Count > 0;
        }

        private void DeleteDataModel(Guid guid, bool pbInData)
        {
            var list = pbInData ? DataInModels : DataOutModels;

            // The break after each Remove is required. Without it the loop would go on enumerating
            // the collection it just changed, and ObservableCollection throws when modified during
            // enumeration.
            foreach (var model in list.Where(item => item.Id == guid))
            {
                if (pbInData)
                {
                    DataInModels.Remove(model);
                    // The deletion is reported with the variable's parent element and name so that
                    // other editors and the document can drop references to it.
                    UpdateDeletedEvent(model.ParentElement, model.DataName, ModifiedElementType.DataIn);
                    break;
                }

                DataOutModels.Remove(model);
                UpdateDeletedEvent(model.ParentElement, model.DataName, ModifiedElementType.DataOut);
                break;
            }

            var ioList = pbInData ? EventInModels : EventOutModels;

            // Every event on the same side drops any link to the deleted variable, even when the
            // variable id was not found in the list above.
            foreach (var eventModel in ioList)
            {
                eventModel.RemoveLinkTo(guid);
            }

            // The rows are rebuilt rather than trimmed. If the last variable on that side was
            // removed, the rebuild leaves the row list empty.
            if (pbInData)
            {
                UpdateEdInConnections();
            }
            else
            {
                UpdateEdOutConnections();
            }
        }

        private void DeleteEventModel(Guid guid, bool bInEvent)
        {
            var list = bInEvent ? EventInModels : EventOutModels;

            // Same remove-then-break pattern as DeleteDataModel, for the same reason.
            foreach (var model in list.Where(item => item.Id == guid))
            {
                if (bInEvent)
                {
                    EventInModels.Remove(model);
                    UpdateDeletedEvent(model.ParentElement, model.EventName, ModifiedElementType.EventIn);
                    break;
                }

                EventOutModels.Remove(model);
                UpdateDeletedEvent(model.ParentElement, model.EventName, ModifiedElementType.EventOut);
                break;
            }

            // Rebuilding renumbers the remaining rows from 0, so the indexes stay in step with the
            // event positions after a removal.
            if (bInEvent)
            {
                UpdateEdInConnections();
            }
            else
            {
                UpdateEdOutConnections();
            }
        }

        private void UpdateDeletedEvent(string parentName, string name, ModifiedElementType elementType)
        {
            // Every deletion goes out as a Delete with the internal-variable editor type; only the
            // element type tells event from data and input from output.
            var info = new ModifiedElementInfo {parentElementName = parentName, OldName = name, EventType = ModifiedEventType.Delete, EditorType = ModifiedEditorType.InternalVariable, ElementType = elementType};
            this._eventAggregator.GetEvent<ElementModified>().Publish(info);
            this.UpdateDoucment.UpdateAfterDeleteEvent(info);
        }

        /// <summary>
        /// Requires this block to be active, editable and named by the payload id. Each selected
        /// entry is then deleted by publishing the same delete event that DeleteIEHandler handles.
        /// </summary>
        private void DeleteSelectionHandler(Guid functionBlockId)
        {
            if (!IsActive)
            {
                return;
            }

            if (ReadOnly)
            {
                return;
            }

            if (Id != functionBlockId)
            {
                return;
            }

            // GetSelectedItems runs once and returns its own list. Delete handlers that remove
            // entries from the collections during the loop therefore do not disturb the items
            // being iterated.
            var reference = from item in GetSelectedItems()
                select new InterfaceElementInfo
                {
                    ParentId = functionBlockId, EntryType = item.EntryType, EntryId = item.Id
                };

            foreach (var info in reference)
            {
                this._eventAggregator.GetEvent<DeleteInterfaceEntry>().Publish(info);
            }
        }

        /// <summary>
        /// Unlike delete, clearing does not require IsActive. It still skips read-only blocks and
        /// blocks whose Id does not match.
        /// </summary>
        private void ClearSelectionHandler(Guid functionBlockId)
        {
            if (ReadOnly)
            {
                return;
            }

            if (Id != functionBlockId)
            {
                return;
            }

            foreach (var eventModel in EventInModels)
            {
                eventModel.Selected = false;
            }

            foreach (var eventModel in EventOutModels)
            {
                eventModel.Selected = false;
            }

            foreach (var dataModel in DataInModels)
            {
                dataModel.Selected = false;
            }

            foreach (var dataModel in DataOutModels)
            {
                dataModel.Selected = false;
            }

            foreach (var adapterModel in AdapterPlugs)
            {
                adapterModel.Selected = false;
            }

            foreach (var adapterModel in AdapterSockets)
            {
                adapterModel.Selected = false;
            }

            // Deselecting everything sends the property grid back to this view model, and
            // listeners are told that there is no selection.
            ShowSelectionProperties();
            PublishSelectionInfo();

        }

        /// <summary>
        /// Only the application editor reports instance renames. Listeners receive this block's Id
        /// and both names, which can be used to check or undo the rename.
        /// </summary>
        private void UpdateInstanceName(string newname, string oldname)
        {
            if (_loading)
            {
                return;
            }

            if (EditorType != EditorType.ApplicationEditor)
            {
                return;
            }

            this._eventAggregator.GetEvent<ApplicationEvent>().Publish(new ApplicationEventPayload
            {
                Type = ApplicationEventType.RenameFunctionBlock,
                FunctionBlockId = Id,
                FunctionBlockDesiredName =newname,
                FunctionBlockOldName = oldname
            });
        }

        /// <summary>
        /// Setting the backing field to the old name first makes the setter see a change and
        /// publish it. With old name FB1 and valid name FB1_2, a rename from FB1 to FB1_2 is
        /// published. If both names are equal, nothing is published.
        /// </summary>
        public void TriggerInstanceRename(string functionBlockOldName, string validName)
        {
            if (EditorType != EditorType.ApplicationEditor)
            {
                return;
            }

            _instanceName = functionBlockOldName;
            InstanceName = validName;
        }

        /// <summary>
        /// Changes the displayed type name without going through the project rename in the
        /// FunctionBlockType setter, even when ReadOnly is set.
        /// </summary>
        public void ChangeType(string newTypeName)
        {
            this._loading = true;

            FunctionBlockType = newTypeName;

            this._loading = false;
        }

        #endregion

        /// <summary>
        /// Any parameter that is not a MonitorRequestType is ignored, and any exception while
        /// building or publishing the request list is swallowed.
        /// </summary>
        public void MonitorRequestHandler(object obj)
        {
            try
            {
                if (!(obj is MonitorRequestType reqType))
                {
                    return;
                }

                var eventHandle = this._eventAggregator.GetEvent<InterfaceMonitorRequest>();

                eventHandle?.Publish(BuildMonitorRequestList(reqType));
            }
            catch (Exception)
            {
                // Ignored
            }
        }

        /// <summary>
        /// Collects monitor requests from input events, output events, input variables and output
        /// variables, in that order. Adapters are not included, and children that return null are
        /// left out.
        /// </summary>
        public List<InterfaceMonitorInfo> BuildMonitorRequestList(MonitorRequestType reqType)
        {
            var requests = EventInModels.Select(ev => ev.BuildMonitorRequest(reqType)).Where(el => el != null).ToList();

            requests.AddRange( EventOutModels.Select(ev => ev.BuildMonitorRequest(reqType)).Where(el => el != null));
            requests.AddRange(DataInModels.Select(data => data.BuildMonitorRequest(reqType)).Where(el => el != null));
            requests.AddRange(DataOutModels.Select(data => data.BuildMonitorRequest(reqType)).Where(el => el != null));

            return requests;

        }
    }
}
