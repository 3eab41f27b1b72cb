/*
 * Declares the AppEvent Prism event, whose payload pairs an AppEventType and an app Guid with a
 * source file, an element name and drop coordinates.
 */
using BrivoVia.Infrastructure.Common;
using System;
using Prism.Events;

namespace BrivoVia.EditorsModule.Events
{
    public class AppEventPayload
    {
        public AppEventType Type;
        public Guid AppId;
        public String SourceFile;
        public String Element;
        public double DropX;
        public double DropY;
    }

    public class AppEvent : PubSubEvent<AppEventPayload> {}
}
