namespace BrivoVia.DrmComm.MajordomoTypes.MdpCommons
{
    /// <summary>
    /// Status codes modelled on HTTP classes: 2xx success, 3xx pending, 4xx unknown service, 5xx
    /// worker failure.
    /// </summary>
    public enum MmiCode
    {
        /// <summary>
        /// The service request is successfully received and processed
        /// </summary>
        Ok = 200,

        /// <summary>
        /// The reply is to be expected anytime, it's up to client to re-send request or not
        /// </summary>
        Pending = 300,

        /// <summary>
        /// The service request is not identified by the broker. e.g. it's not in the service registry.
        /// </summary>
        Unknown = 400,

        /// <summary>
        /// The service request is identified by the Broker, but worker is failed to process it.
        /// </summary>
        Failure = 501
    }
}
