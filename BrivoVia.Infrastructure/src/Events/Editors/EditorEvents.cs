using BrivoVia.Infrastructure.Common;
using Prism.Events;

namespace BrivoVia.Infrastructure.Events.Editors
{
    /// <summary>
    /// An element has been renamed in an editor; open documents update their references.
    /// </summary>
    public class RenameElement : PubSubEvent<ApplicationElementInfo> { }

    public class ApplicationElementInfo
    {
        public RenameEditorType EditorType { get; set; }
        public RenamedElementType ElementType { get; set; }
        public string OldName { get; set; }
        public string NewName { get; set; }
        public string parentElementName { get; set; }
    }

    /// <summary>
    /// An element has been added to or deleted from an editor; open documents update their
    /// references.
    /// </summary>
    public class ElementModified : PubSubEvent<ModifiedElementInfo> { }

    public class ModifiedElementInfo
    {
        public ModifiedEventType EventType { get; set; }
        public ModifiedEditorType EditorType { get; set; }
        public ModifiedElementType ElementType { get; set; }
        public string OldName { get; set; }
        public string parentElementName { get; set; }
    }

    /// <summary>
    /// The run environment editor of the given name goes back to its start page.
    /// </summary>
    public class RunEnvironmentGoBackNavigation : PubSubEvent<string> { }
}
