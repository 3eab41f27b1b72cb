namespace BrivoVia.Infrastructure.Types.Runtime.Melrevio.Common
{
    /// <summary>
    /// Stored as a ushort to match the wire field; None is explicitly zero.
    /// </summary>
    public enum DataType : ushort
    {
        /// <summary>
        /// Enum to specify no data type
        /// </summary>
        None = 0,

        /// <summary>
        /// Enum to specify DATA_TYPE_BINARY
        /// </summary>
        Binary,

        /// <summary>
        /// Enum to specify DATA_TYPE_XML
        /// </summary>
        Xml,

        /// <summary>
        /// Enum to specify DATA_TYPE_STRING
        /// </summary>
        String
    }
}
