/*
 * Contract for managing applications on a Melrevio runtime: starting blocks, loading the boot file
 * for the active run environment, querying and processing application status, and asking to stop
 * the runtime. IsAppStopped is settable state that callers share.
 */
using System.Collections.Generic;
using System.Threading;

using BrivoVia.Editors.Infrastructure.Models.DeviceDefinition;
using BrivoVia.Infrastructure.Types.Runtime;
using BrivoVia.Infrastructure.Types.Runtime.Melrevio.Management;

namespace BrivoVia.Infrastructure.Interfaces.Comm.Management
{
    /// <summary>
    /// Starts, queries and stops applications on an Melrevio runtime over its management channel.
    /// </summary>
    public interface IMelrevioAppStarter
    {
        bool IsAppStopped { get; set; }

        bool StartApplications(List<Block> blocks, RuntimeDetail runtimeDetail, CancellationToken cToken);

        void LoadBootFileForActiveRunEnv(List<Block> blocks, RuntimeDetail runtimeDetail);

        void QueryAppStatus(RuntimeDetail runtimeDetail);

        /// <summary>
        /// Unlike the other queries, which return nothing, this one returns a bool.
        /// </summary>
        bool QueryStopRuntime(RuntimeDetail runtimeDetail);

        void ProcessManagementResponse(MelrevioManagementResponse response);

        void StopApplicationStatusPoller();

        void VerifyAndRegisterCommHandler(RuntimeDetail runtimeDetail);

        void Disconnect(RuntimeDetail runtimeDetail);
    }
}
