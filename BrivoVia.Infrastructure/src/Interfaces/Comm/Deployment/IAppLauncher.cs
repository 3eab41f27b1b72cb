/*
 * Contract for the launch command: a cancellable asynchronous command yielding a completion state,
 * flags for existence, progress and cancellation, and a lookup of the process started for a given
 * runtime.
 */
using BrivoVia.Editors.Infrastructure.Models.DeviceDefinition;
using BrivoVia.Infrastructure.Commands;
using BrivoVia.Infrastructure.Types.Runtime;
using System.Diagnostics;
using System.Threading;
using System.Threading.Tasks;

namespace BrivoVia.Infrastructure.Interfaces.Comm.Deployment
{
    public interface IAppLauncher
    {
        bool LaunchExists { get; }
        bool LaunchIsExecuting { get; }
        bool LaunchCancel { get; set; }
        Task<CompletionState> OnCommand(CancellationToken cToken);
        Process GetProcessForLaunchedRuntime(RuntimeDetail runtimeConnectionDetail);
    }
}
