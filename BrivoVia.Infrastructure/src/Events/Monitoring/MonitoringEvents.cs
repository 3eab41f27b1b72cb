using System.Collections.Generic;
using BrivoVia.Infrastructure.Types.MapMonitorService;
using BrivoVia.Infrastructure.Types.MonitorService;
using Prism.Events;

namespace BrivoVia.Infrastructure.Events.Monitoring
{
    public class MonitoringStateChangedEvent : PubSubEvent<MonitoringState> { }

    /// <summary>
    /// Watch, force or trigger requests of a monitor editor, to be sent to the runtime.
    /// </summary>
    public class MonitoringRequestGeneratedEvent : PubSubEvent<List<MonitoringRequest>> { }

    /// <summary>
    /// Values read from the runtime for the monitor editors.
    /// </summary>
    public class MonitoringResponseReceivedEvent : PubSubEvent<List<MonitoringResponse>> { }

    /// <summary>
    /// Bytes received on a monitoring connection, not yet decoded.
    /// </summary>
    public class RawMonitoringResponseReceivedEvent : PubSubEvent<RawAsyncResponse> { }

    /// <summary>
    /// The user has cancelled monitoring.
    /// </summary>
    public class MonitoringCancelButtonEvent : PubSubEvent { }
}
