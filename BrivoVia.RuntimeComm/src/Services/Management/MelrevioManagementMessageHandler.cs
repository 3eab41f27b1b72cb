/*
 * Sends management requests to a Melrevio runtime and processes its asynchronous management
 * replies. SendRequest serializes the request header plus UTF-8 data, connects and sends, then
 * writes begin, request and end lines to the start output. A communication failure instead stops
 * app monitoring for that runtime. Replies arrive through QueueResponse and are buffered in an
 * ActionBlock, which decodes each one and passes the result to the app starter registered under
 * the runtime's instance name. StopProcessingResponses closes that buffer, and the task it returns
 * completes once the queued replies have been handled.
 */
using System;
using System.ComponentModel.Composition;
using System.IO;
using System.Linq;
using System.Runtime.Serialization.Json;
using System.Text;
using System.Threading.Tasks;
using System.Threading.Tasks.Dataflow;
using BrivoVia.Infrastructure.Interfaces;
using BrivoVia.Infrastructure.Interfaces.Comm.Management;
using BrivoVia.Infrastructure.Interfaces.Comm.Monitoring;
using BrivoVia.Infrastructure.Management;
using BrivoVia.Infrastructure.Types.CommHandlerTypes;
using BrivoVia.Infrastructure.Types.MapMonitorService;
using BrivoVia.Infrastructure.Types.Output;
using BrivoVia.Infrastructure.Types.Runtime;
using BrivoVia.Infrastructure.Types.Runtime.Melrevio.Common;
using BrivoVia.Infrastructure.Types.Runtime.Melrevio.Management;
using BrivoVia.RuntimeComm.BaseClasses;
using BrivoVia.RuntimeComm.Exceptions;
using BrivoVia.RuntimeComm.Messages.MelrevioMessages;


namespace BrivoVia.RuntimeComm.Services.Management
{
    [Export(typeof(IMelrevioManagementMessageHandler))]
    public class MelrevioManagementMessageHandler : MelrevioRequestsExecutor<ManagementCommHandler>, IMelrevioManagementMessageHandler
    {
        private readonly IApplicationStartManager _applicationStartManager;
        /// <summary>
        /// Handles queued replies one at a time on a thread-pool task, because an ActionBlock runs
        /// with one degree of parallelism by default; the caller of QueueResponse does not wait for
        /// parsing.
        /// </summary>
        private readonly ActionBlock<RawAsyncResponse> _responseBuffer;
        private IBrivoViaLogger _logger;
        private readonly IAppMonitoringStop _stopMonitoring;
        private readonly IOutputMessageManager _outputMessageManager;

        [ImportingConstructor]
        public MelrevioManagementMessageHandler(IDependency dependency)
            : base(dependency)
        {
            _logger = dependency.Resolve<IBrivoViaLogger>();
            _applicationStartManager = dependency.Resolve<IApplicationStartManager>();
            _outputMessageManager = dependency.Resolve<IOutputMessageManager>();
            _stopMonitoring = dependency.Resolve<IAppMonitoringStop>();
            _responseBuffer = new ActionBlock<RawAsyncResponse>(
                x => ParseRawManagementResponse(x));
            _logger.LogDebug("Service dependencies successfully resolved.");
        }

