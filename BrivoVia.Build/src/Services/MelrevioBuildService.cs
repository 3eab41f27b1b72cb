/*
 * Places the MELREVIO executable for each requested runtime into per-application folders under the
 * builder's apps directory. BuildFzRuntimes materializes the details and passes each one to
 * BuildWithoutSourceCode. That method reads the MelrevioPath setting, picks the executable file
 * name from the device platform and checks that the file exists. CopyExecutableToRuntimeDirectory
 * then resolves the detail's unique names from the builder's map. For each name it recreates an
 * empty folder built from the active run environment, the Ip and the first two name parts, and
 * copies the executable into it. A CancellationToken is threaded through and checked before each
 * name, and copy failures are rethrown as AppCopyException.
 */
namespace BrivoVia.Build.Services
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel.Composition;
    using System.IO;
    using System.Linq;
    using System.Threading;

    using BrivoVia.Build.Messages.Build.Runtime.OutputWindow;
    using BrivoVia.Infrastructure.Common;
    using BrivoVia.Infrastructure.Exceptions;
    using BrivoVia.Infrastructure.Extensions;
    using BrivoVia.Infrastructure.Interfaces;
    using BrivoVia.Infrastructure.Interfaces.Build;
    using BrivoVia.Infrastructure.Types.Output;
    using BrivoVia.Infrastructure.Types.Runtime;

    /// <summary>
    /// Defines the Melrevio Build Service
    /// </summary>
    /// <seealso cref="BrivoVia.Infrastructure.Interfaces.Build.IMelrevioBuildService" />
    [Export(typeof(IMelrevioBuildService))]
    public class MelrevioBuildService : IMelrevioBuildService
    {
        /// <summary>
        /// The status bar notifier
        /// </summary>
        private readonly IStatusBarNotifier _statusBarNotifier;

        /// <summary>
        ///     The application builder
        /// </summary>
        private readonly IAppBuilder _appBuilder;

        /// <summary>
        ///     The file system
        /// </summary>
        private readonly IFileSystem _fileSystem;

        /// <summary>
        ///     The settings provider
        /// </summary>
        private readonly ISettingsProvider _settingsProvider;

        /// <summary>
        ///     The model provider
        /// </summary>
        private readonly IModelProvider _modelProvider;

        /// <summary>
        /// The logger
        /// </summary>
        private readonly IBrivoViaLogger _logger;
        /// <summary>
        ///     Initializes a new instance of the <see cref="MelrevioBuildService" /> class.
        /// </summary>
        /// <param name="dependency">The dependency container.</param>
        [ImportingConstructor]
        public MelrevioBuildService(IDependency dependency)
        {
            // The logger is resolved first so the closing debug message can use it; the status bar
            // notifier joins the same set of builder, file system, settings and model services.
            _logger = dependency.Resolve<IBrivoViaLogger>();
            _statusBarNotifier = dependency.Resolve<IStatusBarNotifier>();
            _appBuilder = dependency.Resolve<IAppBuilder>();
            _fileSystem = dependency.Resolve<IFileSystem>();
            _settingsProvider = dependency.Resolve<ISettingsProvider>();
            _modelProvider = dependency.Resolve<IModelProvider>();
            _logger.LogDebug("Service dependencies successfully resolved.");
        }

        /// <summary>
        ///     Builds the melrevio runtimes.
        /// </summary>
        /// <param name="melrevioRuntimeDetails">The melrevio runtime details.</param>
        /// <param name="cToken">The c token.</param>
        public bool BuildFzRuntimes(IEnumerable<RuntimeDetail> melrevioRuntimeDetails, CancellationToken cToken)
        {
            // The status bar goes busy before any work and gets a second post only after the loop
            // below returns.
            _statusBarNotifier.PostMessage(5, StatusBarStatus.Busy, "Building MELREVIO runtimes");
            var message = string.Format(Info.building_runtime, AppTarget.BrivoVia);
            _appBuilder.PostBuildOutputMessage(message, OutputWindowMessageType.Info, 0);

            // An input that is already an IList is used as is; any other sequence is copied once
            // with ToList, so this method enumerates the caller's sequence only once.
            var runtimes = melrevioRuntimeDetails is IList<RuntimeDetail> list1 ? 
                list1 : melrevioRuntimeDetails.ToList();

            // The token reaches every runtime; the method's true result does not depend on the
            // value ReturnOnErrorForEach gives back and is returned once the loop comes back.
            runtimes.ReturnOnErrorForEach(x => BuildWithoutSourceCode(x, cToken));
            _statusBarNotifier.PostMessage(100, StatusBarStatus.Busy, "Building MELREVIO runtimes");
            return true;
        }

        /// <summary>
        /// Builds the without source code.
        /// </summary>
        /// <param name="runtimeDetail">The melrevio runtime detail.</param>
        /// <param name="cToken">The c token.</param>
        /// <exception cref="InvalidPathException">melrevioSrcPath</exception>
        private bool BuildWithoutSourceCode(RuntimeDetail runtimeDetail, CancellationToken cToken)
        {
            _logger.LogDebug($"Copying melrevio {runtimeDetail}...");
            // The setting is read again for every runtime detail, and an empty value stops that
            // detail with InvalidPathException before its platform is examined.
            var melrevioSrcPath = _settingsProvider.ReadString(@"MelrevioPath", string.Empty);
            if (string.IsNullOrEmpty(melrevioSrcPath))
            {
                throw new InvalidPathException(string.Format(Errors.empty_runtime_path, AppTarget.BrivoVia));
            }

            string executableName;
            // The win64 and win32 platforms use the .exe name, while raspbian and pixtend_v2 use
            // the bare name; any platform value not listed throws ArgumentOutOfRangeException.
            switch (runtimeDetail.Platform)
            {
                case BrivoViaDevicePlatform.win64:
                case BrivoViaDevicePlatform.win32:
                    executableName = "brivovia.exe";
                    break;

                case BrivoViaDevicePlatform.raspbian:
                case BrivoViaDevicePlatform.pixtend_v2:
                    executableName = "brivovia";
                    break;

                // plcnext devices get no executable and count as built without anything being copied.
                case BrivoViaDevicePlatform.plcnext:
                    return true;
                default:
                    throw new ArgumentOutOfRangeException();
            }

            // The source executable is looked for in a subfolder named after the platform enum
            // value, for example MelrevioPath\win64\brivovia.exe.
            var melrevioSrcFilePath = Path.Combine(melrevioSrcPath, runtimeDetail.Platform.ToString(), executableName);
            // A missing executable is reported as InvalidPathException naming the full expected
            // file path, so a wrong platform subfolder is caught here and not during the copy.
            if (_fileSystem.FileExists(melrevioSrcFilePath))
            {
                return CopyExecutableToRuntimeDirectory(runtimeDetail, cToken, melrevioSrcFilePath);
            }
            throw new InvalidPathException(
                    string.Format(
                        Errors.runtime_path_not_valid,
                        AppTarget.BrivoVia,
                        melrevioSrcFilePath));
        }
        /// <summary>
        /// Copies the executable to runtime directory.
        /// </summary>
        /// <param name="runtimeDetail">The melrevio runtime detail.</param>
        /// <param name="cToken">The c token.</param>
        /// <param name="srcFileName">Name of the source file.</param>
        /// <exception cref="AppCopyException"></exception>
        public bool CopyExecutableToRuntimeDirectory(RuntimeDetail runtimeDetail, CancellationToken cToken, string srcFileName)
        {
            _logger.LogDebug("Copying executables to Runtimes directory" +
                     $"for runtimeDetail <{runtimeDetail}>");
            // The detail is the key into the builder's unique-name map, so one runtime can receive
            // the executable in several app folders.
            var uniqueNames = _appBuilder.RuntimeUniqueNamesMap.GetValue(runtimeDetail);
            _logger.LogDebug($"Runtime uniqueNames <{uniqueNames.ToString<string>()}>");
            var result = uniqueNames.ReturnOnErrorForEach(runtimeUniqueName =>
            {
                // Cancellation is checked before each unique name, so names already copied stay in
                // place when the token fires, and OperationCanceledException leaves the lambda.
                cToken.ThrowIfCancellationRequested();

                // The name needs at least two dot-separated parts; for Plant.Hmi the folders are
                // Plant and then Hmi, and extra parts are ignored.
                var appInfo = runtimeUniqueName.Split('.');
                // For a win64 runtime and the name Plant.Hmi, the file ends at AppsDirectory, run
                // environment name, Ip, Plant, Hmi, brivovia.exe.
                var runtimeAppsDirectory = Path.Combine(_appBuilder.AppsDirectory,
                    _modelProvider.GetActiveRunEnvironment().Name);
                var directoryName = Path.Combine(
                    runtimeAppsDirectory,
                    runtimeDetail.Ip,
                    appInfo[0],
                    appInfo[1]);

                // GetFileName returns null only for a null path; the empty fallback would make
                // fullFileName the directory itself.
                var fileName = Path.GetFileName(srcFileName) ?? string.Empty;

                var fullFileName = Path.Combine(
                    directoryName,
                    fileName);
                try
                {
                    _logger.LogDebug($"Copying executable for runtimeAppName <{appInfo}>" +
                                     $"source <{srcFileName}> destination <{fullFileName}>...");
                    // Deleting the folder recursively before recreating it leaves the destination
                    // holding only the newly copied executable, with any earlier contents of that
                    // app folder removed.
                    if (_fileSystem.DirectoryExists(directoryName))
                    {
                        _fileSystem.DeleteDirectory(directoryName, true);
                    }

                    _fileSystem.CreateDirectory(directoryName);
                    _fileSystem.CopyFile(srcFileName, fullFileName, true);
                    _logger.LogDebug("Copied executable.");

                    var message = string.Format(Info.runtime_built, AppTarget.BrivoVia, directoryName);
                    _appBuilder.PostBuildOutputMessage(message, OutputWindowMessageType.Info, 1);
                }
                catch (CopyException copyException)
                {
                    // Only CopyException is caught and wrapped with source and destination in its
                    // message; exceptions of any other type from the delete, create or copy calls
                    // pass through unchanged.
                    _logger.LogError("Error copying executable.",copyException);
                    throw new AppCopyException(string.Format(Errors.copying_app_content_failed, srcFileName, fullFileName), copyException);
                }

                // Each name yields true once its copy completes, so failures reach
                // ReturnOnErrorForEach only as thrown exceptions.
                return true;
            });

            return result;
        }
    }
}
