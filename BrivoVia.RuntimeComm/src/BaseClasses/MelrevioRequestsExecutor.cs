using System.Linq;
using BrivoVia.Infrastructure;
using BrivoVia.Infrastructure.Interfaces;
using BrivoVia.Infrastructure.Interfaces.Comm;
using BrivoVia.Infrastructure.Interfaces.Comm.Communication;
using BrivoVia.Infrastructure.Types;
using BrivoVia.Infrastructure.Types.Runtime;
using Prism.Events;

namespace BrivoVia.RuntimeComm.BaseClasses
{
    /// <summary>
    ///     Base class for all classes responsible for executing requests and provides mechanism for managing certain
    ///     runtime instance. Each instance of this class must be associated with unique communication channel/service or
    ///     proxy object.
    /// </summary>
    /// <typeparam name="T"></typeparam>
    public class MelrevioRequestsExecutor<T> where T : IDataStream
    {
        /// <summary>
        ///     If connected via async socket this field will not be null.
        /// </summary>
        protected IAsyncSocketCommProvider<T> CommHandler;

        /// <summary>
        ///     Identification of connected runtime.
        /// </summary>
        protected RuntimeDetail RuntimeDetail;

        /// <summary>
        ///     Can be used to listen and publish events..
        /// </summary>
        protected IEventAggregator EventAggregator;

        protected readonly IDependency Dependency;
        private IBrivoViaLogger _logger;

        /// <summary>
        /// The logger is resolved once here, so the dependency must be able to supply it before any
        /// executor is built.
        /// </summary>
        public MelrevioRequestsExecutor(IDependency dependency)
        {
            Dependency = dependency;
            _logger = Dependency.Resolve<IBrivoViaLogger>();
            _logger.LogDebug("Service dependencies successfully resolved.");
        }

        /// <summary>
        ///     Connects to the runtime and creates communication channel/service proxy.
        /// </summary>
        /// <param name="runtimeDetail">Runtime detail that we are connecting to.</param>
        public void Connect(RuntimeDetail runtimeDetail)
        {
            _logger.LogDebug($"Connecting to <{runtimeDetail}>...");
            RuntimeDetail        = runtimeDetail;
            // Instance name is "DeviceName.RuntimeName", e.g. "Dev1" and "Rt2" give "Dev1.Rt2"; it
            // must match the name the provider was registered under.
            string instanceName  = runtimeDetail.DeviceName + "." + runtimeDetail.RuntimeName;
            CommHandler =
                Dependency.Resolve<IAsyncSocketCommProvider<T>>(instanceName);

            // An already connected provider is reused as is, so several executors can share one
            // channel.
            if (!CommHandler.Connected)
            {
                CommHandler.Connect(runtimeDetail, false);
            }

            _logger.LogDebug($"Connected to <{runtimeDetail}>");
        }

        /// <summary>
        /// Requires Connect to have run first, since the handler is only set there.
        /// </summary>
        public void Disconnect()
        {
            CommHandler.Disconnect();
            _logger.LogDebug($"Disconnected from <{RuntimeDetail}>");
        }
    }
}
