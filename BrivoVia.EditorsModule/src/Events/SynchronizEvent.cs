/*
 * Declares sync events. EDGetSyncData carries no payload, the two post events carry an untyped
 * object, and SynchronizData has no members.
 */
using System;
using Prism.Events;
using BrivoVia.Infrastructure.Common;

namespace BrivoVia.EditorsModule.Events
{
    class SynchronizData
    {
    }

    public class EDGetSyncData : PubSubEvent { }
    public class EDPostSyncData : PubSubEvent<Object> { }
    public class EDPostDeviceSyncData : PubSubEvent<Object> { }
}
