namespace BrivoVia.Infrastructure.Types.Output
{
    /// <summary>
    /// Indent levels of output window messages; the value is the level.
    /// </summary>
    public enum OutputWindowIndentationType
    {
        None = 0
    }
}
