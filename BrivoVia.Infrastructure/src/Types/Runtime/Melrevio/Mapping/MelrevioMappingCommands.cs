using System;
using System.Runtime.InteropServices;

using BrivoVia.Editors.Infrastructure.MappingDefinition;
using BrivoVia.Infrastructure.Types.Runtime.Melrevio.Common;

namespace BrivoVia.Infrastructure.Types.Runtime.Melrevio.Mapping
{
    /// <summary>
    /// Same layout as the monitoring header, with MappingMessageId at offset 4. Moving an offset
    /// changes the bytes sent and received.
    /// </summary>
    [StructLayout(LayoutKind.Explicit, Pack = 2)]
    public struct MelrevioMappingHeader
    {
        #region Public Fields

        [FieldOffset(0)]
        public UInt16 StartTag;

        [FieldOffset(2)]
        public UInt16 MessageSize;

        [FieldOffset(4)]
        public MappingMessageId MappingMessageId;

        [FieldOffset(6)]
        public UInt16 SequenceNumber;

        [FieldOffset(8)]
        public DataType DataType;

        [FieldOffset(10)]
        public UInt16 Revision;

        [FieldOffset(12)]
        public ResponseId ResponseId;

        /// <summary>
        /// Shares offset 12 with ResponseId, so the last one written wins.
        /// </summary>
        [FieldOffset(12)]
        public Char HandshakeMode;

        #endregion Public Fields

        #region Public Methods

        /// <summary>
        /// Throws if bytes is null or shorter than the header. Only the leading header bytes are
        /// copied.
        /// </summary>
        public static MelrevioMappingHeader MarshalFromArray(Byte[] bytes)
        {
            var size = Marshal.SizeOf(typeof (MelrevioMappingHeader));
            var i = Marshal.AllocHGlobal(size);
            Marshal.Copy(bytes, 0, i, size);
            var result = (MelrevioMappingHeader) Marshal.PtrToStructure(i, typeof (MelrevioMappingHeader));
            Marshal.FreeHGlobal(i);
            return result;
        }

        /// <summary>
        /// Multi-byte fields come out in machine byte order, not a fixed network order.
        /// </summary>
        public Byte[] MarshalToArray()
        {
            var size = Marshal.SizeOf(this);
            var result = new Byte[size];
            var i = Marshal.AllocHGlobal(size);
            Marshal.StructureToPtr(this, i, true);
            Marshal.Copy(i, result, 0, size);
            Marshal.FreeHGlobal(i);
            return result;
        }

        #endregion Public Methods
    }

    /// <summary>
    ///     Mapping command received from the runtime
    /// </summary>
    public class MelrevioMappingRequest
    {
        public MelrevioMappingHeader Header;
        public string             XmlData;
        public RuntimeDetail      RuntimeDetail;
    }

    /// <summary>
    ///     Mapping command received from the runtime
    /// </summary>
    public class MelrevioMappingRequestDetails
    {
        public MelrevioMappingRequest MappingRequest; // request to handle
        public RequestMode         RequestMode;    // request mode
        public MelrevioObject         MelrevioObject;
    }

    /// <summary>
    ///     Mapping response
    /// </summary>
    public class MelrevioMappingResponse
    {
        public MelrevioMappingHeader Header;

        // RequestMode.DataContractBased
        public BrivoViaMapping    MappingData; // if request mode DataContractBased - response as a c# data contract

        // RequestMode.ByteBased
        public Byte[] ByteData; // if request mode ByteBased - byte data in xml format

        // RequestMode.StringBased
        public string XmlData; // if request mode StringBased - string data in xml format

        public RequestDeclinedErrorCodes RequestDeclinedErrorCode;
        public RuntimeDetail             RuntimeDetail;
    }
}
