/*
 * Assembles a boot directory for each app on each device of the active run environment, under
 * AppsDirectory/runenv/IP/device/app. It fills the directory with copied app blocks, function
 * blocks, data maps, Lua libraries, web server and MQTT broker files, and a start script, and for
 * BrivoVia-target apps it adds a boot file and a port-info file. BuildBootDirectories runs the
 * per-app work on a background task and records in _previousBuildInvalid whether it failed; a
 * DocumentSaved event also sets that flag, and BuildBootFilesHadSuccessfullyExecuted checks the
 * flag before looking for the expected boot files on disk. BuildBootDirectory stores the current
 * app's path in _bootDirectory, and the boot file, port-info and start script builders write into
 * it, so they rely on it being set first. Most copy and file-creation failures are wrapped in
 * BuildBootDirectoryContentException and then, per app, in BuildBootDirectoryException.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using BrivoVia.Editors.Infrastructure.Models.DeviceDefinition;
using BrivoVia.Build.Exceptions;
using BrivoVia.Infrastructure.Common;
using BrivoVia.Infrastructure.Exceptions;
using BrivoVia.Infrastructure.Interfaces;
using BrivoVia.Infrastructure.Interfaces.Build;
using BrivoVia.Infrastructure.Events.ProjectExplorer;
using BrivoVia.Infrastructure.Extensions;
using BrivoVia.Infrastructure.Types.Output;
using BrivoVia.Infrastructure.Utilities;
using Prism.Events;
using System.Collections.ObjectModel;

namespace BrivoVia.Build.Services
{
    /// <summary>
    /// Exported through MEF as the IBootDirectoryBuilder implementation; all collaborators are
    /// resolved from IDependency in the constructor rather than injected one by one.
    /// </summary>
    [Export(typeof(IBootDirectoryBuilder))]
    public class BootDirectoryBuilder : IBootDirectoryBuilder
    {
        #region private members
        private readonly IModelProvider _modelProvider;
        private readonly IDependency _dependency;
        private readonly IMessageService _messageService;
        private readonly IFileSystem _fileSystem;
        private readonly IComponentPathProvider _componentPathProvider;
        private readonly IComponentResolver _componentResolver;
        /// <summary>
        /// Path of the boot directory being built right now. It is overwritten for each app, and
        /// BuildBootFile, BuildPortInfoFile and BuildStartBatchFile read it instead of taking a
        /// path argument.
        /// </summary>
        private string _bootDirectory;
        /// <summary>
        /// Set at the start of BuildBootDirectories and used by BuildBootDirectory for the run
        /// environment name in the output path.
        /// </summary>
        private RunEnvironment _activeRunEnvironment;
        /// <summary>
        /// True after a failed build or after any document save since the last build. It starts
        /// false, so a new instance judges validity only by the files on disk.
        /// </summary>
        private bool _previousBuildInvalid;
        private readonly IStartFileCreator _startFileCreator;
        private readonly IBrivoViaLogger _logger;
        /// <summary>
        /// Original DocumentRoot values of CivetWebServer providers, keyed by provider name.
        /// FilterAppServices fills it and the finally block of BuildBootFile writes the values back
        /// and clears it.
        /// </summary>
        private Dictionary<string, string> _documentRootPathDic;
        /// <summary>
        /// Same as _documentRootPathDic but for the WebsocketRoot parameter.
        /// </summary>
        private Dictionary<string, string> _webRootPathDic;
        #endregion

        #region Event Handlers

        /// <summary>
        /// Saving any document marks the last boot build as stale, so BootFileBuildExists reports
        /// false until a build succeeds again.
        /// </summary>
        private void OnDocumentSaved(DocumentInfo docInfo)
        {
            _previousBuildInvalid = true;
        }

        #endregion Event Handlers

        /// <summary>
        /// Computed on every read; it does not cache, so each access may hit the file system.
        /// </summary>
        public bool BootFileBuildExists => BuildBootFilesHadSuccessfullyExecuted();

        [ImportingConstructor]
        public BootDirectoryBuilder(IDependency dependency)
        {
            // IAppBuilder is not resolved here but each time it is needed, so the current
            // AppsDirectory and output window are used on every call.
            _dependency = dependency;
            _logger = _dependency.Resolve<IBrivoViaLogger>();
            _modelProvider = _dependency.Resolve<IModelProvider>();
            _messageService = _dependency.Resolve<IMessageService>();
            _startFileCreator = _dependency.Resolve<IStartFileCreator>();
            _fileSystem = _dependency.Resolve<IFileSystem>();
            _componentPathProvider = _dependency.Resolve<IComponentPathProvider>();
            _componentResolver = _dependency.Resolve<IComponentResolver>();
            var eventAggregator = dependency.Resolve<IEventAggregator>();
            DocumentSaved targetEvent = eventAggregator.GetEvent<DocumentSaved>();
            // The subscription lets OnDocumentSaved invalidate the previous build; it is set up
            // once per instance.
            targetEvent.Subscribe(OnDocumentSaved);
            _webRootPathDic = new Dictionary<string, string>();
            _documentRootPathDic = new Dictionary<string, string>();
            _logger.LogDebug("Service dependencies successfully resolved.");
        }

        public async Task<bool> BuildBootDirectories(CancellationToken cToken)
        {
            // Captured in a field because BuildBootDirectory, which runs on the background task
            // below, needs the environment name for every app.
            _activeRunEnvironment = _modelProvider.GetActiveRunEnvironment();

            _logger.LogDebug($"Building bootfiles for runenv {_activeRunEnvironment.Name}");

            var output = _dependency.Resolve<IAppBuilder>();
            // The trailing 0 is passed through to PostBuildOutputMessage; the per-app messages
            // below omit it.
            output.PostBuildOutputMessage(Messages.Build.BootDirectory.OutputWindow.Info.building_bootfiles, OutputWindowMessageType.Info, 0);

            var devices = _activeRunEnvironment.BrivoViaDevice;
            _logger.LogDebug($"Waiting for bootfiles build to complete...");
            // Runs the nested device and app loops on a thread-pool task so the caller is not
            // blocked. The per-app bool results are combined by ContinueOnErrorForEach, and the
            // token is also checked at the start of each app. ConfigureAwait(false) means the
            // lines after this may resume off the calling context.
            var result = await Task.Factory.StartNew(() => devices.ContinueOnErrorForEach(device => device.Apps.ContinueOnErrorForEach(app => BuildBootDirectory(device, app, cToken))), cToken).ConfigureAwait(false);
            _logger.LogDebug($"Build bootfiles complete with result <{result}> ");
            // A false result keeps BootFileBuildExists false even if some boot files were written.
            _previousBuildInvalid = !result;
            return result;
        }

        /// <summary>
        /// Builds a new ServiceProvider for each provider on the device, copying its services and
        /// properties. For CivetWebServer providers it also replaces DocumentRoot and WebsocketRoot
        /// with paths relative to the boot directory, so the boot file points at the copied web
        /// content.
        /// </summary>
        private ObservableCollection<ServiceProvider> FilterAppServices(App app, BrivoViaDevice device)
        {
            var usedServicesNames = new List<string>();
            // Target names of the app's bindings whose BindingType is "service".
            app.Bindings.Where(binding => binding.BindingType == "service")
            .ForEach(binding => usedServicesNames.Add(binding.Target));
            var filterdServiceProviders = new ObservableCollection<ServiceProvider>();
            foreach (var deviceprovider in device.ServiceProviders)
            {
                // A fresh provider is built so the boot file gets its own Services collection; the
                // Parameter collection below is assigned as is.
                var appProvider = new ServiceProvider();
                foreach (var em in deviceprovider.Services)
                {
                    appProvider.Services.Add(em);
                }
                // Parameter is taken over by assignment, so the values rewritten below are written
                // back from the two dictionaries in BuildBootFile's finally block.
                appProvider.Parameter = deviceprovider.Parameter;
                appProvider.Name = deviceprovider.Name;
                appProvider.Comment = deviceprovider.Comment;
                appProvider.Contract = deviceprovider.Contract;
                appProvider.Extension = deviceprovider.Extension;
                appProvider.Uid = deviceprovider.Uid;
                // The extension name must match exactly; only CivetWebServer providers get their
                // roots rewritten.
                if (appProvider.Extension == "CivetWebServer") {
                    appProvider.Parameter.Where(x=>x.Name == "DocumentRoot").ToList().ForEach(x=>{
                        // Dictionary.Add throws on a duplicate key, so two CivetWebServer
                        // providers with the same name on one device, or a dictionary not cleared
                        // after the previous boot file, would raise ArgumentException here.
                        _documentRootPathDic.Add(appProvider.Name, x.Value);
                        // Example: a provider named "Web1" gets DocumentRoot
                        // "./WebServer/Web1/www", matching the folder CopyWebServerFiles fills in
                        // the boot directory.
                        x.Value = "./WebServer/" + deviceprovider.Name + "/www";
                    });
                    appProvider.Parameter.Where(x=>x.Name == "WebsocketRoot").ToList().ForEach(x=>{
                        _webRootPathDic.Add(appProvider.Name, x.Value);
                        x.Value = "./WebServer/" + deviceprovider.Name + "/websocket";
                    });
                    
                }
                filterdServiceProviders.Add(appProvider);
            }
            return filterdServiceProviders;
        }

        /// <summary>
        /// Builds one app's boot directory and returns whether every content step reported success.
        /// DirectoryCreateException and BuildBootDirectoryContentException come out wrapped in
        /// BuildBootDirectoryException. Cancellation, a refused overwrite and an unsupported
        /// platform propagate as their own exceptions.
        /// </summary>
        private bool BuildBootDirectory(BrivoViaDevice device, App app, CancellationToken cToken)
        {
            // Cancellation is checked only here, once per app, and not between the copy steps
            // below.
            cToken.ThrowIfCancellationRequested();

            _logger.LogDebug($"Building BootDirectory for app {$"<{app.Name}> device <{device.Name}>..."}");
            var processMessage = string.Format(Messages.Build.BootDirectory.OutputWindow.Info.building_bootfiles_for, device.Name, app.Name);

            var output = _dependency.Resolve<IAppBuilder>();
            output.PostBuildOutputMessage(processMessage, OutputWindowMessageType.Info);

            var appsDirectory = _dependency.Resolve<IAppBuilder>().AppsDirectory;
            var configurationBuildPath = Path.Combine(appsDirectory, _activeRunEnvironment.Name);

            _bootDirectory = Path.Combine(configurationBuildPath, device.IP, device.Name, app.Name);

            _logger.LogDebug($"Using bootDirectory as <{_bootDirectory}>");

            var overwriteBoot = true;
            // plcnext devices are overwritten without asking. For other platforms an existing boot
            // file needs the user's confirmation, and a cancel stops the whole build by throwing
            // OperationCanceledException.
            if (device.Platform != BrivoViaDevicePlatform.plcnext.ToString() && _fileSystem.FileExists(Path.Combine(_bootDirectory, GetBootFileName(app.Name))))
            {
                var message =
                    string.Format(Messages.Build.BootDirectory.MessageBox.Messages.boot_directory_overwrite, _bootDirectory, app.Name);
                overwriteBoot = _messageService.AskOkCancelQuestion(message, "Warning");
            }

            if (!overwriteBoot)
            {
                // Leaves the whole build by exception, so no later app or device is built after a
                // cancel.
                throw new OperationCanceledException();
            }

            try
            {
                _logger.LogDebug($"Creating bootDirectory...");
                try
                {
                    // Creates the app folder before any subfolder copy; a failure here is turned
                    // into BuildBootDirectoryContentException with the path in the message.
                    _fileSystem.CreateDirectory(_bootDirectory);
                }
                catch (DirectoryCreateException ex)
                {
                    _logger.LogError("Error creating boot directory.", ex);
                    throw new BuildBootDirectoryContentException(
                        string.Format(Messages.Build.BootDirectory.OutputWindow.Errors.cannot_create_directory,
                            _bootDirectory), ex);
                }

                _logger.LogDebug($"Copying App Blocks...");
                var bAppBlocksResult = CopyEnvAppBlocks(_bootDirectory, app);
                _logger.LogDebug($"Finished copying App Blocks.");

                _logger.LogDebug($"Copying Function Blocks...");
                var bFunctionBlocksResult = CopyEnvFunctionBlocks(_bootDirectory, app);
                _logger.LogDebug($"Finished copying Function Blocks.");

                _logger.LogDebug($"Copying Data Maps...");
                var bDataMapsResult = CopyEnvDataMaps(_bootDirectory, app);
                _logger.LogDebug($"Finished copying Data Maps.");

                _logger.LogDebug($"Copying Lua libraries...");
                // The bool returned by the Lua copy is not part of the combined result below.
                CopyEnvLuaLibraries(_bootDirectory, app);
                _logger.LogDebug($"Finished copying Lua libraries.");

                _logger.LogDebug($"Copying Webserver files...");
                // Must run before BuildBootFile, because it reads the original DocumentRoot and
                // WebsocketRoot values from the device, which FilterAppServices rewrites while the
                // boot file is being built.
                CopyWebServerFiles(_bootDirectory, device, app);
                _logger.LogDebug($"Finished copying Webserver files.");

                _logger.LogDebug($"Building StartBatchFile for app <{app.Name}> device <{device.Name}>...");
                // Writes the platform's start script into _bootDirectory; plcnext returns true
                // without a file.
                var bStartbatchResult = BuildStartBatchFile(app, device.GetPlatformType());
                _logger.LogDebug($"Finished building StartBatchFile.");

                var appTarget = app.GetAppTarget();
                var bootFilesBuilt = string.Format(Messages.Build.BootDirectory.OutputWindow.Info.bootfiles_built, _bootDirectory);
                // Apps that don't target BrivoVia get only the copied content and the start
                // script. They return true without taking the copy results into account, and get
                // no boot file or port-info file.
                if (appTarget != AppTarget.BrivoVia)
                {
                    _dependency.Resolve<IAppBuilder>().PostBuildOutputMessage(bootFilesBuilt, OutputWindowMessageType.Info);
                    return true;
                }
                _logger.LogDebug($"Building BootFile for app <{app.Name}> device <{device.Name}>...");
                // Writes <app>.fzb with runtime server addresses and ports, a copy of the app and
                // the device's service providers.
                var bBootBfResult = BuildBootFile(device, app);
                _logger.LogDebug($"Finished building Bootfile.");

                _logger.LogDebug($"Building BootFile for app <{app.Name}> device <{device.Name}>...");
                // Writes <app>PortInfo.fzb holding only the three runtime ports.
                var bPortInfoResult = BuildPortInfoFile(app);
                _logger.LogDebug($"Finished building PortInfoBootfile.");

                _dependency.Resolve<IAppBuilder>().PostBuildOutputMessage(bootFilesBuilt, OutputWindowMessageType.Info);
                _logger.LogDebug($"Finished building BootFiles.");

                // Example: if the data map step returned false because its folder did not appear,
                // result is false even though every other step returned true.
                var result = (bAppBlocksResult) && bFunctionBlocksResult && bDataMapsResult && bStartbatchResult && bBootBfResult && bPortInfoResult;
                _logger.LogDebug($"Build BootDirectory complete with result <{result}>");
                return result;
            }
            catch (Exception ex) when (ex is DirectoryCreateException || ex is BuildBootDirectoryContentException)
            {
                _logger.LogError("Error creating boot directory.", ex);
                // Adds device, app and path to the message; the inner exception keeps the original
                // cause.
                throw new BuildBootDirectoryException(string.Format(Messages.Build.BootDirectory.OutputWindow.Errors.cannot_create_boot_directory_content, device.Name, app.Name, _bootDirectory), ex);
            }
        }


        /// <summary>
        /// Copies every app block file returned by the path provider into "Application Blocks",
        /// overwriting existing files. Returns false if the folder is still missing after creation
        /// and throws BuildBootDirectoryContentException on create or copy errors.
        /// </summary>
        private bool CopyEnvAppBlocks(string bootDirectory, App app)
        {
            var sourcePaths = _componentPathProvider.GetEnvAppBlockPaths(app);
            _logger.LogDebug($"Required AppBlockPaths <{sourcePaths.ToString<string>()}>");
            var appBlocksDir = Path.Combine(bootDirectory, "Application Blocks");
            try
            {
                _fileSystem.CreateDirectory(appBlocksDir);
                if (!_fileSystem.DirectoryExists(appBlocksDir))
                {
                    return false;
                }

                // Files are copied flat by file name, so two sources with the same name end with
                // the later one in place.
                sourcePaths.ForEach(path => { _fileSystem.CopyFile(path, Path.Combine(bootDirectory, "Application Blocks", Path.GetFileName(path)), true); });
            }
            catch (Exception ex) when (ex is DirectoryCreateException || ex is CopyException)
            {
                throw new BuildBootDirectoryContentException(Messages.Build.BootDirectory.OutputWindow.Errors.cannot_create_app_block_directory, ex);
            }
            return true;
        }

        /// <summary>
        /// Same pattern as CopyEnvAppBlocks but for data map files, into the "Data Maps" folder.
        /// </summary>
        private bool CopyEnvDataMaps(string bootDirectory, App app)
        {
            var sourcePaths = _componentPathProvider.GetEnvDataMapPaths(app);
            _logger.LogDebug($"Required DataMapPaths <{sourcePaths.ToString<string>()}>");
            var dataMapsDir = Path.Combine(bootDirectory, "Data Maps");

            try
            {
                _fileSystem.CreateDirectory(dataMapsDir);
                if (!_fileSystem.DirectoryExists(dataMapsDir))
                {
                    return false;
                }

                sourcePaths.ForEach(path => { _fileSystem.CopyFile(path, Path.Combine(bootDirectory, "Data Maps", Path.GetFileName(path)), true); });
            }
            catch (Exception ex) when (ex is DirectoryCreateException || ex is CopyException)
            {
                throw new BuildBootDirectoryContentException(Messages.Build.BootDirectory.OutputWindow.Errors.cannot_create_data_maps_directory, ex);
            }
            return true;
        }

        /// <summary>
        /// Same pattern as CopyEnvAppBlocks for Lua library files, into the "lua" folder.
        /// </summary>
        private bool CopyEnvLuaLibraries(string bootDirectory, App app)
        {
            var sourcePaths = _componentPathProvider.GetEnvLuaLibraries(app);
            _logger.LogDebug($"Required DataMapPaths <{sourcePaths.ToString<string>()}>");
            var luaDir = Path.Combine(bootDirectory, "lua");

            try
            {
                _fileSystem.CreateDirectory(luaDir);
                if (!_fileSystem.DirectoryExists(luaDir))
                {
                    return false;
                }

                sourcePaths.ForEach(path => { _fileSystem.CopyFile(path, Path.Combine(bootDirectory, "lua", Path.GetFileName(path)), true); });
            }
            catch (Exception ex) when (ex is DirectoryCreateException || ex is CopyException)
            {
                throw new BuildBootDirectoryContentException("Lua Libaries can't copy", ex);
            }
            return true;
        }
        /// <summary>
        /// Copies web content for each CivetWebServer provider whose TransferWebfiles parameter is
        /// exactly "True", then copies each MQTTBroker configuration file into the boot directory
        /// root.
        /// </summary>
        private void CopyWebServerFiles(string _bootDirectory, BrivoViaDevice device, App app)
        {
            var civetWebServers = device.ServiceProviders.Where(x => x.Extension == "CivetWebServer");
            foreach (var ser in civetWebServers) { 
                if (ser.Parameter.Where(x => x.Name == "TransferWebfiles").Any(x => x.Value == "True"))
                {
                    // The www and websocket targets match the relative paths FilterAppServices
                    // writes into the boot file.
                    var websrcPath = Path.Combine(_bootDirectory, "WebServer", ser.Name, "www");
                    var sockedestpath = Path.Combine(_bootDirectory, "WebServer", ser.Name, "websocket");
                    // Expects DocumentRoot to be present; FirstOrDefault yields null when it is
                    // missing and reading Value then throws outside the copy helper's catch.
                    var websrcDir = ser.Parameter.FirstOrDefault(x => x.Name == "DocumentRoot").Value;
                    CopyWebServerfiles(websrcDir, websrcPath);
                    
                    var socketsrcDir = ser.Parameter.FirstOrDefault(x => x.Name == "WebsocketRoot").Value;
                    CopyWebServerfiles(socketsrcDir, sockedestpath);
                }
            }

            var mqtt_Brokers = device.ServiceProviders.Where(x=>x.Extension == "MQTTBroker");
            foreach (var extension in mqtt_Brokers) {
                try
                {
                    // Any exception while copying a broker configuration is caught and ignored, so
                    // the build continues.
                    var configfile_Src = extension.Parameter.FirstOrDefault(x => x.Name == "Configuration File").Value;
                    // Copied under its own file name into the boot directory root, not into a
                    // subfolder.
                    var configfile_Dest = Path.Combine(_bootDirectory, Path.GetFileName(configfile_Src));
                    if (_fileSystem.FileExists(configfile_Src))
                    {
                            _fileSystem.CopyFile(configfile_Src, configfile_Dest, true);
                    }
                }
                catch (Exception)
                {
                    // Do nothing
                }
            }

        }

        /// <summary>
        /// Mirrors the folder tree at SourcePath into DestinationPath, overwriting files. A missing
        /// source folder is first created and seeded with the template web server page as
        /// index.html. DirectoryCreateException and CopyException are caught and dropped, so this
        /// step never fails the build.
        /// </summary>
        private void CopyWebServerfiles(string SourcePath, string DestinationPath)
        {
            try
            {
                if (!_fileSystem.DirectoryExists(SourcePath))
                {
                    _fileSystem.CreateDirectory(SourcePath);
                    var _srcfilePath = _componentResolver.TemplateWebServer;
                    var _destfilePath = Path.Combine(SourcePath, "index.html");
                    _fileSystem.CopyFile(_srcfilePath, _destfilePath, true);
                }
                // Subfolder paths are mapped by text replacement. Example: source "C:\web" with
                // subfolder "C:\web\css" gives "<dest>\css".
                foreach (string dirPath in Directory.GetDirectories(SourcePath, "*", SearchOption.AllDirectories))
                {
                    _fileSystem.CreateDirectory(dirPath.Replace(SourcePath, DestinationPath));
                }
                // Makes sure the destination exists even when the source has no subfolders.
                if (!_fileSystem.DirectoryExists(DestinationPath))
                {
                    _fileSystem.CreateDirectory(DestinationPath);
                }
                // Same mapping for files: "C:\web\css\a.css" is copied to "<dest>\css\a.css".
                foreach (string newPath in Directory.GetFiles(SourcePath, "*.*", SearchOption.AllDirectories))
                {
                    _fileSystem.CopyFile(newPath, newPath.Replace(SourcePath, DestinationPath), true);
                }

            }
            catch (Exception ex) when (ex is DirectoryCreateException || ex is CopyException)
            {
            }
        }

        /// <summary>
        /// Same pattern as CopyEnvAppBlocks but for function block files, into the "Function
        /// Blocks" folder.
        /// </summary>
        private bool CopyEnvFunctionBlocks(string bootDirectory, App app)
        {
            var sourcePaths = _componentPathProvider.GetEnvFbPaths(app);
            _logger.LogDebug($"Required FunctionBlockPaths <{sourcePaths.ToString<string>()}>");
            var functionBlockDir = Path.Combine(bootDirectory, "Function Blocks");

            try
            {
                _fileSystem.CreateDirectory(functionBlockDir);
                if (!_fileSystem.DirectoryExists(functionBlockDir))
                {
                    return false;
                }

                sourcePaths.ForEach(path => { _fileSystem.CopyFile(path, Path.Combine(bootDirectory, "Function Blocks", Path.GetFileName(path)), true); });
            }
            catch (Exception ex) when (ex is DirectoryCreateException || ex is CopyException)
            {
                throw new BuildBootDirectoryContentException(Messages.Build.BootDirectory.OutputWindow.Errors.cannot_create_fun_block_directory, ex);
            }
            return true;
        }

        public bool BuildBootFilesHadSuccessfullyExecuted()
        {
            // A stale flag returns false without touching the file system.
            if (_previousBuildInvalid)
            {
                return false;
            }
            var activeEnv = _modelProvider.GetActiveRunEnvironment();
            var devices = activeEnv.BrivoViaDevice;
            var appsDirectory = _dependency.Resolve<IAppBuilder>().AppsDirectory;

            var configurationBuildPath = Path.Combine(appsDirectory, activeEnv.Name);
            // A valid build needs a boot file for every app on every device of the active run
            // environment, except apps targeting UserInterface. The path must match the one
            // BuildBootDirectory uses: AppsDirectory/runenv/IP/device/app.
            return devices.ReturnOnErrorForEach(device => device.Apps.Where(app => app.GetAppTarget() != AppTarget.UserInterface).ReturnOnErrorForEach(app => _fileSystem.FileExists(Path.Combine(configurationBuildPath, device.IP, device.Name, app.Name, GetBootFileName(app.Name)))));
        }

        /// <summary>
        /// Builds and saves &lt;app&gt;.fzb in _bootDirectory, so it needs BuildBootDirectory to
        /// have set that path. The runtime servers all get the device IP, and their ports follow
        /// from ManagementPort. After saving, it restores the CivetWebServer root parameters and
        /// clears both dictionaries whether or not the save succeeded.
        /// </summary>
        public bool BuildBootFile(BrivoViaDevice device, App app)
        {
            var bootFile = new BrivoViaBootFile();
            //1. Update IP in MonitorServer
            var managerAddress = bootFile.Runtime.ManagerServer.IPAddress = bootFile.Runtime.MappingServer.IPAddress = bootFile.Runtime.MonitorServer.IPAddress = device.IP;
            //2.computer managerServer port
            bootFile.Runtime.ManagerServer.Port = app.ManagementPort;
            // Example: ManagementPort "5000" gives monitor port "5001" and mapping port "5002". A
            // non-numeric ManagementPort makes Convert.ToInt32 throw FormatException, which is not
            // caught here.
            bootFile.Runtime.MonitorServer.Port = Convert.ToString(Convert.ToInt32(app.ManagementPort) + 1);
            bootFile.Runtime.MappingServer.Port = Convert.ToString(Convert.ToInt32(app.ManagementPort) + 2);
            //3.Add Apps
            var bootFileapp = new App()
            {
                Bindings = app.Bindings,
                Blocks = app.Blocks,
                BootUpEnabled = app.BootUpEnabled,
                Bounds = app.Bounds,
                Comment = app.Comment,
                Dependencies = app.Dependencies,
                DesignSize = app.DesignSize,
                Enabled = app.Enabled,
                Events = app.Events
            };
            // Properties not set above or here keep the defaults of a new App.
            bootFileapp.ID = app.ID;
            bootFileapp.Grid = app.Grid;
            bootFileapp.Layout = app.Layout;
            bootFileapp.LogToFile = app.LogToFile;
            bootFileapp.ManagementPort = app.ManagementPort;
            bootFileapp.Name = app.Name;
            bootFileapp.ShowWindow = app.ShowWindow;
            bootFileapp.Target = app.Target;

            // The boot file holds exactly one app, the one being built.
            bootFile.Apps.Add(bootFileapp);
            //3.Add servies 
            bootFile.ServiceProviders = FilterAppServices(app, device);
            //4.save bootFile
            _logger.LogDebug($"Saving Bootfile for app <{app.Name}>");
            try
            {
                // The file name must agree with GetBootFileName, which the overwrite check and the
                // build validity check also use.
                _fileSystem.SaveBootFile(bootFile, Path.Combine(_bootDirectory, GetBootFileName(app.Name)));
            }
            catch (FileCreateException ex)
            {
                _logger.LogError("Error creating BootFile", ex);
                throw new BuildBootDirectoryContentException(Messages.Build.BootDirectory.OutputWindow.Errors.cannot_create_boot_file, ex);
            }
            finally
            {
                // Writes the original DocumentRoot and WebsocketRoot values back using the
                // provider name as key, so the device model shows the user's paths again. GetValue
                // is the BrivoVia extension on the dictionary.
                bootFile.ServiceProviders.Where(x=>x.Extension == "CivetWebServer").ToList()
                .ForEach(x => {
                    x.Parameter.Where(y => y.Name == "DocumentRoot").ToList().ForEach(z => z.Value = _documentRootPathDic.GetValue(x.Name));
                    x.Parameter.Where(y => y.Name == "WebsocketRoot").ToList().ForEach(z => z.Value = _webRootPathDic.GetValue(x.Name));
                });
                // Clearing the dictionaries lets the next FilterAppServices call Add the same
                // provider names again.
                _webRootPathDic.Clear();
                _documentRootPathDic.Clear();
            }
            return true;
        }

        public string GetBootFileName(string appName)
        {
            // Example: app "Main" gives "Main.fzb".
            return string.Format("{0}.fzb", appName);
        }
        public string GetPortInfoFileName(string appName) {
            // Example: app "Main" gives "MainPortInfo.fzb".
            return appName + "PortInfo" + ".fzb";
        }

        /// <summary>
        /// Saves a boot file holding only the runtime ports into _bootDirectory. The IP addresses
        /// are not set, and ports use the same +1 and +2 offsets as BuildBootFile.
        /// </summary>
        public bool BuildPortInfoFile(App app)
        {
            var bootFile = new BrivoViaBootFile();
            //2.computer managerServer port
            bootFile.Runtime.ManagerServer.Port = app.ManagementPort;
            bootFile.Runtime.MonitorServer.Port = Convert.ToString(Convert.ToInt32(app.ManagementPort) + 1);
            bootFile.Runtime.MappingServer.Port = Convert.ToString(Convert.ToInt32(app.ManagementPort) + 2);
            //4.save bootFile
            _logger.LogDebug($"Saving PortInfoBootfile for app <{app.Name}>");
            try
            {
                _fileSystem.SaveBootFile(bootFile, Path.Combine(_bootDirectory, GetPortInfoFileName(app.Name)));
            }
            catch (FileCreateException ex)
            {
                _logger.LogError("Error creating PortInfoFile", ex);
                throw new BuildBootDirectoryContentException(Messages.Build.BootDirectory.OutputWindow.Errors.cannot_create_port_info_file, ex);
            }
            return true;
        }

        /// <summary>
        /// Chooses the start script name by platform and lets IStartFileCreator write it into
        /// _bootDirectory. Its return value becomes the result, and FileCreateException is wrapped
        /// as BuildBootDirectoryContentException with the app name.
        /// </summary>
        public bool BuildStartBatchFile(App app, BrivoViaDevicePlatform platform)
        {
            string startFile;
            // plcnext gets no start script and counts as success. Platforms not listed here throw.
            switch (platform)
            {
                case BrivoViaDevicePlatform.win64:
                case BrivoViaDevicePlatform.win32:
                    startFile = Path.Combine(_bootDirectory, "start_runtime.bat");
                    break;

                case BrivoViaDevicePlatform.pixtend_v2:
                case BrivoViaDevicePlatform.raspbian:
                    startFile = Path.Combine(_bootDirectory, "start_runtime.sh");
                    break;

                case BrivoViaDevicePlatform.plcnext:
                    return true;

                default:
                    // Platforms with no case here stop the app's build with
                    // ArgumentOutOfRangeException, which BuildBootDirectory does not wrap.
                    throw new ArgumentOutOfRangeException(nameof(platform), platform, null);
            }

            try
            {
                // The creator's bool is passed straight back and joins the combined result in
                // BuildBootDirectory.
                return _startFileCreator.CreateStartFile(app, startFile, platform);
            }
            catch (FileCreateException ex)
            {
                // The exception is passed as null here and is kept only as the inner exception of
                // the one thrown below.
                _logger.LogError($"Error creating start file for app <{app.Name}>.", null);
                throw new BuildBootDirectoryContentException(string.Format(Messages.Build.BootDirectory.OutputWindow.Errors.cannot_create_start_file, app.Name), ex);
            }
        }
    }
}
