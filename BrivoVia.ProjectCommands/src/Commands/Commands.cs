/*
 * Shares one set of Prism composite commands across the program through public static fields. Most
 * long-running operations pair a result-returning async command with a plain cancel command.
 * ProjectServiceBase services register a child command on an async entry. They keep their cancel
 * child on the paired cancel entry only while a run is active. CommandsProxy is exported through
 * MEF and hands out the same static instances. It maps some entries under different names.
 */
using BrivoVia.Infrastructure.Commands;
using Prism.Commands;

using System.ComponentModel.Composition;

namespace BrivoVia.ProjectCommands.Commands
{
    /// <summary>
    /// Every field is public and writable, so reassigning one changes what each later reader,
    /// including CommandsProxy, gets from then on.
    /// </summary>
    public static class Commands
    {
        public static CompositeCommand ChangeConfiguration = new CompositeCommand();

        /// <summary>
        /// A service's child command is added here by ProjectServiceBase.RegisterCommands;
        /// executing the composite runs every registered child and each returns a CompletionState.
        /// </summary>
        public static AsyncCompositeCommand<CompletionState> BuildApps = new AsyncCompositeCommand<CompletionState>();
        /// <summary>
        /// The cancel entries hold a child only between BeginCommand and the completion or fault
        /// handler, so outside a run they have nothing of that service to invoke.
        /// </summary>
        public static CompositeCommand CancelBuildApps = new CompositeCommand();

        public static AsyncCompositeCommand<CompletionState> DeleteApps = new AsyncCompositeCommand<CompletionState>();
        public static CompositeCommand CancelDeleteApps = new CompositeCommand();

        public static AsyncCompositeCommand<CompletionState> DeployApps = new AsyncCompositeCommand<CompletionState>();
        public static CompositeCommand CancelDeployApps = new CompositeCommand();

        public static AsyncCompositeCommand<CompletionState> CleanDeploy = new AsyncCompositeCommand<CompletionState>();
        public static CompositeCommand CancelCleanDeploy = new CompositeCommand();

        public static AsyncCompositeCommand<CompletionState> TransferApps = new AsyncCompositeCommand<CompletionState>();
        public static CompositeCommand CancelTransferApps = new CompositeCommand();

        public static AsyncCompositeCommand<CompletionState> LaunchApps = new AsyncCompositeCommand<CompletionState>();
        public static CompositeCommand CancelLaunchApps = new CompositeCommand();

        public static AsyncCompositeCommand<CompletionState> KillLaunchedApps = new AsyncCompositeCommand<CompletionState>();
        public static CompositeCommand CancelKillLaunchedApps = new CompositeCommand();

        /// <summary>
        /// Start is the only async entry declared without a paired cancel command.
        /// </summary>
        public static AsyncCompositeCommand<CompletionState> Start = new AsyncCompositeCommand<CompletionState>();

        /// <summary>
        /// These entries return no CompletionState.
        /// </summary>
        public static CompositeCommand MonitoringStart = new CompositeCommand();
        public static CompositeCommand MonitoringStop = new CompositeCommand();
        public static CompositeCommand AttachToApps = new CompositeCommand();
        public static CompositeCommand DetachFromApps = new CompositeCommand();

        public static CompositeCommand StopApplications = new CompositeCommand();
        public static CompositeCommand CancelOperation = new CompositeCommand();  
    }

    /// <summary>
    /// Each property reads the static field on every access rather than caching it, so the proxy
    /// always reflects the field's current value; being virtual, a subclass can return other
    /// commands.
    /// </summary>
    [Export]
    public class CommandsProxy
    {
        public virtual CompositeCommand ChangeConfiguration => Commands.ChangeConfiguration;

        public virtual AsyncCompositeCommand<CompletionState> BuildApps => Commands.BuildApps;
        public virtual CompositeCommand CancelBuildApps => Commands.CancelBuildApps;

        public virtual AsyncCompositeCommand<CompletionState> DeleteApps => Commands.DeleteApps;
        public virtual CompositeCommand CancelDeleteApps => Commands.CancelDeleteApps;

        /// <summary>
        /// Deploy runs the launch, which transfers (and builds) first when needed; nothing
        /// registers on Commands.DeployApps.
        /// </summary>
        public virtual AsyncCompositeCommand<CompletionState> DeployApps => Commands.LaunchApps;

        public virtual AsyncCompositeCommand<CompletionState> CleanDeploy => Commands.CleanDeploy;
        public virtual CompositeCommand CancelCleanDeploy => Commands.CancelCleanDeploy;

        /// <summary>
        /// Named for deployed apps but returns the launched-apps kill command.
        /// </summary>
        public virtual AsyncCompositeCommand<CompletionState> KillDeployedApps => Commands.KillLaunchedApps;
        /// <summary>
        /// Sits among the kill entries but returns the deploy cancel command; TransferApps and the
        /// transfer and launch cancels have no property here.
        /// </summary>
        public virtual CompositeCommand CancelDeployApps => Commands.CancelDeployApps;

        public virtual AsyncCompositeCommand<CompletionState> Start => Commands.Start;

        public virtual CompositeCommand AttachToApps => Commands.AttachToApps;
        public virtual CompositeCommand DetachFromApps => Commands.DetachFromApps;

        public virtual CompositeCommand StopApplications => Commands.StopApplications;
        public virtual CompositeCommand MonitoringStop => Commands.MonitoringStop;
        public virtual CompositeCommand MonitoringStart => Commands.MonitoringStart;

        public virtual CompositeCommand CancelOperation => Commands.CancelOperation;
    }
}
