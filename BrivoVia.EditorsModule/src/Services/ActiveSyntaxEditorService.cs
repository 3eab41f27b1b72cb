/*
 * Keeps a map from document serialization id to its SyntaxEditor and announces which editor is
 * active. The constructor subscribes to registration and document-activation events on the event
 * aggregator, and both handlers end by publishing ActivateSyntaxEditorEvent. An editor must be
 * registered under an id before activating that document can announce it again; activations for
 * empty or unknown ids are dropped.
 */
using ActiproSoftware.Windows.Controls.SyntaxEditor;
using Prism.Events;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using BrivoVia.Infrastructure.Events;
using BrivoVia.Infrastructure.Events.Editors;

namespace BrivoVia.EditorsModule.Services
{
    [Export]
    public class ActiveSyntaxEditorService
    {
        /// <summary>
        /// Keyed by serialization id; a later registration under the same id replaces the earlier
        /// editor.
        /// </summary>
        private readonly Dictionary<string, SyntaxEditor> _registeredEditors;
        private readonly IEventAggregator _eventAggregator;

        [ImportingConstructor]
        public ActiveSyntaxEditorService(IEventAggregator eventAggregator)
        {
            _eventAggregator = eventAggregator;
            _registeredEditors = new Dictionary<string, SyntaxEditor>();
            _eventAggregator.GetEvent<RegisterSyntaxEditorEvent>().Subscribe(RegisterSyntaxEditorHandler);
            _eventAggregator.GetEvent<EDocumentActive>().Subscribe(ActiveDocumentChangedHandler);
        }

        /// <summary>
        /// Only activation is acted on, not deactivation; the stored editor is published again so
        /// listeners switch to it.
        /// </summary>
        private void ActiveDocumentChangedHandler(EDocumentActivePayload obj)
        {
            if (!obj.Active) return;
            if (string.IsNullOrEmpty(obj.SerializationId)) return;

            if (!_registeredEditors.ContainsKey(obj.SerializationId))
            {
                return;
            }
            var editor = _registeredEditors[obj.SerializationId];

            if (editor == null) return;


            _eventAggregator.GetEvent<ActivateSyntaxEditorEvent>().Publish(new SyntaxEditorPayload
            {
                SerializationId = obj.SerializationId,
                SyntaxEditor = editor
            });
        }

        private void RegisterSyntaxEditorHandler(SyntaxEditorPayload obj)
        {
            if (string.IsNullOrEmpty(obj.SerializationId)) return;



            // The type pattern fails for null, so a null editor is never stored.
            if (!(obj.SyntaxEditor is SyntaxEditor data)) return;

            if (_registeredEditors.ContainsKey(obj.SerializationId))
            {
                _registeredEditors[obj.SerializationId] = data;
            }
            else
            {
                _registeredEditors.Add(obj.SerializationId, data);
            }

            // Registering also counts as activating, so a newly registered editor becomes the
            // announced one at once.
            _eventAggregator.GetEvent<ActivateSyntaxEditorEvent>().Publish(new SyntaxEditorPayload
            {
                SerializationId = obj.SerializationId,
                SyntaxEditor = data
            });
        }
    }
}
