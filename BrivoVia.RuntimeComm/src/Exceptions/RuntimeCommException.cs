using System;

namespace BrivoVia.RuntimeComm.Exceptions
{
    /// <summary>
    /// A failure to connect to, send to or receive from a runtime.
    /// </summary>
    public class RuntimeCommException : Exception
    {
        public RuntimeCommException(string message) : base(message) { }
        public RuntimeCommException(string message, Exception inner) : base(message, inner) { }
    }
}
