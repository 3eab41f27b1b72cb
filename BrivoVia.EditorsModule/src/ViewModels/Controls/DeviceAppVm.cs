/*
 * Manages one app inside a device editor. It holds the app's block and provider elements, their
 * binding points, the events bound to those points, the connectors between points and the block
 * init sequence. It loads all of these from an App model and writes them back to one. Binding
 * points are kept both in the _bindingPoints list and in a dictionary keyed by qualified name, and
 * connectors name their two ends by those keys; code that adds, removes or renames points updates
 * both stores. Most input arrives through Prism event aggregator subscriptions and composite
 * commands that every app instance receives, so handlers first compare the payload's app, device
 * or editor id with their own. A _loading flag stops dirty notifications and event-removal side
 * effects during loading and model-driven edits. Drawing a connector is a sequence:
 * EnterToolModeHandler starts or completes a connector, ToolEventHandler adds or moves path
 * points, and ExitToolModeHandler ends the path and clears _editedConnector.
 */
using DevExpress.Mvvm.Native;
using BrivoVia.EditorsModule.Commands;
using BrivoVia.EditorsModule.Events;
using BrivoVia.EditorsModule.Interfaces;
using BrivoVia.EditorsModule.Utils;
using BrivoVia.Editors.Infrastructure.Interfaces;
using BrivoVia.Editors.Infrastructure.Models.DeviceDefinition;
using BrivoVia.Infrastructure;
using BrivoVia.Infrastructure.Common;
using BrivoVia.Infrastructure.Events.Editors;
using BrivoVia.Infrastructure.Events.Toolbox;
using BrivoVia.Infrastructure.Interfaces;
using BrivoVia.Infrastructure.Types.Output;
using BrivoVia.Infrastructure.Types.Runtime;
using BrivoVia.Infrastructure.Utilities;
using NorvaRio.Interfaces;
using Newtonsoft.Json;
using Prism.Commands;
using Prism.Events;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.ComponentModel.Composition;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Data;
using System.Windows.Input;
using System.Xml.Serialization;
using Binding = BrivoVia.Editors.Infrastructure.Models.DeviceDefinition.Binding;

