/*
 * Stops and removes a resource's function blocks on the Forte runtime by sending a kill request
 * and then a delete request. Both request ids are reserved before anything is sent, and delete is
 * sent only if the kill reply passes every check. HandleRequestResponse checks a reply in stages
 * (connection, sending, reading, parsing), posts an info message for each stage passed, and stops
 * with an error message at the first stage that fails.
 */
using BrivoVia.Infrastructure.Interfaces;
using BrivoVia.Infrastructure.Interfaces.Comm.Management;
using BrivoVia.Infrastructure.Types.Output;
using BrivoVia.Infrastructure.Types.Runtime.Forte;
using BrivoVia.Infrastructure.Types.Runtime.Resource;
using BrivoVia.RuntimeComm.BaseClasses;
using BrivoVia.RuntimeComm.Messages.ForteMessages;
using Prism.Events;
using System.ComponentModel.Composition;

namespace BrivoVia.RuntimeComm.Services.Management
{
  [Export(typeof(IForteCleanRequestsExecutor))]
  internal class ForteCleanRequestsExecutor : ForteRequestsExecutor, IForteCleanRequestsExecutor
  {
    [Import]
    private IOutputMessageManager OutputMessage { get; set; }

    [ImportingConstructor]
    public ForteCleanRequestsExecutor(IDependency dependency, IEventAggregator inEventAggregator)
    {
      Dependency = dependency;
      EventAggregator = inEventAggregator;
    }
    /// <inheritdoc />
    public bool KillAndDeleteResourceFbs(Resource resource)
    {
      var killCommandString = Commands.Command_KillFB;
      var deleteCommandString = Commands.Command_DeleteFB;
      // With Id at 10, kill carries 10 and delete 11, and Id ends at 12, so Id - 2 and Id - 1
      // later recover 10 and 11.
      killCommandString = string.Format(killCommandString, Id++, resource.Name);
      deleteCommandString = string.Format(deleteCommandString, Id++, resource.Name);

      var destination = ""; /*Only one runtime now */
      var response = CommHandler.SendRequest(destination, killCommandString);
      var downloadedForteObject = new DownloadedForteObject { DownloadMode = DownloadMode.Stopping, Name = resource.Name, Type = Type.Resource };

      // A failed kill returns at once, so the delete request is never sent.
      if (!HandleRequestResponse(destination, killCommandString, response, downloadedForteObject, Id - 2))
      {
        return false;
      }
      response = CommHandler.SendRequest(destination, deleteCommandString);
      // The same object is reused with only its mode changed, so the delete messages name the same
      // resource.
      downloadedForteObject.DownloadMode = DownloadMode.Deleting;
      return HandleRequestResponse(destination, deleteCommandString, response, downloadedForteObject, Id - 1);
    }

    private bool HandleRequestResponse(string destination, string request, string response, DownloadedForteObject downloadedForteObject, int requestId)
    {
      // The runtime IP is prefixed to the destination; with an empty destination this gives the IP
      // followed by a colon, which appears only in the send-success message.
      destination = RuntimeDetail.Ip + ":" + destination;
      string message;
      // A reply that passes all four stages produces four info messages under the same request id.
      if (IsErrorReply(response, Properties.Commands.Default.Error_ConnectionFailed))
      {
        message = string.Format(ForteCleanMessages.Default.download_mode_fail, downloadedForteObject.DownloadMode, downloadedForteObject.Type, downloadedForteObject.Name, response);
        PostOutputMessage(message, requestId, true);
        return false;
      }
      message = string.Format(ForteCleanMessages.Default.download_mode_success, downloadedForteObject.DownloadMode, downloadedForteObject.Type, downloadedForteObject.Name);
      PostOutputMessage(message, requestId);

      if (IsErrorReply(response, Commands.Error_RequestSendingFailed))
      {
        message = string.Format(ForteCleanMessages.Default.clean_send_fail, request, response);
        PostOutputMessage(message, requestId, true);
        return false;
      }
      message = string.Format(ForteCleanMessages.Default.clean_send_success, request, destination);
      PostOutputMessage(message, requestId);

      if (IsErrorReply(response, Commands.Error_ResponseReadingFailed))
      {
        message = string.Format(ForteCleanMessages.Default.clean_read, response);
        PostOutputMessage(message, requestId, true);

        return false;
      }
      // The same template is used as in the failure branch; only the error flag sets the two
      // apart.
      message = string.Format(ForteCleanMessages.Default.clean_read, response);
      PostOutputMessage(message, requestId);

      // The reply is checked against the id of the request that produced it.
      if (!ParseResponse(response, requestId))
      {
        message = string.Format(ForteCleanMessages.Default.clean_parsed_read_fail, request);
        PostOutputMessage(message, requestId, true);

        return false;

      }
      message = string.Format(ForteCleanMessages.Default.clean_parsed_read_success, request);
      PostOutputMessage(message, requestId);

      return true;
    }

    /// <summary>
    /// The id is nullable, but the callers in this class always pass the request id.
    /// </summary>
    private void PostOutputMessage(string message, int? id, bool error = false)
    {
      // The 1 passed here is an output window argument whose meaning is not shown; error messages
      // are posted as the Error type and all others as Info.
      OutputMessage.PostOutputMessage(message, id, 1, error ? OutputWindowMessageType.Error : OutputWindowMessageType.Info, OutputWindowSourceType.Kill);
    }
  }
}
