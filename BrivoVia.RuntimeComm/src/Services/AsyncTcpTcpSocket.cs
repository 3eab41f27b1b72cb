using System;
using System.ComponentModel.Composition;
using System.Net;
using System.Net.Sockets;
using BrivoVia.Infrastructure.Interfaces.Comm.Communication;

namespace BrivoVia.RuntimeComm.Services
{
    /// <summary>
    /// NonShared gives every importer its own instance, and so its own socket; sockets are never
    /// pooled between connections.
    /// </summary>
    [Export(typeof(IAsyncTcpSocket))]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public class AsyncTcpTcpSocket : IAsyncTcpSocket
    {
        /// <summary>
        /// IPv4 only; connecting to an IPv6 endpoint fails in BeginConnect or EndConnect.
        /// </summary>
        readonly Socket _socket =
            new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);

        /// <summary>
        /// Checks whether the TCP socket connection is open.
        /// </summary>
        public bool Connected => _socket.Connected;

        /// <summary>
        /// Shutdown the socket connection.
        /// </summary>
        /// <param name="how"></param>
        public void Shutdown(SocketShutdown how)
        {
            // Throws once the socket has been closed; call before Close, not after.
            _socket.Shutdown(how);
        }

        /// <summary>
        /// Close the TCP socket.
        /// </summary>
        public void Close()
        {
            // Releases the socket; this wrapper cannot reconnect afterwards, so a new instance
            // must be imported.
            _socket.Close();
        }

        /// <summary>
        /// Begin asynchronous connection with remote endpoint.
        /// </summary>
        /// <param name="remoteEp"></param>
        /// <param name="callback"></param>
        /// <param name="state"></param>
        /// <returns></returns>
        public IAsyncResult BeginConnect(EndPoint remoteEp, AsyncCallback callback, object state)
        {
            // The callback runs on a thread-pool thread; EndConnect must be called there to
            // observe a connection failure.
            return _socket.BeginConnect(remoteEp, callback, state);
        }

        /// <summary>
        /// End asynchronous connection.
        /// </summary>
        /// <param name="asyncResult"></param>
        public void EndConnect(IAsyncResult asyncResult)
        {
            _socket.EndConnect(asyncResult);
        }

        /// <summary>
        /// Begin sending TCP data to the destination.
        /// </summary>
        /// <param name="buffer"></param>
        /// <param name="offset"></param>
        /// <param name="size"></param>
        /// <param name="socketFlags"></param>
        /// <param name="callback"></param>
        /// <param name="state"></param>
        /// <returns></returns>
        public IAsyncResult BeginSend(byte[] buffer, int offset, int size, SocketFlags socketFlags, AsyncCallback callback, object state)
        {
            // May send fewer bytes than size; the count returned by EndSend tells the caller how
            // much went out.
            return _socket.BeginSend(buffer, offset, size,socketFlags, callback, state);
        }

        /// <summary>
        /// End the asynchronous sending of TCP data.
        /// </summary>
        /// <param name="asyncResult"></param>
        /// <returns></returns>
        public int EndSend(IAsyncResult asyncResult)
        {
            return _socket.EndSend(asyncResult);
        }

        /// <summary>
        /// Begin receiving TCP data.
        /// </summary>
        /// <param name="buffer"></param>
        /// <param name="offset"></param>
        /// <param name="size"></param>
        /// <param name="socketFlags"></param>
        /// <param name="callback"></param>
        /// <param name="state"></param>
        /// <returns></returns>
        public IAsyncResult BeginReceive(byte[] buffer, int offset, int size, SocketFlags socketFlags, AsyncCallback callback, object state)
        {
          // Writes into buffer from offset on; an EndReceive result of zero means the peer closed
          // the connection.
          return _socket.BeginReceive(buffer,offset,size,socketFlags, callback, state);
        }

        /// <summary>
        /// End asynchronous receiving of TCP data.
        /// </summary>
        /// <param name="asyncResult"></param>
        /// <returns></returns>
        public int EndReceive(IAsyncResult asyncResult)
        {
            return _socket.EndReceive(asyncResult);
        }
    }
}
