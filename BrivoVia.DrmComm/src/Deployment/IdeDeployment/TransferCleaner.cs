/*
 * Cleans the deploy folders of the active run environment, both on remote devices over SSH and in
 * local folders, as the CleanDeploy project command. OnCommand runs DeleteDeployDirectories on a
 * worker task. That method gathers the environment's remote and local devices and their DeployPath
 * values, deletes remote folders first and local ones second, and folds each outcome into one
 * success flag. For remote deletion, credentials come from a per-user DVM.Config file, from the
 * imported credential provider, or from a login dialog on its own STA thread. They are held in the
 * UserName and Password properties and may be saved back encrypted. On failure the user is asked
 * to retry or cancel, and a cancel ends as a Cancelled completion state.
 */
using System;
using System.ComponentModel.Composition;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using BrivoVia.DrmComm.Messages.CleanTransfer;
using BrivoVia.DrmComm.ViewsModels;
using BrivoVia.Editors.Infrastructure.Models.DeviceDefinition;
using BrivoVia.Infrastructure.Commands;
using BrivoVia.Infrastructure.Common;
using BrivoVia.Infrastructure.Exceptions;
using BrivoVia.Infrastructure.Extensions;
using BrivoVia.Infrastructure.Interfaces;
using BrivoVia.Infrastructure.Interfaces.Comm.Deployment;
using BrivoVia.Infrastructure.Interfaces.Comm.Management;
using BrivoVia.Infrastructure.Types.Output;
using BrivoVia.Infrastructure.Types.Runtime;
using BrivoVia.Infrastructure.Utilities;
using BrivoVia.ProjectCommands;
using Commands = BrivoVia.ProjectCommands.Commands;
using Renci.SshNet;
using IFileSystem = BrivoVia.Infrastructure.Interfaces.IFileSystem;

namespace BrivoVia.DrmComm.Deployment.IdeDeployment
{
    /// <summary>
    /// Service for deleting the local and remote deploy directories
    /// of the active run environment
    /// </summary>
    [Export(typeof(ITransferCleaner))]
    internal class TransferCleaner : ProjectServiceBase, ITransferCleaner
    {
        #region Fields and Properties

        /// <summary>
        /// The container fills the fields below once in the constructor, and is also used to
        /// resolve services at call time, as in CommandCanExecute and DeleteDeployDirectories.
        /// </summary>
        private readonly IDependency _dependency;
        private readonly IFileSystem _fileSystem;
        private readonly IOutputMessageManager _outputMessageManager;
        private readonly IRuntimeModelProvider _runtimeModelProvider;
        private readonly IModelProvider _modelProvider;
        private readonly IProjectManagerService _projectManagerService;
        /// <summary>
        /// This is a MEF property import, so it is set after the importing constructor has run and
        /// cannot be used inside the constructor. It supplies stored credentials for a device
        /// connection.
        /// </summary>
        [Import]
        private IUserNameAndPassword _userNamePassword { get; set; }
        /// <summary>
        /// This is also a property import. It supplies the PlcNextAppID setting that AppID reads.
        /// </summary>
        [Import]
        private ISettingsProvider _settingsProvider { get; set; }

        /// <summary>
        /// This is the login dialog thread. OnUserPasswordShow opens a dialog only while it is
        /// null, and the config-miss branch of the per-device remote method sets it back to null
        /// after each device.
        /// </summary>
        Thread STAThread;

        /// <summary>
        /// True while the clean command's async command is running.
        /// </summary>
        public bool CleanDeployIsExecuting => AsyncCommand.IsExecuting;
        /// <summary>
        /// These credentials are shared across all remote devices in one run. Each device may
        /// overwrite them from the credential provider, from the decrypted config file or from the
        /// dialog, and later devices start from whatever the previous one left.
        /// </summary>
        public string UserName { get; set; }
        public string Password { get; set; }
        /// <summary>
        /// Set from the dialog's save checkbox. Credentials are written to the config file only
        /// when this is true, the deletion returned true, and both values are non-empty.
        /// </summary>
        private bool SaveCheck { get; set; }
        /// <summary>
        /// The service name to be used when logging
        /// </summary>
        public override string ServiceName => "Clean Transfer";

