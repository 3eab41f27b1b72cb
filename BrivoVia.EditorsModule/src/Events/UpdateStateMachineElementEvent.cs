/*
 * Declares update, add and delete events for state-machine elements. All three share a payload of
 * parent and entry Guids, a string value and a WPF Rect position.
 */
using System;
using System.Windows;
using Prism.Events;

namespace BrivoVia.EditorsModule.Events
{
    public class StateMachineElementInfo
    {
        public Guid ParentId;
        public Guid EntryId;
        public String NewValue;
        public Rect Position;
    }

    public class UpdateStateMachineElement : PubSubEvent<StateMachineElementInfo> { }
    public class AddStateMachineElement : PubSubEvent<StateMachineElementInfo> { }
    public class StateMachineDelete : PubSubEvent<StateMachineElementInfo> { }
}
