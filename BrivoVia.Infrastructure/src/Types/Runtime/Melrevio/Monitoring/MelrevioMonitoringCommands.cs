using System;
using System.Runtime.InteropServices;
using BrivoVia.Infrastructure.Schemas.Monitoring;
using BrivoVia.Infrastructure.Types.Runtime.Melrevio.Common;

namespace BrivoVia.Infrastructure.Types.Runtime.Melrevio.Monitoring
{
    /// <summary>
    /// Explicit layout fixes the byte position of every field: 2-byte slots at offsets 0 to 10,
    /// then one shared slot at 12. The enum fields must fit in 16 bits or they spill into the next
    /// field.
    /// </summary>
    [StructLayout(LayoutKind.Explicit, Pack = 2)]
    public struct MelrevioMonitoringHeader
    {
        #region Public Fields

        [FieldOffset(0)]
        public UInt16 StartTag;

        [FieldOffset(2)]
        public UInt16 MessageSize;

        [FieldOffset(4)]
        public MonitoringMessageId MonitoringMessageId;

        [FieldOffset(6)]
        public UInt16 SequenceNumber;

        [FieldOffset(8)]
        public DataType DataType;

        [FieldOffset(10)]
        public UInt16 Revision;

        [FieldOffset(12)]
        public ResponseId ResponseId;

        /// <summary>
        /// HandshakeMode and ResponseId sit on the same bytes, so writing one overwrites the other.
        /// Set only the one this message uses.
        /// </summary>
        [FieldOffset(12)]
        public Char HandshakeMode;

        #endregion Public Fields

        #region Public Methods

        /// <summary>
        /// bytes must hold at least Marshal.SizeOf of the header, or Marshal.Copy throws. Any bytes
        /// past the header are ignored. Fields are read in machine byte order, so on x86 the pair
        /// 0x34 0x12 at offset 0 gives StartTag 0x1234.
        /// </summary>
        public static MelrevioMonitoringHeader MarshalFromArray(Byte[] bytes)
        {
            var size = Marshal.SizeOf(typeof (MelrevioMonitoringHeader));
            var i = Marshal.AllocHGlobal(size);
            Marshal.Copy(bytes, 0, i, size);
            var result = (MelrevioMonitoringHeader) Marshal.PtrToStructure(i, typeof (MelrevioMonitoringHeader));
            Marshal.FreeHGlobal(i);
            return result;
        }

        /// <summary>
        /// The output length equals the size MarshalFromArray reads, so the two round-trip.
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
    ///     Monitoring request received from the runtime
    /// </summary>
    public class MelrevioMonitoringRequest
    {
        public MelrevioMonitoringHeader     RequestHeader; // request header

        public BrivoViaMonitor MonitorData;
    }

    /// <summary>
    ///     Monitoring request received from the runtime
    /// </summary>
    public class MelrevioMonitoringRequestDetails
    {
        public MelrevioMonitoringRequest MonitoringRequest;    // request to handle
        public RequestMode            RequestMode;          // request mode
        public MelrevioObject            MelrevioObject;
    }

    /// <summary>
    ///     Monitoring response
    /// </summary>
    public class MelrevioMonitoringResponse
    {
        public MelrevioMonitoringHeader ResponseHeader;         // response header

        // RequestMode.ByteBased
        public Byte[] ByteData; // if request mode ByteBased - byte data in xml format

        // RequestMode.StringBased
        public string XmlString; // if request mode StringBased - string data in xml format

        // RequestMode.DataContractBased
        public BrivoViaMonitor     MonitorData;          // if request mode DataContractBased - response as a c# data contract

        public RequestDeclinedErrorCodes RequstDeclinedErrorCode;
    }
}
