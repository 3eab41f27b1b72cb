/*
 * Sends download commands to a Forte runtime: it creates resources, function block instances and
 * connections, writes parameters and starts a resource. Each public method fills a template from
 * Commands with the next request id and sends it through CommHandler. The request goes to a
 * resource name, or to an empty destination when a new resource is created. The raw reply then
 * goes to HandleRequestResponse, which checks it stage by stage, posts an output line per stage
 * and returns whether all stages passed. The Id counter is shared by every method, so ids rise
 * across calls in the order the calls are made.
 */
using System;
using System.ComponentModel.Composition;
using System.Diagnostics;

using System.Runtime.Serialization.Json;
using BrivoVia.Editors.Infrastructure.ABDefinition;
using BrivoVia.Editors.Infrastructure.Models.DeviceDefinition;
using BrivoVia.Infrastructure.Common;
using BrivoVia.Infrastructure.Interfaces;

using BrivoVia.Infrastructure.Interfaces.Comm.Management;
using BrivoVia.RuntimeComm.BaseClasses;
using BrivoVia.RuntimeComm.Exceptions;
using BrivoVia.RuntimeComm.Messages.ForteMessages;

using System.IO;
using Prism.Events;
using BrivoVia.Infrastructure.Types.CommHandlerTypes;
using BrivoVia.Infrastructure.Types.Output;
using BrivoVia.Infrastructure.Types.Runtime.Forte;

using BrivoVia.Infrastructure.Types.Runtime.Resource;
using Setting = BrivoVia.Editors.Infrastructure.Models.DeviceDefinition.Setting;
using Terminal = BrivoVia.Editors.Infrastructure.ABDefinition.Terminal;

namespace BrivoVia.RuntimeComm.Services.Management
{
    [Export(typeof(IForteDownloadRequestsExecutor))]
    internal class ForteDownloadRequestsExecutor : ForteRequestsExecutor, IForteDownloadRequestsExecutor
    {
        /// <summary>
        /// Set by MEF property injection after the importing constructor has run, so it is still
        /// null inside the constructor and must not be used there.
        /// </summary>
        [Import]
        private IOutputMessageManager OutputMessageManager { get; set; }

        /// <summary>
        /// Used by MEF to build the exported instance; stores the container and the event
        /// aggregator on base-class properties.
        /// </summary>
        [ImportingConstructor]
        public ForteDownloadRequestsExecutor(IDependency dependency, IEventAggregator inEventAggregator)
        {

            Dependency = dependency;

            EventAggregator = inEventAggregator;
        }

        /// <summary>
        /// Lets derived types construct the object without arguments; Dependency and
        /// EventAggregator stay unset on this path.
        /// </summary>
        protected ForteDownloadRequestsExecutor()
        {
        }

        public bool WriteFbParameter(Setting setting, Resource resource)
        {
            string request = Commands.Command_WriteParameter;

            // The value is XML-escaped before it is placed into the template; a null Value stays
            // null.
            string  value = ReplaceInvalidXmlChars(setting.Value);
            string parameter = setting.Name;
            string name = value + "->" + parameter;

            // Id++ puts the current id into the request and then advances the counter, so Id - 1
            // below recovers the same id: with Id at 7 the request carries 7, Id becomes 8, and 8
            // - 1 = 7 is passed on.
            request = string.Format(request, Id++, value, parameter);
            var destination = resource.Name;

            var response = CommHandler.SendRequest(destination, request, true);
            var downloadedForteObject = new DownloadedForteObject
            {
                Type = Infrastructure.Types.Runtime.Forte.Type.Connection,
                Name = name,
                DownloadMode = Infrastructure.Types.Runtime.Forte.DownloadMode.Creating
            };
            var result = HandleRequestResponse(destination, request, response, downloadedForteObject, Id - 1);
            return result;
        }

        public bool CreateResource(Resource resource)
        {
            string request = Commands.Command_CreateFBInstance;
            request = string.Format(request, Id++, resource.Name, resource.Type.Name);

           // An empty destination sends the request outside any resource, because the resource is
           // only now being created; the logged destination then becomes the IP followed by a lone
           // dot.
           var response =CommHandler.SendRequest("", request, true);
            var downloadedForteObject = new DownloadedForteObject
            {
                Type = Infrastructure.Types.Runtime.Forte.Type.Resource,
                DownloadMode = Infrastructure.Types.Runtime.Forte.DownloadMode.Creating,
                Name = resource.Name
            };
            var result =HandleRequestResponse("", request, response, downloadedForteObject, Id - 1);
            return result;
        }

        public bool CreateFb(FunctionBlock fb, Resource resource)
        {
            string request = Commands.Command_CreateFBInstance;
            // The FB type is the file name of fb.Path without directory or extension, so a path
            // such as lib/E_CYCLE.fbt gives E_CYCLE.
            string type = Path.GetFileNameWithoutExtension(fb.Path);
            request = string.Format(request, Id++, fb.Name, type);
            var destination = resource.Name;

            var response = CommHandler.SendRequest(destination, request, true);
            var downloadedForteObject = new DownloadedForteObject
            {
                Type = Infrastructure.Types.Runtime.Forte.Type.Functionblock,
                DownloadMode = Infrastructure.Types.Runtime.Forte.DownloadMode.Creating,
                Name = fb.Name
            };
            return HandleRequestResponse(destination, request, response, downloadedForteObject, Id - 1);
        }

