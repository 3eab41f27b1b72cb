using System;
using Prism.Events;
using BrivoVia.Infrastructure.Common;

namespace BrivoVia.EditorsModule.Events
{
    /// <summary>
    /// Event is fired when a new app is being created
    /// so app dialog can retrieve its Id.
    /// </summary>
    public class AppChanged : PubSubEvent<Guid> { }

    /// <summary>
    /// IsChecked is the new state of the provider checkbox for the named service.
    /// </summary>
    public class ProviderInfo
    {
        public Guid AppId { get; set; }
        public string ServiceName { get; set; }
        public bool IsChecked { get; set; }
    }
    /// <summary>
    /// Event is fired a device service has its provider checkbox changed.
    /// </summary>
    public class AppProvidersChanged : PubSubEvent<ProviderInfo> { }

    /// <summary>
    /// Event notifies app dialog the enabled status of boot up service.
    /// </summary>
    public class BootUpEnabled : PubSubEvent<bool> { }
    /// <summary>
    /// The payload is the device platform the boot-up option applies to.
    /// </summary>
    public class ShowBootupOption : PubSubEvent<BrivoViaDevicePlatform> { }
}
