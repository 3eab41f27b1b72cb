namespace BrivoVia.Infrastructure.Types.Runtime.Forte
{
    /// <summary>
    /// Stage of a Forte request, used to label its progress and errors.
    /// </summary>
    public enum DownloadMode
    {
        /// <summary>
        /// Creating Runtime object.
        /// </summary>
        Creating,

        /// <summary>
        /// Writing parameter to FB.
        /// </summary>
        Writing,

        /// <summary>
        /// Starting Runtime object.
        /// </summary>
        Starting,

        /// <summary>
        /// Cleaning Runtime object code.
        /// </summary>
        Cleaning,

        /// <summary>
        /// Stopping Runtime object.
        /// </summary>
        Stopping,

        /// <summary>
        /// Deleting Runtime object.
        /// </summary>
        Deleting,

        /// <summary>
        /// Adding force to Runtime object port.
        /// </summary>
        Forcing,

        /// <summary>
        /// Reading Runtime model data.
        /// </summary>
        Reading,

        /// <summary>
        /// Adding trigger event to Runtime object.
        /// </summary>
        Triggering,
    }
}
