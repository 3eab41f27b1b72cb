using System;
using System.CodeDom.Compiler;
using System.Xml.Serialization;
namespace BrivoVia.Editors.Infrastructure.ABDefinition
{
    [Serializable]
    [GeneratedCode("System.Xml", "4.0.30319.34234")]
    public enum SettingType
    {
        /// <summary>
        /// An input value that a device may change.
        /// </summary>
        Set,

        /// <summary>
        /// An input value locked in the application block.
        /// </summary>
        Seal
    }
}
