/*
 * Contract for writing CMake list files under a project location, at project-selection, project
 * and module level, with each call reporting success as a bool.
 */
using System.Collections.Generic;
using BrivoVia.Infrastructure.Types.Runtime;

namespace BrivoVia.Infrastructure.Interfaces.Build
{
    public interface ICreateCmakeLists
    {
        bool CreateProjectSelectionCmakeListsFile(string projectLocation);
        bool CreateProjectCmakeListsFile(string projectLocation);
        bool CreateModuleCmakeListsFiles(string projectLocation, IEnumerable<string> moduleNames,
            RuntimeDetail runtimeDetail);
    }
}
