using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using BrivoVia.Editors.Infrastructure.ABDefinition;
using BrivoVia.Editors.Infrastructure.MappingDefinition;
using BrivoVia.Infrastructure.Common;
using BrivoVia.Infrastructure.Events.Management;
using BrivoVia.Infrastructure.Events.Mapping;
using BrivoVia.Infrastructure.Events.Monitoring;
using BrivoVia.Infrastructure.Events.Output;
using BrivoVia.Infrastructure.Interfaces.Comm.Communication;
using BrivoVia.Infrastructure.Interfaces.Comm.Management;
using BrivoVia.Infrastructure.Interfaces.Comm.Monitoring;
using BrivoVia.Infrastructure.Types.CommHandlerTypes;
using BrivoVia.Infrastructure.Types.MapMonitorService;
using BrivoVia.Infrastructure.Types.MonitorService;
using BrivoVia.Infrastructure.Types.Output;
using BrivoVia.Infrastructure.Types.Runtime;
using BrivoVia.RuntimeComm.Exceptions;
using BrivoVia.Tests.Deploy;
using Prism.Events;
using Xunit;
using AppCommands = BrivoVia.ProjectCommands.Commands.Commands;

namespace BrivoVia.Tests.RuntimeComm
{
    /// <summary>
    /// The runtime jobs from their command or event to the answer published back, against the
    /// stand-in runtime: on loopback, or started by Start's launch on the SSH device as a remote
    /// device or on a local win64 device. Devices of apps that target BrivoVia are raspbian, the
    /// platform whose licence answer the start does not show in a window (the stand-in's answer is
    /// never the licensed one); the start of a user-interface app asks no licence.
    /// </summary>
    [Collection("RuntimeComm")]
    public class RuntimeCommTests
    {
        private readonly RuntimeCommFixture _f;

        public RuntimeCommTests(RuntimeCommFixture fixture)
        {
            _f = fixture;
        }

        /// <summary>
        /// Start launches first (transfer, then the app's unit started on the device), asks the
        /// licence status, has the runtime load App.fzb and polls its status: the blocks the
        /// runtime read from the boot file are published, and tracked, as running.
        /// </summary>
        [Fact]
        public async Task StartRunsTheBootFileBlocksOnTheRuntime()
        {
            using var session = _f.Device("BrivoVia", "Pump", "Valve");
            var running = _f.Next<AppBlockStatusChangedEvent, List<StartedAppBlocks>>(b => b.Count == 2 && b.All(x => x.Running));

            await AppCommands.Start.ExecuteAsync();

            Assert.Equal(new[] { "Pump", "Valve" }, (await running).Select(b => b.Name));
            Assert.All(await running, b => Assert.Equal(session.Detail, b.RuntimeDetail));
            Assert.Equal(new[] { "Pump", "Valve" }, _f.Dependency.Resolve<IApplicationStartManager>().StartedAppBlocks.Where(b => b.Running).Select(b => b.Name));
        }

        /// <summary>
        /// Start after a separate Launch (the Project menu's command) uses that launch: the
        /// blocks run, with no launch_failed.
        /// </summary>
        [Fact]
        public async Task StartAfterLaunchRunsTheBlocks()
        {
            using var session = _f.Device("BrivoVia", "Pump");
            await AppCommands.LaunchApps.ExecuteAsync();
            var running = _f.Next<AppBlockStatusChangedEvent, List<StartedAppBlocks>>(b => b.Count == 1 && b.All(x => x.Running));

            await AppCommands.Start.ExecuteAsync();

            Assert.Equal("Pump", (await running).Single().Name);
        }

