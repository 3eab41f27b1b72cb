namespace BrivoVia.Infrastructure.Types.Runtime.Melrevio.Common
{
    /// <summary>
    /// Codes start at 1 and increase by one, so reordering or inserting members changes the codes
    /// read from the runtime.
    /// </summary>
    public enum RequestDeclinedErrorCodes
    {
        /// <summary>
        /// Request header code in not having defined start tag
        /// </summary>
        InvalidStartTag = 1,

        /// <summary>
        /// Requested data type in not defined
        /// </summary>
        UnsupportedDataType,

        /// <summary>
        /// Requested message id is not defined
        /// </summary>
        InvalidMessageId,

        /// <summary>
        /// Request has XML but it is malformed
        /// </summary>
        MalformedXml,

        /// <summary>
        /// Unsupported revision number
        /// </summary>
        UnsupportedRevisionNumber,

        /// <summary>
        /// Boot file not found
        /// </summary>
        BootfileNotFound,

        /// <summary>
        /// Insufficient information present in boot file
        /// </summary>
        InsufficientInformationInBootFile,

        /// <summary>
        /// Application detail not available in request from PC tool
        /// </summary>
        ApplicationDetailNotAvailable,

        /// <summary>
        /// Duplicate instance of application
        /// </summary>
        DuplicateApplicationInstance,

        /// <summary>
        /// Application file not found
        /// </summary>
        ApplicationFileNotFound,

        /// <summary>
        /// Insufficient information in application definition
        /// </summary>
        InsufficientApplicationInformation,

        /// <summary>
        /// FBN details not available
        /// </summary>
        FbnDetailNotAvailable,

        /// <summary>
        /// FBT file not present
        /// </summary>
        FbtFileNotFound,
    }
}
