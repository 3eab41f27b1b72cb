using System;
using System.Runtime.CompilerServices;
using Prism.Logging;

namespace BrivoVia.Infrastructure.Interfaces
{
    /// <summary>
    /// Prism logger with one method per level; the caller attributes tag each entry with the file,
    /// member and line that wrote it.
    /// </summary>
    public interface IBrivoViaLogger : ILoggerFacade
    {
        void LogDebug(string message, [CallerFilePath] string file = "", [CallerMemberName] string memberName = "",
            [CallerLineNumber] int lineNumber = 0);

        void LogInfo(string message, [CallerFilePath] string file = "", [CallerMemberName] string memberName = "",
            [CallerLineNumber] int lineNumber = 0);

        void LogWarn(string message, [CallerFilePath] string file = "", [CallerMemberName] string memberName = "",
            [CallerLineNumber] int lineNumber = 0);

        void LogError(string message, Exception exception = null, [CallerFilePath] string file = "",
            [CallerMemberName] string memberName = "", [CallerLineNumber] int lineNumber = 0);
    }
}
