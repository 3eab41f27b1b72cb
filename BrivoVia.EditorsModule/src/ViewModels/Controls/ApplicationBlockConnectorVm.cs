/*
 * View model for one connector line in an application block diagram. It keeps an ordered list of
 * points and rebuilds the segment list from neighbouring points each time the path changes. Calls
 * to Initialize set the connector up, either from a stored Connector or empty for drawing. Mouse
 * tools then drive the path through MoveFloatingPoint, AddPathPoint, EndPath and
 * ConnectToEndPoint. Events from the aggregator keep the path and its two stub ends in step with
 * moved or added end points. Most edits publish an ApplicationEvent Changed for the owning
 * application unless _loading is set.
 */
using System;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.ComponentModel.Composition;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using BrivoVia.Editors.Infrastructure.ABDefinition;
using BrivoVia.EditorsModule.Events;
using BrivoVia.EditorsModule.Services;
using BrivoVia.EditorsModule.Services.Controls;
using BrivoVia.Editors.Infrastructure.FBDefinition;
using BrivoVia.Infrastructure.Common;
using Prism.Events;
using Prism.Mvvm;
using Prism.Regions;
using BrivoVia.Infrastructure.Utilities;

namespace BrivoVia.EditorsModule.ViewModels.Controls
{
    /// <summary>
    /// NonShared creation means each import or factory export gets its own connector instance, so
    /// path state is never shared between two lines.
    /// </summary>
    [Export]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public class ApplicationBlockConnectorVm : BindableBase
    {
        /// <summary>
        /// Qualified end point name in the form "FunctionBlock.InterfaceElement"; null or empty
        /// while the source end is still open.
        /// </summary>
        private string _source;
        private string _destination;
        /// <summary>
        /// True only when both Source and Destination are set, as computed in ConnectToEndPoint.
        /// </summary>
        private bool _isConnected;
        private bool _selected;
        private AppConnectorType _connectorType;
        private EditorType _editorType;
        /// <summary>
        /// Lookup of end points by qualified name or canvas location, supplied in Initialize;
        /// methods that attach ends dereference it, so Initialize must run first.
        /// </summary>
        private IAppEndPoints _endPoints;
        private readonly IEventAggregator _eventAggregator;
        private readonly ISnapService _snapService;
        /// <summary>
        /// Coordinate distance below which two values count as equal, used for duplicate detection
        /// and for deciding whether two neighbours already share an axis.
        /// </summary>
        private const double Tolerance = 0.1;
        /// <summary>
        /// Direction the path is being drawn in: true grows points at the end of Points away from a
        /// source, false grows them at the front away from a destination. MoveFloatingPoint and
        /// EndPath read it.
        /// </summary>
        private bool _sourceToDestination;
        /// <summary>
        /// Smallest horizontal stub length; it seeds the stub lengths and gives the MinX and MaxX
        /// limits on the marginal points.
        /// </summary>
        private const int MinConnectorLen = 24;
        /// <summary>
        /// Id of the owning application; event handlers compare it so connectors of other
        /// applications ignore the traffic.
        /// </summary>
        private Guid _appId;

        /// <summary>
        /// Ordered path from the source end to the destination end; after RegenerateSegments,
        /// segment i joins Points[i] and Points[i + 1].
        /// </summary>
        public ObservableCollection<ConnectorPointVm> Points { get; set; }

        /// <summary>
        /// Derived from Points and rebuilt wholesale by RegenerateSegments, so segment objects are
        /// not kept across path edits.
        /// </summary>
        public ObservableCollection<ConnectorSegmentVm> Segments { get; set; }

        /// <summary>
        /// Shown read-only in a property grid; every set publishes Changed unless _loading is set,
        /// so the three-step concatenation in LoadFromConnector stays silent.
        /// </summary>
        [ReadOnly(true)]
        [Description("Connector source")]
        [Category("Definition")]
        [DisplayName("Source")]
        public string Source {
            get { return _source; }
            set {
                SetProperty(ref _source, value);
                ApplicationChanged();
            }
        }

        [ReadOnly(true)]
        [Description("Connector destination")]
        [Category("Definition")]
        [DisplayName("Destination")]
        public string Destination {
            get { return _destination; }
            set {
                SetProperty(ref _destination, value);
                ApplicationChanged();
            }
        }

        [ReadOnly(true)]
        [Description("Connector id")]
        [Category("Internal")]
        [DisplayName("ID")]
        public Guid Id { get; }

        public bool IsConnected {
            get { return _isConnected; }
            set {
                SetProperty(ref _isConnected, value);
                ApplicationChanged();
            }
        }

        /// <summary>
        /// Selection is copied onto every current segment, and RegenerateSegments copies it onto
        /// new ones, so highlighting survives a rebuild.
        /// </summary>
        public bool Selected {
            get { return _selected; }
            set {
                SetProperty(ref _selected, value);
                SelectSegments();
            }
        }

        /// <summary>
        /// Setting the type rebuilds all segments so they take the colour from TypeToColor, then
        /// merges collinear segments, then publishes Changed.
        /// </summary>
        public AppConnectorType ConnectorType {
            get { return _connectorType; }
            set {
                SetProperty(ref _connectorType, value);
                RegenerateSegments();
                JoinSegments();
                ApplicationChanged();
            }
        }

        /// <summary>
        /// Set when an end is attached; IsInVaidConnector compares the two values.
        /// </summary>
        public AllDataTypes SourceDataType { get; set; }

        public AllDataTypes DestinationDataType { get; set; }

        public EditorType EditorType {
            get { return _editorType; }
            set { SetProperty(ref _editorType, value); }
        }

        /// <summary>
        /// Factories give a fresh segment or point view model per call; each created item is then
        /// bound to this connector through Initialize(Id, _appId).
        /// </summary>
        [Import]
        private ExportFactory<ConnectorSegmentVm> SegmentFactory { get; set; }

        [Import]
        private ExportFactory<ConnectorPointVm> PointFactory { get; set; }
        /// <summary>
        /// While true, ApplicationChanged publishes nothing, so bulk loading and reacting to
        /// element moves do not raise a Changed per property set or collection edit.
        /// </summary>
        public bool _loading;
        /// <summary>
        /// Stub lengths used by GetSegmentLen when no Source or Destination segment exists yet;
        /// LoadFromConnector can replace them with a terminal's MinLength.
        /// </summary>
        private double _sourceConLength = MinConnectorLen;
        private double _destinationConLength = MinConnectorLen;

        /// <summary>
        /// Only sets the id and empty collections; collection handlers and event subscriptions are
        /// added later in Initialize.
        /// </summary>
        [ImportingConstructor]
        public ApplicationBlockConnectorVm(IEventAggregator eventAggregator, ISnapService snapService)
        {
            _snapService = snapService;
            _eventAggregator = eventAggregator;
            Id = Guid.NewGuid();
            Points = new ObservableCollection<ConnectorPointVm>();
            Segments = new ObservableCollection<ConnectorSegmentVm>();
        }

        /// <summary>
        /// Must be called once before use and paired with DeInitialize, which removes the same
        /// handlers and subscriptions.
        /// </summary>
        public void Initialize(Connector connector, IAppEndPoints ep, Guid appId)
        {
            _endPoints = ep;
            _appId = appId;
            _loading = false;
            Points.CollectionChanged += CollectionChanged;
            Segments.CollectionChanged += CollectionChanged;
            // Subscriptions are made before loading, so the instance is already listening while
            // the stored path is built.
            _eventAggregator.GetEvent<ApplicationConnection>().Subscribe(ConnectorEventHandler);
            _eventAggregator.GetEvent<ApplicationEvent>().Subscribe(ApplicationEventHandler);

            // With no stored connector the backing fields are set directly, so no Changed is
            // published and no segments are built for the new empty connector.
            if (connector != null)
            {
                LoadFromConnector(connector);
            }
            else
            {
                _isConnected = false;
                _connectorType = AppConnectorType.Unknow;
            }
        }

        public void DeInitialize()
        {
            Points.CollectionChanged -= CollectionChanged;
            Segments.CollectionChanged -= CollectionChanged;
            _eventAggregator.GetEvent<ApplicationConnection>().Unsubscribe(ConnectorEventHandler);
            _eventAggregator.GetEvent<ApplicationEvent>().Unsubscribe(ApplicationEventHandler);
        }

        /// <summary>
        /// Any add, remove or clear on Points or Segments counts as an application change.
        /// </summary>
        private void CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            ApplicationChanged();
        }

