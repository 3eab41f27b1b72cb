using System;
using BrivoVia.Editors.Infrastructure.ABDefinition;
using BrivoVia.Editors.Infrastructure.MappingDefinition;
using BrivoVia.Editors.Infrastructure.Models.DeviceDefinition;
using BrivoVia.Infrastructure.Common;
using BrivoVia.Infrastructure.Models.SC;

namespace BrivoVia.Infrastructure.Interfaces
{
    /// <summary>
    /// Provides access to models
    /// </summary>
    public interface IModelProvider
    {
        /// <summary>
        /// Loads, if neccessary, and returns the GUID of the specified device.
        /// </summary>
        /// <param name="deviceFile">path to device file</param>
        Guid LoadDevice(string deviceFile);


        /// <summary>
        /// Returns the device model from the specified GUID
        /// </summary>
        /// <param name="deviceId"></param>
        BrivoViaDevice GetDeviceModel(Guid deviceId);


        /// <summary>
        /// Loads, if neccessary, and returns the GUID of the specified mapping
        /// </summary>
        /// <param name="mappingFile"></param>
        /// <returns></returns>
        Guid LoadMapping(string mappingFile);

        /// <summary>
        /// Returns the mapping model from the specified mapping GUID
        /// </summary>
        /// <param name="mappingId"></param>
        BrivoViaMapping GetMappingModel(Guid mappingId);

        /// <summary>
        /// Loads, if neccessary, and returns the GUID of the specified application block.
        /// </summary>
        /// <param name="applicationFile"> path to application</param>
        Guid LoadApplicationBlock(string applicationFile);

        /// <summary>
        /// Returns the application block from the specified GUID.
        /// </summary>
        /// <param name="applicationId"></param>
        ApplicationBlock GetApplicationBlockModel(Guid applicationId);

        /// <summary>
        /// Returns the application block target value for a specified application file
        /// </summary>
        /// <param name="applicationFile"></param>
        /// <param name="target"></param>
        /// <returns></returns>
        bool GetApplicationBlockTarget(string applicationFile, ref ApplicationBlockTarget target);

        /// <summary>
        /// Returns the application block file from the specified Guid.
        /// </summary>
        /// <param name="applicationId"></param>
        string GetApplicationBlockFile(Guid applicationId);

        /// <summary>
        /// Loads, if neccessary, and returns the GUID of the specified environment.
        /// </summary>
        /// <param name="environmentFile">path to environment file</param>
        Guid LoadEnvironment(string environmentFile);

        /// <summary>
        /// Returns the environment model from the specified GUID
        /// </summary>
        /// <param name="environmentId"></param>
        RunEnvironment GetEnvironmentModel(Guid environmentId);

        /// <summary>
        /// Returns the currently active environment model.
        /// </summary>
        /// <returns></returns>
        RunEnvironment GetActiveRunEnvironment();

        /// <summary>
        /// Loads, if neccessary, and returns the GUID of the specified service contract
        /// </summary>
        /// <param name="contractFile"></param>
        Guid LoadServiceContract(string contractFile);

        /// <summary>
        /// Returns the service contract model for the specified GUID
        /// </summary>
        /// <param name="contractId"></param>
        BrivoViaServiceContract GetServiceContractModel(Guid contractId);

        /// <summary>
        /// Releases every loaded model; GUIDs handed out earlier should not be used after this.
        /// </summary>
        void DeInitialize();
    }
}
