using BrivoVia.Infrastructure.Types.Runtime;

namespace BrivoVia.Infrastructure.Types.MapMonitorService
{
    /// <summary>
    /// A map or tag change to send to the mapping channel of a runtime.
    /// </summary>
    public class MappingRequest
    {
        public RuntimeDetail RuntimeDetail { get; set; }

        public MapRequestType MapRequestType { get; set; }

        public string ProcessInterfaceName { get; set; }

        /// <summary>
        /// The map or tags as XML; null sends the header alone.
        /// </summary>
        public string XmlData { get; set; }
    }
}
