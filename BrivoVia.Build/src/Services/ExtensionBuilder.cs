using BrivoVia.Build.Exceptions;
using BrivoVia.Build.Messages.Build.Extensions.OutputWindow;
using BrivoVia.Editors.Infrastructure.Models.DeviceDefinition;
using BrivoVia.Infrastructure.Common;
using BrivoVia.Infrastructure.Exceptions;
using BrivoVia.Infrastructure.Extensions;
using BrivoVia.Infrastructure.Interfaces;
using BrivoVia.Infrastructure.Interfaces.Build;
using BrivoVia.Infrastructure.Types.Output;
using BrivoVia.Infrastructure.Utilities;
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.IO;
using System.Linq;

namespace BrivoVia.Build.Services
{
    /// <summary>
    /// Copies the runtime extension libraries into the app folders of MELREVIO apps for every device
    /// in the active run environment.
    /// </summary>
    [Export(typeof(IExtensionBuilder))]
    internal class ExtensionBuilder : IExtensionBuilder
    {
        #region Fields

        private readonly IModelProvider _modelProvider;
        private readonly ISettingsProvider _settingsProvider;
        private readonly IFileSystem _fileSystem;
        private readonly IDependency _dependency;
        private RunEnvironment _activeRunEnv;
        private readonly IOutputMessageManager _outputMessageManager;
        private const string ExtensionDirName = "Extension";

        #endregion

        #region Properties

        [Import]
        private IExtensionsService ExtensionService { get; set; }
        #endregion

        #region Constructors

        [ImportingConstructor]
        public ExtensionBuilder(IDependency dependency)
        {
            _modelProvider = dependency.Resolve<IModelProvider>();
            _settingsProvider = dependency.Resolve<ISettingsProvider>();
            _fileSystem = dependency.Resolve<IFileSystem>();
            _outputMessageManager = dependency.Resolve<IOutputMessageManager>();
            _dependency = dependency;
        }

        #endregion

        #region Interface Implementations

        /// <summary>
        /// The active run environment is cached in a field, so BuildExtension must only run from
        /// here. Errors are handled per device and per app, so one failure does not stop the
        /// others. It always returns true.
        /// </summary>
        public bool BuildExtensions()
        {
            _activeRunEnv = _modelProvider.GetActiveRunEnvironment();

            _activeRunEnv.BrivoViaDevice.ContinueOnErrorForEach(device =>
                device.Apps.Where(app => app.GetAppTarget() == AppTarget.BrivoVia).ContinueOnErrorForEach(app => BuildExtension(app, device)));

            return true;
        }

        #endregion

        #region Helper Functions

