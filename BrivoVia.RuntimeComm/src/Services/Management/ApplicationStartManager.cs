/*
 * Runs the project's Start command: it checks whether starting is allowed, saves all documents,
 * and runs a launch first if none exists. It then groups the blocks of every enabled app on each
 * active device by the runtime they target, and hands each group to a starter chosen by runtime
 * type. The result of that per-runtime loop decides between Success and Failed, and a cancellation
 * anywhere in the sequence becomes Cancelled. StartedAppBlocks is shared state: it is emptied and
 * published at each start, and any Running entry in it blocks a new start.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using BrivoVia.Editors.Infrastructure.Models.DeviceDefinition;
using BrivoVia.Infrastructure.Commands;
using BrivoVia.Infrastructure.Common;
using BrivoVia.Infrastructure.Events.Management;
using BrivoVia.Infrastructure.Events.Monitoring;
using BrivoVia.Infrastructure.Exceptions;
using BrivoVia.Infrastructure.Extensions;
using BrivoVia.Infrastructure.Interfaces;
using BrivoVia.Infrastructure.Interfaces.Build;
using BrivoVia.Infrastructure.Interfaces.Comm.Deployment;
using BrivoVia.Infrastructure.Interfaces.Comm.Management;
using BrivoVia.Infrastructure.Interfaces.Comm.Monitoring;
using BrivoVia.Infrastructure.Types.Output;
using BrivoVia.Infrastructure.Types.Runtime;
using BrivoVia.Infrastructure.Utilities;
using BrivoVia.ProjectCommands;
using BrivoVia.RuntimeComm.Messages.ForteMessages;
using NorvaRio.Interfaces;
using Prism.Commands;
using Prism.Events;

namespace BrivoVia.RuntimeComm.Services.Management
{
    /// <summary>
    ///     Service responsible for issuing the start command
    /// </summary>
    [Export(typeof(IApplicationStartManager))]
    [SuppressMessage("ReSharper", "ParameterOnlyUsedForPreconditionCheck.Local")]
    public class ApplicationStartManager : ProjectServiceBase, IApplicationStartManager
    {
        private readonly IDependency _dependency;
        private readonly IModelProvider _modelProvider;
        private readonly IProjectManagerService _projectManagerService;
        private readonly IEventAggregator _eventAggregator;
        private readonly IOutputMessageManager _outputMessageManager;

        private readonly IDocumentManager _documentManager;

        public override string ServiceName => "Start";

        /// <summary>
        /// The base class binds this composite Start command to OnCommand, and CancelProjectCommand
        /// to cancellation.
        /// </summary>
        protected override AsyncCompositeCommand<CompletionState> ProjectCommand => ProjectCommands.Commands.Commands.Start;

        protected override CompositeCommand CancelProjectCommand => ProjectCommands.Commands.Commands.CancelOperation;

        protected override IStatusBarNotifier StatusBarNotifier { get; }

        protected override IMessageService MessageService { get; }

        protected sealed override IBrivoViaLogger Logger { get; }
        protected override IAsyncCommand<CompletionState> AsyncCommand { get; set; }
        /// <summary>
        /// The getter-only list is created once and only emptied in place, so anyone holding the
        /// published reference sees the same instance.
        /// </summary>
        public List<StartedAppBlocks> StartedAppBlocks { get; }
        public bool IsExecuting => AsyncCommand.IsExecuting;

        [ImportingConstructor]
        public ApplicationStartManager(IDependency dependency)
        {
            _dependency = dependency;
            // The logger is resolved first so that the debug messages at the end of the
            // constructor can be written.
            Logger = _dependency.Resolve<IBrivoViaLogger>();
            MessageService = _dependency.Resolve<IMessageService>();
            _eventAggregator = _dependency.Resolve<IEventAggregator>();
            _modelProvider = _dependency.Resolve<IModelProvider>();
            StatusBarNotifier = _dependency.Resolve<IStatusBarNotifier>();
            _outputMessageManager = _dependency.Resolve<IOutputMessageManager>();
            _projectManagerService = _dependency.Resolve<IProjectManagerService>();
            _documentManager = _dependency.Resolve<IDocumentManager>();
            Logger.LogDebug("Service dependencies successfully resolved.");
            StartedAppBlocks = new List<StartedAppBlocks>();
            RegisterCommands();
            Logger.LogDebug("Finished registering Start Commands");
        }

        protected override bool CommandCanExecute()
        {
            // Each collaborator is resolved on every call rather than cached, so each check reads
            // the current state of the other services.
            var activeRunEnvPresent = Infrastructure.Extensions
                .ModelProviderExtensions
                .IsActiveRunEnvPresent(_modelProvider);
            var buildIsInProgress = _dependency.Resolve<IAppBuilder>().BuildIsExecuting;
            var cleanIsInProgress = _dependency.Resolve<IAppCleaner>().CleanIsExecuting;
            var stopIsInProgress = _dependency.Resolve<IApplicationStopper>().IsExecuting;
            // True when any recorded block still reports Running.
            var startIsInProgress = StartedAppBlocks
                .Where(app => app.Running)
                .ToList()
                .Any();
            var launchIsInProgress = _dependency.Resolve<IAppLauncher>().LaunchIsExecuting;
            var uninstallIsInProgress = _dependency.Resolve<IAppKiller>().IsExecuting;

            // Start is allowed only with an active run environment and no build, clean, stop,
            // launch, IAppKiller operation or running start. For example, a build in progress
            // alone makes this false.
            return activeRunEnvPresent
                   && !buildIsInProgress
                   && !cleanIsInProgress
                   && !(stopIsInProgress || startIsInProgress || launchIsInProgress || uninstallIsInProgress);
        }

        public override async Task<CompletionState> OnCommand(CancellationToken cToken)
        {
            try
            {
                _dependency.Resolve<IConsoleWindow>().IsMonitoringMode = false;
                _dependency.Resolve<IConsoleWindow>().IsMonitoringModeStopped = false;
                // Documents are saved before launch validation and before the device model is read
                // for mapping.
                _documentManager.SaveAllDocuments();

                // An OperationCanceledException from a cancelled launch is caught below and
                // becomes Cancelled. A StartException is not caught here and reaches the caller.
                await ValidateLaunch();

                Logger.LogDebug("Validated launch.");

                // The output source is switched before any message is posted, so start messages go
                // to the Start view.
                _outputMessageManager.ChangeOutputWindowSource(OutputWindowSourceType.Start);

                var activeRunEnvironment = _modelProvider.GetActiveRunEnvironment();
                PostStartOutputMessage(
                    string.Format(ForteDownloadMessages.Default.download_level1_info,
                        _projectManagerService.GetProjectName(), activeRunEnvironment.Name),
                    OutputWindowMessageType.Info);

                // The list is emptied in place and the empty list is published, so subscribers see
                // that no blocks are started yet.
                StartedAppBlocks.RemoveAll(application => true);
                _eventAggregator.GetEvent<AppBlockStatusChangedEvent>().Publish(StartedAppBlocks);

                var runtimeApplicationsMap = new Dictionary<RuntimeDetail, List<Block>>();
                // Each device is folded into the map in turn; ConstructRuntimeApplicationMap
                // returns the map that the next device receives.
                runtimeApplicationsMap = activeRunEnvironment
                    .BrivoViaDevice
                    .Aggregate(runtimeApplicationsMap,
                        (x, y) => ConstructRuntimeApplicationMap(y, x));

                // Each runtime's blocks go to StartAllApplications. The combined boolean selects
                // Success or Failed below.
                var wiringStarted = runtimeApplicationsMap.Keys.ContinueOnErrorForEach(
                    runtime => StartAllApplications(
                        runtimeApplicationsMap.GetValue(runtime),
                        runtime, cToken));

                // Monitoring is published as off once starting ends, whether it succeeded or
                // failed.
                _eventAggregator.GetEvent<MonitoringStateChangedEvent>().Publish(MonitoringState.Off);
                return wiringStarted
                    ? CompletionState.Success
                    : CompletionState.Failed;
            }
            catch (OperationCanceledException)
            {
                // Covers cancellation raised anywhere in the try block, including ValidateLaunch.
                // No error message is posted.
                return CompletionState.Cancelled;
            }
        }

        /// <summary>
        /// If no launch exists, the launch command runs first. A cancelled launch cancels the start
        /// without an error. If the launch that ran here still does not exist afterwards, a
        /// StartException aborts the start.
        /// </summary>
        private async Task ValidateLaunch()
        {
            Logger.LogDebug("Checking to see if Launch is required...");

            // The flag is read once before the launch runs, so the two checks below apply only
            // when this method ran the launch itself.
            var launchRequired = !_dependency.Resolve<IAppLauncher>().LaunchExists;
            if (launchRequired)
            {
                await ProjectCommands.Commands.Commands.LaunchApps.ExecuteAsync(null);
            }

            if (launchRequired && _dependency.Resolve<IAppLauncher>().LaunchCancel)
            {
                throw new OperationCanceledException();
            }

            if (launchRequired && !_dependency.Resolve<IAppLauncher>().LaunchExists)
            {
                throw new StartException(Messages.Start.OutputWindow.Errors.launch_failed);
            }
        }

        /// <summary>
        ///     Gets a map <see cref="RuntimeDetail" /> to the applications associated with the respective runtime
        /// </summary>
        /// <param name="device">Forte Device</param>
        /// <param name="runtimeAppsDictionary">Map collected so far</param>
        private Dictionary<RuntimeDetail, List<Block>> ConstructRuntimeApplicationMap(BrivoViaDevice device,
            Dictionary<RuntimeDetail, List<Block>> runtimeAppsDictionary)
        {
            // Only the exact string "False" skips a device. Any other value, such as "false" or
            // null, is treated as active.
            if (device.Active == "False")
            {
                return runtimeAppsDictionary;
            }

            var apps = device.Apps;

            Logger.LogDebug("Creating application blocks to runtime map...");
            // Apps for which ParseAppEnabled is false add nothing to the map.
            apps
                .Where(app => app.ParseAppEnabled())
                .ForEach(app =>
                {
                    var appRuntime = _dependency.Resolve<IRuntimeModelProvider>().ConstructRuntimeDetail(app, device);
                    Logger.LogDebug(
                        $"Runtime for app <{app.Name}> device" +
                        $"<{device.Name}> is <{appRuntime}>");

                    // A null result means the runtime has no entry yet.
                    var blocksForRuntime = runtimeAppsDictionary.GetValue(appRuntime);

                    if (blocksForRuntime == null)
                    {
                        // ToList copies the app's blocks, so a later AddRange for the same runtime
                        // does not change app.Blocks.
                        blocksForRuntime = app.Blocks.ToList();
                        runtimeAppsDictionary.Add(appRuntime, blocksForRuntime);
                    }
                    else
                    {
                        // The list has already been extended in place; removing and re-adding the
                        // key stores that same list again. For example, apps A with 2 blocks and B
                        // with 3 blocks on equal runtimes give one entry of 5 blocks, A's first.
                        // Apps share an entry only when their RuntimeDetail keys compare equal.
                        runtimeAppsDictionary.Remove(appRuntime);
                        blocksForRuntime.AddRange(app.Blocks);
                        runtimeAppsDictionary.Add(appRuntime, blocksForRuntime);
                    }
                });

            // A new dictionary is returned, but its lists are the same instances as in the input
            // map.
            return new Dictionary<RuntimeDetail, List<Block>>(runtimeAppsDictionary);
        }

        /// <summary>
        ///     Starts the application blocks on the given runtime
        /// </summary>
        /// <param name="blocks">Application Blocks</param>
        /// <param name="runtimeDetail">Runtime to start the blocks on</param>
        /// <param name="cToken">Cancellation Token</param>
        private bool StartAllApplications(List<Block> blocks, RuntimeDetail runtimeDetail,
            CancellationToken cToken)
        {
            switch (runtimeDetail.RuntimeType)
            {
                case AppTarget.BrivoVia:
                {
                    // Registration runs on the default starter instance. The start itself runs on
                    // the instance named for this runtime, so the two resolutions can return
                    // different objects.
                    _dependency.Resolve<IMelrevioAppStarter>().VerifyAndRegisterCommHandler(runtimeDetail);

                    return _dependency.Resolve<IMelrevioAppStarter>(_dependency.GetInstanceName(runtimeDetail))
                        .StartApplications(blocks, runtimeDetail,
                            cToken);
                }
                case AppTarget.UserInterface:
                {
                    // UserInterface runtimes download and then start the blocks in one call, with
                    // no registration step.
                    return _dependency.Resolve<IFbrtApplicationStarter>()
                        .DownloadAndStartApplications(blocks, runtimeDetail, cToken);
                }
                // Only BrivoVia and UserInterface runtimes are handled. Any other RuntimeType throws,
                // and that runtime is reported as failed.
                default:
                {
                    throw new ArgumentOutOfRangeException();
                }
            }
        }

        public void PostStartOutputMessage(string message, OutputWindowMessageType type)
        {
            // Every message goes out tagged with the Start source, so it lands in the view
            // selected by OnCommand.
            _outputMessageManager.PostOutputMessage(message, type, OutputWindowSourceType.Start);
        }

        protected override void PostErrorOutputMessage(Exception excp)
        {
            // GetMessages turns the exception into a single message string, which is posted as an
            // Error under the Start source.
            var message = excp.GetMessages();
            _outputMessageManager.PostOutputMessage(message, null, 0, OutputWindowMessageType.Error,
                OutputWindowSourceType.Start);
        }
    }
}