        /// <summary>
        /// Start launches an app targeting the user interface on a local win64 device (its build
        /// and transfer hold the FBRT, run by java of JreBinPath), then downloads it as IEC 61499
        /// requests: resource, function blocks, connection, parameter, start; the runtime accepts
        /// each by its id.
        /// </summary>
        [Fact]
        public async Task StartDownloadsAnIec61499AppAndStartsItsResource()
        {
            using var session = _f.UserInterfaceDevice("Panel");
            var applicationBlock = new ApplicationBlock();
            applicationBlock.FunctionBlocks.Add(new FunctionBlock { Name = "Clock", Path = "lib/E_CYCLE.fbt" });
            applicationBlock.FunctionBlocks.Add(new FunctionBlock { Name = "Count", Path = "lib/E_CTU.fbt" });
            applicationBlock.Connectors.Add(new Connector
            {
                Terminal = new Terminal { Type = TerminalType.Destination, FunctionBlock = "Count", InterfaceElement = "CU" },
                Terminal1 = new Terminal { Type = TerminalType.Source, FunctionBlock = "Clock", InterfaceElement = "EO" }
            });
            applicationBlock.Settings.Add(new Setting { FunctionBlock = "Clock", InterfaceElement = "DT", Value = "T#1s" });
            applicationBlock.SaveToFile(session.ApplicationBlockFile);
            var started = _f.Next<AppBlockStatusChangedEvent, List<StartedAppBlocks>>(b => b.Any(x => x.Name == "Panel"));

            await AppCommands.Start.ExecuteAsync();

            var panel = (await started).Single(b => b.Name == "Panel");
            Assert.True(panel.Running);
            Assert.Equal("Panel_PANEL_RESOURCE", panel.Resource.Name);
            // The launch's kill reports in the start output that no runtime answers yet: the start's
            // own output follows the transfer.
            Assert.DoesNotContain(_f.Output.SkipWhile(m => m.SourceType != OutputWindowSourceType.Deploy),
                m => m.MessageType == OutputWindowMessageType.Error && m.SourceType == OutputWindowSourceType.Start);
        }

        /// <summary>
        /// A start whose launch is cancelled (here in the build the launch runs first) is cancelled
        /// too: no application is started.
        /// </summary>
        [Fact]
        public async Task ACancelledLaunchCancelsTheStart()
        {
            using var session = _f.Device("BrivoVia", "Pump");
            var cancelled = false;
            var started = false;
            var sourceEvent = _f.Events.GetEvent<OutputWindowSourceChangedEvent>();
            var cancel = sourceEvent.Subscribe(source =>
            {
                if (source == OutputWindowSourceType.Build && !cancelled)
                {
                    cancelled = true;
                    AppCommands.CancelOperation.Execute(null);
                }
            }, ThreadOption.PublisherThread, true);
            var statusEvent = _f.Events.GetEvent<AppBlockStatusChangedEvent>();
            // The launch's kill publishes the status of the apps it stops before the build.
            var status = statusEvent.Subscribe(_ => started |= cancelled, ThreadOption.PublisherThread, true);
            try
            {
                await AppCommands.Start.ExecuteAsync();
            }
            finally
            {
                sourceEvent.Unsubscribe(cancel);
                statusEvent.Unsubscribe(status);
            }

            Assert.True(cancelled);
            Assert.False(started);
        }

        /// <summary>
        /// Stop runs the kill command: the killer sends the stop request, the runtime accepts, the
        /// app counts as stopped and the runtime ends, so its unit no longer runs.
        /// </summary>
        [Fact]
        public async Task StopSendsTheStopRequestAndTheRuntimeEnds()
        {
            using var session = _f.Device("BrivoVia", "Pump");
            var running = _f.Next<AppBlockStatusChangedEvent, List<StartedAppBlocks>>(b => b.Any(x => x.Running));
            await AppCommands.Start.ExecuteAsync();
            await running;
            var off = _f.Next<MonitoringStateChangedEvent, MonitoringState>(s => s == MonitoringState.Off);

            AppCommands.StopApplications.Execute(null);

            await off;
            Assert.True(SpinWait.SpinUntil(() => !DeployJob.Answers(DeployJob.SshDevice, session.Detail.Port), TimeSpan.FromSeconds(5)));
            Assert.DoesNotContain($"BrivoVia_{session.Detail.DeviceName}_App.service", DeployJob.OnSshDevice("systemctl"));
        }

