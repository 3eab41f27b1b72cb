/*
 * Defines the binary header for management messages and the request, details and response classes
 * that carry it. The header uses explicit offsets, and MarshalFromArray and MarshalToArray copy it
 * between byte arrays and the struct through unmanaged memory. A request pairs a header with XML
 * data and runtime detail, and the details class adds a request mode and an object. A response
 * holds a header plus status, decline code, license, stop and runtime fields.
 */
using System;
using System.Runtime.InteropServices;
using BrivoVia.Infrastructure.Management;
using BrivoVia.Infrastructure.Types.Runtime.Melrevio.Common;

namespace BrivoVia.Infrastructure.Types.Runtime.Melrevio.Management
{
    /// <summary>
    /// Pack = 2 together with the explicit offsets puts each field at an even byte position from 0
    /// to 12.
    /// </summary>
    [StructLayout(LayoutKind.Explicit, Pack = 2)]
    public struct MelrevioManagementHeader
    {
        #region Public Fields

        [FieldOffset(0)]
        public UInt16 StartTag;

        [FieldOffset(2)]
        public UInt16 MessageSize;

        [FieldOffset(4)]
        public ManagementMessageId ManagementMessageId;

        [FieldOffset(6)]
        public UInt16 SequenceNumber;

        [FieldOffset(8)]
        public DataType DataType;

        [FieldOffset(10)]
        public UInt16 Revision;

        [FieldOffset(12)]
        public ResponseId ResponseId;

        /// <summary>
        /// Shares offset 12 with ResponseId, so setting either field changes the bytes that are
        /// read through the other.
        /// </summary>
        [FieldOffset(12)]
        public Char HandshakeMode;

        #endregion Public Fields

        #region Public Methods

        /// <summary>
        /// Copies only the first Marshal.SizeOf bytes, so a shorter array makes Marshal.Copy throw.
        /// Multi-byte fields are read in the host machine's byte order.
        /// </summary>
        public static MelrevioManagementHeader MarshalFromArray(Byte[] bytes)
        {
            var size = Marshal.SizeOf(typeof (MelrevioManagementHeader));
            var i = Marshal.AllocHGlobal(size);
            Marshal.Copy(bytes, 0, i, size);
            var result = (MelrevioManagementHeader) Marshal.PtrToStructure(i, typeof (MelrevioManagementHeader));
            Marshal.FreeHGlobal(i);
            return result;
        }

        /// <summary>
        /// Produces a new array of Marshal.SizeOf(this) bytes in the layout that MarshalFromArray
        /// reads.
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
    ///     Management command received from the runtime
    /// </summary>
    public class MelrevioManagementRequest
    {
        public RuntimeDetail      RuntimeDetail;
        public MelrevioManagementHeader     RequestHeader; // request header
        public string             Data; // data in xml format
    }

    /// <summary>
    ///     Management command received from the runtime
    /// </summary>
    public class MelrevioManagementRequestDetails
    {
        public MelrevioManagementRequest ManagementRequest; // request to handle
        public RequestMode            RequestMode;       // request mode
        public MelrevioObject            MelrevioObject;
    }

    /// <summary>
    ///     Management response
    /// </summary>
    public class MelrevioManagementResponse
    {
        public MelrevioManagementHeader     ResponseHeader; // response header

        public BrivoViaRteStatus         BrivoViaRteStatus;
        public RequestDeclinedErrorCodes RequestDeclinedErrorCode;
        public ResponseForLicense        LicneseResponse;
        public ResponseForStopRuntime    StopRuntimeResponse;
        public RuntimeDetail             RuntimeDetail;
    }
}
