// Stand-in for Prism 6 (Prism.Logging): written from this project's callers.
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
}