        /// <summary>
        /// Monitoring mode starts the apps like Start and turns monitoring on; stopping it marks
        /// the runtime's blocks not running and turns monitoring off.
        /// </summary>
        [Fact]
        public async Task MonitoringModeStartsAndStopsTheApps()
        {
            using var session = _f.Session("raspbian", "BrivoVia", "Pump");
            var on = _f.Next<MonitoringStateChangedEvent, MonitoringState>(s => s == MonitoringState.On);
            var running = _f.Next<AppBlockStatusChangedEvent, List<StartedAppBlocks>>(b => b.Any(x => x.Name == "Pump" && x.Running));
            AppCommands.MonitoringStart.Execute(null);
            await on;
            await running;

            var stopped = _f.Next<AppBlockStatusChangedEvent, List<StartedAppBlocks>>(b => b.Any(x => x.Name == "Pump" && !x.Running));
            var off = _f.Next<MonitoringStateChangedEvent, MonitoringState>(s => s == MonitoringState.Off);
            AppCommands.MonitoringStop.Execute(null);

            await stopped;
            await off;
        }

        /// <summary>
        /// A watch is acknowledged and the runtime sends the port's value, also after a request
        /// for an application the run environment lacks; a forced value comes back as the watched
        /// value, marked forced, a decimal one whole; a trigger (a force without value) is
        /// acknowledged.
        /// </summary>
        [Fact]
        public async Task WatchForceAndTriggerAreAnswered()
        {
            using var session = _f.Session("raspbian", "BrivoVia", "Pump");
            var app = session.Detail.DeviceName + ".App.Pump";
            _f.Dependency.Resolve<IMonitoringServiceManager>().OnMonitoringRequestGenerated(new List<MonitoringRequest>
            {
                new MonitoringRequest { MonitorType = MonitorType.AddWatch, ApplicationName = "Nowhere.App.Pump", FunctionBlockName = "Count", PortName = "CV" }
            });
            var watched = _f.Next<MonitoringResponseReceivedEvent, List<MonitoringResponse>>(r => r.Any(x => x.RequestType == MonitorType.Read));
            var ack = _f.Next<MonitoringResponseReceivedEvent, List<MonitoringResponse>>(r => r.Any(x => x.RequestType == MonitorType.AddWatch));
            Publish(new MonitoringRequest { MonitorType = MonitorType.AddWatch, ApplicationName = app, FunctionBlockName = "Count", PortName = "CV" });
            Assert.Equal(RuntimeRequestResult.RequestAccepted, (await ack).Single().RequestResult);
            var read = (await watched).Single();
            Assert.Equal((app, "Count", "CV", "0", false), (read.ApplicationName, read.FunctionBlockName, read.PortName, read.Value, read.Forced));

            var forced = _f.Next<MonitoringResponseReceivedEvent, List<MonitoringResponse>>(r => r.Any(x => x.RequestType == MonitorType.Read));
            Publish(new MonitoringRequest { MonitorType = MonitorType.Force, ApplicationName = app, FunctionBlockName = "Count", PortName = "CV", Value = "42" });
            read = (await forced).Single();
            Assert.Equal(("42", true), (read.Value, read.Forced));
            forced = _f.Next<MonitoringResponseReceivedEvent, List<MonitoringResponse>>(r => r.Any(x => x.RequestType == MonitorType.Read));
            Publish(new MonitoringRequest { MonitorType = MonitorType.Force, ApplicationName = app, FunctionBlockName = "Count", PortName = "CV", Value = "1.5" });
            Assert.Equal("1.5", (await forced).Single().Value);

            var triggered = _f.Next<MonitoringResponseReceivedEvent, List<MonitoringResponse>>(r => r.Any(x => x.PortName == "CU"));
            Publish(new MonitoringRequest { MonitorType = MonitorType.Trigger, ApplicationName = app, FunctionBlockName = "Count", PortName = "CU" });
            Assert.Equal((MonitorType.Force, RuntimeRequestResult.RequestAccepted), ((await triggered).Single().RequestType, (await triggered).Single().RequestResult));
        }

