/*
 * Runs the management requests that start applications on a runtime and then keeps track of them.
 * StartApplications registers the comm handler, sends a license query, sends a LoadBootfile
 * request that carries the boot file name, and starts a status query that repeats once a second.
 * Each request takes the next number from a shared counter, and numbers whose send succeeded are
 * kept in an outstanding list. ProcessManagementResponse matches each response against that list
 * and dispatches it by message id. Accepted boot file and status responses update the start
 * manager's shared StartedAppBlocks list.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Threading.Tasks.Dataflow;
using System.Windows;
using BrivoVia.Editors.Infrastructure.Models.DeviceDefinition;
using BrivoVia.Infrastructure.Common;
using BrivoVia.Infrastructure.Constants;
using BrivoVia.Infrastructure.Events;
using BrivoVia.Infrastructure.Events.Management;
using BrivoVia.Infrastructure.Extensions;
using BrivoVia.Infrastructure.Interfaces;
using BrivoVia.Infrastructure.Interfaces.Build;
using BrivoVia.Infrastructure.Interfaces.Comm.Communication;
using BrivoVia.Infrastructure.Interfaces.Comm.Management;
using BrivoVia.Infrastructure.Management;
using BrivoVia.Infrastructure.Types;
using BrivoVia.Infrastructure.Types.CommHandlerTypes;
using BrivoVia.Infrastructure.Types.Output;
using BrivoVia.Infrastructure.Types.Runtime;
using BrivoVia.Infrastructure.Types.Runtime.Melrevio;
using BrivoVia.Infrastructure.Types.Runtime.Melrevio.Common;
using BrivoVia.Infrastructure.Types.Runtime.Melrevio.Management;
using BrivoVia.Infrastructure.Types.Runtime.Resource;
using BrivoVia.RuntimeComm.Messages.MelrevioMessages;
using Prism.Events;
using Block = BrivoVia.Editors.Infrastructure.Models.DeviceDefinition.Block;

namespace BrivoVia.RuntimeComm.Services.Management
{
    /// <summary>
    /// With the NonShared policy, MEF creates a new instance for each import, so the counter,
    /// outstanding list, boot map and poller token all belong to one instance.
    /// </summary>
    [Export(typeof(IMelrevioAppStarter))]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public class MelrevioAppStarter : IMelrevioAppStarter
    {
        /// <summary>
        /// Next sequence number to hand out; CreateMelrevioManagementRequest reads this value and
        /// then increments it.
        /// </summary>
        private ushort                                                    _sequenceNumber;
        private readonly IMelrevioManagementMessageHandler                   _messageHandler;
        private readonly IDependency                                      _dependency;
        private readonly IBrivoViaLogger                                  _logger;
        /// <summary>
        /// Sequence numbers of requests that were sent and not yet answered; a matching response
        /// removes its entry, and Disconnect clears the list.
        /// </summary>
        private readonly List<ushort>                                     _sentRequests;
        /// <summary>
        /// Maps each LoadBootfile request's sequence number to the blocks it was sent for, so an
        /// accepted response can list those blocks; entries are removed only when the send fails.
        /// </summary>
        private readonly Dictionary<ushort, List<Block>>                  _appBlockSequenceMap;
        private readonly IApplicationStartManager                         _applicationStartManager;
        /// <summary>
        /// Null means no poller is running, which lets StopApplicationStatusPoller return early and
        /// lets the ?? in the query methods create a fresh source.
        /// </summary>
        private          CancellationTokenSource                          _queryCts;

        /// <summary>
        /// QueryStopRuntime clears this before it sends, and it is set only when the runtime
        /// accepts a QueryStopRuntime request.
        /// </summary>
        public bool IsAppStopped { get; set; }

        [ImportingConstructor]
        public MelrevioAppStarter(IDependency dependency)
        {
            _dependency              =  dependency;
            _logger                  =  _dependency.Resolve<IBrivoViaLogger>();
            _messageHandler          =  _dependency.Resolve<IMelrevioManagementMessageHandler>();
            _applicationStartManager =  _dependency.Resolve<IApplicationStartManager>();
            _dependency.Resolve<IEventAggregator>().GetEvent<ProjectClosedEvent>().Subscribe(OnProjectClosed);
            _appBlockSequenceMap = new Dictionary<ushort, List<Block>>();
            _sentRequests        = new List<ushort>();
            _logger.LogDebug("Service dependencies successfully resolved.");
        }

        private void OnApplicationExit()
        {
        }

        private void OnProjectClosed(string obj)
        {
        }

        /// <summary>
        /// Always returns true: cancellation is checked once, before anything is sent, and a failed
        /// send inside the steps does not change the result.
        /// </summary>
        public bool StartApplications(List<Block> blocks, RuntimeDetail runtimeDetail, CancellationToken cToken)
        {
            _logger.LogDebug($"Starting applications for <{runtimeDetail}>...");
            cToken.ThrowIfCancellationRequested();
            // Register the comm handler for future use
            _dependency.Resolve<IAsyncSocketCommProvider<ManagementCommHandler>>()
                       .VerifyAndRegisterCommHandler(runtimeDetail);
            // The three requests take consecutive sequence numbers, for example 7, 8 and 9 when
            // the counter starts at 7; every status poll then reuses 9.
            QueryLicenseStatus(runtimeDetail);
            LoadBootFileForActiveRunEnv(blocks, runtimeDetail);
            QueryAppStatus(runtimeDetail);
            return true;
        }

        private void QueryLicenseStatus(RuntimeDetail runtimeDetail)
        {
            _dependency.Resolve<IAsyncSocketCommProvider<ManagementCommHandler>>()
                       .VerifyAndRegisterCommHandler(runtimeDetail);
            _queryCts = _queryCts ?? new CancellationTokenSource();
            var requestQueryLicenseStatus =
                CreateMelrevioManagementRequest(ManagementMessageId.QueryLicenseStatus, runtimeDetail);
            _logger.LogDebug($"Initializing polling block for <{runtimeDetail}>");
            // CreateMelrevioManagementRequest uses the counter and then increments it, so
            // _sequenceNumber - 1 is the number this request carries. The cast keeps the wrap
            // consistent: when the counter is 0, -1 becomes 65535.
            if (_messageHandler.SendRequest(requestQueryLicenseStatus)) _sentRequests.Add((ushort) (_sequenceNumber - 1));
        }

        public bool QueryStopRuntime(RuntimeDetail runtimeDetail)
        {
            // Cleared first so that a true value left from an earlier stop can't be read while
            // this request is outstanding.
            IsAppStopped = false;
            _dependency.Resolve<IAsyncSocketCommProvider<ManagementCommHandler>>()
                       .VerifyAndRegisterCommHandler(runtimeDetail);
            _queryCts = _queryCts ?? new CancellationTokenSource();
            var requestQueryLicenseStatus =
                CreateMelrevioManagementRequest(ManagementMessageId.QueryStopRuntime, runtimeDetail);
            _logger.LogDebug($"Initializing polling block for <{runtimeDetail}>");
            // Reports only whether the send succeeded; the runtime's answer arrives later through
            // ProcessManagementResponse.
            var numUint = _messageHandler.SendRequest(requestQueryLicenseStatus);
            if (numUint)
            {
                _sentRequests.Add((ushort) (_sequenceNumber - 1));
            }

            return numUint;
        }

        public void LoadBootFileForActiveRunEnv(List<Block> blocks, RuntimeDetail runtimeDetail)
        {
            _logger.LogDebug($"Sending LoadBootFileRequest for <{runtimeDetail}>...");
            // The key is taken before the request is built, so it equals the number the request
            // carries: with the counter at 8, both are 8 and the counter becomes 9. Dictionary.Add
            // throws if that key already exists.
            _appBlockSequenceMap.Add(_sequenceNumber, blocks);
            var requestLoadBootFile = CreateMelrevioManagementRequest(
                ManagementMessageId.LoadBootfile,
                runtimeDetail,
                _dependency.Resolve<IBootDirectoryBuilder>().GetBootFileName(runtimeDetail.RuntimeName));
            // Recorded before sending, unlike in the query methods, and undone below along with
            // the map entry if the send fails.
            _sentRequests.Add((ushort) (_sequenceNumber - 1));
            if (_messageHandler.SendRequest(requestLoadBootFile)) return;
            _logger.LogError($"Failed sending request <{_sequenceNumber - 1}> to <{runtimeDetail}>");
            _sentRequests.Remove((ushort) (_sequenceNumber - 1));
            _appBlockSequenceMap.Remove((ushort) (_sequenceNumber - 1));
        }

        public void QueryAppStatus(RuntimeDetail runtimeDetail)
        {
            _dependency.Resolve<IAsyncSocketCommProvider<ManagementCommHandler>>()
                       .VerifyAndRegisterCommHandler(runtimeDetail);
            // The earlier poll loop is cancelled first so that two loops don't keep sending status
            // queries side by side.
            StopApplicationStatusPoller();
            _queryCts = new CancellationTokenSource();
            var requestQueryAppStatus =
                CreateMelrevioManagementRequest(ManagementMessageId.QueryAppStatus, runtimeDetail);
            _logger.LogDebug($"Initializing polling block for <{runtimeDetail}>");
            PollAppBlockStatus(requestQueryAppStatus, _queryCts.Token);
        }

        public void ProcessManagementResponse(MelrevioManagementResponse response)
        {
            _logger.LogDebug($"Processing response from <{response.RuntimeDetail}>...");
            try
            {
                // FirstOrDefault gives 0 when no outstanding number matches, so an unmatched
                // response is still dispatched, with request number 0.
                var associatedRequestNumber =
                    _sentRequests.FirstOrDefault(req => req == response.ResponseHeader.SequenceNumber);
                _logger.LogDebug($"Found associatedRequestNumber <{associatedRequestNumber}>");
                _ = _sentRequests.Remove(associatedRequestNumber);
                // Responses with any other ResponseId are dropped after the lookup.
                if (response.ResponseHeader.ResponseId == ResponseId.RequestAccepted)
                    HandleAcceptedResponse(associatedRequestNumber, response);
                else if (response.ResponseHeader.ResponseId == ResponseId.RequestDeclined)
                    HandleDeclinedResponse(associatedRequestNumber, response);
            }
            catch (Exception ex)
            {
                // Any exception from the lookup or from the handlers above lands here. It is
                // reported with the response's sequence number, the exception type and the
                // exception text.
                _logger.LogError($"Failed to find associatedRequest for response from <{response.RuntimeDetail}>");
                var messageToWindow =
                    string.Format(
                        MelrevioMessages.no_matching_request,
                        response.ResponseHeader.SequenceNumber,
                        ex.GetType().ToString(),
                        ex.Message);
                _dependency.Resolve<IApplicationStartManager>().PostStartOutputMessage(messageToWindow, OutputWindowMessageType.Error);
            }
        }

        private void HandleAcceptedResponse(
            int                      associatedRequestNumber,
            MelrevioManagementResponse  response)
        {
            // Each response carries one id, so at most one of these branches runs; a
            // QueryStopRuntime response falls through to the code below.
            if (response.ResponseHeader.ManagementMessageId == ManagementMessageId.QueryAppStatus)
                HandleQueryAppStatusResponse(response);
            if (response.ResponseHeader.ManagementMessageId == ManagementMessageId.LoadBootfile)
                HandleLoadBootFileResponse(associatedRequestNumber, response);
            if (response.ResponseHeader.ManagementMessageId == ManagementMessageId.QueryLicenseStatus)
                HandelLicenseStatusResponse(response);
            if (response.ResponseHeader.ManagementMessageId != ManagementMessageId.QueryStopRuntime) return;
            IsAppStopped = true;
            _messageHandler.Disconnect();
        }

        private void HandelLicenseStatusResponse(MelrevioManagementResponse response)
        {
            // raspbian devices skip the licence check entirely.
            if (response.RuntimeDetail.Platform == BrivoViaDevicePlatform.raspbian) return;
            ResponseForLicense result = response.LicneseResponse;
            // Every result other than this one shows the warning. MessageBox.Show blocks this
            // thread until OK is pressed, and DefaultDesktopOnly lets it appear without an owner
            // window.
            if (result != ResponseForLicense.DevValidLiceKeyValidLiceNotExpired)
            {
                MessageBox.Show($"Runtime license is invalid for:{Environment.NewLine}" +
                                $"{Environment.NewLine}Device: {response.RuntimeDetail.DeviceName} {Environment.NewLine}Ip address: {response.RuntimeDetail.Ip}" +
                                $"{Environment.NewLine}{Environment.NewLine}The current runtime will stop after 1 hour." +
                                $"{Environment.NewLine}Please register your device (Help->RegistrationForm) to get a free 30 day trial license.",
                                "Warning",
                                MessageBoxButton.OK,
                                MessageBoxImage.Exclamation,
                                MessageBoxResult.OK,
                                MessageBoxOptions.DefaultDesktopOnly);
            }
        }

        private void HandleDeclinedResponse(int associatedRequestNumber, MelrevioManagementResponse response)
        {
            // The request number is the one found in the outstanding list, so it is 0 if nothing
            // matched.
            var messageToWindow = 
                string.Format(
                    MelrevioMessages.response_end_fail,
                    associatedRequestNumber,
                    response.RequestDeclinedErrorCode);
            _applicationStartManager.PostStartOutputMessage(messageToWindow, OutputWindowMessageType.Error);
        }

        /// <summary>
        /// Every call uses up one sequence number. With no data the request is sent as None;
        /// otherwise the text is sent as UTF-8 character data.
        /// </summary>
        private MelrevioManagementRequest CreateMelrevioManagementRequest(
            ManagementMessageId messageId,
            RuntimeDetail runtimeDetail,
            string data = null)
        {
            var       header =
                new MelrevioManagementHeader
                {
                    StartTag          = MelrevioHeaderConstants.StartTag,
                    MessageSize       = 0,
                    ManagementMessageId = messageId,
                    SequenceNumber    = _sequenceNumber++,
                    DataType          = data is null ? DataType.None : DataType.String,
                    Revision          = MelrevioHeaderConstants.Revision,
                    HandshakeMode     = MelrevioHeaderConstants.HandShakeModeOff
                };
            var          messageBytes = data is null ? null : Encoding.UTF8.GetBytes(data);
            // Counts every header byte after the start tag and the size field, plus the data
            // bytes. UTF-8 byte length is used, not character count, so "café" adds 5 rather than
            // 4.
            header.MessageSize = (ushort) (Marshal.SizeOf(header) +
                (messageBytes != null ? messageBytes.Length : 0) -
                Marshal.SizeOf(header.StartTag)                      -
                Marshal.SizeOf(header.MessageSize));
            var request = new MelrevioManagementRequest
            {
                RequestHeader = header,
                Data          = data,
                RuntimeDetail = runtimeDetail
            };
            return request;
        }

        private void HandleLoadBootFileResponse(int associatedRequestNumber, MelrevioManagementResponse response)
        {
            // Success is reported under the number from the outstanding list, but the blocks are
            // looked up by the response's own sequence number, which is the key
            // LoadBootFileForActiveRunEnv stored.
            var responseMessage = string.Format(MelrevioMessages.response_end_success, associatedRequestNumber);
            _applicationStartManager.PostStartOutputMessage(responseMessage);
            // Each block starts out not running and with no resource, and a later status response
            // brings Running in line with the runtime's report.
            var blocks = _appBlockSequenceMap.GetValue(response.ResponseHeader.SequenceNumber).ConvertAll(x =>
                new StartedAppBlocks
                {
                    Name          = x.Name,
                    RuntimeDetail = response.RuntimeDetail,
                    Running       = false,
                    Resource      = null
                });
            _applicationStartManager.StartedAppBlocks.AddRange(blocks);
        }

        private void HandleQueryAppStatusResponse(MelrevioManagementResponse response)
        {
            var brivoViaRteStatus = response.BrivoViaRteStatus;
            var runtimeDetail   = response.RuntimeDetail;
            // A block counts as running only when ErrorMsg is exactly NoError under ordinal
            // comparison, so any difference in case or spacing counts as not running.
            var applications = brivoViaRteStatus.Blocks.ConvertAll(block => new StartedAppBlocks
            {
                Name = block.Name,
                Running = string.Compare(block.ErrorMsg, "NoError", StringComparison.Ordinal) == 0,
                RuntimeDetail = runtimeDetail
            });
            // Pairs every reported block with every started entry and keeps pairs with the same
            // runtime and name whose Running values differ. It then toggles the started entry: a
            // started Pump with Running false and a NoError report becomes true. ToList fixes the
            // set before any entry changes.
            applications.SelectMany(runtimeApplication => _applicationStartManager.StartedAppBlocks,
                                                         (runtimeApplication, startedAppBlocks)
                                                             => new
                                                             {
                                                                 runtimeApplication,
                                                                 startedAppBlocks
                                                             })
                        .Where(x => x.runtimeApplication.RuntimeDetail.Equals(x.startedAppBlocks.RuntimeDetail))
                        .Where(x => x.runtimeApplication.Name == x.startedAppBlocks.Name)
                        .Where(x => !x.runtimeApplication.Running.Equals(x.startedAppBlocks.Running))
                        .Select(x => x.startedAppBlocks).ToList()
                        .ForEach(application => application.Running = !application.Running);
            // Subscribers receive the list built from the report, not the StartedAppBlocks entries
            // changed above.
            _dependency.Resolve<IEventAggregator>().GetEvent<AppBlockStatusChangedEvent>().Publish(applications);
        }

        private void PollAppBlockStatus(MelrevioManagementRequest request, CancellationToken cancellationToken)
        {
            // Declared before the local function so that the closure can post back into the block;
            // it is assigned before the first Post, so it is set when ActionFunc runs.
            var pollingBlock = default(ActionBlock<MelrevioManagementRequest>);
            async Task ActionFunc(MelrevioManagementRequest req)
            {
                if (_messageHandler.SendRequest(req))
                {
                    _sentRequests.Add((ushort) (_sequenceNumber - 1));
                }
                else
                {
                    return;
                }

                // A failed send returns above and ends the loop. Cancelling the token ends this
                // delay with an exception, so nothing is posted again.
                await Task.Delay(TimeSpan.FromSeconds(1), cancellationToken).ConfigureAwait(false);
                // The next poll is queued from inside the handler. With the default parallelism of
                // one, it runs after this call finishes, giving about one query per second plus
                // the send time.
                _ = pollingBlock.Post(req);
            }

            var executionDataflowBlockOptions = new ExecutionDataflowBlockOptions
            {
                CancellationToken = cancellationToken
            };
            pollingBlock = new ActionBlock<MelrevioManagementRequest>(
                ActionFunc,
                executionDataflowBlockOptions);
            _ = pollingBlock.Post(request);
        }

        public void StopApplicationStatusPoller()
        {
            if (_queryCts is null)
            {
                return;
            }
            // The source is disposed right after it is cancelled; nulling the field keeps it from
            // being cancelled or disposed a second time.
            using (_queryCts)
            {
                _queryCts.Cancel();
            }
            _queryCts = null;
        }

        public void VerifyAndRegisterCommHandler(RuntimeDetail runtimeDetail)
        {
            // Registers under a per-runtime instance name only once; later calls for the same
            // runtime return without resolving anything.
            var instanceName = _dependency.GetInstanceName(runtimeDetail);
            if (_dependency.ContainsInstance<IMelrevioAppStarter>(instanceName)) return;
            {
                var commHandler = _dependency.Resolve<IMelrevioAppStarter>();
                _dependency.RegisterInstance<IMelrevioAppStarter>(instanceName, commHandler);
            }
        }

        public void Disconnect(RuntimeDetail runtimeDetail)
        {
            _sentRequests.Clear();
            StopApplicationStatusPoller();
            // Matches only on Ip and Port, so all entries for that endpoint are removed, whatever
            // the rest of their RuntimeDetail holds.
            _ = _applicationStartManager
                .StartedAppBlocks.RemoveAll(
                    x => x.RuntimeDetail.Ip == runtimeDetail.Ip && x.RuntimeDetail.Port == runtimeDetail.Port);
        }
    }
}
