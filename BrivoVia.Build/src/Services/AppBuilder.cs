/*
 * Builds the apps of the active run environment and reports whether a current build exists.
 * OnCommand saves all documents and then calls BuildApps, which runs the runtime build on a worker
 * thread, then the boot directory build, then the extension build. The runtime build groups every
 * app of every device into a map keyed by RuntimeDetail and hands each target type to its own
 * build service. A _previousBuildInvalid flag is set by document saves and project events and
 * reset by each finished build; while it is set, BuildHadSuccessfullyExecuted answers false at
 * once, and otherwise it looks for the expected runtime files on disk and the boot file. All
 * messages go to the Build source of the output window.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using BrivoVia.Build.Exceptions;
using BrivoVia.Infrastructure.Commands;
using BrivoVia.Infrastructure.Common;
using BrivoVia.Infrastructure.Events;
using BrivoVia.Infrastructure.Events.Output;
using BrivoVia.Infrastructure.Events.ProjectExplorer;
using BrivoVia.Infrastructure.Exceptions;
using BrivoVia.Infrastructure.Extensions;
using BrivoVia.Infrastructure.Interfaces;
using BrivoVia.Infrastructure.Interfaces.Build;
using BrivoVia.Infrastructure.Interfaces.Comm.Deployment;
using BrivoVia.Infrastructure.Interfaces.Comm.Management;
using BrivoVia.Infrastructure.Types.Output;
using BrivoVia.Infrastructure.Types.Runtime;
using BrivoVia.ProjectCommands;
using BrivoVia.ProjectCommands.Commands;
using BrivoVia.Editors.Infrastructure.Models.DeviceDefinition;
using Prism.Events;
using NorvaRio.Interfaces;
using RuntimeDetail = BrivoVia.Infrastructure.Types.Runtime.RuntimeDetail;
using BuildMessages = BrivoVia.Build.Messages.Build;
using BuildRuntimeMessages = BrivoVia.Build.Messages.Build.Runtime;

namespace BrivoVia.Build.Services
{
    /// <summary>
    /// Exported through MEF as the IAppBuilder implementation.
    /// </summary>
    [Export(typeof (IAppBuilder))]
    public class AppBuilder : ProjectServiceBase, IAppBuilder
    {
        private const string AppsDirectoryName = "Apps";

        #region Instance fields
        private readonly IEventAggregator _eventAggregator;
        private readonly IModelProvider _modelProvider;
        private readonly IFileSystem _fileSystem;
        private readonly IProjectManagerService _projectManagerService;
        private readonly IOutputMessageManager _outputMessageManager;
        private readonly IBootDirectoryBuilder _bootDirectoryBuilder;
        private readonly IDependency _dependency;
        /// <summary>
        /// Rebuilt by GetRuntimeBuildDetails at the start of each runtime build and exposed through
        /// RuntimeUniqueNamesMap; it stays null until a build first reaches that step. Each key
        /// maps to the "device.app" names of all apps that share that RuntimeDetail.
        /// </summary>
        private Dictionary<RuntimeDetail, List<string>> _runtimeRuntimeNameMap;
        /// <summary>
        /// Starts false, so until a save or a project event arrives, BuildHadSuccessfullyExecuted
        /// relies on the file checks alone. Either event sets it to true, and each finished build
        /// sets it to the negation of its result.
        /// </summary>
        private bool _previousBuildInvalid;
        private readonly IDocumentManager _documentManager;
        private readonly IExtensionBuilder _extensionBuilder;
        #endregion

        #region Class properties
        public override string ServiceName => "Build Apps";
        protected override AsyncCompositeCommand<CompletionState> ProjectCommand => Commands.BuildApps;
        protected sealed override IBrivoViaLogger Logger { get; }
        protected override IStatusBarNotifier StatusBarNotifier { get; }
        protected override IMessageService MessageService { get; }
        protected override IAsyncCommand<CompletionState> AsyncCommand { get; set; }
        protected override Prism.Commands.CompositeCommand CancelProjectCommand => Commands.CancelOperation;
        public bool BuildCancel { get; set; }
        /// <summary>
        /// Computed on every read: it rebuilds the runtime map and probes the file system each
        /// time.
        /// </summary>
        public bool BuildExists => BuildHadSuccessfullyExecuted();
        public bool BuildIsExecuting => AsyncCommand.IsExecuting;
        public RunEnvironment ActiveRunEnvironment => _modelProvider.GetActiveRunEnvironment();
        /// <summary>
        /// Returns the field itself, so it is null before any build has reached
        /// GetRuntimeBuildDetails.
        /// </summary>
        public Dictionary<RuntimeDetail, List<string>> RuntimeUniqueNamesMap => _runtimeRuntimeNameMap;

        #endregion

        #region Constructors
        [ImportingConstructor]
        public AppBuilder(IDependency dependency)
        {
            _dependency = dependency;

            Logger = _dependency.Resolve<IBrivoViaLogger>();
            StatusBarNotifier = _dependency.Resolve<IStatusBarNotifier>();
            MessageService = _dependency.Resolve<IMessageService>();
            _eventAggregator = _dependency.Resolve<IEventAggregator>();
            _projectManagerService = _dependency.Resolve<IProjectManagerService>();
            _modelProvider = _dependency.Resolve<IModelProvider>();
            _bootDirectoryBuilder = _dependency.Resolve<IBootDirectoryBuilder>();
            _extensionBuilder = _dependency.Resolve<IExtensionBuilder>();
            _fileSystem = _dependency.Resolve<IFileSystem>();
            _documentManager = _dependency.Resolve<IDocumentManager>();
            _outputMessageManager = _dependency.Resolve<IOutputMessageManager>();
            _dependency.Resolve<ISettingsProvider>();

            Logger.LogDebug("Service dependencies successfully resolved.");

            RegisterCommands();

            // Both handlers only mark the last build as stale, so BuildExists reports false until
            // the next build finishes.
            _eventAggregator.GetEvent<DocumentSaved>().Subscribe(OnDocumentSaved);
            _eventAggregator.GetEvent<ProjectOpenEvent>().Subscribe(OnProjectClosed);
            Logger.LogDebug("DocumentSaved event subscription complete.");
        }
        #endregion

        /// <summary>
        /// Recomputed from the project directory on every access, so it follows whichever project
        /// is open.
        /// </summary>
        public string AppsDirectory => GetAppsDirectory();

        private void OnProjectClosed()
        {
            _previousBuildInvalid = true;
        }

        private string GetAppsDirectory()
        {
            return Path.Combine(_projectManagerService.GetProjectDirectory(), AppsDirectoryName);
        }

        /// <summary>
        /// A build is allowed only with an active run environment and while no clean, transfer,
        /// start or stop is running. These services are resolved on each call rather than held in
        /// fields.
        /// </summary>
        protected override bool CommandCanExecute()
        {
            return _modelProvider.IsActiveRunEnvPresent()
                   && !_dependency.Resolve<IAppCleaner>().CleanIsExecuting
                   && !_dependency.Resolve<IAppTransferer>().TransferIsExecuting
                   && !_dependency.Resolve<IApplicationStartManager>().IsExecuting
                   && !_dependency.Resolve<IApplicationStopper>().IsExecuting;
        }

        private void OnDocumentSaved(DocumentInfo docInfo)
        {
            _previousBuildInvalid = true;
        }

        public override async Task<CompletionState> OnCommand(CancellationToken cToken)
        {
            // Cleared first so that a cancel from an earlier run does not carry over; it is set
            // again only if this run ends in OperationCanceledException.
            BuildCancel = false;
            try
            {
                Logger.LogInfo("Executing BuildApps Command...");

                Logger.LogDebug("Saving all documents...");
                // If saving publishes DocumentSaved, the flag it sets is overwritten by the build
                // result further down. This order keeps a successful build counted as current.
                _documentManager.SaveAllDocuments();
                Logger.LogDebug("All documents saved.");

                // Switches the output window to the Build source before any build message is
                // posted.
                _eventAggregator.GetEvent<OutputWindowSourceChangedEvent>().Publish(OutputWindowSourceType.Build);

                var projectName = _projectManagerService.GetProjectName();
                Logger.LogDebug($"Using projectName <{projectName}>...");

                var runEnvironment = _modelProvider.GetActiveRunEnvironment();
                Logger.LogDebug($"Using runEnvironment <{runEnvironment.Name}>");

                var msg = string.Format(BuildMessages.OutputWindow.Info.build_started, projectName, runEnvironment.Name);
                PostBuildOutputMessage(msg, OutputWindowMessageType.Info);
                try
                {
                    Logger.LogDebug("Waiting for BuildApps to complete...");
                    var buildAppsSuccess = await BuildApps(cToken);
                    Logger.LogDebug($"BuildApps complete with result <{buildAppsSuccess}>");
                    // A failed build leaves the flag true, so BuildExists answers false without
                    // probing files, and a success clears it.
                    _previousBuildInvalid = !buildAppsSuccess;
                    return buildAppsSuccess
                        ? CompletionState.Success
                        : CompletionState.Failed;
                }
                catch (Exception excp) when (excp is BuildRuntimeException
                    || excp is BuildBootDirectoryException
                    || excp is BuildExtensionException)
                {
                    // Only the three step-specific build exceptions are wrapped in a
                    // BuildException that names this service. Any other exception propagates
                    // unchanged, and OperationCanceledException passes this filter and reaches the
                    // outer handler.
                    throw new BuildException(
                        string.Format(BuildMessages.OutputWindow.Errors.build_failed, ServiceName), excp);
                }
            }
            catch (OperationCanceledException)
            {
                // Cancellation is reported as a completion state, not as an exception.
                BuildCancel = true;
                return CompletionState.Cancelled;
            }
        }

        /// <summary>
        /// Returns true only when both the runtime build and the boot directory build return true.
        /// The boot directories are built even after a failed runtime build, and the extension
        /// build always runs last.
        /// </summary>
        private async Task<bool> BuildApps(CancellationToken cToken)
        {
            Logger.LogDebug("Waiting for BuildRuntimes to complete...");
            // BuildRuntimes is synchronous, so it runs on a worker thread to keep the UI free.
            // Because of ConfigureAwait(false), the boot directory and extension steps continue
            // off the UI thread. If the token is already canceled, the task is canceled and the
            // await throws OperationCanceledException, which OnCommand turns into
            // CompletionState.Cancelled.
            var buildRuntimeSuccess = await Task.Factory.StartNew(() => BuildRuntimes(cToken), cToken).ConfigureAwait(false);
            Logger.LogDebug($"BuildRuntimes complete with result <{buildRuntimeSuccess}>");

            Logger.LogDebug("Waiting for BuildBootDirectories to complete...");
            var buildBootFilesSuccess = await _bootDirectoryBuilder.BuildBootDirectories(cToken);
            Logger.LogDebug($"BuildBootFiles completed with result <{buildBootFilesSuccess}>");

            // Nothing from this call feeds the returned value. A BuildExtensionException thrown
            // here becomes a BuildException in OnCommand.
            _extensionBuilder.BuildExtensions();
            // Non-short-circuit & on two values that are already computed; for example, true &
            // false gives false.
            return (buildRuntimeSuccess & buildBootFilesSuccess);
        }

        private bool BuildRuntimes(CancellationToken cToken)
        {
            // Also refreshes _runtimeRuntimeNameMap, so RuntimeUniqueNamesMap reflects this build.
            var uniqueRuntimeBuildDetails = GetRuntimeBuildDetails();
            Logger.LogDebug("Using uniqueRuntimeBuildDetails" + $"<{IEnumerableExtensions.ToString(uniqueRuntimeBuildDetails)}>");

            // An environment with no apps counts as a successful runtime build: devices without
            // apps give an empty map, and the method returns true.
            if (uniqueRuntimeBuildDetails.Count == 0)
            {
                PostBuildOutputMessage(BuildRuntimeMessages.OutputWindow.Info.no_runtimes_to_build, OutputWindowMessageType.Info);
                Logger.LogDebug("No items in uniqueRuntimeBuildDetails: returning from BuildRuntimes...");
                return true;
            }
            try
            {
                var fzSuccess = true;
                Logger.LogInfo("Building apps with BrivoVia AppTarget...");
                // BrivoVia targets are built first and receive the cancellation token. If there
                // are none, fzSuccess stays true.
                if (uniqueRuntimeBuildDetails.Any(rt => rt.RuntimeType == AppTarget.BrivoVia))
                    fzSuccess =
                        _dependency.Resolve<IMelrevioBuildService>()
                            .BuildFzRuntimes(uniqueRuntimeBuildDetails.Where(rt => rt.RuntimeType == AppTarget.BrivoVia), cToken);
                Logger.LogInfo("BrivoVia RuntimeBuild complete with" + $"result <{fzSuccess}> OR no BrivoVia AppTarget.");

                // The UserInterface build service receives no token, so cancellation is not passed
                // into this step.
                var uiSuccess = true;
                Logger.LogInfo("Building apps with UserInterface AppTarget...");
                // The UserInterface build runs even when the BrivoVia build returned false.
                if (uniqueRuntimeBuildDetails.Any(rt => rt.RuntimeType == AppTarget.UserInterface))
                    uiSuccess =
                        _dependency.Resolve<IFbrtBuildService>()
                            .BuildFbrtRuntimes(uniqueRuntimeBuildDetails.Where(rt => rt.RuntimeType == AppTarget.UserInterface));
                Logger.LogInfo("UserInterface RuntimeBuild complete with" + $"result <{uiSuccess}> OR no BrivoVia UserInterface Apptarget.");
                // Both flags must be true; a failing BrivoVia build with a succeeding
                // UserInterface build returns false.
                return (uiSuccess & fzSuccess);
            }
            catch (Exception excp)
                when (excp is InvalidPathException || excp is AppCopyException)
            {
                // Only path and copy failures are wrapped; other exceptions propagate as they are.
                throw new BuildRuntimeException(BuildMessages.OutputWindow.Errors.runtime_build_failed, excp);
            }
        }

        private List<RuntimeDetail> GetRuntimeBuildDetails()
        {
            var uniqueRuntimeBuildDetails = new List<RuntimeDetail>();

            var runEnvironment = _modelProvider.GetActiveRunEnvironment();
            // Folds over every device of the active run environment, starting from a fresh
            // dictionary that replaces the previous map.
            _runtimeRuntimeNameMap =
                runEnvironment.BrivoViaDevice.Aggregate(
                    new Dictionary<RuntimeDetail, List<string>>(), ConstructRuntimeNameMap);

            uniqueRuntimeBuildDetails.AddRange(_runtimeRuntimeNameMap.Keys);
            return uniqueRuntimeBuildDetails;
        }

        /// <summary>
        /// Aggregate step: adds each app of the device under the RuntimeDetail built from that app
        /// and device, then returns the same dictionary for the next device. Apps whose details are
        /// equal as dictionary keys share one entry. For example, apps A and B on device D1 with
        /// equal details give one key with ["D1.A", "D1.B"].
        /// </summary>
        private Dictionary<RuntimeDetail, List<string>> ConstructRuntimeNameMap(
            Dictionary<RuntimeDetail, List<string>> uniqueRuntimeNamesMap, BrivoViaDevice device)
        {
            device.Apps
                  .ForEach(app =>
                  {
                      var runtimeDetail = _dependency.Resolve<IRuntimeModelProvider>().ConstructRuntimeDetail(app, device);
                      if (uniqueRuntimeNamesMap.ContainsKey(runtimeDetail))
                      {
                          // Appends to the existing list and stores it back under the same key.
                          var names = uniqueRuntimeNamesMap.GetValue(runtimeDetail);
                          names.Add(device.Name + "." + app.Name);
                          uniqueRuntimeNamesMap.Remove(runtimeDetail);
                          uniqueRuntimeNamesMap.Add(runtimeDetail, names);
                      }
                      else
                      {
                          // The first app with this detail starts a new single-name list.
                          uniqueRuntimeNamesMap.Add(runtimeDetail, new List<string>{device.Name + "." + app.Name});
                      }
                  });

            return uniqueRuntimeNamesMap;
        }

        public bool BuildHadSuccessfullyExecuted()
        {
            // Returns early when the flag is set, without touching the file system.
            if (_previousBuildInvalid) return false;

            var runEnvironment = _modelProvider.GetActiveRunEnvironment();
            // Built into a local dictionary, so this check leaves _runtimeRuntimeNameMap
            // unchanged.
            var uniqueRuntimeNamesMap =
                runEnvironment.BrivoViaDevice.Aggregate(
                    new Dictionary<RuntimeDetail, List<string>>(), ConstructRuntimeNameMap);

            // Runs RuntimeWasBuilt for each name under each key through the ReturnOnErrorForEach
            // extension.
            var runtimesExists =
                uniqueRuntimeNamesMap.Keys.ReturnOnErrorForEach(
                    x => uniqueRuntimeNamesMap.GetValue(x).ReturnOnErrorForEach(y => RuntimeWasBuilt(x, y)));

            // The boot file must also exist; runtimes alone are not enough.
            var bootFileExists = _bootDirectoryBuilder.BootFileBuildExists;

            return runtimesExists && bootFileExists;
        }

        private bool RuntimeWasBuilt(RuntimeDetail runtimeBuildDetail, string runtimeUniqueName)
        {
            // The name has the form "device.app" set by ConstructRuntimeNameMap, and the first two
            // dot-separated parts select the folders. For example, "Press.Main" becomes
            // .../Press/Main.
            var names = runtimeUniqueName.Split('.');
            // The expected folder is AppsDirectory/<run environment name>/<detail
            // Ip>/<device>/<app>, and the active run environment is read again on each call.
            var path = Path.Combine(AppsDirectory, _modelProvider.GetActiveRunEnvironment().Name, runtimeBuildDetail.Ip, names[0], names[1]);

            string runtime;

            switch (runtimeBuildDetail.RuntimeType)
            {
                case AppTarget.BrivoVia:
                    switch (runtimeBuildDetail.Platform)
                    {
                        case BrivoViaDevicePlatform.win64:
                        case BrivoViaDevicePlatform.win32:
                            runtime = "brivovia.exe";
                            break;
                        case BrivoViaDevicePlatform.raspbian:
                        case BrivoViaDevicePlatform.pixtend_v2:
                            runtime = "brivovia";
                            break;
                        // plcnext targets have no file checked here, so they always count as
                        // built.
                        case BrivoViaDevicePlatform.plcnext:
                            return true;
                        default:
                            // Any other platform throws rather than counting as built or missing.
                            throw new ArgumentOutOfRangeException();
                    }
                    var filePath = Path.Combine(path, runtime);
                    return _fileSystem.FileExists(filePath);

                case AppTarget.UserInterface:
                    // UserInterface apps are checked by a fbrt.jar in the same folder, whatever
                    // the platform.
                    runtime = "fbrt.jar";
                    var userDeviceFile = Path.Combine(path, runtime);
                    return _fileSystem.FileExists(userDeviceFile);
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        /// <summary>
        /// Posts the messages that GetMessages collects from the exception as one Error entry at
        /// indent 0 under the Build source.
        /// </summary>
        protected override void PostErrorOutputMessage(Exception excp)
        {
            var excpMsg = excp.GetMessages("");
            _outputMessageManager.PostOutputMessage(excpMsg, null, 0, OutputWindowMessageType.Error, OutputWindowSourceType.Build);
        }

        public void PostBuildOutputMessage(string message, OutputWindowMessageType type, int indentLevel = 0)
        {
            // Null or empty messages are dropped without posting.
            if (string.IsNullOrEmpty(message)) return;

            // Only "\n" is removed: "a\nb" becomes "ab", while "a\r\nb" becomes "a\rb".
            message = message.Replace("\n", "");
            _outputMessageManager.PostOutputMessage(message, null, indentLevel, type, OutputWindowSourceType.Build);
        }
    }
}
