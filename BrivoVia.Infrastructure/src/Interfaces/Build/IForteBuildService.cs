using System.Collections.Generic;
using System.Threading;
using BrivoVia.Infrastructure.Types.Runtime;

namespace BrivoVia.Infrastructure.Interfaces.Build
{
    /// <summary>
    /// Drives the building and any cleaning associate with a Forte based runtime.
    /// </summary>
    public interface IForteBuildService
    {
        /// <summary>
        /// Builds all of the runtimes for the given runtime details.
        /// </summary>
        bool BuildForteRuntimes(string projectLocation, IEnumerable<RuntimeDetail> forteRuntimeBuildDetails,
            CancellationToken cToken);
        /// <summary>
        /// Prepares the CMake files for one runtime before it is built.
        /// </summary>
        void ConfigureCmakeFiles(string projectLocation, RuntimeDetail runtimeDetail);
        /// <summary>
        /// Builds the CMake module arguments for the given platform.
        /// </summary>
        string GenerateCmakeModuleArguments(string platform);
    }
}
