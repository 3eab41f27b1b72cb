/*
 * Contract for the transfer command, run asynchronously with a cancellation token, with flags for
 * existence, progress and cancellation and an app identifier string.
 */
using System.Threading;
using System.Threading.Tasks;
using BrivoVia.Infrastructure.Commands;

namespace BrivoVia.Infrastructure.Interfaces.Comm.Deployment
{
    public interface IAppTransferer
    {
        bool TransferExists { get; }
        bool TransferIsExecuting { get; }
        string AppID { get; }
        bool TransfereCancel { get; set; }
        Task<CompletionState> OnCommand(CancellationToken cToken);
    }
}