namespace BrivoVia.EditorsModule.ViewModels.Controls
{
    /// <summary>
    /// MEF exports this view model with a non-shared policy, so each import or CreateExport call
    /// yields a separate instance with its own Id, collections and subscriptions.
    /// </summary>
    [Export]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public class DeviceAppVm : DeviceDashboardElementVm, IDocumentPage, IDeviceBindingEndPoints
    {
        /// <summary>
        /// Backing field for IsActive. SelectedItem and the IsActive setter both write it, but only
        /// the setter publishes the toolbox event.
        /// </summary>
        bool _isActive;
        private string _appName;
        private AppTarget _target;
        private int _port1;
        private int _port2;
        private int _port3;
        private string _comment;
        private string _bounds;
        private string _grid;
        private bool _enabled;
        private bool _bootupEnabled;
        private bool _showbootupEnabled;
        private bool _showWindow;
        private bool _logToFile;
        private string _supportedSis;
        private double _viewWidth;
        private double _viewHeight;
        private bool _readOnly;
        private bool _isExpanded;
        private bool _isRunning;
        private Cursor _toolCursor;
        private EditorType _editorType;
        /// <summary>
        /// While true, NotifyAppChanged publishes nothing and EventsChanged returns at once.
        /// LoadFromModel, RenameElement, ModificationOfElement and the provider and block rename
        /// cases set it and clear it again.
        /// </summary>
        private bool _loading;
        /// <summary>
        /// Drag-selection state: UpdateDragSelectionRect fills the position and size fields, and
        /// ApplyDragSelectionRect reads them and collapses the canvas.
        /// </summary>
        private Visibility _dragCanvas;
        private double _dragBorderHeight;
        private double _dragBorderWidth;
        private double _DragelementLeft;
        private double _DragelementTop;
        /// <summary>
        /// Creates one connector view model per connector read by LoadFromModel and one per
        /// connector that EnterToolModeHandler starts.
        /// </summary>
        [Import] private ExportFactory<DeviceConnectorVm> _connectorFactory;
        /// <summary>
        /// Kept so UnsubscribeEvents can reach the same aggregator that the constructor subscribed
        /// on.
        /// </summary>
        private IEventAggregator _eventAggregator;

        /// <summary>
        /// Every binding point of every block and provider in this app, in the order the elements
        /// were added. The field is readonly, so the collection instance never changes, but its
        /// contents do.
        /// </summary>
        public readonly ObservableCollection<DeviceAppBindingPointVm> _bindingPoints;
        /// <summary>
        /// Maps a qualified point name such as "Pump1.Start" to its point. The first point
        /// registered under a name keeps the key, and later points with the same name stay only in
        /// the list.
        /// </summary>
        private readonly Dictionary<string, DeviceAppBindingPointVm> _bindingPointsDictionary;
        private ObservableCollection<DeviceAppBindingPointVm> _endPoints;
        private readonly ObservableCollection<DeviceConnectorVm> _connectors;
        /// <summary>
        /// The connector being drawn or edited. It is null outside tool mode, and several handlers
        /// branch on that.
        /// </summary>
        private DeviceConnectorVm _editedConnector;

        /// <summary>
        /// Endpoint list for IDeviceBindingEndPoints. It returns the binding point collection
        /// itself, so callers see every add and remove.
        /// </summary>
        public ObservableCollection<DeviceAppBindingPointVm> EndPoints
        {
            get { return _bindingPoints; }
            // The setter ignores assignment; the endpoint list is the fixed binding point
            // collection.
            set { }
        }

        /// <summary>
        /// Looks up a point by exact qualified name and returns null when no point is registered
        /// under it.
        /// </summary>
        public DeviceAppBindingPointVm GetEndPoint(string qName)
        {
            if (!_bindingPointsDictionary.TryGetValue(qName, out DeviceAppBindingPointVm ep))
            {
                return null;
            }

            return ep;
        }

        /// <summary>
        /// Hit-tests a location against the bounds of each registered point. Points left out of the
        /// dictionary cannot be found this way.
        /// </summary>
        public DeviceAppBindingPointVm GetEndPointAtLocation(Point point)
        {
            foreach (var kvp in _bindingPointsDictionary)
            {
                // Returns the first point whose bounds contain the location; dictionary order
                // decides between overlapping points.
                if (kvp.Value.Boundaries.Contains(point))
                {
                    return kvp.Value;
                }
            }

            return null;
        }

        public Point GetEndPointConnectionPoint(string qName)
        {
            if (!_bindingPointsDictionary.TryGetValue(qName, out DeviceAppBindingPointVm ep))
            {
                // An unknown name yields (0,0) rather than null, so callers cannot tell it from a
                // real point at the origin.
                return new Point();
            }

            // The middle of the point's bounds is used as its connection point.
            // ApplyDragSelectionRect also uses it to size a block's hit box.
            return ep.Boundaries.Center();
        }

        /// <summary>
        /// Edtor States
        /// </summary>
        public bool IsActive {
            get => _isActive;
            set
            {
                _isActive = value;
                // Each change publishes the active state to the toolbox and passes it on to the
                // service sub-view.
                EventAggregator.GetEvent<ToolBoxSelectionOnActiveEditor>().Publish(new Infrastructure.Events.Toolbox.EditorInfo()
                {
                    EditorName = ActiveEditorType.Device,
                    IsActive = _isActive
                });
                DeviceServiceProvidersVm.IsActive = value;
                if (_isActive)
                {
                    // On activation the property grid shows the current selection, or the app
                    // itself when nothing is selected.
                    ShowSelectionProperties();
                }
            }
        }

        /// <summary>
        /// Computed on every read through SelectedItem, which can also set _isActive as a side
        /// effect.
        /// </summary>
        public bool HasSelection
        {
            get { return SelectedItem(); }
        }

        /// <summary>
        /// Checks three kinds of selection in order: a selected block, a selection in the services
        /// sub-view, then a selected connector. A selected provider element does not count.
        /// </summary>
        private bool SelectedItem()
        {
            if (AppElements.Any(element => element.IsSelected && element.ElementType == AppElementType.AppBlock))
            {
                return true;
            }

            if (DeviceServiceProvidersVm.HasSelection)
            {
                // A selection in the service provider sub-view counts, and the editor is marked
                // active without publishing the usual toolbox event, so a following delete reaches
                // the sub-view.
                _isActive = true; // Service Provider Sub-View Deleting the element
                return true;
            }

            if (Connectors.Any(con => con.Selected))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Deletion order matters. Connectors that touch the removed blocks are marked by qualified
        /// name while the points are still in _bindingPoints. The elements, points, dictionary
        /// entries and init-sequence entries are then removed, the marked and already-selected
        /// connectors are deleted, and the services sub-view deletes its own selection last.
        /// </summary>
        public void DeleteSelection()
        {
            // In read-only mode only selected connectors with at least one non-app end may be
            // deleted. Blocks and services stay.
            if (ReadOnly)
            {
                // This check only decides whether DeleteConnectors runs. Once it runs,
                // DeleteConnectors removes every selected connector.
                var connectors =
                   Connectors.Any(con =>
                           (con.SourceBindingType != "app" || con.DestinationBindingType != "app") && con.Selected);
                if (connectors)
                {
                    DeleteConnectors();
                }

                return;
            }

            var selectedAppBlocks = AppElements.Where(element =>
             element.IsSelected && element.ElementType == AppElementType.AppBlock).ToList();
            if (selectedAppBlocks.Count > 0)
            {
                // The points of all selected blocks are gathered first, so a single pass can find
                // their connectors and then remove them.
                var points = new List<DeviceAppBindingPointVm>();
                var pointsid = new List<Guid>();
                foreach (var block in selectedAppBlocks)
                {
                    points.AddRange(block.InPoints);
                    points.AddRange(block.OutPoints);
                }

                foreach (DeviceAppBindingPointVm point in points)
                {
                    pointsid.Add(point.Id);
                }

                // Maps the gathered point ids back to qualified names, because connectors store
                // their ends by qualified name.
                var epToRemove = _bindingPoints.Where(ep => pointsid.Contains(ep.Id)).Select(ep => ep.PointQualifiedName).ToList();

                // Connectors touching the removed blocks are marked selected so that
                // DeleteConnectors below removes them as well.
                foreach (var con in Connectors.Where(con => epToRemove.Contains(con.Source) || epToRemove.Contains(con.Destination)))
                {
                    con.Selected = true;
                }
                // Blocks are removed from AppElements and from the init sequence by name, so names
                // must be unique among elements.
                AppElements.RemoveAll(entry => entry.IsSelected && entry.ElementType == AppElementType.AppBlock);
                // Points are removed by reference from the list and by name from the dictionary,
                // so both stores drop them.
                _bindingPoints.RemoveAll(entry => points.Contains(entry));
                foreach (var bp in points)
                {
                    _bindingPointsDictionary.Remove(bp.PointQualifiedName);
                }
                foreach (var block in selectedAppBlocks)
                {
                    InitSequence.RemoveAll(entry => entry.Name == block.Name);
                }

                // The init sequence is updated once after all selected blocks are gone, the same
                // as after the add and move operations.
                InitSequence.Update();
            }

            // Runs even when no block was selected, so connectors selected on their own are
            // deleted too.
            DeleteConnectors();

            DeviceServiceProvidersVm.DeleteSelection();
        }

        /// <summary>
        /// Removes selected connectors, then recomputes the Connected and HasEvent flags of every
        /// point from the remaining connectors, and finally drops events that no point names.
        /// </summary>
        private void DeleteConnectors()
        {
            // The query is lazy and is evaluated by the foreach before RemoveAll runs, so each
            // selected connector is deinitialized before it leaves the collection.
            var selectedConnectors = Connectors.Where(entry => entry.Selected);
            foreach (DeviceConnectorVm dagConnector in selectedConnectors)
            {
                dagConnector.DeInitialize();
            }

            Connectors.RemoveAll(entry => entry.Selected);

            // Collects both ends of each remaining connector. A point that appears here keeps its
            // event; any other point is reset below.
            var epToKeep = new List<string>();
            foreach (DeviceConnectorVm dagConnector in Connectors)
            {
                epToKeep.Add(dagConnector.Source);
                epToKeep.Add(dagConnector.Destination);
            }

            foreach (DeviceAppBindingPointVm ep in _bindingPoints)
            {
                // An endpoint counts as connected and bound only while some remaining connector
                // still references it. Any other endpoint loses its binding.
                ep.Connected = ep.HasEvent = epToKeep.Contains(ep.PointQualifiedName);
                if (!ep.HasEvent)
                {
                    ep.ResetBinding();
                }
            }

            // Events no longer named by any binding point are dropped after connectors are cleaned
            // up.
            DeleteUnUsedEvents();
        }

        /// <summary>
        /// Device Model Information
        /// </summary>
        [ReadOnly(false), Description("App name"), Category("Definition"), DisplayName("App Name")]
        public string AppName
        {
            get { return _appName; }
            set
            {
                SetProperty(ref _appName, value);
                // Each definition property below marks the editor dirty through NotifyAppChanged,
                // which does nothing while _loading is set.
                NotifyAppChanged(DeviceChangeType.AppDefinition);
            }
        }
        public EidtorTarget EditorTarget => EidtorTarget.App;

        /// <summary>
        /// Set only by OnBootOption, and true only for the plcnext platform.
        /// </summary>
        public bool PlcNextReadOnly { get; set; }

        [ReadOnly(false), Description("App target runtime type"), Category("Definition"), DisplayName("App Target")]
        public AppTarget Target
        {
            get { return _target; }
            set
            {
                SetProperty(ref _target, value);
                NotifyAppChanged(DeviceChangeType.AppDefinition);
            }
        }

        [ReadOnly(false), Description("Default port used to connect to this app"), Category("Definition"), DisplayName("Default port")]
        public int Port1
        {
            get { return _port1; }
            set
            {
                SetProperty(ref _port1, value);
                NotifyAppChanged(DeviceChangeType.AppDefinition);

                // Port2 and Port3 always follow Port1. For example, Port1 = 61499 gives 61500 and
                // 61501. Setting them directly is overwritten on the next Port1 change.
                Port2 = Port1 + 1;
                Port3 = Port1 + 2;
            }
        }

        /// <summary>
        /// Derived from Port1 and not written by SaveToModel, which stores only Port1 as
        /// ManagementPort.
        /// </summary>
        public int Port2
        {
            get { return _port2; }
            set { SetProperty(ref _port2, value); }
        }

        public int Port3
        {
            get { return _port3; }
            set { SetProperty(ref _port3, value); }
        }

        [ReadOnly(false), Description("App Description"), Category("Definition"), DisplayName("Short application decription")]
        public string Comment
        {
            get { return _comment; }
            set
            {
                SetProperty(ref _comment, value);
                NotifyAppChanged(DeviceChangeType.AppDefinition);
            }
        }

        [ReadOnly(false), Description("Runtime window position and size"), Category("Definition"), DisplayName("Runtime Bounds")]
        public string Bounds
        {
            get { return _bounds; }
            set
            {
                SetProperty(ref _bounds, value);
                NotifyAppChanged(DeviceChangeType.AppDefinition);
            }
        }

        [ReadOnly(false), Description("Runtime window pannel atribute"), Category("Definition"), DisplayName("Runtime Grid")]
        public string Grid
        {
            get { return _grid; }
            set
            {
                SetProperty(ref _grid, value);
                NotifyAppChanged(DeviceChangeType.AppDefinition);
            }
        }

        public bool Enabled
        {
            get { return _enabled; }
            set
            {
                SetProperty(ref _enabled, value);
                NotifyAppChanged(DeviceChangeType.AppDefinition);
            }
        }

        /// <summary>
        /// Unlike the definition properties above, this setter does not mark the editor dirty.
        /// LoadFromModel and OnBootOption both set it.
        /// </summary>
        public bool BootUpEnabled
        {
            get { return _bootupEnabled; }
            set { SetProperty(ref _bootupEnabled, value); }
        }

        /// <summary>
        /// Chosen per device platform in OnBootOption.
        /// </summary>
        public bool ShowBootUpEnabled
        {
            get { return _showbootupEnabled; }
            set { SetProperty(ref _showbootupEnabled, value); }
        }

        public bool ShowWindow
        {
            // Reads as false for any target other than BrivoVia, whatever value is stored, and that
            // false value is what SaveToModel writes.
            get { return Target == AppTarget.BrivoVia && _showWindow; }
            set
            {
                SetProperty(ref _showWindow, value);
                NotifyAppChanged(DeviceChangeType.AppDefinition);
            }
        }

        public bool LogToFile
        {
            get { return _logToFile; }
            set
            {
                SetProperty(ref _logToFile, value);
                NotifyAppChanged(DeviceChangeType.AppDefinition);
            }
        }

        /// <summary>
        /// A fixed label for this kind of editor.
        /// </summary>
        public string DeviceEditorType => "App Composer Editor";

        public string SupportedSis
        {
            get { return "To be updated"; }
            set { SetProperty(ref _supportedSis, value); }
        }

        /// <summary>
        /// Loaded from the model's canvas size and saved together with ViewHeight as DesignSize.
        /// </summary>
        public double ViewWidth
        {
            get { return _viewWidth; }
            set {
                SetProperty(ref _viewWidth, value);
                // The provider views depend on the view size, so they are re-filtered on each
                // resize.
                AppOutProviders.View.Refresh();
                AppInProviders.View.Refresh();
            }
        }

        public double ViewHeight
        {
            get { return _viewHeight; }
            set {
                SetProperty(ref _viewHeight, value);
                AppOutProviders.View.Refresh();
                AppInProviders.View.Refresh();
            }
        }

        /// <summary>
        /// Switches the app between editing and monitoring. In read-only mode AppEventHandler
        /// ignores block drops and DeleteSelection removes only qualifying connectors.
        /// </summary>
        public bool ReadOnly
        {
            get { return _readOnly; }
            set
            {
                SetProperty(ref _readOnly, value);

                // Read-only is pushed to every child. Connectors switch editor type, so they
                // cannot be edited.
                AppEvents.ReadOnly = _readOnly;
                InitSequence.ReadOnly = _readOnly;
                foreach (var entry in _bindingPoints)
                    entry.ReadOnly = _readOnly;
                foreach (var element in AppElements)
                {
                    element.ReadOnly = _readOnly;
                }

                foreach (DeviceConnectorVm dagConnector in Connectors)
                    dagConnector.EditorType = _readOnly ? EditorType.DeviceMonitor : EditorType.DeviceEditor;

                DeviceServiceProvidersVm.ReadOnly = _readOnly;
            }
        }

        /// <summary>
        /// Component States
        /// </summary>
        public bool IsExpanded
        {
            // Toggled by MouseMoveHandler when the shared mouse-move command carries this app.
            get { return _isExpanded; }
            set { SetProperty(ref _isExpanded, value); }
        }
        public bool IsRunning
        {
            get { return _isRunning; }
            set { SetProperty(ref _isRunning, value); }
        }
        /// <summary>
        /// Set to the pen cursor while a connector is being drawn and back to the arrow when
        /// drawing ends or is cancelled.
        /// </summary>
        public Cursor ToolCursor
        {
            get { return _toolCursor; }
            set { SetProperty(ref _toolCursor, value); }
        }

        public EditorType EditorType
        {
            get { return _editorType; }
            set { SetProperty(ref _editorType, value); }
        }

        public Visibility DragCanvas
        {
            get { return _dragCanvas; }
            set { SetProperty(ref _dragCanvas, value); }
        }

        public double DragBorderHeight
        {
            get { return _dragBorderHeight; }
            set { SetProperty(ref _dragBorderHeight, value); }
        }

        public double DragBorderWidth
        {
            get { return _dragBorderWidth; }
            set { SetProperty(ref _dragBorderWidth, value); }
        }

        public double DragElementLeft
        {
            get { return _DragelementLeft; }
            set { SetProperty(ref _DragelementLeft, value); }
        }

        public double DragElementTop
        {
            get { return _DragelementTop; }
            set { SetProperty(ref _DragelementTop, value); }
        }

        public string DeviceName { get; set; }

        /// <summary>
        /// Blocks and providers share this collection. The CollectionViewSource properties below
        /// give filtered views over it, and ElementsChanged marks the editor dirty on each change.
        /// </summary>
        public ObservableCollection<DeviceAppElementVm> AppElements { get; set; }

        public CollectionViewSource AppBlocks { get; set; }
        public CollectionViewSource AppInProviders { get; set; }
        public CollectionViewSource AppOutProviders { get; set; }
        public CollectionViewSource AppAllProviders { get; set; }

        /// <summary>
        /// Holds only block elements. Blocks are added on load and on drop, removed by name on
        /// delete, and reordered by the sequence commands.
        /// </summary>
        public DeviceAppInitSequence InitSequence { get; set; }

        public DeviceAppEventsVm AppEvents { get; set; }

        /// <summary>
        /// The event carried by the connector being drawn. EnterToolModeHandler sets it on the
        /// first click and binds the second point to it.
        /// </summary>
        public DeviceAppEventVm TempAppEvent { get; set; }
        public ObservableCollection<DeviceConnectorVm> Connectors { get; set; }


        /// <summary>
        /// Import Services
        /// </summary>
        [Import]
        private IOutputMessageManager OutputMessage { get; set; }

        [Import]
        private IPropertyGrid PropertyGrid { get; set; }
        [Import]
        private IModelProvider ModelProvider { get; set; }
        /// <summary>
        /// Command instances are stored so that UnregisterCommand can remove the same objects from
        /// the shared composite commands.
        /// </summary>
        private ICommand _SequenceUp { get; set; }
        private ICommand _SequenceDown { get; set; }
        private ICommand _ClearSelection { get; set; }
        private ICommand _SelectService { get; set; }
        private ICommand _SelectElement { get; set; }
        private ICommand _SelectEventBindings { get; set; }
        private ICommand _MouseMoveEvent { get; set; }

        /// <summary>
        /// Creates a new block view model for each dropped or loaded block.
        /// </summary>
        [Import]
        private ExportFactory<DeviceAppBlockVm> AbFactory { get; set; }

        /// <summary>
        /// Creates a new provider element for each service provider passed to LoadAppProviders.
        /// </summary>
        [Import]
        private ExportFactory<DeviceAppProviderVm> ApFactory { get; set; }

        /// <summary>
        /// Services sub-view of the device. It shares active, read-only and selection state with
        /// this editor.
        /// </summary>
        [Import]
        public DeviceServicesViewModel DeviceServiceProvidersVm { get; set; }

        [Import]
        private IComponentResolver ComponentResolver { get; set; }

        [Import]
        private IBrivoViaLogger Logger { get; set; }

        /// <summary>
        /// MEF runs this constructor before it sets the [Import] properties, so the constructor
        /// uses only its parameters. Handlers that need the imported services run later, when
        /// events arrive.
        /// </summary>
        [ImportingConstructor]
        public DeviceAppVm(IEventAggregator eventAggregator, IDependency dependency, AppCommandsProxy appCommands, IColorCodingService colorService)
            : base(eventAggregator)
        {
            // Neither flag is set yet, so changes made later outside loading mark the editor
            // dirty.
            _loading = false;
            _isRunning = false;

            // Defaults before loading: port 61499 with 61500 and 61501, and a BrivoVia target.
            _port1 = 61499;
            _port2 = _port1 + 1;
            _port3 = _port2 + 1;
            _target = AppTarget.BrivoVia;

            // The list and the dictionary start empty and are filled as blocks and providers are
            // loaded or dropped.
            _bindingPoints = new ObservableCollection<DeviceAppBindingPointVm>();
            _bindingPointsDictionary = new Dictionary<string, DeviceAppBindingPointVm>();

            Connectors = new ObservableCollection<DeviceConnectorVm>();
            // Every add or remove of a connector marks the editor dirty, except while _loading is
            // set.
            Connectors.CollectionChanged += ConnecotrsChanged;

            TempAppEvent = new DeviceAppEventVm();
            Color = colorService.GetDefaultAppTileColor();
            Color = colorService.GetDefaultAppTileColor();
            InitSequence = new DeviceAppInitSequence();
            AppEvents = new DeviceAppEventsVm();
            // Removing an event unbinds its points in EventsChanged, unless the removal happens
            // during loading or modification.
            AppEvents.CollectionChanged += EventsChanged;

            AppElements = new ObservableCollection<DeviceAppElementVm>();
            AppElements.CollectionChanged += ElementsChanged;
            // Each filter is attached before Source is set, so the first view built over
            // AppElements is already filtered.
            AppBlocks = new CollectionViewSource();
            AppBlocks.Filter += AppBlocks_Filter;
            AppBlocks.Source = AppElements;

            AppInProviders = new CollectionViewSource();
            AppInProviders.Filter += AppInProviders_Filter;
            AppInProviders.Source = AppElements;

            AppOutProviders = new CollectionViewSource();
            AppOutProviders.Filter += AppOutProviders_Filter;
            AppOutProviders.Source = AppElements;

            AppAllProviders = new CollectionViewSource();
            AppAllProviders.Filter += AppAllProviders_Filter;
            AppAllProviders.Source = AppElements;

            // A fresh id per instance. Shared commands and events compare payload app ids against
            // it to find their target.
            Id = Guid.NewGuid();
            _eventAggregator = eventAggregator;
            // The events and the view model are both registered under the app id string, so each
            // can be looked up by that id.
            dependency.RegisterInstance(Id.ToString(), AppEvents);
            dependency.RegisterInstance(Id.ToString(), this);

            // Commands are registered before subscribing, so the handlers exist before any event
            // can route to them.
            RegisterCommands(appCommands);
            // This command is not stored, so UnregisterCommand cannot remove it.
            appCommands.MouseMoveEvent.RegisterCommand(new DelegateCommand<object>(MouseMoveHandler));

            SubscribeEvents(eventAggregator);
        }

        /// <summary>
        /// Each subscribed event is delivered to every app instance. The handlers themselves check
        /// app, device or editor ids.
        /// </summary>
        private void SubscribeEvents(IEventAggregator eventAggregator)
        {
            eventAggregator.GetEvent<DeviceServicesChangedEvent>()?.Subscribe(DeviceServicesChanged);
            eventAggregator.GetEvent<DeviceProvidersChangedEvent>()?.Subscribe(DeviceProvidersChanged);

            eventAggregator.GetEvent<AppEvent>()?.Subscribe(AppEventHandler);
            eventAggregator.GetEvent<AppSetBinding>()?.Subscribe(SetBindingEventHandler);
            eventAggregator.GetEvent<AppEventUpdated>()?.Subscribe(AppEventUpdateHandler);
            eventAggregator.GetEvent<AppChanged>()?.Subscribe(AppChanged);
            eventAggregator.GetEvent<AppElementRename>()?.Subscribe(OnReNameElementHandler);
            eventAggregator.GetEvent<AppElementSelected>()?.Subscribe(SelectElementCmdHandler);
            eventAggregator.GetEvent<AppProvidersChanged>()?.Subscribe(AppProvidersEventHandler);
            eventAggregator.GetEvent<DeviceEnterToolMode>().Subscribe(EnterToolModeHandler);
            eventAggregator.GetEvent<DeviceToolEvent>().Subscribe(ToolEventHandler);
            eventAggregator.GetEvent<DeviceExitToolMode>().Subscribe(ExitToolModeHandler);
            eventAggregator.GetEvent<DeviceConnectorSelectEvent>().Subscribe(OnSelectConnectorHandler);
            eventAggregator.GetEvent<DeviceConnectorChangeEvent>().Subscribe(OnDeviceConnectorChange);
        }

        private void UnsubscribeEvents()
        {
            _eventAggregator.GetEvent<DeviceServicesChangedEvent>()?.Unsubscribe(DeviceServicesChanged);
            _eventAggregator.GetEvent<DeviceProvidersChangedEvent>()?.Unsubscribe(DeviceProvidersChanged);

            _eventAggregator.GetEvent<AppEvent>()?.Unsubscribe(AppEventHandler);
            _eventAggregator.GetEvent<AppSetBinding>().Unsubscribe(SetBindingEventHandler);
            _eventAggregator.GetEvent<AppEventUpdated>()?.Unsubscribe(AppEventUpdateHandler);
            _eventAggregator.GetEvent<AppChanged>()?.Unsubscribe(AppChanged);
            _eventAggregator.GetEvent<AppElementRename>()?.Unsubscribe(OnReNameElementHandler);
            // Unsubscribes OnBootOption, which SubscribeEvents never subscribes;
            // AppElementSelected, which is subscribed there, is not removed here.
            _eventAggregator.GetEvent<ShowBootupOption>()?.Unsubscribe(OnBootOption);
            _eventAggregator.GetEvent<AppProvidersChanged>()?.Unsubscribe(AppProvidersEventHandler);
            _eventAggregator.GetEvent<DeviceEnterToolMode>().Unsubscribe(EnterToolModeHandler);
            _eventAggregator.GetEvent<DeviceToolEvent>().Unsubscribe(ToolEventHandler);
            _eventAggregator.GetEvent<DeviceExitToolMode>().Unsubscribe(ExitToolModeHandler);
            _eventAggregator.GetEvent<DeviceConnectorSelectEvent>().Unsubscribe(OnSelectConnectorHandler);
            _eventAggregator.GetEvent<DeviceConnectorChangeEvent>().Unsubscribe(OnDeviceConnectorChange);
        }

        /// <summary>
        /// Wraps each handler in a DelegateCommand and adds it to the matching composite command,
        /// so one toolbar or view action reaches every app and each app filters by parameter.
        /// </summary>
        private void RegisterCommands(AppCommandsProxy appCommands)
        {
            _SequenceUp = new DelegateCommand<object>(SequenceUpCmdHandler);
            _SequenceDown = new DelegateCommand<object>(SequenceDownCmdHandler);
            _ClearSelection = new DelegateCommand<object>(ClearSelectionCmdHandler);
            _SelectService = new DelegateCommand<object>(SelectServiceCmdHandler);
            _SelectElement = new DelegateCommand<object>(SelectElementCmdHandler);
            _SelectEventBindings = new DelegateCommand<object>(SelectEventBindingsCmdHandler);
            appCommands.SequenceUp.RegisterCommand(_SequenceUp);
            appCommands.SequenceDown.RegisterCommand(_SequenceDown);
            appCommands.ClearSelection.RegisterCommand(_ClearSelection);
            appCommands.SelectService.RegisterCommand(_SelectService);
            appCommands.SelectElement.RegisterCommand(_SelectElement);
            appCommands.SelectEventBindings.RegisterCommand(_SelectEventBindings);
        }

        /// <summary>
        /// Removes the command instances that RegisterCommands stored.
        /// </summary>
        private void UnregisterCommand()
        {
            AppCommands.SequenceUp.UnregisterCommand(_SequenceUp);
            AppCommands.SequenceDown.UnregisterCommand(_SequenceDown);
            AppCommands.ClearSelection.UnregisterCommand(_ClearSelection);
            AppCommands.SelectService.UnregisterCommand(_SelectService);
            AppCommands.SelectElement.UnregisterCommand(_SelectElement);
            AppCommands.SelectEventBindings.UnregisterCommand(_SelectEventBindings);
        }

        /// <summary>
        /// Child teardown and unregistration happen before the collections are cleared and events
        /// are unsubscribed.
        /// </summary>
        public void DeInitialize()
        {
            // The sub-view and the connectors are torn down before command and event
            // unregistration, while the collections still hold them.
            DeviceServiceProvidersVm.DeInitialize();

            foreach (var con in Connectors)
            {
                con.DeInitialize();
            }

            UnregisterCommand();

            Connectors.CollectionChanged -= ConnecotrsChanged;
            AppEvents.CollectionChanged -= EventsChanged;
            AppElements.CollectionChanged -= ElementsChanged;

            // The binding stores are cleared but the element and event collections are not.
            _bindingPoints.Clear();
            _bindingPointsDictionary.Clear();

            UnsubscribeEvents();
        }

        /// <summary>
        /// Acts only on renames for this device. The provider and block cases re-key each of the
        /// element's points under its new qualified name. The Element case only checks the new name
        /// and sets or clears IsError.
        /// </summary>
        private void OnReNameElementHandler(AppElementInfo obj)
        {
            if (this.DeviceModelId == obj.DeviceId)
            {
                switch (obj.ElementType)
                {
                    case AppElementName.ServiceProvider:
                        {
                            // _loading suppresses dirty notifications while endpoints are re-keyed
                            // after a rename.
                            _loading = true;
                            DeviceAppElementVm provider = AppElements.FirstOrDefault(x => x.ElementType == AppElementType.AppProvider && x.Id == obj.ElementId);
                            if (provider is DeviceAppProviderVm dap)
                            {
                                dap.UpdateBindings();
                            }
                            foreach (DeviceAppBindingPointVm bindingPoint in provider.InPoints)
                            {
                                BindingandConnectorsPoint(bindingPoint);
                            }
                            foreach (DeviceAppBindingPointVm bindingPoint in provider.OutPoints)
                            {
                                BindingandConnectorsPoint(bindingPoint);
                            }
                            _loading = false;
                            break;
                        }
                    case AppElementName.Block:
                        {
                            _loading = true;
                            // The element is looked up by id and type, so a provider and a block
                            // sharing an id are not confused.
                            DeviceAppElementVm block = AppElements.FirstOrDefault(x => x.ElementType == AppElementType.AppBlock && x.Id == obj.ElementId);
                            foreach (DeviceAppBindingPointVm bindingPoint in block.InPoints)
                            {
                                BindingandConnectorsPoint(bindingPoint);
                            }
                            foreach (DeviceAppBindingPointVm bindingPoint in block.OutPoints)
                            {
                                BindingandConnectorsPoint(bindingPoint);
                            }
                            _loading = false;
                            break;
                        }
                    case AppElementName.Element:
                        {
                            DeviceAppElementVm appbinding = AppElements.FirstOrDefault(x => x.Id == obj.ElementId);
                            if (appbinding != null)
                            {
                                // An element name must be unique among elements and not empty.
                                // Otherwise the element is flagged as in error and the rename is
                                // left to the caller.
                                if (AppElements.Where(x => x.Id != obj.ElementId).Any(elm => elm.Name == obj.NewName) || String.IsNullOrEmpty(obj.NewName))
                                {
                                    appbinding.IsError = true;
                                    return;
                                }
                                appbinding.IsError = false;
                            }
                            break;
                        }
                }
            }

        }

        /// <summary>
        /// Called after a point's PointQualifiedName has changed. For example, a point keyed
        /// "Block1.Start" that now reads "Block2.Start" has connectors with that source or
        /// destination rewritten, the old key removed and the new key added.
        /// </summary>
        private void BindingandConnectorsPoint(DeviceAppBindingPointVm point)
        {
            // Finds the dictionary key the point is registered under. If the point is not in the
            // dictionary, the pair has a null key, and the Remove below throws.
            var item = _bindingPointsDictionary.FirstOrDefault(kvp => kvp.Value == point);
            // Connectors refer to endpoints by qualified name, so they are rewritten to the new
            // name before the old key is dropped.
            Connectors.Where(x => x.Source == item.Key).ToList().ForEach(x => x.Source = point.PointQualifiedName);
            Connectors.Where(x => x.Destination == item.Key).ToList().ForEach(x => x.Destination = point.PointQualifiedName);
            _bindingPointsDictionary.Remove(item.Key);
            // When another point already holds the new name, the renamed point is left out of the
            // dictionary.
            if (!_bindingPointsDictionary.ContainsKey(point.PointQualifiedName))
            {
                _bindingPointsDictionary.Add(point.PointQualifiedName, point);
            }

        }

        /// <summary>
        /// Model-driven edits from other editors. _loading stays set throughout, so deletions here
        /// neither mark the editor dirty nor trigger the EventsChanged unbinding.
        /// </summary>
        public void ModificationOfElement(ModifiedElementInfo meInfo)
        {
            _loading = true;
            switch (meInfo.EventType)
            {
                case ModifiedEventType.Delete:
                    DeleteBlockElement(meInfo);
                    break;
                case ModifiedEventType.Rename:
                    RenameBlockElement(meInfo);
                    break;
                case ModifiedEventType.Add:
                    break;
                default:
                    break;
            }
            _loading = false;
        }

        private void RenameBlockElement(ModifiedElementInfo meInfo)
        {

            switch (meInfo.EditorType)
            {
                case ModifiedEditorType.FunctionBlock:
                    {
                        break;
                    }
                case ModifiedEditorType.ApplicationBlock:
                    break;
            }
        }

        /// <summary>
        /// Selection is cleared first, so the following DeleteSelection and DeleteConnectors calls
        /// remove only what this method marks.
        /// </summary>
        private void DeleteBlockElement(ModifiedElementInfo meInfo)
        {
            ClearSelectionImpl();
            switch (meInfo.EditorType)
            {
                case ModifiedEditorType.FunctionBlock:
                    {
                        break;
                    }
                case ModifiedEditorType.ApplicationBlock:
                    // A member removed from a block type removes the matching points from every
                    // block of that type, along with their connectors.
                    foreach (DeviceAppElementVm block in AppElements.Where(x => x.ElementType == AppElementType.AppBlock && x.TypeName == Path.GetFileNameWithoutExtension(meInfo.parentElementName)).ToList())
                    {
                        // Matches points by their short name on blocks of the changed type, in
                        // both the in and out lists.
                        var points = block.InPoints.Where(x => x.PointName == meInfo.OldName).ToList();
                        points.AddRange(block.OutPoints.Where(x => x.PointName == meInfo.OldName).ToList());
                        foreach (DeviceAppBindingPointVm bindingPoint in points)
                        {
                            Connectors.Where(x => x.Source == bindingPoint.PointQualifiedName || x.Destination == bindingPoint.PointQualifiedName).ToList().ForEach(x => x.Selected = true);
                            // The point is removed from every block's point lists, then from both
                            // binding stores, and its marked connectors go with DeleteConnectors.
                            AppElements.Where(x => x.ElementType == AppElementType.AppBlock).ToList().ForEach(x =>
                            {
                                x.InPoints.Remove(bindingPoint);
                                x.OutPoints.Remove(bindingPoint);
                            });
                            _bindingPoints.Remove(bindingPoint);
                            _bindingPointsDictionary.Remove(bindingPoint.PointQualifiedName);
                            DeleteConnectors();
                        }
                    }
                    break;
                case ModifiedEditorType.ProjectItems:
                    if (meInfo.ElementType == ModifiedElementType.DataMap)
                    {
                        // A deleted block type removes every point mapped to it across the app.
                        var blockPoints = _bindingPoints.Where(x => x.MapType == Path.GetFileNameWithoutExtension(meInfo.parentElementName)).ToList();
                        foreach (DeviceAppBindingPointVm bindingPoint in blockPoints)
                        {
                            Connectors.Where(x => x.Source == bindingPoint.PointQualifiedName || x.Destination == bindingPoint.PointQualifiedName).ToList().ForEach(x => x.Selected = true);
                            AppElements.Where(x => x.ElementType == AppElementType.AppBlock).ToList().ForEach(x =>
                            {
                                x.InPoints.Remove(bindingPoint);
                                x.OutPoints.Remove(bindingPoint);
                            });
                            _bindingPoints.Remove(bindingPoint);
                            _bindingPointsDictionary.Remove(bindingPoint.PointQualifiedName);
                        }
                        DeleteConnectors();
                        break;
                    }
                    // A deleted application block file goes through the ordinary block deletion,
                    // including init-sequence and connector cleanup.
                    if (meInfo.ElementType == ModifiedElementType.ApplicationBlock)
                    {
                        // A deleted block file selects every block of that type and removes them
                        // through the normal delete path.
                        AppElements.Where(x => x.ElementType == AppElementType.AppBlock && x.TypeName == Path.GetFileNameWithoutExtension(meInfo.parentElementName)).ToList().ForEach(x => x.IsSelected = true);
                        DeleteSelection();
                        break;
                    }
                    break;
            }
        }

        /// <summary>
        /// The ApplicationBlock case renames a member in every block of the affected type and
        /// re-keys each renamed point. The ProjectItems case renames a file: blocks or events whose
        /// type equals the old file name take the new one.
        /// </summary>
        public void RenameElement(ApplicationElementInfo aeInfo)
        {
            _loading = true;
            switch (aeInfo.EditorType)
            {
                case RenameEditorType.ApplicationBlock:
                    foreach (DeviceAppElementVm block in AppElements.Where(x => x.ElementType == AppElementType.AppBlock && x.TypeName == Path.GetFileNameWithoutExtension(aeInfo.parentElementName)).ToList())
                    {
                        foreach (DeviceAppBindingPointVm bindingPoint in block.InPoints)
                        {
                            if (bindingPoint.PointName == aeInfo.OldName)
                            {
                                // Example: qualified name "Pump1.Start" with old name "Start" and
                                // new name "Run" becomes "Pump1.Run". Doubling "$" keeps any
                                // dollar sign in the new name literal in the regex replacement.
                                bindingPoint.PointName = aeInfo.NewName;
                                // Only the trailing '.' and old name of the qualified name are
                                // replaced.
                                bindingPoint.PointQualifiedName = Regex.Replace(bindingPoint.PointQualifiedName, String.Format("\\.{0}$", Regex.Escape(aeInfo.OldName)), String.Format(".{0}", aeInfo.NewName.Replace("$", "$$")));
                                // The bound service takes the new point name as well.
                                bindingPoint.BindedService.Name = bindingPoint.PointName;
                                BindingandConnectorsPoint(bindingPoint);
                            }
                        }
                        foreach (DeviceAppBindingPointVm bindingPoint in block.OutPoints)
                        {
                            if (bindingPoint.PointName == aeInfo.OldName)
                            {
                                bindingPoint.PointName = aeInfo.NewName;
                                bindingPoint.PointQualifiedName = Regex.Replace(bindingPoint.PointQualifiedName, String.Format("\\.{0}$", Regex.Escape(aeInfo.OldName)), String.Format(".{0}", aeInfo.NewName.Replace("$", "$$")));
                                bindingPoint.BindedService.Name = bindingPoint.PointName;
                                BindingandConnectorsPoint(bindingPoint);
                            }
                        }
                    }
                    break;
                case RenameEditorType.ProjectItems:
                    // Names are compared without directory or extension, so a file name such as
                    // "Motor.ab" matches blocks whose TypeName is "Motor".
                    var oldblockName = Path.GetFileNameWithoutExtension(aeInfo.OldName);
                    var newblockName = Path.GetFileNameWithoutExtension(aeInfo.NewName);
                    switch (aeInfo.ElementType)
                    {
                        case RenamedElementType.ApplicationBlock:
                            AppElements.Where(x => x.ElementType == AppElementType.AppBlock && x.TypeName == oldblockName).ToList().ForEach(x => x.TypeName = newblockName);
                            break;
                        case RenamedElementType.DataMap:
                            AppEvents.Where(x => x.MapType == oldblockName).ToList().ForEach(x => x.MapType = newblockName);
                            break;
                    }
                    break;
            }
            _loading = false;
        }

        private void ConnecotrsChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            NotifyAppChanged(DeviceChangeType.AppDefinition);
        }

        /// <summary>
        /// Registered on the shared mouse-move command. Only the app passed as the parameter
        /// toggles its expanded state.
        /// </summary>
        private void MouseMoveHandler(object obj)
        {
            if (obj == this)
            {
                IsExpanded = !IsExpanded;
            }

        }

        /// <summary>
        /// Selects exactly one connector of this editor: all other selection is cleared first, and
        /// every other connector is deselected.
        /// </summary>
        private void OnSelectConnectorHandler(ConnectorInfo obj)
        {
            if (this.Id == obj.EditorId)
            {
                ClearSelectionImpl();
                foreach (var connector in Connectors)
                {
                    connector.Selected = (connector.Id == obj.connecotrId);
                }
                EventAggregator?.GetEvent<EditorSelectionChanged>().Publish(this.EditorId);
            }
        }
        /// <summary>
        /// Maps the device platform to the boot-up options. A platform not listed leaves both flags
        /// unchanged.
        /// </summary>
        public void OnBootOption(BrivoViaDevicePlatform obj)
        {
            switch (obj)
            {
                case BrivoViaDevicePlatform.win64:
                    ShowBootUpEnabled = false;
                    PlcNextReadOnly = false;
                    break;
                case BrivoViaDevicePlatform.win32:
                    ShowBootUpEnabled = false;
                    PlcNextReadOnly = false;
                    break;
                case BrivoViaDevicePlatform.raspbian:
                    ShowBootUpEnabled = true;
                    PlcNextReadOnly = false;
                    break;
                case BrivoViaDevicePlatform.pixtend_v2:
                    ShowBootUpEnabled = true;
                    PlcNextReadOnly = false;
                    break;
                // Only this platform forces boot-up on and sets PlcNextReadOnly.
                case BrivoViaDevicePlatform.plcnext:
                    ShowBootUpEnabled = true;
                    BootUpEnabled = true;
                    PlcNextReadOnly = true;
                    break;
            }
        }
        /// <summary>
        /// Moves an element one place later in the init sequence. For example, index 2 in a
        /// sequence of five moves to index 3, then the sequence is updated and the editor is marked
        /// dirty.
        /// </summary>
        private void SequenceDownCmdHandler(object obj)
        {
            var appElement = obj as DeviceAppElementVm;

            if (appElement == null)
            {
                return;
            }

            var oldIndex = InitSequence.IndexOf(appElement);

            if (oldIndex == -1)
            {
                return;
            }

            // The last entry cannot move down. An element not in the sequence is ignored.
            if (oldIndex >= InitSequence.Count - 1)
            {
                return;
            }

            var newIndex = oldIndex + 1;
            InitSequence.Move(oldIndex, newIndex);
            InitSequence.Update();
            NotifyAppChanged(DeviceChangeType.AppDefinition);

        }
        private void SequenceUpCmdHandler(object obj)
        {
            var appElement = obj as DeviceAppElementVm;
            if (appElement == null)
            {
                return;
            }

            var oldIndex = InitSequence.IndexOf(appElement);
            if (oldIndex == -1)
            {
                return;
            }

            // The first entry cannot move up.
            if (oldIndex == 0)
            {
                return;
            }

            var newIndex = oldIndex - 1;
            InitSequence.Move(oldIndex, newIndex);
            InitSequence.Update();
            NotifyAppChanged(DeviceChangeType.AppDefinition);
        }

        /// <summary>
        /// Acts only when the command parameter is this app. Selection is cleared, the property
        /// grid falls back to the app, and listeners learn that the selection changed.
        /// </summary>
        private void ClearSelectionCmdHandler(object obj)
        {
            if (obj as DeviceAppVm != this)
            {
                return;
            }

            ClearSelectionImpl();

            ShowSelectionProperties();

            EventAggregator?.GetEvent<EditorSelectionChanged>().Publish(EditorId);
        }

        /// <summary>
        /// Selects a provider point and the matching services in the sub-view. A point on a block
        /// selects its block instead.
        /// </summary>
        private void SelectServiceCmdHandler(object obj)
        {
            if (!(obj is DeviceAppBindingPointVm bindingPoint))
            {
                return;
            }

            // Commands are shared across all open apps, so each handler ignores objects that
            // belong to another app.
            if (this.Id != bindingPoint.AppId)
            {
                return;
            }

            // Clicking a point on a block selects the whole block instead of the point.
            DeviceAppElementVm parentElement = AppElements.FirstOrDefault(el => el.InPoints.Contains(bindingPoint) || el.OutPoints.Contains(bindingPoint));
            if (parentElement != null && parentElement.ElementType == AppElementType.AppBlock)
            {
                SelectElementCmdHandler(parentElement);
                return;
            }
            ClearSelectionImpl();

            // In the services sub-view, every service view with the point's ServiceId is marked
            // selected.
            if (bindingPoint.TargetType == BindingTargetType.service)
            {
                var serviceVms = DeviceServiceProvidersVm.AllServices.Where(x => x.ServiceId == bindingPoint.BindedService.ServiceId).ToList();
                serviceVms.ForEach(x => x.IsSelected = true);
            }

            // Each element is given the chosen point through SelectPoint and loses its own element
            // selection.
            AppElements.ForEach(element =>
            {
                element.SelectPoint(bindingPoint);
                element.IsSelected = false;
            });

            bindingPoint.IsSelected = true;

            ShowSelectionProperties();

            EventAggregator?.GetEvent<EditorSelectionChanged>().Publish(EditorId);
        }

        /// <summary>
        /// Reached both from the shared SelectElement command and from the AppElementSelected
        /// event. Exactly the given element ends up selected.
        /// </summary>
        private void SelectElementCmdHandler(object obj)
        {
            if (!(obj is DeviceAppElementVm appElement))
            {
                return;
            }

            if (this.Id != appElement.AppId)
            {
                return;
            }
            ClearSelectionImpl();

            AppElements.ForEach(element =>
            {
                element.SelectPoint(null);
                element.IsSelected = element == appElement;
            });

            ShowSelectionProperties();

            EventAggregator?.GetEvent<EditorSelectionChanged>().Publish(EditorId);
        }

        /// <summary>
        /// Selects every point bound to the same event id as the clicked point, so the whole event
        /// group is highlighted.
        /// </summary>
        private void SelectEventBindingsCmdHandler(object obj)
        {
            if (!(obj is DeviceAppBindingPointVm bindingPoint))
            {
                return;
            }

            if (this.Id != bindingPoint.AppId)
            {
                return;
            }

            ClearSelectionImpl();

            // With no event there is nothing to highlight, but the selection has already been
            // cleared.
            if (bindingPoint.EventId == Guid.Empty)
            {
                return;
            }

            foreach (var ep in _bindingPoints)
                if (ep.EventId == bindingPoint.EventId)
                    ep.IsSelected = true;


            ShowSelectionProperties();

            EventAggregator?.GetEvent<EditorSelectionChanged>().Publish(EditorId);
        }

        /// <summary>
        /// Mirrors provider changes of this device as app provider elements, only for apps with the
        /// BrivoVia target. Only Add and Remove are handled; other collection actions are ignored.
        /// </summary>
        private void DeviceProvidersChanged(DeviceProvidersChangedEventPayload obj)
        {
            if (obj.DeviceId != DeviceModelId)
            {
                return;
            }

            if (this.Target != AppTarget.BrivoVia)
            {
                return;
            }

            switch (obj.Event.Action)
            {
                case NotifyCollectionChangedAction.Add:
                    // A newly added device provider is mirrored as an app provider element with
                    // its binding points.
                    LoadAppProviders(obj.Event.NewItems.Cast<object>().Select(provider => provider as DeviceServiceProviderVm).ToList());
                    break;
                case NotifyCollectionChangedAction.Remove:
                    foreach (object provider in obj.Event.OldItems)
                    {
                        DeviceAppProviderVm matchingAppProvider = null;
                        // Scans for the app provider bound to the removed provider. If none
                        // matches, nothing is removed.
                        foreach (var element in AppElements)
                        {
                            if (element.ElementType == AppElementType.AppProvider)
                            {
                                matchingAppProvider = element as DeviceAppProviderVm;
                                if (matchingAppProvider != null && matchingAppProvider.BindedProvider == provider)
                                {
                                    break;
                                }
                            }
                        }
                        // The loop leaves the variable on the last provider it examined even
                        // without a match, so the binding is checked again before removing
                        // anything.
                        if (matchingAppProvider != null && matchingAppProvider.BindedProvider == provider)
                        {
                            var points = new List<DeviceAppBindingPointVm>();
                            points.AddRange(matchingAppProvider.InPoints);
                            points.AddRange(matchingAppProvider.OutPoints);
                            AppElements.Remove(matchingAppProvider);
                            _bindingPoints.RemoveAll(entry => points.Contains(entry));
                            foreach (var point in points)
                            {
                                _bindingPointsDictionary.Remove(point.PointQualifiedName);
                                // For each removed point, connectors that touch it are removed and
                                // any opposite end left unused is reset.
                                DeleteServiceProviderAndConnectors(point);
                            }
                        }
                    }
                    break;
            }
        }

        /// <summary>
        /// Service Colltection changed event
        /// </summary>
        /// <param name="obj"></param>
        private void DeviceServicesChanged(DeviceServicesChangedPayload obj)
        {
            if (obj.DeviceId != DeviceModelId)
            {
                return;
            }

            if (this.Target != AppTarget.BrivoVia)
            {
                return;
            }

            switch (obj.Event.Action)
            {
                case NotifyCollectionChangedAction.Add:
                    foreach (object service in obj.Event.NewItems)
                    {
                        foreach (DeviceAppElementVm element in AppElements)
                        {
                            if (element.ElementType == AppElementType.AppProvider)
                            {
                                // Every app provider is offered the new service. Only a provider
                                // that returns a point adds it to the endpoint list and
                                // dictionary.
                                DeviceAppBindingPointVm newBindingPoint = (element as DeviceAppProviderVm)?.AddService(service as DeviceServiceVm);
                                if (newBindingPoint != null)
                                {
                                    _bindingPoints.Add(newBindingPoint);
                                    if (!_bindingPointsDictionary.ContainsKey(newBindingPoint.PointQualifiedName))
                                    {
                                        _bindingPointsDictionary.Add(newBindingPoint.PointQualifiedName, newBindingPoint);
                                    }
                                }
                            }
                        }
                    }
                    break;
                case NotifyCollectionChangedAction.Remove:
                    foreach (object service in obj.Event.OldItems)
                    {
                        foreach (DeviceAppElementVm element in AppElements)
                        {
                            if (element.ElementType == AppElementType.AppProvider)
                            {
                                // A provider returns the point it held for that service, or null
                                // when it did not hold one.
                                DeviceAppBindingPointVm removedBindingPoint = (element as DeviceAppProviderVm)?.RemoveService(service as DeviceServiceVm);
                                if (removedBindingPoint != null)
                                {
                                    _bindingPoints.Remove(removedBindingPoint);
                                    _bindingPointsDictionary.Remove(removedBindingPoint.PointQualifiedName);
                                    DeleteServiceProviderAndConnectors(removedBindingPoint);
                                }
                            }
                        }
                    }
                    break;
            }

            // Filters read element state, so the views are refreshed after services change.
            AppInProviders.View.Refresh();
            AppOutProviders.View.Refresh();
            AppAllProviders.View.Refresh();
        }

        /// <summary>
        /// Example: one connector runs from "A.Out" to "P.Svc" and "P.Svc" is being removed. If no
        /// other connector uses "A.Out", that point is reset and marked unconnected. The count is 1
        /// because this connector is still in the collection during the check.
        /// </summary>
        private void DeleteServiceProviderAndConnectors(DeviceAppBindingPointVm point)
        {
            var removeConnectors = Connectors.Where(x => x.Source == point.PointQualifiedName || x.Destination == point.PointQualifiedName).ToList();
            foreach (var con in removeConnectors)
            {
                // An opposite end that is used only by this connector loses its binding and
                // connection. The point being removed is not reset here.
                if (!(con.Source == point.PointQualifiedName) &&
                    Connectors.Where(x => x.Source == con.Source || x.Destination == con.Source).ToList().Count == 1)
                {
                    _bindingPoints.Where(x => x.PointQualifiedName == con.Source).ToList().ForEach(x => { x.ResetBinding(); x.Connected = false; });
                }
                if (!(con.Destination == point.PointQualifiedName) &&
                  Connectors.Where(x => x.Source == con.Destination || x.Destination == con.Destination).ToList().Count == 1)
                {
                    _bindingPoints.Where(x => x.PointQualifiedName == con.Destination).ToList().ForEach(x => { x.ResetBinding(); x.Connected = false; });
                }
            }

            // Connectors are removed only after the reset pass, so the usage counts above include
            // them.
            foreach (DeviceConnectorVm con in removeConnectors)
            {
                con.DeInitialize();
                Connectors.Remove(con);
            }

            DeleteUnUsedEvents();
        }

        /// <summary>
        /// Any add or remove of a block or provider marks the editor dirty, except while _loading
        /// is set.
        /// </summary>
        private void ElementsChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            NotifyAppChanged(DeviceChangeType.AppDefinition);
        }

