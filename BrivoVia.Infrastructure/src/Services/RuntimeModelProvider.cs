/*
 * Builds runtime connection details and device, app and setting lookups from the device
 * definitions of a run environment, sorting devices into local and remote by their IP string. It
 * is exported to MEF as IRuntimeModelProvider, taking the model provider through the constructor
 * and the component resolver through property import. Several lookups walk the active run
 * environment in the order device, then app, then block, matching each level by name.
 */
namespace BrivoVia.Infrastructure.Services
{
    using Editors.Infrastructure.Models.DeviceDefinition;
    using Infrastructure.Common;
    using Infrastructure.Interfaces;
    using Infrastructure.Types.Runtime;
    using Infrastructure.Utilities;
    using System;
    using System.Collections.Generic;
    using System.ComponentModel.Composition;
    using System.Linq;

    [Export(typeof(IRuntimeModelProvider))]
    public class RuntimeModelProvider : IRuntimeModelProvider
    {
        #region Private

        /// <summary>
        /// Supplies the active run environment and loads application block models; set once in the
        /// constructor.
        /// </summary>
        private readonly IModelProvider _modelProvider;

        #endregion Private

        /// <summary>
        /// Filled by property import after construction, so it cannot be used inside the
        /// constructor.
        /// </summary>
        [Import] private IComponentResolver ComponentResolver { get; set; }

        #region Public

        [ImportingConstructor]
        public RuntimeModelProvider(IModelProvider modelProvider)
        {
            _modelProvider = modelProvider;
        }

        public RuntimeDetail ConstructRuntimeDetail(BrivoVia.Editors.Infrastructure.Models.DeviceDefinition.App app, BrivoViaDevice device)
        {
            // Assembles one detail from the app's own values (name, port, bounds, grid) and its
            // host device's values (IP, name, platform).
            var runtimeType = app.GetAppTarget();
            return new RuntimeDetail
            {
                RuntimeType = runtimeType,
                Platform = device.GetPlatformType(),
                Port = Convert.ToInt32(app.ManagementPort),
                Ip = device.IP,
                DeviceName = device.Name,
                RuntimeName = app.Name,
                RuntimeBounds = app.Bounds,
                RuntimeGrid = app.Grid
            };
        }

        /// <summary>
        /// Yields one detail per app, in the device's app order, with no check on whether the app
        /// is enabled.
        /// </summary>
        public List<RuntimeDetail> ConstructRuntimeDetailsForDevice(BrivoViaDevice device)
        {
            var runtimes = new List<RuntimeDetail>();
            // The seed is the same list as runtimes, so the lambda fills it in place.
            device.Apps.Aggregate(runtimes, (seed, app) =>
            {
                seed.Add(ConstructRuntimeDetail(app, device));
                return seed;
            });
            return runtimes;
        }

        public List<BrivoViaDevice> GetLocalDevicesForRunEnvironment(RunEnvironment runEnvironment)
        {
            return runEnvironment.BrivoViaDevice.Where(device =>
                (device.IP == "localhost" || device.IP == "127.0.0.1") && device.ParseDeviceActive()).ToList();
        }

        /// <summary>
        /// Takes the complement of the local test among active devices, so an inactive device is in
        /// neither list.
        /// </summary>
        public List<BrivoViaDevice> GetRemoteDevicesForRunEnvironment(RunEnvironment runEnvironment)
        {
            var ret = runEnvironment.BrivoViaDevice.Where(row => row.IP != "localhost" && row.IP != "127.0.0.1" && row.ParseDeviceActive());

            return ret.ToList();
        }

        public List<BrivoViaDevice> GetActiveDevicesForRunEnvironment(RunEnvironment runEvnironment)
        {
            return runEvnironment.BrivoViaDevice.Where(device => device.ParseDeviceActive()).ToList();
        }

        public Editors.Infrastructure.ABDefinition.ApplicationBlock GetApplicationBlockModelFromApplicationBlockType(string type)
        {
            // The type name is resolved to a file, the file is loaded to get an id, and only then
            // can the model be fetched by that id.
            var strPath = ComponentResolver.GetFileForType(type, ProjectElementType.ApplicationBlock);
            var id = _modelProvider.LoadApplicationBlock(strPath);

            return _modelProvider.GetApplicationBlockModel(id);
        }

