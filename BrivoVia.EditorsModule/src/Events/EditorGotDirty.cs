/*
 * Declares EditorGotDirty, a Prism event whose payload is a single Guid.
 */
using System;
using Prism.Events;

namespace BrivoVia.EditorsModule.Events
{
    public class EditorGotDirty : PubSubEvent<Guid> { }
}
