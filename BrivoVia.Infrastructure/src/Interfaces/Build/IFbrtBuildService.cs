/*
 * Contract for building a set of runtimes from their runtime details, reporting a single bool.
 */
using System.Collections.Generic;
using BrivoVia.Infrastructure.Types.Runtime;

namespace BrivoVia.Infrastructure.Interfaces.Build
{
    public interface IFbrtBuildService
    {
        bool BuildFbrtRuntimes(IEnumerable<RuntimeDetail> fbrtRuntimeDetails);
    }
}