        public List<BrivoVia.Editors.Infrastructure.Models.DeviceDefinition.App> GetLocalAppsForEnvironment(RunEnvironment env)
        {
            // The branch is chosen by whether any device has a loopback IP, active or not; only
            // active devices are then gathered, and only their enabled apps are kept.
            if (env.BrivoViaDevice.Any(ip => ip.IP == "localhost" || ip.IP == "127.0.0.1"))
            {
                var localDevices = GetLocalDevicesForRunEnvironment(env);
                var localApps = new List<BrivoVia.Editors.Infrastructure.Models.DeviceDefinition.App>();
                updatedApps = localDevices.Aggregate(localApps, (seed, device) =>
                {
                    seed.AddRange(device.Apps.Where(app => app.ParseAppEnabled()));
                    return seed;
                });
            }
            else
            {
                var remoteDevices = GetRemoteDevicesForRunEnvironment(env);
                var remoteApps = new List<BrivoVia.Editors.Infrastructure.Models.DeviceDefinition.App>();

                updatedApps = remoteDevices.Aggregate(remoteApps, (seed, device) =>
                {
                    seed.AddRange(device.Apps.Where(app => app.ParseAppEnabled()));
                    return seed;
                });
            }

            return updatedApps;
        }

        /// <summary>
        /// Holds the app list from the most recent GetLocalAppsForEnvironment call, which is also
        /// what that call returns.
        /// </summary>
        private List<BrivoVia.Editors.Infrastructure.Models.DeviceDefinition.App> updatedApps;

        public List<Setting> GetSettingsForAppBlock(RuntimeDetail runtimeDetail, string appBlockName)
        {
            // Each match is one block's whole setting collection, found by device name, app name
            // and block name in the active run environment.
            var settings =
                (from device in _modelProvider.GetActiveRunEnvironment().BrivoViaDevice
                    where device.Name == runtimeDetail.DeviceName
                    from app in device.Apps
                    where app.Name == runtimeDetail.RuntimeName
                    from block in app.Blocks
                    where block.Name == appBlockName
                    select block.Setting).ToList();

            // Two or more matches throw, and no match makes First throw InvalidOperationException.
            if (settings.Count > 1)
            {
                throw new ApplicationException("multiple match for settings");
            }

            return settings.First().ToList();
        }

        /// <summary>
        /// Used to find the runtimedetail from a fully qualified app.block.setting
        /// </summary>
        /// <param name="qualifiedAppBlockName">Format is Device.App.AppBlock.Setting</param>
        /// <returns>Runtime detail from the specific app block</returns>
        public RuntimeDetail ConstructRuntimeDetailFromAppBlockName(string qualifiedAppBlockName)
        {
            var env = _modelProvider.GetActiveRunEnvironment();
            // For "Dev1.Main.Logger.Level" the parts are Dev1 as device, Main as app and Logger as
            // block; parts after the third are not used.
            var elementNames = qualifiedAppBlockName.Split('.');

            var detail = (from device in env.BrivoViaDevice
                where device.Name == elementNames[0]
                from app in device.Apps
                where app.Name == elementNames[1]
                from appBlock in app.Blocks
                where appBlock.Name == elementNames[2]
                select new RuntimeDetail
                {
                    // Unlike ConstructRuntimeDetail, this leaves RuntimeBounds and RuntimeGrid
                    // unset.
                    Ip = device.IP, Port = Convert.ToInt32(app.ManagementPort), Platform = device.GetPlatformType(),
                    RuntimeType = app.GetAppTarget(), DeviceName = device.Name, RuntimeName = app.Name
                }).ToList();

            // Zero matches, or the same path found more than once, both throw.
            if (detail.Count != 1)
            {
                throw new InvalidOperationException("Could not determine runtime from qualified appBlock name");
            }

            return detail.First();
        }
        #endregion Public
    }
}