        private bool BuildExtension(App app, BrivoViaDevice device)
        {
            var appsPath = _dependency.Resolve<IAppBuilder>().AppsDirectory;

            // The folder layout must match the builder's: apps/<run env>/<device IP>/<device
            // name>/<app name>.
            var appDirectoryPath = Path.Combine(appsPath, _activeRunEnv.Name, device.IP, device.Name, app.Name);
            try
            {
                // Devices on plcnext skip the standard interface library. The other platforms
                // copy it and overwrite any older copy.
                if (device.Platform != BrivoViaDevicePlatform.plcnext.ToString())
                {
                    var appFrameworkSourceFilePath = GetStandardExtensionLibPath(device);

                    //  Copy extension to target platform
                    var appFrameworkDestinationFilePath = Path.Combine(appDirectoryPath, Path.GetFileName(appFrameworkSourceFilePath));
                    _fileSystem.CopyFile(appFrameworkSourceFilePath, appFrameworkDestinationFilePath, true);
                }
            }
            catch (CopyException e)
            {
                throw new BuildExtensionException(Errors.build_standard_extension_failed, e);
            }

            try
            {
                // Works on a snapshot of the service providers, so a change to the device's
                // collection during the copy cannot break the loop.
                List<ServiceProvider> tempServiceProviders = new List<ServiceProvider>();
                foreach (ServiceProvider serviceProvider in device.ServiceProviders)
                {
                    tempServiceProviders.Add(serviceProvider);
                }

                foreach (ServiceProvider serviceProvider in tempServiceProviders)
                {
                    //  Get external service provider libraries build for current platform
                    var runtimeExtension = ExtensionService.GetExtensionForContractType(serviceProvider.Contract, device.Platform);

                    // A provider with no extension for this platform is skipped. Providers after it
                    // are still copied, and the problem is posted as information.
                    if (runtimeExtension == null)
                    {
                        _outputMessageManager.PostOutputMessage(string.Format(Errors.extension_source_not_found, serviceProvider.Name), OutputWindowMessageType.Info, OutputWindowSourceType.Build);
                        continue;
                    }

                    foreach (var extensionDependencyFile in runtimeExtension.ExtensionDependencyFiles)
                    {
                        // On plcnext, any dependency whose path contains "lib" anywhere is
                        // skipped. This is a substring test, so a file name containing "lib" is
                        // skipped as well.
                        if (device.Platform == BrivoViaDevicePlatform.plcnext.ToString())
                        {
                            var libFolder = "lib";
                            if (extensionDependencyFile.Contains(libFolder))
                                continue;
                        }

                        var destinationFile = Path.Combine(appDirectoryPath, Path.GetFileName(extensionDependencyFile));
                        _fileSystem.CopyFile(extensionDependencyFile, destinationFile, true);
                    }
                }
            }
            catch (Exception e) when (e is CopyException)
            {
                throw new BuildExtensionException(Errors.build_external_extension_failed, e);
            }

            return true;
        }

        private string GetStandardExtensionLibPath(BrivoViaDevice device)
        {
            // Path is <MelrevioPath setting>/<platform type>/<library name>. An empty setting gives a
            // path relative to the working directory.
            var sourceFilePath = Path.Combine(_settingsProvider.ReadString("MelrevioPath", ""), device.GetPlatformType().ToString(), GetStandardExtensionLibName(device.GetPlatformType()));

            if (!_fileSystem.FileExists(sourceFilePath))
                throw new BuildExtensionException(string.Format(Errors.standard_extension_lib_not_found, sourceFilePath));

            return sourceFilePath;
        }

        private string GetExternalExtensionSourceDirName(string providerName, BrivoViaDevice device)
        {
            var extensionSourceDirPath = Path.Combine(_settingsProvider.ReadString("MelrevioPath", ""), device.GetPlatformType().ToString(), providerName);
            if (!_fileSystem.DirectoryExists(extensionSourceDirPath))
                throw new SourceNotFoundException(string.Format(Errors.extension_source_not_found, extensionSourceDirPath));

            if (_fileSystem.DirectoryIsEmpty(extensionSourceDirPath))
            {
                var message = string.Format(Errors.extension_source_is_empty, extensionSourceDirPath);
                _outputMessageManager.PostOutputMessage(message, OutputWindowMessageType.Info, OutputWindowSourceType.Build);
            }

            return extensionSourceDirPath;
        }

        /// <summary>
        /// Windows platforms use the .dll build and the Linux platforms (raspbian, pixtend_v2,
        /// plcnext) use the .so build. Any other platform throws.
        /// </summary>
        private string GetStandardExtensionLibName(BrivoViaDevicePlatform platform)
        {
            switch(platform)
            {
                //win64 && win32 => .dll
                case BrivoViaDevicePlatform.win64 :
                case BrivoViaDevicePlatform.win32:
                    return "fzsp_intrf.dll";

                //raspbian, pixtend_v2 && plcnext => .so
                case BrivoViaDevicePlatform.raspbian:
                case BrivoViaDevicePlatform.pixtend_v2:
                case BrivoViaDevicePlatform.plcnext:
                    return "libfzsp_intrf.so";

                default:
                    throw new ArgumentOutOfRangeException(nameof(platform), platform, null);
            }
        }

        #endregion
    }
}
