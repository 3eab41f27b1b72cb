using Prism.Events;

namespace BrivoVia.Infrastructure.Events.Editors
{
    /// <summary>
    /// A syntax editor has been created for the document of SerializationId.
    /// </summary>
    public class RegisterSyntaxEditorEvent : PubSubEvent<SyntaxEditorPayload> { }

    /// <summary>
    /// The syntax editor of the active document; search and replace work on it.
    /// </summary>
    public class ActivateSyntaxEditorEvent : PubSubEvent<SyntaxEditorPayload> { }

    public class SyntaxEditorPayload
    {
        public string SerializationId { get; set; }

        /// <summary>
        /// The editor control; every reader tests it for the SyntaxEditor type.
        /// </summary>
        public object SyntaxEditor { get; set; }
    }
}
