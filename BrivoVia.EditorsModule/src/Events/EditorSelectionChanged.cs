/*
 * Declares EditorSelectionChanged, a Prism event that publishes only a Guid.
 */
using System;
using Prism.Events;

namespace BrivoVia.EditorsModule.Events
{
    public class EditorSelectionChanged : PubSubEvent<Guid> { }
}
