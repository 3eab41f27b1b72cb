using BrivoVia.Editors.Infrastructure.ABDefinition;
using BrivoVia.Editors.Infrastructure.Models.DeviceDefinition;
using Setting = BrivoVia.Editors.Infrastructure.Models.DeviceDefinition.Setting;
using BrivoVia.Infrastructure.Common;
using BrivoVia.Infrastructure.Types.Runtime;
using System.Collections.Generic;

namespace BrivoVia.Infrastructure.Interfaces
{
    /// <summary>
    /// Builds runtime details and device lists for run environments.
    /// </summary>
    public interface IRuntimeModelProvider
    {
        /// <summary>
        /// Constructs the RuntimeDetail for the given app and device.
        /// </summary>
        /// <param name="app"> Application name info.</param>
        /// <param name="device">Device info.</param>
        /// <returns></returns>
        RuntimeDetail ConstructRuntimeDetail(App app, BrivoViaDevice device);


        /// <summary>
        /// Constructs the RuntimeDetails for the given device
        /// </summary>
        /// <param name="device"></param>
        /// <returns></returns>
        List<RuntimeDetail> ConstructRuntimeDetailsForDevice(BrivoViaDevice device);

        /// <summary>
        /// Returns all local devices configured for the specified run environment.
        /// </summary>
        /// <param name="runtimeEnvironment"></param>
        List<BrivoViaDevice> GetLocalDevicesForRunEnvironment(RunEnvironment runtimeEnvironment);

        /// <summary>
        /// Returns all remote devices (non localhost devices) configured for the specified run environment.
        /// </summary>
        /// <param name="runEnvironment"></param>
        List<BrivoViaDevice> GetRemoteDevicesForRunEnvironment(RunEnvironment runEnvironment);

        /// <summary>
        /// Returns all non configured devices (all detectable devices).
        /// </summary>
        /// <param name="runEvnironment"></param>
        List<BrivoViaDevice> GetActiveDevicesForRunEnvironment(RunEnvironment runEvnironment);

        /// <summary>
        /// Resolves an application block model from its type name.
        /// </summary>
        ApplicationBlock GetApplicationBlockModelFromApplicationBlockType(string type);
        List<App> GetLocalAppsForEnvironment(RunEnvironment env);
        /// <summary>
        /// Expects the qualified name of the application block.
        /// </summary>
        RuntimeDetail ConstructRuntimeDetailFromAppBlockName(string qualifiedAppBlockName);
        /// <summary>
        /// The settings that apply to one application block on the given runtime.
        /// </summary>
        List<Setting> GetSettingsForAppBlock(RuntimeDetail runtimeDetail, string appBlockName);
    }
}
