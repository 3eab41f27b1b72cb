using System;
using System.CodeDom.Compiler;
using System.Xml.Serialization;
namespace BrivoVia.Infrastructure.Common
{
    /// <summary>
    /// The runtime that an application block is made for, stored by name in ApplicationBlock.Target.
    /// </summary>
    [Serializable]
    [GeneratedCode("System.Xml", "4.0.30319.34234")]
    public enum ApplicationBlockTarget
    {
        /// <summary>
        /// Runs on the core application runtime, the one that serves IO blocks.
        /// </summary>
        Core
    }
}
