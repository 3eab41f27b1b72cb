namespace BrivoVia.Infrastructure.Types.Runtime.Melrevio.Common
{
    /// <summary>
    /// Fixed values for the Melrevio message header; changing any of them breaks communication with
    /// the runtime.
    /// </summary>
    public struct MelrevioHeaderConstants
    {
        /// <summary>
        /// Constant value 0x0050 (P) = Header start tag
        /// </summary>
        public const ushort StartTag = 0x0050;

        /// <summary>
        /// Constant value 0x0100, Supported revision = 1
        /// </summary>
        public const ushort Revision = 0x0100;

        /// <summary>
        /// Constant value 0x31 --> ASCII value of '1'
        /// </summary>
        public const char HandShakeModeOn = '1';

        /// <summary>
        /// Constant value 0x30 --> ASCII value of '0'
        /// </summary>
        public const char HandShakeModeOff = '0';
    }
}
