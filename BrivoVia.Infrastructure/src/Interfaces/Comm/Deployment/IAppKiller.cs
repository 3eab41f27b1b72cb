using BrivoVia.Infrastructure.Types.Runtime;
using System.Threading;
using System.Threading.Tasks;

namespace BrivoVia.Infrastructure.Interfaces.Comm.Deployment
{
    /// <summary>
    /// Responsible for stopping all runtimes that are currently executing for an application.
    /// </summary>
    public interface IAppKiller
    {
        /// <summary>
        /// Kills every runtime that was deployed.
        /// </summary>
        Task<Commands.CompletionState> OnKillDeployedRuntimesCommand(CancellationToken cToken);
        /// <summary>
        /// The flag tells whether the kill is part of launching the app.
        /// </summary>
        Task<bool> TryKillRuntimes(bool IsLuchningAppKill, CancellationToken cToken);
        bool IsExecuting { get; }
        /// <summary>
        /// Can be set by callers, unlike IsExecuting.
        /// </summary>
        bool CanConsoleWindowExecute { get; set; }
    }
}
