namespace BrivoVia.Infrastructure.Types.Runtime.Melrevio.Management
{
    /// <summary>
    /// Management object kinds, used to route requests and responses.
    /// </summary>
    public enum MelrevioObject
    {
        /// <summary>
        /// Object id corresponding to bootfile info request.
        /// </summary>
        BootFileInfo,

        /// <summary>
        /// Object id corresponding to queries of application status.
        /// </summary>
        QueryAppRequest,

        /// <summary>
        /// Object id corresponding to license status.
        /// </summary>
        QueryLicenseRequest,

        /// <summary>
        /// Object id corresponding to Query stop runtime requests.
        /// </summary>
        QueryStopRuntimeRequest
    }
}