        private void ParseRawManagementResponse(RawAsyncResponse rawAsyncResponse)
        {
            RuntimeDetail runtimeDetail = rawAsyncResponse.RuntimeDetail;
            _logger.LogDebug($"Processing rawAsyncResponse from <{runtimeDetail}>");
            MelrevioManagementResponse managementResponse = new MelrevioManagementResponse
            {
                RuntimeDetail = runtimeDetail
            };
            // The header is unmarshalled outside the try, as is the app starter lookup below, so
            // exceptions from them are not caught here. An exception escaping an ActionBlock
            // delegate faults the block, and later posts are then rejected.
            MelrevioManagementHeader managementResponseHeader =
                MelrevioManagementHeader.MarshalFromArray(rawAsyncResponse.HeaderBytes);
            managementResponse.ResponseHeader = managementResponseHeader;
            byte[] responseData = rawAsyncResponse.DataBytes;
            try
            {
                // A String reply carries UTF-8 JSON status; every Binary reply reads only its first
                // byte, so an empty data array throws and lands in the catch below.
                if (managementResponseHeader.DataType == DataType.String)
                {
                    string jsonString = Encoding.UTF8.GetString(responseData);

                    managementResponse.BrivoViaRteStatus = BrivoViaRteStatus.Deserialize(jsonString);
                }
                else if (managementResponse.ResponseHeader.ResponseId == ResponseId.RequestDeclined && managementResponse.ResponseHeader.DataType == DataType.Binary)
                {
                    // RequestDeclined is tested before the general Binary case, so a declined
                    // request yields an error code and not a license response.
                    managementResponse.RequestDeclinedErrorCode = (RequestDeclinedErrorCodes)responseData[0];
                }
                else if (managementResponse.ResponseHeader.DataType == DataType.Binary)
                {

                    // Any other Binary reply is read as a license response.
                    managementResponse.LicneseResponse = (ResponseForLicense)responseData[0];

                }
                    else if(managementResponse.ResponseHeader.DataType == DataType.Binary)
                {
                    managementResponse.StopRuntimeResponse = (ResponseForStopRuntime)responseData[0];
                }


            }
            catch (Exception serializationException)
            {
                // A decoding failure is logged and shown in the start output, and the reply is
                // dropped without reaching the app starter.
                _logger.LogError($"Failed to Deserialize rawAsyncResponse from <{rawAsyncResponse.RuntimeDetail}>.", serializationException);
                string message = string.Format(MelrevioMessages.response_deserialization_error, serializationException.GetType(), serializationException.Message);
                _applicationStartManager.PostStartOutputMessage(message, OutputWindowMessageType.Error);
                return;
            }
            // The starter is looked up by the instance name derived from the runtime detail, so
            // each runtime's replies go to that runtime's own starter.
            var appStarter = Dependency.Resolve<IMelrevioAppStarter>(Dependency.GetInstanceName(runtimeDetail));
            appStarter.ProcessManagementResponse(managementResponse);
         }

        public void QueueResponse(RawAsyncResponse rawAsyncResponse)
        {
            // Post only queues the reply and returns. Once StopProcessingResponses has completed
            // the block, Post returns false and the reply is discarded without notice.
            _logger.LogDebug($"Posting rawAsyncResponse from <{rawAsyncResponse.RuntimeDetail}> to responseBlock");
            _responseBuffer.Post(rawAsyncResponse);
        }

        /// <summary>
        /// Returns false only for RuntimeCommException; any other exception, including an unmapped
        /// message id in GetMelrevioObject, propagates.
        /// </summary>
        public bool SendRequest(MelrevioManagementRequest request)
        {
            _logger.LogDebug($"Sending MelrevioManagementRequest to <{request.RuntimeDetail}>...");
            // The bytes and the MelrevioObject are built before connecting, so an unmapped message
            // id throws before any connection is attempted.
            byte[] requestBytes = this.ConstructRequestBytes(request);
            MelrevioManagementRequestDetails requestDetails = new MelrevioManagementRequestDetails
            {
                ManagementRequest = request,
                RequestMode = RequestMode.Sending,
                MelrevioObject = GetMelrevioObject(request),
             };
            try
            {
                _logger.LogDebug($"Connecting to <{request.RuntimeDetail}>...");
                // The connection is made on every send, before the bytes go out; any
                // RuntimeCommException from connecting or sending lands in the catch below.
                this.Connect(request.RuntimeDetail);
                _logger.LogDebug($"Connected to <{request.RuntimeDetail}>.");
                _logger.LogDebug($"Sending request to <{request.RuntimeDetail}>...");
                this.CommHandler.SendRequest(requestBytes);
                _logger.LogDebug($"Request sent to <{request.RuntimeDetail}>...");
                // Output lines are posted only after a successful send, always with a null
                // exception, so this path always writes the success end line.
                CreateAndPublishRequestMessage(requestDetails, null);
                return true;
            }
            catch (RuntimeCommException managementCommException)
            {
                RuntimeError(managementCommException,request);
                _logger.LogError($"Could not send request to <{request.RuntimeDetail}>", managementCommException);
                return false;
            }
        }
        /// <summary>
        /// Shows the error in the start output and stops monitoring apps on the failing runtime. It
        /// then leaves monitoring mode if any started app block is not running, or if none are
        /// started. For example, three started blocks with one at Running false end monitoring
        /// mode, while three running blocks leave it on.
        /// </summary>
        private void RuntimeError(RuntimeCommException excp, MelrevioManagementRequest request)
        {
            _outputMessageManager.ChangeOutputWindowSource(OutputWindowSourceType.Start);
            _outputMessageManager.PostOutputMessage($"{excp.Message}", OutputWindowMessageType.Error, OutputWindowSourceType.Start);
            _stopMonitoring.OnStopMonitoringApps(request.RuntimeDetail);

            
            if (_applicationStartManager.StartedAppBlocks.ToList().Where(app => app.Running == false).ToList().Any() || _applicationStartManager.StartedAppBlocks.Count == 0)
            {
                _stopMonitoring.StopMonitoringMode();
            }
        }

