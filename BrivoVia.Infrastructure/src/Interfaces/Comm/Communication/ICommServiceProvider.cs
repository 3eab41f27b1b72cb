using System;
using BrivoVia.Infrastructure.Types.Runtime;

namespace BrivoVia.Infrastructure.Interfaces.Comm.Communication
{
    /// <summary>
    /// Connect returns the exception instead of throwing it; null means the connection succeeded.
    /// </summary>
    public interface ICommServiceProvider
    {
        RuntimeDetail RuntimeDetail { get; }
        void Disconnect();
        /// <summary>
        /// With waitResponse set to false, the returned string may not contain a reply; the
        /// callers that leave it out wait for the reply.
        /// </summary>
        string SendRequest(string destination, string request, bool waitResponse = true);
        bool Connected { get; }
        Exception Connect(RuntimeDetail runtimeAddress);
        void RegisterCommHandler(string uniqueRuntimeName);
    }
}
