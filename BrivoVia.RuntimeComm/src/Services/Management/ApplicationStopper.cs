/*
 * Runs the Stop Applications command by building an async command from four handlers and
 * registering it with the shared StopApplications command. When executed, it switches the console
 * out of monitoring mode and routes output to the Stop source. It warns about running
 * UserInterface blocks, then awaits the shared KillLaunchedApps command, which does the actual
 * stopping, and publishes MonitoringState.Off. The run's own cancel command is registered with
 * CancelOperation while it runs and unregistered in the complete and error handlers. Both of those
 * handlers post a final status bar message.
 */
using System;
using System.ComponentModel.Composition;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using BrivoVia.Editors.Infrastructure.Models.DeviceDefinition;
using BrivoVia.Infrastructure.Commands;
using BrivoVia.Infrastructure.Common;
using BrivoVia.Infrastructure.Events.Monitoring;
using BrivoVia.Infrastructure.Events.Output;
using BrivoVia.Infrastructure.Extensions;
using BrivoVia.Infrastructure.Interfaces;
using BrivoVia.Infrastructure.Interfaces.Build;
using BrivoVia.Infrastructure.Interfaces.Comm.Deployment;
using BrivoVia.Infrastructure.Interfaces.Comm.Management;
using BrivoVia.Infrastructure.Interfaces.Comm.Monitoring;
using BrivoVia.Infrastructure.Types.Output;
using BrivoVia.ProjectCommands.Commands;
using BrivoVia.RuntimeComm.Messages.ForteMessages;
using Prism.Events;

namespace BrivoVia.RuntimeComm.Services.Management
{
    /// <summary>
    /// Provides the API for stopping applications.
    /// </summary>
    [Export(typeof(IApplicationStopper))]
    internal class ApplicationStopper : IApplicationStopper
    {
        #region Fields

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

        #region Properties

        /// <summary>
        /// Assigned once in RegisterCommands during construction; IsExecuting reads it directly, so
        /// it is set before any caller can reach the instance.
        /// </summary>
        private IAsyncCommand<CompletionState> StopApplicationsCommand { get; set; }
        public bool IsExecuting => StopApplicationsCommand.IsExecuting;
        #endregion

        #region Constructor

        [ImportingConstructor]
        public ApplicationStopper(IDependency dependency)
        {
            _dependency = dependency;
            // _logger is only assigned inside ResolveDependencies, so that call must come before
            // any logging here.
            _eventAggregator = _dependency.Resolve<IEventAggregator>();
            ResolveDependencies();
            _logger.LogDebug("Service dependencies successfully resolved.");
            RegisterCommands();
            _logger.LogDebug("Finished registering Stop Commands.");
        }
        #endregion

        #region Dependency Resolution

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

        #endregion

        #region Private Methods
        private void RegisterCommands()
        {
            // The four arguments are, in order, the work to run, the enable check, the handler for
            // a finished result and the handler for a thrown exception.
            StopApplicationsCommand = AsyncCommand.Create<CompletionState>(
                OnStopApplicationsCommand,
                StopApplicationsCanExecute,
                OnStopApplicationsComplete,
                OnStopApplicationsError);
            Commands.StopApplications.RegisterCommand(StopApplicationsCommand);
        }

        private void OnStopApplicationsError(Exception excp)
        {
            _logger.LogError("Failed to execute Stop Command.", excp);

            // Releases the cancel command registered during execution, so a later CancelOperation
            // no longer targets this run.
            Commands.CancelOperation.UnregisterCommand(StopApplicationsCommand.CancelCommand);
            _logger.LogError("Unregistered Stop Cancel Command.");

            // Progress 0 with Ready status resets the status bar after the abort.
            PostStatusBarMessage(StatusBarStatus.Ready, ForteCleanMessages.Default.stop_aborted, 0);
            // The exception text fills the placeholder in the abort message shown to the user.
            var message = string.Format(ForteCleanMessages.Default.stop_abort_message, excp.Message);
            _messageService.ShowError(message);
        }

