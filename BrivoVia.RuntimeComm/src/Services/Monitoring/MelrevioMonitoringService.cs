/*
 * Queues batches of monitoring requests for a runtime, packs each batch into one message with a
 * binary header and an XML body, sends it, and turns the runtime's replies back into monitoring
 * responses published through the event aggregator. Batches pass through a single ActionBlock, so
 * they run one at a time in posting order. Executing a batch resolves the target runtime,
 * registers its comm handler, connects and only then builds and sends the message. Each sent
 * message is kept, keyed by its header sequence number, until a reply with the same number
 * arrives. Watch updates carry their own data, while acks are expanded from the stored request.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading.Tasks;
using System.Threading.Tasks.Dataflow;
using BrivoVia.Infrastructure.Events.Monitoring;
using BrivoVia.Infrastructure.Events.Output;
using BrivoVia.Infrastructure.Extensions;
using BrivoVia.Infrastructure.Interfaces;
using BrivoVia.Infrastructure.Interfaces.Comm.Communication;
using BrivoVia.Infrastructure.Interfaces.Comm.Monitoring;
using BrivoVia.Infrastructure.Schemas.Monitoring;
using BrivoVia.Infrastructure.Types;
using BrivoVia.Infrastructure.Types.CommHandlerTypes;
using BrivoVia.Infrastructure.Types.MonitorService;
using BrivoVia.Infrastructure.Types.Output;
using BrivoVia.Infrastructure.Types.Runtime;
using BrivoVia.Infrastructure.Types.Runtime.Melrevio.Common;
using BrivoVia.Infrastructure.Types.Runtime.Melrevio.Monitoring;
using BrivoVia.RuntimeComm.Exceptions;
using BrivoVia.RuntimeComm.Messages.MelrevioMessages;
using Prism.Events;

namespace BrivoVia.RuntimeComm.Services.Monitoring
{
    [Export(typeof(IMelrevioMonitoringService))]
    public class MelrevioMonitoringService : IMelrevioMonitoringService
    {
        private List<MonitoringRequest> FailedAddWatchRequests { get; set; }
        public List<string> WatchedPorts { get; }
        private readonly IEventAggregator _eventAggregator;
        private readonly IDependency _dependency;        
        private readonly IMelrevioMonitoringRequestResponseHandler _monitoringRequestExecutor;
        private readonly IMessageService _messageService;
        /// <summary>
        /// Sent messages still waiting for an ack; the request thread adds to it and the response
        /// side removes from it, both under a lock on the list itself.
        /// </summary>
        private readonly List<MelrevioMonitoringRequest> _sentMelrevioMonitoringRequests;
        private readonly ActionBlock<List<MonitoringRequest>> _requestBlock;
        /// <summary>
        /// Post-incremented for every header built, including those for failed sends; as a ushort
        /// it goes from 65535 back to 0 unless the build checks overflow.
        /// </summary>
        private ushort _sequenceNumber;

        [ImportingConstructor]
        public MelrevioMonitoringService(IDependency dependency) 
        {
            _dependency = dependency;
            // Each failure is caught and logged because an exception escaping the delegate would
            // fault the block, and a faulted block processes no later batches.
            _requestBlock = new ActionBlock<List<MonitoringRequest>>(monitoringRequest =>
            {
                try
                {
                    ExecuteMonitoringRequests(monitoringRequest);
                }
                catch (Exception ex)
                {
                    _dependency.Resolve<IBrivoViaLogger>().LogError("Failed to execute monitoring requests.", ex);
                }
            });
            // These services are resolved once here; the logger is resolved only when an error
            // occurs.
            _monitoringRequestExecutor = _dependency.Resolve<IMelrevioMonitoringRequestResponseHandler>();
            _eventAggregator = _dependency.Resolve<IEventAggregator>();
            _messageService = _dependency.Resolve<IMessageService>();
            WatchedPorts = new List<string>();
            FailedAddWatchRequests = new List<MonitoringRequest>();
            _sentMelrevioMonitoringRequests = new List<MelrevioMonitoringRequest>();
        }

        /// <summary>
        /// Folds every request into one monitor list and takes the message id from the first
        /// request's monitor type, so a batch is expected to hold a single kind of request.
        /// </summary>
        private MelrevioMonitoringRequest ConvertToBrivoViaRequest(List<MonitoringRequest> monitoringRequests)
        {
            BrivoViaMonitor monitor = monitoringRequests.Aggregate(new BrivoViaMonitor(), ConstructMonitorData);

            MelrevioMonitoringHeader header = ConstructHeader(monitoringRequests.First().MonitorType.ToMonitoringMessageId(), monitor);
            
            return new MelrevioMonitoringRequest
            {
                MonitorData = monitor,
                RequestHeader = header
            };
        }

        private BrivoViaMonitor ConstructMonitorData(BrivoViaMonitor monitorData, MonitoringRequest monitoringRequest)
        {
            // For example, application "Dev.Rt.App1", function block "Fb1" and port "Out" give
            // "App1.Fb1.Out". A value of "12" makes it "App1.Fb1.Out.12".
            string monitoredPortName = GetApplicationBlockName(monitoringRequest.ApplicationName) + "." + monitoringRequest.FunctionBlockName + "." + monitoringRequest.PortName;
            if (!string.IsNullOrEmpty(monitoringRequest.Value))
            {
                monitoredPortName = monitoredPortName + "." + monitoringRequest.Value;
            }
            var monitor = new Monitor
            {
                Name = monitoredPortName
            };            
            monitorData.Monitor.Add(monitor);
            return monitorData;
        }

        /// <summary>
        /// Without monitor data the header declares no payload, and the size then covers the header
        /// alone.
        /// </summary>
        private MelrevioMonitoringHeader ConstructHeader(MonitoringMessageId monitoringMessageId, BrivoViaMonitor monitorData = null)
        {
            var header = new MelrevioMonitoringHeader
            {
                StartTag = MelrevioHeaderConstants.StartTag,
                MessageSize = 0,
                MonitoringMessageId = monitoringMessageId,
                SequenceNumber = _sequenceNumber++,
                DataType = monitorData == null ? DataType.None : DataType.Xml,
                Revision = MelrevioHeaderConstants.Revision,
                HandshakeMode = MelrevioHeaderConstants.HandShakeModeOn
            };

            // Force-value messages are sent with handshake off, while all other ids keep it on.
            if (monitoringMessageId == MonitoringMessageId.ForceValue)
            {
                header.HandshakeMode = MelrevioHeaderConstants.HandShakeModeOff;
            }

            byte[] data = null;
            if (monitorData != null)
            {
                string schemaXmlString = monitorData.Serialize();
                data = Encoding.UTF8.GetBytes(schemaXmlString);
            }

            int dataLength = data?.Length ?? 0;
            // The size counts the header bytes after the start tag and the size field, plus the
            // payload. With a 12-byte header, 2-byte tag and size fields and a 100-byte payload,
            // it is 12 - 2 - 2 + 100 = 108.
            int messageSize = Marshal.SizeOf(header) - Marshal.SizeOf(header.StartTag) - Marshal.SizeOf(header.MessageSize) + dataLength;

            // The ushort cast keeps only the low 16 bits of the computed size.
            header.MessageSize = (ushort)messageSize;

            return header;
        }

        public void QueueMonitoringRequest (List<MonitoringRequest> monitoringRequest)
        {
            // Post's result is not checked. After StopMonitoring has completed the block, posted
            // batches are declined.
            _requestBlock.Post(monitoringRequest);
        }

        public void ExecuteMonitoringRequests (List<MonitoringRequest> monitoringRequests)
        {
            _eventAggregator.GetEvent<OutputWindowSourceChangedEvent>()
                .Publish(OutputWindowSourceType.Monitoring);

            // The whole batch goes to the runtime named by the first request's application name.
            var runtimeConnectInfo = _dependency.Resolve<IRuntimeModelProvider>().ConstructRuntimeDetailFromAppBlockName(monitoringRequests.First().ApplicationName);

            _dependency.Resolve<IAsyncSocketCommProvider<MonitoringCommHandler>>().VerifyAndRegisterCommHandler(runtimeConnectInfo);                        

            try
            {
                // On either connect failure the method returns before the message is built, so no
                // sequence number is used and nothing is recorded as sent.
                _monitoringRequestExecutor.Connect(runtimeConnectInfo);
            }
            catch (RuntimeCommException ex)
            {
                var exceptionMessage = ex.InnerException?.Message ?? ex.Message;
                var customMessage = string.Format(
                    "No connection could be made because the target {0}machine: {1} ip: {2} device: {3} actively refused it",
                    Environment.NewLine, runtimeConnectInfo.Platform, runtimeConnectInfo.Ip, runtimeConnectInfo.DeviceName);
                _messageService.ShowError(customMessage);

                return;
            }
            catch (SocketException sockEx)
            {
                HandleConnectException(sockEx);
                return;
            }

            // Building the header here takes the next sequence number.
            MelrevioMonitoringRequest monitoringRequestData = ConvertToBrivoViaRequest(monitoringRequests);

            try
            {
                // The request is recorded before it is sent, so an ack that arrives before
                // SendRequest returns still finds it; a send that throws removes it again below.
                // Acks are matched on the response thread, so the list is locked for each change.
                lock (_sentMelrevioMonitoringRequests)
                    _sentMelrevioMonitoringRequests.Add(monitoringRequestData);
                _monitoringRequestExecutor.SendRequest(monitoringRequestData);
            }
            catch (SocketException ex)
            {
                lock (_sentMelrevioMonitoringRequests)
                    _sentMelrevioMonitoringRequests.Remove(monitoringRequestData);
                HanldeRequestException(ex);
            }
        }

        /// <summary>
        /// Only WatchUpdate replies carry data from the runtime; every other message id is handled
        /// as the ack of a request sent earlier.
        /// </summary>
        public void ConvertToMonitoringResponseAndPublish (MelrevioMonitoringResponse melrevioMonitoringResponse, RuntimeDetail runtimeDetail)
        {
            BrivoViaMonitor monitoringResponseData = melrevioMonitoringResponse.MonitorData;            

            if (melrevioMonitoringResponse.ResponseHeader.MonitoringMessageId == MonitoringMessageId.WatchUpdate)
            {
                ConvertAndPublishWatchUpdate(monitoringResponseData, runtimeDetail);                
            }
            else
            {
                ConvertAndPublishAckResponses(melrevioMonitoringResponse, runtimeDetail);
            }
        }

        private void ConvertAndPublishWatchUpdate(BrivoViaMonitor monitorData, RuntimeDetail runtimeDetail)
        {
            if (monitorData == null)
            {
                // A watch update without data is reported as an error in the output window, and no
                // responses are published for it.
                _dependency.Resolve<IMelrevioMonitoringService>().PostMonitoringOutputMessage(MelrevioMonitoringMessages.monitoring_watch_update_no_data, OutputWindowMessageType.Error);                                
                return;
            }

            // Each monitor entry becomes one read response, in the order the runtime sent them.
            List<MonitoringResponse> monitoringReads = monitorData.Monitor.Aggregate(
               new List<MonitoringResponse>(),
               (monitoringResponse, portData) => UpdateMonitoringResponseList(monitoringResponse, portData, runtimeDetail));
            
            _eventAggregator.GetEvent<MonitoringResponseReceivedEvent>().Publish(monitoringReads);
        }
        
        private List<MonitoringResponse> UpdateMonitoringResponseList(List<MonitoringResponse> monitoringReads, 
            Monitor portData, RuntimeDetail runtimeDetail)
        {                        
            // The name is split into at most four parts, so a value holding dots (a decimal
            // number, say) stays whole in the fourth part; fewer than four parts throws.
            var dataNameProcesses = portData.Name.Split(new[] { '.' }, 4);
            // The application name is rebuilt as device.runtime.block, which reverses the
            // shortening in GetApplicationBlockName. "App1.Fb1.Out.3.5" splits into "App1", "Fb1",
            // "Out" and "3.5". Forced is set only when Force is exactly "True".
            MonitoringResponse monitoringType = new MonitoringResponse
                    {
                        RequestType = Infrastructure.Types.Runtime.MonitorType.Read,
                        ApplicationName = runtimeDetail.DeviceName + "." + runtimeDetail.RuntimeName + "." + dataNameProcesses[0],
                        FunctionBlockName = dataNameProcesses[1],
                        PortName = dataNameProcesses[2],
                        Value = dataNameProcesses[3],
                        RequestResult = RuntimeRequestResult.RequestAccepted,
                        Forced = portData.Force == "True",                        
                    };
            monitoringReads.Add(monitoringType);

            return monitoringReads;
        }

        private void ConvertAndPublishAckResponses (MelrevioMonitoringResponse melrevioMonitoringResponse, RuntimeDetail runtimeDetail)
        {
            MelrevioMonitoringRequest sentRequest;
            try
            {
                lock (_sentMelrevioMonitoringRequests)
                {
                    // First throws when no stored message has this sequence number, for example on
                    // a second ack for the same message. The catch below turns that into a silent
                    // return.
                    sentRequest = _sentMelrevioMonitoringRequests.First (x => x.RequestHeader.SequenceNumber == melrevioMonitoringResponse.ResponseHeader.SequenceNumber);
                    _sentMelrevioMonitoringRequests.Remove(sentRequest);
                }
            }
            catch (Exception)
            {
                // This mean the ack-response is for a request that has been previously removed from the list.
                return;
            }
            
            if (melrevioMonitoringResponse.MonitorData != null)
            {
                // The error is shown, but the ack is still processed and published.
                _messageService.ShowError("Monitoring ack received with monitor data");
            }            
            
            // The ack carries no port names, so its responses are rebuilt from the names in the
            // stored request, one per monitor entry.
            var ackMonitoringReads = sentRequest.MonitorData.Monitor.Aggregate(
               new List<MonitoringResponse>(),
               (monitoringReads, monitorData) => ConstuctAckMonitoringReads(monitoringReads, monitorData, runtimeDetail, melrevioMonitoringResponse));

            _eventAggregator.GetEvent<MonitoringResponseReceivedEvent>().Publish(ackMonitoringReads);
        }

        private List<MonitoringResponse> ConstuctAckMonitoringReads(List<MonitoringResponse> monitoringResponses,            
            Monitor monitorPort, RuntimeDetail runtimeDetail, MelrevioMonitoringResponse melrevioMonitoringResponse)
        {
            // The name is split at every dot, and any value part after the port is ignored. The
            // header's ResponseId is cast directly to RuntimeRequestResult.
            var splitPortName = monitorPort.Name.Split('.');
            MonitoringResponse monitoringResponse = new MonitoringResponse
                    {
                        RequestType = melrevioMonitoringResponse.ResponseHeader.MonitoringMessageId.ToMonitoringType(),
                        ApplicationName = runtimeDetail.DeviceName + "." + runtimeDetail.RuntimeName + "." + splitPortName[0],
                        FunctionBlockName = splitPortName[1],
                        PortName = splitPortName[2],
                        RequestResult = (RuntimeRequestResult)melrevioMonitoringResponse.ResponseHeader.ResponseId                        
                    };
            monitoringResponses.Add(monitoringResponse);

            return monitoringResponses;
        }        
        
        private void HandleConnectException(Exception exception)
        {
            var exceptionMessage = string.Format(MelrevioSocketMessages.connect_failed, exception.GetType(), exception.Message);
            // Connect socket errors go to the output window, not to a dialog.
            PostMonitoringOutputMessage(exceptionMessage, OutputWindowMessageType.Error);
        }

        private void HanldeRequestException(Exception exception)
        {
            // The sequence number shown is the counter's current value, which is already one past
            // the number given to the failed message.
            var exceptionMessage = string.Format(MelrevioSocketMessages.send_failed, _sequenceNumber, exception.GetType(), exception.Message);
            PostMonitoringOutputMessage(exceptionMessage, OutputWindowMessageType.Error);            
        }

        public void PostMonitoringOutputMessage(string message, OutputWindowMessageType messageType)
        {
            // All output from this service is tagged as Monitoring and indented two levels.
            var outputMessage = new OutputMessage
            {
                Message = message,
                MessageType = messageType,
                SourceType = OutputWindowSourceType.Monitoring,
                MessageIndentLevel = 2
            };

            _eventAggregator.GetEvent<OutputPostedEvent>().Publish(outputMessage);
        }

        private string GetApplicationBlockName(string qualfiedAppBlockName)
        {
            // The qualified name is read as device.runtime.block. A name with fewer than three
            // dot-separated parts throws IndexOutOfRangeException.
            string[] applicationNames = qualfiedAppBlockName.Split('.');
            return applicationNames[2];
        }

        public Task StopMonitoring()
        {
            // Complete stops the block from accepting new batches, and the returned task finishes
            // once the batches already queued have run.
            _requestBlock.Complete();
            return _requestBlock.Completion;
        }
    }
}
