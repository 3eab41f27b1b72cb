/*
 * Sends Melrevio mapping requests over the runtime socket and decodes the responses that come
 * back. To send, each public method builds a byte frame from the request header and the UTF-8 XML,
 * connects through the base executor, sends through CommHandler and writes the request to the
 * mapping output. A connect or send failure becomes an Error output line and a false result. Raw
 * responses published on RawMappingResponseReceivedEvent are queued to an ActionBlock and decoded
 * one at a time. Each header is unmarshalled and the payload read as XML mapping data or a decline
 * code. The result is logged unless it is a map update, then handed to IMappingMonitoringService
 * for publishing.
 */
using System;
using System.ComponentModel.Composition;
using System.IO;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Runtime.Serialization.Json;
using System.Text;
using System.Threading.Tasks.Dataflow;
using BrivoVia.Infrastructure.Common;
using BrivoVia.Infrastructure.Events.Mapping;
using BrivoVia.Infrastructure.Interfaces;
using BrivoVia.Infrastructure.Interfaces.Comm.Communication;
using BrivoVia.Infrastructure.Interfaces.Comm.Monitoring;
using BrivoVia.Editors.Infrastructure.MappingDefinition;
using BrivoVia.Infrastructure.Types.CommHandlerTypes;
using BrivoVia.Infrastructure.Types.MapMonitorService;
using BrivoVia.Infrastructure.Types.Output;
using BrivoVia.Infrastructure.Types.Runtime.Melrevio.Common;
using BrivoVia.Infrastructure.Types.Runtime.Melrevio.Management;
using BrivoVia.Infrastructure.Types.Runtime.Melrevio.Mapping;
using BrivoVia.Infrastructure.Types.Runtime.Melrevio.Monitoring;
using BrivoVia.RuntimeComm.BaseClasses;
using BrivoVia.RuntimeComm.Exceptions;
using MelrevioObject = BrivoVia.Infrastructure.Types.Runtime.Melrevio.Mapping.MelrevioObject;
using RequestMode = BrivoVia.Infrastructure.Types.Runtime.Melrevio.Mapping.RequestMode;
using BrivoVia.RuntimeComm.Messages.MelrevioMessages;
using Prism.Events;

