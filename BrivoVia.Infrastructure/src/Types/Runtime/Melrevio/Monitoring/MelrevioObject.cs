namespace BrivoVia.Infrastructure.Types.Runtime.Melrevio.Monitoring
{
    /// <summary>
    /// What a monitoring message acts on.
    /// </summary>
    public enum MelrevioObject
    {
        /// <summary>
        /// Change to hexadecimal watch value
        /// </summary>
        Watches,

        /// <summary>
        /// Change to trigger event port 
        /// </summary>
        Ports
    }
}
