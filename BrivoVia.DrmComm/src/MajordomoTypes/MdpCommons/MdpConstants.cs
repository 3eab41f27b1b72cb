/*
 * Holds shared Majordomo values: the heartbeat liveness count, the heartbeat interval in
 * milliseconds, and the client, file-transfer and worker header strings.
 */
namespace BrivoVia.DrmComm.MajordomoTypes.MdpCommons
{
    public static class MdpConstants
    {
        public const int HeartbeatLiveness = 4;
        public const int HeartbeatIntervalInMilis = 2500;
        public const string MdpClientHeader = "MDPC01";
        public const string FatpClientHeader = "FATPC01";
        public const string MdpWorkerHeader = "MDPW01";
    }
}
