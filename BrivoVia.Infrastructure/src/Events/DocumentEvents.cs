using BrivoVia.Infrastructure.Common;
using Prism.Events;

namespace BrivoVia.Infrastructure.Events
{
    /// <summary>
    /// A document has become active or inactive.
    /// </summary>
    public class EDocumentActive : PubSubEvent<EDocumentActivePayload> { }

    public class EDocumentActivePayload
    {
        public bool Active { get; set; }
        public string SerializationId { get; set; }
        public DocumentType DocumentType { get; set; }
    }

    /// <summary>
    /// The content of the active document has changed.
    /// </summary>
    public class EDocumentChanged : PubSubEvent { }

    /// <summary>
    /// The selection in the active document has changed.
    /// </summary>
    public class EDocumentSelectionChanged : PubSubEvent { }

    /// <summary>
    /// Copy the selection of the active document of the given type.
    /// </summary>
    public class EDocumentCopy : PubSubEvent<DocumentType> { }

    public class EDocumentPaste : PubSubEvent { }

    public class EDocumentUndo : PubSubEvent { }

    public class EDocumentRedo : PubSubEvent { }

    /// <summary>
    /// The undo and redo stacks of the active editor have changed; a counter of zero disables its
    /// command.
    /// </summary>
    public class EDocumentEnableUndoCommand : PubSubEvent<UndoRedoEventCounter> { }

    public class UndoRedoEventCounter
    {
        public int UndoCounter { get; set; }
        public int RedoCounter { get; set; }
    }
}
