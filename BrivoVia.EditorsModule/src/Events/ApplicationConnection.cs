/*
 * Declares two Prism events, ApplicationConnection and DeviceConnection, that share the
 * ConnectorEventInfo payload. The payload holds connector, segment and point Guids, an event type,
 * an element name, a WPF Point value and the app Guid.
 */
using BrivoVia.Infrastructure.Common;
using System;
using Prism.Events;
using System.Windows;

namespace BrivoVia.EditorsModule.Events
{
    public class ConnectorEventInfo
    {
        public Guid ConnectorId;
        public Guid SegmentId;
        public AppConnectorEventType Type;
        public Guid PointId;
        public String ElementName;
        public Point PointValue;
        public Guid AppId;
    }

    public class ApplicationConnection : PubSubEvent<ConnectorEventInfo> { }

    public class DeviceConnection : PubSubEvent<ConnectorEventInfo> { }
}
