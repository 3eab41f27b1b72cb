/*
 * Backs one draggable point of a connector. Each drag offset is added to the position captured
 * when the last drag ended, or when X or Y was last set outside a drag; the result is snapped and
 * limited by the point's behaviour, and each accepted move is published on the
 * ApplicationConnection event with the point, connector and application ids. Initialize must run
 * before any drag, because it assigns Id and both parent ids and sets MinX and MaxX to NaN. A drag
 * is a series of PozitionChanged calls closed by MoveEnded, which clears the moving flag so the
 * final position becomes the next drag's origin.
 */
using System;
using System.ComponentModel.Composition;
using BrivoVia.EditorsModule.Behaviours;
using BrivoVia.EditorsModule.Events;
using BrivoVia.EditorsModule.Services;
using BrivoVia.Infrastructure.Common;
using Prism.Events;
using Prism.Mvvm;

namespace BrivoVia.EditorsModule.ViewModels.Controls
{
    /// <summary>
    /// NonShared makes each import create a new instance, so every point keeps its own drag state.
    /// </summary>
    [Export]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public class ConnectorPointVm : BindableBase, IElementWithDragBehaviour
    {
        public Guid Id { get; private set; }

        private ConnectorPointType _pointType;
        public ConnectorPointType PointType
        {
            get { return _pointType; }
            set { SetProperty(ref _pointType, value); }
        }

        private ConnectorPointBehaviour _behaviour;
        public ConnectorPointBehaviour Behaviour
        {
            get { return _behaviour; }
            set { SetProperty(ref _behaviour, value); }
        }

        private double _x;
        public double X
        {
            get { return _x; }
            // Outside a drag, any write to X or Y also moves the origin the next drag starts from.
            // This includes a write made by a segment being dragged.
            set { SetProperty(ref _x, value); RecordPosition(); }
        }

        private double _y;
        public double Y
        {
            get { return _y; }
            set { SetProperty(ref _y, value); RecordPosition(); }
        }

        public double MinX { get; set; }
        public double MaxX { get; set; }
        
        /// <summary>
        /// Stays true from the first accepted move of a drag until MoveEnded, and while it is set,
        /// RecordPosition leaves _beforeMove alone.
        /// </summary>
        private bool _moving;

        private System.Windows.Point _beforeMove;

        private Guid _parentId;
        private Guid _appId;

        [Import]
        private ISnapService SnapService { get; set; }

        [Import]
        private IEventAggregator EventAggregator { get; set; }
        public void Initialize(Guid parentId, Guid appId)
        {
            Id = Guid.NewGuid();
            _parentId = parentId;
            _appId = appId;
            // Every comparison with NaN is false, so until MinX or MaxX is assigned, a MarginalMin
            // or MarginalMax point neither moves nor passes CanMoveTo.
            MinX = double.NaN;
            MaxX = double.NaN;
            Behaviour = ConnectorPointBehaviour.Movable;
        }

        private void RecordPosition()
        {
            if (!_moving)
            {
                _beforeMove = new System.Windows.Point(_x, _y);
            }
        }

        public void MoveEnded(object sender)
        {
            _moving = false;
            RecordPosition();

            ConnectorEventInfo ei = new ConnectorEventInfo
            {
                Type = AppConnectorEventType.EndMove,
                PointId = Id,
                ConnectorId = _parentId,
                AppId = _appId,
            };

            EventAggregator.GetEvent<ApplicationConnection>().Publish(ei);
        }

        public void PozitionChanged(double x, double y)
        {
            bool pozitionChanged = false;

            switch (Behaviour)
            {
                case ConnectorPointBehaviour.Movable:
                    // Set before the X and Y writes, so they leave _beforeMove at the drag start
                    // and every offset is added to that origin.
                    _moving = true;
                    X = SnapService.SnapHorizontalValue(_beforeMove.X + x);
                    Y = SnapService.SnapVerticalValue(_beforeMove.Y + y);
                    pozitionChanged = true;
                    break;
                case ConnectorPointBehaviour.MarginalMax:
                    {
                        // Marginal points change only X and ignore the y offset. A position past
                        // the bound is dropped rather than clamped, so the point stays where the
                        // last accepted move left it.
                        int newPosition = SnapService.SnapHorizontalValue(_beforeMove.X + x);
                        if (newPosition <= MaxX)
                        {
                            _moving = true;
                            X = newPosition;
                            pozitionChanged = true;
                        }
                    }
                    break;
                case ConnectorPointBehaviour.MarginalMin:
                    {
                        int newPosition = SnapService.SnapHorizontalValue(_beforeMove.X + x);
                        if (newPosition >= MinX)
                        {
                            _moving = true;
                            X = newPosition;
                            pozitionChanged = true;
                        }
                    }
                    break;
            }

            // Rejected marginal moves publish nothing, so listeners only see Move for positions
            // the point actually took.
            if(pozitionChanged)
            {
                ConnectorEventInfo ei = new ConnectorEventInfo
                {
                    Type = AppConnectorEventType.Move,
                    PointId = Id,
                    ConnectorId = _parentId,
                    AppId = _appId,
                };
                EventAggregator.GetEvent<ApplicationConnection>().Publish(ei);
            }
        }

        /// <summary>
        /// Movable points accept any x. Marginal points apply the same bound test as
        /// PozitionChanged, which lets a segment check both its ends before moving either.
        /// </summary>
        public bool CanMoveTo(int desiredX)
        {
            if (Behaviour == ConnectorPointBehaviour.MarginalMin)
            {
                return desiredX >= MinX;
            }

            return Behaviour != ConnectorPointBehaviour.MarginalMax || desiredX <= MaxX;
        }

        public void EditConnector()
        {
            // edit connection only for connectorPointtype endConector
            if(PointType != ConnectorPointType.EndPoint)
            {
                return;
            }

            ToolEventInfo toolEventInfo = new  ToolEventInfo
            {
                Type = Events.ToolType.EditConnection,
                ConnectionId = _parentId,
                ConnectionPointId = Id,
                appId = _appId,
            };

            EventAggregator.GetEvent<EnterToolMode>().Publish(toolEventInfo);
        }
    }
}
