/*
 * Declares Prism events for application and device-connector actions. ApplicationEvent and
 * DeviceConnectorEvent share ApplicationEventPayload, which bundles an event type, app and element
 * ids, drop coordinates, function block naming and Guid, and an IOBlockTarget. The select and
 * change connector events carry the smaller ConnectorInfo of app, editor and connector Guids.
 */
using BrivoVia.Editors.Infrastructure.ABDefinition;
using BrivoVia.Infrastructure.Common;
using System;
using Prism.Events;

namespace BrivoVia.EditorsModule.Events
{
    public class ApplicationEventPayload
    {
        public ApplicationEventType Type;
        public Guid AppId;
        public String SourceFile;
        public double DropX;
        public double DropY;
        public String ElementQualifiedName;
        public Guid ElementId;
        public String FunctionBlockDesiredName;
        public String FunctionBlockOldName;
        public IOBlockTarget Target;
        public Guid FunctionBlockId;
    }

    public class ApplicationEvent : PubSubEvent<ApplicationEventPayload> { }

    public class DeviceConnectorEvent : PubSubEvent<ApplicationEventPayload> { }

    public class DeviceConnectorSelectEvent : PubSubEvent<ConnectorInfo> { }
    public class DeviceConnectorChangeEvent : PubSubEvent<ConnectorInfo> { }
    public class ConnectorInfo
    {
        public Guid AppId { get; set; }
        public Guid EditorId { get; set; }
        public Guid connecotrId { get; set; }
    }
}
