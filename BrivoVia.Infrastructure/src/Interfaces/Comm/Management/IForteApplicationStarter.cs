/*
 * Contract for downloading configuration blocks to a runtime and starting them, with cancellation,
 * reporting success as a bool.
 */
using System.Collections.Generic;
using System.Threading;

namespace BrivoVia.Infrastructure.Interfaces.Comm.Management
{
    using BrivoVia.Editors.Infrastructure.Models.DeviceDefinition;
    using BrivoVia.Infrastructure.Types.Runtime;

    public interface IForteApplicationStarter
    {
        bool DownloadAndStartApplications(List<Block> configurationApplications, RuntimeDetail runtimeDetail, CancellationToken cToken);

        /// <summary>
        /// Exposed only as object, so callers must cast it before use.
        /// </summary>
        object DownloadRequestsExecutor { get; }
    }
}
