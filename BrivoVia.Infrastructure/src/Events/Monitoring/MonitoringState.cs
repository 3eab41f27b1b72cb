/*
 * Two-valued switch telling whether monitoring is on or off.
 */
namespace BrivoVia.Infrastructure.Events.Monitoring
{
    public enum MonitoringState
    {
        On,
        Off
    }
}
