/*
 * Contract for Melrevio monitoring: lists of MonitoringRequest are either executed or queued,
 * incoming responses are converted and published together with their runtime, and StopMonitoring
 * returns an awaitable Task.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using BrivoVia.Infrastructure.Types.MonitorService;
using BrivoVia.Infrastructure.Types.Output;
using BrivoVia.Infrastructure.Types.Runtime;
using BrivoVia.Infrastructure.Types.Runtime.Melrevio.Monitoring;

namespace BrivoVia.Infrastructure.Interfaces.Comm.Monitoring
{
    /// <summary>
    /// Converts monitoring requests into Melrevio messages and publishes the decoded watch values.
    /// </summary>
    public interface IMelrevioMonitoringService
    {
        /// <summary>
        /// Names of the ports currently watched.
        /// </summary>
        List<string> WatchedPorts { get; }

        void ExecuteMonitoringRequests(List<MonitoringRequest> melrevioMonitoringRequest);

        void QueueMonitoringRequest(List<MonitoringRequest> melrevioMonitoringRequest);

        void ConvertToMonitoringResponseAndPublish(MelrevioMonitoringResponse melrevioMonitoringResponse, RuntimeDetail runtimeDetail);

        Task StopMonitoring();

        /// <summary>
        /// When type is omitted, the message is posted as Info.
        /// </summary>
        void PostMonitoringOutputMessage(string message, OutputWindowMessageType type = OutputWindowMessageType.Info);
    }
}
