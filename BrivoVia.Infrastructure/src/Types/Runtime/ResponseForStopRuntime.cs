namespace BrivoVia.Infrastructure.Types.Runtime
{
    /// <summary>
    /// Answer to a stop query; Error means the stop was refused.
    /// </summary>
    public enum ResponseForStopRuntime
    {
        // Request accepted
        /// <summary>
        /// Runtime ready for stop
        /// </summary>
        Stop,

        // Request declined
        /// <summary>
        /// Runtime not ready for stop because Maple HBLOCK connection is active
        /// </summary>
        Error
    }
}
