using System;
using System.Threading;
using NetMQ;

namespace BrivoVia.DrmComm.MajordomoTypes.MdpCommons
{
    /// <summary>
    /// Worker that answers requests forwarded by the broker.
    /// </summary>
    public interface IMdpWorker : IDisposable
    {
        #region Properties

        /// <summary>
        /// The default interval that determines how often we send heartbeat messages.
        /// </summary>
        TimeSpan HeartbeatDelay { get; set; }

        /// <summary>
        /// The default interval with which we try to reconnect when a broker goes silent.
        /// Each time we fail in a row we multiply this value by the failure count and wait.
        /// </summary>
        TimeSpan ReconnectDelay { get; set; }

        #endregion

        #region Functions/Methods

        /// <summary>
        /// Sends the given reply, which may be null on the first call, and waits for the next
        /// request until the token is cancelled.
        /// </summary>
        NetMQMessage Receive(NetMQMessage reply, CancellationToken cToken);

        #endregion

        event EventHandler<MdpLogEventArgs> LogInfoReady;
    }
}
