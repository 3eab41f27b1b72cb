using Prism.Events;

namespace BrivoVia.Infrastructure.Events
{
    /// <summary>
    /// The application is closing.
    /// </summary>
    public class ApplicationExitEvent : PubSubEvent { }

    /// <summary>
    /// A project has been opened.
    /// </summary>
    public class ProjectOpenEvent : PubSubEvent { }

    /// <summary>
    /// The project of the given name has been closed.
    /// </summary>
    public class ProjectClosedEvent : PubSubEvent<string> { }

    /// <summary>
    /// The project explorer asks for its tool window to be shown.
    /// </summary>
    public class ActiveProjectToolBox : PubSubEvent { }

    /// <summary>
    /// The options have changed, so what depends on the settings is loaded again.
    /// </summary>
    public class OptionsChangedEvent : PubSubEvent { }

    /// <summary>
    /// The runtime extensions (service contracts) have been read again.
    /// </summary>
    public class ExtensionsChangedEvent : PubSubEvent { }

    /// <summary>
    /// Device named in the project explorer. The editors' own DeviceInfo (Name, DeviceId) is
    /// another class.
    /// </summary>
    public class DeviceInfo
    {
        public string DeviceName { get; set; }
        public string FilePath { get; set; }
    }
}
