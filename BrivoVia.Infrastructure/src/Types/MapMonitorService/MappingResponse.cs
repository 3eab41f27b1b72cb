using System.Collections.Generic;
using BrivoVia.Editors.Infrastructure.MappingDefinition;
using BrivoVia.Infrastructure.Types.Runtime;

namespace BrivoVia.Infrastructure.Types.MapMonitorService
{
    /// <summary>
    /// A mapping update from a runtime: the map's name and its tags with their values.
    /// </summary>
    public class MappingResponse
    {
        public RuntimeRequestResult RequestResult { get; set; }

        /// <summary>
        /// Null when the response carried no XML.
        /// </summary>
        public List<Tag> Tags { get; set; }

        public string MapName { get; set; }
    }
}
