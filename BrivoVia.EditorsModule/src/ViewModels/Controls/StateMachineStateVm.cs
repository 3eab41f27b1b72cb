/*
 * View model for a state node in the state machine editor, extending the canvas element with a
 * validated name, a start-state flag, entry actions, outgoing transitions and anchor points.
 * Initialize wires ids and services into the child view models and has to run before anchors are
 * created or the model is loaded. LoadFromModel then fills the state with Loading set, so nothing
 * is published as an edit. Name edits are checked against the function block, reported through
 * IDataErrorInfo and repaired on focus loss with a numbered suffix. A finished drag publishes the
 * final position as a Position update.
 */
using System;
using System.ComponentModel;
using System.ComponentModel.Composition;
using System.Globalization;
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
    public class StateMachineStateVm : StateMachineElementVm, IDataErrorInfo
    {
        private string _name;
        private bool _startState;

        [ReadOnly(false)]
        [Description("State name")]
        [Category("Definition")]
        [DisplayName("Name")]
        public string Name
        {
            get => _name;
            set
            {
                // Validation runs before storing, so the indexer already reflects the new name
                // when PropertyChanged fires. An invalid name is still stored and published.
                if (_name == value)
                    return;
                IsValidName(value);
                SetProperty(ref _name, value);
                UpdateStateMachineElement(StateMachineElementPropertyType.Name, value);
            }
        }

        [ReadOnly(false)]
        [Description("Initial state.")]
        [Category("Definition")]
        [DisplayName("Start State")]
        public bool StartState
        {
            get => _startState;
            set
            {
                if (_startState == value)
                    return;
                SetProperty(ref _startState, value);

                // Only a change to true is published, with NewValue "True"; clearing the flag
                // stays local.
                if (_startState)
                    UpdateStateMachineElement(StateMachineElementPropertyType.SetStartState, value.ToString());
            }
        }

        private IAnchorsService _anchorsService;

        private bool IsError { get; set; }

        [Import]
        public StateActionsVm EntryActions { get; set; }
        [Import]
        public StateOutTransitionsVm OutTransitions { get; set; }
        [Import]
        public AnchorPointsManager AnchorsManager { get; set; }

        public ICommand LostFocusCommand { get; set; }

        [ImportingConstructor]
        public StateMachineStateVm(IEventAggregator eventAggregator ) : base(eventAggregator)
        {
            Type = StateMachineElementType.State;
            LostFocusCommand = new DelegateCommand<string>(OnLostFocusCommand);
        }

        void IsValidName(string value)
        {
            if  (Loading)
                return;
            // A name is an error when the service rejects it for this element in this block, or
            // when it is null or empty. During loading IsError keeps its previous value.
            IsError = !FunctionBlockService.IsStateMechineElementsNameValid(FunctionBlockId, Id, value) || string.IsNullOrEmpty(value);
        }

        /// <summary>
        /// IsError reflects the last name validated. When it is set, suffixes _1, _2 and so on are
        /// tried until the service accepts one. For example, with "Idle" and "Idle_1" both taken,
        /// Name becomes "Idle_2". Without an error, the text is assigned as typed.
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

        public void Initialize(Guid id, Guid functionBlockId, bool startState , IAnchorsService anchorsService, IStatesService statesService, ITransitionsService transitionsService, IConnectorsService connectorsService)
        {
            Id = id;
            FunctionBlockId = functionBlockId;
            _anchorsService = anchorsService;
            AnchorsManager.Initialize(id, anchorsService, statesService, transitionsService);
            EntryActions.FunctionBlockId = functionBlockId;
            EntryActions.StateId = id;
            OutTransitions.Initialize(functionBlockId, id,  transitionsService, _anchorsService, connectorsService);
            // The backing field is set directly, so the initial flag raises no PropertyChanged and
            // no SetStartState message.
            _startState = startState;
        }

        /// <summary>
        /// Returns Guid.Empty until Initialize supplies an anchors service. The anchor is hosted by
        /// this state at offset (10,10), so a state at (300,200) puts it at (310,210). With
        /// initCounter, the anchor is numbered by the current count of outgoing transitions,
        /// formatted independently of culture.
        /// </summary>
        public Guid CreateAnchor(AnchorTo location, Guid groupId, bool initCounter = false)
        {
            if (_anchorsService == null)
                return Guid.Empty;

            StateMachineAnchorVm anchor = _anchorsService.CreateAnchorElement(FunctionBlockId);
            anchor.HostId = Id;
            anchor.ConnectorId = groupId;
            anchor.RelativePosition = new Vector(10, 10);
            anchor.HostPosition = new Vector(Left, Top);
            anchor.AnchorType = location;
            if (initCounter)
                anchor.Number = OutTransitions.Transitions.Count.ToString(CultureInfo.InvariantCulture);
            return anchor.Id;
        }

        public override void MoveEnded(object sender)
        {
            // The base call clears the drag flag first, so a read-only block still ends the
            // gesture; only editable blocks publish the clamped Left and Top.
            base.MoveEnded(sender);
            if (ReadOnly)
            {
                return;
            }
            StateMachineElementInfo info = new StateMachineElementInfo
            {
                FunctionBlockId = FunctionBlockId,
                EntryId = Id,
                EntryType = StateMachineElementType.State,
                PropertyType = StateMachineElementPropertyType.Position,
                NewPosition = new Point(Left, Top)
            };
            EventAggregator.GetEvent<UpdateStateMachineElement>().Publish(info);
        }

        #region LoadFromModel

        /// <summary>
        /// Loading suppresses validation and edit messages. RelativePosition still publishes
        /// through HostPozitionChanged, so hosted anchors follow. The start flag is not read here;
        /// it comes from Initialize.
        /// </summary>
        public void LoadFromModel(ECState eccstate, Vector position)
        {
            Loading = true;
            RelativePosition = position;
            Name = eccstate.Name;
            EntryActions.LoadFromModel(eccstate.ECAction);
            Loading = false;
        }
        #endregion Load

        #region IDataErrorInfo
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
