using System;
using System.ComponentModel.Composition;
using System.IO;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Runtime.Serialization.Json;
using System.Text;
using System.Threading.Tasks;
using System.Threading.Tasks.Dataflow;
using BrivoVia.Infrastructure.Events.Monitoring;
using BrivoVia.Infrastructure.Interfaces;
using BrivoVia.Infrastructure.Interfaces.Comm.Monitoring;
using BrivoVia.Infrastructure.Schemas.Monitoring;
using BrivoVia.Infrastructure.Types.MapMonitorService;
using BrivoVia.Infrastructure.Types.Output;
using BrivoVia.Infrastructure.Types.CommHandlerTypes;
using BrivoVia.Infrastructure.Types.Runtime.Melrevio.Common;
using BrivoVia.Infrastructure.Types.Runtime.Melrevio.Monitoring;
using BrivoVia.RuntimeComm.BaseClasses;
using BrivoVia.RuntimeComm.Exceptions;
using BrivoVia.RuntimeComm.Messages.MelrevioMessages;
using Prism.Events;

namespace BrivoVia.RuntimeComm.Services.Monitoring
{
    /// <summary>
    /// Handles processing of requests and responses for runtime monitoring
    /// </summary>
    [Export(typeof(IMelrevioMonitoringRequestResponseHandler))]
    public class MelrevioMonitoringMessageHandler : MelrevioRequestsExecutor<MonitoringCommHandler>, IMelrevioMonitoringRequestResponseHandler
    {
        /// <summary>
        /// Single consumer queue: an ActionBlock with default options processes one response at a
        /// time, in the order posted, so headers and payloads from one runtime are decoded and
        /// published in arrival order.
        /// </summary>
        private readonly ActionBlock<RawAsyncResponse> _responseBuffer;

        /// <summary>
        /// Handles the MelrevioResponse message. Parses, formats, and forwards message to 
        /// other dependencies to be displayed in distinct ways.
        /// </summary>
        [ImportingConstructor]
        public MelrevioMonitoringMessageHandler(IDependency dependency) : base(dependency)
        {
            EventAggregator = Dependency.Resolve<IEventAggregator>();
            // The filter lets through only replies whose runtime and device names both match this
            // handler's RuntimeDetail, so each handler sees only its own runtime. Handling on a
            // background thread keeps decoding off the publisher's thread.
            EventAggregator.GetEvent<RawMonitoringResponseReceivedEvent>().Subscribe(QueueResponse,ThreadOption.BackgroundThread, true, response => response.RuntimeDetail.RuntimeName == RuntimeDetail.RuntimeName && response.RuntimeDetail.DeviceName == RuntimeDetail.DeviceName);
            // The block is created after the subscription, so a reply that arrives between the two
            // lines would reach QueueResponse while _responseBuffer is still null.
            _responseBuffer = new ActionBlock<RawAsyncResponse>(x => DeserializeRawMonitoringResponses(x));
        }

        public void QueueResponse(RawAsyncResponse rawAsyncResponse)
        {
            // Post returns false and drops the reply once StopProcessingResponses has completed
            // the block; the result is not checked.
            _responseBuffer.Post(rawAsyncResponse);
        }

