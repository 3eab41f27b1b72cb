/*
 * Declares monitor request and response events. A request publishes a whole list of
 * InterfaceMonitorInfo entries at once, while each response carries a single entry with its value
 * and its Succeded and Forced flags.
 */
using System;
using System.Collections.Generic;
using BrivoVia.Infrastructure.Common;
using Prism.Events;

namespace BrivoVia.EditorsModule.Events
{
    public class InterfaceMonitorInfo
    {
        public MonitorRequestType RequestType;
        public Guid FunctionBlockId;
        public String EntryName;
        public String Value;
        public Boolean Succeded;
        public Boolean Forced;
    }

    public class InterfaceMonitorRequest : PubSubEvent<List<InterfaceMonitorInfo>> { }
    public class InterfaceMonitorResponse : PubSubEvent<InterfaceMonitorInfo> { }
}
