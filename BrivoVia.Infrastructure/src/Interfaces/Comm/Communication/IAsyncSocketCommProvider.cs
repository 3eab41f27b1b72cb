/*
 * Generic socket contract for one runtime: connect to a runtime address, optionally as a test,
 * send raw request bytes, receive a response and disconnect, with a flag for the connection state.
 */
using BrivoVia.Infrastructure.Types.Runtime;

namespace BrivoVia.Infrastructure.Interfaces.Comm.Communication
{
    public interface IAsyncSocketCommProvider<T>
    {
        bool Connected { get; }
        void Connect(RuntimeDetail runtimeAddress, bool isTest = false);
        void SendRequest(byte[] request);
        void ReceiveResponse();
        void Disconnect();
        void VerifyAndRegisterCommHandler(RuntimeDetail runtimeDetail);
    }
}
