using System;
using BrivoVia.Infrastructure.Interfaces;
using BrivoVia.Infrastructure.Types.Runtime;
using Prism.Events;
using BrivoVia.Infrastructure.Interfaces.Comm.Communication;
using BrivoVia.Infrastructure;
using BrivoVia.RuntimeComm.Properties;

namespace BrivoVia.RuntimeComm.BaseClasses
{
    abstract class ForteRequestsExecutor
    {
        protected readonly Commands Commands = Commands.Default;
        protected ICommServiceProvider CommHandler;
        protected RuntimeDetail RuntimeDetail;
        protected IEventAggregator EventAggregator;
        protected IDependency Dependency;

        static protected int Id;
        
        /// <summary>
        /// Returns null when already connected or when the provider's connect result is null;
        /// otherwise returns that result.
        /// </summary>
        public Exception Connect(RuntimeDetail runtimeDetail)
        {
            string instanceName = Dependency.GetInstanceName(runtimeDetail);

            // Resolved on every call, so the field always tracks the latest runtime passed in.
            CommHandler = Dependency.Resolve<ICommServiceProvider>(instanceName);
            RuntimeDetail = runtimeDetail;
            if (CommHandler.Connected)
                return null;
            // A provider that reports not connected is reset before reconnecting, so a half-open
            // channel is cleared first.
            CommHandler.Disconnect();
            return CommHandler.Connect(runtimeDetail);
        }
        /// <summary>
        /// Whether a reply is the error text the provider formats from the given template: it
        /// starts with the template's text before its first placeholder.
        /// </summary>
        protected static bool IsErrorReply(string response, string template)
        {
            return response.StartsWith(template.Substring(0, template.IndexOf('{')), StringComparison.Ordinal);
        }

        /// <summary>
        /// Accepts only an empty Response element whose ID equals the request id: self-closing or
        /// holding two spaces; any other content counts as failure. Line feeds and carriage returns
        /// are removed first, so a single-line comparison works.
        /// </summary>
        protected static bool ParseResponse(string response, int id)
        {
            response = response.Replace("\n", "").Replace("\r", "");
            return response == $"<Response ID=\"{id}\" />" || response == $"<Response ID=\"{id}\">  </Response>";
        }

        public void Disconnect(RuntimeDetail runtimeDetail)
        {
            string instanceName = Dependency.GetInstanceName(runtimeDetail);

            // Resolves afresh by instance name instead of using the stored field; a null result
            // skips the call.
            Dependency.Resolve<ICommServiceProvider>(instanceName)?.Disconnect();
        }

    }
}
