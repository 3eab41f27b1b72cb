/*
 * Declares ConfigurationEvent, whose payload combines a ConfigurationElementEventType with
 * configuration, device, runtime and application Guids and a string Value.
 */
using System;
using Prism.Events;
using BrivoVia.Infrastructure.Common;
namespace BrivoVia.EditorsModule.Events
{

    public class ConfigurationEventInfo
    {
        public ConfigurationElementEventType Type;
        public Guid ConfigurationId;
        public Guid DeviceId;
        public Guid RuntimeId;
        public Guid ApplicationId;
        public String Value;
    }
    public class ConfigurationEvent : PubSubEvent<ConfigurationEventInfo> { }
}
