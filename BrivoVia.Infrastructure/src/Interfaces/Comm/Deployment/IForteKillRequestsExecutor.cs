/*
 * Contract that connects to and disconnects from a runtime and stops a runtime process; Connect
 * hands back an Exception object rather than a status flag.
 */
using System;
using System.Diagnostics;
using BrivoVia.Infrastructure.Types.Runtime;

namespace BrivoVia.Infrastructure.Interfaces.Comm.Deployment
{
    public interface IForteKillRequestsExecutor
    {
        Exception Connect(RuntimeDetail runtimeDetail);
        void Disconnect(RuntimeDetail runtimeDetail);
        bool KillRuntime(Process runtimeProcess);
    }
}
