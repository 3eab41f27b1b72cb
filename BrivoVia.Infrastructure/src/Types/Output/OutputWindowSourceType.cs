namespace BrivoVia.Infrastructure.Types.Output
{
    /// <summary>
    /// Type of user request which generate message to be displayed in output window.
    /// </summary>
    public enum OutputWindowSourceType
    {
        /// <summary>
        /// Build request type.
        /// </summary>
        Build,

        /// <summary>
        /// Deploy request type.
        /// </summary>
        Deploy,

        /// <summary>
        /// Kill request type.
        /// </summary>
        Kill,

        /// <summary>
        /// Start request type.
        /// </summary>
        Start,

        /// <summary>
        /// Stop request type.
        /// </summary>
        Stop,

        /// <summary>
        /// Go into or go out of monitoring mode request type.
        /// </summary>
        Monitoring,

        /// <summary>
        /// Mapping request type.
        /// </summary>
        Mapping,

        /// <summary>
        /// Project type request.
        /// </summary>
        Project,
    }
}