        /// <summary>
        /// The command properties
        /// </summary>
        protected override AsyncCompositeCommand<CompletionState> ProjectCommand => Commands.Commands.CleanDeploy;
        protected override Prism.Commands.CompositeCommand CancelProjectCommand => Commands.Commands.CancelOperation;
        protected override IAsyncCommand<CompletionState> AsyncCommand { get; set; }
        protected override IStatusBarNotifier StatusBarNotifier { get; }
        protected override IMessageService MessageService { get; }
        protected sealed override IBrivoViaLogger Logger { get; }
        /// <summary>
        /// Empty when the setting is absent, which makes the plcnext paths end at the data folder
        /// itself.
        /// </summary>
        private string AppID => _settingsProvider.ReadString("PlcNextAppID", "");
        #endregion // Fields and Properties

        #region Constructors

        /// <summary>
        /// Populates this instance dependencies.
        /// </summary>
        /// <param name="dependency">Service implementation of dependency injection</param>
        [ImportingConstructor]
        public TransferCleaner(IDependency dependency)
        {
            _dependency = dependency;

            // The logger is resolved first so that the debug lines at the end of the constructor
            // can use it.
            Logger = _dependency.Resolve<IBrivoViaLogger>();
            _outputMessageManager = _dependency.Resolve<IOutputMessageManager>();
            StatusBarNotifier = _dependency.Resolve<IStatusBarNotifier>();
            _runtimeModelProvider = _dependency.Resolve<IRuntimeModelProvider>();
            _projectManagerService = _dependency.Resolve<IProjectManagerService>();
            _modelProvider = _dependency.Resolve<IModelProvider>();
            MessageService = _dependency.Resolve<IMessageService>();

            _fileSystem = _dependency.Resolve<IFileSystem>();

            Logger.LogDebug("Service dependencies successfully resolved.");

            // Build all commands
            RegisterCommands();

            Logger.LogDebug("Deploy commands registered.");
        }
        #endregion // Constructors

        #region Methods
        /// <summary>
        /// Shows the login dialog for the given device name and blocks the caller until the dialog
        /// closes. The dialog runs on a new thread and Join waits for it; the entered name,
        /// password and save flag are then copied into the shared properties. If STAThread is still
        /// set, no dialog is shown and the existing values stay.
        /// </summary>
        private void OnUserPasswordShow(string platform)
        {
            if (STAThread == null)
            {
                STAThread = new Thread(() =>
                {
                    var userAndPassword = new Views.UserAndPassword(platform)
                    { WindowStartupLocation = WindowStartupLocation.CenterScreen };
                    userAndPassword.ShowDialog();
                    UserAndPasswordViewModel userData = userAndPassword.GetUserData();
                    UserName = userData.UserName;
                    Password = userData.UserPassword;
                    SaveCheck = userData.SaveCheckBox;
                });

                // Must be set before Start, because a WPF window can only be created on an STA
                // thread.
                STAThread.SetApartmentState(ApartmentState.STA);
                STAThread.Start();
                STAThread.Join();
            }
        }
        /// <summary>
        /// The command is enabled only when a run environment is active and no launch, start or
        /// stop operation is currently executing.
        /// </summary>
        protected override bool CommandCanExecute()
        {
            return _modelProvider.IsActiveRunEnvPresent() && 
                !_dependency.Resolve<IAppLauncher>().LaunchIsExecuting &&
                !_dependency.Resolve<IApplicationStartManager>().IsExecuting &&
                !_dependency.Resolve<IApplicationStopper>().IsExecuting;
        }
        /// <summary>
        /// Runs the whole synchronous deletion on a worker task. True maps to Success and false
        /// maps to Failed. A token already cancelled at start, or an OperationCanceledException
        /// thrown when the user cancels a retry prompt, maps to Cancelled.
        /// </summary>
        public override async Task<CompletionState> OnCommand(CancellationToken cToken)
        {
            try
            {
                var completionState = await Task.Factory.StartNew(() =>
                {
                    var deployDirectoriesDeleted = DeleteDeployDirectories(cToken);

                    return deployDirectoriesDeleted;
                }, cToken).ConfigureAwait(false);

                return (completionState) ? CompletionState.Success : CompletionState.Failed;
            }
            catch (OperationCanceledException)
            {
                return CompletionState.Cancelled;
            }
        }
        private bool DeleteDeployDirectories(CancellationToken cToken)
        {
            // With no devices of either kind nothing is deleted and the method reports true.
            Logger.LogDebug("Deleting deploy directories...");

            RunEnvironment activeEnv = _dependency.Resolve<IModelProvider>().GetActiveRunEnvironment();
            var localDevices = _runtimeModelProvider.GetLocalDevicesForRunEnvironment(activeEnv);
            // This Select is deferred, so the paths are read from the device list only when the
            // loops below iterate it.
            var localDeployFolders = localDevices.Select(localDevice => localDevice.DeployPath);
            var remoteDevices = _runtimeModelProvider.GetRemoteDevicesForRunEnvironment(activeEnv);
            var remoteDeployFolders = remoteDevices.Select(remoteDevice => remoteDevice.DeployPath);
            _runtimeModelProvider.GetActiveDevicesForRunEnvironment(activeEnv);

            var result = true;
            if (remoteDevices.Count > 0)
            {
                foreach (BrivoViaDevice device in remoteDevices)
                {
                    // Every remote deploy folder is tried against every remote device; a failure
                    // on any device, remote or local, leaves result false.
                    result &= remoteDeployFolders.ReturnOnErrorForEach(path => DeleteRemoteDeployementDirectory(path, device, cToken));
                }
            }
            if (localDevices.Count > 0)
            {
                result &= localDeployFolders.ReturnOnErrorForEach(path => DeleteDeploymentDirectory(path, cToken));
            }

            Logger.LogDebug("Finished deleting deploy directories.");
            return result;
        }

