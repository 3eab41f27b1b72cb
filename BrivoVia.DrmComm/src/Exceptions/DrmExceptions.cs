using System;

namespace BrivoVia.DrmComm.Exceptions
{
    /// <summary>
    /// The device runtime manager's file transfer worker refused or failed a request.
    /// </summary>
    public class FatpServerException : Exception
    {
        public FatpServerException(string message) : base(message) { }
        public FatpServerException(string message, Exception inner) : base(message, inner) { }
    }

    /// <summary>
    /// The device runtime manager's broker could not be reached or did not reply in time.
    /// </summary>
    public class FatpBrokerException : Exception
    {
        public FatpBrokerException(string message) : base(message) { }
        public FatpBrokerException(string message, Exception inner) : base(message, inner) { }
    }

    /// <summary>
    /// The IDE side could not make its request: no broker address set, or no built app to send.
    /// </summary>
    public class DrmClientException : Exception
    {
        public DrmClientException(string message) : base(message) { }
        public DrmClientException(string message, Exception inner) : base(message, inner) { }
    }
}
