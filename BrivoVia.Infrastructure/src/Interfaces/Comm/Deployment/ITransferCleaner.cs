/*
 * Contract for a cancellable asynchronous command that cleans a deployment, with a flag telling
 * whether it is running.
 */
using System.Threading;
using System.Threading.Tasks;
using BrivoVia.Infrastructure.Commands;

namespace BrivoVia.Infrastructure.Interfaces.Comm.Deployment
{
    public interface ITransferCleaner
    {
        bool CleanDeployIsExecuting { get; }
        Task<CompletionState> OnCommand(CancellationToken cToken);
    }
}
