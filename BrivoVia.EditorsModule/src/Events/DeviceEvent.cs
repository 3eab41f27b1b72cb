using System;
using Prism.Events;
using System.Collections.Specialized;

namespace BrivoVia.EditorsModule.Events
{
    /// <summary>
    /// DeviceElementType is referenced without a Common using, so it comes from this namespace.
    /// </summary>
    public class DeviceEventPayload
    {
        public DeviceElementType Type;
        public Guid DeviceId;
        public String SourceFile;
        public String Element;
        public double DropX;
        public double DropY;
    }
    
    public class DeviceEvent : PubSubEvent<DeviceEventPayload> { }
    
    /// <summary>
    /// Events fired when the services collection of a device changes.
    /// </summary>
    public class DeviceServicesChangedEvent : PubSubEvent<DeviceServicesChangedPayload> { }

    /// <summary>
    /// Event holds the raw collection-change arguments, so subscribers see the added and removed
    /// items and the action.
    /// </summary>
    public class DeviceServicesChangedPayload
    {
        public Guid DeviceId; 
        public NotifyCollectionChangedEventArgs Event;
    }

    /// <summary>
    /// Events fired when the providers collection of a device changes.
    /// </summary>
    public class DeviceProvidersChangedEvent : PubSubEvent<DeviceProvidersChangedEventPayload> { }

    public class DeviceProvidersChangedEventPayload
    {
        public Guid DeviceId;
        public NotifyCollectionChangedEventArgs Event;
    }

    /// <summary>
    /// Event fired when the device name changes.
    /// </summary>
    public class DeviceRenamedEvent: PubSubEvent<DeviceInfo> { }

    public class DeviceInfo
    {
        public String Name;
        public Guid DeviceId;
    }

}
