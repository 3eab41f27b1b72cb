using System;
using System.IO;

namespace BrivoVia.Infrastructure.Extensions
{
    public static class StreamExtensions
    {
        /// <summary>
        /// Writes the first count bytes of buffer at the stream's position.
        /// </summary>
        public static void Append(this MemoryStream stream, byte[] buffer, int count)
        {
            stream.Write(buffer, 0, count);
        }

        /// <summary>
        /// The bytes as hexadecimal pairs separated by spaces, for logs.
        /// </summary>
        public static string ToPrintString(this byte[] bytes)
        {
            return bytes == null ? string.Empty : BitConverter.ToString(bytes).Replace('-', ' ');
        }
    }
}