        /// <summary>
        /// A map sent to a port where nothing listens is reported, and the mapping queue goes on:
        /// once the runtime is there, a map and then added tags are confirmed with the map's tags.
        /// </summary>
        [Fact]
        public async Task MappingIsConfirmedWithItsTagsAndSurvivesAMissingRuntime()
        {
            var port = FreePort();
            var detail = new RuntimeDetail { Ip = "127.0.0.1", Port = port - 2, DeviceName = "MapDev", RuntimeName = "App" };
            var mapping = new BrivoViaMapping { Name = "Tank" };
            mapping.Tags.Add(new Tag { Name = "Level", DataType = "INT", Offset = "0" });
            var reported = _f.Next<OutputPostedEvent, OutputMessage>(m => m.SourceType == OutputWindowSourceType.Mapping && m.MessageType == OutputWindowMessageType.Error);
            Publish(new MappingRequest { RuntimeDetail = detail, MapRequestType = MapRequestType.CreateMap, XmlData = mapping.Serialize() });
            await reported;

            using var session = _f.Session("raspbian", "BrivoVia", "Pump");
            var confirmed = _f.Next<MappingResponseReceivedEvent, MappingResponse>(r => r.MapName == "Tank");
            Publish(new MappingRequest { RuntimeDetail = session.Detail, MapRequestType = MapRequestType.CreateMap, XmlData = mapping.Serialize() });

            Assert.Equal(RuntimeRequestResult.RequestAccepted, (await confirmed).RequestResult);
            Assert.Equal("Level", (await confirmed).Tags.Single().Name);

            var added = new BrivoViaMapping { Name = "Tank" };
            added.Tags.Add(new Tag { Name = "Volume", DataType = "INT", Offset = "2" });
            confirmed = _f.Next<MappingResponseReceivedEvent, MappingResponse>(r => r.MapName == "Tank");
            Publish(new MappingRequest { RuntimeDetail = session.Detail, MapRequestType = MapRequestType.CreateTags, XmlData = added.Serialize() });
            Assert.Equal(new[] { "Level", "Volume" }, (await confirmed).Tags.Select(t => t.Name));
        }

        /// <summary>
        /// The launcher's connection test succeeds on a runtime and throws RuntimeCommException
        /// where nothing listens.
        /// </summary>
        [Fact]
        public void ConnectionTestFindsTheRuntimeOrThrows()
        {
            using var session = _f.Session("raspbian", "BrivoVia", "Pump");
            var provider = _f.Dependency.Resolve<IAsyncSocketCommProvider<ManagementCommHandler>>();
            provider.Connect(session.Detail, true);
            Assert.True(provider.Connected);

            var nobody = new RuntimeDetail { Ip = "127.0.0.1", Port = FreePort(), DeviceName = "None", RuntimeName = "App" };
            Assert.Throws<RuntimeCommException>(() => _f.Dependency.Resolve<IAsyncSocketCommProvider<ManagementCommHandler>>().Connect(nobody, true));
        }

        /// <summary>
        /// Start against a device where no runtime listens (its runtime file is empty, so the unit
        /// ends at once) reports the failed connection in the start output instead of failing
        /// silently.
        /// </summary>
        [Fact]
        public async Task StartWithoutARuntimeReportsTheConnectionFailure()
        {
            using var session = _f.Device("BrivoVia", "Pump");
            File.WriteAllText(Path.Combine(session.Folder, "Runtimes", "raspbian", "brivovia"), "");

            await AppCommands.Start.ExecuteAsync();

            // The launch's kill first asks the device's runtime to stop and reports that none
            // answers in the start output too: the start's own report follows the transfer.
            Assert.Contains(_f.Output.SkipWhile(m => m.SourceType != OutputWindowSourceType.Deploy), m => m.SourceType == OutputWindowSourceType.Start
                && m.MessageType == OutputWindowMessageType.Error && m.Message.Contains(DeployJob.SshDevice));
        }

