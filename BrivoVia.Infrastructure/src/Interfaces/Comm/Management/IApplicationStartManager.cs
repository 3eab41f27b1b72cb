/*
 * Contract for the start command: a cancellable asynchronous command yielding a completion state,
 * a running flag, the list of started app blocks and a way to post output messages.
 */
using BrivoVia.Infrastructure.Commands;
using BrivoVia.Infrastructure.Types.Output;
using BrivoVia.Infrastructure.Types.Runtime;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace BrivoVia.Infrastructure.Interfaces.Comm.Management
{
    public interface IApplicationStartManager
    {
        Task<CompletionState> OnCommand(CancellationToken cToken);
        bool IsExecuting { get; }
        List<StartedAppBlocks> StartedAppBlocks { get; }
        /// <summary>
        /// The message type defaults to Info when the caller leaves it out.
        /// </summary>
        void PostStartOutputMessage(string message, OutputWindowMessageType type = OutputWindowMessageType.Info);
    }
}
