namespace BrivoVia.DrmComm.Fatp.FatpCommons
{
    /// <summary>
    /// One-byte command codes for file transfer; the numeric values are sent as is, so they must
    /// not change.
    /// </summary>
    public enum FatpCommand : byte
    {
        /// <summary>
        /// Retrieve the entire APP or FPA
        /// </summary>
        RetApp = 0x01,

        /// <summary>
        /// Retrieve a list of files
        /// </summary>
        RetFiles = 0x02,

        /// <summary>
        /// Get a file 
        /// </summary>
        Get = 0x03,

        /// <summary>
        /// Store a file
        /// </summary>
        Store = 0x04,
    }
}
