/*
 * Keeps the anchor view models attached to one host element (a state or a transition), sorts them
 * by the side they attach to, and spaces them along that side. The constructor subscribes to
 * host-changed, host-resized and anchor-side-changed events. Initialize must then set the host id
 * and services and create the five collections before events can be handled usefully. Each handler
 * filters by host id, or by whether the anchor is already in AllAnchors. It then updates
 * AllAnchors and the side lists and calls RepozitionAnchors, which reads the host's current
 * boundaries through the state or transition service. DeleteAnchor, DeleteAllAnchors and
 * DisconnectAll let the owner remove anchors directly.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel.Composition;
using System.Linq;
using System.Windows;
using BrivoVia.EditorsModule.Events;
using BrivoVia.EditorsModule.ViewModels.Controls;
using BrivoVia.Infrastructure.Common;
using Prism.Events;

namespace BrivoVia.EditorsModule.Services.Controls
{
    /// <summary>
    /// NonShared, so every import gets its own manager with its own host id and collections.
    /// </summary>
    [Export]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public class AnchorPointsManager
    {
        //
        // Members
        //
        private Guid _hostId;
        /// <summary>
        /// These services come from Initialize and are null until then. ElementHostChanged tests
        /// _anchorsService for null to ignore host changes that arrive before initialisation.
        /// </summary>
        private IAnchorsService _anchorsService;
        private IStatesService _statesService;
        private ITransitionsService _transitionsService;

        //
        // Constructor
        //
        [ImportingConstructor]
        public AnchorPointsManager(IEventAggregator eventAggregator)
        {
            // Attach event handlers
            eventAggregator.GetEvent<HostChanged>().Subscribe(ElementHostChanged);
            // The subscriptions exist before Initialize runs, so a handler can fire while _hostId
            // is still Guid.Empty and the collections are still null.
            eventAggregator.GetEvent<HostResized>().Subscribe(ElementHostResized);
            eventAggregator.GetEvent<AnchorToChanged>().Subscribe(AnchorPointChanged);
        }

        /// <summary>
        /// Call once after construction. It replaces all five collections with new empty ones, so
        /// calling it again drops any tracked anchors without calling NoHost on them.
        /// </summary>
        public void Initialize(Guid hostId, IAnchorsService anchorsService, IStatesService statesService, ITransitionsService transitionsService)
        {
            _hostId = hostId;
            _anchorsService = anchorsService;
            _statesService = statesService;
            _transitionsService = transitionsService;

            // Initialize all collections
            AllAnchors = new ObservableCollection<StateMachineAnchorVm>();
            TopAnchors = new ObservableCollection<StateMachineAnchorVm>();
            LeftAnchors = new ObservableCollection<StateMachineAnchorVm>();
            RightAnchors = new ObservableCollection<StateMachineAnchorVm>();
            BottomAnchors = new ObservableCollection<StateMachineAnchorVm>();
        }

        // 
        // Anchors collection
        //
        public ObservableCollection<StateMachineAnchorVm> TopAnchors { get; set; }
        public ObservableCollection<StateMachineAnchorVm> LeftAnchors { get; set; }
        public ObservableCollection<StateMachineAnchorVm> RightAnchors { get; set; }
        public ObservableCollection<StateMachineAnchorVm> BottomAnchors { get; set; }
        /// <summary>
        /// Anchors added by ElementHostChanged or moved by AnchorPointChanged are kept both here
        /// and in the side list that matches their current side.
        /// </summary>
        public ObservableCollection<StateMachineAnchorVm> AllAnchors { get; set; }

        /// <summary>
        /// Finds the anchor in AllAnchors by id, removes it from the side list chosen by its
        /// AnchorType, then removes it from AllAnchors. An unknown id is ignored. No re-layout
        /// follows, so the remaining anchors keep their positions until the next host event.
        /// </summary>
        public void DeleteAnchor(Guid id)
        {
            var anchor = AllAnchors.FirstOrDefault(anch => anch.Id == id);
            if (anchor == null)
                return;

            switch (anchor.AnchorType)
            {
                case AnchorTo.Top:
                    TopAnchors.Remove(anchor);
                    break;
                case AnchorTo.Left:
                    LeftAnchors.Remove(anchor);
                    break;
                case AnchorTo.Right:
                    RightAnchors.Remove(anchor);
                    break;
                case AnchorTo.Bottom:
                    BottomAnchors.Remove(anchor);
                    break;
            }

            AllAnchors.Remove(anchor);
        }
        /// <summary>
        /// Empties all five lists without notifying the anchors, unlike DisconnectAll, which first
        /// calls NoHost on each one.
        /// </summary>
        public void DeleteAllAnchors()
        {
            AllAnchors.Clear();
            TopAnchors.Clear();
            LeftAnchors.Clear();
            RightAnchors.Clear();
            BottomAnchors.Clear();
        }

        //
        // Privates
        //
        private void RepozitionAnchors()
        {
            // Computes RelativePosition for every anchor from the host's boundaries. It looks the
            // host up as a state first and then as a transition. If neither exists, boundaries
            // stays Rect.Empty and nothing moves.
            var boundaries = Rect.Empty;
            var isState = false;

            var state = _statesService.GetState(_hostId);
            if (state != null)
            {
                boundaries = state.GetBoundaries();
                isState = true;
            }
            else
            {
                var transition = _transitionsService.GetTransition(_hostId);
                if (transition != null)
                    boundaries = transition.GetBoundaries();
            }

            if (boundaries == Rect.Empty)
                return;


            // Distribute anchor elements
            var i = 0;
            // Top anchors form a centred run spaced 20 apart. With width 100 and 3 anchors, pos =
            // (100 - 60) / 2 = 20, which gives x = 20, 40 and 60 at y = 0. If the run is wider
            // than the host, pos goes negative.
            var pos = (boundaries.Width - (20 * TopAnchors.Count)) / 2;
            foreach (var element in TopAnchors)
            {
                // On a transition host, every top anchor goes to the same point, the centre offset
                // by 12. Width 100 and height 40 give (44, 14).
                element.RelativePosition = isState 
                    ? new Vector(pos + (i * 20), 0)
                    : new Vector((boundaries.Width - 12) / 2, (boundaries.Height - 12) / 2);
                i++;
            }

            i = 0;
            // Left anchors use the same centred 20-step run along the height, at x = 0, for both
            // host types.
            pos = (boundaries.Height - (20 * LeftAnchors.Count)) / 2;
            foreach (var element in LeftAnchors)
            {
                element.RelativePosition = new Vector(0, pos + (i * 20));
                i++;

            }

            i = 0;
            pos = (boundaries.Height - (20 * RightAnchors.Count)) / 2;
            foreach (var element in RightAnchors)
            {
                // Right anchors sit at x = Width - 12 and bottom anchors at y = Height - 12, with
                // the same centred spacing.
                element.RelativePosition = new Vector(boundaries.Width - 12, pos + (i * 20));
                i++;

            }

            i = 0;
            pos = (boundaries.Width - (20 * BottomAnchors.Count)) / 2;
            foreach (var element in BottomAnchors)
            {
                element.RelativePosition = new Vector(pos + (i * 20), boundaries.Height - 12);
                i++;

            }
        }

        //
        // Event handlers
        //
        private void ElementHostChanged(HostChangedInfo obj)
        {
            // Reacts only when an element moves onto this host. The element is fetched through the
            // anchors service, so elements that are not anchors fail the null check and are
            // skipped.
            if (obj.NewHostId != _hostId) return;

            if (_anchorsService == null)
                return;

            var anchor = _anchorsService.GetAnchor(obj.ElementId);
            if (anchor == null)
                return;

            // The Contains checks keep the same anchor from being listed twice on one side.
            switch (anchor.AnchorType)
            {
                case AnchorTo.Top:
                    if (!TopAnchors.Contains(anchor))
                        TopAnchors.Add(anchor);
                    break;
                case AnchorTo.Left:
                    if (!LeftAnchors.Contains(anchor))
                        LeftAnchors.Add(anchor);
                    break;
                case AnchorTo.Right:
                    if (!RightAnchors.Contains(anchor))
                        RightAnchors.Add(anchor);
                    break;
                case AnchorTo.Bottom:
                    if (!BottomAnchors.Contains(anchor))
                        BottomAnchors.Add(anchor);
                    break;
            }

            // After recording the anchor, the whole host is re-laid out so the new anchor and its
            // neighbours are spaced evenly.
            AllAnchors.Add(anchor);

            RepozitionAnchors();
        }
        /// <summary>
        /// A resize only needs a re-layout, because every position is derived from the current
        /// boundaries.
        /// </summary>
        private void ElementHostResized(HostChangedInfo obj)
        {
            if (obj.HostId != _hostId) return;

            RepozitionAnchors();
        }
        /// <summary>
        /// There is no host id filter here. The AllAnchors lookup makes each manager act only on
        /// anchors it already tracks. The anchor is removed from its old side by id and appended to
        /// the new side, so it comes last in that side's run; positions are then recomputed.
        /// </summary>
        private void AnchorPointChanged(AnchorTypeChangedInfo obj)
        {
            var anchor = GetAnchor(AllAnchors, obj.AnchorId);
            if (anchor == null)
                return;

            // Remove the old port
            switch (obj.OldPort)
            {
                case AnchorTo.Top:
                    var top = GetAnchor(TopAnchors, obj.AnchorId);
                    if (top != null)
                        TopAnchors.Remove(top);
                    break;
                case AnchorTo.Left:
                    var left = GetAnchor(LeftAnchors, obj.AnchorId);
                    if (left != null)
                        LeftAnchors.Remove(left);
                    break;
                case AnchorTo.Right:
                    var right = GetAnchor(RightAnchors, obj.AnchorId);
                    if (right != null)
                        RightAnchors.Remove(right);
                    break;
                case AnchorTo.Bottom:
                    var bottom = GetAnchor(BottomAnchors, obj.AnchorId);
                    if (bottom != null)
                        BottomAnchors.Remove(bottom);
                    break;
            }

            // Add the new port
            switch (obj.NewPort)
            {
                case AnchorTo.Top:
                    TopAnchors.Add(anchor);
                    break;
                case AnchorTo.Left:
                    LeftAnchors.Add(anchor);
                    break;
                case AnchorTo.Right:
                    RightAnchors.Add(anchor);
                    break;
                case AnchorTo.Bottom:
                    BottomAnchors.Add(anchor);
                    break;
            }

            RepozitionAnchors();
        }

        /// <summary>
        /// Linear search by id that returns null when no element matches.
        /// </summary>
        private StateMachineAnchorVm GetAnchor(ObservableCollection<StateMachineAnchorVm> collection, Guid id)
        {
            return collection.FirstOrDefault(element => element.Id == id);
        }

        /// <summary>
        /// Calls NoHost on every anchor while AllAnchors is still intact, then clears all five
        /// lists. The loop must run before the Clear calls, or there would be no anchors left to
        /// notify.
        /// </summary>
        public void DisconnectAll()
        {
            // Remove host id from each anchor
            foreach (var anchor in AllAnchors)
            {
                anchor.NoHost();
            }

            AllAnchors.Clear();
            TopAnchors.Clear();
            BottomAnchors.Clear();
            LeftAnchors.Clear();
            RightAnchors.Clear();
        }
    }
}
