/*
 * Sends the built files of a run environment to a device runtime manager broker, one store request
 * per file, and fails on the first file the worker does not acknowledge. The broker address comes
 * from settings. Every enabled app folder of every active device is checked before anything is
 * sent. Then a fresh Majordomo client replaces any earlier one, and each request is awaited before
 * the next file is read, so only one request is ever outstanding. The client stays open after the
 * transfer until Dispose or the next transfer replaces it.
 */
using System;
using System.ComponentModel.Composition;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using BrivoVia.DrmComm.Exceptions;
using BrivoVia.DrmComm.Fatp.FatpCommons;
using BrivoVia.DrmComm.MajordomoTypes.MdpClient;
using BrivoVia.DrmComm.MajordomoTypes.MdpCommons;
using BrivoVia.Editors.Infrastructure.Models.DeviceDefinition;
using BrivoVia.Infrastructure.Interfaces;
using BrivoVia.Infrastructure.Interfaces.Build;
using BrivoVia.Infrastructure.Settings;
using BrivoVia.Infrastructure.Utilities;
using NetMQ;

namespace BrivoVia.DrmComm.FDMP
{
    /// <summary>
    /// Hands the built apps of a run environment to the device runtime manager: each file of each
    /// enabled app of each active device is sent to its broker (settings FatpServerIp and
    /// FatpServerPort) as a FATP store request, [FATPC01][Store][IP/device/app/file][content], to the
    /// FATP service; the worker answers [FATPC01][Store][status] with an MmiCode status.
    /// </summary>
    [Export(typeof(IDrmCommHandler))]
    public class DrmCommHandler : IDrmCommHandler
    {
        public const string FatpService = "fatp";
        public const string FatpServerPort = "FatpServerPort";

        private readonly IDependency _dependency;
        private readonly IBrivoViaLogger _logger;
        /// <summary>
        /// Replaced on every transfer and released by Dispose; null before the first transfer.
        /// </summary>
        private IMdpClientAsync _client;

        [ImportingConstructor]
        public DrmCommHandler(IDependency dependency)
        {
            _dependency = dependency;
            _logger = dependency.Resolve<IBrivoViaLogger>();
        }

        public async Task<bool> TransferRunEnvApps(RunEnvironment runEnv, CancellationToken cToken)
        {
            var settings = _dependency.Resolve<ISettingsProvider>();
            var ip = settings.ReadString(BrivoViaSettingsNames.DrmSetttings.FatpServerIp, string.Empty);
            var port = settings.ReadString(FatpServerPort, string.Empty);
            if (string.IsNullOrEmpty(ip) || string.IsNullOrEmpty(port))
            {
                throw new DrmClientException("The address of the device runtime manager is not set (FatpServerIp, FatpServerPort).");
            }

            var runEnvDirectory = Path.Combine(_dependency.Resolve<IAppBuilder>().AppsDirectory, runEnv.Name);
            // Builds one folder per enabled app of an active device as
            // runEnvDirectory/IP/device/app, the same layout the relative paths sent below start
            // with.
            var appDirectories = runEnv.BrivoViaDevice.Where(device => device.ParseDeviceActive())
                .SelectMany(device => device.Apps.Where(app => app.ParseAppEnabled())
                    .Select(app => Path.Combine(runEnvDirectory, device.IP, device.Name, app.Name))).ToList();
            // Every folder is checked before a single request goes out, so a missing build aborts
            // the whole transfer without storing a partial set on the device.
            var missing = appDirectories.FirstOrDefault(directory => !Directory.Exists(directory));
            if (missing != null)
            {
                throw new DrmClientException($"No built app in {missing}.");
            }

            // Releases the previous transfer's client and its poller thread before a new one is
            // connected.
            Dispose();
            _client = new MdpClientAsync($"tcp://{ip}:{port}");
            // Runs on the client's poller thread, not on the caller's.
            _client.LogInfoReady += (sender, e) => _logger.LogDebug(e.Info);
            foreach (var file in appDirectories.SelectMany(directory => Directory.GetFiles(directory, "*", SearchOption.AllDirectories)))
            {
                // Yields the store path with forward slashes whatever the local separator. For
                // example, Apps/Env1/ip/Dev1/App1/bin/main.lua relative to Apps/Env1 becomes
                // ip/Dev1/App1/bin/main.lua.
                var path = Path.GetRelativePath(runEnvDirectory, file).Replace(Path.DirectorySeparatorChar, '/');
                var request = new NetMQMessage();
                request.Append(MdpConstants.FatpClientHeader);
                request.Append(new[] { (byte)FatpCommand.Store });
                request.Append(path);
                request.Append(File.ReadAllBytes(file));

                var reply = await Request(request, cToken);
                // A reply with any other frame count or header gets a status text that can never
                // equal the Ok code, so a malformed reply fails the transfer like a refusal.
                var status = reply.FrameCount == 3 && reply[0].ConvertToString() == MdpConstants.FatpClientHeader
                    ? reply[2].ConvertToString() : "no FATP reply";
                // The worker's status is the decimal text of its MmiCode value, so it is compared
                // with Ok's integer as a string.
                if (status != ((int)MmiCode.Ok).ToString())
                {
                    throw new FatpServerException($"The device runtime manager did not store {path}: {status}.");
                }
                _logger.LogInfo($"Device runtime manager stored {path}.");
            }
            // Also reached when there are no enabled apps or the folders are empty; then nothing
            // is sent.
            return true;
        }

        /// <summary>
        /// Sends one request and returns the body of the next reply or timeout the client raises.
        /// Replies are not matched to requests, which holds only because TransferRunEnvApps awaits
        /// each request before sending the next.
        /// </summary>
        private async Task<NetMQMessage> Request(NetMQMessage request, CancellationToken cToken)
        {
            // Makes the code after the await resume off the poller thread's ReplyReady call, so
            // reading and queuing the next file does not hold up the poller.
            var replied = new TaskCompletionSource<MdpReplyEventArgs>(TaskCreationOptions.RunContinuationsAsynchronously);
            EventHandler<MdpReplyEventArgs> onReply = (sender, e) => replied.TrySetResult(e);
            _client.ReplyReady += onReply;
            try
            {
                _client.Send(FatpService, request);
                // Cancellation throws OperationCanceledException here; the request may still reach
                // the broker, but its reply finds no handler.
                var reply = await replied.Task.WaitAsync(cToken);
                if (reply.Exception != null)
                {
                    // The client's timeout arrives as a reply carrying an exception and becomes a
                    // broker error.
                    throw new FatpBrokerException($"The device runtime manager at {_client.Address} does not answer.", reply.Exception);
                }
                return reply.Reply;
            }
            finally
            {
                // Detached in every case so a late reply cannot complete a later request's task.
                _client.ReplyReady -= onReply;
            }
        }

        public void Dispose()
        {
            _client?.Dispose();
            _client = null;
        }
    }
}
