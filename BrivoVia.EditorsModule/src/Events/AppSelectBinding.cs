/*
 * Declares AppSelectBinding, a Prism event whose BindingPayload names an app, a point and an event
 * by Guid.
 */
using System;
using Prism.Events;

namespace BrivoVia.EditorsModule.Events
{
    public class BindingPayload
    {
        public Guid AppId;
        public Guid PointId;
        public Guid EventId;
    }

    public class AppSelectBinding : PubSubEvent<BindingPayload> { }
}
