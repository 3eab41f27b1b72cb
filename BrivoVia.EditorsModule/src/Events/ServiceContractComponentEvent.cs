/*
 * Declares the ServiceActionChanged and ParameterChanged events. Each payload is just a pair of
 * Guids: the item's own Id, plus the Guid of the service contract or parent it belongs to.
 */
using ActiproSoftware.Windows.Controls;
using BrivoVia.EditorsModule.ViewModels.Controls;
using BrivoVia.Infrastructure.Interfaces;
using Prism.Events;
using System;

namespace BrivoVia.EditorsModule.Events
{
    public class ServiceActionInfo
    {
        public Guid Id { get; set; }
        public Guid ServiceContractId { get; set; }
    }

    public class ServiceActionChanged : PubSubEvent<ServiceActionInfo> { }

    public class ParameterInfo
    {
        public Guid Id { get; set; }
        public Guid ParentId { get; set; }
    }

    public class ParameterChanged : PubSubEvent<ParameterInfo> { }
}