        /// <summary>
        /// Per-device entry point for a remote clean: it settles the credentials, then calls the
        /// SSH overload. When DeserailizeDMConfigFile returns false, credentials come from the
        /// credential provider or, if both properties are still null, from the dialog. After a true
        /// result with the save box ticked, they are written back encrypted. Otherwise the stored
        /// encrypted pair is decrypted into the properties.
        /// </summary>
        private bool DeleteRemoteDeployementDirectory(string path,BrivoViaDevice device, CancellationToken cToken)
        {
            // Port, runtime name and target come from the device's first app only, and Platform
            // must match a BrivoViaDevicePlatform name exactly, including case. This runs before
            // the try block, so a failure here does not lead to the retry prompt.
            RuntimeDetail deviceConnectionDetail = new RuntimeDetail
            {
                Platform = (BrivoViaDevicePlatform)Enum.Parse(typeof(BrivoViaDevicePlatform), device.Platform,false),
                Ip = device.IP,
                Port = Convert.ToInt32(device.Apps[0].ManagementPort),
                RuntimeName = device.Apps[0].Name,
                DeviceName = device.Name,
                RuntimeType = device.Apps[0].GetAppTarget()
            };
            // Cancellation is checked once per device and folder pair, before any connection is
            // opened.
            cToken.ThrowIfCancellationRequested();
            // Used only in the error log; the SSH overload builds its own full path.
            string deployPath = $"{path}/{device.Name}";

            // DVM.Config is looked up in the folder that holds the application's per-user
            // roaming-and-local configuration file.
            string projectPath = Path.GetDirectoryName(ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.PerUserRoamingAndLocal).FilePath);

