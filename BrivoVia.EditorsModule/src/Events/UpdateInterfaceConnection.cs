/*
 * Declares UpdateInterfaceConnection, whose payload gives event, data and function block Guids
 * together with Connected and InConnector flags.
 */
using BrivoVia.Infrastructure.Common;
using Prism.Events;
using System;

namespace BrivoVia.EditorsModule.Events
{
    public class ConnectionChangedPayload
    {
        public Guid EventId { get; set; }
        public Guid DataId { get; set; }
        public Guid FunctionBlockId { get; set; }
        public Boolean Connected { get; set; }
        public Boolean InConnector { get; set; }
    }

    public class UpdateInterfaceConnection : PubSubEvent<ConnectionChangedPayload>
    {
    }
}
