namespace BrivoVia.Infrastructure.Types.Output
{
    /// <summary>
    /// Severity of a message in the output window, in ascending order.
    /// </summary>
    public enum OutputWindowMessageType
    {
        /// <summary>
        /// Information type message
        /// </summary>
        Info,

        /// <summary>
        /// Warning type message
        /// </summary>
        Warn,

        /// <summary>
        /// Error type message
        /// </summary>
        Error,
    }
}
