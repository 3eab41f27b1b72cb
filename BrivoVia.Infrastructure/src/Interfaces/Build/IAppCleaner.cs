/*
 * Contract for a cancellable asynchronous clean command that yields a completion state, plus a
 * flag telling whether a clean is running.
 */
using System.Threading;
using System.Threading.Tasks;
using BrivoVia.Infrastructure.Commands;

namespace BrivoVia.Infrastructure.Interfaces.Build
{
    public interface IAppCleaner
    {
        Task<CompletionState> OnCommand(CancellationToken cancellationToken);
        bool CleanIsExecuting { get; }
    }
}
