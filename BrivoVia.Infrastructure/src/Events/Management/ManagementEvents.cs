using System.Collections.Generic;
using BrivoVia.Infrastructure.Types.Runtime;
using Prism.Events;

namespace BrivoVia.Infrastructure.Events.Management
{
    /// <summary>
    /// The running state of the listed app blocks has changed.
    /// </summary>
    public class AppBlockStatusChangedEvent : PubSubEvent<List<StartedAppBlocks>> { }
}
