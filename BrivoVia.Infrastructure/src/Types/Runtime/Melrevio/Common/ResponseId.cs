namespace BrivoVia.Infrastructure.Types.Runtime.Melrevio.Common
{
    /// <summary>
    /// Enum values to be sent with response data as the response ID for every message response.
    /// </summary>
    public enum ResponseId : ushort
    {
        /// <summary>
        /// Value 1, Request accepted.
        /// </summary>
        RequestAccepted = 1,

        /// <summary>
        /// Value 2, Request declined.
        /// </summary>
        RequestDeclined,
    }
}
