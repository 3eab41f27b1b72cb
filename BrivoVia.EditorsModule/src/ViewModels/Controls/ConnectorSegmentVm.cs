/*
 * Backs one straight piece of a connector between two ConnectorPointVm objects and turns drags on
 * it into moves of both endpoints. Initialize classifies the segment from its endpoints and stores
 * their positions as the drag origin. PozitionChanged scales the offset by the application's zoom,
 * snaps it and shifts both ends together, and MoveEnded rebases the origin and publishes
 * SegmentMove. The two split handlers turn a mouse position into a snapped SegmentSplit request.
 * Because the endpoints are shared objects, writing their X or Y also raises their property
 * changes and updates their own drag origins.
 */
using System;
using System.ComponentModel.Composition;
using System.Windows;
using System.Windows.Input;
using BrivoVia.EditorsModule.Behaviours;
using BrivoVia.EditorsModule.Events;
using BrivoVia.EditorsModule.Interfaces;
using BrivoVia.EditorsModule.Services;
using BrivoVia.EditorsModule.Utils;
using BrivoVia.Infrastructure.Common;
using Prism.Events;
using Prism.Mvvm;

namespace BrivoVia.EditorsModule.ViewModels.Controls
{
    [Export]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public class ConnectorSegmentVm : BindableBase, IElementWithDragBehaviour
    {
        [Import]
        private ZoomService  ZoomService { get; set; }

        [Import]
        private ISnapService SnapService { get; set; }

        [Import]
        private IEventAggregator EventAggregator { get; set; }

        public Guid Id { get; set; }
        public SegmentBehaviour Behaviour { get; set; }

        private Guid _appId;
        private Guid _parentId;


        ConnectorPointVm _startPoint;

        public ConnectorPointVm StartPoint
        {
            get { return _startPoint; }
            set { SetProperty(ref _startPoint, value); }
        }


        ConnectorPointVm _endPoint;

        public ConnectorPointVm EndPoint
        {
            get { return _endPoint; }
            set { SetProperty(ref _endPoint, value); }
        }


        private System.Windows.Media.SolidColorBrush _segmentColor;
        public System.Windows.Media.SolidColorBrush SegmentColor
        {
            get { return _segmentColor; }
            set { SetProperty(ref _segmentColor, value); }
        }

        private bool _selected;
        public bool Selected
        {
            get { return _selected; }
            set { SetProperty(ref _selected, value); }
        }

        /// <summary>
        /// Drag origin of both ends, set by Initialize and by each MoveEnded. Offsets in
        /// PozitionChanged are always added to these, never to the current positions.
        /// </summary>
        System.Windows.Point _initialStart;
        System.Windows.Point _initialEnd;


        public void Initialize(Guid parentId, ConnectorPointVm start, ConnectorPointVm end, Guid appId)
        {
            // Exact equality decides the kind, so ends that differ by any fraction stay Wrong
            // and cannot be dragged.
            Behaviour = SegmentBehaviour.Wrong;

            if (start.X.Equals(end.X) && start.Y.Equals(end.Y))
            {
                Behaviour = SegmentBehaviour.Dot;
            }
            else if (start.X.Equals(end.X))
            {
                Behaviour = SegmentBehaviour.Vertical;
            }
            else if (start.Y.Equals(end.Y))
            {
                Behaviour = SegmentBehaviour.Horizontal;
            }

            // Backing fields are written directly here, so Initialize raises no PropertyChanged
            // for StartPoint, EndPoint or SegmentColor.
            _startPoint = start;
            _endPoint = end;
            _appId = appId;
            _parentId = parentId;
            Id = Guid.NewGuid();
            _initialStart = new System.Windows.Point(_startPoint.X, _startPoint.Y);
            _initialEnd = new System.Windows.Point(_endPoint.X, _endPoint.Y);
            _segmentColor = System.Windows.Media.Brushes.Black;
        }

        public void MoveEnded(object sender)
        {
            // Source and Destination segments, which Initialize never assigns, ignore drags and
            // publish nothing. Dot and Wrong segments never move, but they still rebase and
            // publish SegmentMove here.
            if(Behaviour == SegmentBehaviour.Source || Behaviour == SegmentBehaviour.Destination)
            {
                return;
            }

            _initialStart = new System.Windows.Point(_startPoint.X, _startPoint.Y);
            _initialEnd = new System.Windows.Point(_endPoint.X, _endPoint.Y);

            ConnectorEventInfo ei = new ConnectorEventInfo
            {
                Type = AppConnectorEventType.SegmentMove,
                SegmentId = Id,
                ConnectorId = _parentId,
                AppId = _appId,
            };

            EventAggregator.GetEvent<ApplicationConnection>().Publish(ei);
        }

        public void PozitionChanged(double x, double y)
        {
            if (Behaviour == SegmentBehaviour.Source || Behaviour == SegmentBehaviour.Destination)
            {
                return;
            }

            // Offsets are divided by the application's zoom factor, so at zoom 2 an offset of 40
            // moves the segment 20 units. When ZoomService returns nothing for this application,
            // offsets are used unscaled.
            IPanAndZoom IOW = ZoomService.GetService(_appId);

            if (IOW != null)
            {
                x /= IOW.ZoomFactor;
                y /= IOW.ZoomFactor;
            }

            // One origin per axis is enough: a Horizontal segment has equal Y at both ends and a
            // Vertical one equal X, so _initialStart.X and _initialEnd.Y stand for both ends.
            int nx = SnapService.SnapHorizontalValue(_initialStart.X + x);
            int ny = SnapService.SnapHorizontalValue(_initialEnd.Y + y);

            switch (Behaviour)
            {
                case SegmentBehaviour.Horizontal:
                    {
                        // Horizontal moves get no bound check, since CanMoveTo only tests X.
                        StartPoint.Y = ny;
                        EndPoint.Y = ny;
                    }
                    break;
                case SegmentBehaviour.Vertical:
                    {
                        // Both ends are checked before either is written, so a vertical segment
                        // never ends up with its two points at different X.
                        if(StartPoint.CanMoveTo(nx) && EndPoint.CanMoveTo(nx))
                        {
                            StartPoint.X = nx;
                            EndPoint.X = nx;
                        }
                    }
                    break;
            }

        }

        public void SplitSegment(object sender, MouseButtonEventArgs args)
        {
            var myCanvas = sender as UIElement;
            // Without an ancestor canvas of that name, the click is ignored. Otherwise the click
            // point is taken in that canvas's coordinates, snapped, and sent as the place to split
            // this segment.
            var parentCanvas = myCanvas.FindAnchestor<System.Windows.Controls.Canvas>("ApplicationBlockCanvas");

            if (parentCanvas == null)
            {
                return;
            }

            Point p = args.GetPosition(parentCanvas);
            var x = SnapService.SnapHorizontalValue(p.X);
            var y = SnapService.SnapHorizontalValue(p.Y);

            ConnectorEventInfo ei = new ConnectorEventInfo
            {
                Type = AppConnectorEventType.SegmentSplit,
                SegmentId = Id,
                ConnectorId = _parentId,
                PointValue = new System.Windows.Point(x, y),
                AppId = _appId,
            };
            EventAggregator.GetEvent<ApplicationConnection>().Publish(ei);
        }


        public void DeviceSplitSegment(object sender, MouseButtonEventArgs args)
        {
            var myCanvas = sender as UIElement;
            // Works like SplitSegment, but measures the position against an ancestor Grid with the
            // given name.
            var parentCanvas = myCanvas.FindAnchestor<System.Windows.Controls.Grid>("MainGrid13");

            if (parentCanvas == null)
            {
                return;
            }

            Point p = args.GetPosition(parentCanvas);
            var x = SnapService.SnapHorizontalValue(p.X);
            var y = SnapService.SnapHorizontalValue(p.Y);

            ConnectorEventInfo ei = new ConnectorEventInfo
            {
                Type = AppConnectorEventType.SegmentSplit,
                SegmentId = Id,
                ConnectorId = _parentId,
                PointValue = new System.Windows.Point(x, y),
                AppId = _appId,
            };
            EventAggregator.GetEvent<ApplicationConnection>().Publish(ei);
        }
    }
}
