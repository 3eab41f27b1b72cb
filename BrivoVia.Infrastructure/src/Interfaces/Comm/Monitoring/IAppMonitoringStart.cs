/*
 * Contract for the start-monitoring command: it runs asynchronously with cancellation and yields a
 * CompletionState, reports whether it is executing and which app blocks started, and posts typed
 * output messages.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

using BrivoVia.Infrastructure.Commands;
using BrivoVia.Infrastructure.Types.Output;
using BrivoVia.Infrastructure.Types.Runtime;

namespace BrivoVia.Infrastructure.Interfaces.Comm.Monitoring
{
    public interface IAppMonitoringStart
    {
        Task<CompletionState> OnStartMonitoringCommand(CancellationToken cToken);

        bool IsExecuting { get; }

        List<StartedAppBlocks> StartedAppBlocks { get; }

        void PostStartOutputMessage(string message, OutputWindowMessageType type);
    }
}
