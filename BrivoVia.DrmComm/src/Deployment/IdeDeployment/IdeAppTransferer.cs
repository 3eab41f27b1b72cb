/*
 * Copies built apps from the local apps build folder to every active device of the active run
 * environment, running one task per device and one per enabled app. Devices that resolve to the
 * local machine get a file-system copy into a local deployment folder. Remote PLCnext, Raspbian
 * and PiXtend devices get an SSH/SFTP upload followed by shell commands that place the license
 * key, install a systemd unit or refresh the current app, and set file permissions. Remote
 * credentials come from a DVM.Config file, a credential store or a user prompt, and are written
 * back after use. A shared flag, cleared by a successful run and set by project-open and
 * document-saved events, feeds TransferExists.
 */
using BrivoVia.DrmComm.Exceptions;
using Transfer = BrivoVia.DrmComm.Messages.Deploy.Transfer;
using BrivoVia.Editors.Infrastructure.Models.DeviceDefinition;
using BrivoVia.Infrastructure.Commands;
using BrivoVia.Infrastructure.Common;
using BrivoVia.Infrastructure.Events;
using BrivoVia.Infrastructure.Events.Output;
using BrivoVia.Infrastructure.Events.ProjectExplorer;
using BrivoVia.Infrastructure.Extensions;
using BrivoVia.Infrastructure.Interfaces;
using BrivoVia.Infrastructure.Interfaces.Build;
using BrivoVia.Infrastructure.Interfaces.Comm.Deployment;
using BrivoVia.Infrastructure.Interfaces.Comm.Management;
using BrivoVia.Infrastructure.Types.Output;
using BrivoVia.Infrastructure.Types.Runtime;
using BrivoVia.Infrastructure.Utilities;
using BrivoVia.ProjectCommands;
using BrivoVia.ProjectCommands.Commands;
using BrivoVia.ProjectCommands.Interfaces;
using NorvaRio.Interfaces;
using Prism.Events;
using Renci.SshNet;
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace BrivoVia.DrmComm.Deployment.IdeDeployment
{
    /// <summary>
    /// Exported through MEF as IIdeAppTransferer and run as the Transfer Apps project command. It
    /// refuses to start while clean, stop, start, build or kill services are executing, and it
    /// triggers a build itself when no build exists.
    /// </summary>
    [Export(typeof(IIdeAppTransferer))]
    internal class IdeAppTransferer : ProjectServiceBase, IIdeAppTransferer, IAppTransferer
    {
        private readonly IDependency _dependency;
        private readonly IEventAggregator _eventAggregator;
        private readonly IFileSystem _fileSystem;
        private readonly IProjectManagerService _projectManagerService;
        private readonly IOutputMessageManager _outputMessageManager;
        private readonly IComponentPathProvider _componentPathProvider;
        private readonly IRuntimeModelProvider _runtimeModelProvider;
        private readonly IModelProvider _modelProvider;
        /// <summary>
        /// Starts false, is set true by project-open and document-saved events, and after each run
        /// is set to the negation of the run result, so TransferExists reports false until a later
        /// run succeeds.
        /// </summary>
        private bool _previousTransferInvalid;
        private readonly IDocumentManager _documentManager;
        private Dictionary<string, List<string>> _webfiles;
        private Dictionary<ServiceProvider, string> _sourceDocRootPath;
        private Dictionary<ServiceProvider, string> _sourcewebSocketPath;

        public override string ServiceName => "Transfer Apps";
        protected override BrivoVia.Infrastructure.Commands.AsyncCompositeCommand<CompletionState> ProjectCommand => BrivoVia.ProjectCommands.Commands.Commands.TransferApps;
        protected override Prism.Commands.CompositeCommand CancelProjectCommand => BrivoVia.ProjectCommands.Commands.Commands.CancelOperation;
        protected override IAsyncCommand<CompletionState> AsyncCommand { get; set; }
        protected override IStatusBarNotifier StatusBarNotifier { get; }
        protected override IMessageService MessageService { get; }
        protected sealed override IBrivoViaLogger Logger { get; }

        /// <summary>
        /// Credential cache keyed by RuntimeDetail; it is read before prompting the user and
        /// written after every successful remote transfer.
        /// </summary>
        [Import] private IUserNameAndPassword _userNamePassword { get; set; }
        [Import] private ISettingsProvider _settingsProvider { get; set; }
        [Import] private IComponentResolver ComponentResolver { get; set; }


        private string directoryName => Path.GetDirectoryName(System.Configuration.ConfigurationManager.OpenExeConfiguration(System.Configuration.ConfigurationUserLevel.PerUserRoamingAndLocal).FilePath);


        /// <summary>
        /// Application ID read from settings; PlcNextAppDeployRemmotly puts it into the PLCnext
        /// data folder path, so each ID gets its own archive and CurrentApp tree.
        /// </summary>
        public string AppID => _settingsProvider.ReadString("PlcNextAppID", string.Empty);

        public bool TransferIsExecuting => AsyncCommand.IsExecuting;

        /// <summary>
        /// Reset at the start of OnCommand, and set when the build step is cancelled or when a
        /// remote app transfer sees an OperationCanceledException.
        /// </summary>
        public bool TransfereCancel { get; set; }

        /// <summary>
        /// Computed on every read, so the file-system checks run each time the property is queried.
        /// </summary>
        public bool TransferExists => TransferHadSuccessfullyExecuted();

        /// <summary>
        /// The invalidation flag is checked first; only when it is clear does the result depend on
        /// the filesystem, namely whether the deploy directory of each enabled app on each local
        /// device of the active run environment exists.
        /// </summary>
        private bool TransferHadSuccessfullyExecuted()
        {
            if (_previousTransferInvalid)
            {
                return false;
            }

            var activeRunEnv = _modelProvider.GetActiveRunEnvironment();


            // Disabled apps are filtered out, so a device whose apps are all disabled adds no
            // directory check.
            return _runtimeModelProvider
                .GetLocalDevicesForRunEnvironment(activeRunEnv)
                .ReturnOnErrorForEach(device => device.Apps
                    .Where(app => app.ParseAppEnabled()).ToList()
                    .ReturnOnErrorForEach(app => DeployDirectoryExists(device, app)));
        }

        /// <summary>
        /// The path comes from the same provider that HandleTransferOfApp uses as its copy target,
        /// so this check matches what a local transfer would have created.
        /// </summary>
        private bool DeployDirectoryExists(BrivoViaDevice device, App app)
        {
            string deployDirectory = _componentPathProvider.GetLocalAppDeploymentPath(device, app.Name);
            return _fileSystem.DirectoryExists(deployDirectory);
        }

        /// <summary>
        /// The logger is resolved first so that later steps can log. RegisterCommands runs before
        /// the event subscriptions, and the three path dictionaries are created last.
        /// </summary>
        [ImportingConstructor]
        public IdeAppTransferer(IDependency dependency)
        {
            _dependency = dependency;
            Logger = _dependency.Resolve<IBrivoViaLogger>();
            _projectManagerService = _dependency.Resolve<IProjectManagerService>();
            _outputMessageManager = _dependency.Resolve<IOutputMessageManager>();
            StatusBarNotifier = _dependency.Resolve<IStatusBarNotifier>();
            _runtimeModelProvider = _dependency.Resolve<IRuntimeModelProvider>();
            _modelProvider = _dependency.Resolve<IModelProvider>();
            MessageService = _dependency.Resolve<IMessageService>();
            _fileSystem = _dependency.Resolve<IFileSystem>();
            _documentManager = _dependency.Resolve<IDocumentManager>();
            _eventAggregator = _dependency.Resolve<IEventAggregator>();
            _componentPathProvider = _dependency.Resolve<IComponentPathProvider>();
            Logger.LogDebug("Service dependencies successfully resolved.");

            RegisterCommands();

            // The ProjectOpenEvent handler marks the last transfer as invalid, so opening a
            // project makes TransferExists false until the next successful run.
            _eventAggregator.GetEvent<ProjectOpenEvent>().Subscribe(OnProjectClosed);
            _eventAggregator.GetEvent<DocumentSaved>().Subscribe(OnDocumentSaved);


            _webfiles = new Dictionary<string, List<string>>();
            _sourceDocRootPath = new Dictionary<ServiceProvider, string>();
            _sourcewebSocketPath = new Dictionary<ServiceProvider, string>();

        }

        private void OnProjectClosed()
        {
            _previousTransferInvalid = true;
        }

        /// <summary>
        /// Saves documents, switches the output window to the deploy source, makes sure a build
        /// exists, then awaits TransferApps. A true result maps to Success and false to Failed. A
        /// cancelled build or an OperationCanceledException maps to Cancelled, while a
        /// TransferException from the build check propagates to the caller.
        /// </summary>
        public override async Task<CompletionState> OnCommand(CancellationToken cToken)
        {
            TransfereCancel = false;
            try
            {
                Logger.LogDebug("Executing Transfer Apps Command...");

                // Saving raises DocumentSaved, which sets the invalidation flag; it stays set
                // until the assignment after TransferApps overwrites it.
                _documentManager.SaveAllDocuments();
                Logger.LogDebug("Saved all documents.");

                _eventAggregator.GetEvent<OutputWindowSourceChangedEvent>()
                    .Publish(OutputWindowSourceType.Deploy);
                Logger.LogDebug("Published OutputWindowSourceChanged.");

                // ValidateBuild either returns normally, sets TransfereCancel, or throws, so the
                // flag check below is what turns a cancelled build into a Cancelled result without
                // starting a transfer.
                await ValidateBuild(cToken);
                if (TransfereCancel)
                {
                    return CompletionState.Cancelled;
                }

                string projectName = _projectManagerService.GetProjectName();
                RunEnvironment activeRunEnv = _modelProvider.GetActiveRunEnvironment();
                Logger.LogDebug($"Using project <{projectName}> runEnv <{activeRunEnv}>");


                Logger.LogDebug($"Waiting for TransferApps to finish...");


                var result = await TransferApps(cToken);

                Logger.LogDebug($"Finished TransferApps with result <{result}>");
                // A run with no active devices returns false, so it also leaves the transfer
                // marked invalid.
                _previousTransferInvalid = !result;
                return result ? CompletionState.Success : CompletionState.Failed;
            }
            catch (OperationCanceledException)
            {
                return CompletionState.Cancelled;
            }
        }

        /// <summary>
        /// The build command runs only when no build exists. Afterwards, a cancelled build sets
        /// TransfereCancel and throws only if the token itself is cancelled, and a build that still
        /// does not exist raises a TransferException with the build_failed text.
        /// </summary>
        private async Task ValidateBuild(CancellationToken cToken)
        {
            var appBuilderService = _dependency.Resolve<IAppBuilder>();

            if (!appBuilderService.BuildExists)
            {
                // Waits for the shared BuildApps composite command, then reads the builder's state
                // again to judge its outcome.
                await BrivoVia.ProjectCommands.Commands.Commands.BuildApps.ExecuteAsync(null);
            }
            if (appBuilderService.BuildCancel)
            {
                TransfereCancel = true;
                cToken.ThrowIfCancellationRequested();
                return;
            }
            if (!appBuilderService.BuildExists)
            {
                throw new TransferException(Transfer.OutputWindow.Errors.build_failed);
            }

        }


        /// <summary>
        /// The command is enabled only with an active run environment and while none of the clean,
        /// stop, start, build or kill services is executing, so deploy operations on devices never
        /// overlap.
        /// </summary>
        protected override bool CommandCanExecute()
        {
            return _modelProvider.IsActiveRunEnvPresent()
                   && !_dependency.Resolve<IAppCleaner>().CleanIsExecuting
                   && !_dependency.Resolve<IApplicationStopper>().IsExecuting
                   && !_dependency.Resolve<IApplicationStartManager>().IsExecuting
                   && !_dependency.Resolve<IAppBuilder>().BuildIsExecuting
                   && !_dependency.Resolve<IAppKiller>().IsExecuting;
        }

        /// <summary>
        /// Starts one task per active device and waits for all of them. The method returns true
        /// when at least one device task returned true. For example, results {false, true} give
        /// true, while zero devices give an empty array, so Any returns false and the no-device
        /// message is posted.
        /// </summary>
        private async Task<bool> TransferApps(CancellationToken cToken)
        {
            List<Task<bool>> TaskList = new List<Task<bool>>();
            var activeRunEnv = _modelProvider.GetActiveRunEnvironment();
            List<BrivoVia.Editors.Infrastructure.Models.DeviceDefinition.BrivoViaDevice> activeDevices = _runtimeModelProvider.GetActiveDevicesForRunEnvironment(activeRunEnv);

            // Pre-filled with false so that, if WhenAll throws and the array is never replaced,
            // every device counts as failed.
            var results = new bool[activeDevices.Count];
            StatusBarNotifier.PostMessage(0, StatusBarStatus.Busy, "Transferring app process is ready.");
            try
            {
            
                foreach (var dev in activeDevices)
                {
                    if (dev.IP == "localhost" || dev.IP == "127.0.0.1" ||
                        (string.IsNullOrEmpty(dev.IP) && dev.Platform.Contains("win")))
                    {
                        // The loop variable is captured per iteration by foreach, so each task
                        // receives its own device.
                        TaskList.Add(Task.Run(() => HandleTransferInDevice(dev, cToken)));
                    }
                    else
                    {
                        TaskList.Add(Task.Run(() => HandleTransferInRemote(dev, cToken)));
                    }

                }

                // If any device task faults, the await throws and none of the per-device results
                // are kept.
                var taskresult = await Task.WhenAll(TaskList);
                results = taskresult;
            }
            catch(Exception e)
            {
                // Cancellation is rethrown so OnCommand reports Cancelled; any other exception is
                // shown in the output window and the run returns false.
                cToken.ThrowIfCancellationRequested();
                PostErrorOutputMessage(e);
            }


            var result = results.Any(x => x);
            if (activeDevices.Count == 0)
            {
                PostDeployOutputMessage(Transfer.OutputWindow.Info.no_device_to_transfer, 0);
            }
            StatusBarNotifier.PostMessage(100, StatusBarStatus.Ready, "");

            return result;
        }

        /// <summary>
        /// Posts a device header line, then transfers each enabled app in its own task. A device
        /// with no enabled apps returns true, so it still counts as a success in TransferApps.
        /// </summary>
        private async Task<bool> HandleTransferInRemote(BrivoViaDevice remoteDevice, CancellationToken cToken)
        {
            PostDeployOutputMessage(
                string.Format(Transfer.OutputWindow.Info.tranferring_to_device, remoteDevice.Name, remoteDevice.IP), 0);
            var remoteApps = remoteDevice.Apps.Where(app => app.ParseAppEnabled()).ToList();
            if (remoteApps.Count == 0)
            {
                Logger.LogDebug("No remote apps to transfer...");
                PostDeployOutputMessage(Transfer.OutputWindow.Info.no_app_to_transfer, 0);

                return await Task.Factory.StartNew(() => true, cToken).ConfigureAwait(false);
            }


            StatusBarNotifier.PostMessage(10, StatusBarStatus.Busy, "Transferring app process is start.");
            // The per-app boolean results are combined by AsyncContinueOnErrorForEach; each app
            // task receives the same token, both for starting and for its own checks.
            return await remoteApps.AsyncContinueOnErrorForEach(runtime =>
                   Task.Factory.StartNew(() => HandleTransferOfAppRemotly(remoteDevice, runtime, cToken), cToken));

        }

        /// <summary>
        /// Resolves credentials, deploys one app and records the outcome. If the DVM.Config entry
        /// cannot be read, credentials come from the cache or a prompt and are written back
        /// encrypted when the save box is checked. Otherwise the stored pair is decrypted and used.
        /// On failure a permission-denied message deletes the stored pair, and on success the pair
        /// is cached for the runtime.
        /// </summary>
        private bool HandleTransferOfAppRemotly(BrivoViaDevice device, App app, CancellationToken cToken)
        {
            cToken.ThrowIfCancellationRequested();
            try
            {
                UserNameAndPasswordData userPasswordData = new UserNameAndPasswordData();
                var deviceManagerconfig = new DeviceManagerConfig();

                // The local build output folder for this app, in the shape
                // AppsDirectory/runEnv/IP/deviceName/appName.
                string appSourcePath = GetAppSourcePath(device.IP, device.Name, app.Name);
                // Enum.Parse throws for a platform string that is not a BrivoViaDevicePlatform
                // name, and only OperationCanceledException is caught below, so that error leaves
                // this method.
                var runtimeInfo = new RuntimeDetail
                {
                    Platform = (BrivoViaDevicePlatform)Enum.Parse(typeof(BrivoViaDevicePlatform), device.Platform),
                    Ip = device.IP,
                    Port = Convert.ToInt32(app.ManagementPort),
                    RuntimeName = app.Name,
                    DeviceName = device.Name,
                    RuntimeType = app.GetAppTarget()
                };
                // Stored credentials for every device live in one DVM.Config file under the DVM
                // directory.
                string installedPath = Path.Combine(SystemInformation.DVMDirectoryPath, "DVM.Config");
                Logger.LogDebug($"Transferring remote app for device <{device.Name}> app <{app.Name}>...");

                string outMessage = "";
                bool transferResult = false;
                string projectName = _projectManagerService.GetProjectName();
                // A false result means no stored credentials were read for this device and
                // project, which starts the cache-then-prompt path.
                if (!deviceManagerconfig.DeserailizeDMConfigFile(installedPath, device, projectName))
                {
                    var userPasswordInfo = _userNamePassword.GetUserNamePassword(runtimeInfo);
                    if (userPasswordInfo != null)
                    {
                        userPasswordData.UserName = userPasswordInfo.UserName;
                        userPasswordData.Password = userPasswordInfo.Password;
                    }


                    // The prompt appears only when both values are still null, that is, when the
                    // cache returned nothing.
                    if (userPasswordData.UserName == null && userPasswordData.Password == null)
                    {
                        userPasswordData.OnUserPasswordShow(device.Name);
                    }
                    StatusBarNotifier.PostMessage(20, StatusBarStatus.Busy, "Transferring app process is start.");
                    transferResult = DeployAppRemotly(device, app, userPasswordData, appSourcePath, cToken, ref outMessage);

                    // The pair is persisted only when the user ticked save, both values are
                    // non-empty and the output lacks the SSH password-denied text. The transfer
                    // result itself is not part of this check.
                    if (userPasswordData.SaveCheck == true && !string.IsNullOrEmpty(userPasswordData.UserName) && !string.IsNullOrEmpty(userPasswordData.Password) &&
                        !outMessage.Contains("Permission denied (password)."))
                    {
                        string enCryptedUserName = Eramake.eCryptography.Encrypt(userPasswordData.UserName);
                        string enCryptedPassword = Eramake.eCryptography.Encrypt(userPasswordData.Password);

                        deviceManagerconfig.WriteDeviceManagerCofigFile(installedPath, device, projectName, enCryptedUserName, enCryptedPassword);
                    }

                }
                else
                {
                    try
                    {
                        userPasswordData.UserName = Eramake.eCryptography.Decrypt(deviceManagerconfig.UserName);
                        userPasswordData.Password = Eramake.eCryptography.Decrypt(deviceManagerconfig.Password);
                        StatusBarNotifier.PostMessage(20, StatusBarStatus.Busy, "Transferring app process is start.");
                        transferResult = DeployAppRemotly(device, app, userPasswordData, appSourcePath, cToken, ref outMessage);
                    }
                    catch (Exception e)
                    {
                        // If decrypting or deploying throws, the stored pair is deleted and the
                        // method calls itself again, so the retry reads the config without that
                        // entry.
                        var sb = e.Message;
                        deviceManagerconfig.DeteleWrongUserNameAndPassword(installedPath, device, projectName);
                        transferResult = HandleTransferOfAppRemotly(device, app, cToken);
                    }

                }




                if (!transferResult)
                {
                    // This text in the caught SSH exception message means the credentials were
                    // rejected, so the stored pair is deleted to force the prompt on the next run.
                    if (outMessage.Contains("Permission denied (password)."))
                    {
                        deviceManagerconfig.DeteleWrongUserNameAndPassword(installedPath, device, projectName);
                    }
                    string copyOutput = $"Error in Device:{device.Name}, Ip:{device.IP}, {outMessage}";
                    PostDeployOutputMessage(copyOutput, 0, OutputWindowMessageType.Error);

                }
                else
                {
                    UserNameAndPasswordInfo userPasswordInfo = new UserNameAndPasswordInfo
                    {
                        UserName = userPasswordData.UserName,
                        Password = userPasswordData.Password
                    };

                    // The credentials that worked are cached under this runtime, so a later lookup
                    // skips the prompt.
                    _userNamePassword.SetUserNamePassword(runtimeInfo, userPasswordInfo);

                    Logger.LogDebug($"Finished transferring local app for device <{device.Name}>" +
                        $"app <{app.Name} with result <{transferResult}>");
                    PostCopyRuntimeMessage(transferResult, device.DeployPath, app);
                }

                return transferResult;
            }
            catch (OperationCanceledException)
            {
                // Sets TransfereCancel, then rethrows only if the token is cancelled. A
                // cancellation raised for another reason ends as a false result.
                TransfereCancel = true;
                cToken.ThrowIfCancellationRequested();
            }
            return false;
        }

        /// <summary>
        /// Builds an absolute remote path under the user's home folder. For user pi: "home/pi/apps"
        /// becomes "/home/pi/apps", "/home/pi/apps" is kept as is, and "apps" becomes
        /// "/home/pi/apps". An empty DeployPath returns an empty string.
        /// </summary>
        private string GetAppRemoteDeploymentPath(BrivoViaDevice device, UserNameAndPasswordData userPasswordData)
        {
            if (string.IsNullOrEmpty(device.DeployPath))
                return string.Empty;

            if (device.DeployPath.Contains($"home/{userPasswordData.UserName}"))
            {
                //if string conains the remote path as absolute format then appDeploymentPath = device.deploymentpath  else "/".add with device deploypath
                string appDeploymentPath = device.DeployPath.Contains($"/home/{userPasswordData.UserName}") ? device.DeployPath : $"/{device.DeployPath}";
                Logger.LogDebug($"Using appDeploymentPath <{appDeploymentPath}>...");
                return appDeploymentPath;
            }
            // Path.Combine with a single argument returns it unchanged, so this is plain
            // concatenation onto /home/user/.
            string path = $"/home/{userPasswordData.UserName}/" + Path.Combine(device.DeployPath);

            Logger.LogDebug($"Using appDeploymentPath <{path}>...");

            return path;
        }

        /// <summary>
        /// Writes a systemd unit that runs the brivovia binary from DeployPath/deviceName/appName
        /// with three consecutive ports and the app's .fzb file. For management port 5000,
        /// monitoring is 5001 and mapping is 5002.
        /// </summary>
        private void ServiceFileCreate(string runtimeDeploymentPath, string runtimeSourcePath, App app)
        {
            int managementPort = Convert.ToInt32(app.ManagementPort);
            int monitoringPort = managementPort + 1;
            int mappingPort = managementPort + 2;

            // Restart=on-abort makes systemd restart the runtime only after an unclean signal, and
            // WantedBy=multi-user.target lets systemctl enable start it at boot.
            var strServiceValue =
                "[Unit]" + System.Environment.NewLine +
                "Description=BrivoviaTest" + System.Environment.NewLine +
                "After=multi-user.target" + System.Environment.NewLine + Environment.NewLine +
                "[Service]" + System.Environment.NewLine +
                "Type=simple" + System.Environment.NewLine +
                $"WorkingDirectory= {runtimeDeploymentPath}/{app.Name}" + System.Environment.NewLine +
                $"ExecStart= {runtimeDeploymentPath}/{app.Name}/brivovia {managementPort} {monitoringPort} {mappingPort} {app.Name}.fzb" + System.Environment.NewLine +
                "Restart=on-abort" + System.Environment.NewLine + Environment.NewLine +
                "[Install]" + System.Environment.NewLine +
                "WantedBy=multi-user.target";
            // The file is created inside the local app source folder, so the following directory
            // upload carries it to the device.
            _fileSystem.CreateFile(runtimeSourcePath, new string[1] { strServiceValue });

        }





        /// <summary>
        /// Local counterpart of HandleTransferInRemote: it posts the device header, returns true
        /// when no app is enabled, and otherwise copies each enabled app in its own task.
        /// </summary>
        private async Task<bool> HandleTransferInDevice(BrivoViaDevice localDevice, CancellationToken cToken)
        {
            PostDeployOutputMessage(
                string.Format(Transfer.OutputWindow.Info.tranferring_to_device, localDevice.Name, localDevice.IP), 0);

            StatusBarNotifier.PostMessage(10, StatusBarStatus.Busy, "Transferring app process is start.");
            var localApps = localDevice.Apps.Where(app => app.ParseAppEnabled()).ToList();
            if (localApps.Count == 0)
            {
                Logger.LogDebug("No local apps to transfer...");
                PostDeployOutputMessage(Transfer.OutputWindow.Info.no_app_to_transfer, 0);

                return await Task.Factory.StartNew(() => true, cToken).ConfigureAwait(false);
            }



            StatusBarNotifier.PostMessage(20, StatusBarStatus.Busy, "Transferring app process is start.");
            return await localApps.AsyncContinueOnErrorForEach(runtime =>
                   Task.Factory.StartNew(() => HandleTransferOfApp(localDevice, runtime, cToken), cToken));


        }

        /// <summary>
        /// Picks the remote deploy routine from the device platform. Platforms other than plcnext,
        /// raspbian and pixtend_v2 return false without touching strOutMessage, so the resulting
        /// error line carries no detail.
        /// </summary>
        public bool DeployAppRemotly(BrivoViaDevice device, App app, UserNameAndPasswordData userPasswordData, string appSourcePath,
         CancellationToken cToken, ref string strOutMessage)
        {
            StatusBarNotifier.PostMessage(30, StatusBarStatus.Busy, $"Connecting with remotely {device.Platform}...");

            switch (device.GetPlatformType())
            {
                case BrivoViaDevicePlatform.plcnext:
                    return PlcNextAppDeployRemmotly(device, app, userPasswordData, appSourcePath, cToken, ref strOutMessage);

                case BrivoViaDevicePlatform.raspbian:
                case BrivoViaDevicePlatform.pixtend_v2:
                    return RasbianOrPixtend_v2AppDeployRemotly(device, app, userPasswordData, appSourcePath, cToken, ref strOutMessage);

                default:
                    return false;

            }
        }
        /// <summary>
        /// Uploads the app into an archive folder under the PLCnext app data path, then replaces
        /// the CurrentApp folder with it. For AppID X, DeployPath d, device dev and app a, files go
        /// to /opt/plcnext/appshome/data/X/Archive/d/dev/a. Any exception becomes strOutMessage and
        /// a false result unless the token is cancelled.
        /// </summary>
        private bool PlcNextAppDeployRemmotly(BrivoViaDevice device, BrivoVia.Editors.Infrastructure.Models.DeviceDefinition.App app, UserNameAndPasswordData userPasswordData, string appSourcePath,
       CancellationToken cToken, ref string strOutMessage)
        {
            var strRemotePath = device.DeployPath;
            var deployPath = $"/opt/plcnext/appshome/data/{AppID}";
            string remotelyAppTransferPath = $"{deployPath}/Archive/{strRemotePath}/{device.Name}/{app.Name}";
            string appremotepath = $"{deployPath}/CurrentApp";



            try
            {
                // Authentication or connection errors from Connect land in the catch below, and
                // their message is the text HandleTransferOfAppRemotly checks for a password
                // denial.
                using (var client = new SshClient(device.IP, userPasswordData.UserName, userPasswordData.Password))
                {

                    client.Connect();
                    if (client.IsConnected)
                    {
                        CheckOrCreateNewRemoteDirecotry(remotelyAppTransferPath, device, client);
                        CheckOrCreateNewRemoteDirecotry(appremotepath, device, client);
                        // File transfer uses a second SFTP connection with the same credentials,
                        // while the SSH client stays open for the shell commands that follow.
                        using (var sftp = new SftpClient(device.IP, userPasswordData.UserName, userPasswordData.Password))
                        {
                            sftp.Connect();
                            if (sftp.IsConnected)
                            {

                                DirectoryInfo runtimeSourceInfo = new DirectoryInfo(appSourcePath);
                                StatusBarNotifier.PostMessage(40, StatusBarStatus.Busy, $"Transferring {device.Name} {app.Name} files.");
                                // Upload goes to the archive folder, and
                                // MakeFilesExecutableAndTransferServiceFile then copies it into
                                // CurrentApp. It receives deployPath, because it rebuilds the
                                // archive path itself.
                                UploadDirectory(sftp, appSourcePath, remotelyAppTransferPath);

                                StatusBarNotifier.PostMessage(60, StatusBarStatus.Busy, $"Transferring {device.Name} {app.Name} files.");
                                //Files make as executable mode after upload 
                                MakeFilesExecutableAndTransferServiceFile(device, client, userPasswordData, deployPath, cToken, app);

                                return true;
                            }

                        }

                    }
                }

            }
            catch (Exception ex)
            {
                cToken.ThrowIfCancellationRequested();
                strOutMessage = ex.Message;
            }
            return false;
        }
        /// <summary>
        /// Builds the unit file locally, connects, reads the CPU serial, creates the remote app
        /// folder, copies the license into the source folder, uploads, and then installs the unit
        /// and sets permissions. The serial must be read before the license copy because it names
        /// the key file.
        /// </summary>
        private bool RasbianOrPixtend_v2AppDeployRemotly(BrivoViaDevice device, BrivoVia.Editors.Infrastructure.Models.DeviceDefinition.App app, UserNameAndPasswordData userPasswordData, string appSourcePath,
        CancellationToken cToken, ref string strOutMessage)
        {
            string appremotepath = GetAppRemoteDeploymentPath(device, userPasswordData);
            // The unit file name has the form BrivoVia_device_app.service;
            // MakeFilesExecutableAndTransferServiceFile and EnableOrDisableServiceFile rely on
            // this exact name.
            var strTransferServiceFile = Path.Combine(GetAppSourcePath(device.IP, device.Name, app.Name),
                "BrivoVia_" + device.Name + "_" + app.Name + ".service");

            string remotelyAppTransferPath = appremotepath + "/" + device.Name + "/" + app.Name;

            // The folder passed in plus the app name appended in ServiceFileCreate equals
            // remotelyAppTransferPath, so the unit points at where the files are uploaded.
            ServiceFileCreate(appremotepath + "/" + device.Name, strTransferServiceFile, app);
            try
            {
                using (var client = new SshClient(device.IP, userPasswordData.UserName, userPasswordData.Password))
                {

                    client.Connect();
                    if (client.IsConnected)
                    {
                        userPasswordData.RemoteDeviceSerialNumber = GetSerialNumberofRasbian(client);

                        CheckOrCreateNewRemoteDirecotry(appremotepath + "/" + device.Name + "/" + app.Name, device, client);
                        TransferBrivoViaLicenseFile(device, userPasswordData, appSourcePath);
                        using (var sftp = new SftpClient(device.IP, userPasswordData.UserName, userPasswordData.Password))
                        {
                            cToken.ThrowIfCancellationRequested();
                            sftp.Connect();
                            if (sftp.IsConnected)
                            {
                                StatusBarNotifier.PostMessage(40, StatusBarStatus.Busy, $"Transferring {device.Name} {app.Name} files.");
                                UploadDirectory(sftp, appSourcePath, remotelyAppTransferPath);
                                MakeFilesExecutableAndTransferServiceFile(device, client, userPasswordData, remotelyAppTransferPath, cToken, app);
                                return true;
                            }

                        }



                    }

                }
            }

            catch (Exception ex)
            {
                cToken.ThrowIfCancellationRequested();
                strOutMessage = ex.Message;
            }
            return false;
        }
        /// <summary>
        /// Recursively mirrors a local folder to the remote path, creating each missing remote
        /// subfolder before descending into it. Files are streamed one at a time, and FileMode.Open
        /// throws if a file disappears during enumeration.
        /// </summary>
        private void UploadDirectory(SftpClient client, string localPath, string remotePath)
        {
            var dir = new DirectoryInfo(localPath);
            foreach (FileSystemInfo fileSystemInfo in dir.EnumerateFileSystemInfos())
            {
                if (fileSystemInfo.Attributes.HasFlag(FileAttributes.Directory))
                {
                    string remoteDirectoryPath = remotePath + "/" + fileSystemInfo.Name;
                    if (!client.Exists(remoteDirectoryPath))
                    {
                        client.CreateDirectory(remoteDirectoryPath);
                    }
                    UploadDirectory(client, fileSystemInfo.FullName, remotePath + "/" + fileSystemInfo.Name);
                }
                else
                {
                    using (Stream stream = new FileStream(fileSystemInfo.FullName, FileMode.Open))
                    {
                        client.UploadFile(stream, remotePath + "/" + fileSystemInfo.Name);
                    }
                }
            }
        }
        /// <summary>
        /// Copies the matching license key into the target folder when one exists in the license
        /// folder. Windows keys are named after the local UUID, and Raspbian and PiXtend keys after
        /// the remote serial. Copy errors are swallowed, so the transfer continues without a key.
        /// </summary>
        private void TransferBrivoViaLicenseFile(BrivoViaDevice device, UserNameAndPasswordData userPasswordData, string appSourcePath)
        {
            string strFileName = "";
            switch (device.GetPlatformType())
            {
                case BrivoViaDevicePlatform.win64:
                case BrivoViaDevicePlatform.win32:

                    // Only the Windows branch creates the target folder, because the local path
                    // may not exist yet on the first transfer.
                    if (!_fileSystem.DirectoryExists(appSourcePath))
                    {
                        _fileSystem.CreateDirectory(appSourcePath);
                    }
                    strFileName = SystemInformation.GetUUID() + ".key";
                    break;

                case BrivoViaDevicePlatform.raspbian:
                case BrivoViaDevicePlatform.pixtend_v2:
                    strFileName = userPasswordData.RemoteDeviceSerialNumber + ".key";
                    break;

                // No file name is set for PLCnext; combining the folder with an empty name yields
                // the folder itself, and File.Exists returns false for a directory, so nothing is
                // copied.
                case BrivoViaDevicePlatform.plcnext:
                    break;

            }

            string licenseFilePath = Path.Combine(ComponentResolver.BrivoViaLicenseFolder, strFileName);
            if (File.Exists(licenseFilePath))
            {
                try
                {
                    var runtimeuuidLicenseFile = Path.Combine(appSourcePath, strFileName);
                    _fileSystem.CopyFile(licenseFilePath, runtimeuuidLicenseFile, true);
                }
                catch (Exception)
                {
                }

            }

        }

        /// <summary>
        /// Wraps a value in single quotes for a POSIX shell and replaces each embedded quote with
        /// '\'' so the quoting closes and reopens around it. For example it's becomes 'it'\''s'.
        /// Null becomes ''.
        /// </summary>
        private static string QuoteShellArgument(string value)
        {
            return "'" + (value ?? string.Empty).Replace("'", "'\\''") + "'";
        }

        /// <summary>
        /// Uses the error output of cd as an existence test: any stderr text triggers mkdir -p,
        /// which also creates missing parent folders.
        /// </summary>
        private void CheckOrCreateNewRemoteDirecotry(string appDeploymentPath, BrivoViaDevice device, SshClient client)
        {
            StatusBarNotifier.PostMessage(30, StatusBarStatus.Busy, $"Connected with {device.Platform}.");


            if (!string.IsNullOrEmpty(client.RunCommand($"cd {QuoteShellArgument(appDeploymentPath)}").Error))
            {
                client.RunCommand($"mkdir -p {QuoteShellArgument(appDeploymentPath)}");
            }


        }

        /// <summary>
        /// Ensures /etc/brivovia exists for the license key and returns the second token of the
        /// cpuinfo Serial line. With no tokens it returns an empty string.
        /// </summary>
        private string GetSerialNumberofRasbian(SshClient client)
        {
            if (!string.IsNullOrEmpty(client.RunCommand("cd /etc/brivovia").Error))
            {
                client.RunCommand("sudo mkdir -p /etc/brivovia");
            }

            var splitOperator = new string[] { "t", ":", "\n", " " };
            // The Serial line is split on the listed separators, dropping empty pieces, and the
            // token after the label is taken as the serial.
            var aa = client.RunCommand("cat /proc/cpuinfo | grep Serial").Result.Split(splitOperator, StringSplitOptions.RemoveEmptyEntries).ToList();

            if (aa.Count <= 0)
            {
                return "";
            }
            return aa[1];
        }

        /// <summary>
        /// Runs the post-upload shell steps. Linux boards move the key to /etc/brivovia, install
        /// and enable or disable the unit, and chmod the runtime files. PLCnext replaces CurrentApp
        /// with the archived copy, renames the app file and opens up permissions. Cancellation is
        /// checked once, before any command runs.
        /// </summary>
        private void MakeFilesExecutableAndTransferServiceFile(BrivoViaDevice device, SshClient client, UserNameAndPasswordData userPasswordData, string appremotepath, CancellationToken cToken, App app)
        {
            cToken.ThrowIfCancellationRequested();

            // The platform is compared against the enum name as a string, so only the exact text
            // "plcnext" takes the PLCnext branch.
            if (device.Platform != BrivoViaDevicePlatform.plcnext.ToString())
            {
                // The same name TransferBrivoViaLicenseFile gave the key before upload, so the
                // move finds the uploaded file.
                string strLicenseKeyFile = userPasswordData.RemoteDeviceSerialNumber + ".key";
                string remotelyLicenseTransferPath = appremotepath + "/" + strLicenseKeyFile;

                // Moves License file to etc directory to avoid deleting while transfer due to some |reasons, so moved to seperate directories
                client.RunCommand($"sudo mv {QuoteShellArgument(remotelyLicenseTransferPath)} /etc/brivovia");

                string strTransferServiceFile = "BrivoVia_" + device.Name + "_" + app.Name + ".service";
                string remotelyTransferServiceFilePath = appremotepath + "/" + strTransferServiceFile;


                StatusBarNotifier.PostMessage(60, StatusBarStatus.Busy, "Transferring service file.");
                // Some choices run commands at once, such as disabling other units; the returned
                // command line, which moves the unit and enables or disables it, is then run here.
                string strProcess = EnableOrDisableServiceFile(client, strTransferServiceFile, app, remotelyTransferServiceFilePath);
                client.RunCommand(strProcess);

                StatusBarNotifier.PostMessage(80, StatusBarStatus.Busy, $"Files make executable.");
                MakeFileExecutable(client, appremotepath);

            }
            else
            {
                // Rebuilds the archive path from PlcNextAppDeployRemmotly; appremotepath here is
                // the PLCnext data folder, not the archive.
                string strRemoteSourceFolder = $"{appremotepath}/Archive/{device.DeployPath}/{device.Name}/{app.Name}";
                string dest = $"{appremotepath}/CurrentApp";
                // The glob is left outside the quotes so the shell expands it; it removes the
                // visible entries of CurrentApp but not dot-files.
                string removeCurentApp = $"rm -rf {QuoteShellArgument(dest)}/*";
                client.RunCommand(removeCurentApp);
                // The trailing /. copies the folder's contents, hidden files included, and -a
                // keeps modes and timestamps.
                string copyNewApp = $" cp -a {QuoteShellArgument(strRemoteSourceFolder)}/. {QuoteShellArgument(dest)}";
                client.RunCommand(copyNewApp);
                // Gives the app file a fixed name, so for app a, a.fzb becomes CurrentApp.fzb.
                string renameAppCommand = $"cd {QuoteShellArgument(dest)}&& mv {QuoteShellArgument(app.Name + ".fzb")} CurrentApp.fzb";
                client.RunCommand(renameAppCommand);
                StatusBarNotifier.PostMessage(80, StatusBarStatus.Busy, $"Files make executable.");
                string runtimeExecutable = $"chmod -R 777 {QuoteShellArgument(dest)}";
                client.RunCommand((runtimeExecutable));

            }
        }


        /// <summary>
        /// Marks the runtime files executable: brivovia, start_runtime.sh and every entry whose
        /// name contains "lib". For libx.so and liby.so the command becomes chmod 755 brivovia
        /// 'libx.so' 'liby.so' start_runtime.sh.
        /// </summary>
        private void MakeFileExecutable(SshClient client, string appremotepath)
        {
            var listOflibFiles = client.RunCommand($"cd {QuoteShellArgument(appremotepath)} && ls | grep lib").Result.Split(new string[] { "\n" },
                                         StringSplitOptions.RemoveEmptyEntries).ToList();
            string listOflibFilesString = "";
            foreach (string libFile in listOflibFiles)
            {
                listOflibFilesString = listOflibFilesString + QuoteShellArgument(libFile) + " ";
            }
            client.RunCommand($"cd {QuoteShellArgument(appremotepath)} && chmod 755 brivovia {listOflibFilesString}start_runtime.sh");
        }



        /// <summary>
        /// Returns the command that moves the unit into /etc/systemd/system and enables or disables
        /// it. When the app should start at boot and other BrivoVia units are enabled, the user is
        /// asked for each one that differs. Yes disables every listed unit and enables the new one;
        /// No disables the new one. The last answer decides.
        /// </summary>
        private string EnableOrDisableServiceFile(SshClient client, string fileName, App app, string remotelytransferpath)
        {
            string strProcess = "";

            string enableservicecommand = $"sudo systemctl enable {QuoteShellArgument(fileName)}"; //- Command to enable service
            string disableservicecommand = $"sudo systemctl disable {QuoteShellArgument(fileName)}"; //- Command to disable service


            // Apps not marked for boot-up always get the move-and-disable command.
            if (app.ParseAppBootupEnabled() == true)
            {
                // Lists enabled unit files whose line contains BrivoVia; empty output means no
                // other boot project, so plain enabling is returned.
                string brivoviaserviceList = client.RunCommand($"systemctl list-unit-files | grep enabled | grep BrivoVia").Result;
                strProcess = $"sudo mv {QuoteShellArgument(remotelytransferpath)} /etc/systemd/system && " + enableservicecommand;
                if (string.IsNullOrEmpty(brivoviaserviceList))
                {
                    return strProcess;
                }
                var split = new string[] { "enabled", "\n", " " };
                // Removing the separators and the word enabled leaves only unit names, for example
                // BrivoVia_dev1_app1.service.
                List<string> fzserviceliststr = brivoviaserviceList.Split(split, StringSplitOptions.RemoveEmptyEntries).ToList();

                foreach (string fzservice in fzserviceliststr)
                {
                    if (fzservice != fileName)
                    {
                        // Splitting on underscore and dot gives BrivoVia, device, app and service,
                        // so indexes 1 and 2 hold the device and app names shown in the question.
                        List<string> bootupfzservice = fzservice.Split("_.".ToArray()).ToList();
                        List<string> newbootupfzservice = fileName.Split("_.".ToArray()).ToList();
                        string message = $"{bootupfzservice[1]}_{bootupfzservice[2]} is already set as a boot up project.{Environment.NewLine}Do you want to disable {bootupfzservice[1]}_{bootupfzservice[2]}? and set {newbootupfzservice[1]}_{newbootupfzservice[2]} as bootproject";
                        if (MessageService.AskYesNoQuestion(message, "Service File Enable/Disable"))
                        {
                            fzserviceliststr.ForEach(x =>
                            {
                                client.RunCommand($"sudo systemctl disable {QuoteShellArgument(x)}");
                            });
                            strProcess = $"sudo mv {QuoteShellArgument(remotelytransferpath)} /etc/systemd/system && " + enableservicecommand;
                        }
                        else
                        {
                            strProcess = $"sudo mv {QuoteShellArgument(remotelytransferpath)} /etc/systemd/system &&" + disableservicecommand;
                        }
                    }
                }


            }
            else
            {
                strProcess = $"sudo mv {QuoteShellArgument(remotelytransferpath)} /etc/systemd/system &&" + disableservicecommand;
            }

            return strProcess;
        }

        /// <summary>
        /// Copies the license into the local license folder, then copies the built app folder to
        /// the device's local deployment path. An empty deployment path posts an error and returns
        /// false. Copy failures surface as a TransferException from TransferApp.
        /// </summary>
        private bool HandleTransferOfApp(BrivoViaDevice device, App app, CancellationToken cToken)
        {
            cToken.ThrowIfCancellationRequested();

            // Local license keys go into a fixed BrivoViaLicense folder under the local app
            // folder, separate from the app copy.
            string strLicenseKeyFile = Path.Combine(ComponentResolver.LocalAppFolder, "BrivoViaLicense");
            var emptyUserdata = new UserNameAndPasswordData();
            TransferBrivoViaLicenseFile(device, emptyUserdata, strLicenseKeyFile);



            string appSourcePath = GetAppSourcePath(device.IP, device.Name, app.Name);
            StatusBarNotifier.PostMessage(40, StatusBarStatus.Busy, "Transferring app...");
            string appDeploymentPath = _componentPathProvider.GetLocalAppDeploymentPath(device, app.Name);
            // An empty path from the provider means no deploy directory is configured for this
            // device, reported with the no_deploy_directory text.
            if (appDeploymentPath == string.Empty)
            {
                Logger.LogDebug($"App Deployment path is empty for" +
                    $"device <{device.Name}> app <{app.Name}>...");

                string outMessage = string.Format(Transfer.OutputWindow.Errors.no_deploy_directory, device.Name);
                PostDeployOutputMessage(outMessage, 0, OutputWindowMessageType.Error);
                return false;
            }

            Logger.LogDebug($"Transferring local app for device <{device.Name}>" +
                $" app <{app.Name}>...");


            // The app's own result; PostCopyRuntimeMessage reports it with the deployment path and
            // management port.
            var copyAppResult = TransferApp(appSourcePath, appDeploymentPath);

            Logger.LogDebug($"Finished transferring local app for device <{device.Name}>" +
                $"app <{app.Name} with result <{copyAppResult}>");
            PostCopyRuntimeMessage(copyAppResult, appDeploymentPath, app);
            return copyAppResult;
        }


        /// <summary>
        /// Returns false with an error line when the source folder is missing. Copy errors and a
        /// target folder absent after copying are wrapped in a TransferException with the
        /// create_directory_fail text. Only those two exception kinds are wrapped; any other
        /// propagates unchanged.
        /// </summary>
        private bool TransferApp(string appSourcePath, string appDeploymentPath)
        {
            Logger.LogDebug($"Copying app from <{appSourcePath}> to <{appDeploymentPath}>");

            try
            {
                StatusBarNotifier.PostMessage(60, StatusBarStatus.Busy, "Transferring app...");
                if (!Directory.Exists(appSourcePath))
                {
                    Logger.LogError($"AppSourcePath <{appSourcePath}> not found");
                    string message = string.Format(Transfer.OutputWindow.Errors.app_dir_not_found, appSourcePath);
                    PostDeployOutputMessage(message, 1, OutputWindowMessageType.Error);
                    return false;
                }
                StatusBarNotifier.PostMessage(80, StatusBarStatus.Busy, "Transferring app...");
                // The copy is followed by an existence check, so a copy that ends without creating
                // the target is still treated as a failure.
                _fileSystem.CopyDirectory(appSourcePath, appDeploymentPath);

                if (!Directory.Exists(appDeploymentPath))
                {
                    throw new DirectoryNotFoundException(Transfer.OutputWindow.Errors.directory_does_not_exist);
                }



            }
            catch (Exception ex) when (ex is Infrastructure.Exceptions.CopyException ||
                                       ex is DirectoryNotFoundException)
            {
                Logger.LogError($"Copying app from <{appSourcePath}> to" +
                    $"<{appDeploymentPath}> failed.", ex);
                throw new TransferException(Transfer.OutputWindow.Errors.create_directory_fail, ex);
            }


            return true;
        }

        /// <summary>
        /// Posts a level 1 success line or error line naming the deployment path, app name and
        /// management port.
        /// </summary>
        private void PostCopyRuntimeMessage(bool copyRuntimeResult, string deploymentPath, App app)
        {


            if (copyRuntimeResult)
            {
                PostDeployOutputMessage(
                    string.Format(
                        Transfer.OutputWindow.Info.transfer_succeed,
                        deploymentPath, app.Name, app.ManagementPort),
                    1);
            }
            else
            {
                PostDeployOutputMessage(
                    string.Format(
                        Transfer.OutputWindow.Errors.transfer_fail,
                        deploymentPath, app.Name, app.ManagementPort),
                    1,
                    OutputWindowMessageType.Error);
            }
        }
        /// <summary>
        /// Paths are rebuilt from the builder's current AppsDirectory and the active run
        /// environment on each call, so they follow whatever the build last used.
        /// </summary>
        private string GetAppSourcePath(string deviceIp, string deviceName, string runtimeName)
        {
            var appBuilderService = _dependency.Resolve<IAppBuilder>();
            var appsDirectory = appBuilderService.AppsDirectory;
            return Path.Combine(appsDirectory, _modelProvider.GetActiveRunEnvironment().Name,
                deviceIp, deviceName, runtimeName);
        }
        /// <summary>
        /// Any saved document marks the last transfer as invalid, so TransferExists turns false
        /// until the next successful transfer.
        /// </summary>
        private void OnDocumentSaved(DocumentInfo docInfo)
        {
            _previousTransferInvalid = true;
        }

        /// <summary>
        /// Every line goes to the Deploy output source with no extra context; the level is passed
        /// through unchanged.
        /// </summary>
        private void PostDeployOutputMessage(string message, int level,
            OutputWindowMessageType type = OutputWindowMessageType.Info)
        {
            _outputMessageManager.PostOutputMessage(
                message, null, level,
                type, OutputWindowSourceType.Deploy);
        }

        /// <summary>
        /// Overrides the base handler so that errors, including the message text produced by
        /// GetMessages, appear at level 0 in the Deploy output.
        /// </summary>
        protected override void PostErrorOutputMessage(Exception excp)
        {
            string message = excp.GetMessages();

            _outputMessageManager.PostOutputMessage(
                message, null, level: 0,
                OutputWindowMessageType.Error,
                OutputWindowSourceType.Deploy);
        }


    }


}
