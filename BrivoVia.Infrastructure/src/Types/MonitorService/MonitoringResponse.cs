using BrivoVia.Infrastructure.Types.Runtime;

namespace BrivoVia.Infrastructure.Types.MonitorService
{
    /// <summary>
    /// A runtime's answer for one port: the request it answers, or a watched value.
    /// </summary>
    public class MonitoringResponse
    {
        public MonitorType RequestType { get; set; }

        public string ApplicationName { get; set; }

        public string FunctionBlockName { get; set; }

        public string PortName { get; set; }

        public string Value { get; set; }

        public RuntimeRequestResult RequestResult { get; set; }

        public bool Forced { get; set; }
    }
}
