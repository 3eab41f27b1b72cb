namespace BrivoVia.Infrastructure.Types.Runtime.Melrevio.Monitoring
{
    /// <summary>
    /// Stage of a monitoring request, used when reporting.
    /// </summary>
    public enum RequestMode
    {
        /// <summary>
        /// Add subscription request.
        /// </summary>
        Adding,

        /// <summary>
        /// Delete subscription request.
        /// </summary>
        Deleting,

        /// <summary>
        /// Force value request.
        /// </summary>
        Forcing,

        /// <summary>
        /// Trigger event request.
        /// </summary>
        Triggering,

        /// <summary>
        /// Delete all subscription request.
        /// </summary>
        DeletingAll,

        /// <summary>
        /// Reset subscription request.
        /// </summary>
        Resetting,
    }
}
