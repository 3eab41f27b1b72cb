using System;
using System.CodeDom.Compiler;
using System.Xml.Serialization;
namespace BrivoVia.Editors.Infrastructure.MappingDefinition
{
    [Serializable]
    [GeneratedCode("System.Xml", "4.0.30319.34234")]
    public enum TagValueSource
    {
        /// <summary>
        /// The value lives in the map's own memory image.
        /// </summary>
        InternalMemory,

        /// <summary>
        /// The value comes from the runtime's mapper.
        /// </summary>
        Mapper,

        /// <summary>
        /// The value is the tag's own Value.
        /// </summary>
        Fixed
    }
}
