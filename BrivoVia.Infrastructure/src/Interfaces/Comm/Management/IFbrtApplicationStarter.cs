/*
 * Declares the call that sends a configuration's application blocks to the runtime described by a
 * RuntimeDetail and starts them, cancellable through the token.
 */
using System.Collections.Generic;
using System.Threading;

namespace BrivoVia.Infrastructure.Interfaces.Comm.Management
{
    using BrivoVia.Editors.Infrastructure.Models.DeviceDefinition;
    using BrivoVia.Infrastructure.Types.Runtime;

    public interface IFbrtApplicationStarter
    {
        bool DownloadAndStartApplications(List<Block> configurationApplications, RuntimeDetail runtimeDetail, CancellationToken cToken);
    }
}
