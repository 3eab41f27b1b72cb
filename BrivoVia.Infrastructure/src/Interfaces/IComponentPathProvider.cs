/*
 * Contract that returns lists of path strings for an app's environment, one method for each kind
 * of component, and the local deployment path of a named app on a device.
 */
using System.Collections.Generic;
using BrivoVia.Editors.Infrastructure.Models.DeviceDefinition;

namespace BrivoVia.Infrastructure.Interfaces
{
    public interface IComponentPathProvider
    {
        List<string> GetEnvFbPaths(App app);
        List<string> GetEnvDataMapPaths(App app);
        List<string> GetEnvLuaLibraries(App app);
        List<string> GetEnvAppBlockPaths(App app);
        List<string> GetEnvDataMapsPaths(App app);
        string GetLocalAppDeploymentPath(BrivoViaDevice device, string appName);
    }
}
