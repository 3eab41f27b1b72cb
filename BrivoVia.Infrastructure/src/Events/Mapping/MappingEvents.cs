using BrivoVia.Infrastructure.Types.MapMonitorService;
using Prism.Events;

namespace BrivoVia.Infrastructure.Events.Mapping
{
    /// <summary>
    /// A tag mapping request to be sent to the runtime.
    /// </summary>
    public class MappingRequestGeneratedEvent : PubSubEvent<MappingRequest> { }

    /// <summary>
    /// The decoded reply of the runtime to a mapping request.
    /// </summary>
    public class MappingResponseReceivedEvent : PubSubEvent<MappingResponse> { }

    /// <summary>
    /// Bytes received on a mapping connection, not yet decoded.
    /// </summary>
    public class RawMappingResponseReceivedEvent : PubSubEvent<RawAsyncResponse> { }
}
