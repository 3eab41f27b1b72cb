using BrivoVia.Infrastructure.Types.Runtime;

namespace BrivoVia.Infrastructure.Types.MonitorService
{
    /// <summary>
    /// One port to watch, force or trigger. ApplicationName is qualified as device.app.block.
    /// </summary>
    public class MonitoringRequest
    {
        public MonitorType MonitorType { get; set; }

        public string ApplicationName { get; set; }

        public string FunctionBlockName { get; set; }

        public string PortName { get; set; }

        /// <summary>
        /// Value to force; null or empty when the request carries none.
        /// </summary>
        public string Value { get; set; }
    }
}
