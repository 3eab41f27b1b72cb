namespace BrivoVia.Infrastructure.Types.Runtime.Melrevio.Mapping
{
    /// <summary>
    /// Stage of a mapping request, used when reporting.
    /// </summary>
    public enum RequestMode
    {
        /// <summary>
        /// Melrevio mapping creation request.
        /// </summary>
        Creating,

        /// <summary>
        /// Melrevio mapping update request.
        /// </summary>
        Updating,

        /// <summary>
        /// Melrevio mapping end request.
        /// </summary>
        Ending,

        /// <summary>
        /// Melrevio mapping deletion request.
        /// </summary>
        Deleting
    }
}
