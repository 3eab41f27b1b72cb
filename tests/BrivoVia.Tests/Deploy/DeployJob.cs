using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using BrivoVia.DrmComm.Deployment.DrmDeployment;
using BrivoVia.DrmComm.Deployment.IdeDeployment;
using BrivoVia.DrmComm.FDMP;
using BrivoVia.Editors.Infrastructure.Models.DeviceDefinition;
using BrivoVia.Infrastructure.Events.Output;
using BrivoVia.Infrastructure.Interfaces;
using BrivoVia.Infrastructure.Interfaces.Build;
using BrivoVia.Infrastructure.Interfaces.Comm.Management;
using BrivoVia.Infrastructure.Interfaces.Comm.Monitoring;
using BrivoVia.Infrastructure.Services;
using BrivoVia.Infrastructure.Types.Output;
using BrivoVia.Infrastructure.Types.Runtime;
using BrivoVia.ProjectCommands;
using BrivoVia.RuntimeComm.Services;
using BrivoVia.RuntimeComm.Services.Communication;
using BrivoVia.RuntimeComm.Services.Management;
using BrivoVia.RuntimeComm.Services.Monitoring;
using BrivoVia.Tests.Build;
using BrivoVia.Tests.Support;
using NorvaRio.Interfaces;
using Prism.Events;
using Prism.Modularity;
using Xunit;

