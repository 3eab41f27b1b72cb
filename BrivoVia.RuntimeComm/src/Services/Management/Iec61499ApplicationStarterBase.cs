/*
 * Downloads IEC 61499 application blocks to a runtime and starts them, with subclasses supplying
 * the resource, the request executor and runtime-specific steps through virtual hooks.
 * DownloadAndStartApplications registers a comm handler, connects once, runs HandleDownload for
 * each block and disconnects in a finally block. For each block, ConstructDownloadObjects turns
 * the block's model into an ordered list: the resource, then its function blocks, its connections,
 * and last its parameter writes. DownloadApplicationObjects sends these one by one through
 * DownloadRequestsExecutor and reports progress. The block is then started, recorded in
 * StartedAppBlocks and announced with an event.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using BrivoVia.Editors.Infrastructure.ABDefinition;
using BrivoVia.Editors.Infrastructure.Models.DeviceDefinition;
using BrivoVia.Infrastructure.Events.Management;
using BrivoVia.Infrastructure.Events.Monitoring;
using BrivoVia.Infrastructure.Extensions;
using BrivoVia.Infrastructure.Interfaces;
using BrivoVia.Infrastructure.Interfaces.Comm.Communication;
using BrivoVia.Infrastructure.Interfaces.Comm.Management;
using BrivoVia.Infrastructure.Interfaces.Comm.Monitoring;
using BrivoVia.Infrastructure.Types;
using BrivoVia.Infrastructure.Types.Output;
using BrivoVia.Infrastructure.Types.Runtime;
using BrivoVia.Infrastructure.Types.Runtime.Forte;
using BrivoVia.Infrastructure.Types.Runtime.Resource;
using BrivoVia.RuntimeComm.Messages.ForteMessages;
using BrivoVia.RuntimeComm.Properties;
using Prism.Events;
using Setting = BrivoVia.Editors.Infrastructure.Models.DeviceDefinition.Setting;
using Type = BrivoVia.Infrastructure.Types.Runtime.Forte.Type;

namespace BrivoVia.RuntimeComm.Services.Management
{
    /// <summary>
    /// Base for runtime-specific starters; the base hooks do nothing, return true or return null
    /// until a subclass overrides them.
    /// </summary>
    internal class Iec61499ApplicationStarterBase
    {
        protected readonly IResourceProvider ResourceProvider;

        private readonly IApplicationStartManager _applicationStartManager;
        private readonly IStatusBarNotifier _statusBarNotifier;
        private readonly IComponentModelProvider _componentModelProvider;
        private readonly IRuntimeModelProvider _runtimeModelProvider;
        protected readonly IDependency Dependency;

     
        /// <summary>
        /// Typed dynamic, so its Connect, Create*, WriteFbParameter, StartResource and Disconnect
        /// calls bind at run time. A subclass must set it before DownloadAndStartApplications runs.
        /// </summary>
        public dynamic DownloadRequestsExecutor { get; protected set; }

        /// <summary>
        /// Set per block in HandleDownload and read in DownloadApplicationObjects as the divisor of
        /// the progress percentage.
        /// </summary>
        private int _totalApplicationObjects;

        /// <summary>
        ///     To turn off monitoring during operating things that may crash the stack.
        /// </summary>
        protected virtual void TurnMonitoringOff()
        {
            
        }
        
        /// <summary>
        /// Base returns true. A false from an override marks the block as failed, but the resource
        /// is still started afterwards.
        /// </summary>
        protected virtual bool WriteRuntimeParameters(RuntimeDetail runtimeDetail)
        {
            return true;
        }


        /// <summary>
        /// Each service is resolved once from the container here and kept for the starter's
        /// lifetime.
        /// </summary>
        protected Iec61499ApplicationStarterBase(IDependency dependency)
        {
            Dependency = dependency;
            ResourceProvider = Dependency.Resolve<IResourceProvider>();
            _applicationStartManager = Dependency.Resolve<IApplicationStartManager>();
            _statusBarNotifier = Dependency.Resolve<IStatusBarNotifier>();
            _componentModelProvider = Dependency.Resolve<IComponentModelProvider>();
            _runtimeModelProvider = Dependency.Resolve<IRuntimeModelProvider>();
        }

        /// <summary>
        /// Base returns null. The returned resource is used both as the first download object and
        /// as the argument to StartResource.
        /// </summary>
        protected virtual Resource ConstructAndGetResource(string applicationName)
        {
            return null;
        }

        public bool DownloadAndStartApplications(List<Block> appBlocks, RuntimeDetail runtimeDetail, CancellationToken cToken)
        {
            var instanceName = Dependency.GetInstanceName(runtimeDetail);
            // The comm handler is registered under the runtime's instance name before any
            // connection is attempted.
            Dependency.Resolve<ICommServiceProvider>().RegisterCommHandler(instanceName);

            // Connect returns null on success. Otherwise it returns an error object whose type and
            // message go into the output window, and no block is downloaded.
            var result = DownloadRequestsExecutor.Connect(runtimeDetail);
            if(result != null)
            {
                _applicationStartManager.PostStartOutputMessage(string.Format(Commands.Default.Error_ConnectionFailed, result.GetType(), result.Message), OutputWindowMessageType.Error);
                return false;
            }

            // ReturnOnErrorForEach stops at the first block that fails. Later blocks are not
            // downloaded. The connection is closed afterwards, also when cancellation throws.
            bool startSuccess;
            try
            {
                startSuccess = appBlocks.ReturnOnErrorForEach(block => HandleDownload(block, runtimeDetail, cToken));
            }
            finally
            {
                DownloadRequestsExecutor.Disconnect(runtimeDetail);
            }
            return startSuccess;
        }

        private bool HandleDownload(Block block, RuntimeDetail runtimeDetail, CancellationToken cToken)
        {
            _applicationStartManager.PostStartOutputMessage(string.Format(ForteDownloadMessages.Default.download_level2_info, block.Name, runtimeDetail.DeviceName, runtimeDetail.RuntimeName), OutputWindowMessageType.Info);

            // Monitoring is turned off before any object for this block is sent.
            TurnMonitoringOff();

            var appName = block.Name;
            var resource = ConstructAndGetResource(appName);
            var downloadObjects = ConstructDownloadObjects(runtimeDetail, resource, block);


            var message = string.Format(ForteDownloadMessages.Default.download_downloading_message, appName);
            _statusBarNotifier.PostMessage(0, StatusBarStatus.Busy, message);
            // The list always holds at least the resource entry, so this count is never zero and
            // the progress division cannot divide by zero.
            _totalApplicationObjects = downloadObjects.Count;

            // Starts at 1 so the last object reports 100 percent. With four objects the progress
            // reads 25, 50, 75, 100.
            var downloadedOjectCount = 1;
            // The counter is a local passed by ref through the lambda, so every call sees the
            // value the previous call left.
            var success = downloadObjects.ReturnOnErrorForEach(forteObject =>
                DownloadApplicationObjects(forteObject, ref downloadedOjectCount, cToken));

            _statusBarNotifier.RefreshStatusBar();
            if (!WriteRuntimeParameters(runtimeDetail))
            {
                success = false;
            }

            // StartResource runs whatever the object download and parameter write returned, so a
            // partly downloaded block is still started.
            var started = DownloadRequestsExecutor.StartResource(resource);

            var startedAppBlocks = Dependency.Resolve<IApplicationStartManager>().StartedAppBlocks;
            // An entry is added even when the start failed, with Running set to false.
            startedAppBlocks.Add(new StartedAppBlocks
            {
                Name = block.Name,
                RuntimeDetail = runtimeDetail,
                Resource = resource,
                Running = started
            });

            // The event carries the whole StartedAppBlocks list, not just this block.
            Dependency.Resolve<IEventAggregator>().GetEvent<AppBlockStatusChangedEvent>().Publish(startedAppBlocks);

            return success && started;
        }

        private bool DownloadApplicationObjects(ForteDownloadObject downloadObject, ref int objectCount, CancellationToken cToken)
        {
            // Cancellation surfaces as an OperationCanceledException. The remaining objects are
            // skipped, and so is StartResource. DownloadAndStartApplications still disconnects.
            cToken.ThrowIfCancellationRequested();

            // Integer arithmetic: 2 * 100 / 3 gives 66.
            _statusBarNotifier.UpdateTaskProgressValue(objectCount * 100 / _totalApplicationObjects);

            // A type not listed here sends nothing and counts as success.
            switch (downloadObject.Type)
            {
                case Type.Resource:
                    if (!DownloadRequestsExecutor.CreateResource((Resource)downloadObject.ForteObjectInstance)) return false;
                    break;
                case Type.Functionblock:
                    if (!DownloadRequestsExecutor.CreateFb((FunctionBlock)downloadObject.ForteObjectInstance, downloadObject.ResourceInstance)) return false;
                    break;
                case Type.Connection:
                    if (!DownloadRequestsExecutor.CreateConnection((Connector)downloadObject.ForteObjectInstance, downloadObject.ResourceInstance)) return false;
                    break;
                case Type.Parameter:
                    if (!DownloadRequestsExecutor.WriteFbParameter((Setting)downloadObject.ForteObjectInstance, downloadObject.ResourceInstance)) return false;
                    break;
            }
            // Only reached on success. After a failure the enumeration stops, so the counter is
            // not needed again.
            objectCount++;

            return true;
        }

        private List<ForteDownloadObject> ConstructDownloadObjects(RuntimeDetail runtimeDetail, Resource resourceInstance, Block block)
        {
            // The resource comes first, so it is created before the function blocks and
            // connections that name it.
            var downloadObjects = new List<ForteDownloadObject>
            {
                new ForteDownloadObject
                {
                    ForteObjectInstance = resourceInstance,
                    ResourceInstance = resourceInstance,
                    Type = Type.Resource
                }
            };

            // The block's type name, not its instance name, selects the model.
            var appBlock = _componentModelProvider.GetModelFromApplicationBlockType(block.TypeName);
            downloadObjects.AddRange(appBlock.FunctionBlocks.Select(fb => new ForteDownloadObject
            {
                ForteObjectInstance = fb,
                ResourceInstance = resourceInstance,
                Type = Type.Functionblock
            }));

            // Connections are added after every function block, so each is sent once all blocks of
            // the application exist.
            downloadObjects.AddRange(appBlock.Connectors.Select(conn => new ForteDownloadObject
            {
                ForteObjectInstance = conn,
                ResourceInstance = resourceInstance,
                Type = Type.Connection
            }));

            // Overrides are looked up by runtime and block instance name.
            var overriddenSettings = _runtimeModelProvider.GetSettingsForAppBlock(runtimeDetail, block.Name);

            // A default's name is built as FunctionBlock.InterfaceElement, for example FB1 and IN
            // give FB1.IN. The where clause keeps a default only if no override has that exact
            // name. The query is deferred and runs when the defaults are appended below.
            var settings = from setting in appBlock.Settings
                let setting1 = new Setting {Name = setting.FunctionBlock + "." + setting.InterfaceElement, Value = setting.Value}
                where overriddenSettings.ReturnOnErrorForEach(overriddenSetting => overriddenSetting.Name != setting1.Name)
                select setting1;

            // Overrides are sent as they come from the runtime model, without checking that the
            // named parameter exists in the block's model.
            downloadObjects.AddRange(overriddenSettings.Select(setting => new ForteDownloadObject
            {
                ForteObjectInstance = setting,
                ResourceInstance = resourceInstance,
                Type = Type.Parameter
            }));


            // Defaults are appended after the overrides, so the overridden value and the untouched
            // defaults are each written once. Both kinds use Type.Parameter and go through
            // WriteFbParameter.
            downloadObjects.AddRange(from setting in settings
                select new ForteDownloadObject
                {
                    ForteObjectInstance = setting,
                    ResourceInstance = resourceInstance,
                    Type = Type.Parameter
                });

           
            // Order of the list is the download order: resource, function blocks, connections,
            // overrides, defaults.
            return downloadObjects;
        }
    }
}
