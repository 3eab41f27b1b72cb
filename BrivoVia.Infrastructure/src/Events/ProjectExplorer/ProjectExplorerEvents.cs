using BrivoVia.Infrastructure.Common;
using Prism.Events;

namespace BrivoVia.Infrastructure.Events.ProjectExplorer
{
    /// <summary>
    /// The project file of the given path has been loaded.
    /// </summary>
    public class ProjectLoaded : PubSubEvent<string> { }

    /// <summary>
    /// The project has unsaved changes.
    /// </summary>
    public class ProjectModified : PubSubEvent<bool> { }

    /// <summary>
    /// A project element has been renamed on disk.
    /// </summary>
    public class ProjectReName : PubSubEvent<ProjectElementInfo> { }

    public class ProjectElementInfo
    {
        public string OldFilePath { get; set; }
        public string NewFilePath { get; set; }
        public ProjectElementType DocumentType { get; set; }
    }

    /// <summary>
    /// Open the document in an editor.
    /// </summary>
    public class DocumentOpen : PubSubEvent<DocumentInfo> { }

    public class DocumentAdded : PubSubEvent<DocumentInfo> { }

    public class DocumentRemoved : PubSubEvent<DocumentInfo> { }

    /// <summary>
    /// DocumentPath holds the old path, NewPath the new one.
    /// </summary>
    public class DocumentRenamed : PubSubEvent<DocumentInfo> { }

    public class DocumentSaved : PubSubEvent<DocumentInfo> { }

    public class DocumentInfo
    {
        public string DocumentPath { get; set; }
        public string NewPath { get; set; }
        public bool ReadOnly { get; set; }
        public ProjectElementType DocumentType { get; set; }
    }

    /// <summary>
    /// Select the named device in the open run environment editor of FilePath.
    /// </summary>
    public class SelectDevice : PubSubEvent<DeviceInfo> { }

    /// <summary>
    /// Open the named device in the run environment editor of FilePath.
    /// </summary>
    public class DeviceEditorActiveEvent : PubSubEvent<DeviceInfo> { }

    /// <summary>
    /// Open a monitor document.
    /// </summary>
    public class OpenMonitor : PubSubEvent<MonitorInfo> { }

    public class CloseMonitor : PubSubEvent<MonitorInfo> { }

    /// <summary>
    /// Asks the device that holds the element whose Guid is InstancePath to open its monitor.
    /// </summary>
    public class OpenMonitorRequest : PubSubEvent<MonitorInfo> { }

    public class MonitorInfo
    {
        public MonitorDocumentType Type { get; set; }
        public string DocumentPath { get; set; }
        public string InstancePath { get; set; }
        public string InstanceName { get; set; }
    }
}
