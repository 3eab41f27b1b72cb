/*
 * Contract for building a set of runtimes from their runtime details, cancellable through a token
 * and returning a single bool.
 */
using System.Collections.Generic;
using System.Threading;
using BrivoVia.Infrastructure.Types.Runtime;

namespace BrivoVia.Infrastructure.Interfaces.Build
{
    public interface IMelrevioBuildService
    {
        bool BuildFzRuntimes(IEnumerable<RuntimeDetail> melrevioRuntimeDetails, CancellationToken cToken);
    }
}
