namespace BrivoVia.Infrastructure.Types.Runtime
{
    /// <summary>
    /// Kinds of monitoring request; each is turned into a runtime-specific message.
    /// </summary>
    public enum MonitorType
    {
        /// <summary>
        /// Event type in monitor service.
        /// Adding watch of a particular port type with provided resource
        /// </summary>
        AddWatch,

        /// <summary>
        /// Event type in monitor service.
        /// Removing watch of a particular port type with provided resource
        /// </summary>
        RemoveWatch,

        /// <summary>
        /// Event type in monitor service.
        /// Sending new value over port type
        /// </summary>
        Force,

        /// <summary>
        /// Event type in monitor service.
        /// Removing new value from port type
        /// </summary>
        RemoveForce,

        /// <summary>
        /// Event type in monitor service.
        /// Triggering event from event port
        /// </summary>
        Trigger,

        /// <summary>
        /// Event type in monitor service.
        /// Reading watched tags
        /// </summary>
        Read,

        /// <summary>
        /// Event type in monitor service.
        /// Clearing all watches
        /// </summary>
        ClearAll
    }
}
