/*
 * Three settable flags for execution, monitoring mode and monitoring-stopped state.
 */
namespace BrivoVia.Infrastructure.Interfaces.Comm.Monitoring
{
    public interface IConsoleWindow
    {
        bool IsExecuting { get; set; }

        bool IsMonitoringMode { get; set; }

        bool IsMonitoringModeStopped { get; set; }
    }
}
