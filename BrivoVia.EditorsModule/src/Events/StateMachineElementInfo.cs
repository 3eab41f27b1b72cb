/*
 * Defines the payload that three Prism pub-sub events carry for updating, adding and deleting
 * state machine elements. Subscribers tell the operations apart by event type, because all three
 * share StateMachineElementInfo.
 */
using BrivoVia.Infrastructure.Common;
using System;
using System.Collections.Generic;
using System.Windows;
using Prism.Events;

namespace BrivoVia.EditorsModule.Events {
    public class StateMachineElementInfo {
        public Guid FunctionBlockId { get; set; }

        /// <summary>
        /// Nothing here enforces which members are filled, so unset ones keep their defaults, such
        /// as Guid.Empty, a null list and the point (0,0).
        /// </summary>
        public StateMachineElementType EntryType;

        public Guid EntryId;

        public StateMachineElementPropertyType PropertyType;

        public Point NewPosition;

        public string NewValue;

        public List<BrivoVia.Editors.Infrastructure.FBDefinition.ECAction> NewStateActions;

        public KeyValuePair<Guid, Guid> SwitchTransitions;
    }

    public class UpdateStateMachineElement : PubSubEvent<StateMachineElementInfo> { }
    public class AddStateMachineElement : PubSubEvent<StateMachineElementInfo> { }
    public class StateMachineDelete : PubSubEvent<StateMachineElementInfo> { }
}
