namespace BrivoVia.DrmComm.Deployment.DrmDeployment
{
    #region Using Directives

    using System;
    using System.Threading;
    using System.Threading.Tasks;
    using Editors.Infrastructure.Models.DeviceDefinition;
    using Exceptions;
    using Infrastructure.Commands;
    using Infrastructure.Interfaces;
    using Infrastructure.Interfaces.Build;
    using Infrastructure.Interfaces.Comm.Deployment;
    using Infrastructure.Interfaces.Comm.Management;
    using Infrastructure.Types.Output;
    using BrivoVia.DrmComm.FDMP;
    using Infrastructure.Extensions;
    using NetMQ;
    using ProjectCommands;
    using ProjectCommands.Commands;
    using ProjectCommands.Interfaces;
    using System.ComponentModel.Composition;

    #endregion
    /// <summary>
    /// Class DrmAppTransferer.
    /// Implements the <see cref="ProjectCommands.ProjectServiceBase" />
    /// Implements the <see cref="ProjectCommands.Interfaces.IDrmAppTransferer" />
    /// Implements the <see cref="BrivoVia.Infrastructure.Interfaces.Comm.Deployment.IAppTransferer" />
    /// </summary>
    /// <seealso cref="ProjectCommands.ProjectServiceBase" />
    /// <seealso cref="ProjectCommands.Interfaces.IDrmAppTransferer" />
    /// <seealso cref="BrivoVia.Infrastructure.Interfaces.Comm.Deployment.IAppTransferer" />
    [Export(typeof(IDrmAppTransferer))]
    public class DrmAppTransferer : ProjectServiceBase, IDrmAppTransferer
    {
        /// <summary>
        /// The dependency
        /// </summary>
        private readonly IDependency _dependency;
        /// <summary>
        /// The output message manager
        /// </summary>
        private readonly IOutputMessageManager _outputMessageManager;
        /// <summary>
        /// The drm comm handler
        /// </summary>
        private readonly IDrmCommHandler _drmCommHandler;
        /// <summary>
        /// The model provider
        /// </summary>
        private readonly IModelProvider _modelProvider;

        /// <summary>
        /// Gets the name of the service.
        /// </summary>
        /// <value>The name of the service.</value>
        public override string ServiceName => "Transfer Apps";

        /// <summary>
        /// Gets or sets the asynchronous command.
        /// </summary>
        /// <value>The asynchronous command.</value>
        protected override IAsyncCommand<CompletionState> AsyncCommand { get; set; }
        /// <summary>
        /// Gets the cancel project command.
        /// </summary>
        /// <value>The cancel project command.</value>
        protected override Prism.Commands.CompositeCommand CancelProjectCommand => Commands.CancelOperation;
        /// <summary>
        /// Gets the project command.
        /// </summary>
        /// <value>The project command.</value>
        protected override AsyncCompositeCommand<CompletionState> ProjectCommand => Commands.TransferApps;
        /// <summary>
        /// Gets a value indicating whether [transfer exists].
        /// </summary>
        /// <value><c>true</c> if [transfer exists]; otherwise, <c>false</c>.</value>
        public bool TransferExists => true;

        /// <summary>
        /// Gets a value indicating whether [transfer is executing].
        /// </summary>
        /// <value><c>true</c> if [transfer is executing]; otherwise, <c>false</c>.</value>
        public bool TransferIsExecuting => this.AsyncCommand.IsExecuting;

        /// <summary>
        /// The _logger
        /// </summary>
        protected override IBrivoViaLogger Logger { get; }

        /// <summary>
        /// Gets the status bar notifier.
        /// </summary>
        /// <value>The status bar notifier.</value>
        protected override IStatusBarNotifier StatusBarNotifier { get; }

        /// <summary>
        /// Gets the message service.
        /// </summary>
        /// <value>The message service.</value>
        protected override IMessageService MessageService { get; }

        /// <summary>
        /// Gets the application identifier.
        /// </summary>
        /// <value>The application identifier.</value>
        public string AppID { get; }

        /// <summary>
        /// Gets or sets a value indicating whether [transfere cancel].
        /// </summary>
        /// <value><c>true</c> if [transfere cancel]; otherwise, <c>false</c>.</value>
        public bool TransfereCancel { get; set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="DrmAppTransferer" /> class.
        /// </summary>
        /// <param name="dependency">The dependency.</param>
        [ImportingConstructor]
        public DrmAppTransferer(IDependency dependency)
        {
            _dependency = dependency;
            
            Logger = dependency.Resolve<IBrivoViaLogger>();
            _modelProvider = _dependency.Resolve<IModelProvider>();
            _outputMessageManager = _dependency.Resolve<IOutputMessageManager>();
            StatusBarNotifier = _dependency.Resolve<IStatusBarNotifier>();
            MessageService = _dependency.Resolve<IMessageService>();
            
            _drmCommHandler = _dependency.Resolve<IDrmCommHandler>();
            RegisterCommands();
        }

        /// <summary>
        /// Commands the can execute.
        /// </summary>
        /// <returns><c>true</c> if the command can execute, <c>false</c> otherwise.</returns>
        protected override bool CommandCanExecute()
        {
            return this.IsActiveRunEnvPresent() && 
                !_dependency.Resolve<IAppCleaner>().CleanIsExecuting &&
                !_dependency.Resolve<IApplicationStopper>().IsExecuting &&
                !_dependency.Resolve<IApplicationStartManager>().IsExecuting &&
                !_dependency.Resolve<IAppBuilder>().BuildIsExecuting && 
                !_dependency.Resolve<IAppKiller>().IsExecuting;
        }

        /// <summary>
        /// Determines whether [is active run env present].
        /// </summary>
        /// <returns><c>true</c> if [is active run env present]; otherwise, <c>false</c>.</returns>
        private bool IsActiveRunEnvPresent()
        {
            return this._modelProvider.GetActiveRunEnvironment() != null;
        }

        /// <summary>
        /// Called when [command].
        /// </summary>
        /// <param name="cToken">The c token.</param>
        /// <returns>Task&lt;CompletionState&gt;.</returns>
        public override async Task<CompletionState> OnCommand(CancellationToken cToken)
        {
            _outputMessageManager.ChangeOutputWindowSource(OutputWindowSourceType.Deploy);
            var runEnv = _modelProvider.GetActiveRunEnvironment();
            Logger.LogInfo("Waiting for drm handler to transfer active run env apps... ");
            
            var transferAppSuccess = false;
            try
            {
                transferAppSuccess= await _drmCommHandler.TransferRunEnvApps(runEnv, cToken);
            }
            catch (Exception e) when (e is FatpServerException || e is FatpBrokerException || e is DrmClientException)
            {
                Logger.LogError("Transfer failed.");
                throw new TransferException("Transfer failed.", e);
            }
            Logger.LogInfo("App transfer result available");
            return transferAppSuccess ? CompletionState.Success : CompletionState.Failed;
        }

        /// <summary>
        /// Posts the error output message.
        /// </summary>
        /// <param name="excp">The excp.</param>
        protected override void PostErrorOutputMessage(Exception excp)
        {
            var error = excp.GetMessages();
            this._outputMessageManager.PostOutputMessage(error, default, default, OutputWindowMessageType.Error, OutputWindowSourceType.Deploy);
        }

        /// <summary>
        /// Called when [command end].
        /// </summary>
        protected override void OnCommandEnd()
        {
            _drmCommHandler.Dispose();
            NetMQConfig.Cleanup();
        }
    }
}