        /// <summary>
        /// The checks run in a fixed order: connection, sending, reading, then parsing. The first
        /// stage that fails posts an error line and returns false, and each stage that passes posts
        /// an info line. The Creating or Starting success line is posted before the later checks,
        /// so a reply that fails at sending or later still shows that success line first.
        /// </summary>
        protected bool HandleRequestResponse(string destination, string request, string response, DownloadedForteObject downloadedForteObject, int requestId)
        {
            var sw = Stopwatch.StartNew();
            destination = RuntimeDetail.Ip + "." + destination;
            // Newlines are removed, then the reply is matched against the error texts the provider
            // formats from these templates.
            response = response.Replace("\n", "");
            if (IsErrorReply(response, Properties.Commands.Default.Error_ConnectionFailed))
            {
                var failString = string.Format(ForteDownloadMessages.Default.download_mode_fail, downloadedForteObject.DownloadMode,
                    downloadedForteObject.Type, downloadedForteObject.Name, response);
                PostOutputMessage(failString, requestId, true);
                return false;
            }

            string successString = string.Format(ForteDownloadMessages.Default.download_mode_success, downloadedForteObject.DownloadMode, downloadedForteObject.Type, downloadedForteObject.Name);
            PostOutputMessage(successString, requestId, false);

            if (IsErrorReply(response, Properties.Commands.Default.Error_RequestSendingFailed))
            {
                var sendFailString = string.Format(ForteDownloadMessages.Default.download_send_fail, request, response);
                PostOutputMessage(sendFailString, requestId, true);
                return false;
            }

            string sendString = string.Format(ForteDownloadMessages.Default.download_send_success, request, destination);
            PostOutputMessage(sendString, requestId, false);

            if (IsErrorReply(response, Properties.Commands.Default.Error_ResponseReadingFailed))
            {
                var readFailString = string.Format(ForteDownloadMessages.Default.download_read_fail, response, request);
                PostOutputMessage(readFailString, requestId, true);
                return false;
            }

            string readString = string.Format(ForteDownloadMessages.Default.download_read_success, response);
            PostOutputMessage(readString, requestId, false);

            // ParseResponse receives the same request id; a false result fails the step even
            // though the reply passed all three error-text checks.
            if (!ParseResponse(response, requestId))
            {
                var parsedFailString = string.Format(ForteDownloadMessages.Default.download_parsed_read_fail, request);
                PostOutputMessage(parsedFailString, requestId, true);
                return false;
            }

            string parsedSuccessString = string.Format(ForteDownloadMessages.Default.download_parsed_read_success, request);
            PostOutputMessage(parsedSuccessString, requestId, false);
            return true;
        }
        /// <summary>
        /// Every download line goes to the Start output source, tagged with the request id, as
        /// Error when error is true and as Info otherwise.
        /// </summary>
        private void PostOutputMessage(string message, int? id, bool error)
        {
            OutputMessageManager.PostOutputMessage(message, id, 1, error ?
                OutputWindowMessageType.Error : OutputWindowMessageType.Info, OutputWindowSourceType.Start);
        }

        /// <summary>
        /// The &amp; replacement must run first: done later, it would turn the &amp;lt; produced
        /// for &lt; into &amp;amp;lt;. A null value returns null through the ?. operator.
        /// </summary>
        private static string ReplaceInvalidXmlChars(string value)
        {
            return value?.Replace("&", "&amp;").
            Replace("<", "&lt;").Replace("'", "&apos;").Replace("\"", "&quot;").Replace(">", "&gt;");
        }

        /// <summary>
        /// The connector's two terminals can be stored in either order, so each one is tested for
        /// the Source role and for the Destination role. If neither terminal has a role, source or
        /// destination stays null and building the endpoint strings throws NullReferenceException.
        /// </summary>
        public bool CreateConnection(Connector connector, Resource resource)
        {
            Terminal source = null;
            if (connector.Terminal.Type == TerminalType.Source)
            {
                source = connector.Terminal;
            }
            else if (connector.Terminal1.Type == TerminalType.Source)
            {
                source = connector.Terminal1;
            }

            Terminal destination = null;
            if (connector.Terminal.Type == TerminalType.Destination)
            {
                destination = connector.Terminal;
            }
            else if (connector.Terminal1.Type == TerminalType.Destination)
            {
                destination = connector.Terminal1;
            }

            string request = Commands.Command_CreateConnection;
            // Endpoints take the form FunctionBlock.InterfaceElement, so FB1.OUT and FB2.IN give
            // the log name FB1.OUT->FB2.IN.
            string sourceString = source.FunctionBlock + "." + source.InterfaceElement;
            string destinationString = destination.FunctionBlock + "." + destination.InterfaceElement;
            string name = sourceString + "->" + destinationString;

            request = string.Format(request, Id++, sourceString, destinationString);
            var response = CommHandler.SendRequest(resource.Name, request, true);
            var downloadedForteObject = new DownloadedForteObject
            {
                Type = Infrastructure.Types.Runtime.Forte.Type.Connection,
                Name = name,
                DownloadMode = Infrastructure.Types.Runtime.Forte.DownloadMode.Creating
            };
            var result = HandleRequestResponse(resource.Name, request, response, downloadedForteObject, Id - 1);
            return result;
        }

        /// <summary>
        /// Start is logged as Starting the resource, not as Creating it.
        /// </summary>
        public bool StartResource(Resource resource)
        {
            string request = Commands.Command_Start;
            // The start template takes only the request id; sending to the resource's name selects
            // which resource starts.
            request = string.Format(request, Id++);
            var destination = resource.Name;

            var response = CommHandler.SendRequest(destination, request, true);
            var downloadedForteObject = new DownloadedForteObject
            {
                Type = Infrastructure.Types.Runtime.Forte.Type.Resource,
                Name = resource.Name,
                DownloadMode = Infrastructure.Types.Runtime.Forte.DownloadMode.Starting
            };
            return HandleRequestResponse(destination, request, response, downloadedForteObject, Id - 1);
        }
    }
}
