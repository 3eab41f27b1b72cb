/*
 * Declares StateMachineConnection, whose payload pairs a ConnectType with transition, state and
 * function block Guids.
 */
using System;
using Prism.Events;
using BrivoVia.Infrastructure.Common;

namespace BrivoVia.EditorsModule.Events
{
    public class StateMachineConnectInfo
    {
        public ConnectType ConnectType;
        public Guid IdTransition;
        public Guid IdState;
        public Guid FunctionBlockId;
    }

    public class StateMachineConnection :  PubSubEvent<StateMachineConnectInfo> { }
}
