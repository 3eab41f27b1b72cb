/*
 * Keeps one editable connector between two binding endpoints as an ordered list of points, from
 * which the straight segments between neighbouring points are rebuilt. Initialize must run first:
 * it stores the endpoint lookup and editor id and subscribes to two aggregator events, and
 * DeInitialize removes those subscriptions. Points come from a saved DeviceConnector, from mouse
 * drawing (MoveFloatingPoint, AddPathPoint, EndPath), or from clamping an end onto an endpoint
 * (ConnectToSource, ConnectToDestination). After each edit, RegenerateSegments rebuilds Segments
 * from Points and JoinSegments merges neighbours on the same axis. Edits are reported through
 * ApplicationChanged, and incoming events are ignored unless they carry this connector's editor
 * id.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.ComponentModel.Composition;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using BrivoVia.Editors.Infrastructure.Models.DeviceDefinition;
using BrivoVia.EditorsModule.Events;
using BrivoVia.EditorsModule.Services;
using BrivoVia.Infrastructure.Common;
using BrivoVia.Infrastructure.Utilities;
using Prism.Events;
using Prism.Mvvm;

namespace BrivoVia.EditorsModule.ViewModels.Controls
{
    /// <summary>
    /// NonShared creation means each import or factory call yields a separate instance, so every
    /// connector owns its own points and subscriptions.
    /// </summary>
    [Export]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public class DeviceConnectorVm : BindableBase
    {
        /// <summary>
        /// Holds a qualified name such as "Block1.In", built in LoadFromConnector or copied from
        /// PointQualifiedName in ConnectToEndPoint; null or empty means this end is not attached.
        /// </summary>
        private string _source;
        private string _destination;
        /// <summary>
        /// Becomes true in ConnectToEndPoint once both Source and Destination are non-empty.
        /// </summary>
        private bool _isConnected;
        private bool _selected;
        private AppConnectorType _connectorType;
        private EditorType _editorType;
        private string _eventName;
        private IDeviceBindingEndPoints _endPoints;
        private readonly IEventAggregator _eventAggregator;
        private readonly ISnapService _snapService;
        /// <summary>
        /// Coordinate tolerance: RemoveAllPointDuplicates treats two points as the same when they
        /// are within 0.1 on both axes, and RegenerateIntermediarPoints treats a pair as diagonal
        /// when they differ by more than 0.1 on both axes.
        /// </summary>
        private const double Tolerance = 0.1;
        /// <summary>
        /// Chooses the end of Points that drawing grows from: true appends at the end (the source
        /// is attached), false inserts at the front (the destination is attached).
        /// </summary>
        private bool _sourceToDestination;
        /// <summary>
        /// Default length of the stub segment beside an endpoint, and the offset used for MinX and
        /// MaxX on the stub points.
        /// </summary>
        private const int MinConnectorLen = 24;
        /// <summary>
        /// Editor id; it filters incoming events and is passed to every point and segment created
        /// here.
        /// </summary>
        private Guid _appId;
        /// <summary>
        /// While true, ApplicationChanged publishes nothing, so restoring a saved connector or
        /// handling PositionChanged does not report the connector as edited.
        /// </summary>
        private bool _loading;

        /// <summary>
        /// Ordered from the source end to the destination end; this list is the geometry, and
        /// Segments is always derived from it.
        /// </summary>
        public ObservableCollection<ConnectorPointVm> Points { get; set; }

        /// <summary>
        /// Cleared and refilled by RegenerateSegments, so a segment reference taken before an edit
        /// may no longer be in this collection afterwards.
        /// </summary>
        public ObservableCollection<ConnectorSegmentVm> Segments { get; set; }

        /// <summary>
        /// System.ComponentModel attributes that control how a property grid shows this value.
        /// </summary>
        [ReadOnly(true)]
        [Description("Connector source")]
        [Category("Definition")]
        [DisplayName("Source")]
        public string Source
        {
            get => _source;
            set
            {
                // ApplicationChanged runs even when SetProperty finds the value unchanged, so
                // assigning the same name still publishes a change unless _loading is set.
                SetProperty(ref _source, value);
                ApplicationChanged();
            }
        }

        [ReadOnly(true)]
        [Description("Connector destination")]
        [Category("Definition")]
        [DisplayName("Destination")]
        public string Destination
        {
            get => _destination;
            set
            {
                SetProperty(ref _destination, value);
                ApplicationChanged();
            }
        }

        [ReadOnly(true)]
        [Description("Connector id")]
        [Category("Internal")]
        [DisplayName("ID")]
        public Guid Id { get; }

        public bool IsConnected
        {
            get => _isConnected;
            set
            {
                SetProperty(ref _isConnected, value);
                ApplicationChanged();
            }
        }

        public bool Selected
        {
            get => _selected;
            set
            {
                SetProperty(ref _selected, value);
                // Pushes the new state to every current segment; RegenerateSegments copies
                // _selected onto new segments, so selection survives a rebuild.
                SelectSegments();
            }
        }

        public AppConnectorType ConnectorType
        {
            get => _connectorType;
            set
            {
                // Changing the type rebuilds and merges the segments before publishing, so the
                // segment count can drop as a side effect.
                SetProperty(ref _connectorType, value);
                RegenerateSegments();
                JoinSegments();
                ApplicationChanged();
            }
        }

        /// <summary>
        /// Filled in LoadFromConnector from the terminal's BindingType, or from the endpoint's
        /// TargetType when the terminal has none.
        /// </summary>
        public string SourceBindingType { get; set; }

        public string DestinationBindingType { get; set; }

        public EditorType EditorType
        {
            get => _editorType;
            set => SetProperty(ref _editorType, value);
        }

        public string EventName
        {
            get => _eventName;
            set => SetProperty(ref _eventName, value);
        }

        /// <summary>
        /// Each CreateExport call yields a new segment instance; MEF fills these property imports
        /// after construction, so the constructor must not use them.
        /// </summary>
        [Import] private ExportFactory<ConnectorSegmentVm> SegmentFactory { get; set; }

        [Import] private ExportFactory<ConnectorPointVm> PointFactory { get; set; }

        /// <summary>
        /// Each instance gets a fresh Id; Points and Segments start empty until Initialize loads or
        /// the user draws.
        /// </summary>
        [ImportingConstructor]
        public DeviceConnectorVm(IEventAggregator eventAggregator, ISnapService snapService)
        {
            _snapService = snapService;
            _eventAggregator = eventAggregator;
            Id = Guid.NewGuid();

            Points = new ObservableCollection<ConnectorPointVm>();
            Segments = new ObservableCollection<ConnectorSegmentVm>();
        }

        /// <summary>
        /// Publishes a selection request carrying the editor id and this connector's Id.
        /// </summary>
        public void ChangeSelection(object source, MouseEventArgs args)
        {
            _eventAggregator?.GetEvent<DeviceConnectorSelectEvent>().Publish(new ConnectorInfo { EditorId = _appId, connecotrId = Id });
        }

        /// <summary>
        /// Must be called before any other use. The two subscriptions route Loaded/PositionChanged
        /// and connector-edit events here, so every Initialize should be paired with a
        /// DeInitialize.
        /// </summary>
        public void Initialize(DeviceConnector connector, IDeviceBindingEndPoints ep, Guid appId)
        {
            _endPoints = ep;
            _appId = appId;
            _loading = false;
            Points.CollectionChanged += CollectionChanged;
            Segments.CollectionChanged += CollectionChanged;

            _eventAggregator.GetEvent<ApplicationConnection>().Subscribe(ConnectorEventHandler);
            _eventAggregator.GetEvent<DeviceConnectorEvent>().Subscribe(ApplicationEventHandler);
            // A new connector sets the fields directly, so no change is published and no segments
            // are built for it.
            if (connector != null)
            {
                LoadFromConnector(connector);
            }
            else
            {
                _isConnected = false;
                _connectorType = AppConnectorType.BothDirection;
            }
        }

        /// <summary>
        /// After this call the instance no longer reacts to element moves or connector edits for
        /// its editor.
        /// </summary>
        public void DeInitialize()
        {
            Points.CollectionChanged -= CollectionChanged;
            Segments.CollectionChanged -= CollectionChanged;
            _eventAggregator.GetEvent<ApplicationConnection>().Unsubscribe(ConnectorEventHandler);
            _eventAggregator.GetEvent<DeviceConnectorEvent>().Unsubscribe(ApplicationEventHandler);
        }

        private void CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
        }

        /// <summary>
        /// Sets _loading so the Source and Destination setters below publish nothing. The source
        /// terminal is looked for in Terminal first and then in Terminal1; if neither has Type
        /// Source, Source stays unset.
        /// </summary>
        private void LoadFromConnector(DeviceConnector connector)
        {
            _loading = true;
            //first search for the source
            Terminal sourceTerminal = null;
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
                if (!string.IsNullOrEmpty(sourceTerminal.AppBlock) && !string.IsNullOrEmpty(sourceTerminal.Element))
                {
                    // The name is built in three setter calls, for example AppBlock "Block1" and
                    // Element "In" give "Block1.In"; with _loading true none of them publishes.
                    Source = sourceTerminal.AppBlock;
                    Source += ".";
                    Source += sourceTerminal.Element;
                }
                // MinLength is parsed with the invariant culture, so "30.5" means 30.5 in any
                // locale; an empty value falls back to 24, and a non-numeric value makes
                // double.Parse throw.
                _sourceConLength = string.IsNullOrEmpty(sourceTerminal.MinLength)
                    ? MinConnectorLen
                    : double.Parse(sourceTerminal.MinLength, System.Globalization.CultureInfo.InvariantCulture);
                if (!string.IsNullOrEmpty(sourceTerminal.BindingType))
                {
                    SourceBindingType = sourceTerminal.BindingType;
                }
                else
                {
                    // Falls back to the endpoint registered under the qualified name; if none is
                    // found the binding type stays unset.
                    var ep = _endPoints.GetEndPoint(Source);
                    if (ep != null)
                    {
                        SourceBindingType = ep.TargetType.ToString();
                    }
                }
            }

            // Mirrors the source search for the terminal whose Type is Destination.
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
                if (!string.IsNullOrEmpty(destinationTerminal.AppBlock) && !string.IsNullOrEmpty(destinationTerminal.Element))
                {
                    Destination = destinationTerminal.AppBlock;
                    Destination += ".";
                    Destination += destinationTerminal.Element;
                }
                _destinationConLength = string.IsNullOrEmpty(destinationTerminal.MinLength)
                    ? MinConnectorLen
                    : double.Parse(destinationTerminal.MinLength, System.Globalization.CultureInfo.InvariantCulture);
                if (!string.IsNullOrEmpty(destinationTerminal.BindingType))
                {
                    DestinationBindingType = destinationTerminal.BindingType;
                }
                else
                {
                    var ep = _endPoints.GetEndPoint(Destination);
                    if (ep != null)
                    {
                        DestinationBindingType = ep.TargetType.ToString();
                    }
                }
            }

            // Points must be loaded before segments are rebuilt from them and merged; _loading is
            // cleared only after the geometry is complete.
            LoadPoints(connector);
            RegenerateSegments();
            JoinSegments();
            _loading = false;
        }

        /// <summary>
        /// Coordinates are stored as strings and parsed with int.TryParse, so "12.5" or an empty
        /// value fails and becomes 0 before snapping.
        /// </summary>
        private void LoadPoints(DeviceConnector connector)
        {
            foreach (var conPoint in connector.Points)
            {
                if (!int.TryParse(conPoint.X, out var x))
                {
                    x = 0;
                }
                if (!int.TryParse(conPoint.Y, out var y))
                {
                    y = 0;
                }

                var cp = PointFactory.CreateExport().Value;
                cp.Initialize(Id, _appId);
                cp.X = _snapService.SnapHorizontalValue(x);
                cp.Y = _snapService.SnapHorizontalValue(y);
                Points.Add(cp);
            }
            // An end without a terminal name is a free end, so the point at that end is marked
            // EndPoint; with a single point and neither name set, that point gets the mark once
            // for each end.
            if (string.IsNullOrEmpty(Source))
            {
                var firstPoint = Points.FirstOrDefault();
                if (firstPoint != null)
                {
                    firstPoint.PointType = ConnectorPointType.EndPoint;
                }
            }
            if (string.IsNullOrEmpty(Destination))
            {
                var lastPoint = Points.LastOrDefault();
                if (lastPoint != null)
                {
                    lastPoint.PointType = ConnectorPointType.EndPoint;
                }
            }
        }

        /// <summary>
        /// Ignores events from other editors. Loaded attaches the matching end when its element
        /// appears, and the comment events are accepted but do nothing.
        /// </summary>
        private void ApplicationEventHandler(ApplicationEventPayload aep)
        {
            //listen only for this editor
            if (_appId != aep.AppId)
            {
                return;
            }
            switch (aep.Type)
            {
                case ApplicationEventType.AddCommentType:
                    break;
                case ApplicationEventType.RemoveCommentType:
                    break;
                case ApplicationEventType.Loaded:
                    // The two checks are independent, so a connector whose Source and Destination
                    // name the same element reattaches both ends.
                    if (Source == aep.ElementQualifiedName)
                    {
                        ConnectToSource(_endPoints.GetEndPointConnectionPoint(aep.ElementQualifiedName));
                    }

                    if (Destination == aep.ElementQualifiedName)
                    {
                        ConnectToDestination(_endPoints.GetEndPointConnectionPoint(aep.ElementQualifiedName));
                    }
                    break;
                case ApplicationEventType.PositionChanged:
                    // Reconnecting both ends sets ConnectorType, which would otherwise publish
                    // change events while the connector follows the moved element.
                    _loading = true;
                    // Besides reattaching, the endpoint is marked Connected and the direction flag
                    // is set; when both ends match, the destination branch runs last, so
                    // _sourceToDestination ends up false.
                    if (Source == aep.ElementQualifiedName)
                    {
                        ConnectToSource(_endPoints.GetEndPointConnectionPoint(aep.ElementQualifiedName));
                        var ep = _endPoints.GetEndPoint(aep.ElementQualifiedName);
                        if (ep != null)
                        {
                            ep.Connected = true;
                            _sourceToDestination = true;
                            ReadConnectorType(ep);
                        }
                    }
                    if (Destination == aep.ElementQualifiedName)
                    {
                        ConnectToDestination(_endPoints.GetEndPointConnectionPoint(aep.ElementQualifiedName));
                        var ep = _endPoints.GetEndPoint(aep.ElementQualifiedName);
                        if (ep != null)
                        {
                            ep.Connected = true;
                            _sourceToDestination = false;
                            ReadConnectorType(ep);
                        }
                    }
                    _loading = false;
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Ignores other editors. EndMove and SegmentMove publish a change, drop duplicate fixed
        /// points, rebuild and merge; SegmentSplit publishes and then splits. Move only realigns
        /// neighbours and publishes nothing, and the full rebuild waits for EndMove. The change is
        /// published before the geometry is edited.
        /// </summary>
        private void ConnectorEventHandler(ConnectorEventInfo obj)
        {
            //listen only for this editor
            if (_appId != obj.AppId)
            {
                return;
            }
            switch (obj.Type)
            {
                case AppConnectorEventType.EndMove:
                    ApplicationChanged();
                    RemoveAllPointDuplicates();
                    RegenerateSegments();
                    JoinSegments();
                    break;
                case AppConnectorEventType.SegmentSplit:
                    ApplicationChanged();
                    SplitSegment(obj.SegmentId, obj.PointValue);
                    break;
                case AppConnectorEventType.Move:
                    AlignSegments(obj.PointId);
                    break;
                case AppConnectorEventType.SegmentMove:
                    ApplicationChanged();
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
        /// Stub lengths read from terminal MinLength in LoadFromConnector; GetSegmentLen uses them
        /// only while no Source or Destination segment exists yet.
        /// </summary>
        private double _sourceConLength = MinConnectorLen;
        private double _destinationConLength = MinConnectorLen;

        /// <summary>
        /// Measures the current Source segment before removing points, so an existing stub length
        /// is kept. It then inserts three points at the front in reverse order. Example: source
        /// (100,50), length 24, current first point at Y 80 gives (100,50), then (124,50) with MinX
        /// 124, then (124,80); corners and segments are then rebuilt.
        /// </summary>
        private void ConnectToSource(Point sourcePoint)
        {
            var len = GetSegmentLen(SegmentBehaviour.Source);

            // Removes every ClampedPoint, including the previous three source points, so
            // reconnecting replaces the stub instead of stacking a new one.
            RemovePathPoints(ConnectorPointType.FloatingPoint);
            RemovePathPoints(ConnectorPointType.ClampedPoint);

            var first = Points.FirstOrDefault();

            var clampedPoint = PointFactory.CreateExport().Value;
            clampedPoint.Initialize(Id, _appId);
            clampedPoint.X = sourcePoint.X + len;
            // The outer stub point takes the Y of the existing path start so that it joins the
            // path with a vertical leg; with no points it stays level with the source.
            clampedPoint.Y = first?.Y ?? sourcePoint.Y;
            clampedPoint.PointType = ConnectorPointType.ClampedPoint;
            clampedPoint.Behaviour = ConnectorPointBehaviour.ClampedSource;
            Points.Insert(0, clampedPoint);

            var permPoint = PointFactory.CreateExport().Value;
            permPoint.Initialize(Id, _appId);
            permPoint.X = sourcePoint.X + len;
            permPoint.Y = sourcePoint.Y;
            permPoint.MinX = sourcePoint.X + MinConnectorLen;
            permPoint.PointType = ConnectorPointType.ClampedPoint;
            permPoint.Behaviour = ConnectorPointBehaviour.MarginalMin;
            Points.Insert(0, permPoint);

            var sourcePointP = PointFactory.CreateExport().Value;
            sourcePointP.Initialize(Id, _appId);
            sourcePointP.X = sourcePoint.X;
            sourcePointP.Y = sourcePoint.Y;
            sourcePointP.PointType = ConnectorPointType.ClampedPoint;
            sourcePointP.Behaviour = ConnectorPointBehaviour.NoBehaviour;
            Points.Insert(0, sourcePointP);

            RegenerateIntermediarPoints();
            RegenerateSegments();
        }

        /// <summary>
        /// Mirror of ConnectToSource at the destination end, appending points. Example: destination
        /// (300,50), length 24, last point at Y 80 appends (276,80), then (276,50), then (300,50).
        /// These points are typed FreePoint, so removing FreePoint points above replaces a previous
        /// destination stub.
        /// </summary>
        private void ConnectToDestination(Point destinationPoint)
        {
            var len = GetSegmentLen(SegmentBehaviour.Destination);

            RemovePathPoints(ConnectorPointType.FloatingPoint);
            RemovePathPoints(ConnectorPointType.FreePoint);

            var last = Points.LastOrDefault();

            var clampedPoint = PointFactory.CreateExport().Value;
            clampedPoint.Initialize(Id, _appId);
            clampedPoint.X = destinationPoint.X - len;
            clampedPoint.Y = last?.Y ?? destinationPoint.Y;
            clampedPoint.PointType = ConnectorPointType.FreePoint;
            clampedPoint.Behaviour = ConnectorPointBehaviour.ClampedSource;
            Points.Add(clampedPoint);

            var permPoint = PointFactory.CreateExport().Value;
            permPoint.Initialize(Id, _appId);
            permPoint.X = destinationPoint.X - len;
            permPoint.Y = destinationPoint.Y;
            // MaxX keeps the permissive point at least MinConnectorLen to the left of the
            // destination point.
            permPoint.MaxX = destinationPoint.X - MinConnectorLen;
            permPoint.PointType = ConnectorPointType.FreePoint;
            permPoint.Behaviour = ConnectorPointBehaviour.MarginalMax;
            Points.Add(permPoint);

            var sourcePointP = PointFactory.CreateExport().Value;
            sourcePointP.Initialize(Id, _appId);
            sourcePointP.X = destinationPoint.X;
            sourcePointP.Y = destinationPoint.Y;
            sourcePointP.PointType = ConnectorPointType.FreePoint;
            sourcePointP.Behaviour = ConnectorPointBehaviour.NoBehaviour;
            Points.Add(sourcePointP);

            RegenerateIntermediarPoints();
            RegenerateSegments();
        }

        /// <summary>
        /// Returns the horizontal length of the first segment tagged with that behaviour, truncated
        /// to int (start X 100 and end X 130.7 give 30). Otherwise it returns the stored stub
        /// length, also truncated, and 24 for any other behaviour.
        /// </summary>
        public int GetSegmentLen(SegmentBehaviour type)
        {
            //search in the generated segments
            ConnectorSegmentVm con = Segments.FirstOrDefault(entry => entry.Behaviour == type);
            if (con != null)
            {
                return (int)(con.EndPoint.X - con.StartPoint.X);
            }
            if (type == SegmentBehaviour.Source)
            {
                return (int)_sourceConLength;
            }
            if (type == SegmentBehaviour.Destination)
            {
                return (int)_destinationConLength;
            }
            return MinConnectorLen;
        }

        /// <summary>
        /// Keeps segments axis-aligned while a point is dragged. A MarginalMin point moves the
        /// first ClampedSource point to its X, and a MarginalMax point moves the last one. For a
        /// Movable point, each neighbour that is Movable or ClampedSource copies Y across a
        /// horizontal segment or X across a vertical one; other neighbours stay fixed. An unknown
        /// id does nothing.
        /// </summary>
        private void AlignSegments(Guid pointId)
        {
            var point = Points.FirstOrDefault(entry => entry.Id == pointId);
            if (point == null)
            {
                return;
            }
            switch (point.Behaviour)
            {
                case ConnectorPointBehaviour.MarginalMin:
                    var nextPoint = Points.FirstOrDefault(entry => entry.Behaviour == ConnectorPointBehaviour.ClampedSource);
                    if (nextPoint != null)
                    {
                        nextPoint.X = point.X;
                    }
                    break;
                case ConnectorPointBehaviour.MarginalMax:
                    var previousPoint = Points.LastOrDefault(entry => entry.Behaviour == ConnectorPointBehaviour.ClampedSource);
                    if (previousPoint != null)
                    {
                        previousPoint.X = point.X;
                    }
                    break;
                case ConnectorPointBehaviour.Movable:
                    foreach (var seg in Segments)
                    {
                        if (seg.StartPoint.Id == pointId)
                        {
                            if (seg.EndPoint.Behaviour == ConnectorPointBehaviour.Movable
                                || seg.EndPoint.Behaviour == ConnectorPointBehaviour.ClampedSource)
                            {
                                if (seg.Behaviour == SegmentBehaviour.Horizontal)
                                {
                                    seg.EndPoint.Y = seg.StartPoint.Y;
                                }
                                if (seg.Behaviour == SegmentBehaviour.Vertical)
                                {
                                    seg.EndPoint.X = seg.StartPoint.X;
                                }
                            }
                        }
                        if (seg.EndPoint.Id == pointId)
                        {
                            if (seg.StartPoint.Behaviour == ConnectorPointBehaviour.Movable
                                || seg.StartPoint.Behaviour == ConnectorPointBehaviour.ClampedSource)
                            {
                                if (seg.Behaviour == SegmentBehaviour.Horizontal)
                                {
                                    seg.StartPoint.Y = seg.EndPoint.Y;
                                }
                                if (seg.Behaviour == SegmentBehaviour.Vertical)
                                {
                                    seg.StartPoint.X = seg.EndPoint.X;
                                }
                            }
                        }
                    }
                    break;
            }
        }

        /// <summary>
        /// Merges consecutive segments with the same Horizontal or Vertical behaviour: H(A→B)
        /// followed by H(B→C) becomes H(A→C), and B is removed from Points so both lists stay
        /// consistent. Each merge changes Segments during the foreach, so the scan breaks and
        /// restarts. Source and Destination segments are never merged.
        /// </summary>
        private void JoinSegments()
        {
            var needRestart = true;
            while (needRestart)
            {
                needRestart = false;
                ConnectorSegmentVm previous = null;
                foreach (var seg in Segments)
                {
                    if (previous == null)
                    {
                        previous = seg;
                        continue;
                    }
                    if (previous.Behaviour == seg.Behaviour)
                    {
                        if (previous.Behaviour == SegmentBehaviour.Horizontal || previous.Behaviour == SegmentBehaviour.Vertical)
                        {
                            if (Points.Contains(previous.EndPoint))
                            {
                                Points.Remove(previous.EndPoint);
                            }
                            previous.EndPoint = seg.EndPoint;
                            Segments.Remove(seg);
                            needRestart = true;
                            break;
                        }
                    }
                    previous = seg;
                }
            }
        }

        /// <summary>
        /// Looks only at adjacent pairs that are both FixedPoint; for example, (10,20) followed by
        /// (10.05,20) loses its second point. Segments are rebuilt at once so they never refer to
        /// the removed point, and the scan restarts because Points changed during the foreach.
        /// </summary>
        private void RemoveAllPointDuplicates()
        {
            var needRestart = true;
            while (needRestart)
            {
                needRestart = false;
                ConnectorPointVm previous = null;
                foreach (var conn in Points)
                {
                    if (previous == null)
                    {
                        previous = conn;
                        continue;
                    }
                    if (previous.PointType == conn.PointType && previous.PointType == ConnectorPointType.FixedPoint)
                    {
                        if (Math.Abs(previous.X - conn.X) < Tolerance && Math.Abs(previous.Y - conn.Y) < Tolerance)
                        {
                            Points.Remove(conn);
                            RegenerateSegments();
                            needRestart = true;
                            break;
                        }
                    }
                    previous = conn;
                }
            }
        }

        /// <summary>
        /// A segment may be split only if one end is Movable or both ends are ClampedSource, and
        /// only when it is Horizontal or Vertical. The split point is projected onto the segment's
        /// axis, and two Movable fixed points are placed at the same spot before the segment's end
        /// point.
        /// </summary>
        private void SplitSegment(Guid segmentId, Point splitPoint)
        {
            foreach (var seg in Segments)
            {
                if (seg.Id != segmentId)
                {
                    continue;
                }
                if (!(seg.StartPoint.Behaviour == ConnectorPointBehaviour.Movable
                      || seg.EndPoint.Behaviour == ConnectorPointBehaviour.Movable ||
                      (seg.StartPoint.Behaviour == ConnectorPointBehaviour.ClampedSource &&
                       seg.EndPoint.Behaviour == ConnectorPointBehaviour.ClampedSource)))
                {
                    //don't allow edit for this segment
                    return;
                }
                switch (seg.Behaviour)
                {
                    case SegmentBehaviour.Horizontal:
                        splitPoint.Y = seg.StartPoint.Y;
                        break;
                    case SegmentBehaviour.Vertical:
                        splitPoint.X = seg.StartPoint.X;
                        break;
                    default:
                        return; //don't allow edit for this segment
                }
                var segmentCopy = seg;
                foreach (var conn in from point in Points where point == segmentCopy.EndPoint select point)
                {
                    var p1 = PointFactory.CreateExport().Value;
                    p1.Initialize(Id, _appId);
                    p1.X = splitPoint.X;
                    p1.Y = splitPoint.Y;
                    p1.Behaviour = ConnectorPointBehaviour.Movable;
                    p1.PointType = ConnectorPointType.FixedPoint;
                    // IndexOf is evaluated after each insert, so the order becomes p1, p2, end
                    // point. Example: a horizontal segment (0,10)-(100,10) split at (40,37) gets
                    // two points at (40,10), joined by a zero-length segment.
                    Points.Insert(Points.IndexOf(conn), p1);
                    var p2 = PointFactory.CreateExport().Value;
                    p2.Initialize(Id, _appId);
                    p2.X = splitPoint.X;
                    p2.Y = splitPoint.Y;
                    p2.Behaviour = ConnectorPointBehaviour.Movable;
                    p2.PointType = ConnectorPointType.FixedPoint;
                    Points.Insert(Points.IndexOf(conn), p2);
                    // Returning right away matters: RegenerateSegments has just cleared Segments,
                    // so the outer foreach could not continue over it.
                    RegenerateSegments();
                    return;
                }
            }
        }

        /// <summary>
        /// Builds one segment per pair of neighbouring points, so n points give n-1 segments and
        /// zero or one point gives none. It then tags the segment ending at the MarginalMin point
        /// as Source and the one starting at the MarginalMax point as Destination; GetSegmentLen
        /// relies on these tags, and they keep the stubs out of JoinSegments.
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
                var segment = SegmentFactory.CreateExport().Value;
                segment.Initialize(Id, previous, point, _appId);
                segment.SegmentColor = TypeToColor();
                segment.Selected = _selected;
                Segments.Add(segment);
                previous = point;
            }

            foreach (var seg in Segments)
            {
                if (seg.EndPoint.Behaviour == ConnectorPointBehaviour.MarginalMin)
                {
                    seg.Behaviour = SegmentBehaviour.Source;
                }
                if (seg.StartPoint.Behaviour == ConnectorPointBehaviour.MarginalMax)
                {
                    seg.Behaviour = SegmentBehaviour.Destination;
                }
            }
        }

        /// <summary>
        /// Every segment gets the blue brush, whatever ConnectorType is.
        /// </summary>
        private SolidColorBrush TypeToColor()
        {
            return Brushes.Blue;
        }

        /// <summary>
        /// Clears old corners, then inserts a corner (p1.X, p2.Y) between each diagonal pair,
        /// giving a vertical leg and then a horizontal one. For example, (124,80) to (200,120) gets
        /// (124,120). The new corner shares an axis with both neighbours, so each pass fixes one
        /// pair; the scan restarts because the insert shifts indices.
        /// </summary>
        private void RegenerateIntermediarPoints()
        {
            RemovePathPoints(ConnectorPointType.IntermediaryPoint);
            var needRestart = true;
            while (needRestart)
            {
                needRestart = false;
                for (var i = 1; i < Points.Count; i++)
                {
                    var p1 = Points[i - 1];
                    var p2 = Points[i];
                    if (!(Math.Abs(p1.X - p2.X) > Tolerance && Math.Abs(p1.Y - p2.Y) > Tolerance)) continue;
                    var newP = PointFactory.CreateExport().Value;
                    newP.Initialize(Id, _appId);
                    newP.X = p1.X;
                    newP.Y = p2.Y;
                    newP.PointType = ConnectorPointType.IntermediaryPoint;
                    Points.Insert(i, newP);
                    needRestart = true;
                    break;
                }
            }
        }

        /// <summary>
        /// Removes every point of the given type one at a time; if Remove fails, FirstOrDefault
        /// would keep returning the same point, so the loop stops. Segments are not rebuilt here;
        /// callers do that.
        /// </summary>
        private void RemovePathPoints(ConnectorPointType type)
        {
            var ip = Points.FirstOrDefault(entry => entry.PointType == type);
            while (ip != null)
            {
                if (Points.Remove(ip))
                {
                    ip = Points.FirstOrDefault(entry => entry.PointType == type);
                }
                else
                {
                    return;
                }
            }
        }

        /// <summary>
        /// Turns every FloatingPoint preview point into a FixedPoint so that the next
        /// MoveFloatingPoint call keeps it. Only PointType changes, so enumerating Points while
        /// doing this is allowed.
        /// </summary>
        private void MousePointsToFreePoints()
        {
            //only from mouse to fixed point
            foreach (var mp in Points.Where(pt => pt.PointType == ConnectorPointType.FloatingPoint))
            {
                mp.PointType = ConnectorPointType.FixedPoint;
            }
        }

        /// <summary>
        /// A click on an endpoint is ignored here because ConnectToEndPoint handles that case.
        /// Otherwise the click position is used only for that check: the preview is committed,
        /// duplicates are dropped, and segments are rebuilt and merged.
        /// </summary>
        public void AddPathPoint(Point clickPoint)
        {
            //Avoid adding path point on the endpoint
            var endPoint = _endPoints.GetEndPointAtLocation(clickPoint);
            if (endPoint != null)
            {
                return;
            }
            MousePointsToFreePoints();
            RemoveAllPointDuplicates();
            RegenerateSegments();
            JoinSegments();
        }

        /// <summary>
        /// Commits the preview and then marks the point at the growing end as EndPoint: the last
        /// point when drawing from the source, the first point otherwise.
        /// </summary>
        public void EndPath()
        {
            MousePointsToFreePoints();
            //mark the last point as connection point based on the direction
            var lastPoint = _sourceToDestination ? Points.LastOrDefault() : Points.FirstOrDefault();
            if (lastPoint != null)
            {
                lastPoint.PointType = ConnectorPointType.EndPoint;
            }
        }

        /// <summary>
        /// Runs on each mouse move: the mouse position is snapped and the previous preview is
        /// removed. If the growing end is a ClampedSource point, only its Y follows the mouse,
        /// keeping the stub leg vertical. Otherwise an elbow point is added: without Left Shift,
        /// last (124,80) and mouse (200,150) give (200,80) and then (200,150); with Shift the elbow
        /// is (124,150).
        /// </summary>
        public void MoveFloatingPoint(ToolEventInfo tei)
        {
            tei.MousePoint.X = _snapService.SnapHorizontalValue(tei.MousePoint.X);
            tei.MousePoint.Y = _snapService.SnapVerticalValue(tei.MousePoint.Y);
            RemovePathPoints(ConnectorPointType.FloatingPoint);
            var shiftPressed = Keyboard.IsKeyDown(Key.LeftShift);

            if (_sourceToDestination)
            {
                ConnectorPointVm lastPoint = null;
                if (Points.Count != 0)
                {
                    lastPoint = Points.Last();
                }
                if (lastPoint != null)
                {
                    if (lastPoint.Behaviour == ConnectorPointBehaviour.ClampedSource)
                    {
                        lastPoint.Y = tei.MousePoint.Y;
                    }
                    else
                    {
                        //add a new one
                        var newPoint = PointFactory.CreateExport().Value;
                        newPoint.Initialize(Id, _appId);
                        newPoint.X = shiftPressed ? lastPoint.X : tei.MousePoint.X;
                        newPoint.Y = shiftPressed ? tei.MousePoint.Y : lastPoint.Y;
                        newPoint.PointType = ConnectorPointType.FloatingPoint;
                        Points.Add(newPoint);
                    }
                }
                var newP = PointFactory.CreateExport().Value;
                newP.Initialize(Id, _appId);
                newP.X = tei.MousePoint.X;
                newP.Y = tei.MousePoint.Y;
                newP.PointType = ConnectorPointType.FloatingPoint;
                Points.Add(newP);
            }
            else
            {
                // Same as above, but growing from the front of Points when the destination end is
                // attached.
                ConnectorPointVm firstPoint = null;
                if (Points.Count != 0)
                {
                    firstPoint = Points.First();
                }
                if (firstPoint != null)
                {
                    if (firstPoint.Behaviour == ConnectorPointBehaviour.ClampedSource)
                    {
                        firstPoint.Y = tei.MousePoint.Y;
                    }
                    else
                    {
                        //add a new one
                        var newPoint = PointFactory.CreateExport().Value;
                        newPoint.Initialize(Id, _appId);
                        newPoint.X = shiftPressed ? firstPoint.X : tei.MousePoint.X;
                        newPoint.Y = shiftPressed ? tei.MousePoint.Y : firstPoint.Y;
                        newPoint.PointType = ConnectorPointType.FloatingPoint;
                        Points.Insert(0, newPoint);
                    }
                }
                var newPi = PointFactory.CreateExport().Value;
                newPi.Initialize(Id, _appId);
                newPi.X = tei.MousePoint.X;
                newPi.Y = tei.MousePoint.Y;
                newPi.PointType = ConnectorPointType.FloatingPoint;
                Points.Insert(0, newPi);

            }

            // The preview is only resegmented; corners are not regenerated and segments are not
            // merged until AddPathPoint.
            RegenerateSegments();
        }

        /// <summary>
        /// An unknown name does nothing. ReadConnectorType runs first, and its setter rebuilds and
        /// publishes. An output endpoint (IsInput false) becomes Source and an input becomes
        /// Destination; the direction flag is then set so that drawing continues from the other
        /// end.
        /// </summary>
        public void ConnectToEndPoint(string qName)
        {
            var ep = _endPoints.GetEndPoint(qName);
            if (ep == null)
            {
                return;
            }

            ReadConnectorType(ep);
            if (!ep.IsInput)
            {
                Source = ep.PointQualifiedName;
                ConnectToSource(ep.Boundaries.Center());
                _sourceToDestination = true;
            }
            else
            {
                Destination = ep.PointQualifiedName;
                ConnectToDestination(ep.Boundaries.Center());
                _sourceToDestination = false;
            }
            ep.Connected = true;
            // The IsConnected setter publishes a change. Once both ends are named, the remaining
            // preview points are dropped and the editor is told to leave the add-connection tool
            // mode.
            IsConnected = !string.IsNullOrEmpty(Source) && !string.IsNullOrEmpty(Destination);

            if (_isConnected)
            {
                RemovePathPoints(ConnectorPointType.FloatingPoint);
                _eventAggregator.GetEvent<DeviceExitToolMode>().Publish(
                    new ToolEventInfo() { Type = ToolType.AddConnectionEndPoint });
            }


        }

        /// <summary>
        /// Sets the type through the ConnectorType setter, which also regenerates and merges
        /// segments and publishes a change unless _loading is set.
        /// </summary>
        private void ReadConnectorType(DeviceAppBindingPointVm ep)
        {
            ConnectorType = AppConnectorType.SourceToDestination;
        }

        /// <summary>
        /// Making the point floating means the next MoveFloatingPoint removes it together with the
        /// rest of the preview, so the path is redrawn from there. An unknown id is ignored.
        /// </summary>
        public void EditFromPoint(Guid pointId)
        {
            var point = Points.FirstOrDefault(entry => entry.Id == pointId);
            if (point != null)
            {
                point.PointType = ConnectorPointType.FloatingPoint;
            }
        }

        /// <summary>
        /// The payload carries only the editor id, not this connector's Id, so subscribers learn
        /// only which editor changed.
        /// </summary>
        private void ApplicationChanged()
        {
            if (_loading)
            {
                return;
            }
            _eventAggregator.GetEvent<DeviceConnectorChangeEvent>().Publish(new ConnectorInfo { AppId = _appId });
        }
    }
}