        /// <summary>
        /// Runs with _loading set, so the many property sets and collection edits while rebuilding
        /// the stored path publish nothing.
        /// </summary>
        private void LoadFromConnector(Connector connector)
        {
            _loading = true;
            Terminal sourceTerminal = null;
            // The terminal roles are read from Type rather than position: Terminal is checked
            // first, Terminal1 second, and if neither is a source the Source name stays unset.
            if (connector.Terminal.Type == TerminalType.Source)
            {
                sourceTerminal = connector.Terminal;
            }
            else if (connector.Terminal1.Type == TerminalType.Source)
            {
                sourceTerminal = connector.Terminal1;
            }

            if (sourceTerminal != null)
            {
                // A name is built only when both parts are non-empty; for example "Pump1" and
                // "Start" give Source "Pump1.Start".
                if (!string.IsNullOrEmpty(sourceTerminal.FunctionBlock) && !string.IsNullOrEmpty(sourceTerminal.InterfaceElement))
                {
                    Source = sourceTerminal.FunctionBlock;
                    Source += ".";
                    Source += sourceTerminal.InterfaceElement;
                }

                // An empty MinLength keeps the 24 default; otherwise it is parsed with the
                // invariant culture, so "30.5" gives 30.5 whatever the UI locale, and text that is
                // not a number makes double.Parse throw.
                _sourceConLength = string.IsNullOrEmpty(sourceTerminal.MinLength) ? MinConnectorLen : double.Parse(sourceTerminal.MinLength, CultureInfo.InvariantCulture);
            }

            Terminal destinationTerminal = null;
            if (connector.Terminal.Type == TerminalType.Destination)
            {
                destinationTerminal = connector.Terminal;
            }
            else if (connector.Terminal1.Type == TerminalType.Destination)
            {
                destinationTerminal = connector.Terminal1;
            }

            if (destinationTerminal != null)
            {
                if (!string.IsNullOrEmpty(destinationTerminal.FunctionBlock) && !string.IsNullOrEmpty(destinationTerminal.InterfaceElement))
                {
                    Destination = destinationTerminal.FunctionBlock;
                    Destination += ".";
                    Destination += destinationTerminal.InterfaceElement;
                }

                _destinationConLength = string.IsNullOrEmpty(destinationTerminal.MinLength) ? MinConnectorLen : double.Parse(destinationTerminal.MinLength, CultureInfo.InvariantCulture);
            }

            // Points come first because RegenerateSegments derives segments from them, and
            // JoinSegments then merges neighbouring segments with the same orientation.
            LoadPoints(connector);
            RegenerateSegments();
            JoinSegments();
            _loading = false;
        }

