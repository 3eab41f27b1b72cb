using System;
using System.CodeDom.Compiler;
using System.Xml.Serialization;
namespace BrivoVia.Infrastructure.Common
{
    /// <summary>
    /// Which end of a connector a terminal is, in application blocks and in device apps alike.
    /// </summary>
    [Serializable]
    [GeneratedCode("System.Xml", "4.0.30319.34234")]
    public enum TerminalType
    {
        /// <summary>
        /// The end a connection starts from: an output.
        /// </summary>
        Source,

        /// <summary>
        /// The end a connection leads to: an input.
        /// </summary>
        Destination
    }
}
