using System;
using System.Net.Sockets;

namespace BrivoVia.Infrastructure.Common
{
    /// <summary>
    /// Opens a TCP connection but gives up after a time limit instead of the system's long connect
    /// timeout.
    /// </summary>
    public static class TimeOutSocket
    {
        /// <summary>
        /// Throws TimeoutException when no connection is made within timeoutMilliseconds, and the
        /// socket's own exception when the connection is refused.
        /// </summary>
        public static TcpClient Connect(string host, int port, int timeoutMilliseconds)
        {
            var client = new TcpClient();
            try
            {
                if (!client.ConnectAsync(host, port).Wait(timeoutMilliseconds))
                {
                    throw new TimeoutException($"Connecting to {host}:{port} timed out after {timeoutMilliseconds} ms.");
                }
                return client;
            }
            catch (AggregateException ex) when (ex.InnerException != null)
            {
                client.Close();
                throw ex.InnerException;
            }
            catch
            {
                client.Close();
                throw;
            }
        }
    }
}
