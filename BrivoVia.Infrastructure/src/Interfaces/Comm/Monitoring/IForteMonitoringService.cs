/*
 * Contract for queuing Forte monitoring requests, with a settable on/off switch and the list of
 * watched ports.
 */
using System.Collections.Generic;

using BrivoVia.Infrastructure.Types.MonitorService;

namespace BrivoVia.Infrastructure.Interfaces.Comm.Monitoring
{
    public interface IForteMonitoringService
    {
        void EnqueueMonitoringRequest(MonitoringRequest monitoringRequest);

        bool MonitoringOn { get; set; }

        List<string> WatchedPorts { get; }
    }
}
