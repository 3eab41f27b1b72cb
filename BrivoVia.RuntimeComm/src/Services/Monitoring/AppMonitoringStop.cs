/*
 * Stops monitoring mode for the active run environment. The constructor resolves its services from
 * the injected container and registers an async command under Commands.MonitoringStop. When the
 * command runs, it marks the console window stopped and registers a cancel command. It then
 * reports running apps and, for each device of the active run environment, marks matching started
 * blocks as not running and disconnects each app. Finally it publishes MonitoringState.Off. The
 * completion and error handlers both unregister the cancel command and reset the status bar to
 * Ready.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using BrivoVia.Editors.Infrastructure.Models.DeviceDefinition;
using BrivoVia.Infrastructure.Common;
using BrivoVia.Infrastructure.Events.Management;
using BrivoVia.Infrastructure.Commands;
using BrivoVia.Infrastructure.Events.Monitoring;
using BrivoVia.Infrastructure.Events.Output;
using BrivoVia.Infrastructure.Extensions;
using BrivoVia.Infrastructure.Interfaces;
using BrivoVia.Infrastructure.Interfaces.Comm.Deployment;
using BrivoVia.Infrastructure.Interfaces.Comm.Management;
using BrivoVia.Infrastructure.Interfaces.Comm.Monitoring;
using BrivoVia.Infrastructure.Types.Output;
using BrivoVia.Infrastructure.Types.Runtime;
using BrivoVia.Infrastructure.Utilities;
using BrivoVia.ProjectCommands.Commands;
using BrivoVia.RuntimeComm.Messages.ForteMessages;
using Prism.Events;

namespace BrivoVia.RuntimeComm.Services.Monitoring
{
  [Export(typeof(IAppMonitoringStop))]
  public class AppMonitoringStop : IAppMonitoringStop
  {
    #region Private fields

    /// <summary>
    /// Holds the same container instance as _dependency and is read only to resolve IAppKiller.
    /// </summary>
    private IDependency _Consoeldependency;
    private readonly IDependency _dependency;
    private readonly IEventAggregator _eventAggregator;
    private IProjectManagerService _projectManagerService;
    private IModelProvider _modelProvider;
    private IApplicationStartManager _applicationStartService;
    private IOutputMessageManager _outputMessageManager;
    private IStatusBarNotifier _statusBarNotifier;
    private IMessageService _messageService;
    private IBrivoViaLogger _logger;

    #endregion

    #region Public properties
    /// <summary>
    /// Forwards to the command's state, so it is valid only after RegisterCommands has run, which
    /// the constructor guarantees.
    /// </summary>
    public bool IsExecuting => StopApplicationsCommand.IsExecuting;

    private IAsyncCommand<CompletionState> StopApplicationsCommand { get; set; }
    #endregion

    /// <summary>
    /// Order matters: _logger is set inside ResolveDependencies, so the LogDebug call cannot move
    /// above it, and RegisterCommands must run before IsExecuting is read.
    /// </summary>
    [ImportingConstructor]
    public AppMonitoringStop(IDependency dependency)
    {
      _Consoeldependency = dependency;
      _dependency = dependency;
      _eventAggregator = _dependency.Resolve<IEventAggregator>();

      ResolveDependencies();
      _logger.LogDebug("Service dependencies successfully resolved.");

      RegisterCommands();
      _logger.LogDebug("Finished registering Stop Commands.");
    }

    #region Private methods

    private void ResolveDependencies()
    {
      _logger = _dependency.Resolve<IBrivoViaLogger>();
      _projectManagerService = _dependency.Resolve<IProjectManagerService>();
      _modelProvider = _dependency.Resolve<IModelProvider>();
      _applicationStartService = _dependency.Resolve<IApplicationStartManager>();
      _dependency.Resolve<IComponentResolver>();
      _dependency.Resolve<IModelProvider>();
      _outputMessageManager = _dependency.Resolve<IOutputMessageManager>();
      _statusBarNotifier = _dependency.Resolve<IStatusBarNotifier>();
      _messageService = _dependency.Resolve<IMessageService>();
    }

    private void RegisterCommands()
    {
      // Wires the body, the can-execute check, the completion handler and the error handler; the
      // body registers CancelCommand and both the completion and error handlers unregister it.
      StopApplicationsCommand = AsyncCommand.Create<CompletionState>(OnStopApplicationsCommand,
        StopApplicationsCanExecute, OnStopApplicationsComplete, OnStopApplicationsError);
      Commands.MonitoringStop.RegisterCommand(StopApplicationsCommand);
    }

    /// <summary>
    /// Runs when the command body throws: it unregisters the cancel command, sets the status bar to
    /// Ready at progress 0 and shows the exception message formatted into stop_abort_message.
    /// </summary>
    private void OnStopApplicationsError(Exception excp)
    {
      _logger.LogError("Failed to execute Stop Command.", excp);
      Commands.CancelOperation.UnregisterCommand(StopApplicationsCommand.CancelCommand);
      _logger.LogError("Unregistered Stop Cancel Command.");
      PostStatusBarMessage(StatusBarStatus.Ready, ForteCleanMessages.Default.stop_aborted, 0);

      var message = string.Format(ForteCleanMessages.Default.stop_abort_message, excp.Message);

      _messageService.ShowError(message);
    }

    /// <summary>
    /// Maps the result to a status bar text; a value outside the three cases posts nothing. The
    /// body itself only ever returns Success.
    /// </summary>
    private void OnStopApplicationsComplete(CompletionState result)
    {
      _logger.LogDebug($"Finished executing Stop Command with result <{result}>...");
      Commands.CancelOperation.UnregisterCommand(StopApplicationsCommand.CancelCommand);
      _logger.LogDebug("Unregistered Stop Cancel Command.");
      switch (result)
      {
        case CompletionState.Success:
          PostStatusBarMessage(StatusBarStatus.Ready, ForteCleanMessages.Default.stop_complete, 0);
          break;
        case CompletionState.Failed:
          PostStatusBarMessage(StatusBarStatus.Ready, ForteCleanMessages.Default.stop_error_complete, 0);
          break;
        case CompletionState.Cancelled:
          PostStatusBarMessage(StatusBarStatus.Ready, ForteCleanMessages.Default.stop_terminated, 0);
          break;
      }
    }

    public async Task<CompletionState> OnStopApplicationsCommand(CancellationToken cToken)
    {
      var consoleWindow = this._dependency.Resolve<IConsoleWindow>();
      // Set before any other step, so the console window sees the stop even if a later step
      // throws.
      consoleWindow.IsMonitoringModeStopped = true;
      PostStatusBarMessage(StatusBarStatus.Busy, $"Stop monitoring app process is ready.");
      _logger.LogDebug("Executing Stop Command...");
      // Registered here and not in RegisterCommands, so the shared CancelOperation command reaches
      // this run only while it executes.
      Commands.CancelOperation.RegisterCommand(StopApplicationsCommand.CancelCommand);
      _logger.LogDebug("Registered Stop Cancel Command.");
      // PostOutputMessage tags every message with OutputWindowSourceType.Stop, matching the source
      // published here.
      _eventAggregator.GetEvent<OutputWindowSourceChangedEvent>().Publish(OutputWindowSourceType.Stop);
      _logger.LogDebug($"Published OutputWindowSourceChanged.");
      // The fixed values 10, 20 and 30 mark setup steps; HandleStopMonitoringMode later posts
      // per-app percentages.
      PostStatusBarMessage(StatusBarStatus.Busy, "", 10);
      List<StartedAppBlocks> startedBlocks = this._applicationStartService.StartedAppBlocks;
      _logger.LogDebug(
        $"Got startedBlocks <{startedBlocks.Select(block => block.Name).ToString<string>()}");

      _Consoeldependency.Resolve<IAppKiller>().CanConsoleWindowExecute = false;

      string projectName = this._projectManagerService.GetProjectName();

      PostStatusBarMessage(StatusBarStatus.Busy, $"Stop monitoirng mode of {projectName}", 20);

      RunEnvironment elem = _modelProvider.GetActiveRunEnvironment();

      PostStatusBarMessage(StatusBarStatus.Busy, "", 30);

      PostOutputMessage(
        string.Format(ForteCleanMessages.Default.clean_level1_info, 
        projectName,
        elem.Name),
        OutputWindowMessageType.Info);

      // An empty list only adds an info message; execution still goes on to the device pass and to
      // StopMonitoringMode.
      List<StartedAppBlocks> list = startedBlocks.Where(app => app.Running).ToList();

      if (!list.Any())
      {
        PostOutputMessage(ForteCleanMessages.Default.stop_no_running_app, OutputWindowMessageType.Info);
      }

      // Cancellation is checked once per running application; UserInterface targets only get a
      // not-supported message and are still disconnected later with the rest of their device.
      foreach (StartedAppBlocks blockApp in startedBlocks.Where(app => app.Running)
        .ToList())
      {
        cToken.ThrowIfCancellationRequested();

        AppTarget runtimeType = blockApp.RuntimeDetail.RuntimeType;
        switch (runtimeType)
        {
          case AppTarget.UserInterface:

            string message = string.Format(ForteCleanMessages.Default.stop_not_supported, blockApp.Name);

            PostOutputMessage(message, OutputWindowMessageType.Info);

            break;
        }
      }

      PostStatusBarMessage(StatusBarStatus.Busy, "", 30);
      _logger.LogDebug("Waiting for KillLaunchedApps to Complete...");

      // Devices are processed from the model's run environment, not from startedBlocks, so apps
      // that are not running are also disconnected.
      await TryToStopMonitoirngRuntimes(cToken);

      _logger.LogDebug("Finished executing Kill DeployedApps Command.");

      StopMonitoringMode();

      return CompletionState.Success;
    }

    /// <summary>
    /// False while an application start or stop is executing, or when no started block is Running.
    /// </summary>
    private bool StopApplicationsCanExecute()
    {
      return !_dependency.Resolve<IApplicationStartManager>().IsExecuting &&
             !_dependency.Resolve<IApplicationStopper>().IsExecuting &&
             _applicationStartService.StartedAppBlocks.Where(app => app.Running).ToList().Any();
    }

    /// <summary>
    /// Returns true unconditionally after publishing.
    /// </summary>
    public bool StopMonitoringMode()
    {
      _eventAggregator.GetEvent<MonitoringStateChangedEvent>().Publish(MonitoringState.Off);
      return true;
    }

    /// <summary>
    /// Strips CR and LF so each message stays on one line, for example "a\r\nb" becomes "ab".
    /// </summary>
    private void PostOutputMessage(string message, OutputWindowMessageType type)
    {
      message = message.Replace("\n", "");
      message = message.Replace("\r", "");
      _outputMessageManager.PostOutputMessage(message,
        type: type,
        sourceType: OutputWindowSourceType.Stop);
    }

    /// <summary>
    /// Resolves the model provider again and runs HandleStopInDevice for each device through
    /// AsyncContinueOnErrorForEach.
    /// </summary>
    public async Task<bool> TryToStopMonitoirngRuntimes(CancellationToken cToken)
    {
      return await (_dependency.Resolve<IModelProvider>().GetActiveRunEnvironment()
        ?.BrivoViaDevice).AsyncContinueOnErrorForEach(async device =>
        {
          return await HandleStopInDevice(device, cToken);
        });
    }

    private async Task<bool> HandleStopInDevice(BrivoViaDevice device, CancellationToken cToken)
    {
      _logger.LogDebug($"Killing runtimes in device <{device.Name}>...");

      // A device with no apps counts as success and only gets an info message.
      if (device.Apps.Count == 0)
      {
        _logger.LogDebug($"Found no apps in device <{device.Name}>");

        PostOutputMessage("No app is found ", OutputWindowMessageType.Info);

        return true;
      }

      // Starts at 1 so the progress shown for each app is the share already done: with 4 apps, 25,
      // 50, 75, 100.
      int runtimeCount = 1;
      // Runs the app loop on a task; cToken only stops the task if cancellation comes before it
      // starts, because the loop never checks it.
      return await Task.Factory.StartNew(() =>
      {
        return device.Apps.ReturnOnErrorForEach(x => HandleStopMonitoringMode(device, x, ref runtimeCount));
      }, cToken).ConfigureAwait(false);
    }

    private bool HandleStopMonitoringMode(BrivoViaDevice device, App app, ref int runtimeCount)
    {
      // Integer division truncates: with 3 apps the values are 33, 66 and 100.
      _statusBarNotifier.PostMessage(runtimeCount * 100 / device.Apps.Count, StatusBarStatus.Busy,
        $"Stop {app.Name} monitoring mode");
      var runtimeDetail = new RuntimeDetail
      {
        Platform =
          (BrivoViaDevicePlatform)Enum.Parse(typeof(BrivoViaDevicePlatform), device.Platform),
        Ip = device.IP,
        Port = Convert.ToInt32(app.ManagementPort),
        RuntimeName = app.Name,
        DeviceName = device.Name,
        RuntimeType = app.GetAppTarget()
      };
      OnStopMonitoringApps(runtimeDetail);
      runtimeCount++;
      return true;
    }

    /// <summary>
    /// Matches started blocks to the runtime by Ip and Port. It marks them not running and
    /// publishes them before the disconnect, then repeats the match on the copy taken first and
    /// publishes again. Each event is published even when nothing matches.
    /// </summary>
    public void OnStopMonitoringApps(RuntimeDetail runtimeDetail)
    {
      List<StartedAppBlocks> startedAppBlocks =
        _dependency.Resolve<IApplicationStartManager>().StartedAppBlocks;
      // Snapshot taken before Disconnect, so changes Disconnect makes to the manager's list do not
      // affect the second pass.
      var list = new List<StartedAppBlocks>(startedAppBlocks);
      List<StartedAppBlocks> list2 = startedAppBlocks.Where(startedApp =>
          startedApp.RuntimeDetail.Ip == runtimeDetail.Ip && startedApp.RuntimeDetail.Port == runtimeDetail.Port)
        .ToList();

      foreach (StartedAppBlocks startedAppBlocks2 in list2)
      {
        startedAppBlocks2.Running = false;
      }

      _eventAggregator.GetEvent<AppBlockStatusChangedEvent>().Publish(list2);

      // The starter is looked up by the instance name derived from runtimeDetail; if Resolve
      // returns null, no disconnect happens.
      _dependency.Resolve<IMelrevioAppStarter>(_dependency.GetInstanceName(runtimeDetail))?.Disconnect(runtimeDetail);

      List<StartedAppBlocks> list3 = list.Where(startedApp =>
          startedApp.RuntimeDetail.Ip == runtimeDetail.Ip && startedApp.RuntimeDetail.Port == runtimeDetail.Port)
        .ToList();

      foreach (StartedAppBlocks startedAppBlocks3 in list3)
      {
        startedAppBlocks3.Running = false;
      }

      _eventAggregator.GetEvent<AppBlockStatusChangedEvent>().Publish(list3);
    }

    /// <summary>
    /// Progress defaults to 0 when the caller omits it.
    /// </summary>
    private void PostStatusBarMessage(StatusBarStatus status, string message, int progressValue = 0)
    {
      _statusBarNotifier.PostMessage(progressValue, status, message: message);
    }
    #endregion
  }
}
