/*
 * Declares Prism pub/sub event types and the plain payload classes they carry. They cover host
 * position, host changes and resizes, anchor changes and state machine selection. Subscribers
 * obtain an event through Prism's event aggregator with GetEvent and receive the payload class as
 * the argument. Payload fields are public and mutable, with no constructors.
 */
using BrivoVia.Infrastructure.Common;
using Prism.Events;
using System;
using System.Windows;

namespace BrivoVia.EditorsModule.Services.Controls
{
    #region Positon of host

    public class HostPozitionChanged : PubSubEvent<HostPozitionChangedInfo> { }

    public class HostPozitionChangedInfo
    {
        public Guid Id;
        public Point Position;
    }

    #endregion Positon of host

    #region Changed host of a block

    public class HostChanged : PubSubEvent<HostChangedInfo> { }

    /// <summary>
    /// HostResized reuses HostChangedInfo, so a subscriber tells the two apart only by which event
    /// it subscribed to.
    /// </summary>
    public class HostResized : PubSubEvent<HostChangedInfo> { }

    public class HostChangedInfo
    {
        public Guid ElementId;
        public Guid NewHostId;
        public Guid HostId;
    }

    #endregion Changed host of a block

    #region Changed anchoring of a block

    public class AnchorToChanged : PubSubEvent<AnchorTypeChangedInfo> { }

    public class AnchorTypeChangedInfo
    {
        public Guid AnchorId;
        public AnchorTo OldPort;
        public AnchorTo NewPort;
    }

    #endregion Changed anchoring of a block

    #region State machine events

    public class StateMachineSelectionChanged: PubSubEvent<StateMachineSelectionInfo>{ }

    /// <summary>
    /// The request and changed events share StateMachineSelectionInfo; any Guid field a publisher
    /// leaves unset stays Guid.Empty.
    /// </summary>
    public class StateMachineSelectionRequest : PubSubEvent<StateMachineSelectionInfo> { }

    public class StateMachineSelectionInfo
    {
        public Guid FunctionBlockId;
        public bool Selected;
        public Guid Id;
        public StateMachineElementType Type;
        public bool CtrlKey;
    }

    #endregion State machine events
}
