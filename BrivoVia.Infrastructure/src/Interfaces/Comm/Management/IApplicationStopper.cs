/*
 * Contract for a cancellable asynchronous stop command that yields a completion state and reports
 * whether it is running.
 */
using BrivoVia.Infrastructure.Commands;
using System.Threading;
using System.Threading.Tasks;

namespace BrivoVia.Infrastructure.Interfaces.Comm.Management
{
    public interface IApplicationStopper
    {
        Task<CompletionState> OnStopApplicationsCommand(CancellationToken cToken);
        bool IsExecuting { get; }
    }
}
