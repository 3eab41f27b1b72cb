/*
 * Deletes the whole apps folder named by the app builder, as the service behind the shared
 * DeleteApps command and its cancel command. OnCommand runs the delete on a background task and
 * maps its boolean to Success or Failed. A delete that throws DirectoryDeleteException asks the
 * user to retry, and on each yes it starts over from the existence check. CommandCanExecute keeps
 * the command off while there is no active run environment or while a build, transfer, kill, start
 * or stop is running.
 */
using BrivoVia.Build.Exceptions;
using BrivoVia.Build.Messages.Clean.MessageBox;
using BrivoVia.Build.Messages.Clean.StatusBar;
using BrivoVia.Build.Services;
using BrivoVia.Infrastructure.Commands;
using BrivoVia.Infrastructure.Exceptions;
using BrivoVia.Infrastructure.Extensions;
using BrivoVia.Infrastructure.Interfaces;
using BrivoVia.Infrastructure.Interfaces.Build;
using BrivoVia.Infrastructure.Interfaces.Comm.Deployment;
using BrivoVia.Infrastructure.Interfaces.Comm.Management;
using BrivoVia.Infrastructure.Types.Output;
using BrivoVia.Infrastructure.Utilities;
using BrivoVia.ProjectCommands;
using BrivoVia.ProjectCommands.Commands;
using Prism.Commands;
using System;
using System.ComponentModel.Composition;
using System.Threading;
using System.Threading.Tasks;

namespace BrivoVia.Build.Services
{
    [Export(typeof(IAppCleaner))]
    public class AppCleaner : ProjectServiceBase, IAppCleaner
    {
        #region Fields

        private readonly IOutputMessageManager _outputMessageManager;
        private readonly IModelProvider _modelProvider;
        private readonly IFileSystem _fileSystem;
        /// <summary>
        /// Kept so the app builder and the other run-state services are resolved anew at each use
        /// rather than once here.
        /// </summary>
        private readonly IDependency _dependency;
        #endregion

        #region Properties

        #region Overrides

        public override string ServiceName
        {
            get
            {
                return "Delete Apps";
            }
        }

        protected override IAsyncCommand<CompletionState> AsyncCommand { get; set; }

        protected override AsyncCompositeCommand<CompletionState> ProjectCommand => BrivoVia.ProjectCommands.Commands.Commands.DeleteApps;

        protected override IBrivoViaLogger Logger { get; }

        protected override IMessageService MessageService { get; }

        protected override IStatusBarNotifier StatusBarNotifier { get; }

        #endregion

        #region Other Properties

        public bool CleanIsExecuting => AsyncCommand.IsExecuting;

        #endregion

        protected override CompositeCommand CancelProjectCommand => BrivoVia.ProjectCommands.Commands.Commands.CancelDeleteApps;

        #endregion

        #region Constructor

        /// <summary>
        /// Every collaborator comes from the container, and RegisterCommands is called last, once
        /// all of them are assigned.
        /// </summary>
        [ImportingConstructor]
        protected AppCleaner(
            IDependency dependency)
        {
            _dependency = dependency;
            _modelProvider = _dependency.Resolve<IModelProvider>();
            _fileSystem = _dependency.Resolve<IFileSystem>();
            _outputMessageManager = _dependency.Resolve<IOutputMessageManager>();
            Logger = _dependency.Resolve<IBrivoViaLogger>();
            MessageService = _dependency.Resolve<IMessageService>();
            StatusBarNotifier = _dependency.Resolve<IStatusBarNotifier>();

            RegisterCommands();
        }

        #endregion

        #region Overrides

        /// <summary>
        /// The token goes only to StartNew, so it can stop the task from starting but not a delete
        /// that is already running; ConfigureAwait(false) lets the result be mapped off the calling
        /// context.
        /// </summary>
        public override async Task<CompletionState> OnCommand(CancellationToken cToken)
        {
            var result = await Task.Factory.StartNew(() =>
            {
                // Posted before the existence check, so the busy status appears even when there is
                // no folder to delete.
                StatusBarNotifier.PostMessage(50, StatusBarStatus.Busy, Messages.Clean.StatusBar.Messages.clean_in_progress);

                return DeleteAppsDirectory();
            }, cToken).ConfigureAwait(false);

            // DeleteAppsDirectory returns false only when the folder stays after a failed delete.
            return result ? CompletionState.Success : CompletionState.Failed;
        }

        #endregion

        /// <summary>
        /// A folder that does not exist counts as deleted and returns true; the recursion gets one
        /// level deeper for each retry the user accepts.
        /// </summary>
        private bool DeleteAppsDirectory()
        {
            var appsDirectoryPath = _dependency.Resolve<IAppBuilder>().AppsDirectory;
            if (!_fileSystem.DirectoryExists(appsDirectoryPath)) return true;

            StatusBarNotifier.PostMessage(50, StatusBarStatus.Busy, Messages.Clean.StatusBar.Messages.clean_in_progress);

            try
            {
                _fileSystem.DeleteDirectory(appsDirectoryPath, true);
            }
            catch (DirectoryDeleteException exception)
            {
                // On a failed delete the user is asked whether to retry, and each retry calls this
                // method again and gives its result. Declining leaves the folder in place, so the
                // delete has failed.
                var dialogMessage = String.Format(Messages.Clean.MessageBox.Messages.clean_retry_question, exception.GetMessages());
                if (MessageService.AskOkCancelQuestion(dialogMessage))
                    return DeleteAppsDirectory();

                // Only the declined path resets the status bar, to Ready at zero; a successful
                // delete posts nothing more here.
                StatusBarNotifier.PostMessage(0, StatusBarStatus.Ready, Messages.Clean.StatusBar.Messages.clean_cancelled);

                return false;
            }

            return true;
        }

        #region Helper Functions

        /// <summary>
        /// Each call resolves the five services again and reads their running flags, so the result
        /// reflects their current state.
        /// </summary>
        protected override bool CommandCanExecute()
        {
            return _modelProvider.IsActiveRunEnvPresent() &&
                   !_dependency.Resolve<IAppBuilder>().BuildIsExecuting &&
                   !_dependency.Resolve<IAppTransferer>().TransferIsExecuting &&
                   !_dependency.Resolve<IAppKiller>().IsExecuting &&
                   !_dependency.Resolve<IApplicationStartManager>().IsExecuting &&
                   !_dependency.Resolve<IApplicationStopper>().IsExecuting;
        }

        /// <summary>
        /// Posts all messages of the exception as one Build-sourced error in the output window.
        /// </summary>
        protected override void PostErrorOutputMessage(Exception excp)
        {
            _outputMessageManager.PostOutputMessage(
                excp.GetMessages(),
                null,
                type: OutputWindowMessageType.Error,
                sourceType: OutputWindowSourceType.Build);
        }

        #endregion
    }
}