        /// <summary>
        /// Deserialize, create runtimemonitoring responses then publish them for consumption.
        /// </summary>
        /// <param name="rawResponse"></param>
        private void DeserializeRawMonitoringResponses(RawAsyncResponse rawResponse)
        {
            // Created before the try so the catch can still publish whatever header was decoded
            // before the failure.
            var melrevioMonitoringResponse = new MelrevioMonitoringResponse();
            try
            {
                // The result is never read; this line only computes the marshalled header size.
                var x = Marshal.SizeOf(melrevioMonitoringResponse.ResponseHeader);
                melrevioMonitoringResponse.ResponseHeader =
                    MelrevioMonitoringHeader.MarshalFromArray(rawResponse.HeaderBytes);
                if (melrevioMonitoringResponse.ResponseHeader.DataType != DataType.None)
                {
                    // Any DataType other than None carries a payload, so the raw data bytes
                    // are kept on the response.
                    melrevioMonitoringResponse.ByteData = rawResponse.DataBytes;
                }

                if (melrevioMonitoringResponse.ResponseHeader.DataType == DataType.Xml)
                {
                    var output = "";
                    // Payload bytes are read as UTF-8. If DataType is Xml but DataBytes is
                    // null, GetString throws and the catch reports a deserialization error.
                    output = Encoding.UTF8.GetString(melrevioMonitoringResponse.ByteData);

                    //Check whether it is null or empty, this is because for the keepalive packets we get a response that does not contain an XML datatype
                    if (string.IsNullOrEmpty(output))
                    {
                        // An empty payload ends processing here with nothing published, including
                        // no output message and no ConvertToMonitoringResponseAndPublish call.
                        return;
                    }
                    melrevioMonitoringResponse.XmlString = output;
                    melrevioMonitoringResponse.MonitorData = BrivoViaMonitor.Deserialize(output);
                }
                else if (melrevioMonitoringResponse.ResponseHeader.ResponseId == ResponseId.RequestDeclined &
                         melrevioMonitoringResponse.ResponseHeader.DataType == DataType.Binary)
                {
                    // Only the first payload byte is read as the decline code. An empty payload
                    // throws IndexOutOfRangeException, which the catch turns into an error
                    // message.
                    melrevioMonitoringResponse.RequstDeclinedErrorCode =
                        (RequestDeclinedErrorCodes) melrevioMonitoringResponse.ByteData[0];
                }
            }
            catch (Exception e)
            {
                // On any decoding failure the error is logged and the partially filled response is
                // still echoed to the output, but it is never converted or published as a
                // monitoring response.
                Dependency.Resolve<IMelrevioMonitoringService>().PostMonitoringOutputMessage(string.Format(
                    MelrevioMessages.response_deserialization_error, e.GetType(), e.Message), OutputWindowMessageType.Error);
                CreateAndPublishResponseMessage(melrevioMonitoringResponse);
                return;
            }
            // Status updates are pushed by the runtime rather than answering a request, so only
            // non-status replies are echoed to the output window here.
            if (melrevioMonitoringResponse.ResponseHeader.MonitoringMessageId != MonitoringMessageId.WatchUpdate)
            {
                CreateAndPublishResponseMessage(melrevioMonitoringResponse);
            }
            Dependency.Resolve<IMelrevioMonitoringService>().ConvertToMonitoringResponseAndPublish(melrevioMonitoringResponse, rawResponse.RuntimeDetail);
            // With requestAck fixed at false, the condition below is always false, so status
            // updates are never acknowledged from this path.
            const bool requestAck = false;
            if (melrevioMonitoringResponse.ResponseHeader.MonitoringMessageId == MonitoringMessageId.WatchUpdate & requestAck)
            {
                SendReadAcknowledgement(melrevioMonitoringResponse);
            }

        }

        /// <summary>
        /// Creates and sends a request to the runtime to acknowledge the received of a WatchUpdate request.
        /// </summary>
        /// <param name="melrevioMonitoringResponse"></param>
        public void SendReadAcknowledgement(MelrevioMonitoringResponse melrevioMonitoringResponse)
        {
            // The acknowledgement echoes the sequence number of the status update so the runtime
            // can match it, and carries no payload (None).
            var responseHeader = new MelrevioMonitoringHeader
            {
                StartTag = MelrevioHeaderConstants.StartTag,
                MessageSize = 0,
                MonitoringMessageId = MonitoringMessageId.WatchUpdate,
                SequenceNumber = melrevioMonitoringResponse.ResponseHeader.SequenceNumber,
                DataType = DataType.None,
                Revision = MelrevioHeaderConstants.Revision,
                ResponseId = ResponseId.RequestAccepted
            };
            // MessageSize excludes the first 4 header bytes. For example, a 16-byte marshalled
            // header gives a MessageSize of 12. The cast to ushort truncates if the header ever
            // exceeds 65539 bytes.
            responseHeader.MessageSize = (ushort) (Marshal.SizeOf(responseHeader) - 4);
            var headerBytes = responseHeader.MarshalToArray();
            try
            {
                // Only SocketException is caught and shown to the user; any other exception from
                // SendRequest propagates to the caller.
                CommHandler.SendRequest(headerBytes);
            }
            catch (SocketException e)
            {
                Dependency.Resolve<IMessageService>().ShowError(
                    "Sending monitoring ack to runtime failed. " +
                    "\nCaught exception: " + e.GetType() +
                    "\nMessage: " + e.Message);
            }
        }

