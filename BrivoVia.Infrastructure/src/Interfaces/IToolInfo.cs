using BrivoVia.Infrastructure.Common;

namespace BrivoVia.Infrastructure.Interfaces
{
    /// <summary>
    /// Contract exposed by all views that provide additional tools to the application
    /// (e.g. analyze)
    /// </summary>
    public interface IToolInfo
    {
        /// <summary>
        /// Which kind of tool this view provides.
        /// </summary>
        ApplicationToolType ToolType { get; }
        string SourceFile { get; }
        string ToolName { get; }
    }
}
