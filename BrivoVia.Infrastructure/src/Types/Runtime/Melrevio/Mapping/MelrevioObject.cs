namespace BrivoVia.Infrastructure.Types.Runtime.Melrevio.Mapping
{
    /// <summary>
    /// Object kinds for mapping requests.
    /// </summary>
    public enum MelrevioObject
    {
        /// <summary>
        /// Melrevio map object type.
        /// </summary>
        Map,

        /// <summary>
        /// Melrevio tag object type.
        /// </summary>
        Tag
    }
}
