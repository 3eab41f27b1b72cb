using BrivoVia.Infrastructure.Common;

namespace BrivoVia.Infrastructure.Types.Runtime
{
    /// <summary>
    /// Where one runtime (an app on a device) runs. Two details are equal when they name the same
    /// runtime: same address, port, device and app; type, platform and panel layout are not
    /// compared, so details built in different places find each other as dictionary keys.
    /// </summary>
    public class RuntimeDetail
    {
        public string Ip { get; set; }

        /// <summary>
        /// Management port; monitoring and mapping use Port + 1 and Port + 2.
        /// </summary>
        public int Port { get; set; }

        public BrivoViaDevicePlatform Platform { get; set; }

        public string RuntimeName { get; set; }

        public string DeviceName { get; set; }

        public AppTarget RuntimeType { get; set; }

        /// <summary>
        /// Window bounds and grid of a user interface runtime, as written in the app; null when not
        /// set.
        /// </summary>
        public string RuntimeBounds { get; set; }

        public string RuntimeGrid { get; set; }

        public override bool Equals(object obj)
        {
            return obj is RuntimeDetail other
                   && Ip == other.Ip
                   && Port == other.Port
                   && DeviceName == other.DeviceName
                   && RuntimeName == other.RuntimeName;
        }

        public override int GetHashCode()
        {
            return System.HashCode.Combine(Ip, Port, DeviceName, RuntimeName);
        }

        public override string ToString()
        {
            return $"{DeviceName}.{RuntimeName} ({RuntimeType}, {Ip}:{Port})";
        }
    }
}
