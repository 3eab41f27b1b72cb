using BrivoVia.Infrastructure.Interfaces.Comm.Communication;

namespace BrivoVia.RuntimeComm.Services.Communication
{
    public class AsyncTcpSocketResponse
    {
        /// <summary>
        /// Each read fills a fixed 14-byte header buffer first.
        /// </summary>
        public const int HeaderBufferSize = 14;
        /// <summary>
        /// The data buffer holds 1518 bytes per read. The offset and remaining-length fields track
        /// progress through a message that spans several reads.
        /// </summary>
        public const int DataBufferSize = 1518;

        public const ushort StartTag = 0x50;

        public byte[] HeaderBuffer = new byte[HeaderBufferSize];
        public byte[] DataBuffer = new byte[DataBufferSize];
        public int MessageSize;
        public int DataOffset;
        public int RemainingDataLength;
        /// <summary>
        /// The header bytes read so far when a header comes in several reads.
        /// </summary>
        public int HeaderOffset;

        public IAsyncTcpSocket ReadSocket;
    }
}
