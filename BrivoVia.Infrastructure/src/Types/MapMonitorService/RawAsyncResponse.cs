/*
 * Carries one raw response as separate header and data byte arrays, together with its runtime.
 */
using BrivoVia.Infrastructure.Types.Runtime;

namespace BrivoVia.Infrastructure.Types.MapMonitorService
{
    public struct RawAsyncResponse
    {
        public RuntimeDetail RuntimeDetail;

        public byte[] HeaderBytes;

        public byte[] DataBytes;
    }
}
