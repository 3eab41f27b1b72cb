namespace BrivoVia.Infrastructure.Types.Runtime
{
    /// <summary>
    /// List of possible results of Forte monitoring requests.
    /// </summary>
    public enum RuntimeRequestResult : ushort
    {
        /// <summary>
        /// Monitoring request was processed successfully.
        /// </summary>
        RequestAccepted = 1,

        /// <summary>
        /// Runtime declined the monitoring request.
        /// </summary>
        RequestDeclined,

        /// <summary>
        /// Connection to Runtime cannot be established.
        /// </summary>
        ConnectionFailed,

        /// <summary>
        /// Failure in sending the request to Runtime.
        /// </summary>
        RequestFailed,

        /// <summary>
        /// Failure in reading the Runtime response.
        /// </summary>
        ReadingFailed,
    }
}
