/*
 * Turns mapping requests published on the event aggregator into Melrevio mapping messages and
 * hands them to IMappingRequestResponseHandler. MappingRequestGeneratedEvent delivers each request
 * on the UI thread to QueueMappingRequest, which posts it to an ActionBlock. The block runs
 * ExecuteMappingRequest for one request at a time, in posting order, so headers take consecutive
 * numbers from the shared _sequenceNumber field. For each request it makes sure a comm handler
 * exists for the target runtime, builds the header and request, and calls the handler method that
 * matches the request type. Decoded responses come back through
 * ConvertToMappingResponseAndPublish, and output lines go out through PostMappingOutputMessage.
 */
using System;
using System.ComponentModel.Composition;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading.Tasks.Dataflow;
using BrivoVia.Infrastructure.Events.Mapping;
using BrivoVia.Infrastructure.Events.Output;
using BrivoVia.Infrastructure.Interfaces;
using BrivoVia.Infrastructure.Interfaces.Comm.Communication;
using BrivoVia.Infrastructure.Interfaces.Comm.Monitoring;
using BrivoVia.Infrastructure.Types.CommHandlerTypes;
using BrivoVia.Infrastructure.Types.MapMonitorService;
using BrivoVia.Infrastructure.Types.Output;
using BrivoVia.Infrastructure.Types.Runtime;
using BrivoVia.Infrastructure.Types.Runtime.Melrevio.Common;
using BrivoVia.Infrastructure.Types.Runtime.Melrevio.Mapping;
using Prism.Events;

namespace BrivoVia.RuntimeComm.Services.Monitoring
{
   [Export(typeof(IMappingMonitoringService))]
   public class MappingMonitoringService : IMappingMonitoringService
   {
      private readonly IMappingRequestResponseHandler _mappingRequestResponseHandler;

      private readonly IDependency _dependency;
      /// <summary>
      /// Built with the default ActionBlock options, so it processes one request at a time; this
      /// keeps concurrent increments away from _sequenceNumber.
      /// </summary>
      private readonly ActionBlock<MappingRequest> _requestsActionBlock;
      private readonly IEventAggregator _eventAggregator;
      /// <summary>
      /// Next header sequence number; only ConstructHeader reads and advances it, starting from 0
      /// for each service instance.
      /// </summary>
      private ushort _sequenceNumber;

      [ImportingConstructor]
      public MappingMonitoringService(IDependency dependency)
      {
         _dependency = dependency;
         _eventAggregator = _dependency.Resolve<IEventAggregator>();
         _mappingRequestResponseHandler = _dependency.Resolve<IMappingRequestResponseHandler>();

         // An exception from one request is caught and logged here, including the
         // ArgumentOutOfRangeException for an unknown type. This stops the block from faulting, so
         // it keeps taking later requests.
         _requestsActionBlock = new ActionBlock<MappingRequest>(x =>
         {
            try
            {
               ExecuteMappingRequest(x);
            }
            catch (Exception ex)
            {
               _dependency.Resolve<IBrivoViaLogger>().LogError("Failed to execute mapping request.", ex);
            }
         });

         // UIThread makes Prism call QueueMappingRequest on the UI thread, and true keeps a strong
         // reference to this subscriber. Posting returns at once, so the UI thread never waits on
         // socket work.
         _eventAggregator.GetEvent<MappingRequestGeneratedEvent>().Subscribe(QueueMappingRequest, ThreadOption.UIThread, true);
      }

      /// <summary>
      /// queues a mapping request so that requests are handled in order.
      /// </summary>
      /// <param name="mappingRequest"></param>
      private void QueueMappingRequest(MappingRequest mappingRequest)
      {
         _requestsActionBlock.Post(mappingRequest);
      }

      /// <summary>
      /// The comm handler check runs before any header is built, so if it throws, the request is
      /// dropped without using up a sequence number.
      /// </summary>
      private void ExecuteMappingRequest(MappingRequest request)
      {
         // verify comm handler has been registered, create it if not...
         _dependency.Resolve<IAsyncSocketCommProvider<MappingCommHandler>>()
                  .VerifyAndRegisterCommHandler(request.RuntimeDetail);

         // Each handler method connects before it sends and reports a failed connection itself.
         switch (request.MapRequestType)
         {
            case MapRequestType.CreateMap:
               var createMapRequest = ConstructMelrevioRequest(MappingMessageId.CreateMap, request);
               _mappingRequestResponseHandler.CreateMap(createMapRequest);
               break;
            case MapRequestType.CreateTags:
               var createTagRequest = ConstructMelrevioRequest(MappingMessageId.CreateTags, request);
               _mappingRequestResponseHandler.CreateTag(createTagRequest);
               break;
            case MapRequestType.UpdateTags:
               var updateTagRequest = ConstructMelrevioRequest(MappingMessageId.UpdateTags, request);
               _mappingRequestResponseHandler.UpdateTag(updateTagRequest);
               break;
            case MapRequestType.EndMap:
               var endMappingRequest = ConstructMelrevioRequest(MappingMessageId.EndMap, request);
               _mappingRequestResponseHandler.EndMap(endMappingRequest);
               break;
            case MapRequestType.DeleteTags:
               var deleteTagRequest = ConstructMelrevioRequest(MappingMessageId.DeleteTags, request);
               _mappingRequestResponseHandler.DeleteTag(deleteTagRequest);             
               break;
            default:
               throw new ArgumentOutOfRangeException();
         }
      }