        /// <summary>
        /// A runtime that declines loading the boot file (an app without blocks, which it cannot
        /// run) gets the decline reported, and no block of it is tracked as started.
        /// </summary>
        [Fact]
        public async Task ADeclinedBootFileIsReported()
        {
            using var session = _f.Device("BrivoVia");
            var reported = _f.Next<OutputPostedEvent, OutputMessage>(m => m.SourceType == OutputWindowSourceType.Start
                && m.MessageType == OutputWindowMessageType.Error && m.Message.StartsWith("Response 0x"));

            await AppCommands.Start.ExecuteAsync();

            await reported;
            Assert.Empty(_f.Dependency.Resolve<IApplicationStartManager>().StartedAppBlocks);
        }

        /// <summary>
        /// A reply whose header has a wrong start tag ends the connection; it does not escape the
        /// receiving thread.
        /// </summary>
        [Fact]
        public async Task AMalformedHeaderClosesTheConnection()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var detail = new RuntimeDetail { Ip = "127.0.0.1", Port = ((IPEndPoint)listener.LocalEndpoint).Port, DeviceName = "Bad", RuntimeName = "App" };
            var provider = _f.Dependency.Resolve<IAsyncSocketCommProvider<ManagementCommHandler>>();
            var accepted = listener.AcceptTcpClientAsync();
            provider.Connect(detail);
            using (var client = await accepted)
            {
                client.GetStream().Write(new byte[] { 0x51, 0, 10, 0, 0x38, 0, 0, 0, 0, 0, 0, 1, 1, 0 });
                for (var i = 0; i < 100 && provider.Connected; i++)
                {
                    await Task.Delay(50);
                }
            }
            listener.Stop();

            Assert.False(provider.Connected);
        }

        /// <summary>
        /// A reply whose header comes in two reads is read whole, with its data.
        /// </summary>
        [Fact]
        public async Task AHeaderInTwoReadsIsReadWhole()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            // The mapping connection goes to the runtime's port + 2.
            var detail = new RuntimeDetail { Ip = "127.0.0.1", Port = ((IPEndPoint)listener.LocalEndpoint).Port - 2, DeviceName = "Split", RuntimeName = "App" };
            var received = _f.Next<RawMappingResponseReceivedEvent, RawAsyncResponse>(r => r.RuntimeDetail.DeviceName == "Split");
            var accepted = listener.AcceptTcpClientAsync();
            _f.Dependency.Resolve<IAsyncSocketCommProvider<MappingCommHandler>>().Connect(detail);
            var header = new byte[] { 0x50, 0, 12, 0, 0x31, 0, 0, 0, 0, 0, 0, 1, 1, 0 };
            using (var client = await accepted)
            {
                client.GetStream().Write(header, 0, 5);
                await Task.Delay(200);
                client.GetStream().Write(header, 5, 9);
                client.GetStream().Write(new byte[] { 7, 8 });
                Assert.Equal(header, (await received).HeaderBytes);
                Assert.Equal(new byte[] { 7, 8 }, (await received).DataBytes);
            }
            listener.Stop();
        }

        /// <summary>
        /// An IEC 61499 request sent without waiting leaves its reply unread; the next request that
        /// waits gets its own reply.
        /// </summary>
        [Fact]
        public void ARequestThatWaitsGetsItsOwnReply()
        {
            using var session = _f.Session("win64", "UserInterface", "Panel");
            var provider = _f.Dependency.Resolve<ICommServiceProvider>();
            Assert.Null(provider.Connect(session.Detail));

            Assert.Null(provider.SendRequest("", "<Request ID=\"1\" Action=\"START\" />", false));

            Assert.Equal("<Response ID=\"2\" />", provider.SendRequest("", "<Request ID=\"2\" Action=\"START\" />", true));
            provider.Disconnect();
        }

        private void Publish(MonitoringRequest request)
        {
            _f.Events.GetEvent<MonitoringRequestGeneratedEvent>().Publish(new List<MonitoringRequest> { request });
        }

        private void Publish(MappingRequest request)
        {
            _f.Events.GetEvent<MappingRequestGeneratedEvent>().Publish(request);
        }

        private static int FreePort()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            var port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return port;
        }
    }
}