        private void OnStopApplicationsComplete(CompletionState result)
        {
            _logger.LogDebug($"Finished executing Stop Command with result <{result}>...");

            // Unregisters on every result, including the ones for which the switch below posts
            // nothing.
            Commands.CancelOperation.UnregisterCommand(StopApplicationsCommand.CancelCommand);
            _logger.LogDebug("Unregistered Stop Cancel Command.");

            // Any result other than Success, Failed or Cancelled leaves the status bar
            // unchanged.
            switch (result)
            {
                default:
                    return;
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


        /// <summary>
        /// Returns Cancelled when an OperationCanceledException escapes any step in the try,
        /// whether from the token checks or from the awaited kill; otherwise it returns Success. It
        /// never returns Failed itself, and other exceptions propagate to the caller.
        /// </summary>
        public async Task<CompletionState> OnStopApplicationsCommand(CancellationToken cToken)
        {
            try
            {/*clean up monitoring */
                // Resolved on every run; both flags are set before anything else, so monitoring is
                // turned off even if a later step is cancelled.
                var consoleMonitor = _dependency.Resolve<IConsoleWindow>();
                consoleMonitor.IsMonitoringMode = false;
                consoleMonitor.IsMonitoringModeStopped = true;

                _logger.LogDebug("Executing Stop Command...");

                // Lets the global CancelOperation command cancel this run through the token passed
                // in as cToken.
                Commands.CancelOperation.RegisterCommand(StopApplicationsCommand.CancelCommand);
                _logger.LogDebug("Registered Stop Cancel Command.");

                // Output posted later by PostOutputMessage also uses the Stop source, so the
                // output window shows this run's messages.
                _eventAggregator.GetEvent<OutputWindowSourceChangedEvent>().Publish(OutputWindowSourceType.Stop);
                _logger.LogDebug("Published OutputWindowSourceChanged.");

                var startedBlocks = _applicationStartService.StartedAppBlocks;

                _logger.LogDebug($"Got startedBlocks <{IEnumerableExtensions.ToString(startedBlocks.Select(block => block.Name))}");

                var appName = _projectManagerService.GetProjectName();
                var envName = _modelProvider.GetActiveRunEnvironment();

                PostOutputMessage(
                    string.Format(ForteCleanMessages.Default.clean_level1_info, appName,
                        envName.Name),
                    OutputWindowMessageType.Warn);

                // Only a warning: execution continues and KillLaunchedApps is still awaited when
                // nothing is running.
                if (startedBlocks.ToList().Where(app => app.Running).ToList().Any() == false)
                {
                    PostOutputMessage(
                        ForteCleanMessages.Default.stop_no_running_app,
                        OutputWindowMessageType.Warn);
                }


                // ToList takes a snapshot of the running blocks, so the loop is not affected if a
                // block's Running flag changes while it iterates.
                foreach (var block in startedBlocks.ToList().Where(app => app.Running).ToList())
                {
                    // Checked once per running block; with no running blocks, the first
                    // cancellation check is the one after the kill.
                    cToken.ThrowIfCancellationRequested();

                    // Only UserInterface targets get a "not supported" warning here.
                    // Other runtime types pass silently, and none are stopped inside this loop.
                    switch (block.RuntimeDetail.RuntimeType)
                    {
                        case AppTarget.UserInterface:
                        {
                            var message =
                                string.Format(ForteCleanMessages.Default.stop_not_supported,
                                    block.Name);
                            PostOutputMessage(message, OutputWindowMessageType.Warn);
                            break;
                        }
                    }
                }

                _logger.LogDebug($"Waiting for KillLaunchedApps to Complete...");

                // Passes null as the parameter and waits for the kill to finish before the run can
                // complete.
                await Commands.KillLaunchedApps.ExecuteAsync(null);

                _logger.LogDebug($"Finished executing Kill DeployedApps Command.");

                // A cancel requested during the kill still yields Cancelled even though the kill
                // already finished. In that case MonitoringState.Off is not published.
                cToken.ThrowIfCancellationRequested();

                // Reached only after the kill completes without a pending cancel.
                _eventAggregator.GetEvent<MonitoringStateChangedEvent>().Publish(MonitoringState.Off);
            }
            catch (OperationCanceledException)
            {
                return CompletionState.Cancelled;
            }
            return CompletionState.Success;
        }

        /// <summary>
        /// Enabled only when at least one started block is running and none of the builder,
        /// cleaner, start manager, launcher or killer is executing. Each service is resolved again
        /// on every evaluation.
        /// </summary>
        private bool StopApplicationsCanExecute()
        {
            return _applicationStartService.StartedAppBlocks.ToList().Where(app => app.Running).ToList().Any() &&
                   _dependency.Resolve<IAppBuilder>().BuildIsExecuting == false &&
                   _dependency.Resolve<IAppCleaner>().CleanIsExecuting == false &&
                   _dependency.Resolve<IApplicationStartManager>().IsExecuting == false &&
                   _dependency.Resolve<IAppLauncher>().LaunchIsExecuting == false &&
                   _dependency.Resolve<IAppKiller>().IsExecuting == false;
        }

        private void PostOutputMessage(string message, OutputWindowMessageType type)
        {


            // Removing both line-break characters keeps each message on one line; for example,
            // "a\r\nb" becomes "ab".
            message = message.Replace("\n", "");
            message = message.Replace("\r", "");
            // Every message from this class is tagged with the Stop source; the null and 0
            // arguments are passed unchanged on each call.
            _outputMessageManager.PostOutputMessage(message, null, 0, type, OutputWindowSourceType.Stop);
        }
      
        private void PostStatusBarMessage(StatusBarStatus status, string message, int progressValue)
        {
            // Reorders the arguments to match PostMessage, which takes the progress value first.
            _statusBarNotifier.PostMessage(progressValue, status, message);
        }


        #endregion
    }
}
