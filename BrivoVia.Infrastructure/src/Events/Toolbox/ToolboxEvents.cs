using BrivoVia.Infrastructure.Common;
using Prism.Events;

namespace BrivoVia.Infrastructure.Events.Toolbox
{
    /// <summary>
    /// A toolbox entry has been selected.
    /// </summary>
    public class ToolBoxSelectionChanged : PubSubEvent<ToolboxSelectionInfo> { }

    public class ToolboxSelectionInfo
    {
        public ToolBoxEntryType ItemType { get; set; }
        public string SourceFile { get; set; }
    }

    /// <summary>
    /// An editor has become active or inactive; the toolbox shows the parts that fit it.
    /// </summary>
    public class ToolBoxSelectionOnActiveEditor : PubSubEvent<EditorInfo> { }

    public class EditorInfo
    {
        public bool IsActive { get; set; }
        public ActiveEditorType EditorName { get; set; }
    }

    public enum ActiveEditorType
    {
        AppBlockEditor,
        Device
    }
}
