/*
 * Writes the application's log through log4net, which the constructor configures from a watched
 * file before recording the Windows and BrivoVia versions. Each level method uses a log4net logger
 * named after the calling source file. It stores the caller's member name and line number in
 * log4net global context properties before writing, so a layout can print them. Log maps a Prism
 * category onto those level methods and ignores the priority.
 */
using BrivoVia.Infrastructure.Interfaces;
using BrivoVia.Infrastructure.Utilities;
using log4net;
using log4net.Config;
using log4net.Util;
using Prism.Logging;
using System;
using System.ComponentModel.Composition;
using System.IO;
using System.Runtime.CompilerServices;

namespace NorvaRio.Services
{
    /// <summary>
    /// Created using log4net. Not a catalog part: the bootstrapper exports the one it creates.
    /// </summary>
    public class BrivoViaLogger : IBrivoViaLogger
    {
        public BrivoViaLogger()
        {
            // ConfigureAndWatch applies the file now and reloads it when the file changes, so
            // logging levels can be altered without restarting.
            XmlConfigurator.ConfigureAndWatch(GetConfigFile());

            Log(string.Format("{0}", SystemInformation.WindowsVersion()), Category.Info, Priority.Medium);
            Log(string.Format("BrivoVia version: {0}", SystemInformation.BrivoViaVersion()), Category.Info, Priority.Medium);
        }

        private FileInfo GetConfigFile()
        {
            // A relative name, so the file is looked up in the process's current working
            // directory.
            return new FileInfo("logger.config");
        }

        /// <summary>
        /// Interface member, simply places to correct category
        /// </summary>
        /// <param name="message"></param>
        /// <param name="category"></param>
        /// <param name="priority"></param>
        public void Log(string message, Category category, Priority priority)
        {
            // Because these calls come from inside Log, the caller attributes capture this file
            // and member, so such entries are named "BrivoViaLogger" with member "Log".
            switch (category)
            {
                case Category.Info:
                    LogInfo(message);
                    break;
                case Category.Warn:
                    LogWarn(message);
                    break;
                case Category.Debug:
                    LogDebug(message);
                    break;
                case Category.Exception:
                    LogError(message);
                    break;
            }
        }

        public void LogDebug(string message, [CallerFilePath] string file = "", [CallerMemberName] string memberName = "",
            [CallerLineNumber] int lineNumber = 0)
        {
            // The logger name is the caller's file name without folder or extension, e.g. a path
            // ending in Views\MainView.cs gives "MainView".
            var logger = LogManager.GetLogger(Path.GetFileNameWithoutExtension(file));

            // These are set before the write so that the pattern layout renders them with this
            // entry.
            GlobalContext.Properties["MemberName"] = memberName;
            GlobalContext.Properties["LineNumber"] = lineNumber;

            logger.Debug(message);
        }

        public void LogInfo(string message, [CallerFilePath] string file = "", [CallerMemberName] string memberName = "",
            [CallerLineNumber] int lineNumber = 0)
        {
            var logger = LogManager.GetLogger(Path.GetFileNameWithoutExtension(file));

            GlobalContext.Properties["MemberName"] = memberName;
            GlobalContext.Properties["LineNumber"] = lineNumber;

            logger.Info(message);
        }

        public void LogWarn(string message, [CallerFilePath] string file = "", [CallerMemberName] string memberName = "",
            [CallerLineNumber] int lineNumber = 0)
        {
            var logger = LogManager.GetLogger(Path.GetFileNameWithoutExtension(file));

            GlobalContext.Properties["MemberName"] = memberName;
            GlobalContext.Properties["LineNumber"] = lineNumber;

            logger.Warn(message);
        }

        public void LogError(string message, Exception exception = null, [CallerFilePath] string file = "",
            [CallerMemberName] string memberName = "", [CallerLineNumber] int lineNumber = 0)
        {
            var logger = LogManager.GetLogger(Path.GetFileNameWithoutExtension(file));

            GlobalContext.Properties["MemberName"] = memberName;
            GlobalContext.Properties["LineNumber"] = lineNumber;

            // Exception may be null, in which case only the message is written.
            logger.Error(message, exception);
        }
    }
}
