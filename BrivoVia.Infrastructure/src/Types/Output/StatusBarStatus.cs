namespace BrivoVia.Infrastructure.Types.Output
{
    /// <summary>
    /// List of possible status progress bar of status bar in Home view will represent.
    /// </summary>
    public enum StatusBarStatus
    {
        /// <summary>
        /// Set when IDE is idle.
        /// </summary>
        Ready,

        /// <summary>
        /// Set when IDE is performing user initiated operation.
        /// </summary>
        Busy
    }
}
