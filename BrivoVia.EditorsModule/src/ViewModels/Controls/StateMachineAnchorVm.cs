/*
 * Models an anchor, one end of a connector in a state-machine diagram, which is either fixed to a
 * port of its element or detached and free to drag. Setting AnchorType publishes an
 * AnchorToChanged event with the old and new ports. A detached anchor follows position changes,
 * and when a move ends inside a state it publishes a StateMachineConnection request that makes
 * that state the transition's source or destination. Initialize must supply the state, transition
 * and connector services before a detached anchor is dropped. Connected and Number together decide
 * whether the background is shown.
 */
using System.ComponentModel.Composition;
using System.Windows;
using BrivoVia.EditorsModule.Events;
using BrivoVia.EditorsModule.Services.Controls;
using BrivoVia.Infrastructure.Common;
using Prism.Events;

namespace BrivoVia.EditorsModule.ViewModels.Controls
{
  [Export]
  [PartCreationPolicy(CreationPolicy.NonShared)]
  public class StateMachineAnchorVm : StateMachineElementVm
  {
    public AnchorTo AnchorType
    {
      get { return _anchorType; }
      set
      {
        // The event is published on every set, before the field changes; MoveTo is the caller that
        // skips unchanged values.
        AnchorTypeChangedInfo information = new AnchorTypeChangedInfo
        {
          AnchorId = Id,
          OldPort = _anchorType,
          NewPort = value
        };
        _eventAggregator.GetEvent<Services.Controls.AnchorToChanged>().Publish(information);
        _anchorType = value;
      }
    }

    public bool Connected
    {
      get { return _connected; }
      set
      {
        SetProperty(ref _connected, value);
        // Shown when detached or when a number is present; for example a connected anchor with an
        // empty number hides it.
        ShowBackground = !_connected || !string.IsNullOrEmpty(_number);
      }
    }

    public string Number
    {
      get { return _number; }
      set
      {
        SetProperty(ref _number, value);
        ShowBackground = !_connected || !string.IsNullOrEmpty(_number);
      }
    }

    public bool ShowBackground
    {
      get { return _showBackground; }
      set { SetProperty(ref _showBackground, value); }
    }

    //==========================================================

    private AnchorTo _anchorType;
    private bool _connected;
    private string _number;
    private bool _showBackground;

    private IStatesService _statesService;
    private ITransitionsService _transitionsService;
    private IConnectorsService _connectorsService;

    [Import]
    private IEventAggregator _eventAggregator;

    //==========================================================

    [ImportingConstructor]
    public StateMachineAnchorVm(IEventAggregator eventAggregator)
      : base(eventAggregator)
    {
      Type = StateMachineElementType.Anchor;
      // Setting the field directly skips the ShowBackground recalculation, so a new anchor starts
      // connected with no background.
      _connected = true;
    }

    public void Initialize(IStatesService statesService, ITransitionsService transitionsService, IConnectorsService connectorsService)
    {
      _statesService = statesService;
      _transitionsService = transitionsService;
      _connectorsService = connectorsService;
    }

    public void MoveTo(AnchorTo newPort)
    {
      if (!Connected)
        return;
      if (AnchorType == newPort)
        return;
      AnchorType = newPort;
    }

    public Point GetAnchorCenter()
    {
      // Returns the point offset by 6 on both axes from the anchor's top-left corner.
      return new Point(Left + 6, Top + 6);
    }

    public override void MoveEnded(object sender)
    {
      base.MoveEnded(sender);
      if (Connected)
        return;
      // Only the top-left corner is tested against the states, so the drop counts where that
      // corner lands.
      StateMachineStateVm machineStateVm = _statesService.GetStateContaining(Left, Top);
      if (machineStateVm == null)
        return;
      StateMachineConnectorVm connector = _connectorsService.GetConnector(ConnectorId);
      if (connector == null)
        return;
      StateMachineTransitionVm machineTransitionVm = _transitionsService.GetTransition(connector.TransitionId);
      if (machineTransitionVm == null)
        return;
      StateMachineConnectInfo information = new StateMachineConnectInfo
      {
        FunctionBlockId = FunctionBlockId,
        ConnectType = (connector.StartAnchorId == Id) ? ConnectType.TransitionSource : ConnectType.TransitionDestination,
        IdState = machineStateVm.Id,
        IdTransition = machineTransitionVm.Id
      };
      _eventAggregator.GetEvent<StateMachineConnection>().Publish(information);
    }

    public override void PozitionChanged(double x, double y)
    {
      // A connected anchor ignores drag positions and stays on its port.
      if (Connected)
        return;
      base.PozitionChanged(x, y);
    }

    public override void NoHost()
    {
      base.NoHost();
      Connected = false;
      // Clearing the number, together with disconnecting, turns the background on.
      Number = string.Empty;
    }
  }
}
