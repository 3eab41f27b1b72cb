using BrivoVia.Infrastructure.Events;
using BrivoVia.Infrastructure.Events.Mapping;
using BrivoVia.Infrastructure.Extensions;
using BrivoVia.Infrastructure.Interfaces;
using BrivoVia.Infrastructure.Interfaces.Comm.Communication;
using BrivoVia.Infrastructure.Interfaces.Comm.Management;
using BrivoVia.Infrastructure.Interfaces.Comm.Monitoring;
using BrivoVia.Infrastructure.Types.CommHandlerTypes;
using BrivoVia.Infrastructure.Types.MapMonitorService;
using BrivoVia.Infrastructure.Types.Runtime;
using BrivoVia.RuntimeComm.Exceptions;
using BrivoVia.RuntimeComm.Messages.MelrevioMessages;
using Prism.Events;
using System;
using System.ComponentModel.Composition;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace BrivoVia.RuntimeComm.Services.Communication
{
    [Export(typeof(IAsyncSocketCommProvider<>))]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public class AsyncSocketCommProvider<T> : IAsyncSocketCommProvider<T> 
    {
        private readonly IDependency _dependency;
        private const int ActualHeaderSize = 14;
        private const int AdjustedHeaderSize = 10;
        private const int Timeout = 3000;
        private IAsyncTcpSocket _socket2Runtime;

        private readonly ManualResetEvent[] _socketStates = { 
            new ManualResetEvent(false), new ManualResetEvent(false) };
        private Exception _socketException;

        private readonly Func<Stopwatch, int, bool> _timeOutFunc = (stopWatch, timeOut) =>
        {
            stopWatch.Start();
            return stopWatch.ElapsedMilliseconds > timeOut;
        };

        private readonly IMessageService _messageService;
        private readonly IEventAggregator _eventAggregator;
        private RuntimeDetail _runtimeDetail;
        private IBrivoViaLogger _logger;

        #region ctor

        [ImportingConstructor]
        public AsyncSocketCommProvider(IDependency dependency)            
        {
            _dependency = dependency;
            _eventAggregator = _dependency.Resolve<IEventAggregator>();            
            _eventAggregator.GetEvent<ProjectClosedEvent>().Subscribe(Disconnect, ThreadOption.BackgroundThread);            
            _messageService = _dependency.Resolve<IMessageService>();
            _logger = _dependency.Resolve<IBrivoViaLogger>();
            _logger.LogDebug($"Service dependencies successfully resolved.");
        }

        #endregion ctor


        #region Properties


        /// <summary>
        /// Returns if socket is connected to runtime.
        /// </summary>
        public bool Connected => _socket2Runtime != null && _socket2Runtime.Connected;

        #endregion Properties

        
        #region Connection and Disconnection Methods



        /// <summary>
        /// Connect TcpSocket to MELREVIO
        /// </summary>
        public void Connect(RuntimeDetail runtimeDetail, bool isTest = false)
        {            
            _logger.LogDebug($"Connecting to <{runtimeDetail}> with isTest <{isTest}>");
            _runtimeDetail = runtimeDetail;
            Connect(isTest);
        }

        private void Connect(bool isTest = false)
        {
            //Parse ip from runtimeDetail. If parsing failed, resolve using dns.
            var ipAsString = _runtimeDetail.Ip;
            if (!IPAddress.TryParse(ipAsString, out var ip))
            {
                try
                {
                    ip = Dns.GetHostEntry(ipAsString).AddressList.First(addr => addr.AddressFamily == AddressFamily.InterNetwork);
                }
                catch (Exception)
                {
                    throw new RuntimeCommException(String.Format(MelrevioSocketMessages.connect_failed, _runtimeDetail));
                }
                
            }

            //Port is the communication port of the runtime
            var port = _runtimeDetail.Port;

            //If monitorprovider, port is registration port + 1
            if (typeof(T) == typeof(MonitoringCommHandler))
            {
                port = _runtimeDetail.Port + 1;
            }
            else if (typeof(T) == typeof(MappingCommHandler))
            {
                port = _runtimeDetail.Port + 2;
            }
            //Prepare the remote end point
            var remoteEp = new IPEndPoint(ip, port);
            
            //Initialize the connection socket
            _socket2Runtime = _dependency.Resolve<IAsyncTcpSocket>();            
            _socketStates[0].Reset();
            _logger.LogDebug($"Calling BeginConnect to runtimeDetail <{_runtimeDetail}>...");
            _logger.LogDebug($"Type of provider is <{typeof(T)}>...");
            if (!isTest)
            {
                _socket2Runtime.BeginConnect(remoteEp, ConnectCallBack, _socket2Runtime);
            }
            else
            {
                _socket2Runtime.BeginConnect(remoteEp, TestConnectCallBack, _socket2Runtime);
            }

            //Wait till connect achieves the final state.
            if (_socketStates[0].WaitOne(Timeout, false))
            {
                //Failure scenario
                if (_socketException != null)
                {
                    throw new RuntimeCommException(String.Format(
                        MelrevioSocketMessages.connect_failed, _runtimeDetail), _socketException);
                }

                //Success Scenario as _sockException is null
                //No need to do anything in this scenario since
                //ConnectCallBack already started receiving data.
            }
            else
            {
                //If it times out, raise a timeout exception.
                throw new RuntimeCommException(
                    string.Format(MelrevioSocketMessages.connect_timeout, _runtimeDetail));
            }
        }

        private void Disconnect(string dummy)
        {
            Disconnect();
        }

        /// <summary>
        /// Disconnect the TcpSocket
        /// </summary>
        public void Disconnect()
        {
            if (_socket2Runtime == null 
                || !_socket2Runtime.Connected)
            {
                return;
            }

            _logger.LogDebug($"Shutting down existing socket to runtime <{_runtimeDetail}>...");
            _socket2Runtime.Shutdown(SocketShutdown.Both);
            _socket2Runtime.Close();            
            _logger.LogDebug($"Checking to see if socket was closed to runtime <{_runtimeDetail}>...");
            //Wait till the socket gets closed
            do
            {
                //Keep on waiting until it is disconnected or stop when it times out
            } while (!_socket2Runtime.Connected && _timeOutFunc(new Stopwatch(),Timeout));
            
            if (_socket2Runtime.Connected)
            {
                _logger.LogError($"Could not close connection to runtime <{_runtimeDetail}>");
                throw new RuntimeCommException(string.Format(
                    MelrevioSocketMessages.close_failed,_runtimeDetail));
            }            
            _logger.LogDebug($"Socket connection was closed to runtime <{_runtimeDetail}>");
        }

        #endregion Connection and Disconnection Methods

        /// <summary>
        /// Callback private method for BeginConnect in Connect method
        /// </summary>
        private void TestConnectCallBack(IAsyncResult connectResult)
        {
            try
            {
                //Complete the connection
                _logger.LogDebug($"Test connect successful to <{_runtimeDetail}>.");
                _socketException = null;
                ((IAsyncTcpSocket)connectResult.AsyncState).EndConnect(connectResult);
            }
            catch (SocketException ex)
            {
                _logger.LogError($"Test connect failed to <{_runtimeDetail}>.",ex);                
                _socketException = ex;
            }
            finally
            {
                _socketStates[0].Set();
            }
        }

        /// <summary>
        /// Callback private method for BeginConnect in Connect method
        /// </summary>
        private void ConnectCallBack(IAsyncResult connectResult)
        {
            try
            {
                //Complete the connection
                _logger.LogDebug($"Connect successful to <{_runtimeDetail}>.");
                _socketException = null;
                ((IAsyncTcpSocket)connectResult.AsyncState).EndConnect(connectResult);
                _logger.LogDebug($"Subscribing to response from <{_runtimeDetail}>...");
                //Subscribe to response from MELREVIO                
                ReceiveResponse();
                _logger.LogDebug($"Successfuly subscribed to response from <{_runtimeDetail}>.");                
            }
            catch (Exception ex)
            {
                _logger.LogError($"Error connecting to <{_runtimeDetail}",ex);                
                _socketException = ex;
            }
            finally
            {
                _socketStates[0].Set();
            }
        }

        #region Send Request Methods

        /// <summary>
        /// Send request to the MELREVIO
        /// </summary>
        /// <param name="requestBytes">Byte array of request</param>
        public void SendRequest(Byte[] requestBytes)
        {
            try
            {
                if (!Connected)
                {
                    //Connect in synchronous mode
                    Connect();
                }

                _socketStates[1].Reset();
                _socketException = null;
                _logger.LogDebug($"Calling BeginSend to <{_runtimeDetail}>...");
                _socket2Runtime.BeginSend(requestBytes, 0, requestBytes.Length, SocketFlags.None, SendCallBack, _socket2Runtime);
                if(!_socketStates[1].WaitOne(Timeout, false))
                {
                    _socketException = new TimeoutException();
                }
                if (_socketException != null)
                {
                    throw new RuntimeCommException(
                        string.Format(MelrevioSocketMessages.send_timeout, _runtimeDetail), _socketException);
                }
            }
            catch (SocketException sockEx)
            {
                _logger.LogError("Error sending request...disconnecting...", sockEx);                
                Disconnect();
                throw new RuntimeCommException(
                    string.Format(MelrevioSocketMessages.send_failed, _runtimeDetail), sockEx);
            }
        }        


        /// <summary>
        /// Callback private method for BeginSend 
        /// </summary>
        private void SendCallBack(IAsyncResult sendResult)
        {
            try
            {
                // Complete sending the data to the remote device.  
                _logger.LogDebug($"Send successful to <{_runtimeDetail}>");                
                var bytesSent = ((IAsyncTcpSocket)sendResult.AsyncState).EndSend(sendResult);
                _logger.LogDebug($"Sent <{bytesSent}> bytes to <{_runtimeDetail}>)");                
            }
            catch (SocketException socketEx)
            {
                _logger.LogDebug($"Send failed to <{_runtimeDetail}>");
                _socketException = socketEx;
                Disconnect();
            }
            finally
            {
                _socketStates[1].Set();
            }
        }

        #endregion Send Request Methods

        #region Receive Methods

        /// <summary>
        /// Asynchronously receives response from the remote end point.
        /// </summary>
        public void ReceiveResponse()
        {
            if (!Connected)
            {
                return;
            }
            try
            {
                var responseAsyncState = new AsyncTcpSocketResponse { ReadSocket = _socket2Runtime };
                _logger.LogDebug($"Calling BeginReceive from <{_runtimeDetail}>...");                
                _socket2Runtime.BeginReceive(responseAsyncState.HeaderBuffer, 0, ActualHeaderSize,
                    SocketFlags.None, ReceiveCallBack, responseAsyncState);
            }
            catch (SocketException socketEx)
            {
                Disconnect();
                _logger.LogError($"Failed to receive response from" +
                                 $"<{_runtimeDetail}>...disconnecting... ", socketEx);
                throw new RuntimeCommException(string.Format(
                    MelrevioSocketMessages.receive_error,_runtimeDetail), socketEx);                
            }
        }

        private void ReceiveCallBack(IAsyncResult ar)
        {
            try
            {
                var receiveAsyncState = (AsyncTcpSocketResponse)ar.AsyncState;
                var iSocket = receiveAsyncState.ReadSocket;
                var totalBytesReceived = iSocket.EndReceive(ar);
                _logger.LogDebug($"Total bytes received <{totalBytesReceived}>");                
                
                if (totalBytesReceived <= 0)
                {
                    _socket2Runtime.Close();
                    return;
                }
                //A header that comes in several reads is read whole before it is parsed.
                if (receiveAsyncState.RemainingDataLength == 0)
                {
                    receiveAsyncState.HeaderOffset += totalBytesReceived;
                    if (receiveAsyncState.HeaderOffset < ActualHeaderSize)
                    {
                        iSocket.BeginReceive(receiveAsyncState.HeaderBuffer, receiveAsyncState.HeaderOffset,
                            ActualHeaderSize - receiveAsyncState.HeaderOffset, SocketFlags.None, ReceiveCallBack, receiveAsyncState);
                        return;
                    }
                    totalBytesReceived = receiveAsyncState.HeaderOffset;
                    receiveAsyncState.HeaderOffset = 0;
                }
                //Validate Start tag
                ValidateStartTag(receiveAsyncState.HeaderBuffer);

                //Bind and Validate MessageSizeTag                 
                receiveAsyncState.MessageSize = BitConverter.ToInt16(new[] { receiveAsyncState.HeaderBuffer[2],receiveAsyncState.HeaderBuffer[3] }, 0);                
                var messageSize = receiveAsyncState.MessageSize;
                _logger.LogDebug($"Message size: <{messageSize}>");
                if (messageSize < AdjustedHeaderSize)
                {
                    _logger.LogError($"Invalid message size <{messageSize}> from <{_runtimeDetail}>.", null);
                    _socket2Runtime.Close();
                    return;
                }
                
                //If RemainingDataLength is greater than zero then the 
                //current read was data else it is header.
                _logger.LogDebug($"Remaining data length: <{receiveAsyncState.RemainingDataLength}>");
                if (receiveAsyncState.RemainingDataLength > 0)
                {
                    //Calculate remaining data
                    receiveAsyncState.RemainingDataLength -= totalBytesReceived;
                    //Remaining data length is 0 means, we have completed reading all
                    //the data from the response message. Post this response, we read
                    //next header from the channel.
                    if (receiveAsyncState.RemainingDataLength != 0)
                    {
                        //If remaining data length is not zero
                        //Post ReceiveCallback, receive remaining data.
                        receiveAsyncState.DataOffset += totalBytesReceived;
                        _logger.LogDebug($"Next read data size: <{receiveAsyncState.RemainingDataLength}>" +
                                               $"offset: <{receiveAsyncState.DataOffset}>");
                        var receiveDataAsyncResult = iSocket.BeginReceive(receiveAsyncState.DataBuffer, receiveAsyncState.DataOffset,
                            receiveAsyncState.RemainingDataLength, SocketFlags.None, ReceiveCallBack, receiveAsyncState);

                        //Handle abnormal disconnections for data read.
                        _dependency.Resolve<IThreadPool>().RegisterWaitForSingleObject(receiveDataAsyncResult.AsyncWaitHandle,
                            OnReceiveArSignaled, receiveDataAsyncResult, Timeout, true);
                    }
                    else
                    {
                        receiveAsyncState.DataOffset = 0; //Reset the data offset to 0 since the messages are not chunked.
                        //Completed receive of one packet
                        _logger.LogDebug($"Completed receive of one packet from <{_runtimeDetail}>");

                        //Publish the response
                        var dataMemoryStream = new MemoryStream();
                        dataMemoryStream.Append(receiveAsyncState.DataBuffer, receiveAsyncState.MessageSize - AdjustedHeaderSize);

                        var headerMemoryStream = new MemoryStream();
                        headerMemoryStream.Append(receiveAsyncState.HeaderBuffer, ActualHeaderSize);

                        PublishReceivedData(headerMemoryStream.ToArray(), dataMemoryStream.ToArray());

                        //Expect a new read which will be header
                        iSocket.BeginReceive(receiveAsyncState.HeaderBuffer, 0, ActualHeaderSize, SocketFlags.None,
                            ReceiveCallBack, receiveAsyncState);
                    }
                }
                else
                {
                    // Current read was header, 
                    _logger.LogDebug($"Current read is Header...Expecting next read to be Header...");
                    if (totalBytesReceived == messageSize + ActualHeaderSize - AdjustedHeaderSize)
                    {
                        //Publish the response
                        var dataMemoryStream = new MemoryStream();
                        dataMemoryStream.Append(receiveAsyncState.DataBuffer, receiveAsyncState.MessageSize - AdjustedHeaderSize);

                        var headerMemoryStream = new MemoryStream();
                        headerMemoryStream.Append(receiveAsyncState.HeaderBuffer, ActualHeaderSize);

                        PublishReceivedData(headerMemoryStream.ToArray(), dataMemoryStream.ToArray());

                        //Expect a new read which will be header
                        iSocket.BeginReceive(receiveAsyncState.HeaderBuffer, 0, ActualHeaderSize, SocketFlags.None,
                            ReceiveCallBack, receiveAsyncState);
                    }
                    else
                    {
                        _logger.LogDebug("Current read is Header...Expecting next read to be Data...");
                        //Next read will be data.
                        var restDataLength = messageSize - AdjustedHeaderSize;
                        _logger.LogDebug($"Next read data size: <{restDataLength}>");

                        //If the message size is more than 1518 byte, it is chunked data.
                        //So resize the actual buffer to hold the entire message.
                        if (restDataLength > AsyncTcpSocketResponse.DataBufferSize)
                        {
                            //Buffer size is already pre-assigned to 1518 bytes, 
                            //just resize it.
                            Array.Resize(ref receiveAsyncState.DataBuffer, restDataLength);
                        }
                        receiveAsyncState.RemainingDataLength = restDataLength;

                        iSocket.BeginReceive(receiveAsyncState.DataBuffer, 0, restDataLength, SocketFlags.None,
                            ReceiveCallBack, receiveAsyncState);
                    }
                }
            }
            catch (ObjectDisposedException)
            {
                _logger.LogDebug($"Successfully disconnected from  <{_runtimeDetail}>");
            }
            catch (SocketException socketEx)
            {
                Disconnect();                
                _logger.LogError($"Receiving data from <{_runtimeDetail}> failed.", socketEx);
                string.Format(MelrevioSocketMessages.receive_error, _runtimeDetail);
            }
            catch (RuntimeCommException invalidHeaderEx)
            {
                // A header with a wrong start tag ends this connection; the next request connects
                // again.
                _logger.LogError(invalidHeaderEx.Message, invalidHeaderEx);
                Disconnect();
            }
        }

        private void ValidateStartTag(byte[] headerBuffer)
        {
            var received_start_tag = BitConverter.ToInt16(new[] { headerBuffer[0], headerBuffer[1] }, 0);
            if (received_start_tag != AsyncTcpSocketResponse.StartTag)
            {
                _logger.LogError($"Invalid StartTag <{received_start_tag}>");                
                throw new RuntimeCommException(
                    string.Format(MelrevioSocketMessages.invalid_start_tag, received_start_tag, _runtimeDetail));
            }
        }

        private void OnReceiveArSignaled(object state, bool timedOut)
        {
            if (!timedOut) return;            
            var asyncResult = state as IAsyncResult;
            var asyncState = asyncResult.AsyncState as AsyncTcpSocketResponse;
            // This runs on a thread-pool wait callback, where an exception would end the program:
            // the timeout is logged and the connection closed instead.
            _logger.LogError(string.Format(MelrevioSocketMessages.receive_timeout, _runtimeDetail), null);
            if (asyncState.ReadSocket.Connected)
            {
                asyncState.ReadSocket.Close();
            }
        }

        // Send/Raise the received response data 
        private void PublishReceivedData(byte[] HeaderBytes, byte[] DataBytes)
        {

            var type = typeof(T);
            _logger.LogDebug($"Publishing response from provider <{type}> runtime: <{_runtimeDetail}>," +
                             $"header: <{HeaderBytes.ToPrintString()}>, datasize: {DataBytes.Length}");

            var rawResponse = new RawAsyncResponse { RuntimeDetail = _runtimeDetail, HeaderBytes = HeaderBytes, DataBytes = DataBytes };
            if (type == typeof(MonitoringCommHandler))
            {
                _dependency.Resolve<IMelrevioMonitoringRequestResponseHandler>().QueueResponse(rawResponse);
            }
            else if (type == typeof(MappingCommHandler))
            {
                _eventAggregator.GetEvent<RawMappingResponseReceivedEvent>().Publish(rawResponse);
            }
            else if (type == typeof(ManagementCommHandler))
            {
                _dependency.Resolve<IMelrevioManagementMessageHandler>().QueueResponse(rawResponse);
            }
        }

        #endregion Receive Methods

        #region Comm Handler Resolution

        /// <summary>
        /// Verify and register the provider instance runtime-provider 
        /// mapping in DI Container. 
        /// 
        /// Registers a new provider only if not previously registered for the given runtime.
        /// </summary>
        /// <param name="runtimeDetail"></param>
        public void VerifyAndRegisterCommHandler(RuntimeDetail runtimeDetail)
        {
            var instanceName = runtimeDetail.DeviceName + "." + runtimeDetail.RuntimeName;

            if (_dependency.ContainsInstance<IAsyncSocketCommProvider<T>>(instanceName))
            {
                //Provider already registered. No need to create a new one.
                return;
            }
            //Create a new provider and register the instance with unique name for each device runtime.
            var commprovider = _dependency.Resolve<IAsyncSocketCommProvider<T>>();
            _dependency.RegisterInstance(instanceName, commprovider);
        }
        #endregion Comm Handler Resolution
    }
}
