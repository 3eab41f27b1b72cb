using System;
using NetMQ;

namespace BrivoVia.DrmComm.MajordomoTypes.MdpCommons
{
    /// <summary>
    /// A log line of a Majordomo client, worker or broker.
    /// </summary>
    public class MdpLogEventArgs : EventArgs
    {
        public MdpLogEventArgs(string info)
        {
            Info = info;
        }

        public string Info { get; }
    }

    /// <summary>
    /// A reply to a request sent through IMdpClientAsync.Send: the reply's body frames, or the
    /// exception met instead (a reply that did not come within the client's timeout).
    /// </summary>
    public class MdpReplyEventArgs : EventArgs
    {
        public MdpReplyEventArgs(NetMQMessage reply, Exception exception = null)
        {
            Reply = reply;
            Exception = exception;
        }

        public NetMQMessage Reply { get; }

        public Exception Exception { get; }
    }
}
