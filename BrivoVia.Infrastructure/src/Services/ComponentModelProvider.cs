/*
 * Resolves editor models from type names and checks dotted application block names against the
 * active run environment. For devices and application blocks, the component resolver maps a type
 * to a file, the model provider loads that file and returns an id, and the model is then fetched
 * by that id. App lookups filter a device's apps by target string.
 * GetAppTargetFromApplicationBlockName walks device, app and block by name, and returns the app's
 * target only if each level matches exactly once. Both services come in through MEF constructor
 * injection.
 */
using BrivoVia.Editors.Infrastructure.ABDefinition;
using BrivoVia.Editors.Infrastructure.Models.DeviceDefinition;
using BrivoVia.Infrastructure.Common;
using BrivoVia.Infrastructure.Interfaces;
using BrivoVia.Infrastructure.Types.Runtime;
using BrivoVia.Infrastructure.Types.Runtime.Melrevio.Management;
using BrivoVia.Infrastructure.Utilities;
using System;
using System.ComponentModel.Composition;
using System.Linq;

namespace BrivoVia.Infrastructure.Services
{
    [Export(typeof(IComponentModelProvider))]
    public class ComponentModelProvider : IComponentModelProvider
    {
        private readonly IComponentResolver _componentResolver;
        private readonly IModelProvider _modelProvider;

        [ImportingConstructor]
        public ComponentModelProvider(IComponentResolver icr, IModelProvider imp)
        {
            _componentResolver = icr;
            _modelProvider = imp;
        }

        /// <summary>
        /// GetDeviceModel needs the id that LoadDevice returns, so the file is loaded on every call
        /// before the model is looked up.
        /// </summary>
        public BrivoViaDevice GetDeviceModelFromDeviceType(string type)
        {
            var deviceFileName     = _componentResolver.GetFileForType(type, ProjectElementType.Device);
            var deviceModelId      = _modelProvider.LoadDevice(deviceFileName);

            return _modelProvider.GetDeviceModel(deviceModelId);
        }

        public App GetAppFromRuntimeType(string type, BrivoViaDevice device)
        {
            // Compares the Target string exactly, e.g. "BrivoVia" from
            // AppTarget.BrivoVia.ToString(). First throws InvalidOperationException when no app
            // matches and returns the first one when several do.
            return device.Apps.Where(app => app.Target == type).ToList().First();
        }

        /// <summary>
        /// Uses the same resolve, load and fetch chain as GetDeviceModelFromDeviceType, with
        /// ApplicationBlock as the element kind.
        /// </summary>
        public ApplicationBlock GetModelFromApplicationBlockType(string type)
        {
            var appBlockFileName        = _componentResolver.GetFileForType(type, ProjectElementType.ApplicationBlock);
            var appBlockModelId         = _modelProvider.LoadApplicationBlock(appBlockFileName);

            return _modelProvider.GetApplicationBlockModel(appBlockModelId);
        }


        /// <summary>
        /// Expects exactly three parts, for example "TestDevice1.TestApp1.TestBlock1", which
        /// returns BrivoVia against the baseline fake environment. A name such as "A.B" or
        /// "A.B.C.D" throws FormatException, and any level with zero or several matches throws
        /// ApplicationException.
        /// </summary>
        public AppTarget GetAppTargetFromApplicationBlockName(string qualifiedAppBlockName)
        {
            var runEnv = _modelProvider.GetActiveRunEnvironment();
            var elementNames = qualifiedAppBlockName.Split('.');

            if (elementNames.Length != 3)
                throw new FormatException("Qualified application name is not formatted properly");

            var devicesWithName              = runEnv.BrivoViaDevice.Where(device => device.Name == elementNames[0]).ToList();

            if (devicesWithName.Count != 1)
                throw new ApplicationException("None or many devices with the specified name found");

            var appsWithName = devicesWithName.First().Apps.Where((app) => app.Name == elementNames[1]).ToList();

            if (appsWithName.Count != 1)
                throw new ApplicationException("None or many apps with the specified name found");

            // The block match only validates the name, because the result comes from the app. If
            // an app's Blocks is null, as in fake environments 9 and 10, Where throws
            // ArgumentNullException.
            var appBlocksWithName = appsWithName.First().Blocks.Where(appBlock => appBlock.Name == elementNames[2]).ToList();

            if (appBlocksWithName.Count != 1)
                throw new ApplicationException("None or many app blocks with the specified name found");

            return appsWithName.First().GetAppTarget();
        }
    }
}
