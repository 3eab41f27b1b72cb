using System;
using System.ComponentModel.Composition;
using System.Windows;
using BrivoVia.EditorsModule.Services.Controls;
using Prism.Events;
using Prism.Mvvm;

namespace BrivoVia.EditorsModule.ViewModels.Controls
{
    /// <summary>
    /// The line of one transition on the state-machine diagram: from the anchor on its source
    /// state, through the anchor in the middle of the transition, to the anchor on its destination
    /// state. The three points follow the anchors whenever one of them moves.
    /// </summary>
    [Export]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public class StateMachineConnectorVm : BindableBase
    {
        private IAnchorsService _anchorsService;
        private ITransitionsService _transitionsService;
        private Guid _transitionId;
        private Guid _startAnchorId;
        private Guid _transitionAnchorId;
        private Guid _endAnchorId;
        private Point _startPoint;
        private Point _transitionPoint;
        private Point _endPoint;

        public Guid Id { get; set; }

        public Guid TransitionId
        {
            get => _transitionId;
            set
            {
                _transitionId = value;
                OnPropertyChanged(nameof(Transition));
            }
        }

        /// <summary>
        /// The transition this line belongs to; the view shows the line selected with it.
        /// </summary>
        public StateMachineTransitionVm Transition => _transitionsService?.GetTransition(_transitionId);

        public Guid StartAnchorId
        {
            get => _startAnchorId;
            set
            {
                _startAnchorId = value;
                UpdatePoints();
            }
        }

        public Guid TransitionAnchorId
        {
            get => _transitionAnchorId;
            set
            {
                _transitionAnchorId = value;
                UpdatePoints();
            }
        }

        public Guid EndAnchorId
        {
            get => _endAnchorId;
            set
            {
                _endAnchorId = value;
                UpdatePoints();
            }
        }

        public Point StartPoint
        {
            get => _startPoint;
            set => SetProperty(ref _startPoint, value);
        }

        public Point TransitionPoint
        {
            get => _transitionPoint;
            set => SetProperty(ref _transitionPoint, value);
        }

        public Point EndPoint
        {
            get => _endPoint;
            set => SetProperty(ref _endPoint, value);
        }

        [ImportingConstructor]
        public StateMachineConnectorVm(IEventAggregator eventAggregator)
        {
            Id = Guid.NewGuid();
            eventAggregator.GetEvent<HostPozitionChanged>().Subscribe(AnchorMoved, ThreadOption.UIThread);
            eventAggregator.GetEvent<HostResized>().Subscribe(AnchorResized, ThreadOption.UIThread);
        }

        public void Initialize(IAnchorsService anchorsService, ITransitionsService transitionsService)
        {
            _anchorsService = anchorsService;
            _transitionsService = transitionsService;
        }

        private void AnchorMoved(HostPozitionChangedInfo obj)
        {
            if (obj.Id == _startAnchorId || obj.Id == _transitionAnchorId || obj.Id == _endAnchorId)
            {
                UpdatePoints();
            }
        }

        private void AnchorResized(HostChangedInfo obj)
        {
            AnchorMoved(new HostPozitionChangedInfo { Id = obj.HostId });
        }

        /// <summary>
        /// Each point is the centre of its anchor; an anchor that does not exist (yet) keeps the
        /// point where it was.
        /// </summary>
        private void UpdatePoints()
        {
            StartPoint = GetAnchorCenter(_startAnchorId) ?? StartPoint;
            TransitionPoint = GetAnchorCenter(_transitionAnchorId) ?? TransitionPoint;
            EndPoint = GetAnchorCenter(_endAnchorId) ?? EndPoint;
        }

        private Point? GetAnchorCenter(Guid anchorId)
        {
            var anchor = _anchorsService?.GetAnchor(anchorId);
            if (anchor == null)
                return null;
            return new Point(anchor.Left + anchor.ElementWidth / 2, anchor.Top + anchor.ElementHeight / 2);
        }
    }
}
