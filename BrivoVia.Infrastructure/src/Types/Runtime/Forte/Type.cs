namespace BrivoVia.Infrastructure.Types.Runtime.Forte
{
    /// <summary>
    /// Forte object kind that a request acts on.
    /// </summary>
    public enum Type
    {
        /// <summary>
        /// Forte resource object.
        /// </summary>
        Resource,

        /// <summary>
        /// Function block object.
        /// </summary>
        Functionblock,

        /// <summary>
        /// Forte connection object.
        /// </summary>
        Connection,

        /// <summary>
        /// Watch object type.
        /// </summary>
        Watch,

        /// <summary>
        /// Parameter object type.
        /// </summary>
        Parameter,

        /// <summary>
        /// Function block object.
        /// </summary>
        Event,
    }
}
