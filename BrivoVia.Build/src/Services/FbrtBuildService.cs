/*
 * Copies an FBRT runtime folder into one per-application folder under the builder's apps directory
 * for each requested runtime. The folder's location comes from the FbrtPath setting.
 * BuildFbrtRuntimes checks that setting and the directory once, then hands each RuntimeDetail to
 * CopyFbrtToRunEnvDirectory. That method looks up the detail's unique names in the builder's map
 * and builds one destination per name from the active run environment, the detail's Ip and the
 * first two dot-separated parts of the name. CopyFbrtDirectory does the directory copy and turns a
 * CopyException into an AppCopyException, while progress goes to both the logger and the build
 * output window.
 */
namespace BrivoVia.Build.Services
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel.Composition;
    using System.IO;

    using BrivoVia.Build.Messages.Build.Runtime.OutputWindow;
    using BrivoVia.Infrastructure.Common;
    using BrivoVia.Infrastructure.Exceptions;
    using BrivoVia.Infrastructure.Extensions;
    using BrivoVia.Infrastructure.Interfaces;
    using BrivoVia.Infrastructure.Interfaces.Build;
    using BrivoVia.Infrastructure.Types.Output;
    using BrivoVia.Infrastructure.Types.Runtime;

    /// <summary>
    ///     Defines the behaviors for FBRT build service.
    /// </summary>
    /// <seealso cref="BrivoVia.Infrastructure.Interfaces.Build.IFbrtBuildService" />
    [Export(typeof(IFbrtBuildService))]
    public class FbrtBuildService : IFbrtBuildService
    {
        /// <summary>
        /// The application builder
        /// </summary>
        private readonly IAppBuilder _appBuilder;

        /// <summary>
        /// The file system
        /// </summary>
        private readonly IFileSystem _fileSystem;

        /// <summary>
        /// The settings provider
        /// </summary>
        private readonly ISettingsProvider _settingsProvider;

        /// <summary>
        /// The model provider
        /// </summary>
        private readonly IModelProvider _modelProvider;
        /// <summary>
        /// The logger
        /// </summary>
        private readonly IBrivoViaLogger _logger;
        /// <summary>
        /// Initializes a new instance of the <see cref="FbrtBuildService"/> class.
        /// </summary>
        /// <param name="dependency">The service provider.</param>
        [ImportingConstructor]
        public FbrtBuildService(IDependency dependency)
        {
            // The logger is resolved before the other services so the closing debug message can
            // use it; all five services come from the same container and are held in readonly
            // fields.
            _logger = dependency.Resolve<IBrivoViaLogger>();
            _appBuilder = dependency.Resolve<IAppBuilder>();
            _fileSystem = dependency.Resolve<IFileSystem>();
            _settingsProvider = dependency.Resolve<ISettingsProvider>();
            _modelProvider = dependency.Resolve<IModelProvider>();
            _logger.LogDebug("Service dependencies successfuly resolved.");
        }


        /// <summary>
        ///     Builds the FBRT runtimes.
        /// </summary>
        /// <param name="fbrtRuntimeDetails">The FBRT runtime details.</param>
        /// <returns>
        ///     True if the runtimes are copied; otherwise false.
        /// </returns>
        public bool BuildFbrtRuntimes(IEnumerable<RuntimeDetail> fbrtRuntimeDetails)
        {
            _logger.LogDebug("Building FBRT Runtimes... ");
            var message = string.Format(
                    Info.building_runtime,
                    AppTarget.UserInterface);
            _appBuilder.PostBuildOutputMessage(message, OutputWindowMessageType.Info, 0);

            // An unset FbrtPath setting reads as the empty default and stops the whole build with
            // InvalidPathException before any runtime detail is looked at.
            var fbrtPath = _settingsProvider.ReadString("FbrtPath", string.Empty);
            if (string.IsNullOrEmpty(fbrtPath))
            {
                throw new InvalidPathException(string.Format(Errors.empty_runtime_path, AppTarget.UserInterface));
            }
            _logger.LogDebug($"Read FBRT path as <{fbrtPath}>");
            // Check the FBRT properties
            if (!_fileSystem.DirectoryExists(fbrtPath))
            {
                // A path that is set but does not name an existing directory is logged and raised
                // as InvalidPathException, whose message names both the target and the path.
                _logger.LogError($"No such directory <{fbrtPath}>");
                throw new InvalidPathException(
                    string.Format(
                        Errors.runtime_path_not_valid,
                        AppTarget.UserInterface,
                        fbrtPath));
            }

            // The source path is checked once above and reused for every detail; the value
            // returned is whatever ContinueOnErrorForEach yields for the per-detail copies.
            var result = fbrtRuntimeDetails.ContinueOnErrorForEach(runtimeDetail => CopyFbrtToRunEnvDirectory(runtimeDetail, fbrtPath));
            _logger.LogDebug($"Build FBRT runtimes complete with result <{result}>");
            return result;
        }
        /// <summary>
        /// Copies the FBRT directory.
        /// </summary>
        /// <param name="fbrtPath">The FBRT path.</param>
        /// <param name="copyPath">The copy path.</param>
        /// <returns></returns>
        /// <exception cref="AppCopyException"></exception>
        private bool CopyFbrtDirectory(string fbrtPath, string copyPath)
        {
            _logger.LogDebug($"Copying FBRT directory from <{fbrtPath}> to {copyPath}");
            try
            {
                // The whole source directory goes to the destination, and success returns true, so
                // callers get either true or an exception, never false.
                _fileSystem.CopyDirectory(fbrtPath, copyPath);
                return true;
            }
            catch (CopyException copyException)
            {
                _logger.LogError($"Copying FBRT directory from <{fbrtPath}> to {copyPath} failed", copyException);
                // Only CopyException is translated; the AppCopyException keeps it as the inner
                // exception and names source and destination, while exceptions of other types pass
                // through unchanged.
                throw new AppCopyException(string.Format(Errors.copying_app_content_failed, fbrtPath, copyPath), copyException);
            }
        }

        /// <summary>
        /// Copies the fbrt runtime to RunEnv directory.
        /// </summary>
        /// <param name="fbrtRuntimeDetail">The FBRT runtime detail.</param>
        /// <param name="fbrtSrcPath">The FBRT source path.</param>
        /// <returns></returns>
        /// <exception cref="AppCopyException"></exception>
        private bool CopyFbrtToRunEnvDirectory(RuntimeDetail fbrtRuntimeDetail, string fbrtSrcPath)
        {
            // The detail is the key into the builder's unique-name map, so one RuntimeDetail can
            // yield several destination folders, one per name.
            var fbrtRuntimeUniqueNames = _appBuilder.RuntimeUniqueNamesMap.GetValue(fbrtRuntimeDetail);

            _logger.LogDebug($"Copying FBRT {fbrtRuntimeUniqueNames.ToString<string>()} to RunEnvDirectory");
            var result = fbrtRuntimeUniqueNames.ContinueOnErrorForEach(fbrtRuntimeUniqueName =>
            {
                // Each unique name needs at least two dot-separated parts: for Plant.Hmi,
                // appInfo[0] is Plant and appInfo[1] is Hmi, and any further parts are ignored.
                var appInfo = fbrtRuntimeUniqueName.Split('.');

                var runtimeAppsDirectory = _appBuilder.AppsDirectory;

                // The destination is AppsDirectory, then the active run environment name, the
                // detail's Ip, the first name part and the second name part, so each app on each
                // Ip gets its own copy of the same FBRT source.
                var destination = Path.Combine(
                    runtimeAppsDirectory,
                    _modelProvider.GetActiveRunEnvironment().Name,
                    fbrtRuntimeDetail.Ip,
                    appInfo[0],
                    appInfo[1]);

                if (CopyFbrtDirectory(fbrtSrcPath, destination))
                {
                    var message = string.Format(
                    Info.runtime_built,
                    AppTarget.UserInterface,
                    destination);
                    // The success message is posted once per destination, after its copy, and
                    // carries the destination folder in its text.
                    _appBuilder.PostBuildOutputMessage(message, OutputWindowMessageType.Info, 1);

                }
                // The lambda yields true whenever the copy did not throw, so a failed name shows
                // up only as an AppCopyException.
                return true;
            });
            return result;
        }
    }
}