        /// <summary>
        /// Appends one point per stored location; X or Y text that is not an integer becomes 0
        /// rather than failing the load.
        /// </summary>
        private void LoadPoints(Connector connector)
        {
            foreach (Location point in connector.Points)
            {
                int x;
                if (!int.TryParse(point.X, out x))
                {
                    x = 0;
                }

                int y;
                if (!int.TryParse(point.Y, out y))
                {
                    y = 0;
                }

                var p = PointFactory.CreateExport().Value;
                p.Initialize(Id, _appId);
                // Stored coordinates pass through the snap service before they are kept.
                p.X = _snapService.SnapHorizontalValue(x);
                p.Y = _snapService.SnapHorizontalValue(y);
                Points.Add(p);
            }

            // An end with no name is marked as an open EndPoint: the first point for a missing
            // source, the last for a missing destination.
            if (string.IsNullOrEmpty(Source))
            {
                var startPoint = Points.FirstOrDefault();
                if (startPoint != null)
                {
                    startPoint.PointType = ConnectorPointType.EndPoint;
                }
            }

            if (string.IsNullOrEmpty(Destination))
            {
                var endPoint = Points.LastOrDefault();
                if (endPoint != null)
                {
                    endPoint.PointType = ConnectorPointType.EndPoint;
                }
            }
        }

