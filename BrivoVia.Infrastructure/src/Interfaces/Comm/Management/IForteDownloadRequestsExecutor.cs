/*
 * Contract for building a runtime resource step by step: creating it, adding function blocks,
 * connections and parameter values, and starting it; each of these calls reports success as a
 * bool.
 */
using System;
using BrivoVia.Infrastructure.Types.Runtime;
using BrivoVia.Infrastructure.Types.Runtime.Resource;

namespace BrivoVia.Infrastructure.Interfaces.Comm.Management
{
    using BrivoVia.Editors.Infrastructure.ABDefinition;
    using BrivoVia.Editors.Infrastructure.Models.DeviceDefinition;
    using Setting = BrivoVia.Editors.Infrastructure.Models.DeviceDefinition.Setting;

    public interface IForteDownloadRequestsExecutor
    {
        bool CreateResource(Resource resource);

        bool CreateFb(FunctionBlock fb, Resource resource);

        bool CreateConnection(Connector connection, Resource resource);

        bool StartResource(Resource resource);

        /// <summary>
        /// The connection outcome is returned as an Exception value.
        /// </summary>
        Exception Connect(RuntimeDetail runtimeDetail);

        void Disconnect(RuntimeDetail runtimeDetail);

        bool WriteFbParameter(Setting setting, Resource resource);
    }
}
