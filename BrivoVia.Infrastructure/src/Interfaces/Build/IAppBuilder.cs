/*
 * Declares the contract for the build command: callers run a build through a cancellable
 * asynchronous command that yields a completion state, and can read or set flags for existence,
 * progress and cancellation.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using BrivoVia.Infrastructure.Commands;
using BrivoVia.Infrastructure.Types.Output;
using BrivoVia.Infrastructure.Types.Runtime;

namespace BrivoVia.Infrastructure.Interfaces.Build
{
    /// <summary>
    /// Drives the building of the application.
    /// </summary>
    public interface IAppBuilder
    {
        bool BuildExists { get; }
        bool BuildCancel { get; set; }
        Task<CompletionState> OnCommand(CancellationToken cancellationToken);
        string AppsDirectory { get; }
        bool BuildIsExecuting { get; }

        /// <summary>
        /// The indent level defaults to zero when the caller leaves it out.
        /// </summary>
        void PostBuildOutputMessage(string message, OutputWindowMessageType type,
            int messageIndentLevel = 0);

        /// <summary>
        /// Maps each runtime detail to a list of name strings.
        /// </summary>
        Dictionary<RuntimeDetail, List<string>> RuntimeUniqueNamesMap { get; }

        bool BuildHadSuccessfullyExecuted();
    }
}
