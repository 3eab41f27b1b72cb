/*
 * Declares tool-mode events for the application and device editors. Most of them carry
 * ToolEventInfo, which holds a ToolType, an app Guid, an endpoint qualified name, a mouse position
 * and connection ids. DeviceEnterToolMode alone takes a plain object.
 */
using BrivoVia.Infrastructure.Common;
using BrivoVia.Infrastructure.Interfaces;
using Prism.Events;
using System;
using System.Windows;

namespace BrivoVia.EditorsModule.Events
{
    public class EnterToolMode : PubSubEvent<ToolEventInfo> { }
    public class ExitToolMode : PubSubEvent <ToolEventInfo>{ }

    public class ToolEventInfo
    {
        public ToolType Type;
        public Guid appId;
        public string EndPointQualifiedName;
        public Point MousePoint;
        public Guid ConnectionId;
        public Guid ConnectionPointId;
    }

    public class ToolEvent : PubSubEvent<ToolEventInfo> { }
    
    public class DeviceEnterToolMode : PubSubEvent<Object> { }
    public class DeviceExitToolMode : PubSubEvent<ToolEventInfo> { }
    
    public class DeviceToolEvent : PubSubEvent<ToolEventInfo> { }

}
