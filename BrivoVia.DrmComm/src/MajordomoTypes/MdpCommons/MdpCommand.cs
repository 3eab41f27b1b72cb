namespace BrivoVia.DrmComm.MajordomoTypes.MdpCommons
{
    /// <summary>
    /// Command kinds exchanged with the broker; order defines the underlying values, so append
    /// rather than insert.
    /// </summary>
    public enum MdpCommand
    {
        /// <summary>
        /// Not part of the MDP spec.  Used internally by the broker to kill a worker.
        /// </summary>
        Kill,

        /// <summary>
        /// Worker is ready
        /// </summary>
        Ready,

        /// <summary>
        /// Client request sent to broker, or broker forwards request to Worker
        /// </summary>
        Request,

        /// <summary>
        /// Client reply sent from Broker, or Worker reply sent to broker
        /// </summary>
        Reply,

        /// <summary>
        /// The heartbeat contains no meaningful information on it's own.  Use it to detect that
        /// a remote peer is still connected and using it's presence as a sign that the other is
        /// listening.
        /// </summary>
        Heartbeat,

        /// <summary>
        /// No information is required to disconnect, we just issue the command and communication
        /// stops with a broker or a worker.
        /// </summary>
        Disconnect
    }
}