        /// <summary>
        /// Sends a monitoring request to the runtime
        /// </summary>
        /// <param name="request"></param>
        public void SendRequest(MelrevioMonitoringRequest request)
        {
            // GetRequestBytes and GetRequestMode both run before the try. Serialization failures,
            // or a WatchUpdate or unknown message id, therefore throw to the caller, and no
            // output message is written for them.
            var requestBytes = GetRequestBytes(request);
            var requestObject = new MelrevioMonitoringRequestDetails
            {
                MonitoringRequest = request,
                RequestMode = GetRequestMode(request),
                MelrevioObject = MelrevioObject.Watches
            };
            try
            {
                CommHandler.SendRequest(requestBytes);
            }
            catch (RuntimeCommException e)
            {
                // A failed send is still logged with its request details, and is marked as an
                // error with the exception text.
                CreateAndPublishRequestMessage(requestObject, e);
                return;
            }
            CreateAndPublishRequestMessage(requestObject);
        }

        /// <summary>
        /// Creates a RequestMode enumeration depending on the monitoringId of a MelrevioMonitoringRequest object
        /// </summary>
        /// <param name="request"></param>
        /// <returns></returns>
        private RequestMode GetRequestMode(MelrevioMonitoringRequest request)
        {
            switch (request.RequestHeader.MonitoringMessageId)
            {
                case MonitoringMessageId.ForceValue:
                    return RequestMode.Forcing;
                case MonitoringMessageId.RemoveForce:
                    return RequestMode.Resetting;
                case MonitoringMessageId.RemoveSubscription:
                    return RequestMode.Deleting;
                case MonitoringMessageId.AddSubscritpion:
                    return RequestMode.Adding;
                case MonitoringMessageId.ClearAll:
                    return RequestMode.DeletingAll;
                case MonitoringMessageId.WatchUpdate:
                    // WatchUpdate is only ever sent by the runtime, so it is not a valid outgoing
                    // request type.
                    throw new InvalidDataException("Invalid monitoring request");
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        /// <summary>
        /// Take a fzrtemonitoring request object and convert it to bytes.
        /// </summary>
        /// <param name="request"></param>
        /// <returns></returns>
        private byte[] GetRequestBytes(MelrevioMonitoringRequest request)
        {
            var monitoringHeader = request.RequestHeader;
            byte[] serializedMonitoringObject = null;
            if (request.MonitorData != null)
            {
                var monitorXml = request.MonitorData.Serialize();
                serializedMonitoringObject = Encoding.UTF8.GetBytes(monitorXml);
            }
            // With no MonitorData, the request consists of the header alone.
            var xmlLength = serializedMonitoringObject?.Length ?? 0;
            // This assumes the marshalled header array is exactly Marshal.SizeOf bytes long.
            // BlockCopy throws if MarshalToArray returns fewer bytes.
            var headerLength = Marshal.SizeOf(monitoringHeader);
            var requestBytes = new byte[headerLength + xmlLength];
            Buffer.BlockCopy(monitoringHeader.MarshalToArray(), 0, requestBytes, 0, headerLength);
            if (serializedMonitoringObject != null)
            {
                // The XML follows the header directly, with no separator or terminator.
                Buffer.BlockCopy(serializedMonitoringObject, 0, requestBytes, headerLength, xmlLength);
            }
            return requestBytes;
        }

        /// <summary>
        /// Create and publish a message to be displayed in the output and intercom windows.
        /// </summary>
        /// <param name="melrevioMonitoringResponse"></param>
        private void CreateAndPublishResponseMessage(MelrevioMonitoringResponse melrevioMonitoringResponse)
        {
            var response = new MemoryStream();
            var statusMessageSerializer = new DataContractJsonSerializer(typeof(MelrevioMonitoringHeader));
            statusMessageSerializer.WriteObject(response, melrevioMonitoringResponse.ResponseHeader);
            string outputMessage;
            if (melrevioMonitoringResponse.ResponseHeader.MonitoringMessageId == MonitoringMessageId.WatchUpdate)
            {
                outputMessage = string.Format(MelrevioMonitoringMessages.monitoring_response_watch_update,
                    "\n" + Encoding.UTF8.GetString(response.ToArray()) + "\n" + melrevioMonitoringResponse.XmlString);
                Dependency.Resolve<IMelrevioMonitoringService>().PostMonitoringOutputMessage(outputMessage);
            }
            else
            {
                var isSuccess = melrevioMonitoringResponse.ResponseHeader.ResponseId == ResponseId.RequestAccepted;
                if (isSuccess)
                {
                    outputMessage = string.Format(MelrevioMessages.response_end_success,
                        $"{melrevioMonitoringResponse.ResponseHeader.SequenceNumber}\n{Encoding.UTF8.GetString(response.ToArray())}\n");
                }
                else
                {
                    outputMessage = string.Format(MelrevioMessages.response_end_fail,
                        melrevioMonitoringResponse.ResponseHeader.SequenceNumber,
                        $"{melrevioMonitoringResponse.RequstDeclinedErrorCode}\n{Encoding.UTF8.GetString(response.ToArray())}\n");
                }
                Dependency.Resolve<IMelrevioMonitoringService>().PostMonitoringOutputMessage(outputMessage,
                    isSuccess ? OutputWindowMessageType.Info : OutputWindowMessageType.Error);
            }

        }

        /// <summary>
        /// Create and publish a message to be displayed in the output and intercom windows based on the request object.
        /// </summary>
        /// <param name="requestObject"></param>
        private void CreateAndPublishRequestMessage(MelrevioMonitoringRequestDetails requestObject, Exception requestException = null)
        {
            var outputMessage = string.Format(MelrevioMonitoringMessages.monitoring_type_begin,
                requestObject.RequestMode, requestObject.MelrevioObject);
            Dependency.Resolve<IMelrevioMonitoringService>().PostMonitoringOutputMessage(outputMessage);

            var request = new MemoryStream();
            var requestSerializer = new DataContractJsonSerializer(typeof(MelrevioMonitoringHeader));
            requestSerializer.WriteObject(request, requestObject.MonitoringRequest.RequestHeader);
            var requestMessage = string.Format(MelrevioMessages.request_begin,
                requestObject.MonitoringRequest.RequestHeader.SequenceNumber,
                Encoding.UTF8.GetString(request.ToArray()) + "\n" + requestObject.MonitoringRequest.MonitorData?.Serialize()
            );
            Dependency.Resolve<IMelrevioMonitoringService>().PostMonitoringOutputMessage(requestMessage);

            // This variable holds both the success and the failure end message; the message type
            // below follows whether an exception was passed.
            string failMessage;
            if (requestException != null)
            {
                failMessage = string.Format(MelrevioMessages.request_end_fail,
                requestObject.MonitoringRequest.RequestHeader.SequenceNumber,
                    requestException.GetType() + ": " + requestException.Message);
            }
            else
            {
                failMessage = string.Format(MelrevioMessages.request_end_success,
                    requestObject.MonitoringRequest.RequestHeader.SequenceNumber);
            }
            Dependency.Resolve<IMelrevioMonitoringService>().PostMonitoringOutputMessage(failMessage, requestException != null? OutputWindowMessageType.Error : OutputWindowMessageType.Info);
        }

        public Task StopProcessingResponses()
        {
            // Complete stops accepting new replies, and the returned task finishes once the
            // replies already queued have been processed.
            _responseBuffer.Complete();
            return _responseBuffer.Completion;
        }
    }
}
