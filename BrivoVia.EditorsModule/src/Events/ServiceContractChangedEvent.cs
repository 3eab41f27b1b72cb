/*
 * Declares ServiceContractEvent, whose payload identifies a service contract by Guid and tags it
 * with a ServiceContractEventType.
 */
using BrivoVia.Infrastructure.Common;
using Prism.Events;
using System;

namespace BrivoVia.EditorsModule.Events
{
    public class ServiceContractEventInfo
    {
        public Guid ServiceContractId { get; set; }
        public ServiceContractEventType EventType { get; set; }
    }

    public class ServiceContractEvent : PubSubEvent<ServiceContractEventInfo> { }
}
