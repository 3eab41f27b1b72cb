/*
 * Declares TagEvent and MappingEvent. Tag payloads name a mapping and a tag by Guid with a string
 * NewValue, while mapping payloads carry NewData as a byte array.
 */
using System;
using Prism.Events;
using BrivoVia.Infrastructure.Common;

namespace BrivoVia.EditorsModule.Events
{
    public class TagEventInfo
    {
        public Guid MappingId;
        public Guid TagId;
        public TagEventType Type;
        public String NewValue;
    }

    public class MappingEventInfo
    {
        public Guid MappingId;
        public MappingEventType Type;
        public byte[] NewData;
    }


    public class TagEvent : PubSubEvent<TagEventInfo> { }
    public class MappingEvent : PubSubEvent<MappingEventInfo>{ }
}