        /// <summary>
        /// Maps the four supported management message ids to the object name used in output
        /// messages; any other id throws ArgumentOutOfRangeException.
        /// </summary>
        private MelrevioObject GetMelrevioObject(MelrevioManagementRequest request)
        {
            switch (request.RequestHeader.ManagementMessageId)
            {
                case ManagementMessageId.QueryStopRuntime:
                    return MelrevioObject.QueryStopRuntimeRequest;
                case ManagementMessageId.QueryAppStatus:
                    return MelrevioObject.QueryAppRequest;
                case ManagementMessageId.LoadBootfile:
                    return MelrevioObject.BootFileInfo;
                case ManagementMessageId.QueryLicenseStatus:
                    return MelrevioObject.QueryLicenseRequest;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        /// <summary>
        /// The wire format is the marshalled header directly followed by the UTF-8 data. If the
        /// header marshals to H bytes and Data is "ab", the array holds H + 2 bytes with the data
        /// at offset H; null Data sends the header alone.
        /// </summary>
        private byte[] ConstructRequestBytes(MelrevioManagementRequest request)
        {
            byte[] dataBytes = null;
            if (request.Data != null)
            {
                dataBytes = Encoding.UTF8.GetBytes(request.Data);
            }
            var requestHeaderBytes = request.RequestHeader.MarshalToArray();
            var requestBytes = new byte[requestHeaderBytes.Length + (dataBytes != null ? dataBytes.Length : 0)];
            Buffer.BlockCopy(requestHeaderBytes, 0, requestBytes, 0, requestHeaderBytes.Length);
            if (dataBytes != null)
            {
                Buffer.BlockCopy(dataBytes, 0, requestBytes, requestHeaderBytes.Length, dataBytes.Length);

            }
            return requestBytes;
        }

        private void CreateAndPublishRequestMessage(MelrevioManagementRequestDetails requestDetails, Exception requestException)
        {
            // App status queries are sent without any begin, request or end output messages.
            if (requestDetails.MelrevioObject == MelrevioObject.QueryAppRequest)
            {
                return;                
            }

            string beginMessage = string.Format(MelrevioMessages.command_begin, requestDetails.RequestMode, requestDetails.MelrevioObject);
            _applicationStartManager.PostStartOutputMessage(beginMessage, OutputWindowMessageType.Info);

            var serializer = new DataContractJsonSerializer(typeof(MelrevioManagementHeader));
            var stream = new MemoryStream();
            serializer.WriteObject(stream, requestDetails.ManagementRequest.RequestHeader);

            // The request line shows the sequence number, the header as JSON, a newline and then
            // Data, which appears as an empty string when null.
            string requestMessage = string.Format(MelrevioMessages.request_begin, requestDetails.ManagementRequest.RequestHeader.SequenceNumber, Encoding.UTF8.GetString(stream.ToArray()) + "\n" + requestDetails.ManagementRequest.Data);
            _applicationStartManager.PostStartOutputMessage(requestMessage, OutputWindowMessageType.Info);

            string endMessage;
            // With an exception, the end line names its type and message and is posted as Error;
            // otherwise a success line is posted as Info.
            if (requestException != null)
            {
                endMessage = string.Format(MelrevioMessages.request_end_fail, requestDetails.ManagementRequest.RequestHeader.SequenceNumber, requestException.GetType() + ": " + requestException.Message);
            }
            else
            {
                endMessage = string.Format(MelrevioMessages.request_end_success, requestDetails.ManagementRequest.RequestHeader.SequenceNumber);
            }
            _applicationStartManager.PostStartOutputMessage(endMessage, requestException == null ? OutputWindowMessageType.Info : OutputWindowMessageType.Error);
        }

        /// <summary>
        /// Complete stops the buffer from accepting new replies. The returned Completion task
        /// finishes once already queued replies are processed, or faults if processing faulted.
        /// </summary>
        public Task StopProcessingResponses()
        {
            _responseBuffer.Complete();
            _logger.LogDebug("Completed responseBuffer.");

            return _responseBuffer.Completion;
        }
    }

}
