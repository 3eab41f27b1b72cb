using System;
using BrivoVia.Infrastructure.Types.Runtime;
using BrivoVia.Infrastructure.Types.Runtime.Melrevio.Monitoring;

namespace BrivoVia.Infrastructure.Extensions
{
    /// <summary>
    /// Converts between the monitoring request kinds and the message ids of the Melrevio
    /// monitoring channel.
    /// </summary>
    public static class MonitoringExtensions
    {
        /// <summary>
        /// The message that carries a request of this kind. A trigger is sent as a forced value on
        /// the event port; reading has no request of its own (the runtime pushes watch updates), so
        /// Read throws ArgumentOutOfRangeException.
        /// </summary>
        public static MonitoringMessageId ToMonitoringMessageId(this MonitorType monitorType)
        {
            switch (monitorType)
            {
                case MonitorType.AddWatch:
                    return MonitoringMessageId.AddSubscritpion;
                case MonitorType.RemoveWatch:
                    return MonitoringMessageId.RemoveSubscription;
                case MonitorType.Force:
                case MonitorType.Trigger:
                    return MonitoringMessageId.ForceValue;
                case MonitorType.RemoveForce:
                    return MonitoringMessageId.RemoveForce;
                case MonitorType.ClearAll:
                    return MonitoringMessageId.ClearAll;
                default:
                    throw new ArgumentOutOfRangeException(nameof(monitorType), monitorType, null);
            }
        }

        /// <summary>
        /// The request kind a message answers; a watch update counts as a read.
        /// </summary>
        public static MonitorType ToMonitoringType(this MonitoringMessageId messageId)
        {
            switch (messageId)
            {
                case MonitoringMessageId.AddSubscritpion:
                    return MonitorType.AddWatch;
                case MonitoringMessageId.RemoveSubscription:
                    return MonitorType.RemoveWatch;
                case MonitoringMessageId.ClearAll:
                    return MonitorType.ClearAll;
                case MonitoringMessageId.ForceValue:
                    return MonitorType.Force;
                case MonitoringMessageId.RemoveForce:
                    return MonitorType.RemoveForce;
                case MonitoringMessageId.WatchUpdate:
                    return MonitorType.Read;
                default:
                    throw new ArgumentOutOfRangeException(nameof(messageId), messageId, null);
            }
        }
    }
}
