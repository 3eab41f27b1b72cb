/*
 * Contract for a Melrevio management channel: SendRequest sends requests, QueueResponse accepts
 * raw incoming responses, and StopProcessingResponses returns a Task for ending their processing.
 */
using System.Threading.Tasks;
using BrivoVia.Infrastructure.Types.MapMonitorService;
using BrivoVia.Infrastructure.Types.Runtime;
using BrivoVia.Infrastructure.Types.Runtime.Melrevio.Management;

namespace BrivoVia.Infrastructure.Interfaces.Comm.Management
{
    public interface IMelrevioManagementMessageHandler
    {
        void QueueResponse(RawAsyncResponse rawAsyncResponse);

        bool SendRequest(MelrevioManagementRequest request);

        void Connect(RuntimeDetail runtimeDetail);

        void Disconnect();

        Task StopProcessingResponses();
    }
}
