/*
 * Contract to connect to a runtime, kill and delete a resource's function blocks, and disconnect.
 */
using System;
using BrivoVia.Infrastructure.Types.Runtime;
using BrivoVia.Infrastructure.Types.Runtime.Resource;

namespace BrivoVia.Infrastructure.Interfaces.Comm.Management
{
    public interface IForteCleanRequestsExecutor
    {
        /// <summary>
        /// The connection outcome comes back as an Exception value, not a bool.
        /// </summary>
        Exception Connect(RuntimeDetail runtimeDetail);

        void Disconnect(RuntimeDetail runtimeDetail);

        bool KillAndDeleteResourceFbs(Resource resource);
    }
}
