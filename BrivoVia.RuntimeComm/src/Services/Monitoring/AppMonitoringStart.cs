/*
 * Implements the start-monitoring command for the active run environment. The constructor resolves
 * its services from IDependency, wraps OnStartMonitoringCommand in an async command registered on
 * Commands.MonitoringStart, and subscribes to the monitoring cancel event. A run saves all
 * documents and puts the console into monitoring mode. It then awaits the launch command, groups
 * the enabled blocks of active devices by runtime, starts each group through a starter chosen by
 * runtime type, and publishes MonitoringState.On. The combined start result is kept as IsExecuting
 * until a cancel event clears it, and the completion and error handlers report the outcome on the
 * status bar.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Diagnostics.Contracts;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using BrivoVia.Editors.Infrastructure.Models.DeviceDefinition;
using BrivoVia.Infrastructure.Commands;
using BrivoVia.Infrastructure.Common;
using BrivoVia.Infrastructure.Events;
using BrivoVia.Infrastructure.Events.Management;
using BrivoVia.Infrastructure.Events.Monitoring;
using BrivoVia.Infrastructure.Extensions;
using BrivoVia.Infrastructure.Interfaces;
using BrivoVia.Infrastructure.Interfaces.Build;
using BrivoVia.Infrastructure.Interfaces.Comm.Communication;
using BrivoVia.Infrastructure.Interfaces.Comm.Deployment;
using BrivoVia.Infrastructure.Interfaces.Comm.Management;
using BrivoVia.Infrastructure.Interfaces.Comm.Monitoring;
using BrivoVia.Infrastructure.Types.Output;
using BrivoVia.Infrastructure.Types.Runtime;
using BrivoVia.Infrastructure.Utilities;
using BrivoVia.ProjectCommands.Commands;
using NorvaRio.Interfaces;
using BrivoVia.RuntimeComm.Messages.ForteMessages;
using Prism.Events;
using Extensions = BrivoVia.Infrastructure.Commands.Extensions;
using Process = System.Diagnostics.Process;

namespace BrivoVia.RuntimeComm.Services.Monitoring
{
    [Export(typeof (IAppMonitoringStart))]
    public class AppMonitoringStart : IAppMonitoringStart
    {
        #region Data members

        /// <summary>
        /// Holds the boolean returned by the last run's per-runtime start; it is set in
        /// OnStartMonitoringCommand, cleared by OnCancelExecution, and backs IsExecuting.
        /// </summary>
        private bool checkisexecute = false;
        private IDependency _Consoeldependency;

        private readonly IDependency _dependency;
        
        private readonly IModelProvider _modelProvider;
        private readonly IProjectManagerService _projectManagerService;
        private readonly IEventAggregator _eventAggregator;
        private readonly IOutputMessageManager _outputMessageManager;
        private readonly IDocumentManager _documentManager;
        
        private IApplicationStartManager _applicationStartService;
        
        #endregion Data members

        #region Data members

        private IStatusBarNotifier StatusBarNotifier { get; }
        private IMessageService MessageService { get; }
        private IBrivoViaLogger Logger { get; }
        /// <summary>
        /// This list is cleared and published as empty at the start of each run;
        /// StartMonitoringCanExecute checks the start manager's list, not this one.
        /// </summary>
        public List<StartedAppBlocks> StartedAppBlocks { get;  }
        private IAsyncCommand<CompletionState> StartMonitoringCommand { get; set; }

       

        #endregion Data members

        #region Constructor

        [ImportingConstructor]
        public AppMonitoringStart(IDependency dependency)
        {
            _Consoeldependency = dependency;
            _dependency = dependency;

            // These services are resolved once and reused, while the services needed only for the
            // availability check and for starting runtimes are resolved again on each call.
            Logger = _dependency.Resolve<IBrivoViaLogger>();            
            MessageService = dependency.Resolve<IMessageService>();
            _eventAggregator = dependency.Resolve<IEventAggregator>();
            _modelProvider=_dependency.Resolve<IModelProvider>();
            StatusBarNotifier = dependency.Resolve<IStatusBarNotifier>();
            _outputMessageManager = dependency.Resolve<IOutputMessageManager>();
            _projectManagerService = _dependency.Resolve<IProjectManagerService>();
            _documentManager = _dependency.Resolve<IDocumentManager>();
            _applicationStartService = dependency.Resolve<IApplicationStartManager>();
            
            Logger.LogDebug("Service dependencies successfully resolved.");

            StartedAppBlocks = new List<StartedAppBlocks>();
            // Registration happens inside the constructor, so the command exists as soon as MEF
            // creates this part.
            RegisterCommands();

            Logger.LogDebug("Finished registering Start Commands");
                      
          _eventAggregator.GetEvent<MonitoringCancelButtonEvent>().Subscribe(OnCancelExecution);
            
         
        }
        #endregion Constructor

        #region Register Commands

        void RegisterCommands()
        {
            // The start method, the availability predicate and the completion and error handlers
            // are handed to AsyncCommand.Create; both handlers later unregister the resulting
            // CancelCommand from Commands.CancelOperation.
            StartMonitoringCommand = AsyncCommand.Create<CompletionState>(
                                      command: (cToken) => OnStartMonitoringCommand(cToken),
                                       predicate: StartMonitoringCanExecute,
                                       onCompleted: (result) => OnStartMonitoringComplete(result),
                                       onError: (excp) => OnStartMonitoringError(excp));
            
              Commands.MonitoringStart.RegisterCommand(StartMonitoringCommand);
        }
       

        /// <summary>
        /// Runs when MonitoringCancelButtonEvent is published and only resets the flag behind
        /// IsExecuting; it does not touch a run that is still in progress.
        /// </summary>
        void OnCancelExecution()
        {
            checkisexecute = false;
        }

        /// <summary>
        /// Logs the exception, unregisters the cancel command and reports the abort on the status
        /// bar.
        /// </summary>
        void OnStartMonitoringError(Exception excp)
        {
            Logger.LogError("Failed to execute Start Mointoring Command.", excp);

           Commands.CancelOperation.UnregisterCommand(StartMonitoringCommand.CancelCommand);
            
            Logger.LogError("Unregistered Start monitoring command Command.");
            StatusBarNotifier.PostMessage(0, StatusBarStatus.Ready, "Monitoring command aborted");

            string.Format("Monitoring command aborted", excp.Message);
        }

       

        bool StartMonitoringCanExecute()
        {



            // The command is available only with an active run environment, with no build, clean,
            // stop, launch or kill in progress, and with no block in the start manager's
            // StartedAppBlocks marked Running; any other case returns false.
            if (_modelProvider.IsActiveRunEnvPresent())
            {
                var buildService = _dependency.Resolve<IAppBuilder>();
                var cleanService = _dependency.Resolve<IAppCleaner>();
                var stopService=_dependency.Resolve<IApplicationStopper>();
                var launchService = _dependency.Resolve<IAppLauncher>();
                var killeService=_dependency.Resolve<IAppKiller>();
                if (!buildService.BuildIsExecuting && !cleanService.CleanIsExecuting && !stopService.IsExecuting && !launchService.LaunchIsExecuting && !killeService.IsExecuting )
                    return !_applicationStartService.StartedAppBlocks.Where((app) => app.Running).ToList().Any();
            }

            return false;
        }

        void OnStartMonitoringComplete(CompletionState result)
        {
            Logger.LogDebug($"Finished executing Stop Command with result <{result}>...");

           Commands.CancelOperation.UnregisterCommand(StartMonitoringCommand.CancelCommand);

            Logger.LogDebug("Unregistered Stop Cancel Command.");

            // Maps each CompletionState to a status bar message; a value outside these three cases
            // posts nothing.
            switch (result)
            {
                case CompletionState.Success:
                   
                    StatusBarNotifier.PostMessage(0, StatusBarStatus.Ready, "Monitoring command complete successfully.");

                    break;
                case CompletionState.Failed:
                    StatusBarNotifier.PostMessage(0, StatusBarStatus.Ready, "Monitoring command complete with error.");
                    break;
                case CompletionState.Cancelled:
                    StatusBarNotifier.PostMessage(0, StatusBarStatus.Ready, "Monitoring command cancel");
                    break;
            }
            

            return;
        }

        /// <summary>
        /// Only OperationCanceledException is turned into Cancelled; any other exception thrown by
        /// a step propagates out of this method.
        /// </summary>
        public async Task<CompletionState> OnStartMonitoringCommand(CancellationToken cToken)
        {
            try
            {
                #region Setting Up

                StatusBarNotifier.PostMessage(0, StatusBarStatus.Ready, "Monitoring app process is ready.");
                // All open documents are saved and the console is switched into monitoring mode
                // before anything is launched.
                _documentManager.SaveAllDocuments();
                _outputMessageManager.ChangeOutputWindowSource(OutputWindowSourceType.Monitoring);
                _dependency.Resolve<IConsoleWindow>().IsMonitoringMode = true;
                _dependency.Resolve<IConsoleWindow>().IsMonitoringModeStopped = false;


                #endregion Setting Up

                #region Validate

                // Awaits the launch command and then throws OperationCanceledException if the
                // token was cancelled meanwhile, which the catch below turns into Cancelled.
                await ValidateLaunch(cToken);
                
                Logger.LogDebug("Validated launch.");

                #endregion Validate

                #region Run

                // From here on, output goes to the Build source, the same source
                // PostStartOutputMessage writes to.
                _outputMessageManager.ChangeOutputWindowSource(OutputWindowSourceType.Build);

                StatusBarNotifier.PostMessage(0, StatusBarStatus.Busy, "Geting active RunEnvironment information.");

                var runEnvironment = _modelProvider.GetActiveRunEnvironment();

                PostStartOutputMessage(string.Format(ForteDownloadMessages.Default.download_level1_info, _projectManagerService.GetProjectName(), runEnvironment.Name));

                StatusBarNotifier.PostMessage(20, StatusBarStatus.Busy, "");

                // Empties the list and publishes it, so subscribers to AppBlockStatusChangedEvent
                // see no started blocks before the new run.
                StartedAppBlocks.RemoveAll(application => true);

                _eventAggregator.GetEvent<AppBlockStatusChangedEvent>().Publish(StartedAppBlocks);

                StatusBarNotifier.PostMessage(30, StatusBarStatus.Busy, "");

                Dictionary<RuntimeDetail, List<Block>> runtimeApplicationsMap = new Dictionary<RuntimeDetail, List<Block>>();

                // Folds every device into one map, passing the map returned by
                // ConstructRuntimeApplicationMap on to the next device; for example, two enabled
                // apps resolving to the same runtime with blocks [A, B] and [C] end up as one
                // entry [A, B, C].
                runtimeApplicationsMap = runEnvironment.BrivoViaDevice.Aggregate(runtimeApplicationsMap, 
                                                                                 (x, y) => ConstructRuntimeApplicationMap(y, x));

                // Starts the block list of each runtime key, and the single bool returned by
                // ContinueOnErrorForEach decides between Success and Failed and is also stored for
                // IsExecuting.
                var result = (runtimeApplicationsMap.Keys).ContinueOnErrorForEach(runtime => StartAllApplications(runtimeApplicationsMap.GetValue(runtime), runtime, cToken));

                checkisexecute = result;

                StatusBarNotifier.PostMessage(30, StatusBarStatus.Busy, "Open Monitoring RunEnvironment Editor mode");

                // MonitoringState.On is published whether the start result was true or false.
                _eventAggregator.GetEvent<MonitoringStateChangedEvent>().Publish(MonitoringState.On);

                #endregion Run

                return result ? CompletionState.Success : CompletionState.Failed;
            }
            catch (OperationCanceledException)
            {
                return CompletionState.Cancelled;
            }
        }

        /// <summary>
        /// Cancellation is checked only after the launch command has finished, not while it runs.
        /// </summary>
        async Task ValidateLaunch(CancellationToken cToken)
        {
            Logger.LogDebug($"Checking to see if Launch is required...");
            await Commands.LaunchApps.ExecuteAsync(null);
            cToken.ThrowIfCancellationRequested();
        }

        /// <summary>
        /// Adds the enabled apps of one device to the map and returns a new dictionary copied from
        /// it, which becomes the accumulator for the next device.
        /// </summary>
        Dictionary<RuntimeDetail, List<Block>> ConstructRuntimeApplicationMap(BrivoViaDevice device, Dictionary<RuntimeDetail, List<Block>> runtimeAppsDictionary)
        {
            // Only the exact string "False" skips a device; any other value, including null, lets
            // its apps through.
            if (device.Active == "False")
                return runtimeAppsDictionary;
            var apps = device.Apps;
            Logger.LogDebug($"Creating application blocks to runtime map...");
            StatusBarNotifier.PostMessage(30, StatusBarStatus.Busy,"Creating application blocks to runtime map...");

            apps
                .Where(app=>app.ParseAppEnabled())
                .ForEach(app => 
                {
                    var runtimeDetail = _dependency.Resolve<IRuntimeModelProvider>().ConstructRuntimeDetail(app, device);
                    Logger.LogDebug($"Runtime for app <{app.Name}> device" + $"<{device.Name}> is <{runtimeDetail}>");
                    StatusBarNotifier.PostMessage(50, StatusBarStatus.Busy,$"Runtime for app <{app.Name}> device" +
                                                                            $"<{device.Name}> is <{runtimeDetail}>");

                    // A null result means this runtime has no entry yet.
                    var blocks = runtimeAppsDictionary.GetValue(runtimeDetail);

                    if (blocks == null)
                    {
                        // ToList copies the app's blocks, so later AddRange calls on this entry
                        // never change the app's own Blocks collection.
                        blocks = app.Blocks.ToList();
                        runtimeAppsDictionary.Add(runtimeDetail, blocks);
                    }
                    else
                    {
                        // The existing list is extended in place and stored again under the same
                        // key.
                        runtimeAppsDictionary.Remove(runtimeDetail);
                        blocks.AddRange(app.Blocks);
                        runtimeAppsDictionary.Add(runtimeDetail, blocks);
                    }
                });

            return new Dictionary<RuntimeDetail, List<Block>>(runtimeAppsDictionary);
        }

        /// <summary>
        /// True after a run whose start result was true, until the cancel event or a later run
        /// resets it.
        /// </summary>
        public bool IsExecuting => checkisexecute;

        bool StartAllApplications(List<Block> blocks, RuntimeDetail runtimeDetail, CancellationToken cToken)
        {
            bool result;
            // The runtime type picks the starter: UserInterface downloads and starts through
            // IFbrtApplicationStarter, and BrivoVia registers a comm handler before starting; any
            // other type throws ArgumentOutOfRangeException.
            switch (runtimeDetail.RuntimeType)
            {
                case AppTarget.UserInterface:
                    result = (_dependency.Resolve<IFbrtApplicationStarter>())
                                                                 .DownloadAndStartApplications(blocks, runtimeDetail, cToken);
                    break;
                case AppTarget.BrivoVia:
                    StatusBarNotifier.PostMessage(70, StatusBarStatus.Busy, "");
                    _dependency.Resolve<IMelrevioAppStarter>().VerifyAndRegisterCommHandler(runtimeDetail);
                    StatusBarNotifier.PostMessage(80, StatusBarStatus.Busy, "");
                    // The starter is resolved under the name GetInstanceName returns for this
                    // runtime, whereas the handler above was registered through the unnamed
                    // resolution.
                    result = (_dependency.Resolve<IMelrevioAppStarter>(_dependency
                                                  .GetInstanceName(runtimeDetail)))
                                                   .StartApplications(blocks, runtimeDetail, cToken);
                    break;
                default: throw new ArgumentOutOfRangeException();
            }

            return result;
        }

        /// <summary>
        /// Always posts to the Build source, whichever window source is currently selected; the
        /// message type defaults to Info.
        /// </summary>
        public void PostStartOutputMessage(string message, OutputWindowMessageType type = OutputWindowMessageType.Info)
        {
            _outputMessageManager.PostOutputMessage(message, type, OutputWindowSourceType.Build);
        }

        /// <summary>
        /// Flattens the exception with GetMessages and posts it as an Error line to the Build
        /// source.
        /// </summary>
        protected void PostErrorOutputMessage(Exception excp)
        {
            var message = excp.GetMessages();
            _outputMessageManager.PostOutputMessage(message, type: OutputWindowMessageType.Error, outputWindowSourceType: OutputWindowSourceType.Build);
        }

        #endregion Methods
    }
}
