/*
 * Hosts an application block for live monitoring, sitting between function block views and the
 * monitoring service. Watch commands and InterfaceMonitorRequest lists are turned into
 * MonitoringRequest lists and published on MonitoringRequestGeneratedEvent. MonitoringResponse
 * lists arriving on MonitoringResponseReceivedEvent are matched back to function blocks and
 * republished one by one on InterfaceMonitorResponse. Every request carries SerializationId as its
 * application name, and replies are filtered on that same value, so several open monitor documents
 * do not see each other's traffic. Outgoing entries find their block by element Id and incoming
 * replies by block Name; the two static mappers translate between the editor's request types and
 * the service's monitor types.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using BrivoVia.EditorsModule.Events;
using BrivoVia.EditorsModule.ViewModels.Controls;
using BrivoVia.Infrastructure.Common;
using BrivoVia.Infrastructure.Events.Monitoring;
using BrivoVia.Infrastructure.Interfaces;
using BrivoVia.Infrastructure.Types.MonitorService;
using BrivoVia.Infrastructure.Types.Runtime;
using NorvaRio.ViewModels;
using Prism.Commands;
using Prism.Events;

namespace BrivoVia.EditorsModule.ViewModels
{
    [Export]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public class ApplicationMonitorViewModel : ActiveDocumentViewModel
    {
        #region Properties 

        /// <summary>
        /// MEF sets this import after the constructor has run, so it cannot be used there;
        /// Initialize, LoadFromFile and every handler read it.
        /// </summary>
        [Import]
        public ApplicationBlockVm ApplicationBlock { get; set; }

        [Import]
        private IModelProvider ModelProvider { get; set; }

        /// <summary>
        /// The parameter is expected to be a boxed MonitorRequestType; any other object is ignored
        /// by the handler.
        /// </summary>
        public DelegateCommand<object> MonitorRequestCommand { get; set; }

        public string InstanceName { get; set; }

        #endregion Properties 

        #region Construction and Initialization 

        [ImportingConstructor]
        public ApplicationMonitorViewModel(IEventAggregator eventAggregator)
            : base(eventAggregator)
        {
            MonitorRequestCommand = new DelegateCommand<object>(MonitorRequestCommandHandler);
            // Function block views send their own request lists through this event, and the
            // command handler reuses the same method for its combined list.
            eventAggregator.GetEvent<InterfaceMonitorRequest>().Subscribe(InterfaceMonitorRequestHandler);
            // Replies are delivered on a background thread; the handler only reads the function
            // block list and publishes, touching no view state directly.
            eventAggregator.GetEvent<MonitoringResponseReceivedEvent>()
                .Subscribe(MonitoringEventHandler, ThreadOption.BackgroundThread);
        }

        public override void Initialize()
        {
            base.Initialize();
            ApplicationBlock.Initialize();
            // The editor type is assigned after the block's own Initialize has run.
            ApplicationBlock.EditorType = EditorType.ApplicationMonitor;
        }

        public override void LoadFromFile(string documentPath)
        {
            // Loading stays true for the whole load and is cleared on both paths, including when
            // no block id comes back.
            Loading = true;
            base.LoadFromFile(documentPath);
            var applicationBlockId = ModelProvider.LoadApplicationBlock(documentPath);
            // Guid.Empty means the provider loaded no block, and ApplicationBlock stays as
            // Initialize left it.
            if (applicationBlockId != Guid.Empty)
            {
                ApplicationBlock.LoadFromModel(applicationBlockId);
            }
            Loading = false;
        }

        #endregion Construction and Initialization 

        public override void OnActiveChanged()
        {
            base.OnActiveChanged();
            // Only the block's IsActive flag follows this document; nothing else is forwarded.
            ApplicationBlock.IsActive = IsActive;
        }

        #region 

        private void MonitorRequestCommandHandler(object obj)
        {
            try
            {
                if (!(obj is MonitorRequestType)) return;
                var type = (MonitorRequestType)obj;
                // ResetAllWatch skips the per-block lists and sends one application-wide ClearAll
                // request with no function block or port name.
                if (type == MonitorRequestType.ResetAllWatch)
                {
                    EventAggregator.GetEvent<MonitoringRequestGeneratedEvent>()?.Publish
                        (new List<MonitoringRequest>
                         {
                             new MonitoringRequest
                             {
                                 MonitorType = MonitorType.ClearAll,
                                 ApplicationName = SerializationId,
                             }
                         });
                    return;
                }

                // For every other type, each function block builds its own entries for the
                // requested type, and they are concatenated into one list in block order.
                var requests = new List<InterfaceMonitorInfo>();
                foreach (var fb in ApplicationBlock.FunctionBlocks)
                {
                    requests.AddRange(fb.ElementDetails.BuildMonitorRequestList(type));
                }
                // The combined list goes out as a single publish. The handler checks only the
                // first entry's block; later entries each resolve their own name through
                // GetFbName. If no block contributes an entry, nothing is sent.
                InterfaceMonitorRequestHandler(requests);
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// Replies for a different application or an unknown function block are skipped; later
        /// replies in the same list are still handled.
        /// </summary>
        private void MonitoringEventHandler(List<MonitoringResponse> responses)
        {
            foreach (var response in responses)
            {
                // The application name is matched against SerializationId, the same value the
                // requests were sent with.
                if (response.ApplicationName != SerializationId) continue;
                // Blocks are matched by Name, and if two share a name the first one wins.
                var fb = ApplicationBlock.FunctionBlocks.FirstOrDefault
                    (entry => entry.Name == response.FunctionBlockName);
                if (fb == null) continue;

                // Succeded is true only for RequestAccepted. A RequestType outside the six mapped
                // values throws from FromMonitorType and ends the loop, so later replies in that
                // list are not published.
                EventAggregator.GetEvent<InterfaceMonitorResponse>().Publish(new InterfaceMonitorInfo
                    {
                        FunctionBlockId = fb.ElementDetails.Id,
                        EntryName = response.PortName,
                        RequestType = FromMonitorType(response.RequestType),
                        Succeded = response.RequestResult == RuntimeRequestResult.RequestAccepted,
                        Value = response.Value,
                        Forced = response.Forced
                    });
            }
        }

        private void InterfaceMonitorRequestHandler(List<InterfaceMonitorInfo> list)
        {
            // An empty list publishes nothing.
            if (list.Count <= 0) return;
            // Only the first entry's block is looked up; if it is unknown, the whole list is
            // dropped.
            var fb = ApplicationBlock.FunctionBlocks.FirstOrDefault
                (entry => entry.ElementDetails.Id == list[0].FunctionBlockId);
            if (fb == null) return;
            // Each record becomes one request, keeping the order of the list.
            var monitoringRequests =
                list.Select(record => new MonitoringRequest
                                {
                                    MonitorType = FromMonitorRequestType(record.RequestType),
                                    ApplicationName = SerializationId,
                                    FunctionBlockName = GetFbName(record.FunctionBlockId),
                                    PortName = record.EntryName,
                                    Value = record.Value
                                }).ToList();
            EventAggregator.GetEvent<MonitoringRequestGeneratedEvent>().Publish(monitoringRequests);
        }

        private string GetFbName(Guid functionBlockId)
        {
            var result = ApplicationBlock.FunctionBlocks.FirstOrDefault
                (entry => entry.ElementDetails.Id == functionBlockId);
            // An unknown id yields an empty block name rather than null.
            return result == null ? string.Empty : result.Name;
        }

        #region 

        /// <summary>
        /// Reverse of FromMonitorType. The command handler sends ResetAllWatch as an
        /// application-level request before reaching this; a function block's list carrying it
        /// clears the watches as that request does.
        /// </summary>
        private static MonitorType FromMonitorRequestType(MonitorRequestType requestType)
        {
            switch (requestType)
            {
                case MonitorRequestType.RemoveWatch:
                    return MonitorType.RemoveWatch;
                case MonitorRequestType.AddWatch:
                    return MonitorType.AddWatch;
                case MonitorRequestType.ForceValue:
                    return MonitorType.Force;
                case MonitorRequestType.RemoveValue:
                    // RemoveValue maps to RemoveForce; FromMonitorType maps it back, so both directions
                    // must change together.
                    return MonitorType.RemoveForce;
                case MonitorRequestType.ValueReceived:
                    return MonitorType.Read;
                case MonitorRequestType.ResetAllWatch:
                    return MonitorType.ClearAll;
                default:
                    // Reached through the command handler, this exception is swallowed by its
                    // catch; reached through the InterfaceMonitorRequest event, it leaves
                    // InterfaceMonitorRequestHandler and nothing is published.
                    throw new ArgumentOutOfRangeException(@"requestType");
            }
        }

        /// <summary>
        /// Maps a service reply type back to the editor's type. Paired with FromMonitorRequestType,
        /// each of the six values survives a round trip; for example, ValueReceived goes out as
        /// Read and a Read reply comes back as ValueReceived.
        /// </summary>
        private static MonitorRequestType FromMonitorType(MonitorType requestType)
        {
            switch (requestType)
            {
                case MonitorType.Read:
                    return MonitorRequestType.ValueReceived;
                case MonitorType.RemoveWatch:
                    return MonitorRequestType.RemoveWatch;
                case MonitorType.RemoveForce:
                    return MonitorRequestType.RemoveValue;
                case MonitorType.AddWatch:
                    return MonitorRequestType.AddWatch;
                case MonitorType.Force:
                    return MonitorRequestType.ForceValue;
                case MonitorType.ClearAll:
                    return MonitorRequestType.ResetAllWatch;
                default:
                    throw new ArgumentOutOfRangeException(@"requestType");
            }
        }

        #endregion 
        #endregion 
    }
}
