/*
 * Monitoring message ids stored as ushort; each value is the ASCII code of its comment's digit,
 * for example 0x0034 is '4'.
 */
namespace BrivoVia.Infrastructure.Types.Runtime.Melrevio.Monitoring
{
    public enum MonitoringMessageId : ushort
    {
        AddSubscritpion = 0x0031, // 1
        RemoveSubscription = 0x0032, // 2
        ClearAll = 0x0033, // 3
        ForceValue = 0x0034, // 4
        RemoveForce = 0x0035, // 5
        WatchUpdate = 0x0036, // 6
    }
}