        private void EventsChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (_loading)
                return;
            switch (e.Action)
            {
                // Only removals are handled: every point bound to a removed event is unbound. This
                // is skipped while loading.
                case NotifyCollectionChangedAction.Remove:
                    foreach (var item in e.OldItems)
                        if (item is DeviceAppEventVm aev)
                            foreach(var ep in _bindingPoints)
                                if(ep.EventId == aev.EventId)
                                    ep.ResetBinding();
                    break;
            }

            NotifyAppChanged(DeviceChangeType.AppDefinition);
        }

        /// <summary>
        /// Handles a block dropped onto this app. The drop is ignored when the app is read-only or
        /// the payload belongs to another app.
        /// </summary>
        private void AppEventHandler(AppEventPayload obj)
        {
            if (ReadOnly)
                return;

            if (obj.AppId != Id)
                return;

            switch (obj.Type)
            {
                case AppEventType.Add:
                    // The value is passed by ref as a starting value. A false return from the
                    // provider means no target could be determined, and the drop is reported and
                    // abandoned.
                    ApplicationBlockTarget blockTarget = ApplicationBlockTarget.Core;

                    if (!ModelProvider.GetApplicationBlockTarget(obj.SourceFile, ref blockTarget))
                    {
                        OutputMessage.PostOutputMessage("Failed to determine Application Block target", 0, 0, OutputWindowMessageType.Error, OutputWindowSourceType.Project);
                        Logger.LogWarn("Failed to determine Application Block target");
                        return;
                    }

                    var blocktype = Path.GetFileNameWithoutExtension(obj.SourceFile);
                    // Only a Core block in a BrivoVia app is accepted. Any other combination is
                    // reported to the output window and logged.
                    if (Target == AppTarget.BrivoVia && blockTarget == ApplicationBlockTarget.Core)
                    {
                        // Each accepted drop creates a new block placed at the drop coordinates.
                        DeviceAppBlockVm app = AbFactory.CreateExport().Value;
                        app.AppId = Id;
                        app.Left = obj.DropX;
                        app.Top = obj.DropY;
                        // Element names must be unique across blocks and providers, because
                        // connectors and the init sequence refer to elements by name.
                        app.Name = HelperTools.GenerateUniqueName(AppElements.Select(entry => entry.Name).ToList(),
                         blocktype);
                        app.TypeName = Path.GetFileNameWithoutExtension(obj.SourceFile);
                        app.ElementType = AppElementType.AppBlock;
                        app.DeviceId = DeviceModelId;
                        // The block joins AppElements before its points exist, so ElementsChanged
                        // fires first and the points are registered afterwards.
                        AppElements.Add(app);

                        // Points are created by LoadTypeDefaults, so they can be registered only
                        // after this call.
                        app.LoadTypeDefaults(obj.SourceFile);

                        _bindingPoints.AddRange(app.InPoints);
                        _bindingPoints.AddRange(app.OutPoints);
                        // Re-scans all binding points, not just the new ones. Names already
                        // present keep their first entry, so a duplicate qualified name resolves
                        // to the earlier point.
                        foreach (DeviceAppBindingPointVm bindingPoint in _bindingPoints)
                        {
                            if (!_bindingPointsDictionary.ContainsKey(bindingPoint.PointQualifiedName))
                            {
                                _bindingPointsDictionary.Add(bindingPoint.PointQualifiedName, bindingPoint);
                            }
                        }

                        // New blocks go to the end of the init sequence.
                        InitSequence.Add(app);

                        InitSequence.Update();
                    }
                    else
                    {
                        var msg = String.Format("{0} application block not supported by target {1} app", blockTarget, Target);
                        OutputMessage.PostOutputMessage(msg, 0, 0, OutputWindowMessageType.Error, OutputWindowSourceType.Project);
                        Logger.LogWarn(msg);
                    }

                    break;
                case AppEventType.Delete:
                    break;
            }


        }

        /// <summary>
        /// Binds or unbinds one point of this app. The point is found by its Id, not by qualified
        /// name.
        /// </summary>
        private void SetBindingEventHandler(BindingPayload obj)
        {
            if (obj.AppId != Id)
                return;

            DeviceAppBindingPointVm bp = _bindingPoints.FirstOrDefault(pt => pt.Id == obj.PointId);

            if (bp == null)
                return;

            // An empty event id means the point is unbound; otherwise the event must already exist
            // in AppEvents.
            if (obj.EventId == Guid.Empty)
            {
                bp.ResetBinding();
            }
            else
            {
                // An event id that is not in AppEvents leaves the point unchanged and does not
                // mark the editor dirty.
                DeviceAppEventVm aev = AppEvents.FirstOrDefault(ev => ev.EventId == obj.EventId);

                if (aev == null)
                    return;


                bp.BindToEvent(aev);
            }

            NotifyAppChanged(DeviceChangeType.AppDefinition);
        }

        /// <summary>
        /// Runs only for an event of this app. Each point that carries the event's id is bound to
        /// it again through BindToEvent.
        /// </summary>
        private void AppEventUpdateHandler(DeviceAppEventVm obj)
        {
            if (!AppEvents.Contains(obj))
                return;

            foreach (DeviceAppBindingPointVm ep in _bindingPoints)
                if (ep.EventId == obj.EventId)
                    ep.BindToEvent(obj);

            NotifyAppChanged(DeviceChangeType.AppDefinition);
        }

        /// <summary>
        /// Block elements are matched by name. Unknown names are ignored, and blocks not listed
        /// keep their current Running value.
        /// </summary>
        public void RunningBlocksChanged(List<StartedAppBlocks> appBlocks)
        {
            foreach (StartedAppBlocks block in appBlocks)
            {
                DeviceAppElementVm element = AppElements.FirstOrDefault(entry => entry.Name == block.Name);
                if (element != null)
                {
                    element.Running = block.Running;
                }
            }
        }


        /// <summary>
        /// Lets other components mark this app dirty by publishing its id.
        /// </summary>
        private void AppChanged(Guid obj)
        {
            if (Id == obj)
            {
                NotifyAppChanged(DeviceChangeType.AppDefinition);
            }
        }

        private void AppProvidersEventHandler(ProviderInfo obj)
        {
            if (Id != obj.AppId)
                return;

            // Only providers whose checkbox was cleared are taken. Their connectors are removed
            // and every endpoint's flags are recomputed from the remaining connectors.
            var elementd = AppElements.Where(element => element.Name == obj.ServiceName && element.ElementType == AppElementType.AppProvider && !obj.IsChecked).ToList();
            List<DeviceAppBindingPointVm> points = new List<DeviceAppBindingPointVm>();
            List<Guid> pointsid = new List<Guid>();
            foreach (DeviceAppElementVm element in elementd)
            {
                points.AddRange(element.InPoints);
                points.AddRange(element.OutPoints);
                // The points and ids lists accumulate across the loop, so later providers also
                // reprocess the points of earlier ones.
                foreach (DeviceAppBindingPointVm point in points)
                {
                    pointsid.Add(point.Id);
                }
                List<string> epToRemove = _bindingPoints.Where(ep => pointsid.Contains(ep.Id)).Select(ep => ep.PointQualifiedName).ToList();
                foreach (DeviceConnectorVm con in Connectors.Where(con => epToRemove.Contains(con.Source) || epToRemove.Contains(con.Destination)))
                {
                    con.Selected = true;
                }


                foreach (DeviceConnectorVm con in Connectors.Where(entry => entry.Selected))
                {
                    con.DeInitialize();
                }

                Connectors.RemoveAll(entry => entry.Selected);
                var epToKeep = new List<string>();
                foreach (DeviceConnectorVm dagConnector in Connectors)
                {
                    epToKeep.Add(dagConnector.Source);
                    epToKeep.Add(dagConnector.Destination);
                }

                foreach (DeviceAppBindingPointVm ep in _bindingPoints)
                {
                    // Only the flags are recomputed here. ResetBinding is not called and
                    // DeleteUnUsedEvents does not run, unlike DeleteConnectors.
                    ep.Connected = ep.HasEvent = epToKeep.Contains(ep.PointQualifiedName);
                }
            }

            // The provider views are refreshed whether or not any provider matched.
            AppInProviders.View.Refresh();
            AppOutProviders.View.Refresh();
        }

        /// <summary>
        /// Dirty notices are suppressed during load and element modification, so model-driven
        /// changes do not mark the document changed.
        /// </summary>
        protected void NotifyAppChanged(DeviceChangeType type)
        {
            if (_loading)
                return;
            EventAggregator?.GetEvent<EditorGotDirty>().Publish(EditorId);
        }

        /// <summary>
        /// Model Related events
        /// </summary>
        /// <param name="entry"></param>
        /// <param name="serviceProviders"></param>
        /// <param name="model"></param>
        public void LoadFromModel(App entry, ObservableCollection<DeviceServiceProviderVm> serviceProviders, BrivoViaDevice model)
        {
            // While _loading is set, NotifyAppChanged and EventsChanged do nothing, so loading
            // neither marks the editor dirty nor resets bindings. Every path after this line must
            // reach the reset at the end.
            _loading = true;
            // Layout comes first, then the definition properties. Their setters run with _loading
            // set, so none of them marks the editor dirty.
            LoadLayout(entry.Layout);

            AppName = entry.Name;
            Comment = entry.Comment;
            Target = entry.GetAppTarget();
            int port1;
            // A ManagementPort that does not parse becomes 0. Through the Port1 setter, Port2 and
            // Port3 then become 1 and 2.
            Port1 = Int32.TryParse(entry.ManagementPort, out port1) ? port1 : 0;
            // The canvas size feeds ViewWidth and ViewHeight, and each of those setters refreshes
            // the provider views.
            Size size = entry.ParseCanvasSize();
            ViewWidth = size.Width;
            ViewHeight = size.Height;

            // The services sub-view is loaded before the providers, because LoadAppProviders later
            // reads its ServiceProviders.
            DeviceServiceProvidersVm.Load(model);

            Bounds = entry.Bounds;
            Grid = entry.Grid;
            Enabled = entry.ParseAppEnabled();
            ShowWindow = entry.ParseAppShowWindow();
            LogToFile = entry.ParseLogToFile();
            BootUpEnabled = entry.ParseAppBootupEnabled();

            // Initialize blocks
            foreach (var block in entry.Blocks)
            {
                // Blocks load their points in LoadFromModel, and those points are then registered
                // in both binding stores.
                DeviceAppBlockVm dblock = AbFactory.CreateExport().Value;
                dblock.ElementType = AppElementType.AppBlock;
                dblock.AppId = Id;
                dblock.DeviceId = DeviceModelId;
                dblock.LoadFromModel(block);

                AppElements.Add(dblock);

                _bindingPoints.AddRange(dblock.InPoints);
                _bindingPoints.AddRange(dblock.OutPoints);
                // Same first-wins registration as in block adding. The scan is repeated for every
                // block, so the cost grows with the square of the point count.
                foreach (DeviceAppBindingPointVm bindingPoint in _bindingPoints)
                {
                    if (!_bindingPointsDictionary.ContainsKey(bindingPoint.PointQualifiedName))
                    {
                        _bindingPointsDictionary.Add(bindingPoint.PointQualifiedName, bindingPoint);
                    }
                }
            }
            // Initialize events
            foreach (Event @event in entry.Events)
            {
                // Each loaded event gets a new id. Bindings are matched to events by name, and the
                // ids are copied onto the points from these instances.
                var sts = new DeviceAppEventVm();
                sts.Initialize(EventAggregator, ComponentResolver, Id, Guid.NewGuid());
                sts.LoadFromModel(@event);
                AppEvents.Add(sts);
            }

            // Initialize serice providers
            LoadAppProviders(DeviceServiceProvidersVm.ServiceProviders);

            // Load Bindings
            foreach (Binding binding in entry.Bindings)
            {
                // Bindings are matched by event name and target qualified name. A binding whose
                // event or point is missing is skipped without any message.
                DeviceAppEventVm appEvent = AppEvents.FirstOrDefault(ev => ev.Name == binding.Event);
                DeviceAppBindingPointVm point = _bindingPoints.FirstOrDefault(ev => ev.PointQualifiedName == binding.Target);
                if (appEvent != null && point != null)
                {
                    point.EventName = appEvent.Name;
                    point.EventComment = appEvent.Comment;
                    point.EventId = appEvent.EventId;
                }
            }

            // A second pass over the bindings marks a provider as initially selected when one of
            // its services has a qualified name that a binding targets.
            foreach (Binding binding in entry.Bindings)
            {
                foreach (var entry2 in AppAllProviders.View)
                {
                    if (entry2 is DeviceAppProviderVm provider)

                        foreach (var provServiceEntry in provider.BindedProvider.Services)
                        {
                            if (provServiceEntry.QualifiedName == binding.Target)
                            {
                                provider.InitialySelected();
                            }
                        }
                }
            }

            //Load Connectors
            foreach (Editors.Infrastructure.Models.DeviceDefinition.DeviceConnector connector in entry.DeviceConnectors)
            {
                DeviceConnectorVm dagConnector = _connectorFactory.CreateExport().Value;
                // Each connector is built from its model with this view model as the owner and the
                // app id, then set to edit mode.
                dagConnector.Initialize(connector, this, Id);
                dagConnector.EditorType = EditorType.DeviceEditor;
                Connectors.Add(dagConnector);
            }

            // The init sequence is built only from blocks. SortAndUpdate then orders it from the
            // loaded data rather than by insertion order.
            foreach (var element in AppElements)
            {
                if (element.ElementType == AppElementType.AppBlock)
                {
                    InitSequence.Add(element);
                }
            }

            // The init sequence is ordered from the loaded data rather than by the order in which
            // blocks were added.
            InitSequence.SortAndUpdate();

            _loading = false;
        }

        /// <summary>
        /// If AppEventHandler rejects the block, for example because of a target mismatch, the
        /// providers are still loaded.
        /// </summary>
        public void LoadFromAbType(string abSourceFile, ObservableCollection<DeviceServiceProviderVm> serviceProviders)
        {
            // Goes through the event aggregator, so the block is added by AppEventHandler with the
            // same target checks as a user drop.
            EventAggregator.GetEvent<AppEvent>().Publish(new AppEventPayload()
            {
                AppId = Id,
                DropX = 100,
                DropY = 100,
                SourceFile = abSourceFile,
                Type = AppEventType.Add
            });

            LoadAppProviders(serviceProviders);
        }

        /// <summary>
        /// Each provider element takes the service provider's Id, so rename events that carry that
        /// id find the element.
        /// </summary>
        public void LoadAppProviders(IEnumerable<DeviceServiceProviderVm> serviceProviders)
        {
            foreach (var servProvider in serviceProviders)
            {
                DeviceAppProviderVm dapp = ApFactory.CreateExport().Value;
                dapp.ElementType = AppElementType.AppProvider;
                dapp.AppId = Id;
                dapp.Id = servProvider.Id;
                dapp.DeviceId = DeviceModelId;
                dapp.LoadFromProvider(servProvider);
                AppElements.Add(dapp);

                _bindingPoints.AddRange(dapp.InPoints);
                _bindingPoints.AddRange(dapp.OutPoints);
                // Providers register their points with the same first-wins rule as blocks.
                foreach (DeviceAppBindingPointVm bindingPoint in _bindingPoints)
                {
                    if (!_bindingPointsDictionary.ContainsKey(bindingPoint.PointQualifiedName))
                    {
                        _bindingPointsDictionary.Add(bindingPoint.PointQualifiedName, bindingPoint);
                    }
                }
            }
        }


        /// <summary>
        /// Writes the app definition into the given model. Only Port1 is saved, as ManagementPort,
        /// and ViewWidth and ViewHeight are saved together as DesignSize.
        /// </summary>
        public void SaveToModel(ref App app)
        {
            SaveLayout(app.Layout);
            app.Name = AppName;
            app.Comment = Comment;
            app.ManagementPort = Port1.ToString(CultureInfo.InvariantCulture);
            app.Target = Target.ToString();
            // With the invariant culture, a width of 800 and a height of 600 give "800,600".
            app.DesignSize = new Size(ViewWidth, ViewHeight).ToString(CultureInfo.InvariantCulture);
            app.Bounds = Bounds;
            app.Grid = Grid;
            app.Enabled = Enabled.ToString(CultureInfo.InvariantCulture);
            app.LogToFile = LogToFile.ToString(CultureInfo.InvariantCulture);
            app.ShowWindow = ShowWindow.ToString(CultureInfo.InvariantCulture);
            // Unlike the other flags, this one is formatted with the UI culture.
            app.BootUpEnabled = BootUpEnabled.ToString(CultureInfo.CurrentUICulture);

            // Blocks are cleared first; bindings, events and connectors are appended to whatever
            // the passed-in app already holds.
            app.Blocks.Clear();
            foreach (DeviceAppElementVm element in AppElements)
            {
                switch (element.ElementType)
                {
                    case AppElementType.AppBlock:
                        Block block = new Block();
                        (element as DeviceAppBlockVm)?.SaveToModel(ref block);
                        app.Blocks.Add(block);
                        break;
                    case AppElementType.AppProvider:
                        break;
                    default:
                        break;
                }
            }
            // Provider elements update their bindings before the binding points are read.
            foreach (DeviceAppElementVm element in AppElements)
            {
                if (element.ElementType == AppElementType.AppProvider)
                {
                    (element as DeviceAppProviderVm)?.UpdateBindings();
                }
            }
            // A binding is written only for a point that has an event and passes the provider
            // check.
            foreach (DeviceAppBindingPointVm point in _bindingPoints)
            {

                // App-type points always qualify. A service point is written only when its
                // provider name matches a provider shown in AppAllProviders.
                var proFlag = point.TargetType == BindingTargetType.app;
                //Updated the Service Conditional flag for specific target service and Provider Mode
                if (!proFlag)
                {
                    foreach (object entry in AppAllProviders.View)
                    {
                        if (entry is DeviceAppProviderVm prov)

                            if (prov.Name == point.BindedService.Provider)
                            {
                                proFlag = true;
                            }
                    }
                }
                if (point.HasEvent && proFlag)
                {
                    app.Bindings.Add(new Binding()
                    {
                        Event = point.EventName,
                        Target = point.PointQualifiedName,
                        BindingType = point.TargetType.ToString(),
                        MapType = String.IsNullOrEmpty(point.MapType) ? AppEvents.FirstOrDefault(x => x.Name == point.EventName)?.MapType : point.MapType
                    });
                }
            }

            // Each event is written before the check, but only events named by some point reach
            // the model.
            foreach (DeviceAppEventVm entry in AppEvents)
            {
                var appEvent = new Event();
                entry.SaveToModel(ref appEvent);
                // Events are saved only if some binding point still carries their name.
                if (_bindingPoints.Any(x => x.EventName == appEvent.Name))
                {
                    app.Events.Add(appEvent);
                }
            }

            foreach (DeviceConnectorVm dagConnector in Connectors)
            {
                Editors.Infrastructure.Models.DeviceDefinition.DeviceConnector connector = new Editors.Infrastructure.Models.DeviceDefinition.DeviceConnector();
                if (!String.IsNullOrEmpty(dagConnector.Source))
                {
                    // Endpoint names are split on '.'. Index 0 is the block or provider and index
                    // 1 the element; a name without a dot throws here.
                    var src = dagConnector.Source.Split('.');
                    connector.Terminal.AppBlock = src[0];
                    // Example: "Pump1.Start" gives AppBlock "Pump1" and Element "Start". Parts
                    // after a second dot are not saved.
                    connector.Terminal.Element = src[1];
                    connector.Terminal.MinLength = dagConnector.GetSegmentLen(SegmentBehaviour.Source).ToString(CultureInfo.InvariantCulture);
                    connector.Terminal.Type = TerminalType.Source;
                    connector.Terminal.BindingType = dagConnector.SourceBindingType;
                }
                if (!String.IsNullOrEmpty(dagConnector.Destination))
                {
                    var dest = dagConnector.Destination.Split('.');
                    connector.Terminal1.AppBlock = dest[0];
                    connector.Terminal1.Element = dest[1];
                    connector.Terminal1.MinLength = dagConnector.GetSegmentLen(SegmentBehaviour.Destination).ToString(CultureInfo.InvariantCulture);
                    connector.Terminal1.Type = TerminalType.Destination;
                    connector.Terminal1.BindingType = dagConnector.DestinationBindingType;
                }

                // Only fixed path points are saved, with invariant-culture coordinates.
                foreach (ConnectorPointVm point in dagConnector.Points.Where(point => point.PointType == ConnectorPointType.FixedPoint))
                {
                    connector.Points.Add(new Location()
                    {
                        X = point.X.ToString(CultureInfo.InvariantCulture),
                        Y = point.Y.ToString(CultureInfo.InvariantCulture)
                    });
                }

                // A connector with no fixed path points gets one midpoint when exactly two
                // clamped trunk points exist. For example, X values 10 and 31 give centerX 20,
                // truncated, at the first point's Y.
                if (!connector.Points.Any())
                {
                    List<ConnectorPointVm> points = dagConnector.Points.Where(pt => pt.Behaviour == ConnectorPointBehaviour.ClampedSource).ToList();
                    if (points.Count == 2)
                    {
                        ConnectorPointVm p1 = points[0];
                        ConnectorPointVm p2 = points[1];
                        var centerX = (int)((p1.X + p2.X) / 2);
                        connector.Points.Add(new Location()
                        {
                            X = centerX.ToString(CultureInfo.InvariantCulture),
                            Y = p1.Y.ToString(CultureInfo.InvariantCulture)
                        });
                    }
                }
                app.DeviceConnectors.Add(connector);
            }
        }

        public void ShowSelectionProperties()
        {
            // Precedence for the property grid: the selected element first, then the service of a
            // selected provider point label, and otherwise the app itself.
            DeviceAppElementVm element = AppElements.FirstOrDefault(el => el.IsSelected);
            if (element != null)
            {
                switch (element.ElementType)
                {
                    case AppElementType.AppBlock:
                        PropertyGrid.AttachToObject(element);
                        return;
                    case AppElementType.AppProvider:
                        DeviceAppProviderVm provider = element as DeviceAppProviderVm;
                        PropertyGrid.AttachToObject(provider?.BindedProvider);
                        return;
                    default:
                        break;
                }
            }

            foreach (DeviceAppBindingPointVm point in _bindingPoints)
            {
                if (point.LabelSelected)
                {
                    DeviceAppElementVm parentElement = AppElements.FirstOrDefault(el => el.InPoints.Contains(point) || el.OutPoints.Contains(point));
                    if (parentElement != null && parentElement.ElementType == AppElementType.AppProvider)
                    {
                        PropertyGrid.AttachToObject(point.BindedService);
                        return;
                    }
                }
            }
            PropertyGrid.AttachToObject(this);
        }

        /// <summary>
        /// Builds the list of kept events, then removes every other event from AppEvents, which in
        /// turn triggers EventsChanged.
        /// </summary>
        private void DeleteUnUsedEvents()
        {
            DeviceAppEventsVm usedEvent = new DeviceAppEventsVm();
            foreach (DeviceAppEventVm entry in AppEvents)
            {
                if (_bindingPoints.Any(x => x.EventName == entry.Name))
                {
                    usedEvent.Add(entry);
                }
            }
            // Kept events are matched by name against binding points, so an event is dropped once
            // no point carries its name.
            AppEvents.RemoveAll(x => !usedEvent.Contains(x));
        }

        private void ClearSelectionImpl()
        {
            // Clearing the selection makes the editor active first, which publishes the toolbox
            // event and refreshes the property grid.
            if (IsActive == false)
            {
                IsActive = true;
            }

            foreach (DeviceAppElementVm element in AppElements)
            {
                element.IsSelected = false;
            }

            foreach (DeviceAppBindingPointVm point in _bindingPoints)
            {
                point.IsSelected = false;
                point.LabelSelected = false;
            }

            foreach (DeviceConnectorVm connector in Connectors)
            {
                connector.Selected = false;
            }

            foreach (DeviceServiceProviderVm provider in DeviceServiceProvidersVm.ServiceProviders)
            {
                provider.IsSelected = false;
            }

            foreach (DeviceServiceVm serviceEntry in DeviceServiceProvidersVm.AllServices)
            {
                serviceEntry.IsSelected = false;
            }
        }


        /// <summary>
        /// Accepts only block elements, so the blocks view never shows providers.
        /// </summary>
        private static void AppBlocks_Filter(object sender, FilterEventArgs e)
        {
            if (e.Item is DeviceAppElementVm item)
            {
                e.Accepted = item.ElementType == AppElementType.AppBlock;
            }
            else
            {
                e.Accepted = false;
            }
        }

        /// <summary>
        /// The in-provider and out-provider views accept the same set of items, namely every
        /// provider element.
        /// </summary>
        private static void AppInProviders_Filter(object sender, FilterEventArgs e)
        {
            if (e.Item is DeviceAppProviderVm)
            {
                e.Accepted = true;
            }
            else
            {
                e.Accepted = false;
            }
        }

        private static void AppOutProviders_Filter(object sender, FilterEventArgs e)
        {
            if (e.Item is DeviceAppProviderVm)
            {
                e.Accepted = true;
            }
            else
            {
                e.Accepted = false;
            }
        }

        /// <summary>
        /// Items that are not providers are rejected. The handler never sets e.Accepted to true, so
        /// providers keep the default acceptance.
        /// </summary>
        private static void AppAllProviders_Filter(object sender, FilterEventArgs e)
        {
            if (!(e.Item is DeviceAppProviderVm))
            {
                e.Accepted = false;
            }
        }

        /// <summary>
        /// Each point is set up against the start point's map type and direction together with its
        /// own. The start point itself is included.
        /// </summary>
        private void SelectTargetEndpoints(string qName)
        {
            DeviceAppBindingPointVm bindigPoint = GetEndPoint(qName);

            if (bindigPoint == null)
            {
                return;
            }

            foreach (DeviceAppBindingPointVm ep in _bindingPoints)
            {
                ep.SetupFor(bindigPoint.MapType, ep.MapType, bindigPoint.IsInput, ep.IsInput);
            }
        }

        private void EnterToolModeHandler(object tei)
        {
            // Throws if the payload is not a binding point, because the cast result is used
            // without a null check.
            DeviceAppBindingPointVm point = tei as DeviceAppBindingPointVm;
            if (point.AppId != this.Id)
                return;

            // Tool mode does nothing while the editor is inactive.
            if (IsActive == false)
            {
                return;
            }

            // Entering tool mode marks the editor dirty even when no connector is completed.
            NotifyAppChanged(DeviceChangeType.AppDefinition);
            ToolCursor = Cursors.Pen;
            // A connector already in progress means this click is on its second point.
            if (_editedConnector != null)
            {
                if (point.HasEvent)
                {
                    DeviceAppEventVm pointevent = AppEvents.FirstOrDefault(x => x.Name == point.EventName);
                    // When the target point already has an event, every point bound to the
                    // temporary event is rebound to the target's event, so the two event groups
                    // merge into one.
                    if (IsInValidConnectors(TempAppEvent, pointevent.MapType))
                        return;
                    _bindingPoints.Where(x => x.EventName == TempAppEvent.Name).ToList().ForEach(x =>
                    {
                        x.ResetBinding();
                        x.BindToEvent(pointevent);
                    });
                    // The connector takes the target point's event name, then attaches its second
                    // end to that point.
                    _editedConnector.EventName = point.EventName;
                    _editedConnector.ConnectToEndPoint(point.PointQualifiedName);
                }
                else
                {
                    // A temporary event created without a map type takes the map type of the first
                    // point it is dropped on.
                    if (TempAppEvent.MapType == null)
                    {
                        foreach (DeviceAppEventVm eventEntry in AppEvents)
                        {
                            if (eventEntry.EventId == TempAppEvent.EventId)
                            {
                                eventEntry.MapType = point.MapType;
                            }
                        }
                    }
                    if (IsInValidConnectors(TempAppEvent, point.MapType))
                        return;
                    // The target point joins the temporary event, so both ends now carry the same
                    // event.
                    point.BindToEvent(TempAppEvent);

                    _editedConnector.EventName = point.EventName;
                    _editedConnector.ConnectToEndPoint(point.PointQualifiedName);
                }
            }
            else
            {
                // First click on a point: it gets a uniquely named event (for example
                // "Event_Start", or a variant if that name exists) before the connector starts, so
                // the connector always has an event name to carry.
                if (!point.HasEvent)
                {
                    DeviceAppEventVm appEvent = new DeviceAppEventVm();
                    appEvent.Initialize(EventAggregator, ComponentResolver, Id, Guid.NewGuid());
                    appEvent.Name = HelperTools.GenerateUniqueName(AppEvents.Select(ev => ev.Name).ToList(),
                        "Event_" + point.PointName);
                    appEvent.MapType = point.MapType;
                    AppEvents.Add(appEvent);
                    point.BindToEvent(appEvent);
                }

                // Picks up either the newly created event or the event the point already had.
                TempAppEvent = AppEvents.FirstOrDefault(x => x.Name == point.EventName);
                _editedConnector = _connectorFactory.CreateExport().Value;
                // A connector started by drawing has no model to load from.
                _editedConnector.Initialize(null, this, this.Id);
                _editedConnector.EditorType = EditorType.DeviceEditor;
                _editedConnector.EventName = point.EventName;
                _editedConnector.ConnectToEndPoint(point.PointQualifiedName);
                // Filters every endpoint against the map type and direction of the starting point,
                // so only compatible targets accept the drop.
                SelectTargetEndpoints(point.PointQualifiedName);
                // The connector is added only after it is connected to its start point, so the
                // collection change that marks the editor dirty sees a connector with a source.
                Connectors.Add(_editedConnector);
            }
        }

        /// <summary>
        /// Cancels the connector being drawn when the map type of the point does not match the event
        /// </summary>
        /// <param name="Tempevent">Temp App Event</param>
        /// <param name="PointMapType">Map type</param>
        /// <returns>True if the map types do not match</returns>
        private bool IsInValidConnectors(DeviceAppEventVm Tempevent, String PointMapType )
        {
            // Only rejects when both sides carry a map type and they differ; an event with no map
            // type yet, or a point with none, is accepted. On rejection the in-progress connector,
            // any events left unbound and the endpoint filtering are all torn down before
            // returning true.
            if (Tempevent.MapType != null && !string.IsNullOrEmpty(PointMapType) && PointMapType != Tempevent.MapType)
            {
                DeleteUnConnectedConnectors();
                _editedConnector = null;
                ToolCursor = Cursors.Arrow;
                DeleteUnUsedEvents();
                EnableAllEndpoints(); 
                return true;
            }
            return false;
        }

        /// <summary>
        /// Used when a drawn connector is finished or rejected. Only the connector being drawn is
        /// examined.
        /// </summary>
        private void DeleteUnConnectedConnectors()
        {
            // A connector missing either end is discarded. Its remaining end is reset only when no
            // other connector still uses it.
            if (_editedConnector.Source == null || _editedConnector.Destination == null)
            {
                Connectors.Remove(_editedConnector);
                bool outPointUsed = Connectors.Any(x => x.Source == _editedConnector.Source || x.Destination == _editedConnector.Destination);
                if (_editedConnector.Source != null && !outPointUsed)
                {
                    _bindingPoints.Where(x => x.PointQualifiedName == _editedConnector.Source).ToList().ForEach(x =>
                    {
                        x.ResetBinding();
                        x.Connected = false;
                    });
                    _editedConnector.DeInitialize();
                }
                if (_editedConnector.Destination != null && !outPointUsed)
                {
                    _bindingPoints.Where(x => x.PointQualifiedName == _editedConnector.Destination).ToList().ForEach(x =>
                    {
                        x.ResetBinding();
                        x.Connected = false;
                    });
                    _editedConnector.DeInitialize();
                }

            }
        }

        /// <summary>
        /// Any change to a connector of this app marks the editor dirty.
        /// </summary>
        private void OnDeviceConnectorChange(ConnectorInfo obj)
        {
            if (obj.AppId != this.Id)
                return;
            NotifyAppChanged(DeviceChangeType.AppDefinition);
        }
        /// <summary>
        /// Undoes the endpoint setup done by SelectTargetEndpoints, so every point accepts
        /// connections again.
        /// </summary>
        private void EnableAllEndpoints()
        {
            foreach (DeviceAppBindingPointVm entry in _bindingPoints)
                entry.SetupForAnything();
        }

        /// <summary>
        /// Starts editing an existing connector from one of its ends. The source is preferred and
        /// the destination is used when the source is empty; with no ends, or an unregistered end,
        /// editing does not start.
        /// </summary>
        private void OnEditConnection(ToolEventInfo tei)
        {
            // A second edit request is ignored while another connector is being drawn or edited.
            if (_editedConnector != null)
            {
                return;
            }

            _editedConnector = Connectors.FirstOrDefault(entry => entry.Id == tei.ConnectionId);
            if (_editedConnector != null)
            {
                string connectionEndPoint = _editedConnector.Source;
                if (string.IsNullOrEmpty(connectionEndPoint))
                {
                    connectionEndPoint = _editedConnector.Destination;
                }

                if (string.IsNullOrEmpty(connectionEndPoint))
                {
                    return;
                }

                DeviceAppBindingPointVm ep = GetEndPoint(connectionEndPoint);
                if (ep == null)
                {
                    return;
                }

                // Compatible targets are set up from the existing end before the connector enters
                // edit mode at the given point.
                SelectTargetEndpoints(connectionEndPoint);

                _editedConnector.EditFromPoint(tei.ConnectionPointId);
            }
        }

        /// <summary>
        /// Adds or moves path points on the connector being drawn, only for this app and only while
        /// the editor is active.
        /// </summary>
        private void ToolEventHandler(ToolEventInfo tei)
        {
            if (tei.appId != this.Id)
                return;

            if (IsActive == false)
            {
                return;
            }

            // Tool events can arrive while _editedConnector is null. The resulting exception is
            // swallowed, so the event is dropped silently.
            try
            {
                switch (tei.Type)
                {
                    case ToolType.AddConnectionPathPoint:
                        _editedConnector.AddPathPoint(tei.MousePoint);
                        break;

                    case ToolType.MovePathPoint:
                        _editedConnector.MoveFloatingPoint(tei);
                        break;
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Ends connector drawing. With EndConnection, the path is closed and a connector missing
        /// an end is discarded.
        /// </summary>
        private void ExitToolModeHandler(ToolEventInfo tei)
        {
            if (IsActive == false)
            {
                return;
            }

            if (_editedConnector == null)
            {
                return;
            }

            // Only EndConnection finishes the path; for other exit types the connector is kept as
            // it is.
            if (tei.Type == ToolType.EndConnection)
            {
                _editedConnector.EndPath();
                DeleteUnConnectedConnectors();
            }

            // Update end point names with event
            foreach (DeviceConnectorVm dagConnector in Connectors)
            {
                // Only connectors with both ends and an event name copy that name onto both end
                // points and mark them as having an event.
                if (dagConnector.Source != null && dagConnector.Destination != null && !String.IsNullOrEmpty(dagConnector.EventName))
                {
                    _bindingPoints.Where(x => x.PointQualifiedName == dagConnector.Source).ToList().ForEach(x =>
                    {
                        x.EventName = dagConnector.EventName;
                        x.HasEvent = true;
                    });
                    _bindingPoints.Where(x => x.PointQualifiedName == dagConnector.Destination).ToList().ForEach(x =>
                    {
                        x.EventName = dagConnector.EventName;
                        x.HasEvent = true;
                    });
                }
            }
            // Cleanup runs for every exit: events that no point names are removed, and all
            // endpoints are enabled again.
            DeleteUnUsedEvents();
            EnableAllEndpoints();
            // Clearing the edited connector ends tool mode. EnterToolModeHandler and
            // OnEditConnection both branch on whether this field is null.
            _editedConnector = null;
            ToolCursor = Cursors.Arrow;
        }

        #region Drag Multi-Selection

        public void UpdateDragSelectionRect(Point pt1, Point pt2)
        {
            double x, y, width, height;
            // Normalises two drag corners in any order. For example, (50,10) and (20,40) give a
            // box at (20,10), 30 wide and 30 tall.
            if (pt2.X < pt1.X)
            {
                x = pt2.X;
                width = pt1.X - pt2.X;
            }
            else
            {
                x = pt1.X;
                width = pt2.X - pt1.X;
            }

            if (pt2.Y < pt1.Y)
            {
                y = pt2.Y;
                height = pt1.Y - pt2.Y;
            }
            else
            {
                y = pt1.Y;
                height = pt2.Y - pt1.Y;
            }

            DragElementLeft = x;
            DragElementTop = y;

            DragBorderWidth = width;
            DragBorderHeight = height;
        }

        /// <summary>
        /// Selects blocks and connectors that fall within the dragged box, then reports the
        /// selection change. Example: DragElementLeft 200 and DragBorderWidth 100 give left 104,
        /// width 80 and right 184, and connector points are tested between X 200 and 280.
        /// </summary>
        public void ApplyDragSelectionRect()
        {
            DragCanvas = Visibility.Collapsed;

            string epToKeep = "";

            // This hack is now needed to be able to fit a device inside the selection box
            double left = DragElementLeft - 96;
            double top = DragElementTop;
            // Widths above 30 shrink by 20, so 100 becomes 80. A width of 30 or less is used
            // unchanged.
            double width = DragBorderWidth > 30 ? DragBorderWidth - 20 : DragBorderWidth;
            double height = DragBorderHeight;

            Rect selcetionRect = new Rect(left, top, width, height);

            double right = left + width;
            double bottom = top + height;

            foreach (DeviceAppElementVm component in AppElements.Where(el => el.ElementType == AppElementType.AppBlock))
            {
                // Example: a block with three in points and two out points uses its last in point.
                // With two of each, the out-point branch runs second and wins.
                if (component.InPoints.Count > 0 && component.InPoints.Count >= component.OutPoints.Count)
                {
                    epToKeep = String.Format("{0}.{1}",
                        component.Name,
                        component.InPoints.Last().PointName);
                }

                // A block is represented by the last point of its longer point list; on a tie, the
                // last out point is used.
                if (component.OutPoints.Count > 0 && component.OutPoints.Count >= component.InPoints.Count)
                {
                    epToKeep = String.Format("{0}.{1}",
                        component.Name,
                        component.OutPoints.Last().PointName);
                }

                // The chosen point's Y decides the height of the block's hit box.
                Point ep = GetEndPointConnectionPoint(epToKeep);
                // The hit box is 70 wide and reaches from the block top to the chosen point plus
                // 10. An unknown point gives Y 0.
                Rect epRect = new Rect(component.Left, component.Top, 70, Math.Abs(ep.Y - component.Top) + 10);
                // The result is discarded; selection uses IntersectsWith below.
                Rect.Intersect(selcetionRect, epRect);

                if (selcetionRect.IntersectsWith(epRect))
                {
                    component.IsSelected = true;
                }
            }

            foreach (DeviceConnectorVm dagConnector in Connectors)
            {
                // A connector is selected when any of its path points lies strictly inside the
                // box, shifted back by 96 in X.
                if (dagConnector.Points.Any(point => point.X > left + 96 && point.X < right + 96 && point.Y > top && point.Y < bottom))
                {
                    dagConnector.Selected = true;
                }
            }

            // Listeners are told that the selection changed, even when nothing fell inside the
            // box.
            EventAggregator?.GetEvent<EditorSelectionChanged>().Publish(EditorId);
        }

        #endregion
    }
}
