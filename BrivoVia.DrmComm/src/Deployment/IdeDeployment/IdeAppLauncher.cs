/*
 * Launches the enabled apps of the active run environment, either as local Windows processes or as
 * services on remote Linux devices reached over SSH. OnCommand drives a launch: outside monitoring
 * mode it saves documents, switches the output window and makes sure a transfer exists. It first
 * waits for the app killer to stop running runtimes, then LaunchApps walks the remote devices and
 * then the local ones. Local apps become Process objects whose management socket is polled before
 * they are recorded in RuntimeProcessMap, and those still running are killed on application exit.
 * _previousLaunchInvalid is cleared only by a successful launch and set again by document saves
 * and project handling; while it is set, LaunchExists reports false without probing any socket.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.Composition;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using BrivoVia.DrmComm.Exceptions;
using BrivoVia.Editors.Infrastructure.Models.DeviceDefinition;
using BrivoVia.Infrastructure.Common;
using BrivoVia.Infrastructure.Commands;
using BrivoVia.Infrastructure.Events;
using BrivoVia.Infrastructure.Events.Output;
using BrivoVia.Infrastructure.Events.ProjectExplorer;
using BrivoVia.Infrastructure.Extensions;
using BrivoVia.Infrastructure.Interfaces;
using BrivoVia.Infrastructure.Interfaces.Build;
using BrivoVia.Infrastructure.Interfaces.Comm.Communication;
using BrivoVia.Infrastructure.Interfaces.Comm.Deployment;
using BrivoVia.Infrastructure.Interfaces.Comm.Management;
using BrivoVia.Infrastructure.Interfaces.Comm.Monitoring;
using BrivoVia.Infrastructure.Types;
using BrivoVia.Infrastructure.Types.CommHandlerTypes;
using BrivoVia.Infrastructure.Types.General;
using BrivoVia.Infrastructure.Types.Output;
using BrivoVia.Infrastructure.Types.Runtime;
using BrivoVia.Infrastructure.Utilities;
using BrivoVia.ProjectCommands.Interfaces;
using BrivoVia.RuntimeComm.Exceptions;
using NorvaRio.Interfaces;
using BrivoVia.ProjectCommands;
using BrivoVia.ProjectCommands.Commands;
using Prism.Commands;
using Prism.Events;
using Renci.SshNet;

namespace BrivoVia.DrmComm.Deployment.IdeDeployment
{
    /// <summary>
    /// Exported through MEF under IIdeAppLauncher, so consumers get it by that interface and the
    /// container supplies the IDependency constructor argument.
    /// </summary>
    [Export(typeof(IIdeAppLauncher))]
    internal class IdeAppLauncher : ProjectServiceBase, IIdeAppLauncher
    {
        #region Private Properties

        /// <summary>
        /// Starts true so LaunchExists is false until a launch succeeds. It is set again by
        /// document saves, by the parameterless project handler, and by a
        /// LaunchHadSuccessfullyExecuted pass that finds no active Windows device.
        /// </summary>
        private bool _previousLaunchInvalid = true;
        /// <summary>
        /// Container the services below are taken from; IAppKiller, IAppTransferer, IConsoleWindow
        /// and the socket providers are not cached but resolved from it each time they are needed.
        /// </summary>
        private readonly BrivoVia.Infrastructure.Interfaces.IDependency _dependency;
        private readonly IEventAggregator _eventAggregator;
        private readonly IFileSystem _fileSystem;
        private readonly IProjectManagerService _projectManagerService;
        private readonly IOutputMessageManager _outputMessageManager;
        private readonly IRuntimeModelProvider _runtimeModelProvider;
        private readonly IModelProvider _modelProvider;
        private readonly IComponentPathProvider _componentPathProvider;
        private readonly ISettingsProvider _settingsProvider;
        private readonly IDocumentManager _documentManager;

        /// <summary>
        /// Thread the debugging window runs on; DebugingWindowShow replaces it on every call and
        /// OnDocumentSaved drops the reference.
        /// </summary>
        private Thread STAThread;

        #endregion

        #region Public Properties

        public override string ServiceName => "Launch Apps";

        /// <summary>
        /// Launching is bound to the shared LaunchApps composite command and cancelling to
        /// CancelOperation; both are overrides supplied to the base class.
        /// </summary>
        protected override AsyncCompositeCommand<CompletionState> ProjectCommand => Commands.LaunchApps;

        protected override CompositeCommand CancelProjectCommand => Commands.CancelOperation;

        protected override IAsyncCommand<CompletionState> AsyncCommand { get; set; }

        protected override IStatusBarNotifier StatusBarNotifier { get; }

        protected override IMessageService MessageService { get; }

        protected sealed override IBrivoViaLogger Logger { get; }

        /// <summary>
        /// Filled by MEF property injection, so it is only available after construction; it looks
        /// up the stored login for each remote runtime.
        /// </summary>
        [Import]
        private IUserNameAndPassword _userNamePassword { get; set; }

        /// <summary>
        /// UserName and Password hold the login of the remote app currently being launched and are
        /// overwritten per app; an SSH failure resets both to null.
        /// </summary>
        private string UserName { get; set; }

        private string Password { get; set; }

        private bool SaveCheck { get; set; }

        public bool BootUpEnable { get; set; }

        /// <summary>
        /// Reads IsExecuting from AsyncCommand, so it needs that command to be assigned before it
        /// is read.
        /// </summary>
        public bool LaunchIsExecuting => AsyncCommand.IsExecuting;

        /// <summary>
        /// Reset at the start of every OnCommand run; set when the transfer or the launch is
        /// cancelled.
        /// </summary>
        public bool LaunchCancel { get; set; }

        /// <summary>
        /// Recomputed on every read, so each access may open and close loopback socket connections.
        /// </summary>
        public bool LaunchExists => LaunchHadSuccessfullyExecuted();

        /// <summary>
        /// Holds only locally started processes, keyed by their connection detail; the one-to-one
        /// map lets the exit handler find the key from the process.
        /// </summary>
        public OneToOneDictionary<RuntimeDetail, Process> RuntimeProcessMap { get; }

        #endregion

        #region CTOR

        [ImportingConstructor]
        public IdeAppLauncher(IDependency dependency)
        {
            _dependency = dependency;

            // The logger comes first because it is used right after resolution; the other services
            // are resolved once and kept for the instance's lifetime.
            Logger = _dependency.Resolve<IBrivoViaLogger>();
            _projectManagerService = _dependency.Resolve<IProjectManagerService>();
            _outputMessageManager = _dependency.Resolve<IOutputMessageManager>();
            StatusBarNotifier = _dependency.Resolve<IStatusBarNotifier>();
            _runtimeModelProvider = _dependency.Resolve<IRuntimeModelProvider>();
            _modelProvider = _dependency.Resolve<IModelProvider>();
            MessageService = _dependency.Resolve<IMessageService>();
            _fileSystem = _dependency.Resolve<IFileSystem>();
            _settingsProvider = _dependency.Resolve<ISettingsProvider>();
            _documentManager = _dependency.Resolve<IDocumentManager>();
            _eventAggregator = _dependency.Resolve<IEventAggregator>();
            _componentPathProvider = _dependency.Resolve<IComponentPathProvider>();

            Logger.LogDebug("Service dependencies successfully resolved.");

            RegisterCommands();
            Logger.LogDebug("Deploy commands registered.");

            RuntimeProcessMap = new OneToOneDictionary<RuntimeDetail, Process>();

            #region Event Subscriptions

            // Application exit kills the recorded processes, while project events and document
            // saves affect the launch state.
            _eventAggregator.GetEvent<ApplicationExitEvent>().Subscribe(OnApplicationExit);
            _eventAggregator.GetEvent<ProjectClosedEvent>().Subscribe(OnProjectClosed);
            _eventAggregator.GetEvent<DocumentSaved>().Subscribe(OnDocumentSaved);
            // Opening a project is also handled by an OnProjectClosed overload, chosen by the
            // event's payload type.
            _eventAggregator.GetEvent<ProjectOpenEvent>().Subscribe(OnProjectClosed);

            #endregion
        }

        #endregion

        #region IAppLauncher

        /// <summary>
        /// Only marks the last launch as stale; it leaves running processes alone.
        /// </summary>
        private void OnProjectClosed()
        {
            _previousLaunchInvalid = true;
        }

        /// <summary>
        /// Shows the log window on its own STA thread, because UI windows need one and ShowDialog
        /// blocks its thread until the window closes, which leaves the caller free. Before that it
        /// sets CanConsoleWindowExecute on the app killer.
        /// </summary>
        private void DebugingWindowShow(string logfilePath, string platform, string ip, string username=null, string password=null)
        {
            _dependency.Resolve<IAppKiller>().CanConsoleWindowExecute = true;
            STAThread = null;
            if (STAThread == null)
            {
                STAThread = new Thread(() =>
                {
                    // A Windows device's log is a local file, so only path and IP are passed;
                    // other platforms also get the SSH login so the window can run the tail
                    // command remotely.
                    if (platform == BrivoViaDevicePlatform.win32.ToString() || platform == BrivoViaDevicePlatform.win64.ToString())
                    {
                        Views.RemoteDebugingWindow remote = new Views.RemoteDebugingWindow(logfilePath, ip, _dependency);                       
                        remote.Activate();
                        remote.ShowDialog();
                    }
                    else
                    {
                        Views.RemoteDebugingWindow remote = new Views.RemoteDebugingWindow(ip, username, password, logfilePath, _dependency);
                        remote.Activate();
                        remote.ShowDialog();
                    }

                });
                // The apartment state can only be set before the thread starts.
                STAThread.SetApartmentState(ApartmentState.STA);
                STAThread.Start();

            }

        }
        /// <summary>
        /// Unlike the parameterless overload, this one kills the launched processes through
        /// OnApplicationExit.
        /// </summary>
        private void OnProjectClosed(string dummy)
        {
            OnApplicationExit();
        }
        private void OnApplicationExit()
        {
            // Takes a snapshot first, because killing a process raises its Exited event, and that
            // handler removes the process from RuntimeProcessMap.
            var launchedRuntimes = RuntimeProcessMap.Values.ToList();
            Logger.LogDebug($"Project closed...killing launched processes<{IEnumerableExtensions.ToString(launchedRuntimes)}>");

            launchedRuntimes.ForEach(process =>
            {
                // Skips processes that have already exited, so Kill is not called on them.
                if (!process.HasExited) process.Kill();
            });
        }

        /// <summary>
        /// Returns Failed when the runtimes could not be stopped, Cancelled on a cancelled
        /// transfer, a set LaunchCancel or an OperationCanceledException, and otherwise Success or
        /// Failed from LaunchApps. A LaunchException from ValidateTransfer is not caught here.
        /// </summary>
        public override async Task<CompletionState> OnCommand(CancellationToken cToken)
        {
            LaunchCancel = false;
            try
            {
                // Resolved once so both monitoring-mode checks read the same console window. In
                // monitoring mode nothing is saved or transferred, and the later steps only open
                // log windows.
                var imortDependency = _dependency.Resolve<IConsoleWindow>();

                if (imortDependency.IsMonitoringMode == false)
                {

                    Logger.LogDebug("Executing Deploy Apps Command...");
                    _documentManager.SaveAllDocuments();
                    Logger.LogDebug("Saved all documents.");

                    _eventAggregator.GetEvent<OutputWindowSourceChangedEvent>().Publish(OutputWindowSourceType.Deploy);
                    Logger.LogDebug("Published OutputWindowSourceChanged.");
                }

                Logger.LogDebug("Waiting for TryKillRuntimes to finish...");

                // Running runtimes are stopped before anything starts; a false result aborts the
                // launch before any device is touched.
                var killingRuntimesResult = await _dependency.Resolve<IAppKiller>().TryKillRuntimes(true, cToken);

                Logger.LogDebug($"Finished KillingRuntimes with result <{killingRuntimesResult}>");

                if (!killingRuntimesResult) return CompletionState.Failed;


                if (imortDependency.IsMonitoringMode == false)
                {
                    // May run the whole transfer first. It throws LaunchException when no transfer
                    // exists afterwards.
                    await ValidateTransfer(cToken);


                    // Project name and run environment are read only for the debug log.
                    var projectName = _projectManagerService.GetProjectName();

                    var runEnv = _modelProvider.GetActiveRunEnvironment();

                    Logger.LogDebug($"Using project <{projectName}> runEnv <{runEnv}>");
                }

                // Set by ValidateTransfer when the transfer was cancelled but the token was not,
                // so the launch stops here without an exception.
                if (LaunchCancel) return CompletionState.Cancelled;

                Logger.LogDebug("Waiting for LaunchApps to finish...");


                var launchResult = await LaunchApps(cToken);


                Logger.LogDebug($"Finished copying and launching " + $"runtimes with result <{launchResult}>");

                // A successful launch makes LaunchExists probe sockets again; a failed one keeps
                // it false.
                _previousLaunchInvalid = !launchResult;

                return launchResult ? CompletionState.Success : CompletionState.Failed;
            }
            catch (OperationCanceledException)
            {
                LaunchCancel = true;
                return CompletionState.Cancelled;
            }
        }

        /// <summary>
        /// If no transfer exists, this runs the TransferApps command and awaits it, then checks the
        /// outcome. A cancelled transfer sets LaunchCancel and throws only if this token is
        /// cancelled too. A transfer that still does not exist throws LaunchException with the
        /// transfer_failed text.
        /// </summary>
        private async Task ValidateTransfer(CancellationToken cToken)
        {
            if (_dependency.Resolve<IAppTransferer>().TransferExists == false) await Commands.TransferApps.ExecuteAsync();

            if (_dependency.Resolve<IAppTransferer>().TransfereCancel)
            {
                LaunchCancel = true;
                cToken.ThrowIfCancellationRequested();
            }
            else if (_dependency.Resolve<IAppTransferer>().TransferExists == false) throw new LaunchException(Messages.Deploy.Launch.OutputWindow.Errors.transfer_failed);
        }

        /// <summary>
        /// The launch is offered only with an active run environment and while none of the cleaner,
        /// stopper, start manager, builder or killer is busy.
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
        /// With a valid last launch and at least one active Windows device, each local app's
        /// management port is probed on loopback. Any RuntimeConnectException makes the result
        /// false.
        /// </summary>
        public bool LaunchHadSuccessfullyExecuted()
        {
            if (_previousLaunchInvalid) return false;

            try
            {
                var runEnv = _modelProvider.GetActiveRunEnvironment();

                Logger.LogDebug($"Checking to see if DeployHadSucceeded for run env <{runEnv}>...");

                var runtimes = _dependency.Resolve<IRuntimeModelProvider>().GetLocalAppsForEnvironment(runEnv);

                var status = false;

                // A device counts only if it is win32 or win64 and ParseDeviceActive is true for
                // it.
                if (runEnv.BrivoViaDevice.Any(x => (x.Platform == BrivoViaDevicePlatform.win32.ToString() || x.Platform == BrivoViaDevicePlatform.win64.ToString()) && x.ParseDeviceActive()))
                {
                    // SocketWasInitialized never returns false and throws instead, so a failing
                    // port ends in the catch below.
                    status = runtimes.ReturnOnErrorForEach(app => SocketWasInitialized(app.ManagementPort));

                }
                else
                {
                    status = true;
                    // With no active Windows device the answer is true only once. Because the flag
                    // is set here, the next call returns false at the first check.
                    _previousLaunchInvalid = true;
                }

                return status;
            }
            catch (RuntimeConnectException)
            {
                return false;
            }
        }

        #region Private Methods

        private bool SocketWasInitialized(string port)
        {
            var rtDetail = new RuntimeDetail
            {
                Ip = "127.0.0.1",
                Port = Convert.ToInt32(port)
            };

            // Registers a handler with empty device and runtime names on the default provider
            // before the named provider below is resolved.
            var nullCommHandlerProvider =
                _dependency
                    .Resolve<IAsyncSocketCommProvider<ManagementCommHandler>>();

            nullCommHandlerProvider.VerifyAndRegisterCommHandler
            (
                new RuntimeDetail
                {
                    DeviceName = "",
                    RuntimeName = ""
                }
            );

            // The probe uses the provider resolved under the name ".", not the one just used for
            // registration.
            var socketCommProvider = _dependency.Resolve<IAsyncSocketCommProvider<ManagementCommHandler>>(".");

            try
            {
                socketCommProvider.Connect(rtDetail, true);

                socketCommProvider.Disconnect();

                Logger.LogDebug($"Socket was initialized for <{rtDetail}>");

                return true;
            }
            catch (RuntimeCommException excp)
            {
                Logger.LogError($"Failed to connect to socket for <{rtDetail}>", excp);

                throw new RuntimeConnectException(string.Format(Messages.Deploy.Launch.OutputWindow.Errors.connection_error, port), excp);
            }
        }

        /// <summary>
        /// A runtime opens its management port a moment after its process starts. Windows retries
        /// a refused loopback connect for about a second, other systems refuse at once, so the
        /// check is repeated, for up to five seconds, while the process runs.
        /// </summary>
        private void WaitForRuntimeSocket(string port, Process process)
        {
            // Attempts are counted from 1. The filter lets the exception escape on the 25th
            // failure or as soon as the process has exited; after 24 failures the wait is 24 × 200
            // ms = 4.8 s of sleeping plus the connect attempts. If the process dies before attempt
            // 3, the failure of attempt 3 propagates.
            for (var attempt = 1; ; attempt++)
            {
                try
                {
                    SocketWasInitialized(port);
                    return;
                }
                catch (RuntimeConnectException) when (attempt < 25 && !process.HasExited)
                {
                    Thread.Sleep(200);
                }
            }
        }

        /// <summary>
        /// Remote devices are handled before local ones, and the result is true only if every
        /// device that was handled succeeded.
        /// </summary>
        private async Task<bool> LaunchApps(CancellationToken cToken)
        {
            cToken.ThrowIfCancellationRequested();

            StatusBarNotifier.PostMessage(0, StatusBarStatus.Busy, "Launching app process is start.");

            var runEnv = _modelProvider.GetActiveRunEnvironment();

            var localDevices = _runtimeModelProvider.GetLocalDevicesForRunEnvironment(runEnv);

            var remoteDevices = _runtimeModelProvider.GetRemoteDevicesForRunEnvironment(runEnv);


            #region AsynClocalAppLaunch

            var launched = false;

            // With no devices at all, launched stays false, so OnCommand reports Failed after the
            // info message.
            if (remoteDevices.Count > 0 || localDevices.Count > 0)
            {

                if (remoteDevices.Count > 0)
                {
                    launched = await remoteDevices.AsyncContinueOnErrorForEach(async remoteDevice =>

                        await HandelLaunchRemoteDevice(remoteDevice, cToken));
                }

                if (localDevices.Count > 0)
                {
                    // With both kinds present, the local result is combined with the remote one.
                    // For example, remote true and local false gives false; with only local
                    // devices the remote term is true and the local result decides.
                    launched = await localDevices.AsyncContinueOnErrorForEach(async localDevice =>
                        await HandleLaunchInDevice(localDevice, cToken)) && (remoteDevices.Count == 0 || launched);
                }
            }
            else
            {
                PostDeployOutputMessage(Messages.Deploy.Launch.OutputWindow.Info.no_local_device);
            }
            #endregion

            return launched;
        }

        #region Asynclocaldeviceapp
        /// <summary>
        /// Only apps with ParseAppEnabled are launched. Each runs on its own task, and
        /// AsyncContinueOnErrorForEach combines the per-app results.
        /// </summary>
        private async Task<bool> HandelLaunchRemoteDevice(BrivoViaDevice remoteDevice, CancellationToken cToken)
        {
            cToken.ThrowIfCancellationRequested();
            PostDeployOutputMessage(string.Format(Messages.Deploy.Launch.OutputWindow.Info.launching_app, remoteDevice.Name, remoteDevice.IP));

            //remote runtimes
            var remoteApps = remoteDevice.Apps.Where(app => app.ParseAppEnabled()).ToList();

            if (remoteApps.Count == 0)
            {
                Logger.LogDebug("No remote apps to copy and launch...");
                PostDeployOutputMessage(Messages.Deploy.Launch.OutputWindow.Info.no_app_to_launch);

                // Reports success for a device with nothing to launch, but if the token is already
                // cancelled, StartNew gives a cancelled task and the await throws.
                return await Task.Factory.StartNew(() => true, cToken).ConfigureAwait(false);
            }

            StatusBarNotifier.PostMessage(10, StatusBarStatus.Busy, "Launching app process is start.");

            // Captured by the lambdas and passed by reference, so all tasks for this device share
            // one counter.
            int appCount = 1;

            return await remoteApps.AsyncContinueOnErrorForEach(runtime =>

                Task.Factory.StartNew(() =>

                    HandleLaunchOfRemoteApp(remoteDevice, runtime, cToken, ref appCount), cToken));
        }

        /// <summary>
        /// Windows devices cannot be remote and fail with a message, while plcnext, raspbian and
        /// pixtend_v2 are launched over SSH. Any other platform throws ArgumentOutOfRangeException,
        /// which AsyncContinueOnErrorForEach receives from the task.
        /// </summary>
        private bool HandleLaunchOfRemoteApp(BrivoViaDevice device, App app, CancellationToken cToken, ref int runtimeCount)
        {
            var platform = device.GetPlatformType();

            switch (platform)
            {
                case BrivoViaDevicePlatform.win32:
                case BrivoViaDevicePlatform.win64:
                    {
                        var errMsg = string.Format(Messages.Deploy.Launch.OutputWindow.Errors.cannot_run_here,
                            device.Name, device.Platform);

                        Logger.LogError(errMsg);

                        PostDeployOutputMessage(errMsg, outputWindowMessageType: OutputWindowMessageType.Error);

                        return false;
                    }
                case BrivoViaDevicePlatform.plcnext:
                case BrivoViaDevicePlatform.raspbian:
                case BrivoViaDevicePlatform.pixtend_v2:
                    {
                        // Only an empty DeployPath is caught by the check below; a null one is not
                        // equal to string.Empty and goes on.
                        var runtimeDeploymentPath = device?.DeployPath;

                        #region Checking Deploy Directory


                        if (runtimeDeploymentPath == string.Empty)
                        {
                            var errMsg = string.Format(Messages.Deploy.Launch.OutputWindow.Errors.no_deploy_directory,
                                device.Name);

                            PostDeployOutputMessage(errMsg, outputWindowMessageType: OutputWindowMessageType.Error);

                            return false;
                        }

                        #endregion

                        #region Host Runtime

                        // Enum.Parse needs device.Platform to match a member name exactly,
                        // otherwise it throws ArgumentException.
                        var runtimeDetail = new RuntimeDetail
                        {
                            Platform = (BrivoViaDevicePlatform)Enum.Parse(typeof(BrivoViaDevicePlatform),
                                device.Platform),
                            Ip = device.IP,
                            Port = Convert.ToInt32(app.ManagementPort),
                            RuntimeName = app.Name,
                            DeviceName = device.Name,
                            RuntimeType = app.GetAppTarget()
                        };

                        // Credentials are looked up per runtime and kept in properties, because
                        // RunCommandRemotely, the log path and the PLCnext password prompt all
                        // read them from there. Without a login stored by a transfer they stay
                        // null and the SSH connection below fails with a message.
                        UserName = _userNamePassword.GetUserNamePassword(runtimeDetail)?.UserName;
                        Password = _userNamePassword.GetUserNamePassword(runtimeDetail)?.Password;

                        // The success message posted next shows the device's DeployPath, not the
                        // app's full remote path.
                        var result = RunCommandRemotely(device, app, cToken);

                        StatusBarNotifier.PostMessage(80, StatusBarStatus.Busy,
                            "App launching process completed.");

                        PostLaunchRuntimeMessage(result, runtimeDeploymentPath, app);

                        return result;
                        #endregion
                    }
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }
        #region runcommandremotely

        /// <summary>
        /// Returns a shell command, "tail -f" followed by the log path, not a bare path. PLCnext
        /// logs sit under the app-home data folder named by the transferer's AppID; other devices
        /// use GetAppRemoteDeploymentPath, and an empty DeployPath leaves nothing after "tail -f ".
        /// </summary>
        private string frtelogFilePath(BrivoViaDevice device, App app, string userName)
        {
            string logFilePath = "";
            if (device.Platform == BrivoViaDevicePlatform.plcnext.ToString())
            {
                var pathInApp= $@"/opt/plcnext/appshome/data/{_dependency.Resolve<IAppTransferer>().AppID}";
                logFilePath = $@"tail -f  {pathInApp}/CurrentApp/fzrtelog.log";
            }
            else
            {
                string appDeployPath = GetAppRemoteDeploymentPath(device, app, userName);
                logFilePath = $@"tail -f {appDeployPath}";
            }

            return logFilePath;
        }

        /// <summary>
        /// In monitoring mode no SSH session is opened and only the log window may be shown.
        /// Otherwise any exception, including an OperationCanceledException raised during the start
        /// steps, is caught here, reported in the output window and turned into false; the login is
        /// cleared as well.
        /// </summary>
        private bool RunCommandRemotely(BrivoViaDevice device, App app, CancellationToken cToken)
        {
            var logFilePath = frtelogFilePath(device, app, UserName);

            if (_dependency.Resolve<IConsoleWindow>().IsMonitoringMode)
            {
                if (app.ParseAppShowWindow())
                    DebugingWindowShow(logFilePath, device.Platform, device.IP, UserName, Password);
                return true;
            }

            try
            {
                // Disposing the client at the end of the using block closes the SSH session once
                // the start commands have been sent.
                using (var client = new SshClient(device.IP, UserName, Password))
                {
                    bool isProcessStart = false;

                    client.Connect();

                    if (client.IsConnected)
                    {

                        StatusBarNotifier.PostMessage(30, StatusBarStatus.Busy, $"{device.Name} launching in process...");

                        if (device.Platform == BrivoViaDevicePlatform.plcnext.ToString())
                        {
                            isProcessStart = ConstructRuntimeProcessArgumentsForPlcNext(client,device, app, cToken);
                        }
                        else
                        {
                            isProcessStart = ConstructRuntimeProcessArguments(client, device, app, cToken);

                        }

                        // The window is shown after the start steps, whether they reported success
                        // or not.
                        if (app.ParseAppShowWindow())
                            DebugingWindowShow(logFilePath, device.Platform, device.IP, UserName, Password);

                        return isProcessStart;
                    }
                    else
                    {
                        return false;
                    }

                }
            }
            catch (Exception excp)
            {
                UserName = null;
                Password = null;

                PostDeployOutputMessage(excp.Message, outputWindowMessageType: OutputWindowMessageType.Error);

                return false;
            }
        }

        /// <summary>
        /// Opens a dumb terminal, waits until the shell prints something, asks sudo to restart the
        /// plcnext service, and answers every "Password:" line with Password. It returns true
        /// unless cancellation or an SSH error throws.
        /// </summary>
        private bool ConstructRuntimeProcessArgumentsForPlcNext(SshClient client, BrivoViaDevice device, App app, CancellationToken cToken)
        {
            var stream = client.CreateShellStream("dumb", 80, 24, 800, 600, 1024);

            StreamReader reader = new StreamReader(stream);

            StreamWriter writer = new StreamWriter(stream);

            writer.AutoFlush = true;

            // Polls once a second with no upper limit until the shell sends its first output.
            while (!stream.DataAvailable)
            { Thread.Sleep(1000); }

            writer.WriteLine("sudo /etc/init.d/plcnext restart");

            Thread.Sleep(1000);

            cToken.ThrowIfCancellationRequested();

            // This first line only enters the loop; the password check applies to lines read
            // inside it, and the loop ends when ReadLine returns null.
            String line = reader.ReadLine();

            while (line != null)
            {
                line = reader.ReadLine();

                if (line != null && line.Contains("Password:"))
                {
                    Thread.Sleep(200);

                    writer.WriteLine(Password);

                    Thread.Sleep(200);

                }
            }

            // Waits 39 × 500 ms = 19.5 s while the status bar moves from 31 to 69 percent,
            // checking for cancellation at each step.
            for (int i = 1; i < 40; i++)
            {
                cToken.ThrowIfCancellationRequested();
                StatusBarNotifier.PostMessage((int)(30 + i), StatusBarStatus.Busy, "PlcNext app launching in process...");
                Thread.Sleep(500);
            }

            return true;
        }

        /// <summary>
        /// Lists the running BrivoVia systemd units and lets the first token found decide, because
        /// both branches return. If the user agrees to stop it, every token is stopped and this
        /// app's unit is started. If the user declines, the result only says whether that unit runs
        /// from this device's deploy path. With no running unit, the unit is started directly.
        /// </summary>
        private bool ConstructRuntimeProcessArguments(SshClient client, BrivoViaDevice device, App app, CancellationToken cToken)
        {

            // Example: device "pi1" and app "App2" give BrivoVia_pi1_App2.service.
            string UnitFile = $"BrivoVia_{device.Name}_{app.Name}.service";

            string appListFilePath = "";

            string logFilePath = frtelogFilePath(device, app, UserName);

            string Cmd_enableservice = $"sudo systemctl enable {ShellQuote(UnitFile)}";

            string Cmd_disableservice = $"sudo systemctl disable {ShellQuote(UnitFile)}";

            string OpenSystemFolderCmd = $"cd /etc/systemd/system";
            string DaemonReloadCmd = $"sudo systemctl daemon-reload";
            string CmtServiceStart = $"sudo systemctl start {ShellQuote(UnitFile)}";

            // Each grep line splits on the listed words, spaces and newlines, so the unit name
            // becomes a token and any other word left on the line becomes one too.
            string runningUnits = client.RunCommand($" systemctl | grep BrivoVia | grep running").Result;
            StatusBarNotifier.PostMessage(40, StatusBarStatus.Busy, "Checking BrivoVia running apps..");
            var appRunning = runningUnits.Split(new[] { "loaded", "active", "running", "BrivoviaTest", " ", "\n" }, StringSplitOptions.RemoveEmptyEntries).ToList();
            foreach (var item in appRunning)
            {
                cToken.ThrowIfCancellationRequested();


                // A unit named as BrivoVia_<device>_<app>.service splits into prefix, device, app
                // and extension, so index 1 is the device part shown in the prompt; a token
                // without an underscore or dot makes index 1 throw.
                var serviceFile = item.Split(new[] { "_", "." }, StringSplitOptions.None).ToList();
                var stopRunningApp = MessageService.AskYesNoQuestion($"App {serviceFile[1]} already running in {device.Platform} device.{Environment.NewLine}Do you want to stop it and start {device.Name}", "Start/Stop App");
                if (stopRunningApp == true)
                {
                    // The chosen unit is stopped, then every token is sent to systemctl stop, the
                    // chosen one included a second time.
                    var serviceFileStop = $"sudo systemctl stop {ShellQuote(item)}";

                    client.RunCommand(serviceFileStop);

                    appRunning.ForEach(x =>
                    {
                        client.RunCommand($"sudo systemctl stop {ShellQuote(x)}");
                    });

                    // The commands are chained with &&, so the unit starts only after the cd and
                    // the daemon-reload succeed. RunCommand's exit status is not checked, so true
                    // is returned either way.
                    client.RunCommand(OpenSystemFolderCmd + " && " + DaemonReloadCmd + " && " + CmtServiceStart);

                    StatusBarNotifier.PostMessage(60, StatusBarStatus.Busy, "");
                    return true;
                }

                else
                {
                    // Nothing is started in this branch; true only means the running unit belongs
                    // to this device's deploy path.
                    if (runningAppOfSameDevice(client, item, device))
                    {
                        return true;
                    }
                    else
                    {
                        return false;
                    }
                }
            }

            cToken.ThrowIfCancellationRequested();

            // No BrivoVia unit is running, so systemd is reloaded and this app's unit is started.
            client.RunCommand(OpenSystemFolderCmd + " && " + DaemonReloadCmd + " && " + CmtServiceStart);
            StatusBarNotifier.PostMessage(60, StatusBarStatus.Busy, "");

            return true;
        }

        /// <summary>
        /// check  each running app deploy path in running device deploy path
        /// </summary>
        /// <param name="client"></param>
        /// <param name="item"> running service file custom</param>
        /// <param name="device"> runningg device</param>
        /// <returns></returns>
        private bool runningAppOfSameDevice(SshClient client, string item, BrivoViaDevice device)
        {
            #region app run from the same deployapath
            // Reads the running unit file and splits it on line breaks and "=", then takes field 9
            // as the app's path; a file with fewer than ten fields throws
            // ArgumentOutOfRangeException. Example: user "pi", DeployPath "apps" and device "pi1"
            // give "/home/pi/apps/pi1".
            string unitFileText = client.RunCommand($"cd /etc/systemd/system && cat {ShellQuote(item)}").Result;
            string deploypath = $"/home/{UserName}/{device.DeployPath}/{device.Name}";
            var appListFilePath = unitFileText.Split(new[] { "\n", "\r", "=" }, StringSplitOptions.RemoveEmptyEntries).ToList();
            var appPath = appListFilePath[9];
            #endregion //app run from the same deployapath
            // The deploy path is used as a regular expression, so it may match anywhere in appPath
            // and a "." in it matches any character.
            return Regex.IsMatch(appPath, deploypath);
        }

        /// <summary>
        /// Wraps the value in single quotes and turns each inner quote into '\'' so the shell reads
        /// it as one literal word; for example it's becomes 'it'\''s'.
        /// </summary>
        private static string ShellQuote(string value)
        {
            return "'" + value.Replace("'", "'\\''") + "'";
        }
        #endregion

        /// <summary>
        /// The local counterpart of HandelLaunchRemoteDevice: only enabled apps run, each on its
        /// own task, and a device with no enabled app counts as a success.
        /// </summary>
        private async Task<bool> HandleLaunchInDevice(BrivoViaDevice localDevice, CancellationToken cToken)
        {
            cToken.ThrowIfCancellationRequested();

            PostDeployOutputMessage(string.Format(Messages.Deploy.Launch.OutputWindow.Info.launching_app, localDevice.Name, localDevice.IP));

            //local runtimes
            var localApps = localDevice.Apps.Where(app => app.ParseAppEnabled()).ToList();

            if (localApps.Count == 0)
            {
                Logger.LogDebug("No local apps to copy and launch...");

                PostDeployOutputMessage(Messages.Deploy.Launch.OutputWindow.Info.no_app_to_launch);

                return await Task.Factory.StartNew(() => true, cToken).ConfigureAwait(false);
            }

            // Shared by all of this device's app tasks; HandleLaunchOfLocalApp uses it for the
            // status bar and increments it after each launch.
            int appCount = 1;

            return await localApps.AsyncContinueOnErrorForEach(runtime =>

                Task.Factory.StartNew(() =>

                    HandleLaunchOfLocalApp(localDevice, runtime, ref appCount), cToken));
        }

        /// <summary>
        /// Only win32 and win64 devices launch locally. raspbian and pixtend_v2 fail with a
        /// message, and plcnext falls to the default and throws ArgumentOutOfRangeException.
        /// </summary>
        private bool HandleLaunchOfLocalApp(BrivoViaDevice device, App app, ref int runtimeCount)
        {
            var platform = device.GetPlatformType();

            switch (platform)
            {
                case BrivoViaDevicePlatform.raspbian:
                case BrivoViaDevicePlatform.pixtend_v2:
                    {
                        var errMsg = string.Format(Messages.Deploy.Launch.OutputWindow.Errors.cannot_run_here,
                            device.Name, device.Platform);

                        Logger.LogError(errMsg);

                        PostDeployOutputMessage(errMsg, outputWindowMessageType: OutputWindowMessageType.Error);

                        return false;
                    }
                case BrivoViaDevicePlatform.win32:
                case BrivoViaDevicePlatform.win64:
                    {
                        #region Checking Deploy Directory

                        var runtimeDeploymentPath = _componentPathProvider.GetLocalAppDeploymentPath(device, app.Name);

                        if (runtimeDeploymentPath == string.Empty)
                        {
                            var errMsg = string.Format(Messages.Deploy.Launch.OutputWindow.Errors.no_deploy_directory,
                                device.Name);

                            PostDeployOutputMessage(errMsg, outputWindowMessageType: OutputWindowMessageType.Error);

                            return false;
                        }
                        #endregion

                        var logFile = Path.Combine(runtimeDeploymentPath, "fzrtelog.log");

                        // In monitoring mode no process is created; only the log window may open.
                        if (_dependency.Resolve<IConsoleWindow>().IsMonitoringMode)
                        {
                            if (app.ParseAppShowWindow())
                                DebugingWindowShow(logFile, device.Platform, device.IP);
                            return true;
                        }
                        //Create & Launch

                        var processCreated = CreateRuntimeProcess(runtimeDeploymentPath, device, app, out var process);

                        // The success or failure message reflects process creation and is posted
                        // before Start and the socket check run.
                        PostLaunchRuntimeMessage(processCreated, runtimeDeploymentPath, app);

                        if (processCreated)
                        {
                            try
                            {
                                // Start failures are limited to InvalidOperationException and
                                // Win32Exception, for example a missing executable; other
                                // exceptions leave the method.
                                process.Start();
                            }
                            catch (Exception excp) when (excp is InvalidOperationException || excp is Win32Exception)
                            {
                                Logger.LogError("Launching app process failed.", excp);

                                var msg = string.Format(Messages.Deploy.Launch.OutputWindow.Errors.cannot_launch_process,
                                    process.StartInfo.FileName);

                                Logger.LogError(new LaunchException(msg, excp).Message);

                                PostDeployOutputMessage(msg + " : " + excp.Message,
                                    outputWindowMessageType: OutputWindowMessageType.Error);

                                return false;
                            }

                            //Verify Socket Init.
                            var runtimeDetail = new RuntimeDetail
                            {
                                Ip = device.IP,
                                Port = Convert.ToInt32(app.ManagementPort),
                                Platform = device.GetPlatformType(),
                                RuntimeType = app.GetAppTarget(),
                                RuntimeName = app.Name,
                                DeviceName = device.Name
                            };

                            try
                            {
                                // A failed connection is signalled by the exception caught below.
                                WaitForRuntimeSocket(app.ManagementPort, process);
                            }
                            catch (RuntimeConnectException excp)
                            {
                                Logger.LogError($"Runtime socket initialization failed.", excp);

                                var msg = $"Could not setup communication with app {process.StartInfo.FileName}.";

                                Logger.LogError(new LaunchException(msg, excp).Message);

                                // A socket failure returns false while the process may keep
                                // running, and it is not added to RuntimeProcessMap.
                                return false;
                            }

                            if (app.ParseAppShowWindow())
                                DebugingWindowShow(logFile, device.Platform, device.IP);

                            // Only now is the process recorded, so OnApplicationExit and
                            // GetProcessForLaunchedRuntime know about it.
                            RuntimeProcessMap.TryAdd(runtimeDetail, process);
                        }
                        else
                        {
                            return false;
                        }
                        break;
                    }

                default:
                    throw new ArgumentOutOfRangeException();
            }

            var msg1 = string.Format(Messages.Deploy.Launch.StatusBar.Messages.launch_progress, app.Name);

            // Progress uses integer division over all of the device's apps, disabled ones
            // included. For example, with 3 apps the second launch shows 2 × 100 / 4 = 50.
            StatusBarNotifier.PostMessage(Convert.ToInt32(runtimeCount * 100 / (device.Apps.Count + 1)),
                StatusBarStatus.Busy, msg1);

            runtimeCount++;

            return true;
        }
        #endregion

        /// <summary>
        /// Matches only on IP and port, ignoring the other detail fields, and returns null when no
        /// recorded runtime matches.
        /// </summary>
        public Process GetProcessForLaunchedRuntime(RuntimeDetail runtimeConnectionDetail)
        {
            var runtimeKey = RuntimeProcessMap.Keys
                .Where(key => key.Ip == runtimeConnectionDetail.Ip &&
                              key.Port == runtimeConnectionDetail.Port).FirstOrDefault();

            Process process = null;

            if (runtimeKey != null) RuntimeProcessMap.TryGetValue(runtimeKey, out process);

            return process;
        }

        /// <summary>
        /// Builds the command line, empties an existing log, and creates the process without
        /// starting it. It returns false with runtimeProcess null when no file name is found.
        /// </summary>
        private bool CreateRuntimeProcess(string runtimeDeploymentPath, BrivoViaDevice device, App app,
            out Process runtimeProcess)
        {
            runtimeProcess = null;

            #region Construct Process Arguments

            var arguments = ConstructRuntimeProcessArguments(runtimeDeploymentPath, app);

            var fileName = ConstructRuntimeProcessFileName(runtimeDeploymentPath, app);

            if (fileName == null) return false;

            #endregion

            //log file
            var logFilePath = Path.Combine(runtimeDeploymentPath, "fzrtelog.log");
            // The log is truncated rather than deleted, so a window tailing it shows only this
            // launch's output.
            if (_fileSystem.FileExists(logFilePath)) File.WriteAllText(logFilePath, string.Empty);

            var createNoWindow = true;
            runtimeProcess = GetNewProcess(fileName, arguments, createNoWindow);

            Logger.LogDebug($"Created new process with fileName <{fileName}>" +
                            $"arguments <{arguments}> createNoWindow <{createNoWindow}>");

            // Removes the map entry when the process ends; this relies on EnableRaisingEvents
            // being set in GetNewProcess.
            runtimeProcess.Exited += OnLaunchedRuntimeExit;

            return true;
        }

        /// <summary>
        /// Returns the log file path, not a folder. Example: user "pi", device "d" and app "a" with
        /// DeployPath "apps" give "/home/pi/apps/d/a/fzrtelog.log". "home/pi/apps" gets a leading
        /// slash, while "/home/pi/apps" is kept as it is; an empty DeployPath gives an empty
        /// string.
        /// </summary>
        private string GetAppRemoteDeploymentPath(BrivoViaDevice device, App app, string userName)
        {
            if (string.IsNullOrEmpty(device.DeployPath))
            {
                return string.Empty;
            }
            else if (device.DeployPath.Contains($"home/{userName}"))
            {
                if (!device.DeployPath.Contains($"/home/{userName}"))
                {
                    return $"/{device.DeployPath}/{device.Name}/{app.Name}/fzrtelog.log";
                }
                else
                {
                    return device.DeployPath + $"/{device.Name}/{app.Name}/fzrtelog.log";
                }
            }
            else
            {
                return $"/home/{userName}/" + Path.Combine(device.DeployPath) + $"/{device.Name}/{app.Name}/fzrtelog.log";
            }

        }

        /// <summary>
        /// Both outcomes are posted at indent level 1 under the Deploy source, with the app name,
        /// management port and deployment path.
        /// </summary>
        private void PostLaunchRuntimeMessage(bool launchRuntimeResult, string runtimeDeploymentPath, App app)
        {
            if (launchRuntimeResult)
            {
                PostDeployOutputMessage(string.Format(Messages.Deploy.Launch.OutputWindow.Info.launch_succeed,
                        $"{app.Name}", $"{app.ManagementPort}", runtimeDeploymentPath), 1
                );
            }
            else
            {
                PostDeployOutputMessage(string.Format(Messages.Deploy.Launch.OutputWindow.Errors.launch_fail,
                        $"{app.Name}", $"{app.ManagementPort}", runtimeDeploymentPath), 1,
                    OutputWindowMessageType.Error);
            }
        }

        /// <summary>
        /// The executable is the lower-cased target plus ".exe" in the deployment folder;
        /// UserInterface apps instead run "java" from the JreBinPath setting.
        /// </summary>
        private string ConstructRuntimeProcessFileName(string runtimeDeploymentPath, App app)
        {
            var fileName = Path.Combine(runtimeDeploymentPath, app.Target.ToLower() + ".exe");

            if (app.GetAppTarget() == AppTarget.UserInterface)
            {
                fileName = Path.Combine(_settingsProvider.ReadString(
                    "JreBinPath", "")
                    , "java");
            }

            return fileName;
        }

        /// <summary>
        /// The management port and the next two ports are passed, followed by the app's .fzb file.
        /// Example: port "61499" and app "Line1" give "61499 61500 61501 Line1.fzb". int.Parse
        /// throws on a non-numeric port, and targets other than BrivoVia and UserInterface throw
        /// ArgumentOutOfRangeException.
        /// </summary>
        private string ConstructRuntimeProcessArguments(string runtimeDeploymentPath, App app)
        {
            var argFormat = "{0} {1} {2} ";

            var arguments = string.Format(argFormat,
                                app.ManagementPort,
                                (int.Parse(app.ManagementPort) + 1).ToString(),
                                (int.Parse(app.ManagementPort) + 2).ToString()
                            )
                            + $"{app.Name}" + ".fzb";
            switch (app.GetAppTarget())
            {
                case AppTarget.BrivoVia:
                    //arguments already set at init.
                    break;
                case AppTarget.UserInterface:
                    var libPath = Path.Combine(runtimeDeploymentPath, "lib");
                    var executablePath = Path.Combine(runtimeDeploymentPath, "fbrt.jar");

                    // The Java runtime gets the lib folder and fbrt.jar on its classpath and the
                    // management port after -s.
                    arguments =
                        $@"-noverify -classpath ""{libPath}"";""{executablePath}""; fb.rt.hmi.RMT_FRAME -n RMT_FRAME -s {app.ManagementPort} -p convert;crypt;events;hmi;ita;mach;math;mva;net;plc;process;student;template;test";
                    break;

                default:
                    throw new ArgumentOutOfRangeException();
            }

            return arguments;
        }

        /// <summary>
        /// Runs on the thread that raises Exited. A process that was never recorded, or has already
        /// been removed, is left alone after the debug log.
        /// </summary>
        private void OnLaunchedRuntimeExit(object sender, EventArgs e)
        {
            var process = sender as Process;

            if (process != null)
                Logger.LogDebug($"Handling exit of <{process.StartInfo.FileName}>...");

            RuntimeProcessMap.TryGetKey(process, out var runtimeConnectionDetail);

            Logger.LogDebug($"Process related to <{runtimeConnectionDetail}>");

            if (runtimeConnectionDetail == null) return;

            //If launched process exits by itself then remove the record in dictionary list.
            RuntimeProcessMap.TryRemoveFromValue(process);
        }

        /// <summary>
        /// EnableRaisingEvents makes Exited fire, and UseShellExecute must be false for
        /// CreateNoWindow to take effect. The working directory is the executable's folder.
        /// </summary>
        private static Process GetNewProcess(
            string fileName, string arguments, bool createNoWindow)
        {
            var process = new Process
            {
                EnableRaisingEvents = true,
            };

            var processStartInfo = new ProcessStartInfo
            {
                Arguments = arguments,
                FileName = fileName,
                UseShellExecute = false,
                RedirectStandardOutput = false,
                RedirectStandardError = false,
                RedirectStandardInput = false,
                CreateNoWindow = createNoWindow,
                WorkingDirectory = Path.GetDirectoryName(fileName)
            };

            process.StartInfo = processStartInfo;

            return process;
        }

        /// <summary>
        /// A saved document makes the last launch stale, so LaunchExists returns false until the
        /// next successful launch.
        /// </summary>
        private void OnDocumentSaved(DocumentInfo docInfo)
        {
            STAThread = null;
            _previousLaunchInvalid = true;
        }

        #endregion

        /// <summary>
        /// Every message from this service goes to the Deploy source of the output window, at level
        /// 0 and as Info unless the caller says otherwise.
        /// </summary>
        private void PostDeployOutputMessage(string message,
            int level = 0, OutputWindowMessageType outputWindowMessageType = OutputWindowMessageType.Info)
        {
            _outputMessageManager.PostOutputMessage(
                message,
                level: level,
                type: outputWindowMessageType,
                sourceType: OutputWindowSourceType.Deploy);
        }

        /// <summary>
        /// Posts the text that GetMessages gathers from the exception as a level-0 error under the
        /// Deploy source.
        /// </summary>
        protected override void PostErrorOutputMessage(Exception excp)
        {
            var msg = excp.GetMessages("");

            _outputMessageManager.PostOutputMessage(
                msg,
                level: 0,
                type: OutputWindowMessageType.Error,
                sourceType: OutputWindowSourceType.Deploy);
        }

        #endregion
    }
}
