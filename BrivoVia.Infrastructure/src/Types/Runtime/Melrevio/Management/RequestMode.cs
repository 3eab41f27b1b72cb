namespace BrivoVia.Infrastructure.Types.Runtime.Melrevio.Management
{
    /// <summary>
    /// Only a sending stage exists for management requests.
    /// </summary>
    public enum RequestMode
    {
        /// <summary>
        /// Sending request to Melrevio runtime.
        /// </summary>
        Sending
    }
}
