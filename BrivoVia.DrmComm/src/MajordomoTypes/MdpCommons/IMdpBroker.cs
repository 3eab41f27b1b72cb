using System;

namespace BrivoVia.DrmComm.MajordomoTypes.MdpCommons
{
    /// <summary>
    /// Broker that routes requests between clients and workers and tracks peers with heartbeats.
    /// </summary>
    public interface IMdpBroker : IDisposable
    {
        #region Properties

        /// <summary>
        /// Gets the default interval that determines how often we send heartbeat messages.
        /// </summary>
        TimeSpan HeartbeatInterval { get; }

        /// <summary>
        /// The liveness property is the number of heartbeats a client or worker will miss before
        /// considering the remote peer dead and away.
        /// </summary>
        int HeartbeatLiveliness { get; set; }

        #endregion

        #region Events

        event EventHandler<MdpLogEventArgs> LogInfoReady;

        event EventHandler<MdpLogEventArgs> DebugInfoReady;

        #endregion

        #region Functions/Methods

        /// <summary>
        /// The overload without an endpoint uses a binding chosen by the implementation.
        /// </summary>
        void Bind();

        void Bind(string endpoint);

        /// <summary>
        /// Runs the broker; call after binding.
        /// </summary>
        void Run();

        #endregion  
    }
}
