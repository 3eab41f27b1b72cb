// Stand-in for Prism 6 (Prism.Logging): written from this project's callers; does the real work.
using System;
using System.Globalization;
using System.IO;

namespace Prism.Logging
{
    /// <summary>
    /// Kind of a log entry.
    /// </summary>
    public enum Category
    {
        Debug,
        Exception,
        Info,
        Warn
    }

    /// <summary>
    /// Priority of a log entry.
    /// </summary>
    public enum Priority
    {
        None,
        High,
        Medium,
        Low
    }

    /// <summary>
    /// The logger the bootstrapper and the application write to.
    /// </summary>
    public interface ILoggerFacade
    {
        void Log(string message, Category category, Priority priority);
    }

    /// <summary>
    /// Default logger: one line per entry on a text writer (the console unless one is given).
    /// </summary>
    public class TextLogger : ILoggerFacade
    {
        private readonly TextWriter _writer;

        public TextLogger() : this(Console.Out)
        {
        }

        public TextLogger(TextWriter writer)
        {
            _writer = writer ?? throw new ArgumentNullException(nameof(writer));
        }

        public void Log(string message, Category category, Priority priority)
        {
            _writer.WriteLine(string.Format(CultureInfo.InvariantCulture, "{0:yyyy-MM-dd HH:mm:ss} [{1}/{2}] {3}",
                DateTime.Now, category, priority, message));
        }
    }
}
