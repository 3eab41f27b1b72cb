/*
 * Routes batches of monitoring requests to the service for their target application. Batches
 * arrive from MonitoringRequestGeneratedEvent on a background thread and are posted to an
 * ActionBlock, which routes one batch at a time. CompleteProcessingRequests stops intake and lets
 * callers await the batches still queued.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using System.Threading.Tasks;
using System.Threading.Tasks.Dataflow;
using BrivoVia.Infrastructure.Common;
using BrivoVia.Infrastructure.Events.Monitoring;
using BrivoVia.Infrastructure.Interfaces;
using BrivoVia.Infrastructure.Interfaces.Comm.Monitoring;
using BrivoVia.Infrastructure.Types.MonitorService;
using Prism.Events;

namespace BrivoVia.RuntimeComm.Services.Monitoring
{
   [Export(typeof(IMonitoringServiceManager))]
   public class MonitoringServiceManager : IMonitoringServiceManager
   {
      private readonly IDependency _dependency;
      private readonly ActionBlock<List<MonitoringRequest>> _requestActionBlock;

      [ImportingConstructor]
      public MonitoringServiceManager(IDependency dependency)
      {
         _dependency = dependency;
         _requestActionBlock = new ActionBlock<List<MonitoringRequest>>(x =>
         {
            try
            {
               RouteMonitoringRequests(x);
            }
            catch (Exception ex)
            {
               // A batch that cannot be routed is dropped; the block keeps taking later batches.
               _dependency.Resolve<IBrivoViaLogger>().LogError("Failed to route monitoring requests.", ex);
            }
         });

         // With keepSubscriberReferenceAlive set to false, Prism holds only a weak reference to
         // this subscriber.
         _dependency.Resolve<IEventAggregator>().GetEvent<MonitoringRequestGeneratedEvent>()
                  .Subscribe(OnMonitoringRequestGenerated, ThreadOption.BackgroundThread, false, null);
      }

      public void OnMonitoringRequestGenerated(List<MonitoringRequest> monitoringRequest)
      {
         _requestActionBlock.Post(monitoringRequest);
      }

      public void RouteMonitoringRequests(List<MonitoringRequest> monitoringRequests)
      {
         // The whole batch is routed by the ApplicationName of its first request. An empty list
         // makes First() throw, and the block's catch logs it.
         AppTarget appTarget = _dependency.Resolve<IComponentModelProvider>()
                                .GetAppTargetFromApplicationBlockName(monitoringRequests.First().ApplicationName);

         switch (appTarget)
         {
            case AppTarget.BrivoVia:
               _dependency.Resolve<IMelrevioMonitoringService>().QueueMonitoringRequest(monitoringRequests);
               break;

            // UserInterface batches are dropped without any output.
            case AppTarget.UserInterface:
               break;

            default:
               throw new ArgumentOutOfRangeException();
         }
      }

      /// <summary>
      /// After Complete, later Post calls return false and new batches are ignored. The returned
      /// task finishes once the queued batches are done.
      /// </summary>
      public Task CompleteProcessingRequests()
      {
         _requestActionBlock.Complete();
         return _requestActionBlock.Completion;
      }
   }
}