            string filePath = Path.Combine(projectPath, "DVM.Config");
            DeviceManagerConfig dmConfig = new DeviceManagerConfig();
            string projectname = _projectManagerService.GetProjectName();
            try
            {
                if (!dmConfig.DeserailizeDMConfigFile(filePath, device,projectname))
                {
                    UserNameAndPasswordInfo userInfo = _userNamePassword.GetUserNamePassword(deviceConnectionDetail);
                    if(userInfo != null)
                    {
                        UserName = userInfo.UserName;
                        Password = userInfo.Password;
                    }
                    // The dialog appears only when neither credential is set; if one is set and
                    // the other is null, it is skipped.
                    if (UserName is null && Password is null)
                    {
                        OnUserPasswordShow(device.Name);
                    }

                    var result = DeleteRemoteDeployementDirectory(device, path);
                    if (result && !string.IsNullOrEmpty(UserName) && !string.IsNullOrEmpty(Password) && SaveCheck is true)
                    {
                        var encUserName = Eramake.eCryptography.Encrypt(UserName);
                        var encPassword = Eramake.eCryptography.Encrypt(Password);
                        dmConfig.WriteDeviceManagerCofigFile(filePath, device, projectname, encUserName, encPassword);
                    }
                    // Cleared so that the next device whose config lookup fails can show the
                    // dialog again.
                    STAThread = null;
                    return result;
                }
                else
                {
                    // If either stored value is null, the properties keep whatever earlier devices
                    // or lookups left in them.
                    if(dmConfig.UserName != null && dmConfig.Password != null)
                    {
                        UserName = Eramake.eCryptography.Decrypt(dmConfig.UserName);
                        Password = Eramake.eCryptography.Decrypt(dmConfig.Password);
                    }
                    var result = DeleteRemoteDeployementDirectory(device, path);
                    return result;
                }
            }
            catch (Exception ex)
            {
                string message = "";

                Logger.LogError($"Error deleting deploy directory <{deployPath}>", ex);
                message = string.Format(Messages.CleanTransfer.MessageBox.Messages.clean_transfer_fail, ex.GetMessages());

                // OK retries the whole device from the start, recursively and without a limit;
                // Cancel becomes an OperationCanceledException, which OnCommand reports as
                // Cancelled.
                if (MessageService.AskOkCancelQuestion(message))
                {
                    // The retry rebuilds the connection detail and credentials from scratch for
                    // the same folder and device.
                    return DeleteRemoteDeployementDirectory(path, device, cToken);
                }
                throw new OperationCanceledException();
            }
        }
        /// <summary>
        /// Connects with the shared UserName and Password and sends the remove commands. RunCommand
        /// results are not inspected, so true means only that the connection succeeded and the
        /// commands were sent. Any exception is logged and the failure prompt is shown, its answer
        /// is ignored, and false is returned.
        /// </summary>
        private bool DeleteRemoteDeployementDirectory(BrivoViaDevice device,string path)
        {
            string deployPath = $"{path}/{device.Name}";
            try
            {
                SshClient sshClient = new SshClient(device.IP, UserName, Password);
                sshClient.Connect();
                if (sshClient.IsConnected)
                {
                    // Non-plcnext devices get a deploy folder under the SSH user's home plus removal
                    // of their systemd unit files; plcnext devices instead have the app data folder
                    // keyed by AppID cleared.
                    if (device.Platform != BrivoViaDevicePlatform.plcnext.ToString())
                    {
                        // For example, user u1, path deploy and device D1 give /home/u1/deploy/D1.
                        // The path is single-quoted so that spaces or quotes in it stay literal to
                        // the remote shell.
                        deployPath = $"/home/{UserName}/{path}/{device.Name}";
                        DeleteServiceFile(sshClient, device);
                        string cmdCreatedir = $"sudo rm {QuoteShellArgument(deployPath)} -R";
                        // exectue the command
                        sshClient.RunCommand(cmdCreatedir);
                        return true;
                    }
                    // The archive path uses the device's own DeployPath rather than the path
                    // argument. For example, AppID X1, device D1 and DeployPath P give
                    // /opt/plcnext/appshome/data/X1/Archive/P/D1. These two commands run without
                    // sudo.
                    string appFolderPath = $"/opt/plcnext/appshome/data/{AppID}";
                    string currentAppPath = $"{QuoteShellArgument($"{appFolderPath}/CurrentApp")}/*";
                    string archivePath = $"{appFolderPath}/Archive/{device.DeployPath}/{device.Name}";
                    string archiveCmd = $"rm {QuoteShellArgument(archivePath)} -R";
                    string currentAppCmd = $"rm -r {currentAppPath}";
                    sshClient.RunCommand(currentAppCmd);
                    sshClient.RunCommand(archiveCmd);
                    return true;

                }
                else
                {
                    return false;
                }
            }
            catch (Exception ex)
            {
                Logger.LogError($"Error deleting deploy directory <{deployPath}>", ex);
                string message = string.Format(Messages.CleanTransfer.MessageBox.Messages.clean_transfer_fail, ex.GetMessages());
                MessageService.AskOkCancelQuestion(message);
                return false;
            }
        }
        private void DeleteServiceFile(SshClient sshClient, BrivoViaDevice device)
        {
            // One unit file per app, named BrivoVia_<device>_<app>.service, e.g. device D1 with
            // app A gives BrivoVia_D1_A.service.
            foreach (App app in device.Apps)
            {
                string serviceFileName = $"BrivoVia_{device.Name}_{app.Name}.service";
                // The command first changes into the systemd unit folder so the quoted bare file
                // name is removed there; && skips the rm if the cd fails.
                string cmdToDeleteFile = $"cd /etc/systemd/system" + " && " + $"sudo rm {QuoteShellArgument(serviceFileName)}";
                // exectue the command
                sshClient.RunCommand(cmdToDeleteFile);
            }
        }
        /// <summary>
        /// Wraps a value in single quotes for a POSIX shell and turns each embedded ' into '\''
        /// (close the quote, add an escaped quote, reopen). For example, it's becomes 'it'\''s'.
        /// Null is treated as an empty value.
        /// </summary>
        private static string QuoteShellArgument(string value)
        {
            return "'" + (value ?? string.Empty).Replace("'", "'\\''") + "'";
        }
        /// <summary>
        /// For each service provider whose Extension equals the given literal, sets the archive
        /// attribute on all files under the first two parameter values. A provider with fewer than
        /// two parameters throws.
        /// </summary>
        private void UnCheckedWebServiceFiles(BrivoViaDevice device)
        {
            var serviceProviders = device.ServiceProviders.Where(x => x.Extension == "CivetWebServer");
            foreach (ServiceProvider provider in serviceProviders)
            {
                MakeArchiveFile(provider.Parameter[0].Value);
                MakeArchiveFile(provider.Parameter[1].Value);
            }
        }
        /// <summary>
        /// Setting only Archive replaces every other attribute, so read-only, hidden and system
        /// flags are cleared as well. The search covers all subfolders. Any exception, such as a
        /// missing folder, is rethrown unchanged.
        /// </summary>
        private void MakeArchiveFile(string folderPath)
        {
            try
            {
                string[] files = System.IO.Directory.GetFiles(folderPath, "*.*", System.IO.SearchOption.AllDirectories);
                // Iterate files
                foreach (var item in files.ToList())
                {
                    //Set File Attributes as Archive
                    File.SetAttributes(item, FileAttributes.Archive);
                }
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Rooted paths are normalized, and relative ones are placed under the Temp folder in local
        /// application data; for example, Deploy\D1 becomes &lt;LocalAppData&gt;\Temp\Deploy\D1. A
        /// missing folder counts as success. Only DirectoryDeleteException leads to the retry
        /// prompt: OK retries with the resolved full path, and Cancel throws
        /// OperationCanceledException.
        /// </summary>
        private bool DeleteDeploymentDirectory(string localDeploymentPath, CancellationToken cToken)
        {
            cToken.ThrowIfCancellationRequested();

            string fullLocalDeploymentPath = "";
            string tempPath =
                Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                    "Temp");

            if (Path.IsPathRooted(localDeploymentPath))
            {
                fullLocalDeploymentPath = Path.GetFullPath(Path.Combine(localDeploymentPath));
            }
            else
            {
                fullLocalDeploymentPath = Path.Combine(tempPath, localDeploymentPath);
            }

            if (!_fileSystem.DirectoryExists(fullLocalDeploymentPath))
            {
                return true;
            }

            try
            {
                _fileSystem.DeleteDirectory(fullLocalDeploymentPath, true);
                Logger.LogDebug($"Deleted deploy directory <{fullLocalDeploymentPath}>");
                return true;
            }
            catch (DirectoryDeleteException ex)
            {
                Logger.LogError($"Error deleting deploy directory <{fullLocalDeploymentPath}>", ex);
                string question = string.Format(Messages.CleanTransfer.MessageBox.Messages.clean_transfer_fail, ex.GetMessages());
                if (MessageService.AskOkCancelQuestion(question))
                {
                    return DeleteDeploymentDirectory(fullLocalDeploymentPath, cToken);
                }

                throw new OperationCanceledException();
            }
        }

        /// <summary>
        /// Posts the exception's combined messages as one unindented Error entry in the output
        /// window under the Deploy source.
        /// </summary>
        protected override void PostErrorOutputMessage(Exception excp)
        {
            string message = excp.GetMessages();
            _outputMessageManager.PostOutputMessage(message, null, (int)OutputWindowIndentationType.None,
                OutputWindowMessageType.Error, OutputWindowSourceType.Deploy);
        }
        #endregion // Methods

    }
}
