/*
 * Contract for stopping applications and leaving monitoring mode; the stop command runs
 * asynchronously and yields a CompletionState.
 */
using System.Threading;
using System.Threading.Tasks;

using BrivoVia.Infrastructure.Commands;
using BrivoVia.Infrastructure.Types.Runtime;

namespace BrivoVia.Infrastructure.Interfaces.Comm.Monitoring
{
    public interface IAppMonitoringStop
    {
        Task<CompletionState> OnStopApplicationsCommand(CancellationToken cToken);

        bool IsExecuting { get; }

        void OnStopMonitoringApps(RuntimeDetail runtimeDetail);

        bool StopMonitoringMode();
    }
}
