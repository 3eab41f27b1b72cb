/*
 * View model for a transition node in the state machine editor, sharing the base element's
 * positioning and messaging and adding a validated name, a condition and anchor points. Initialize
 * must supply the ids and the anchors service before any anchor is created or the model is loaded,
 * since those steps use FunctionBlockId, Id and _anchorsService. Three factory methods create
 * anchors: one hosted by the transition, and two free ones placed left and right of it. Name
 * validation, suffix repair and error reporting follow the same rules as for states.
 */
using System;
using System.ComponentModel;
using System.ComponentModel.Composition;
using System.Windows;
using System.Windows.Input;
using BrivoVia.Editors.Infrastructure.FBDefinition;
using BrivoVia.EditorsModule.Events;
using BrivoVia.EditorsModule.Services.Controls;
using BrivoVia.Infrastructure.Common;
using Prism.Commands;
using Prism.Events;

namespace BrivoVia.EditorsModule.ViewModels.Controls
{
    [Export]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public class StateMachineTransitionVm : StateMachineElementVm, IDataErrorInfo
    {
        private IAnchorsService _anchorsService;
        private string _name;
        [ReadOnly(false)]
        [Description("Transition name")]
        [Category("Definition")]
        [DisplayName("Name")]
        public string Name
        {
            get => _name;
            set
            {
                if (_name == value)
                    return;
                IsValidName(value);
                SetProperty(ref _name, value);
                UpdateStateMachineElement(StateMachineElementPropertyType.Name, value);
            }
        }

        private bool IsError { get; set; }

        [Import]
        public StateMachineTransitionConditionVm Condition { get; set; }

        [Import]
        public AnchorPointsManager AnchorsManager { get; set; }

        public ICommand LostFocusCommand { get; set; }

        [ImportingConstructor]
        public StateMachineTransitionVm(IEventAggregator eventAggregator) : base(eventAggregator)
        {
            Type = StateMachineElementType.Transition;
            LostFocusCommand = new DelegateCommand<string>(OnLostFocusCommand);
        }

        void IsValidName(string value)
        {
            if (Loading)
                return;
           
            // A null or empty name is an error even if the service accepts it. During loading
            // IsError is left unchanged.
            IsError = !FunctionBlockService.IsStateMechineElementsNameValid(FunctionBlockId, Id,value) || string.IsNullOrEmpty(value);
        }

        /// <summary>
        /// A rejected name such as "T1" becomes the first free name among "T1_1", "T1_2" and so on;
        /// an accepted name is assigned as typed.
        /// </summary>
        void OnLostFocusCommand(string obj)
        {
            var s = obj;
            if (IsError)
            {
                // The name is used as a plain prefix, so braces in it are kept as typed.
                string prefix = obj + "_";
                int count = 1;
                do
                {
                    s = prefix + count;
                    IsValidName(s);
                    count++;
                }
                while (IsError);
            }
            Name = s;
           
        }

        /// <summary>
        /// No condition is set up here. LoadFromModel initializes Condition with the ids assigned
        /// here, so it has to run afterwards.
        /// </summary>
        public void Initialize(Guid id, Guid functionBlockId,  IAnchorsService anchorsService, IStatesService statesService, ITransitionsService transitionsService)
        {
            Id = id;
            FunctionBlockId = functionBlockId;
            _anchorsService = anchorsService;
            AnchorsManager.Initialize(id, _anchorsService, statesService, transitionsService);
        }

        /// <summary>
        /// No offset is set, so the anchor keeps a (0,0) relative offset and sits exactly on the
        /// transition's Left and Top while following its moves.
        /// </summary>
        public Guid CreateAnchor(Guid connectorId)
        {
            StateMachineAnchorVm anchor = _anchorsService.CreateAnchorElement(FunctionBlockId);
            anchor.HostId = Id;
            anchor.ConnectorId = connectorId;
            anchor.HostPosition = new Vector(Left, Top);
            anchor.AnchorType = AnchorTo.Center;
            return anchor.Id;
        }

        /// <summary>
        /// Free anchor: HostId is Guid.Empty, so it ignores this transition's moves, and with a
        /// zero host origin its position is the offset clamped at zero. A transition at (200,100)
        /// gives (140,90), and one at (30,5) gives (0,0). It starts unconnected.
        /// </summary>
        public Guid CreateStartAnchor(Guid connectorId)
        {
            StateMachineAnchorVm anchor = _anchorsService.CreateAnchorElement(FunctionBlockId);
            anchor.HostId = Guid.Empty;
            anchor.ConnectorId = connectorId;
            anchor.RelativePosition = new Vector(Left - 60, Top - 10);
            anchor.AnchorType = AnchorTo.Begin;
            anchor.Connected = false;
            return anchor.Id;
        }


        /// <summary>
        /// Mirrors the start anchor on the right, so a transition at (200,100) gives (260,90).
        /// </summary>
        public Guid CreateEndAnchor(Guid connectorId)
        {
            StateMachineAnchorVm anchor = _anchorsService.CreateAnchorElement(FunctionBlockId);
            anchor.HostId = Guid.Empty;
            anchor.ConnectorId = connectorId;
            anchor.RelativePosition = new Vector(Left + 60, Top - 10);
            anchor.AnchorType = AnchorTo.End;
            anchor.Connected = false;
            return anchor.Id;
        }

        public override void MoveEnded(object sender)
        {
            // The drag flag is cleared even for read-only blocks; only editable ones publish the
            // final position as a Transition entry.
            base.MoveEnded(sender);
            if (ReadOnly)
            {
                return;
            }
            StateMachineElementInfo info = new StateMachineElementInfo
            {
                FunctionBlockId = FunctionBlockId,
                EntryId = Id,
                EntryType = StateMachineElementType.Transition,
                PropertyType = StateMachineElementPropertyType.Position,
                NewPosition = new Point(Left, Top)
            };
            EventAggregator.GetEvent<UpdateStateMachineElement>().Publish(info);
        }

        public void LoadFromModel(ECTransition ectransition, Vector position)
        {
            Loading = true;
            // An empty model name falls back to "Source -> Destination", for example "Idle ->
            // Run". Because Loading is set, that derived name is neither validated nor published.
            Name = string.IsNullOrEmpty(ectransition.Name) ? ectransition.Source + " -> " + ectransition.Destination : ectransition.Name;
            Condition.Initialize(FunctionBlockId, Id, ectransition.Condition);
            // Still republishes the position through HostPozitionChanged, so anchors hosted by
            // this transition follow.
            RelativePosition = position;
            Loading = false;
        }

        #region  IDataErrorInfo

        /// <summary>
        /// Only Name can carry an error, and its message is fixed.
        /// </summary>
        public string this[string columnName]
        {
            get
            {
                if (columnName != "Name")
                {
                    return null;
                }
                if (!IsError)
                {
                    return null;
                }
                return "Wrong name";
            }
        }

        public string Error { get; }

        #endregion
    }
}
