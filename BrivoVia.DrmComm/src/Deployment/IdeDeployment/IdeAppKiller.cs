/*
 * Stops the app runtimes on the active devices of the active run environment. It is exposed as
 * IAppKiller and driven by an async command registered on the shared KillLaunchedApps command.
 * Execution walks the devices, then each device's apps, and maps the combined boolean to a
 * CompletionState that the completion and error callbacks turn into status-bar text. Local
 * runtimes are stopped through the management port, with killing the matching executable process
 * as a fallback. Remote ones go over SSH, using credentials from DVM.Config, the imported
 * credential store or a modal prompt. UserName, Password, SaveCheck and STAThread are instance
 * state shared by these steps and cleared per app.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.ComponentModel.Composition;
using System.IO;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using Prism.Events;
using Eramake;
using BrivoVia.DrmComm.Messages.Kill;
using BrivoVia.DrmComm.Messages.Kill.MessageBox;
using BrivoVia.DrmComm.Messages.Kill.OutputWindow;
using BrivoVia.DrmComm.Messages.Kill.StatusBar;
using BrivoVia.DrmComm.ViewsModels;
using BrivoVia.DrmComm.Views;
using Renci.SshNet;
using BrivoVia.Editors.Infrastructure.Models.DeviceDefinition;
using BrivoVia.Infrastructure.Commands;
using BrivoVia.Infrastructure.Common;
using BrivoVia.Infrastructure.Events.Monitoring;
using BrivoVia.Infrastructure.Events.Management;
using BrivoVia.Infrastructure.Extensions;
using BrivoVia.Infrastructure.Events.Output;
using BrivoVia.Infrastructure.Interfaces;
using BrivoVia.Infrastructure.Interfaces.Comm.Deployment;
using BrivoVia.Infrastructure.Interfaces.Build;
using BrivoVia.Infrastructure.Interfaces.Comm.Management;
using BrivoVia.Infrastructure.Interfaces.Comm.Monitoring;
using BrivoVia.Infrastructure.Types.Output;
using BrivoVia.Infrastructure.Types.Runtime;
using BrivoVia.Infrastructure.Utilities;
using BrivoVia.ProjectCommands.Commands;
using BrivoViaCommands = BrivoVia.ProjectCommands.Commands.Commands;


namespace BrivoVia.DrmComm.Deployment.IdeDeployment
{
    /// <summary>
    /// MEF creates this through the importing constructor; the _userNamePassword import is filled
    /// after construction, so it is first used by the kill methods, not the constructor.
    /// </summary>
    [Export(typeof(IAppKiller))]
    class IdeAppKiller : IAppKiller
    {
        private readonly IDependency _dependency;
        private readonly IEventAggregator _eventAggregator;
        private readonly IStatusBarNotifier _statusBarNotifier;
        private readonly IOutputMessageManager _outputMessageManager;
        private readonly IModelProvider _modelProvider;
        private readonly IMessageService _messageService;
        private readonly IProjectManagerService _projectManagerService;
        private readonly IComponentPathProvider _componentPathProvider;
        private IBrivoViaLogger _logger;
        private readonly IFileSystem _fileSystem;
        /// <summary>
        /// Acts as a guard as well as a thread handle: while it is non-null, OnUserPasswordShow
        /// does not prompt again, and the remote paths set it back to null so a later app can
        /// prompt.
        /// </summary>
        private Thread STAThread;
        /// <summary>
        /// Cleared by the monitoring cancel button and copied into CanConsoleWindowExecute at the
        /// start of each runtime kill.
        /// </summary>
        private bool consoleClose;

        private IAsyncCommand<CompletionState> KillDeployedRuntimesCommand { get; set; }
        /// <summary>
        /// Set from the TryKillRuntimes argument. When true, the PLCnext loop stops after its first
        /// attempt, and StopRuntimeByManagementPort switches the output window to the Kill source.
        /// </summary>
        private bool _isLuchningAppKill { get; set; }
        /// <summary>
        /// Becomes true when the user chooses a forceful stop; StopRuntimeByManagementPort then
        /// returns false, so its caller falls back to a process kill or systemctl.
        /// </summary>
        private bool _stopRuntimeForcefully { get; set; }
        [Import]
        private IUserNameAndPassword _userNamePassword { get; set; }
        /// <summary>
        /// UserName and Password are filled from the store, decrypted DVM.Config values or the
        /// prompt. They are read by the SSH connection and by the PLCnext sudo password reply.
        /// </summary>
        public string UserName { get; set; }
        public string Password { get; set; }
        private bool SaveCheck { get; set; }
        /// <summary>
        /// Reflects the async command, so callers can tell whether a kill is in flight.
        /// </summary>
        public bool IsExecuting => KillDeployedRuntimesCommand.IsExecuting;

        public bool CanConsoleWindowExecute { get; set; }
        public bool BootUpEnable { get; set; }

        [ImportingConstructor]
        public IdeAppKiller(IDependency dependency)
        {
            // The logger is resolved first so later steps can log; the services are resolved
            // before RegisterCommands because the can-execute check reads _modelProvider.
            _dependency = dependency;

            //resolve logger
            _logger = _dependency.Resolve<IBrivoViaLogger>();

            //resolve services
            _eventAggregator = dependency.Resolve<IEventAggregator>();
            _statusBarNotifier = _dependency.Resolve<IStatusBarNotifier>();
            _outputMessageManager = _dependency.Resolve<IOutputMessageManager>();
            _messageService = _dependency.Resolve<IMessageService>();
            _modelProvider = _dependency.Resolve<IModelProvider>();
            _projectManagerService = _dependency.Resolve<IProjectManagerService>();
            _fileSystem = _dependency.Resolve<IFileSystem>();
            _componentPathProvider = _dependency.Resolve<IComponentPathProvider>();

            //subscribe
            _eventAggregator
                .GetEvent<MonitoringCancelButtonEvent>()
                .Subscribe(OnCloseMonitoring);

            // Until the monitoring cancel button fires, consoleClose keeps its default of false.
            _logger.LogDebug("Service dependencies successfully resolved.");

            //register commands
            RegisterCommands();

            _logger.LogDebug("Registered Kill Commands.");
        }

        private void OnCloseMonitoring()
        {
            consoleClose = false;
        }
        /// <summary>
        /// WPF windows need an STA thread, and the kill work runs on a thread-pool task started in
        /// HandleKillInDevice. So a dedicated STA thread shows the dialog, and the caller blocks on
        /// Join until the dialog closes. The argument is the device name at the only call site. The
        /// entered values land in UserName, Password and SaveCheck.
        /// </summary>
        private void OnUserPasswordShow(string platform)
        {
            if (STAThread == null)
            {

                STAThread = new Thread(() =>
               {

                   UserAndPassword userAndPasswordWindow;
                   userAndPasswordWindow = new UserAndPassword(platform);
                   userAndPasswordWindow.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                   userAndPasswordWindow.Activate();
                   userAndPasswordWindow.ShowDialog();
                   var data = userAndPasswordWindow.GetUserData();
                   UserName = data.UserName;
                   Password = data.UserPassword;
                   SaveCheck = data.SaveCheckBox;

               });
                // The apartment state must be set before Start; WPF would reject the window on an
                // MTA thread.
                STAThread.SetApartmentState(ApartmentState.STA);
                STAThread.Start();
                // Joining keeps the following SSH attempt from running before the credentials have
                // been entered.
                STAThread.Join();
            }

        }
        private void RegisterCommands()
        {
            // Wires execute, can-execute, completion and error handlers into one command whose
            // CancelCommand is registered while it runs.
            KillDeployedRuntimesCommand = AsyncCommand.Create<CompletionState>(
                OnKillDeployedRuntimesCommand,
                KillDeployedRuntimesCanExecute,
                OnKillDeployedRuntimesComplete,
                OnKillDeployedRuntimesError);

            BrivoViaCommands.KillLaunchedApps.RegisterCommand(KillDeployedRuntimesCommand);
        }

        /// <summary>
        /// Undoes the cancel registration made at the start of execution, so the global Cancel does
        /// not point at a finished command.
        /// </summary>
        private void OnKillDeployedRuntimesError(AggregateException excp)
        {
            _logger.LogError("Failed to execute Kill Command.", excp);

            BrivoViaCommands.CancelOperation.UnregisterCommand(KillDeployedRuntimesCommand.CancelCommand);
            _logger.LogDebug("Unregistered Kill Cancel Command.");

            _statusBarNotifier.PostMessage(0,
                StatusBarStatus.Ready,
                Messages.Kill.StatusBar.Messages.kill_aborted);

            // The always-true predicate marks every inner exception handled; the abort message box
            // is shown once per inner exception.
            excp.Handle(_ =>
            {
                _messageService.ShowError(Messages.Kill.MessageBox.Messages.kill_aborted);
                return true;
            });
        }

        private void OnKillDeployedRuntimesComplete(CompletionState killResult)
        {
            _logger.LogDebug($"Kill Command completed with result <{killResult}>");

            // Mirrors the registration in OnKillDeployedRuntimesCommand; this runs for success,
            // failure and cancel alike.
            BrivoViaCommands.CancelOperation.UnregisterCommand(KillDeployedRuntimesCommand.CancelCommand);
            _logger.LogDebug("Unregistered Kill Cancel Command");

            switch (killResult)
            {
                case CompletionState.Success:
                    _dependency.Resolve<IStatusBarNotifier>().PostMessage(0,
                        StatusBarStatus.Ready,
                        Messages.Kill.StatusBar.Messages.kill_complete);
                    break;
                case CompletionState.Failed:
                    _dependency.Resolve<IStatusBarNotifier>().PostMessage(0,
                        StatusBarStatus.Ready,
                        Messages.Kill.StatusBar.Messages.kill_error_complete);
                    break;
                case CompletionState.Cancelled:
                    _dependency.Resolve<IStatusBarNotifier>().PostMessage(0,
                        StatusBarStatus.Ready,
                        Messages.Kill.StatusBar.Messages.kill_cancelled);
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Allowed only when a run environment is active and no clean, stop, start, build or launch
        /// is executing, so a kill never overlaps those operations.
        /// </summary>
        private bool KillDeployedRuntimesCanExecute()
        {
            return _modelProvider.IsActiveRunEnvPresent()
                && !_dependency.Resolve<IAppCleaner>().CleanIsExecuting
                && !_dependency.Resolve<IApplicationStopper>().IsExecuting
                && !_dependency.Resolve<IApplicationStartManager>().IsExecuting
                && !_dependency.Resolve<IAppBuilder>().BuildIsExecuting
                && !_dependency.Resolve<IAppLauncher>().LaunchIsExecuting;
        }

        public async Task<CompletionState> OnKillDeployedRuntimesCommand(CancellationToken cToken)
        {
            try
            {
                _logger.LogDebug("Executing Kill Command...");

                // The cancel command is registered here and removed in either the completion or
                // the error handler.
                BrivoViaCommands.CancelOperation.RegisterCommand(KillDeployedRuntimesCommand.CancelCommand);
                _logger.LogDebug("Registered Kill Cancel Command.");

                _dependency.Resolve<IEventAggregator>()
                 .GetEvent<OutputWindowSourceChangedEvent>()
                 .Publish(OutputWindowSourceType.Kill);
                _logger.LogDebug("Published OutputWindowSourceChanged.");

                _logger.LogDebug("Waiting for KillRuntimes to finish...");
                // Passes false, so the PLCnext loop runs all three attempts and the output window
                // source is not switched again.
                bool isKillSuccess = await TryKillRuntimes(false, cToken);
                _logger.LogDebug($"Finished KillRuntimes with result <{isKillSuccess}>");

                // Monitoring is switched off after the kill whatever its result.
                _eventAggregator.GetEvent<MonitoringStateChangedEvent>()
                .Publish(MonitoringState.Off);
                _logger.LogDebug($"Published MonitoringStateChanged with <{MonitoringState.Off}>.");

                // A cancel that arrived during the kill is reported as Cancelled through the catch
                // below, rather than as Failed.
                cToken.ThrowIfCancellationRequested();

                return isKillSuccess ? CompletionState.Success : CompletionState.Failed;
            }
            catch (OperationCanceledException)
            {
                return CompletionState.Cancelled;
            }
        }

        /// <summary>
        /// Only devices whose ParseDeviceActive returns true are processed. Each is handed to
        /// HandleKillInDevice through AsyncContinueOnErrorForEach, whose boolean is returned.
        /// </summary>
        public async Task<bool> TryKillRuntimes(bool IsLuchningAppKill, CancellationToken cToken)
        {
            _isLuchningAppKill = IsLuchningAppKill;
            List<BrivoViaDevice> activeDevices = _dependency.Resolve<IModelProvider>().GetActiveRunEnvironment()?.BrivoViaDevice.Where(_device => _device.ParseDeviceActive()).ToList();
            bool isKillSuccess = await activeDevices.AsyncContinueOnErrorForEach
                    (async _ => await HandleKillInDevice(_, cToken));

            // After a cancel, each active device's first app is marked stopped and disconnected,
            // so the started-block state does not show runtimes as running.
            if (cToken.IsCancellationRequested)
            {
                activeDevices.ForEach(StopRunningApp);
                _outputMessageManager.ChangeOutputWindowSource(OutputWindowSourceType.Kill);
                PostKillOutputMessage("Kill Operation is Cancelled.", 1, OutputWindowMessageType.Error);
            }

            return isKillSuccess;
        }

        /// <summary>
        /// Handles only the first app of the device. Any exception, for example no apps or an
        /// unparsable platform or port, is caught and ignored so the ForEach over devices
        /// continues.
        /// </summary>
        private void StopRunningApp(BrivoViaDevice device)
        {
            try
            {
                App app = device.Apps[0];
                RuntimeDetail runtimeDetail = new RuntimeDetail()
                {
                    Platform = (BrivoViaDevicePlatform)Enum.Parse(typeof(BrivoViaDevicePlatform), device.Platform),
                    Ip = device.IP,
                    Port = Convert.ToInt32(app.ManagementPort),
                    RuntimeName = app.Name,
                    DeviceName = device.Name,
                    RuntimeType = app.GetAppTarget()
                };
                OnStopRunnigApps(runtimeDetail);
            }

            catch (Exception)
            {

            }
        }


        /// <summary>
        /// A device with no apps counts as success. The app loop runs on the thread pool because
        /// HandleKillRuntime blocks on sleeps, waits, SSH calls and the credential dialog.
        /// </summary>
        private async Task<bool> HandleKillInDevice(BrivoViaDevice device, CancellationToken cToken)
        {
            _logger.LogDebug($"Killing runtimes in device <{device.Name}>...");
            PostKillOutputMessage(string.Format(Info.killing_info, device.Name, device.IP), 0, OutputWindowMessageType.Info);

            if (device.Apps.Count == 0)
            {
                _logger.LogDebug($"Found no apps in device <{device.Name}>");
                PostKillOutputMessage(Info.no_runtime_to_kill, 0, OutputWindowMessageType.Info);
                return true;
            }

            int runtimeCount = 1;
            bool isKillRuntimeSuccess = await Task.Factory.StartNew(() =>
                        device.Apps.ReturnOnErrorForEach(e =>
                            HandleKillRuntime(device, e, cToken, ref runtimeCount))
            , cToken).ConfigureAwait(false);

            // Reports 100 percent for the device once its app loop has returned.
            _statusBarNotifier.PostMessage(100, StatusBarStatus.Busy, "killing app process is complete.");

            return isKillRuntimeSuccess;
        }

        /// <summary>
        /// Chooses between local and remote stopping for one app, and resolves and persists remote
        /// credentials around the SSH attempt. Throws OperationCanceledException if cancelled
        /// before starting.
        /// </summary>
        private bool HandleKillRuntime(BrivoViaDevice device, App app, CancellationToken cToken, ref int runtimeCount)
        {

            //if cancelled, kill not successful
            cToken.ThrowIfCancellationRequested();

            string killAppMessage = String.Format(Info.killing_runtime, app.Name);
            // Clears the previous app's credentials so each remote app gets its own from config,
            // the store or the prompt.
            UserName = null;
            Password = null;
            _statusBarNotifier.PostMessage(20, StatusBarStatus.Busy, killAppMessage);
            CanConsoleWindowExecute = consoleClose;
            // Enum.Parse throws ArgumentException if device.Platform is not a
            // BrivoViaDevicePlatform member name, and Convert.ToInt32 throws on a non-numeric
            // management port.
            RuntimeDetail runtimeDetail = new RuntimeDetail()
            {
                Platform = (BrivoViaDevicePlatform)Enum.Parse(typeof(BrivoViaDevicePlatform), device.Platform),
                Ip = device.IP,
                Port = Convert.ToInt32(app.ManagementPort),
                RuntimeName = app.Name,
                DeviceName = device.Name,
                RuntimeType = app.GetAppTarget()
            };
            // Local cases are an explicit loopback address, or an empty IP on win64 or win32. For
            // example, an empty IP with platform win64 is local, while an empty IP on plcnext
            // takes the SSH path below.
            if (runtimeDetail.Ip == "localhost" || runtimeDetail.Ip == "127.0.0.1" || (string.IsNullOrEmpty(runtimeDetail.Ip) && (runtimeDetail.Platform == BrivoViaDevicePlatform.win64 || runtimeDetail.Platform == BrivoViaDevicePlatform.win32)))
            {
                // In monitoring mode the local runtime is left running and reported as killed.
                if (_dependency.Resolve<IConsoleWindow>().IsMonitoringMode)
                {
                    return true;
                }
                // The deployed executable's full path is what KillProcess matches against the wmic
                // output.
                string filePath = Path.Combine(_componentPathProvider.GetLocalAppDeploymentPath(device, app.Name), "brivovia.exe");
                return KillLaunchedProcess(runtimeDetail, filePath, cToken);
            }

            // DVM.Config sits in the same folder as the per-user roaming-and-local application
            // configuration file.
            var path = Path.Combine(Path.GetDirectoryName(ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.PerUserRoamingAndLocal).FilePath), "DVM.Config");
            var deviceManagerConfig = new DeviceManagerConfig();

            var projectname = _projectManagerService.GetProjectName();

            //Kill remote payload 
            bool KillRemote = false;
            // When DeserailizeDMConfigFile returns false, credentials come from the store and
            // then, if both are still null, from the prompt.
            if (!deviceManagerConfig.DeserailizeDMConfigFile(path, device, projectname))
            {
                var userdata = _userNamePassword.GetUserNamePassword(runtimeDetail);// from RuntimeDetails
                if (userdata != null)
                {

                    UserName = userdata.UserName;
                    Password = userdata.Password;

                }

                if (UserName == null && Password == null)
                {
                    OnUserPasswordShow(device.Name);
                }
                KillRemote = KillBrivoViaRunTimeRemotely(runtimeDetail, app, cToken);
                // Credentials are persisted, encrypted, only when the kill succeeded, both values
                // are non-empty and the dialog's save box was ticked.
                if (KillRemote && !string.IsNullOrEmpty(UserName) && !string.IsNullOrEmpty(Password) && SaveCheck)
                {
                    string encryptUserName = eCryptography.Encrypt(UserName);
                    string encryptPassword = eCryptography.Encrypt(Password);
                    deviceManagerConfig.WriteDeviceManagerCofigFile(path, device, projectname, encryptUserName, encryptPassword);
                }
                // Resetting the thread reference lets the next remote app show the prompt again.
                STAThread = null;
            }
            else
            {

                // Stored values are decrypted only when both fields were read; otherwise UserName
                // and Password stay null from the reset above.
                if (deviceManagerConfig.UserName != null && deviceManagerConfig.Password != null)
                {
                    UserName = eCryptography.Decrypt(deviceManagerConfig.UserName);
                    Password = eCryptography.Decrypt(deviceManagerConfig.Password);
                }
                KillRemote = KillBrivoViaRunTimeRemotely(runtimeDetail, app, cToken);


            }
            if (!KillRemote)
            {
                // On failure the stored credentials for this device and project are removed, so
                // the next attempt does not reuse them.
                deviceManagerConfig.DeteleWrongUserNameAndPassword(path, device, projectname);
                return false;
            }
            else
            {
                var userAndPasswordInfo = new UserNameAndPasswordInfo
                {
                    UserName = UserName,
                    Password = Password
                };
                // A successful kill caches the credentials under this runtime, so the next kill of
                // it can skip the prompt.
                _userNamePassword.SetUserNamePassword(runtimeDetail, userAndPasswordInfo);
                return KillRemote;
            }
        }

        /// <summary>
        /// Marks the runtime's started blocks stopped before connecting, so they are updated even
        /// when the connection fails. On a connected client it tries the management port first for
        /// non-PLCnext devices, then systemctl, while PLCnext devices go through an interactive
        /// shell.
        /// </summary>
        private bool KillBrivoViaRunTimeRemotely(RuntimeDetail runtimeDetail, App app, CancellationToken cToken)
        {

            // This check sits outside the try, so this cancellation propagates to the caller
            // instead of being reported as an error.
            cToken.ThrowIfCancellationRequested();

            try
            {
                using (var client = new SshClient(runtimeDetail.Ip, UserName, Password))
                {
                    OnStopRunnigApps(runtimeDetail);
                    client.Connect();
                    if (client.IsConnected)
                    {
                        if (_dependency.Resolve<IConsoleWindow>().IsMonitoringMode)
                        {
                            return true;
                        }
                        if (runtimeDetail.Platform != BrivoViaDevicePlatform.plcnext && StopRuntimeByManagementPort(runtimeDetail, cToken))
                        {
                            return true;
                        }
                        if (runtimeDetail.Platform != BrivoViaDevicePlatform.plcnext)
                        {
                            return ConstrucKillAppProcessArguments(client, BootUpEnable, runtimeDetail, app, cToken);
                        }
                        return ConstructRuntimeProcessArgumentsForPlcNext(client, cToken);
                    }
                }
            }

            catch (Exception excp)
            {
                string deviceerror = string.Format("{0}: {1}", runtimeDetail.DeviceName, excp.Message);
                _logger.LogError($"Failed to kill <{app.Name}>" +
                    $"related to <{runtimeDetail}>", excp);
                UserName = null;
                Password = null;
                STAThread = null;
                PostKillOutputMessage(deviceerror, 1, OutputWindowMessageType.Error);
                return false;
            }

            // Reached when Connect returns without IsConnected being set.
            return false;
        }
        /// <summary>
        /// Makes up to three stop attempts, posting progress 40, 60 and 80. Each opens a new shell,
        /// waits for the shell's first output, sends the init script stop command and reads lines
        /// until ReadLine returns null, answering any "Password:" line with Password.
        /// </summary>
        private bool ConstructRuntimeProcessArgumentsForPlcNext(SshClient client, CancellationToken cToken)
        {
            for (int i = 1; i <= 3; i++)
            {
                cToken.ThrowIfCancellationRequested();

                _statusBarNotifier.PostMessage(20 + (20 * i), StatusBarStatus.Busy, "App is killing...");
                // Shell parameters are a "dumb" terminal of 80 columns by 24 rows, 800 by 600
                // pixels, with a 1024-byte buffer.
                ShellStream shellStream = client.CreateShellStream("dumb", 80, 24, 800, 600, 1024);
                var reader = new StreamReader(shellStream);
                var writer = new StreamWriter(shellStream) { AutoFlush = true };
                // Polls once a second until the remote shell has sent something, so the command is
                // not written before the shell is ready.
                while (!shellStream.DataAvailable)
                {
                    System.Threading.Thread.Sleep(1000);
                }
                writer.WriteLine("sudo /etc/init.d/plcnext stop");
                Thread.Sleep(1000);
                string output = reader.ReadLine();
                while (output != null)
                {
                    output = reader.ReadLine();
                    if (output != null && output.Contains("Password:"))
                    {
                        Thread.Sleep(200);
                        writer.WriteLine(Password);
                        Thread.Sleep(200);
                    }
                }
                // A launch-time kill makes a single attempt and returns early.
                if (_isLuchningAppKill == true)
                {
                    return true;
                }
            }

            _statusBarNotifier.PostMessage(80, StatusBarStatus.Busy, "App is killing...");
            return true;
        }

        private bool ConstrucKillAppProcessArguments(SshClient client, bool EnableBootUp, RuntimeDetail runtimeDetail, App app, CancellationToken cToken)
        {
            cToken.ThrowIfCancellationRequested();
            // Example: device "D" and app "a'b" give BrivoVia_D_a'b.service, which the next line
            // turns into 'BrivoVia_D_a'\''b.service'. Each embedded quote closes the quoted
            // string, adds an escaped quote and reopens it.
            string fileName = $"BrivoVia_{runtimeDetail.DeviceName}_{app.Name}.service";
            string quotedFileName = "'" + fileName.Replace("'", "'\\''") + "'";
            string arguments;
            string stopAppProcess = $"sudo systemctl stop {quotedFileName}";
            string disableAppProcess = $"sudo systemctl disable {quotedFileName}";
            // A boot-up-enabled app is only stopped, so its service still starts on the next boot;
            // otherwise the service is also disabled, and disable runs only if stop succeeded
            // because of &&.
            if (app.ParseAppBootupEnabled())
            {
                client.RunCommand(stopAppProcess);
            }
            else
            {
                arguments = stopAppProcess + "&&" + disableAppProcess;
                client.RunCommand(arguments);
            }
            return true;
        }
        /// <summary>
        /// Marks every started block matching the runtime's IP and port as not running, disconnects
        /// the starter registered under this runtime's instance name, and publishes the matching
        /// blocks. The publish list is taken from a snapshot made before any change, and any
        /// exception is caught and ignored so the stop continues.
        /// </summary>
        private void OnStopRunnigApps(RuntimeDetail runtimeDetail)
        {
            try
            {
                var startedAppBlocks = _dependency.Resolve<IApplicationStartManager>().StartedAppBlocks;

                List<StartedAppBlocks> copyStartedAppBlocks = new List<StartedAppBlocks>(startedAppBlocks);

                foreach (StartedAppBlocks startedApp in startedAppBlocks.Where(startedApp => startedApp.RuntimeDetail.Ip == runtimeDetail.Ip && startedApp.RuntimeDetail.Port == runtimeDetail.Port))
                {
                    startedApp.Running = false;
                }

                // The null-conditional skips the disconnect when no starter resolves for this
                // instance name.
                _dependency.Resolve<IMelrevioAppStarter>(_dependency.GetInstanceName(runtimeDetail))?.Disconnect(runtimeDetail);

                List<StartedAppBlocks> appsToPublish = copyStartedAppBlocks.Where(startedApp => startedApp.RuntimeDetail.Ip == runtimeDetail.Ip && startedApp.RuntimeDetail.Port == runtimeDetail.Port).ToList();
                //publish stopped app blocks
                foreach (StartedAppBlocks startedApp in appsToPublish)
                {
                    startedApp.Running = false;
                }
                _eventAggregator.GetEvent<AppBlockStatusChangedEvent>().Publish(appsToPublish);

            }

            catch (Exception)
            {

            }
        }
        /// <summary>
        /// User-interface targets are disconnected from the download executor first. Then a
        /// graceful stop through the management port is tried, and a process kill by executable
        /// path is used if that is refused or forced. A missing executable still returns true, as
        /// there is nothing to kill.
        /// </summary>
        private bool KillLaunchedProcess(RuntimeDetail runtimeDetail, string filePath, CancellationToken cToken)
        {
            cToken.ThrowIfCancellationRequested();

            if (runtimeDetail.RuntimeType == AppTarget.UserInterface)
            {
                var fbrtDownloadRequestsExecutor = _dependency.Resolve<IFbrtDownloadRequestsExecutor>();
                fbrtDownloadRequestsExecutor.Disconnect(runtimeDetail);
            }

            try
            {
                OnStopRunnigApps(runtimeDetail);

                if (StopRuntimeByManagementPort(runtimeDetail, cToken))
                {
                    return true;
                }
                else
                {
                    if (_fileSystem.FileExists(filePath))
                    {
                        cToken.ThrowIfCancellationRequested();
                        KillProcess(filePath);
                        string killResultMessage = String.Format(Info.kill_success, runtimeDetail.RuntimeName, runtimeDetail.Port);
                        PostKillOutputMessage(killResultMessage, 1, OutputWindowMessageType.Info);
                    }
                }
                return true;
            }
            catch (Exception excp)
            {
                string killErrorMessage = string.Format("{0}: {1}", runtimeDetail.DeviceName, excp.Message);
                _logger.LogError($"Failed to kill <{runtimeDetail.DeviceName}>" +
                    $"related to <{runtimeDetail}>", excp);
                PostKillOutputMessage(killErrorMessage, 1, OutputWindowMessageType.Error);
                return false;
            }

        }
        /// <summary>
        /// Asks wmic, through a hidden cmd, for every brivovia.exe process's executable path and
        /// process ID, then kills each process whose output line contains the given path.
        /// </summary>
        public void KillProcess(string path)
        {
            Process p = new Process();
            p.StartInfo.FileName = "cmd.exe";
            p.StartInfo.UseShellExecute = false;
            p.StartInfo.RedirectStandardInput = true;
            p.StartInfo.RedirectStandardOutput = true;
            p.StartInfo.CreateNoWindow = true;
            p.Start();
            p.StandardInput.WriteLine("wmic process where Name=\"brivovia.exe\" get ExecutablePath,ProcessId");
            p.StandardInput.Flush();
            // Closing stdin ends cmd's input, so it exits and WaitForExit returns.
            p.StandardInput.Close();
            p.WaitForExit();
            string[] output = p.StandardOutput.ReadToEnd().Split(new string[] { "\n", "\r" }, StringSplitOptions.RemoveEmptyEntries);
            foreach (var info in output)
            {

                if (info.Contains(path))
                {
                    // Splitting on the path and on spaces leaves the process ID first. For
                    // example, the line "C:\d\brivovia.exe  4120" with that path yields ["4120"].
                    string[] data = info.Split(new string[] { path, " " }, StringSplitOptions.RemoveEmptyEntries);
                    try
                    {

                        Process.GetProcessById(Convert.ToInt32(data[0])).Kill();
                    }
                    catch (ArgumentException)
                    {
                    }
                }
            }
        }
        /// <summary>
        /// Registers the communication handler and asks the runtime to stop. If accepted, it polls
        /// IsAppStopped every 100 ms and offers a forceful stop at polls 100, 1000 and 10000,
        /// roughly 10 s, 100 s and 1000 s. It returns true only for an accepted stop that was not
        /// forced.
        /// </summary>
        private bool StopRuntimeByManagementPort(RuntimeDetail runtimeDetail, CancellationToken cToken)
        {
            int pollCount = 0;
            int promptExponent = 2;
            _stopRuntimeForcefully = false;

            // The handler is registered on the default starter before the instance-named starter
            // is asked, so that starter has a channel to the runtime.
            _dependency.Resolve<IMelrevioAppStarter>().VerifyAndRegisterCommHandler(runtimeDetail);
            bool isQueryStopRuntimeAccepted = _dependency.Resolve<IMelrevioAppStarter>(_dependency.GetInstanceName(runtimeDetail)).QueryStopRuntime(runtimeDetail);

            if (_isLuchningAppKill)
            {
                _outputMessageManager.ChangeOutputWindowSource(OutputWindowSourceType.Kill);
            }

            if (isQueryStopRuntimeAccepted)
            {
                while (!_dependency.Resolve<IMelrevioAppStarter>(_dependency.GetInstanceName(runtimeDetail)).IsAppStopped)
                {

                    cToken.ThrowIfCancellationRequested();
                    pollCount++;

                    Task.Delay(100).Wait();

                    // promptExponent grows after each prompt. Declining at poll 100 moves the next
                    // question to poll 1000; the double from Math.Pow compares exactly for these
                    // integer values.
                    if (pollCount % Math.Pow(10, promptExponent) == 0)
                    {
                        promptExponent++;
                        _stopRuntimeForcefully = _messageService.AskYesNoQuestion("Stopping Runtime took longer than expected. Do you want to stop the Runtime forcefully now?", $"{runtimeDetail.DeviceName}@{runtimeDetail.Ip} Stopping runtime...");
                        if (_stopRuntimeForcefully)
                        {
                            // Leaving the loop with _stopRuntimeForcefully set makes the method
                            // return false, which sends the caller to its fallback.
                            break;
                        }
                    }
                }
            }

            return isQueryStopRuntimeAccepted && !_stopRuntimeForcefully;
        }

        /// <summary>
        /// Every kill message goes to the Kill output source. The call sites use level 0 for device
        /// lines and level 1 for per-runtime results and errors.
        /// </summary>
        private void PostKillOutputMessage(string message, int level, OutputWindowMessageType type)
        {
            _outputMessageManager.PostOutputMessage(message, null, level, type, OutputWindowSourceType.Kill);
        }
    }
}
