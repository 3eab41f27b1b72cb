using System;
using System.CodeDom.Compiler;
using System.Xml.Serialization;
namespace BrivoVia.Editors.Infrastructure.ABDefinition
{
    [Serializable]
    [GeneratedCode("System.Xml", "4.0.30319.34234")]
    public enum IOBlockTarget
    {
        /// <summary>
        /// Neither reads nor writes its data map.
        /// </summary>
        NONE,

        /// <summary>
        /// Reads its data map: the block's data flow into the application.
        /// </summary>
        IN,

        /// <summary>
        /// Writes its data map: the application's data flow out to it.
        /// </summary>
        OUT
    }
}