        /// <summary>
        /// Reacts to other elements: a moved end point drags the matching end along, and an added
        /// end point attaches the matching end and re-evaluates the connector type.
        /// </summary>
        private void ApplicationEventHandler(ApplicationEventPayload aep)
        {
            switch (aep.Type)
            {
                case ApplicationEventType.EndPointMoved:
                    // Qualified names are only unique within one application, so moves from
                    // other applications are ignored.
                    if (_appId != aep.AppId)
                    {
                        return;
                    }

                    // One connector may match on both ends, so both checks run. Passing true makes
                    // the new stub take the element's current Y instead of the old path's Y.
                    if (Source == aep.ElementQualifiedName)
                    {
                        ConnectToSource(_endPoints.GetEndPointConnectionPoint(aep.ElementQualifiedName), true);
                    }

                    if (Destination == aep.ElementQualifiedName)
                    {
                        ConnectToDestination(_endPoints.GetEndPointConnectionPoint(aep.ElementQualifiedName), true);
                    }
                    break;
                case ApplicationEventType.EndPointAdded:
                    // Suppresses change notifications while this connector attaches to an added
                    // end point; attaching is not an edit.
                    _loading = true;
                    // Unlike EndPointMoved, this case does not compare application ids, so only
                    // the qualified name decides whether this connector attaches.
                    if (Source == aep.ElementQualifiedName)
                    {
                        ConnectToSource(_endPoints.GetEndPointConnectionPoint(aep.ElementQualifiedName));
						
                        // The stub is rebuilt before the data type is known, and the type check
                        // below runs only if the end point can still be found.
                        var sourceEp = _endPoints.GetEndPoint(aep.ElementQualifiedName);
                        if (sourceEp != null)
                        {
                            SourceDataType = sourceEp.DataType;
                            sourceEp.Connected = true;
                            // Attaching a source means further drawing grows from the destination
                            // side of Points, as in ConnectToEndPoint.
                            _sourceToDestination = true;
                            // Mismatched data types mark the connector Invalid, which turns its
                            // segments red; otherwise the type follows the end point's element
                            // type.
                            if (IsInVaidConnector())
                            {
                                ConnectorType = AppConnectorType.Invalid;
                            }
                            else
                            {
                                ReadConnectorType(sourceEp);
                            }
                        }
                    }

                    if (Destination == aep.ElementQualifiedName)
                    {
                        ConnectToDestination(_endPoints.GetEndPointConnectionPoint(aep.ElementQualifiedName));
                        var destinationEp = _endPoints.GetEndPoint(aep.ElementQualifiedName);
                        if (destinationEp != null)
                        {
                            DestinationDataType = destinationEp.DataType;
                            destinationEp.Connected = true;
                            // Attaching a destination flips the drawing direction, so the open end
                            // is taken at the front of Points.
                            _sourceToDestination = false;
                            if (IsInVaidConnector())
                            {
                                ConnectorType = AppConnectorType.Invalid;
                            }
                            else
                            {
                                ReadConnectorType(destinationEp);
                            }
                        }
                    }

                    _loading = false;
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Connector edits from tools are filtered to this application; the payload's point or
        /// segment id then selects what is changed.
        /// </summary>
        private void ConnectorEventHandler(ConnectorEventInfo obj)
        {
            if (_appId != obj.AppId)
            {
                return;
            }

            switch (obj.Type)
            {
                // After a drag ends, coincident fixed points are merged and the segments rebuilt
                // and joined, so zero-length pieces left by the drag disappear.
                case AppConnectorEventType.EndMove:
                    RemoveAllPointDuplicates();
                    RegenerateSegments();
                    JoinSegments();
                    break;
                // A split inserts two coincident points; they stay separate until a later EndMove
                // or SegmentMove merges any that are still coincident.
                case AppConnectorEventType.SegmentSplit:
                    SplitSegment(obj.SegmentId, obj.PointValue);
                    break;
                // During a drag only neighbours are realigned; segments are not rebuilt until the
                // drag ends.
                case AppConnectorEventType.Move:
                    AlignSegments(obj.PointId);
                    break;
                case AppConnectorEventType.SegmentMove:
                    RemoveAllPointDuplicates();
                    RegenerateSegments();
                    JoinSegments();
                    break;
            }
        }

        private void SelectSegments()
        {
            foreach (var segment in Segments)
            {
                segment.Selected = _selected;
            }
        }

        /// <summary>
        /// Replaces the source-side stub with three points at the front of Points. For source
        /// (100,50), length 24 and an old first point at Y 80 the path starts (100,50), (124,50),
        /// (124,80).
        /// </summary>
        private void ConnectToSource(Point sourcePoint, bool isElementMoved = false)
        {
            // The length is read before the old stub points are removed, so a stub the user
            // stretched keeps its length when rebuilt.
            var sourceLen = GetSegmentLen(SegmentBehaviour.Source);

            // Source stub points are ClampedPoint, so this removes the old source stub and any
            // rubber-band points but leaves destination-side FreePoint points in place.
            RemovePathPoints(ConnectorPointType.FloatingPoint);
            RemovePathPoints(ConnectorPointType.ClampedPoint);

            // Taken after the removal, so its Y is that of the first surviving path point, which
            // the new corner point lines up with.
            var firstPoint = Points.FirstOrDefault();

            // Points are inserted at index 0 in reverse order; the last inserted, the anchor on
            // the element, ends up first.
            var destinationPoint = PointFactory.CreateExport().Value;
            destinationPoint.Initialize(Id, _appId);
            destinationPoint.X = sourcePoint.X + sourceLen;
            if (isElementMoved)
            {
                destinationPoint.Y = sourcePoint.Y;
            }
            else
            {
                destinationPoint.Y = firstPoint?.Y ?? sourcePoint.Y;
            }

            destinationPoint.PointType = ConnectorPointType.ClampedPoint;
            destinationPoint.Behaviour = ConnectorPointBehaviour.ClampedSource;

            Points.Insert(0, destinationPoint);
            // The corner at the end of the horizontal stub; MinX keeps it at least 24 units right
            // of the element, and its MarginalMin behaviour marks the segment ending here as the
            // Source segment.
            var secondPoint = PointFactory.CreateExport().Value;
            secondPoint.Initialize(Id, _appId);
            secondPoint.X = sourcePoint.X + sourceLen;
            secondPoint.Y = sourcePoint.Y;
            secondPoint.MinX = sourcePoint.X + MinConnectorLen;
            secondPoint.PointType = ConnectorPointType.ClampedPoint;
            secondPoint.Behaviour = ConnectorPointBehaviour.MarginalMin;

            Points.Insert(0, secondPoint);


            // Anchor exactly at the element's connection point; NoBehaviour keeps AlignSegments
            // from moving it.
            var firstPointSource = PointFactory.CreateExport().Value;
            firstPointSource.Initialize(Id, _appId);
            firstPointSource.X = sourcePoint.X;
            firstPointSource.Y = sourcePoint.Y;
            firstPointSource.PointType = ConnectorPointType.ClampedPoint;
            firstPointSource.Behaviour = ConnectorPointBehaviour.NoBehaviour;
            Points.Insert(0, firstPointSource);

            // Corners are added wherever the new stub meets the old path diagonally, before
            // segments are rebuilt from the final point list.
            RegenerateIntermediarPoints();
            RegenerateSegments();
        }

        /// <summary>
        /// Mirror of ConnectToSource for the right-hand end: three points are appended so Points
        /// ends with the corner nearest the old path, the stub corner and the anchor.
        /// </summary>
        private void ConnectToDestination(Point destinationPoint, bool isElementMoved = false)
        {
            var destinationLen = GetSegmentLen(SegmentBehaviour.Destination);

            // Destination stub points are FreePoint, so only the old destination stub and
            // rubber-band points are dropped.
            RemovePathPoints(ConnectorPointType.FloatingPoint);
            RemovePathPoints(ConnectorPointType.FreePoint);

            var lastPoint = Points.LastOrDefault();
            // Added in order corner, stub corner, anchor; for destination (300,50), length 24 and
            // an old last point at Y 80 the tail becomes (276,80), (276,50), (300,50).
            var destinationEndPoint = PointFactory.CreateExport().Value;
            destinationEndPoint.Initialize(Id, _appId);
            destinationEndPoint.X = destinationPoint.X - destinationLen;
            if (isElementMoved)
            {
                destinationEndPoint.Y = destinationPoint.Y;
            }
            else
            {
                destinationEndPoint.Y = lastPoint?.Y ?? destinationPoint.Y;
            }

            destinationEndPoint.PointType = ConnectorPointType.FreePoint;
            destinationEndPoint.Behaviour = ConnectorPointBehaviour.ClampedSource;

            Points.Add(destinationEndPoint);

            var secondPointDestination = PointFactory.CreateExport().Value;
            secondPointDestination.Initialize(Id, _appId);
            secondPointDestination.X = destinationPoint.X - destinationLen;
            secondPointDestination.Y = destinationPoint.Y;
            // MaxX keeps the stub corner at least 24 units left of the element; the segment
            // starting at this MarginalMax point becomes the Destination segment.
            secondPointDestination.MaxX = destinationPoint.X - MinConnectorLen;
            secondPointDestination.PointType = ConnectorPointType.FreePoint;
            secondPointDestination.Behaviour = ConnectorPointBehaviour.MarginalMax;
            Points.Add(secondPointDestination);

            var firstPointSource = PointFactory.CreateExport().Value;
            firstPointSource.Initialize(Id, _appId);
            firstPointSource.X = destinationPoint.X;
            firstPointSource.Y = destinationPoint.Y;
            firstPointSource.PointType = ConnectorPointType.FreePoint;
            firstPointSource.Behaviour = ConnectorPointBehaviour.NoBehaviour;
            Points.Add(firstPointSource);

            RegenerateIntermediarPoints();
            RegenerateSegments();
        }

        /// <summary>
        /// Equal data types are always valid; different ones are invalid unless IsValidConnection
        /// accepts the pair.
        /// </summary>
        public bool IsInVaidConnector()
        {
            return SourceDataType != DestinationDataType && !IsValidConnection.IsValidConnectors(SourceDataType, DestinationDataType);
        }

        /// <summary>
        /// Uses the first segment with the asked behaviour and returns its width end minus start,
        /// truncated to int; a Source segment from X 100 to 130.6 gives 30.
        /// </summary>
        public int GetSegmentLen(SegmentBehaviour type)
        {
            var segment = Segments.FirstOrDefault(entry => entry.Behaviour == type);
            if (segment != null)
            {
                // Stub segments run left to right from their start point, so the difference is
                // positive for both a Source and a Destination stub.
                return (int)(segment.EndPoint.X - segment.StartPoint.X);
            }

            if (type == SegmentBehaviour.Source)
            {
                return (int)_sourceConLength;
            }

            if (type == SegmentBehaviour.Destination)
            {
                return (int)_destinationConLength;
            }

            // Any behaviour other than Source or Destination that has no segment falls back to the
            // 24 minimum.
            return MinConnectorLen;
        }

        /// <summary>
        /// Called for each Move event with the dragged point's id; points it cannot find are
        /// ignored.
        /// </summary>
        private void AlignSegments(Guid pointId)
        {
            var dragPoint = Points.FirstOrDefault(entry => entry.Id == pointId);
            if (dragPoint == null)
            {
                return;
            }


            switch (dragPoint.Behaviour)
            {
                case ConnectorPointBehaviour.MarginalMin:
                    // Dragging the source stub corner moves the first ClampedSource point to
                    // the same X, keeping the segment between them vertical.
                    var element = Points.FirstOrDefault(entry => entry.Behaviour == ConnectorPointBehaviour.ClampedSource);
                    if (element != null)
                    {
                        element.X = dragPoint.X; 
                    }
                    break;
                case ConnectorPointBehaviour.MarginalMax:
                    // LastOrDefault because the destination-side ClampedSource point is the one nearest
                    // the end of Points.
                    var element1 = Points.LastOrDefault(entry => entry.Behaviour == ConnectorPointBehaviour.ClampedSource);
                    if (element1 != null)
                    {
                        element1.X = dragPoint.X;
                    }
                    break;
                // For a free path point, each neighbour that is Movable or ClampedSource is moved
                // along with it so the connecting segment stays horizontal or vertical; anchors
                // and stub corners are not moved.
                case ConnectorPointBehaviour.Movable:
                    foreach (var segment in Segments)
                    {
                        // The dragged point starts this segment: a horizontal segment copies its Y
                        // to the end point, a vertical one copies its X.
                        if (segment.StartPoint.Id == pointId)
                        {
                            if (segment.EndPoint.Behaviour == ConnectorPointBehaviour.Movable || segment.EndPoint.Behaviour == ConnectorPointBehaviour.ClampedSource)
                            {
                                if (segment.Behaviour == SegmentBehaviour.Horizontal)
                                {
                                    segment.EndPoint.Y = segment.StartPoint.Y;
                                }

                                if (segment.Behaviour == SegmentBehaviour.Vertical)
                                {
                                    segment.EndPoint.X = segment.StartPoint.X;
                                }
                            }
                        }

                        // The dragged point ends this segment, so the start point follows in the
                        // same way.
                        if (segment.EndPoint.Id == pointId)
                        {
                            if (segment.StartPoint.Behaviour == ConnectorPointBehaviour.Movable || segment.StartPoint.Behaviour == ConnectorPointBehaviour.ClampedSource)
                            {
                                if (segment.Behaviour == SegmentBehaviour.Horizontal)
                                {
                                    segment.StartPoint.Y = segment.EndPoint.Y;
                                }

                                if (segment.Behaviour == SegmentBehaviour.Vertical)
                                {
                                    segment.StartPoint.X = segment.EndPoint.X;
                                }
                            }
                        }
                    }

                    break;
            }
        }

        /// <summary>
        /// Merges each pair of adjacent segments that are both Horizontal or both Vertical into one
        /// by dropping their shared point; stub, Dot and Wrong segments never merge.
        /// </summary>
        private void JoinSegments()
        {
            // The flag means "repeat": removing from Segments ends the foreach, so the scan
            // restarts from the first segment after every merge.
            var stop = true;
            while (stop)
            {
                stop = false;
                ConnectorSegmentVm previous = null;
                foreach (var segment in Segments)
                {
                    if (previous == null)
                    {
                        previous = segment;
                        continue;
                    }

                    if (previous.Behaviour == segment.Behaviour)
                    {
                        if (previous.Behaviour == SegmentBehaviour.Vertical || previous.Behaviour == SegmentBehaviour.Horizontal)
                        {
                            // The shared point goes from Points too, so Points and Segments still
                            // describe the same path after the merge.
                            Points.Remove(previous.EndPoint);
                            previous.EndPoint = segment.EndPoint;
                            Segments.Remove(segment);
                            stop = true;
                            break;
                        }
                    }

                    previous = segment;
                }
            }
        }

        /// <summary>
        /// Removes a FixedPoint that lies within Tolerance of the FixedPoint just before it,
        /// repeating until no such neighbour pair remains.
        /// </summary>
        private void RemoveAllPointDuplicates()
        {
            var stop = true;
            while (stop)
            {
                stop = false;
                ConnectorPointVm previous = null;
                foreach (var point in Points)
                {
                    if (previous == null)
                    {
                        previous = point;
                        continue;
                    }

                    // Only FixedPoint points are merged; start, end and intermediary points stay
                    // even when they coincide.
                    if (previous.PointType == point.PointType && previous.PointType == ConnectorPointType.FixedPoint && Math.Abs(previous.X - point.X) < Tolerance && Math.Abs(previous.Y - point.Y) < Tolerance)
                    {
                        // Segments are rebuilt at once, and the scan then restarts because the
                        // enumerated collection changed.
                        Points.Remove(point);
                        RegenerateSegments();
                        stop = true;
                        break;
                    }

                    previous = point;
                }
            }
        }

        /// <summary>
        /// Splits the segment with the given id at splitPoint by inserting two coincident Movable
        /// FixedPoint points before its end point, giving a bend that can be dragged apart.
        /// </summary>
        private void SplitSegment(Guid segmentId, Point splitPoint)
        {
            foreach (var segment in Segments)
            {
                {
                    if (segment.Id != segmentId)
                    {
                        continue;
                    }

                    // Segments whose ends are both fixed, stubs or anchors are not split, except a
                    // segment between two ClampedSource points.
                    if (segment.StartPoint.Behaviour != ConnectorPointBehaviour.Movable && segment.EndPoint.Behaviour != ConnectorPointBehaviour.Movable && (segment.StartPoint.Behaviour != ConnectorPointBehaviour.ClampedSource || segment.EndPoint.Behaviour != ConnectorPointBehaviour.ClampedSource)) return;
                    // The click is projected onto the segment: for a horizontal segment from
                    // (0,10) to (100,10), a click at (40,13) becomes (40,10). Stub, Dot and Wrong
                    // segments are left alone.
                    switch (segment.Behaviour)
                    {
                        case SegmentBehaviour.Horizontal:
                            splitPoint.Y = segment.StartPoint.Y;
                            break;
                        case SegmentBehaviour.Vertical:
                            splitPoint.X = segment.StartPoint.X;
                            break;
                        case SegmentBehaviour.Source:
                        case SegmentBehaviour.Destination:
                        case SegmentBehaviour.Wrong:
                        case SegmentBehaviour.Dot:
                            return;
                    }


                    // Copied to a local for the lambda below, which runs while the foreach over
                    // Segments is active.
                    var segmentCopy = segment;

                    // This loop body runs at most once; it returns right after the inserts, so
                    // neither Points nor Segments is enumerated again after being changed.
                    foreach (var point in Points.Where(point => point == segmentCopy.EndPoint))
                    {
                        var nextPoint = PointFactory.CreateExport().Value;
                        nextPoint.Initialize(Id, _appId);
                        nextPoint.X = splitPoint.X;
                        nextPoint.Y = splitPoint.Y;
                        nextPoint.Behaviour = ConnectorPointBehaviour.Movable;
                        nextPoint.PointType = ConnectorPointType.FixedPoint;

                        // Each insert goes just before the segment's end point, so the two new
                        // points sit in order between start and end; the example gives (0,10),
                        // (40,10), (40,10), (100,10).
                        Points.Insert(Points.IndexOf(point), nextPoint);

                        nextPoint = PointFactory.CreateExport().Value;
                        nextPoint.Initialize(Id, _appId);
                        nextPoint.X = splitPoint.X;
                        nextPoint.Y = splitPoint.Y;
                        nextPoint.Behaviour = ConnectorPointBehaviour.Movable;
                        nextPoint.PointType = ConnectorPointType.FixedPoint;
                        Points.Insert(Points.IndexOf(point), nextPoint);

                        RegenerateSegments();
                        return;
                    }
                }
            }
        }

        /// <summary>
        /// Rebuilds one segment per neighbouring pair of points, so N points give N - 1 segments
        /// and fewer than two points give none. Each Clear and Add also publishes Changed through
        /// CollectionChanged unless _loading is set.
        /// </summary>
        private void RegenerateSegments()
        {
            Segments.Clear();
            ConnectorPointVm previous = null;
            foreach (var point in Points)
            {
                if (previous == null)
                {
                    previous = point;
                    continue;
                }

                // New segments take the current type colour and selection, so both survive a
                // rebuild.
                var newSegment = SegmentFactory.CreateExport().Value;
                newSegment.Initialize(Id, previous, point, _appId);
                newSegment.SegmentColor = TypeToColor();
                newSegment.Selected = _selected;
                Segments.Add(newSegment);
                previous = point;
            }

            // Stubs are recognised from their marginal points: the segment ending at MarginalMin
            // is the Source stub and the one starting at MarginalMax is the Destination stub.
            foreach (var segment in Segments)
            {
                if (segment.EndPoint.Behaviour == ConnectorPointBehaviour.MarginalMin)
                {
                    segment.Behaviour = SegmentBehaviour.Source;
                }

                if (segment.StartPoint.Behaviour == ConnectorPointBehaviour.MarginalMax)
                {
                    segment.Behaviour = SegmentBehaviour.Destination;
                }
            }
        }

        /// <summary>
        /// Unknow and any other value both draw black.
        /// </summary>
        private SolidColorBrush TypeToColor()
        {
            switch (ConnectorType)
            {
                case AppConnectorType.Event:
                    return Brushes.LightSeaGreen;
                case AppConnectorType.DataFlow:
                    return Brushes.Blue;
                case AppConnectorType.FunctionFlow:
                    return Brushes.Green;
                case AppConnectorType.Invalid:
                    return Brushes.Red;
                case AppConnectorType.Unknow:
                    return Brushes.Black;
                default:
                    return Brushes.Black;
            }
        }

        /// <summary>
        /// Makes the path orthogonal: wherever two neighbours differ in both X and Y by more than
        /// Tolerance, a corner is inserted, going vertical first then horizontal.
        /// </summary>
        private void RegenerateIntermediarPoints()
        {
            // Old corners are dropped first, so corners left over from an earlier layout do not
            // stay once their neighbours have moved.
            RemovePathPoints(ConnectorPointType.IntermediaryPoint);
            var stop = true;
            while (stop)
            {
                stop = false;
                for (var i = 1; i < Points.Count; i++)
                {
                    var left = Points[i - 1];
                    var right = Points[i];

                    // For left (124,50) and right (200,80) the new corner is (124,80); the scan
                    // then restarts because Points changed.
                    if (Math.Abs(left.X - right.X) > Tolerance && Math.Abs(left.Y - right.Y) > Tolerance)
                    {
                        var newPoint = PointFactory.CreateExport().Value;
                        newPoint.Initialize(Id, _appId);
                        newPoint.X = left.X;
                        newPoint.Y = right.Y;
                        newPoint.PointType = ConnectorPointType.IntermediaryPoint;

                        Points.Insert(i, newPoint);
                        stop = true;
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Removes every point of the given type; the loop stops if a removal fails so a point that
        /// cannot be removed does not make it spin forever.
        /// </summary>
        private void RemovePathPoints(ConnectorPointType type)
        {
            var point = Points.FirstOrDefault(entry => entry.PointType == type);
            while (point != null)
            {
                if (!Points.Remove(point))
                {
                    return;
                }

                point = Points.FirstOrDefault(entry => entry.PointType == type);
            }
        }

        /// <summary>
        /// Commits the rubber-band: FloatingPoint points become FixedPoint, so the next
        /// MoveFloatingPoint, which removes FloatingPoint points only, keeps them.
        /// </summary>
        private void MousePointsToFreePoints()
        {
            foreach (var pointVm in Points.Where(pt => pt.PointType == ConnectorPointType.FloatingPoint))
            {
                pointVm.PointType = ConnectorPointType.FixedPoint;
            }
        }

        /// <summary>
        /// A click on an end point adds no path point here and leaves the path unchanged.
        /// </summary>
        public void AddPathPoint(Point clickPoint)
        {
            // Otherwise the current rubber-band points are committed, coincident fixed points
            // merged and the segments rebuilt and joined.
            if (_endPoints.GetEndPointAtLocation(clickPoint) != null)
            {
                return;
            }

            MousePointsToFreePoints();
            RemoveAllPointDuplicates();
            RegenerateSegments();
            JoinSegments();
        }

        /// <summary>
        /// The open end of the path, last when drawing away from a source and first when drawing
        /// away from a destination, becomes an EndPoint after floating points are committed.
        /// </summary>
        public void EndPath()
        {
            MousePointsToFreePoints();
            var endPoint = _sourceToDestination ? Points.LastOrDefault() : Points.FirstOrDefault();
            if (endPoint != null)
            {
                endPoint.PointType = ConnectorPointType.EndPoint;
            }
        }

        /// <summary>
        /// Redraws the rubber-band from the open end to the mouse; the mouse point in tei is
        /// snapped in place, so the caller's object holds the snapped value afterwards.
        /// </summary>
        public void MoveFloatingPoint(ToolEventInfo tei)
        {
            tei.MousePoint.X = _snapService.SnapHorizontalValue(tei.MousePoint.X);
            tei.MousePoint.Y = _snapService.SnapVerticalValue(tei.MousePoint.Y);

            // Last call's floating points are removed first, so each mouse move replaces the
            // rubber-band rather than adding to it.
            RemovePathPoints(ConnectorPointType.FloatingPoint);
            // With left Shift held, the corner point keeps the last point's X and the path leaves
            // vertically instead of horizontally.
            var dragFloatingYAxis = Keyboard.IsKeyDown(Key.LeftShift);

            if (_sourceToDestination)
            {
                ConnectorPointVm lastPoint = null;
                if (Points.Count != 0)
                {
                    lastPoint = Points.Last();
                }

                if (lastPoint != null)
                {
                    // A ClampedSource point is a stub's path point and is not doubled; only its Y follows
                    // the mouse.
                    if (lastPoint.Behaviour != ConnectorPointBehaviour.ClampedSource)
                    {
                        // Corner between the open end and the mouse: with last point (124,80) and
                        // mouse (200,130) it is (200,80), or (124,130) with Shift held.
                        var newPoint = PointFactory.CreateExport().Value;
                        newPoint.Initialize(Id, _appId);
                        newPoint.X = dragFloatingYAxis ? lastPoint.X : tei.MousePoint.X;
                        newPoint.Y = dragFloatingYAxis ? tei.MousePoint.Y : lastPoint.Y;
                        newPoint.PointType = ConnectorPointType.FloatingPoint;
                        Points.Add(newPoint);
                    }
                    else
                    {
                        lastPoint.Y = tei.MousePoint.Y;
                    }
                }

                // The floating point sits at the mouse itself, so the rubber-band is the corner
                // plus this point.
                var floatingPoint = PointFactory.CreateExport().Value;
                floatingPoint.Initialize(Id, _appId);
                floatingPoint.X = tei.MousePoint.X;
                floatingPoint.Y = tei.MousePoint.Y;
                floatingPoint.PointType = ConnectorPointType.FloatingPoint;
                Points.Add(floatingPoint);

            }
            else
            {
                // Drawing from a destination mirrors the source case, inserting at the front of
                // Points instead of appending.
                ConnectorPointVm firstPoint = null;
                if (Points.Count != 0)
                {
                    firstPoint = Points.First();
                }

                if (firstPoint != null)
                {
                    if (firstPoint.Behaviour != ConnectorPointBehaviour.ClampedSource)
                    {
                        var newPoint = PointFactory.CreateExport().Value;
                        newPoint.Initialize(Id, _appId);
                        newPoint.X = dragFloatingYAxis ? firstPoint.X : tei.MousePoint.X;
                        newPoint.Y = dragFloatingYAxis ? tei.MousePoint.Y : firstPoint.Y;
                        newPoint.PointType = ConnectorPointType.FloatingPoint;
                        Points.Insert(0, newPoint);

                    }
                    else
                    {
                        firstPoint.Y = tei.MousePoint.Y;
                    }
                }
                var floatingPoint = PointFactory.CreateExport().Value;
                floatingPoint.Initialize(Id, _appId);
                floatingPoint.X = tei.MousePoint.X;
                floatingPoint.Y = tei.MousePoint.Y;
                floatingPoint.PointType = ConnectorPointType.FloatingPoint;
                Points.Insert(0, floatingPoint);
            }

            // Segments are rebuilt but not joined while the mouse moves; joining happens when a
            // point is added.
            RegenerateSegments();
        }

        /// <summary>
        /// Attaches the named end point to the matching end; an unknown name does nothing.
        /// </summary>
        public void ConnectToEndPoint(string qName)
        {
            var ep = _endPoints.GetEndPoint(qName);
            if (ep == null)
            {
                return;
            }

            // The type is set before the stub is built, so the new stub segments already carry its
            // colour.
            ReadConnectorType(ep);
            // Output variables, output events and plugs are sources; any other element type is
            // attached as the destination.
            if (ep.ElementType == InterfaceEntryType.OutputVariable || ep.ElementType == InterfaceEntryType.OutEvent ||
                ep.ElementType == InterfaceEntryType.Plug)
            {
                Source = ep.QualifiedName;
                SourceDataType = ep.DataType;
                ConnectToSource(ep.Boundaries.Center());
                _sourceToDestination = true;
            }
            else
            {
                Destination = ep.QualifiedName;
                DestinationDataType = ep.DataType;
                ConnectToDestination(ep.Boundaries.Center());
                _sourceToDestination = false;
            }

            ep.Connected = true;
            // Complete only when both names are set; on completion the rubber-band is removed and
            // the add-connection tool mode is ended through ExitToolMode.
            IsConnected = !string.IsNullOrEmpty(Source) && !string.IsNullOrEmpty(Destination);
            if (_isConnected)
            {
                RemovePathPoints(ConnectorPointType.FloatingPoint);
                _eventAggregator.GetEvent<ExitToolMode>().Publish(new ToolEventInfo(){ Type = ToolType.AddConnectionEndPoint});
            }
        }

        /// <summary>
        /// Both directions of each element kind map to one connector type; anything else is Unknow.
        /// </summary>
        private void ReadConnectorType(ApplicationBlockEndPointVm ep)
        {
            switch (ep.ElementType)
            {
                case InterfaceEntryType.OutEvent:
                case InterfaceEntryType.InEvent:
                    ConnectorType = AppConnectorType.Event;
                    break;
                case InterfaceEntryType.OutputVariable:
                case InterfaceEntryType.InputVariable:
                    ConnectorType = AppConnectorType.DataFlow;
                    break;
                case InterfaceEntryType.Socket:
                case InterfaceEntryType.Plug:
                    ConnectorType = AppConnectorType.FunctionFlow;
                    break;
                default:
                    ConnectorType = AppConnectorType.Unknow;
                    break;
            }
        }

        /// <summary>
        /// Marks a point as floating, so the next MoveFloatingPoint or ConnectToSource /
        /// ConnectToDestination removes it with the rubber-band and drawing resumes from there.
        /// </summary>
        public void EditFromPoint(Guid pointId)
        {
            var start = Points.FirstOrDefault(entry => entry.Id == pointId);
            if (start != null)
            {
                start.PointType = ConnectorPointType.FloatingPoint;
            }
        }

        /// <summary>
        /// Any change publishes Changed for this application unless loading or following an
        /// element move.
        /// </summary>
        private void ApplicationChanged()
        {
            if (_loading)
            {
                return;
            }

            // The payload carries only the application id and Changed type; this instance also
            // receives it through ApplicationEventHandler, where the default branch ignores it.
            _eventAggregator.GetEvent<ApplicationEvent>().Publish(new ApplicationEventPayload()
            {
                AppId = _appId,
                Type = ApplicationEventType.Changed
            });
        }
    }
}
