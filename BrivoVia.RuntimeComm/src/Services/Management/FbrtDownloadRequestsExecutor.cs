/*
 * Sends single management requests to the Fbrt runtime: starting a resource and writing one
 * runtime parameter. Each method fills a command template with the next request id, sends it
 * through CommHandler to the empty destination, and passes the reply to the inherited response
 * handling. The shared Id counter is post-incremented, so Id - 1 afterwards names the id just
 * placed in the command.
 */
using BrivoVia.Infrastructure.Interfaces;
using BrivoVia.Infrastructure.Interfaces.Comm.Communication;
using BrivoVia.Infrastructure.Interfaces.Comm.Management;
using BrivoVia.Infrastructure.Types.Runtime.Forte;
using BrivoVia.Infrastructure.Types.Runtime.Resource;
using BrivoVia.RuntimeComm.BaseClasses;
using Prism.Events;
using System.ComponentModel.Composition;

namespace BrivoVia.RuntimeComm.Services.Management
{
  /// <inheritdoc />
  /// <summary>
  /// This class contains implementation of all types of requests of downloading a new application to the Fbrt runtime
  /// </summary>
  [Export(typeof(IFbrtDownloadRequestsExecutor))]
  internal class FbrtDownloadRequestsExecutor : ForteDownloadRequestsExecutor, IFbrtDownloadRequestsExecutor
  {
    /// <inheritdoc />
    [ImportingConstructor]
    public FbrtDownloadRequestsExecutor(IDependency dependency, ICommServiceProvider inEthernetComm, IEventAggregator eventAggregator) : base(dependency, eventAggregator)
    {
      // Every request from this executor is sent through this injected comm service.
      CommHandler = inEthernetComm;
    }

    /// <inheritdoc />
    public bool StartResource(Resource resource)
    {
      var commandString = Commands.Command_Start;
      // Id++ puts the current value in the command and then advances it; with Id at 7 the command
      // carries 7, Id becomes 8, and the later Id - 1 is 7 again.
      commandString = string.Format(commandString, Id++);

      var destination = ""; /*Only one runtime now */

      var response = CommHandler.SendRequest(destination, commandString);

      var downloadedForteObject = new DownloadedForteObject { Type = Type.Resource, Name = resource.Name, DownloadMode = DownloadMode.Starting };

      // This call posts the outcome, but the method's result comes from ParseResponse with the
      // same id.
      HandleRequestResponse(destination, commandString, response, downloadedForteObject, Id - 1);

      return ParseResponse(response, Id - 1);
    }

    /// <inheritdoc />
    public bool WriteRuntimeParameter(string property, string value)
    {
      var commandString = Commands.Command_WriteParameter;
      // Template arguments are the id, then the value, then the property, so {1} is the value and
      // {2} the property name.
      commandString = string.Format(commandString, Id++, value, property);

      var responseString = CommHandler.SendRequest("", commandString);

      // The name shown in messages pairs both parts, such as "GRID->[10,10]".
      var downloadedForteObject = new DownloadedForteObject { Type = Type.Parameter, DownloadMode = DownloadMode.Writing, Name = property + "->" + value };
      return HandleRequestResponse("", commandString, responseString, downloadedForteObject, Id - 1);

    }
  }
}
