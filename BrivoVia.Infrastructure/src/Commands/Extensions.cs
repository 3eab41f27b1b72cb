namespace BrivoVia.Infrastructure.Commands
{
    /// <summary>
    /// Extension helpers of the commands namespace. AppMonitoringStart names this class through a
    /// using alias; no caller calls a member of it, so it holds none.
    /// </summary>
    public static class Extensions
    {
    }
}
