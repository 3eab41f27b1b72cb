using System;
using System.Net;
using System.Net.Sockets;

namespace BrivoVia.Infrastructure.Interfaces.Comm.Communication
{
    /// <summary>
    /// The asynchronous socket calls that the runtime channels use, so that the socket can be
    /// replaced.
    /// </summary>
    public interface IAsyncTcpSocket
    {
        bool Connected { get; }

        void Shutdown(SocketShutdown how);

        void Close();

        IAsyncResult BeginConnect(EndPoint remoteEp, AsyncCallback callback, object state);

        void EndConnect(IAsyncResult asyncResult);

        IAsyncResult BeginSend(byte[] buffer, int offset, int size, SocketFlags socketFlags, AsyncCallback callback, object state);

        int EndSend(IAsyncResult asyncResult);

        IAsyncResult BeginReceive(byte[] buffer, int offset, int size, SocketFlags socketFlags, AsyncCallback callback, object state);

        int EndReceive(IAsyncResult asyncResult);
    }
}
