using System;
using System.CodeDom.Compiler;
using System.Xml.Serialization;
namespace BrivoVia.Editors.Infrastructure.MappingDefinition
{
    [Serializable]
    [GeneratedCode("System.Xml", "4.0.30319.34234")]
    public enum MemoryViewType
    {
        Byte,

        Bit
    }
}
