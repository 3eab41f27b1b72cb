/*
 * Gives each project operation one life cycle around its subclass's OnCommand. A subclass supplies
 * the shared composite commands and services, then calls RegisterCommands to wrap BeginCommand and
 * the handlers in one async command. Each run posts a busy status, registers the cancel command
 * and awaits OnCommand. Completion or fault then unregisters the cancel, calls OnCommandEnd and
 * posts the outcome. RegisterCommands has to run before any execution, because the other members
 * dereference AsyncCommand.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using BrivoVia.Infrastructure.Commands;
using BrivoVia.Infrastructure.Exceptions;
using BrivoVia.Infrastructure.Interfaces;
using Messages_StatusBar = BrivoVia.ProjectCommands.Messages.StatusBar.Messages;
using Prism.Commands;
using Messages_MessageBox = BrivoVia.ProjectCommands.Messages.MessageBox.Messages;

namespace BrivoVia.ProjectCommands
{
    public abstract class ProjectServiceBase
    {
        public abstract string ServiceName { get; }
        
        protected abstract AsyncCompositeCommand<CompletionState> ProjectCommand { get; }
        protected abstract CompositeCommand CancelProjectCommand { get; }

        /// <summary>
        /// Assigned by RegisterCommands; RegisterCancel and both end handlers read its
        /// CancelCommand, so a null here makes them throw.
        /// </summary>
        protected abstract IAsyncCommand<CompletionState> AsyncCommand { get; set; }

        protected abstract IBrivoViaLogger Logger { get; }
        protected abstract IStatusBarNotifier StatusBarNotifier { get; }
        protected abstract IMessageService MessageService { get; }

        public abstract Task<CompletionState> OnCommand(CancellationToken cToken);
        protected abstract bool CommandCanExecute();
        protected abstract void PostErrorOutputMessage(Exception excp);

        /// <summary>
        /// Calling this twice creates a second async command and registers it too, and the first
        /// stays registered on ProjectCommand.
        /// </summary>
        protected void RegisterCommands()
        {
            Logger.LogDebug($"Registering {ServiceName} Command... ");

            AsyncCommand = BrivoVia.Infrastructure.Commands.AsyncCommand.Create<CompletionState>(
                BeginCommand,
                CommandCanExecute,
                OnCommandCompletion,
                OnCommandFaulted);

            ProjectCommand.RegisterCommand(AsyncCommand);
            Logger.LogDebug($"{ServiceName} Command registered.");
        }

        protected void RegisterCancel()
        {
            Logger.LogDebug($"Registering Cancel {ServiceName} Command...");
            CancelProjectCommand.RegisterCommand(AsyncCommand.CancelCommand);
            Logger.LogDebug($"Cancel {ServiceName} Command registered.");
        }

        /// <summary>
        /// With ServiceName "Build", the beginning message is formatted with "Build" as its
        /// argument. Cancel is registered before OnCommand so it can be invoked for the whole run.
        /// </summary>
        private async Task<CompletionState> BeginCommand(CancellationToken cToken)
        {
            StatusBarNotifier.RefreshStatusBar();
            var status = string.Format(Messages_StatusBar.beginning, ServiceName);
            StatusBarNotifier.PostBusyMessage(status);
            RegisterCancel();
            return await OnCommand(cToken);
        }

        protected virtual void OnCommandCompletion(CompletionState result)
        {
            // Keeps the cancel registration paired with the one made in BeginCommand, so the next
            // run does not register it twice, also when the cleanup below throws.
            CancelProjectCommand.UnregisterCommand(AsyncCommand.CancelCommand);
            Logger.LogDebug($"Unregistered Cancel {ServiceName} Command.");
            // Subclass cleanup runs before the outcome is reported.
            OnCommandEnd();

            Logger.LogDebug($"{ServiceName} complete with result <{result}>");

            // OnCommandEnd has already run, so subclass cleanup happens whatever the result.
            switch (result)
            {
                case CompletionState.Success:
                {
                    var msg = string.Format(Messages_StatusBar.complete, ServiceName);
                    StatusBarNotifier.PostReadyMessage(msg);
                    break;
                }
                case CompletionState.Failed:
                {
                    var msg = string.Format(Messages_StatusBar.error_complete, ServiceName);
                    StatusBarNotifier.PostReadyMessage(msg);
                    break;
                }
                case CompletionState.Cancelled:
                {
                    var msg = string.Format(Messages_StatusBar.cancelled, ServiceName);
                    StatusBarNotifier.PostReadyMessage(msg);
                    break;
                }

                // A CompletionState outside the three cases throws here, after cancel was
                // unregistered and cleanup ran.
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        /// <summary>
        /// Receives the run's exceptions wrapped in one AggregateException.
        /// </summary>
        protected virtual void OnCommandFaulted(AggregateException excp)
        {
            // If cleanup itself fails, both faults are logged, cancel is unregistered and an exit
            // error shown, and the rest is skipped: the status bar is not updated.
            try
            {
                OnCommandEnd();
            }
            catch (Exception ex)
            {
                Logger.LogError($"Failed to execute {ServiceName} Command.", excp);
                Logger.LogError($"Failed to execute {ServiceName} Command.", ex);
                CancelProjectCommand.UnregisterCommand(AsyncCommand.CancelCommand);

                var caption = string.Format(Messages_MessageBox.aborted, ServiceName);
                MessageService.ShowExitError(caption);
                return;
            }

            // Normal fault path: the cancel registration is released just as in
            // OnCommandCompletion, then the aborted status is posted before the inner exceptions
            // are sorted.
            Logger.LogError($"Failed to execute {ServiceName} Command.", excp);
            CancelProjectCommand.UnregisterCommand(AsyncCommand.CancelCommand);
            Logger.LogDebug($"Unregistered {ServiceName} Cancel Command.");

            var stausMsg = string.Format(Messages_StatusBar.aborted, ServiceName);
            StatusBarNotifier.PostReadyMessage(stausMsg);

            // Build, Debug, Start and Stop exceptions go to PostErrorOutputMessage and count as
            // handled. Any other type shows the exit error and returns false. Handle then throws a
            // new AggregateException holding only those unhandled ones.
            excp.Handle(x =>
            {
                switch (x)
                {
                    case BuildException _:
                    case DebugException _:
                    case StartException _:
                    case StopException _:
                        {
                            PostErrorOutputMessage(x);
                            return true;
                        }
                    default:
                        var caption = string.Format(Messages_MessageBox.aborted, ServiceName);
                        MessageService.ShowExitError(caption);
                        return false;
                }
            });
        }

        /// <summary>
        /// Default does nothing; both the completion and fault paths call it.
        /// </summary>
        protected virtual void OnCommandEnd()
        {
        }
    }
}