namespace BrivoVia.RuntimeComm.Services.Monitoring
{
   [Export(typeof(IMappingRequestResponseHandler))]
   internal class MappingRequestResponseHandler : MelrevioRequestsExecutor<MappingCommHandler>,
      IMappingRequestResponseHandler
   {
      private readonly IEventAggregator _eventAggregator;
      /// <summary>
      /// Decoding is serialized here: responses are handled one at a time, in the order they were
      /// posted.
      /// </summary>
      private readonly ActionBlock<RawAsyncResponse> _responseBuffer;

      [ImportingConstructor]
      public MappingRequestResponseHandler(IDependency dependency)
         : base(dependency)
      {
         _eventAggregator = Dependency.Resolve<IEventAggregator>();
         _responseBuffer = new ActionBlock<RawAsyncResponse>(x => { DeserializeRawMappingResponse(x); });
         // No thread option is given, so QueueMappingResponse runs on the publisher's thread; it
         // only posts and leaves the decoding to the block.
         _eventAggregator.GetEvent<RawMappingResponseReceivedEvent>().Subscribe(QueueMappingResponse);
      }

      private void QueueMappingResponse(RawAsyncResponse rawAsyncResponse)
      {
         _responseBuffer.Post(rawAsyncResponse);
      }

      private void DeserializeRawMappingResponse(RawAsyncResponse rawResponse)
      {
         var mappingResponseMessage = new MelrevioMappingResponse();
         try
         {
            //deserialize header
            Marshal.SizeOf(mappingResponseMessage.Header);
            // The header decides how the rest is read: DataType picks whether DataBytes is used at
            // all, and as what.
            mappingResponseMessage.Header = MelrevioMappingHeader.MarshalFromArray(rawResponse.HeaderBytes);

            //get our xml if our header shows we have it.
            if (mappingResponseMessage.Header.DataType != DataType.None)
            {
               // With None, ByteData is left unset, so the branches below only read it when
               // DataType promises a payload.
               mappingResponseMessage.ByteData = rawResponse.DataBytes;
            }

            // deserialize xml mapping definition
            if (mappingResponseMessage.Header.DataType == DataType.Xml)
            {
               var stringData = "";
               stringData = Encoding.UTF8.GetString(mappingResponseMessage.ByteData);
               mappingResponseMessage.XmlData = stringData;
               // An Xml payload is kept both as text, for the output log, and as a parsed mapping
               // whose Tags and Name feed the published MappingResponse.
               mappingResponseMessage.MappingData = BrivoViaMapping.Deserialize(stringData);
            }
            else if (mappingResponseMessage.Header.ResponseId == ResponseId.RequestDeclined &&
                     mappingResponseMessage.Header.DataType == DataType.Binary)
            {
               // For a declined map with Binary data, only the first byte is read, and it is taken
               // as the decline reason.
               mappingResponseMessage.RequestDeclinedErrorCode =
                  (RequestDeclinedErrorCodes)mappingResponseMessage.ByteData[0];
            }
         }
         catch (Exception ex)
         {
            // A failure while decoding the header or payload ends here. An Error line is posted,
            // and the response is neither logged as a response nor passed on.
            Dependency.Resolve<IMappingMonitoringService>().PostMappingOutputMessage(
               string.Format(MelrevioMessages.response_deserialization_error, ex.GetType(), ex.Message), OutputWindowMessageType.Error);
            return;
         }

         // Map updates skip the response log; every other decoded response is logged before it is
         // passed on.
         if (mappingResponseMessage.Header.MappingMessageId != MappingMessageId.MapUpdate)
         {
            CreateAndPublishResponseMessage(mappingResponseMessage);
         }

         // Every decoded response is passed on, but IMappingMonitoringService publishes only the
         // MapUpdate ones.
         Dependency.Resolve<IMappingMonitoringService>()
               .ConvertToMappingResponseAndPublish(mappingResponseMessage);
      }

      /// <summary>
      /// Sends a create-map request. Returns false if connecting or sending throws a
      /// RuntimeCommException; the error is logged and not rethrown.
      /// </summary>
      public bool CreateMap(MelrevioMappingRequest request)
      {
         //construct bytes from our request
         var requestBytes = ConstructRequestBytes(request);

         // MelrevioObject and RequestMode only feed the begin line, which is written after a
         // successful send.
         var requestDetails = new MelrevioMappingRequestDetails
         {
            MappingRequest = request,
            MelrevioObject = MelrevioObject.Map,
            RequestMode = RequestMode.Creating
         };

         // A failed connect is reported and returns false before anything is sent. Exceptions
         // other than RuntimeCommException are not caught here and reach the caller.
         try
         {
            //open a connection to the runtime at the given ip and port
            Connect(request.RuntimeDetail);
         }
         catch (RuntimeCommException ex)
         {
            HandleConnectException(ex);
            return false;
         }
         
         try
         {
            CommHandler.SendRequest(requestBytes);
            // The request is logged only after SendRequest returns. A failed send therefore logs
            // just the send error with the header's sequence number, and no begin line.
            CreateAndPublishRequestMessage(requestDetails);
         }
         catch (RuntimeCommException ex)
         {
            HanldeRequestException(ex, request.Header.SequenceNumber);
            return false;
         }
         

         return true;
      }

      /// <summary>
      /// Same steps as CreateMap; the request is logged as creating a Tag.
      /// </summary>
      public bool CreateTag(MelrevioMappingRequest request)
      {
         //construct bytes from our request
         var requestBytes = ConstructRequestBytes(request);

         var requestDetails = new MelrevioMappingRequestDetails
         {
            MappingRequest = request,
            MelrevioObject = MelrevioObject.Tag,
            RequestMode = RequestMode.Creating
         };

         try
         {
            //open a connection to the runtime at the given ip and port
            Connect(request.RuntimeDetail);
         }
         catch (RuntimeCommException ex)
         {
            HandleConnectException(ex);
            return false;
         }
         
         try
         {
            CommHandler.SendRequest(requestBytes);
            CreateAndPublishRequestMessage(requestDetails);
         }
         catch (RuntimeCommException ex)
         {
            HanldeRequestException(ex,request.Header.SequenceNumber);
            return false;
         }

         return true;
      }

      /// <summary>
      /// Sends a tag update, which is logged as Updating mode. It follows the same steps as
      /// CreateMap.
      /// </summary>
      public bool UpdateTag(MelrevioMappingRequest request)
      {
         //construct bytes from our request
         var requestBytes = ConstructRequestBytes(request);

         var requestDetails = new MelrevioMappingRequestDetails
         {
            MappingRequest = request,
            MelrevioObject = MelrevioObject.Tag,
            RequestMode = RequestMode.Updating
         };

         try
         {
            //open a connection to the runtime at the given ip and port
            Connect(request.RuntimeDetail);
         }
         catch (RuntimeCommException ex)
         {
            HandleConnectException(ex);
            return false;
         }

         try
         {
            CommHandler.SendRequest(requestBytes);
            CreateAndPublishRequestMessage(requestDetails);
         }
         catch (RuntimeCommException ex)
         {
            HanldeRequestException(ex, request.Header.SequenceNumber);
            return false;
         }
         
         return true;
      }

      /// <summary>
      /// Same steps as CreateMap; the request is logged as ending a Map.
      /// </summary>
      public bool EndMap(MelrevioMappingRequest request)
      {
         //construct bytes from our request
         var requestBytes = ConstructRequestBytes(request);

         var requestDetails = new MelrevioMappingRequestDetails
         {
            MappingRequest = request,
            MelrevioObject = MelrevioObject.Map,
            RequestMode = RequestMode.Ending
         };

         try
         {
            //open a connection to the runtime at the given ip and port
            Connect(request.RuntimeDetail);
         }
         catch (RuntimeCommException ex)
         {
            HandleConnectException(ex);
            return false;
         }

         try
         {
            CommHandler.SendRequest(requestBytes);
            CreateAndPublishRequestMessage(requestDetails);
         }
         catch (RuntimeCommException ex)
         {
            HanldeRequestException(ex, request.Header.SequenceNumber);
            return false;
         }
        
         return true;
      }

      /// <summary>
      /// Same steps as CreateMap; the request is logged as deleting a Tag.
      /// </summary>
      public bool DeleteTag(MelrevioMappingRequest request)
      {
         //construct bytes from our request
         var requestBytes = ConstructRequestBytes(request);

         var requestDetails = new MelrevioMappingRequestDetails
         {
            MappingRequest = request,
            MelrevioObject = MelrevioObject.Tag,
            RequestMode = RequestMode.Deleting
         };

         try
         {
            //open a connection to the runtime at the given ip and port
            Connect(request.RuntimeDetail);
         }
         catch (RuntimeCommException ex)
         {
            HandleConnectException(ex);
            return false;
         }

         try
         {
            CommHandler.SendRequest(requestBytes);
            CreateAndPublishRequestMessage(requestDetails);
         }
         catch (RuntimeCommException ex)
         {
            HanldeRequestException(ex, request.Header.SequenceNumber);
            return false;
         }

         return true;
      }
      
      /// <summary>
      /// Frames a request as the marshalled header followed directly by the UTF-8 XML. For example,
      /// a 20-byte header with 100 bytes of XML gives a 120-byte array, with the header at offsets
      /// 0-19 and the XML at 20-119. With null XmlData the array holds only the header.
      /// </summary>
      private byte[] ConstructRequestBytes(MelrevioMappingRequest request)
      {
         // type-conversion variables
         MelrevioMappingHeader mySendHeader = request.Header;
         byte[] xmlDataBytes = null;

         if (request.XmlData != null)
         {
            string xmlDataString = request.XmlData;
            // Encoded the same way as in ConstructHeader, so this byte count equals the data
            // length already counted in MessageSize.
            xmlDataBytes = Encoding.UTF8.GetBytes(xmlDataString);
         }

         //calculate the size to use for our buffer
         int lengthData = xmlDataBytes?.Length ?? 0;
         int lengthHeader = Marshal.SizeOf(mySendHeader);

         byte[] requestBytes = new byte[lengthHeader + lengthData];

         //move all the bytes from our header to the bytes array
         Buffer.BlockCopy(mySendHeader.MarshalToArray(), 0, requestBytes, 0, lengthHeader);

         //move all the data our header indicated we have into our array with our header
         if (xmlDataBytes != null)
         {
            Buffer.BlockCopy(xmlDataBytes, 0, requestBytes, lengthHeader, lengthData);
         }

         return requestBytes;
      }

      /// <summary>
      /// Writes three output lines per request: a begin line, the JSON header followed by the XML,
      /// and an end line. Every call in this class passes no exception, so the end line reports
      /// success at Info level. With an exception it would name the exception's type and message at
      /// Error level.
      /// </summary>
      private void CreateAndPublishRequestMessage(MelrevioMappingRequestDetails requestDetails, Exception requestException = null)
      {
         var monitoringService = Dependency.Resolve<IMappingMonitoringService>();

         string beginMessage = string.Format(
            MelrevioMessages.command_begin,
            requestDetails.RequestMode,
            requestDetails.MelrevioObject);

         monitoringService.PostMappingOutputMessage(beginMessage, OutputWindowMessageType.Info);

         var serHeader = new MemoryStream();
         var ser = new DataContractJsonSerializer(typeof(MelrevioMappingHeader));
         // The header is logged as JSON from DataContractJsonSerializer, so the output shows its
         // field values rather than raw bytes.
         ser.WriteObject(serHeader, requestDetails.MappingRequest.Header);

         string requestBefore = string.Format(
            MelrevioMessages.request_begin,
            requestDetails.MappingRequest.Header.SequenceNumber,
            Encoding.UTF8.GetString(serHeader.ToArray()) + "\n" + requestDetails.MappingRequest.XmlData);

         monitoringService.PostMappingOutputMessage(requestBefore, OutputWindowMessageType.Info);

         string requestAfter;

         if (requestException != null)
         {
            requestAfter = string.Format(
            MelrevioMessages.request_end_fail,
            requestDetails.MappingRequest.Header.SequenceNumber,
            requestException.GetType() + ": " + requestException.Message);
         }
         else
         {
            requestAfter = string.Format(
            MelrevioMessages.request_end_success,
            requestDetails.MappingRequest.Header.SequenceNumber);
         }

         monitoringService.PostMappingOutputMessage(requestAfter, requestException == null ? OutputWindowMessageType.Info : OutputWindowMessageType.Error);
      }

      /// <summary>
      /// Writes a response to the monitoring output. Successes are Info and everything else is
      /// Error.
      /// </summary>
      private void CreateAndPublishResponseMessage(MelrevioMappingResponse response)
      {
         var serHeader = new MemoryStream();
         var ser = new DataContractJsonSerializer(typeof(MelrevioMappingHeader));
         ser.WriteObject(serHeader, response.Header);

         string message;

         if (response.Header.MappingMessageId == MappingMessageId.MapUpdate)
         {
            message = string.Format(
               MelrevioMonitoringMessages.monitoring_response_watch_update,
               "\n" + Encoding.UTF8.GetString(serHeader.ToArray()) + "\n" + response.XmlData);

            Dependency.Resolve<IMelrevioMonitoringService>()
                .PostMonitoringOutputMessage(message, OutputWindowMessageType.Info);

            return;
         }
         else if (response.Header.ResponseId == ResponseId.RequestAccepted)
         {
            // The sequence number and the header JSON are joined into the single argument that the
            // success format receives.
            message = string.Format(
               MelrevioMessages.response_end_success,
               response.Header.SequenceNumber + "\n" +
               Encoding.UTF8.GetString(serHeader.ToArray()) + "\n");
         }
         else
         {
            // For a decline that carries no Binary payload, RequestDeclinedErrorCode was never set
            // and shows its default value.
            message = string.Format(
               MelrevioMessages.response_end_fail,
               response.Header.SequenceNumber,
               response.RequestDeclinedErrorCode + "\n" +
               Encoding.UTF8.GetString(serHeader.ToArray()) + "\n");
         }

         var responseType = response.Header.ResponseId == ResponseId.RequestAccepted
                                  ? OutputWindowMessageType.Info
                                  : OutputWindowMessageType.Error;
        
         // Response lines go to the monitoring service's output, while this class's request and
         // error lines go to the mapping output.
         Dependency.Resolve<IMelrevioMonitoringService>()
            .PostMonitoringOutputMessage(message, responseType);
      }

      /// <summary>
      /// Used when Connect throws. The line carries the exception's type and message, with no
      /// sequence number.
      /// </summary>
      private void HandleConnectException(Exception exception)
      {
         var message = string.Format(
            MelrevioSocketMessages.connect_failed,
            exception.GetType(),
            exception.Message);

         Dependency.Resolve<IMappingMonitoringService>().PostMappingOutputMessage(message, OutputWindowMessageType.Error);
      }

      /// <summary>
      /// Used when sending throws. The sequence number ties the failure to the header of the
      /// request that was not sent.
      /// </summary>
      private void HanldeRequestException(Exception exception, ushort sequenceNumber)
      {
         var message = string.Format(
            MelrevioSocketMessages.send_failed,
            sequenceNumber,
            exception.GetType(),
            exception.Message);

         Dependency.Resolve<IMappingMonitoringService>().PostMappingOutputMessage(message, OutputWindowMessageType.Error);
      }

   }
}
