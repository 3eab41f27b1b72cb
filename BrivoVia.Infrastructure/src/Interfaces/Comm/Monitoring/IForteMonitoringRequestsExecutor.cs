/*
 * Contract for Forte monitoring on resource ports: adding and deleting watches, reading a
 * runtime's watches, forcing and releasing values, and triggering events.
 */
using System;
using BrivoVia.Infrastructure.Types.Runtime;
using BrivoVia.Infrastructure.Types.Runtime.Resource;

namespace BrivoVia.Infrastructure.Interfaces.Comm.Monitoring
{
    public interface IForteMonitoringRequestsExecutor
    {
        Exception Connect(RuntimeDetail runtimeDetail);

        /// <summary>
        /// Each operation returns a RuntimeRequestResult, which separates declined requests from
        /// connection, send and read failures.
        /// </summary>
        RuntimeRequestResult AddWatch(string port, Resource resource);

        RuntimeRequestResult DeleteWatch(string port, Resource resource);

        RuntimeRequestResult ReadWatches(RuntimeDetail runtimeDetail);

        RuntimeRequestResult ForceValue(string value, string port, Resource resource);

        RuntimeRequestResult RemoveForce(string port, Resource resource);

        RuntimeRequestResult TriggerEvent(string port, Resource resource);

        void Disconnect();
    }
}