      /// <summary>
      /// Constructs the Melrevio Request for the given message id.
      /// </summary>
      private MelrevioMappingRequest ConstructMelrevioRequest(MappingMessageId messageId, MappingRequest request)
      {
         // The same XmlData string feeds both the header's size calculation and the payload, so
         // MessageSize matches the bytes the handler appends later.
         return new MelrevioMappingRequest()
         {
            Header = ConstructHeader(messageId, request.XmlData),
            RuntimeDetail = request.RuntimeDetail,
            XmlData = request.XmlData
         };
      }

      /// <summary>
      /// constructs the header for the Melrevio Messae and increments the sequence number.
      /// </summary>
      /// <param name="mappingMessageId"></param>
      /// <param name="xmlData"></param>
      /// <returns></returns>
      private MelrevioMappingHeader ConstructHeader(MappingMessageId mappingMessageId, string xmlData)
      {
         // type-conversion variables
         var mySendHeader = new MelrevioMappingHeader();

         mySendHeader.StartTag = MelrevioHeaderConstants.StartTag;
         //initialize the first bits of the header
         mySendHeader.MessageSize = 0;
         mySendHeader.MappingMessageId = mappingMessageId;
         // Post-increment: the first header gets 0, the next 1, and so on. As a ushort the counter
         // wraps from 65535 back to 0 unless overflow checking is enabled.
         mySendHeader.SequenceNumber = _sequenceNumber++;
         // A null string means no payload. An empty string still marks the message as Xml, with
         // zero data bytes.
         mySendHeader.DataType = xmlData == null ? DataType.None : DataType.Xml;
         mySendHeader.Revision = MelrevioHeaderConstants.Revision;
         mySendHeader.HandshakeMode = MelrevioHeaderConstants.HandShakeModeOn;

         byte[] xmlDataBytes = null;

         if (xmlData != null)
         {        
            xmlDataBytes = Encoding.UTF8.GetBytes(xmlData);
         }

         //calculate the size to use for our buffer
         int lengthData = xmlDataBytes?.Length ?? 0;
         // MessageSize counts the header bytes after StartTag and MessageSize, plus the payload.
         // For example, a header that marshals to 20 bytes with a 4-byte StartTag and a 2-byte
         // MessageSize, carrying 100 bytes of XML, gives 20 - 4 - 2 + 100 = 114.
         int lengthHeader = Marshal.SizeOf(mySendHeader) -
                            Marshal.SizeOf(mySendHeader.StartTag) - Marshal.SizeOf(mySendHeader.MessageSize) +
                            lengthData;

         // The cast keeps only the low 16 bits, so a total above 65535 is truncated.
         mySendHeader.MessageSize = (ushort)lengthHeader;

         return mySendHeader;
      }

      /// <summary>
      /// converts a Raw Mapping Response into a MappingResponse and publishes it for the command bar.
      /// </summary>
      /// <param name="response"></param>
      public void ConvertToMappingResponseAndPublish(MelrevioMappingResponse response)
      {
         // Any ResponseId other than RequestAccepted counts as declined, and Tags are read only
         // when the header says the payload is Xml.
         var mappingResponseMessage = new MappingResponse
         {
            RequestResult = response.Header.ResponseId == ResponseId.RequestAccepted
                               ? RuntimeRequestResult.RequestAccepted
                               : RuntimeRequestResult.RequestDeclined,
            Tags = response.Header.DataType == DataType.Xml ? response.MappingData.Tags : null,
            // An ack carries no mapping data.
            MapName = response.MappingData?.Name
         };

         // Only map updates reach MappingResponseReceivedEvent. For other message ids the
         // converted response is built and then discarded; the handler has already written those
         // responses to the monitoring output.
         if (response.Header.MappingMessageId == MappingMessageId.MapUpdate)
         {
            _eventAggregator.GetEvent<MappingResponseReceivedEvent>().Publish(mappingResponseMessage);
         }
      }

      /// <summary>
      /// Registers at most one provider instance per uniqueName; a repeat call with the same name
      /// returns without resolving anything.
      /// </summary>
      public void RegisterCommHandler(string uniqueName)
      {
         if (_dependency.ContainsInstance<IAsyncSocketCommProvider<MappingCommHandler>>(uniqueName))
         {
            return;
         }

         // Create Tcp/Ip wrapper
         var asyncTcpIpProvider = _dependency.Resolve<IAsyncSocketCommProvider<MappingCommHandler>>();

         _dependency.RegisterInstance<IAsyncSocketCommProvider<MappingCommHandler>>(uniqueName, asyncTcpIpProvider);
      }

      /// <summary>
      /// Publishes a message to the output window for tracking mapping messages.
      /// </summary>
      /// <param name="message"></param>
      /// <param name="type"></param>
      public void PostMappingOutputMessage(string message, OutputWindowMessageType type)
      {
         var messageToPost = new OutputMessage
         {
            SourceType = OutputWindowSourceType.Mapping,
            Message = message,
            MessageType = type
         };

         _eventAggregator.GetEvent<OutputPostedEvent>().Publish(messageToPost);
      }
   }
}
