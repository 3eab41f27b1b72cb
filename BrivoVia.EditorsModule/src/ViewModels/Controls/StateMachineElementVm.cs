/*
 * Base view model for one element on the state machine canvas, holding its id, size, selection and
 * canvas position. Position is kept as a host position plus a relative offset. Each change
 * recomputes Left and Top and publishes HostPozitionChanged with this element's Id. Every instance
 * listens to that same event, so elements whose HostId equals the mover's Id follow it. Edits,
 * selection toggles, resizes and host changes leave through the event aggregator as messages
 * tagged with FunctionBlockId, Id and Type. Dragging runs through PozitionChanged, which scales by
 * the block's zoom factor, until MoveEnded closes the gesture.
 */
using System;
using System.ComponentModel;
using System.ComponentModel.Composition;
using System.Windows;
using System.Windows.Input;
using BrivoVia.EditorsModule.Behaviours;
using BrivoVia.EditorsModule.Events;
using BrivoVia.EditorsModule.Interfaces;
using BrivoVia.EditorsModule.Services;
using BrivoVia.EditorsModule.Services.Controls;
using BrivoVia.Infrastructure.Common;
using Prism.Events;
using Prism.Mvvm;

namespace BrivoVia.EditorsModule.ViewModels.Controls
{
    [Export]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public class StateMachineElementVm : BindableBase, IElementWithDragBehaviour
    {
        private double _elementWidth;
        private double _elementHeight;
        private double _left;
        private double _top;
        private bool _selected;
        private Guid _hostId;
        private Vector _hostPosition;
        private Vector _relativePosition;
        private bool _moving;
        private double _initialLeft;
        private double _initialTop;
        #region Binded Properties

        /// <summary>
        /// Gets a fresh Guid in the constructor; derived Initialize methods overwrite it, so any
        /// message published before that carries the temporary id.
        /// </summary>
        [ReadOnly(true)]
        [Description("State machine element id")]
        [Category("Internal")]
        [DisplayName("Id")]
        public Guid Id { get; set; }

        [ReadOnly(true)]
        [Description("State machine element width")]
        [Category("Internal")]
        [DisplayName("Width")]
        public double ElementWidth
        {
            get => _elementWidth;
            // Every assignment, even of an unchanged value, publishes HostResized with this
            // element's Id as HostId.
            set
            {
                SetProperty(ref _elementWidth, value);
                ElementResized();
            }
        }

        [ReadOnly(true)]
        [Description("State machine element height")]
        [Category("Internal")]
        [DisplayName("Height")]
        public double ElementHeight
        {
            get => _elementHeight;
            set
            {
                SetProperty(ref _elementHeight, value);
                ElementResized();
            }
        }

        public double Left
        {
            get => _left;
            set => SetProperty(ref _left, value);
        }

        public double Top
        {
            get => _top;
            set => SetProperty(ref _top, value);
        }

        public bool Selected
        {
            get => _selected;
            set
            {
                if (_selected == value)
                    return;
                SetProperty(ref _selected, value);
            }
        }

        public StateMachineElementType Type { get; set; }

        #endregion
        public Guid HostId
        {
            get => _hostId;
            // Every assignment publishes HostChanged with this element's Id and the new host, even
            // when the value is unchanged or is Guid.Empty as in NoHost. Left and Top are not
            // recomputed here, so HostPosition must be set separately.
            set
            {
                _hostId = value;

                HostChangedInfo message = new HostChangedInfo
                {
                    ElementId = Id,
                    NewHostId = _hostId
                };

                _eventAggregator.GetEvent<HostChanged>().Publish(message);
            }
        }

        public Vector HostPosition
        {
            get => _hostPosition;
            // Left and Top are recomputed from this value plus RelativePosition, and the result is
            // republished.
            set
            {
                _hostPosition = value;
                UpdateAndNotify();
            }
        }

        public Vector RelativePosition
        {
            get => _relativePosition;
            set
            {
                _relativePosition = value;

                UpdateAndNotify();
            }
        }

        /// <summary>
        /// While true, UpdateStateMachineElement publishes nothing and derived name validation is
        /// skipped, so values applied during model loading are not sent back as edits.
        /// </summary>
        public bool Loading { get; set; }

        /// <summary>
        /// Looked up again from the function block service on every read. PozitionChanged ignores
        /// drags while it is true, and derived MoveEnded overrides publish nothing.
        /// </summary>
        public bool ReadOnly => FunctionBlockService.IsReadOnly(FunctionBlockId);
        [Import]
        protected IFunctionBlockService FunctionBlockService { get; set; }
        [Import]
        private ZoomService ZoomService { get; set; }

        public Guid ConnectorId { get; set; }

        public Guid FunctionBlockId { get; set; }

        private readonly IEventAggregator _eventAggregator;
        public IEventAggregator EventAggregator => _eventAggregator;


        [ImportingConstructor]
        public StateMachineElementVm(IEventAggregator eventAggregator)
        {
            _eventAggregator = eventAggregator;
            Id = Guid.NewGuid();
            _selected = false;
            Loading = false;
            // Handlers run on the UI thread because they set bound properties.
            _eventAggregator.GetEvent<HostPozitionChanged>().Subscribe(HostMoved, ThreadOption.UIThread);
        }

        public void UpdateStateMachineElement(StateMachineElementPropertyType propertyType, string value)
        {
            if (Loading)
                return;
            if (_eventAggregator == null)
                return;
            var info = new StateMachineElementInfo
            {
                FunctionBlockId = FunctionBlockId,
                EntryType = Type,
                EntryId = Id,
                PropertyType = propertyType,
                NewValue = value
            };
            _eventAggregator.GetEvent<UpdateStateMachineElement>().Publish(info);
        }

        /// <summary>
        /// Unlike UpdateStateMachineElement, this ignores Loading and sends no NewValue; the
        /// PropertyType alone carries the request.
        /// </summary>
        public void RequestStartState()
        {
            if (_eventAggregator == null)
                return;
            var info = new StateMachineElementInfo
            {
                FunctionBlockId = FunctionBlockId,
                EntryType = Type,
                EntryId = Id,
                PropertyType = StateMachineElementPropertyType.SetStartState
            };
            _eventAggregator.GetEvent<UpdateStateMachineElement>().Publish(info);
        }

        public Rect GetBoundaries()
        {
            return new Rect
            {
                X = Left,
                Y = Top,
                Width = ElementWidth,
                Height = ElementHeight
            };
        }

        /// <summary>
        /// Selection is toggled first so the message carries the new state. CtrlKey reads the live
        /// keyboard, which lets listeners tell a Ctrl-click from a plain click.
        /// </summary>
        public void ChangeSelection()
        {
            Selected = !Selected;

            // Construct a package of information to be received when the selection changes 
            // (some other classes could find it useful)
            var message = new StateMachineSelectionInfo
            {
                FunctionBlockId = FunctionBlockId,
                Id = Id,
                Type = Type,
                Selected = _selected,
                CtrlKey = Keyboard.IsKeyDown(Key.LeftCtrl) ||  Keyboard.IsKeyDown(Key.RightCtrl)
            };


            _eventAggregator?.GetEvent<StateMachineSelectionRequest>().Publish(message);

        }
        public void ElementResized()
        {
            var message = new HostChangedInfo
            {
                HostId = Id
            };
            _eventAggregator?.GetEvent<HostResized>().Publish(message);
        }

        /// <summary>
        /// Keeps the on-screen spot while detaching, because each setter recomputes Left and Top.
        /// RelativePosition captures Left and Top while the old host is still applied, then the
        /// host origin drops to zero. If HostPosition were reset first, Left and Top would already
        /// have fallen back to the old offset before being captured.
        /// </summary>
        public virtual void NoHost()
        {
            HostId = Guid.Empty;
            RelativePosition = new Vector(Left, Top);
            HostPosition = new Vector(0, 0);
        }


        /// <summary>
        /// Receives every HostPozitionChanged, including its own, and acts only when the sender is
        /// this element's host. Setting HostPosition republishes, so a chain of hosted elements
        /// moves together.
        /// </summary>
        private void HostMoved(HostPozitionChangedInfo obj)
        {
            // Check if we have a host
            if (HostId != obj.Id)
                return;

            // Update my position
            HostPosition = new Vector(obj.Position.X, obj.Position.Y);
        }

        private void UpdateAndNotify()
        {
            // Example: host (100,50) and offset (-120,10) give Left = max(0,-20) = 0 and Top = 60.
            // The unclamped offset is kept, so the element returns to its true place once the host
            // moves right.
            Left = Math.Max(0, _hostPosition.X + _relativePosition.X);
            Top = Math.Max(0, _hostPosition.Y + _relativePosition.Y);
           
            // Publishes the clamped values.
            var message = new HostPozitionChangedInfo
            {
                Id = Id,
                Position = new Point(_left, _top)
            };

            // Publish my new position
            _eventAggregator?.GetEvent<HostPozitionChanged>().Publish(message);
        }

        #region Move

        /// <summary>
        /// Clearing the flag makes the next drag capture a new starting offset.
        /// </summary>
        public virtual void MoveEnded(object sender)
        {
            _moving = false;
        }

        /// <summary>
        /// x and y are the total displacement since the drag began, not per-event deltas. The first
        /// call captures the offset, and each later call adds the zoom-scaled displacement to it.
        /// Example: zoom factor 2, captured X 30, x = 40 gives an offset X of 30 + 20 = 50.
        /// </summary>
        public virtual void PozitionChanged(double x, double y)
        {
            if (ReadOnly)
            {
                return;
            }
            if (!_moving)
            {
                _moving = true;
                _initialLeft = _relativePosition.X;
                _initialTop = _relativePosition.Y;
            }
            IPanAndZoom service = ZoomService.GetService(FunctionBlockId);
            if (service != null)
            {
                x /= service.ZoomFactor;
                y /= service.ZoomFactor;
            }
            // The struct fields are written directly, bypassing the RelativePosition setter, so
            // UpdateAndNotify is called explicitly.
            _relativePosition.X = _initialLeft + x;
            _relativePosition.Y = _initialTop + y;
            UpdateAndNotify();
        }

        #endregion
    }
}
