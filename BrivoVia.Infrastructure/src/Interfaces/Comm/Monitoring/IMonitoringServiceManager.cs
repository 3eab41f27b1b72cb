/*
 * Contract that receives generated monitoring requests, routes them, and returns a Task for
 * awaiting completion of their processing.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using BrivoVia.Infrastructure.Types.MonitorService;

namespace BrivoVia.Infrastructure.Interfaces.Comm.Monitoring
{
    public interface IMonitoringServiceManager
    {
        void OnMonitoringRequestGenerated(List<MonitoringRequest> monitoringRequest);

        void RouteMonitoringRequests(List<MonitoringRequest> monitoringRequest);

        Task CompleteProcessingRequests();
    }
}
