/*
 * Implements a Majordomo client whose socket is touched only on its own poller thread. The
 * constructor connects a dealer socket and starts a poller over three sources: the socket, an
 * outgoing queue and a 100 ms timer. Send may be called from any thread; it frames the request and
 * queues it, and the poller thread sends it and records a deadline. Replies and timeouts both come
 * out as ReplyReady on the poller thread. Neither is tied to a particular request: each pending
 * request holds one deadline in a queue, in send order, and the oldest one is matched to the next
 * reply or timeout.
 */
using System;
using System.Collections.Generic;
using BrivoVia.DrmComm.MajordomoTypes.MdpCommons;
using NetMQ;
using NetMQ.Sockets;

namespace BrivoVia.DrmComm.MajordomoTypes.MdpClient
{
    /// <summary>
    /// Majordomo client (MDPC01) over a NetMQ dealer socket connected to a broker. Requests go out
    /// as [empty][MDPC01][service][body...] and replies come back in the same frames; sending and
    /// receiving run on the client's own poller thread, and each reply, or the timeout of the oldest
    /// request waiting for one, is raised as ReplyReady.
    /// </summary>
    public class MdpClientAsync : IMdpClientAsync
    {
        private readonly DealerSocket _socket;
        private readonly NetMQQueue<NetMQMessage> _outgoing = new NetMQQueue<NetMQMessage>();
        private readonly NetMQTimer _timer = new NetMQTimer(TimeSpan.FromMilliseconds(100));
        private readonly NetMQPoller _poller;
        /// <summary>
        /// Deadlines of sent requests, oldest first; touched only on the poller thread.
        /// </summary>
        private readonly Queue<DateTime> _expiries = new Queue<DateTime>();

        public MdpClientAsync(string address)
        {
            Address = address;
            // Gives each client instance a fresh random socket identity.
            Identity = Guid.NewGuid().ToByteArray();
            // Heartbeat interval times liveness, in milliseconds; a deadline is fixed when a
            // request is sent, so changing Timeout affects only later requests.
            Timeout = TimeSpan.FromMilliseconds(MdpConstants.HeartbeatIntervalInMilis * MdpConstants.HeartbeatLiveness);

            _socket = new DealerSocket();
            _socket.Options.Identity = Identity;
            // With zero linger, disposing the socket drops unsent messages instead of waiting for
            // them.
            _socket.Options.Linger = TimeSpan.Zero;
            _socket.Connect(address);
            _socket.ReceiveReady += OnReceiveReady;
            _outgoing.ReceiveReady += OnSendReady;
            _timer.Elapsed += OnTimer;
            _poller = new NetMQPoller { _socket, _outgoing, _timer };
            _poller.RunAsync();
        }

        public TimeSpan Timeout { get; set; }

        public string Address { get; }

        public byte[] Identity { get; }

        public event EventHandler<MdpReplyEventArgs> ReplyReady;

        public event EventHandler<MdpLogEventArgs> LogInfoReady;

        public void Send(string serviceName, NetMQMessage request)
        {
            // Push prepends, so the frames are pushed in reverse to end up as
            // [empty][MDPC01][service][body...].
            request.Push(serviceName);
            request.Push(MdpConstants.MdpClientHeader);
            request.PushEmptyFrame();
            _outgoing.Enqueue(request);
        }

        private void OnSendReady(object sender, NetMQQueueEventArgs<NetMQMessage> e)
        {
            // Drains every queued request in one pass, each getting its own deadline.
            while (_outgoing.TryDequeue(out var request, TimeSpan.Zero))
            {
                _socket.SendMultipartMessage(request);
                _expiries.Enqueue(DateTime.UtcNow + Timeout);
                // Frame 2 is the service name, after the empty frame and the header.
                Log($"Request sent to {request[2].ConvertToString()} at {Address}.");
            }
        }

        private void OnReceiveReady(object sender, NetMQSocketEventArgs e)
        {
            var reply = e.Socket.ReceiveMultipartMessage();
            if (reply.FrameCount < 3 || !reply[0].IsEmpty || reply[1].ConvertToString() != MdpConstants.MdpClientHeader)
            {
                Log($"Reply from {Address} is not a Majordomo client reply; dropped.");
                return;
            }
            // Removes the empty frame, then the header, then the service, leaving only the body
            // for the event.
            reply.Pop();
            reply.Pop();
            var service = reply.Pop().ConvertToString();
            // Guards against an empty queue, for instance for a reply whose deadline the timer has
            // already removed.
            if (_expiries.Count > 0)
            {
                _expiries.Dequeue();
            }
            Log($"Reply from {service} at {Address}.");
            ReplyReady?.Invoke(this, new MdpReplyEventArgs(reply));
        }

        private void OnTimer(object sender, NetMQTimerEventArgs e)
        {
            // At most the oldest deadline expires per 100 ms tick, so several expired requests are
            // reported one tick apart.
            if (_expiries.Count > 0 && _expiries.Peek() < DateTime.UtcNow)
            {
                _expiries.Dequeue();
                ReplyReady?.Invoke(this, new MdpReplyEventArgs(null, new TimeoutException($"No reply from {Address} within {Timeout}.")));
            }
        }

        private void Log(string info)
        {
            LogInfoReady?.Invoke(this, new MdpLogEventArgs(info));
        }

        public void Dispose()
        {
            // The poller is stopped first so its thread no longer uses the socket and queue when
            // they are disposed.
            _poller.Dispose();
            _socket.Dispose();
            _outgoing.Dispose();
        }
    }
}
