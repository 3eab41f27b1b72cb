using System;
using NetMQ;
namespace BrivoVia.DrmComm.MajordomoTypes.MdpCommons
{
    /// <summary>
    /// Sends requests by service name and raises ReplyReady when replies arrive, instead of
    /// blocking on a reply.
    /// </summary>
    public interface IMdpClientAsync : IDisposable
    {
        #region Properties

        /// <summary>
        /// Gets or sets the timeout to wait before considering a reply timed out.
        /// </summary>
        TimeSpan Timeout { get; set; }

        /// <summary>
        /// The Address that the client is bound to.
        /// Framed Address will be in the form of "tcp://IpAddress:Port"
        /// </summary>
        string Address { get; }

        /// <summary>
        /// The unique Id of this client
        /// </summary>
        byte[] Identity { get; }

        #endregion

        #region Functions/Methods

        /// <summary>
        /// Returns without waiting; the reply or a timeout comes through events.
        /// </summary>
        void Send(string serviceName, NetMQMessage request);

        #endregion

        #region Events

        /// <summary>
        /// Raised for each reply matched to a request sent through Send.
        /// </summary>
        event EventHandler<MdpReplyEventArgs> ReplyReady;

        event EventHandler<MdpLogEventArgs> LogInfoReady;

        #endregion
    }
}
