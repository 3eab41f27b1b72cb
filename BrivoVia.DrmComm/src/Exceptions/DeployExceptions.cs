using System;
using BrivoVia.Infrastructure.Exceptions;

namespace BrivoVia.DrmComm.Exceptions
{
    /// <summary>
    /// A transfer of built apps to a device that could not be done. As a deploy error it is
    /// posted to the output window when the command fails.
    /// </summary>
    public class TransferException : DebugException
    {
        public TransferException(string message) : base(message) { }
        public TransferException(string message, Exception inner) : base(message, inner) { }
    }

    /// <summary>
    /// A runtime that could not be launched on a device.
    /// </summary>
    public class LaunchException : DebugException
    {
        public LaunchException(string message) : base(message) { }
        public LaunchException(string message, Exception inner) : base(message, inner) { }
    }

    /// <summary>
    /// A launched runtime whose management port does not answer.
    /// </summary>
    public class RuntimeConnectException : DebugException
    {
        public RuntimeConnectException(string message) : base(message) { }
        public RuntimeConnectException(string message, Exception inner) : base(message, inner) { }
    }
}
