using Prism.Events;

namespace BrivoVia.Infrastructure.Events.ProjectExplorer
{
    /// <summary>
    /// A run environment (configuration) of the project has changed.
    /// </summary>
    public class ConfigurationChangedEvent : PubSubEvent<ConfigurationInfo> { }

    public class ConfigurationInfo
    {
        public ConfigurationEventType EventType { get; set; }
        public string Name { get; set; }
        public string Path { get; set; }
    }

    public enum ConfigurationEventType
    {
        /// <summary>
        /// The project file has been written or reloaded.
        /// </summary>
        ProjectFileChanged,

        /// <summary>
        /// Path names the active run environment, or is null when there is none.
        /// </summary>
        ActiveConfiguration,

        /// <summary>
        /// The user asks for the run environment Name to become the active one.
        /// </summary>
        SetDefaultConfiguration
    }
}
