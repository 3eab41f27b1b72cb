namespace BrivoVia.Infrastructure.Types.MapMonitorService
{
    /// <summary>
    /// Numeric values are explicit and are sent to the runtime, so existing members must keep them.
    /// </summary>
    public enum MapRequestType
    {
        /// <summary>
        /// Variable event type to inform the HBlock to initialize a map
        /// </summary>
        CreateMap = 0,
        /// <summary>
        ///  Variable event type to inform the HBlock to create the specified tags
        /// </summary>
        CreateTags = 1,
        /// <summary>
        /// Variable event type to inform the HBlock to update the specified tags
        /// </summary>
        UpdateTags = 2,
        /// <summary>
        /// Type to confirm the end of the map
        /// </summary>
        EndMap = 3,
        /// <summary>
        /// Variable event type to inform the HBlock to delete the specified tags
        /// </summary>
        DeleteTags = 4
    }
}
