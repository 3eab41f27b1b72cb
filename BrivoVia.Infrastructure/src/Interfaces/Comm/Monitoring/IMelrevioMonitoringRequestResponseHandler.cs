/*
 * Contract for the Melrevio monitoring channel: SendRequest sends requests, QueueResponse accepts
 * raw responses, and SendReadAcknowledgement acknowledges a received response.
 */
using System.Threading.Tasks;
using BrivoVia.Infrastructure.Types.MapMonitorService;
using BrivoVia.Infrastructure.Types.Runtime;
using BrivoVia.Infrastructure.Types.Runtime.Melrevio.Monitoring;

namespace BrivoVia.Infrastructure.Interfaces.Comm.Monitoring
{
    /// <summary>
    /// Exchanges monitoring messages with an Melrevio runtime.
    /// </summary>
    public interface IMelrevioMonitoringRequestResponseHandler
    {
        void SendRequest(MelrevioMonitoringRequest request);

        void SendReadAcknowledgement(MelrevioMonitoringResponse melrevioMonitoringResponse);

        void Connect(RuntimeDetail runtimeDetail);

        void Disconnect();

        void QueueResponse(RawAsyncResponse rawAsyncResponse);

        /// <summary>
        /// Returns a Task so callers can await the end of response processing.
        /// </summary>
        Task StopProcessingResponses();
    }
}
