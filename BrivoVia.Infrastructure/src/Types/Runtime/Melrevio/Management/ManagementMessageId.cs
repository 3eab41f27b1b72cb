namespace BrivoVia.Infrastructure.Types.Runtime.Melrevio.Management
{
    /// <summary>
    /// Ids are the ASCII digits '1' to '8' (0x31 to 0x38) and are sent on the wire, so they must
    /// not be changed.
    /// </summary>
    public enum ManagementMessageId : ushort
    {
        /// <summary>
        /// Enum value to request loading of specified boot file by HBLOCK.
        /// </summary>
        LoadBootfile = 0x0031, // 1

        /// <summary>
        /// Enum value to request HBLOCK version.
        /// </summary>
        QueryVersion = 0x0032, // 2

        /// <summary>
        /// Enum value to request HBLOCK capabilities.
        /// </summary>
        QueryCapabilities = 0x0033, // 3

        /// <summary>
        /// Enum value to request HBLOCK supported FBs
        /// </summary>
        QuerySupportedFbs = 0x0034, // 4

        /// <summary>
        /// Enum value to request HBLOCK Pis.
        /// </summary>
        QueryPIs = 0x0035, // 5

        /// <summary>
        /// Enum value to request HBLOCK to start or stop actual execution of application/s
        /// </summary>
        QueryAppStatus = 0x0036, // 6

        /// <summary>
        /// Enum values to query HBLOCK for stopping runtime
        /// </summary>
        QueryStopRuntime = 0x0037, // 7

        /// <summary>
        /// Enum value to query HBLOCK's license status and update HMI
        /// </summary>
        QueryLicenseStatus = 0x0038, // 8
    }
}