// The deploy, build and runtime parts register on the static Commands, so a command that one
// test runs reaches the handlers the other tests' compositions registered: tests run one at a
// time, and each composition acts only on the run environment its own running test opened.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace BrivoVia.Tests.Deploy
{
    /// <summary>
    /// The deploy parts (003), the project commands module that picks the transferer and launcher,
    /// the runtime parts the killer and launcher talk to the runtime through (008) and the services
    /// they resolve, composed once as the program composes them. Build, delete, the project and the
    /// documents come from the build tests' composition, so one builder answers Commands.BuildApps.
    /// Start, stop and monitoring stop are stand-ins (they register on the static commands the
    /// runtime tests run); IMessageService is null (it names WPF types), and no test reaches a
    /// question.
    /// </summary>
    public class DeployJob
    {
        public static readonly DeployJob Instance = new DeployJob();

        public readonly CompositionContainer Container;
        public readonly IDependency Dependency;
        public readonly ConcurrentQueue<OutputMessage> Output = new ConcurrentQueue<OutputMessage>();
        public bool Active;
        private static readonly RunEnvironment None = new RunEnvironment { Name = "None" };

        private DeployJob()
        {
            var build = BuildJob.Instance.Container;
            var deployment = typeof(UserNameAndPassword).Assembly;
            Container = new CompositionContainer(new TypeCatalog(typeof(ProjectCommandsModule),
                deployment.GetType("BrivoVia.DrmComm.Deployment.IdeDeployment.IdeAppTransferer"),
                deployment.GetType("BrivoVia.DrmComm.Deployment.IdeDeployment.IdeAppLauncher"),
                deployment.GetType("BrivoVia.DrmComm.Deployment.IdeDeployment.IdeAppKiller"),
                deployment.GetType("BrivoVia.DrmComm.Deployment.IdeDeployment.TransferCleaner"),
                typeof(UserNameAndPassword), typeof(DrmAppTransferer), typeof(DrmCommHandler),
                typeof(MelrevioAppStarter), typeof(MelrevioManagementMessageHandler), typeof(AsyncSocketCommProvider<>),
                typeof(AsyncTcpTcpSocket), typeof(ThreadPoolWrapper), typeof(ConsoleWindow),
                typeof(Dependency), typeof(FileSystem), typeof(ComponentPathProvider), typeof(ComponentResolver),
                typeof(RuntimeModelProvider), typeof(SettingsProvider), typeof(OutputMessageManager), typeof(StatusBarNotifier),
                typeof(EventAggregator)), true);
            Container.ComposeExportedValue(Container);
            Container.ComposeExportedValue(build.GetExportedValue<IBrivoViaLogger>());
            Container.ComposeExportedValue(build.GetExportedValue<IAppBuilder>());
            Container.ComposeExportedValue(build.GetExportedValue<IAppCleaner>());
            Container.ComposeExportedValue(build.GetExportedValue<IProjectManagerService>());
            Container.ComposeExportedValue(build.GetExportedValue<IDocumentManager>());
            var model = build.GetExportedValue<IModelProvider>();
            Container.ComposeExportedValue(Stand.In<IModelProvider>(("GetActiveRunEnvironment", _ => Active ? model.GetActiveRunEnvironment() : None)));
            Container.ComposeExportedValue<IMessageService>(null);
            Container.ComposeExportedValue(Stand.In<IApplicationStartManager>(("get_StartedAppBlocks", _ => new List<StartedAppBlocks>())));
            Container.ComposeExportedValue(Stand.In<IApplicationStopper>());
            Container.ComposeExportedValue(Stand.In<IAppMonitoringStop>());

            Dependency = Container.GetExportedValue<IDependency>();
            Container.GetExportedValue<IEventAggregator>().GetEvent<OutputPostedEvent>().Subscribe(Output.Enqueue, true);
            Container.GetExportedValue<IModule>().Initialize();
        }

        /// <summary>
        /// Opens the project with run environment "Line" of the given devices, as the project
        /// explorer does, and lets the deploy parts act on it.
        /// </summary>
        public void Open(string project, params BrivoViaDevice[] devices)
        {
            var file = Path.Combine(project, "System Builder", "Line.fze");
            var environment = new RunEnvironment();
            devices.ToList().ForEach(environment.BrivoViaDevice.Add);
            Directory.CreateDirectory(Path.GetDirectoryName(file));
            Directory.CreateDirectory(Path.Combine(project, "Data Maps"));
            Directory.CreateDirectory(Path.Combine(project, "Lua Libraries"));
            environment.SaveToFile(file);
            BuildJob.Instance.Open(project, file);
            Active = true;
        }

        public static BrivoViaDevice Device(string name, string ip, string platform, string deployPath, int port)
        {
            var device = new BrivoViaDevice { Name = name, IP = ip, Platform = platform, DeployPath = deployPath };
            device.Apps.Add(new App { Name = "Mixer", Target = "BrivoVia", ManagementPort = port.ToString() });
            return device;
        }

        public static string[] Tree(string directory)
        {
            return Directory.GetFiles(directory, "*", SearchOption.AllDirectories)
                .Select(file => Path.GetRelativePath(directory, file)).OrderBy(file => file, StringComparer.Ordinal).ToArray();
        }

        /// <summary>
        /// Three free loopback ports in a row, the first one returned: management, monitoring and
        /// mapping port of a runtime.
        /// </summary>
        public static int FreePorts()
        {
            while (true)
            {
                var listeners = new List<TcpListener> { new TcpListener(IPAddress.Loopback, 0) };
                listeners[0].Start();
                var port = ((IPEndPoint)listeners[0].LocalEndpoint).Port;
                try
                {
                    listeners.AddRange(new[] { port + 1, port + 2 }.Select(p => new TcpListener(IPAddress.Loopback, p)));
                    listeners.ForEach(l => l.Start());
                    return port;
                }
                catch (SocketException)
                {
                }
                finally
                {
                    listeners.ForEach(l => l.Stop());
                }
            }
        }

        public static bool Answers(string ip, int port)
        {
            using (var client = new TcpClient())
            {
                try
                {
                    return client.ConnectAsync(ip, port).Wait(1000) && client.Connected;
                }
                catch (AggregateException)
                {
                    return false;
                }
            }
        }

        /// <summary>
        /// The runtime binaries folder (MelrevioPath): the stand-in runtime as brivovia.exe of the
        /// Windows platforms, a script that runs its assembly beside the tests, and a plain file
        /// as brivovia of the Linux ones; each platform's interface library beside it.
        /// </summary>
        public static void WriteRuntimes(string folder)
        {
            var dotnet = Environment.GetEnvironmentVariable("DOTNET_HOST_PATH") ?? "dotnet";
            var standIn = Path.Combine(AppContext.BaseDirectory, "brivovia.dll");
            foreach (var platform in new[] { "win32", "win64" })
            {
                var exe = Path.Combine(folder, platform, "brivovia.exe");
                Directory.CreateDirectory(Path.GetDirectoryName(exe));
                File.WriteAllText(exe, $"#!/bin/sh\nexec '{dotnet}' '{standIn}' \"$@\"\n");
                File.SetUnixFileMode(exe, UnixFileMode.UserRead | UnixFileMode.UserWrite | UnixFileMode.UserExecute |
                    UnixFileMode.GroupRead | UnixFileMode.GroupExecute | UnixFileMode.OtherRead | UnixFileMode.OtherExecute);
                File.WriteAllText(Path.Combine(folder, platform, "fzsp_intrf.dll"), "");
            }
            foreach (var platform in new[] { "raspbian", "pixtend_v2" })
            {
                Directory.CreateDirectory(Path.Combine(folder, platform));
                File.WriteAllText(Path.Combine(folder, platform, "brivovia"), "");
                File.WriteAllText(Path.Combine(folder, platform, "libfzsp_intrf.so"), "");
            }
        }

        /// <summary>
        /// Runs dotnet with the assembly beside the tests and its arguments, and waits for the
        /// first line it writes.
        /// </summary>
        public static Process Start(string assembly, params string[] arguments)
        {
            var start = new ProcessStartInfo(Environment.GetEnvironmentVariable("DOTNET_HOST_PATH") ?? "dotnet")
            {
                RedirectStandardOutput = true,
                UseShellExecute = false
            };
            start.ArgumentList.Add(Path.Combine(AppContext.BaseDirectory, assembly));
            arguments.ToList().ForEach(start.ArgumentList.Add);
            var process = Process.Start(start);
            process.StandardOutput.ReadLine();
            return process;
        }
    }
}
