using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using BrivoVia.DrmComm.Deployment.IdeDeployment;
using BrivoVia.Editors.Infrastructure.ABDefinition;
using BrivoVia.Editors.Infrastructure.Models.DeviceDefinition;
using BrivoVia.Infrastructure.Events.Output;
using BrivoVia.Infrastructure.Interfaces;
using BrivoVia.Infrastructure.Interfaces.Comm.Deployment;
using BrivoVia.Infrastructure.Interfaces.Comm.Management;
using BrivoVia.Infrastructure.Interfaces.Comm.Monitoring;
using BrivoVia.Infrastructure.Types.Output;
using BrivoVia.Infrastructure.Types.Runtime;
using Prism.Events;
using BrivoVia.Tests.Build;
using BrivoVia.Tests.Deploy;
using BrivoVia.Tests.Support;
using StandInRuntime;
using Xunit;

namespace BrivoVia.Tests.RuntimeComm
{
    [CollectionDefinition("RuntimeComm")]
    public class RuntimeCommCollection : ICollectionFixture<RuntimeCommFixture>
    {
    }

    /// <summary>
    /// The runtime jobs run on the build tests' composition of the program (BuildJob); the output
    /// they post is collected on the publishing thread.
    /// </summary>
    public sealed class RuntimeCommFixture
    {
        public RuntimeCommFixture()
        {
            Dependency = BuildJob.Instance.Container.GetExportedValue<IDependency>();
            Events = BuildJob.Instance.Events;
            Events.GetEvent<OutputPostedEvent>().Subscribe(Output.Enqueue, ThreadOption.PublisherThread, true);
        }

        public IDependency Dependency { get; }

        public IEventAggregator Events { get; }

        public ConcurrentQueue<OutputMessage> Output { get; } = new ConcurrentQueue<OutputMessage>();

        /// <summary>
        /// A stand-in runtime on free ports whose working folder holds App.fzb with the given
        /// blocks, and an open project whose active run environment holds one device with app
        /// "App" on it; its application block AB is Session.ApplicationBlockFile. The output
        /// collected so far is dropped.
        /// </summary>
        public Session Session(string platform, string target, params string[] blocks)
        {
            var folder = Directory.CreateTempSubdirectory("standin").FullName;
            var bootApp = new App { Name = "App" };
            blocks.ToList().ForEach(b => bootApp.Blocks.Add(new Block { Name = b }));
            var bootFile = new BrivoViaBootFile();
            bootFile.Apps.Add(bootApp);
            bootFile.SaveToFile(Path.Combine(folder, "App.fzb"));
            var runtime = new Runtime(folder);
            runtime.Start(0, 0);

            var port = target == "UserInterface" ? runtime.FortePort : runtime.ManagementPort;
            var device = new BrivoViaDevice { Name = "Dev" + port, IP = "127.0.0.1", Platform = platform };
            return Open(folder, device, target, port, blocks, runtime.Stop);
        }

        /// <summary>
        /// An open project whose active run environment holds the SSH device (DeployJob.SshDevice)
        /// as a remote raspbian device with app "App" of the given blocks on free ports, its login
        /// stored in DVM.Config and the runtime folder of DeployJob.WriteRuntimes set: Start
        /// transfers, launches the app's unit through the device's systemctl and starts the
        /// runtime it runs. Disposing stops the unit and removes it and the deploy folder.
        /// </summary>
        public Session Device(string target, params string[] blocks)
        {
            var folder = Directory.CreateTempSubdirectory("brivovia-device-").FullName;
            var port = DeployJob.FreePorts();
            var device = new BrivoViaDevice { Name = "Dev" + port, IP = DeployJob.SshDevice, Platform = "raspbian", DeployPath = Path.GetFileName(folder) };
            var unit = $"BrivoVia_{device.Name}_App.service";
            DeployJob.WriteRuntimes(Path.Combine(folder, "Runtimes"));
            Settings.Set("MelrevioPath", Path.Combine(folder, "Runtimes"));
            var session = Open(folder, device, target, port, blocks, () =>
            {
                DeployJob.OnSshDevice($"sudo systemctl stop {unit}; sudo rm -f /etc/systemd/system/{unit}; rm -rf ~/{device.DeployPath}");
                new DeviceManagerConfig().DeteleWrongUserNameAndPassword(DeployJob.DvmConfig, device, "Plant");
                Settings.Remove("MelrevioPath");
            });
            DeployJob.StoreLogin(device, DeployJob.SshPassword);
            return session;
        }

        /// <summary>
        /// An open project whose active run environment holds a local win64 device at 127.0.0.1
        /// with user-interface app "App" of the given blocks on a free port, FbrtPath and
        /// JreBinPath set to the folders of DeployJob.WriteFbrt: Start builds and transfers the
        /// app, launches java from JreBinPath and downloads the app to the runtime it runs.
        /// Disposing kills that process through the launcher's process map (the killer searches
        /// for it with cmd and wmic) and removes the settings.
        /// </summary>
        public Session UserInterfaceDevice(params string[] blocks)
        {
            var folder = Directory.CreateTempSubdirectory("brivovia-panel-").FullName;
            var port = DeployJob.FreePorts();
            var device = new BrivoViaDevice { Name = "Dev" + port, IP = "127.0.0.1", Platform = "win64", DeployPath = Path.Combine(folder, "deploy") };
            DeployJob.WriteFbrt(Path.Combine(folder, "fbrt"), Path.Combine(folder, "jre", "bin"));
            Settings.Set("FbrtPath", Path.Combine(folder, "fbrt"));
            Settings.Set("JreBinPath", Path.Combine(folder, "jre", "bin"));
            return Open(folder, device, "UserInterface", port, blocks, () =>
            {
                Dependency.Resolve<IAppLauncher>().GetProcessForLaunchedRuntime(new RuntimeDetail { Ip = device.IP, Port = port })?.Kill();
                Settings.Remove("FbrtPath");
                Settings.Remove("JreBinPath");
            });
        }

        /// <summary>
        /// Opens project Plant in the folder with the device in its active run environment and
        /// app "App" of the blocks (of application block AB) on the port.
        /// </summary>
        private Session Open(string folder, BrivoViaDevice device, string target, int port, string[] blocks, Action stop)
        {
            Output.Clear();
            var app = new App { Name = "App", Target = target, ManagementPort = port.ToString() };
            blocks.ToList().ForEach(b => app.Blocks.Add(new Block { Name = b, TypeName = "AB" }));
            device.Apps.Add(app);
            var runEnvironment = new RunEnvironment();
            runEnvironment.BrivoViaDevice.Add(device);
            var project = Path.Combine(folder, "Plant");
            var environment = Path.Combine(project, "System Builder", "Env.fze");
            Directory.CreateDirectory(Path.GetDirectoryName(environment));
            Directory.CreateDirectory(Path.Combine(project, "Application Blocks"));
            Directory.CreateDirectory(Path.Combine(project, "Data Maps"));
            Directory.CreateDirectory(Path.Combine(project, "Lua Libraries"));
            runEnvironment.SaveToFile(environment);
            var applicationBlock = Path.Combine(project, "Application Blocks", "AB.fza");
            new ApplicationBlock().SaveToFile(applicationBlock);
            BuildJob.Instance.Open(project, environment, applicationBlock);
            return new Session(this, Dependency.Resolve<IRuntimeModelProvider>().ConstructRuntimeDetail(app, device), folder, applicationBlock, stop);
        }

        /// <summary>
        /// The next payload of the event that matches, within ten seconds.
        /// </summary>
        public async Task<T> Next<TEvent, T>(Func<T, bool> match) where TEvent : PubSubEvent<T>, new()
        {
            var received = new TaskCompletionSource<T>(TaskCreationOptions.RunContinuationsAsynchronously);
            var pubSubEvent = Events.GetEvent<TEvent>();
            var token = pubSubEvent.Subscribe(p =>
            {
                if (match(p))
                {
                    received.TrySetResult(p);
                }
            }, ThreadOption.PublisherThread, true);
            try
            {
                return await received.Task.WaitAsync(TimeSpan.FromSeconds(10));
            }
            finally
            {
                pubSubEvent.Unsubscribe(token);
            }
        }

    }

    /// <summary>
    /// A test's runtime; disposing ends the status polling of its app, stops the runtime and
    /// removes the test's folder.
    /// </summary>
    public sealed class Session : IDisposable
    {
        private readonly RuntimeCommFixture _fixture;
        private readonly Action _stop;

        public Session(RuntimeCommFixture fixture, RuntimeDetail detail, string folder, string applicationBlockFile, Action stop)
        {
            _fixture = fixture;
            Detail = detail;
            Folder = folder;
            ApplicationBlockFile = applicationBlockFile;
            _stop = stop;
        }

        /// <summary>The test's folder: the project and a local runtime's working folder.</summary>
        public string Folder { get; }

        /// <summary>The project's application block AB, which the app's blocks are of.</summary>
        public string ApplicationBlockFile { get; }

        public RuntimeDetail Detail { get; }

        public IMelrevioAppStarter Starter => _fixture.Dependency.Resolve<IMelrevioAppStarter>(_fixture.Dependency.GetInstanceName(Detail));

        public void Dispose()
        {
            Starter?.Disconnect(Detail);
            _fixture.Dependency.Resolve<IApplicationStartManager>().StartedAppBlocks.Clear();
            // Monitoring stop leaves the monitoring mode set (only Start and Stop clear it), and a
            // launch in monitoring mode skips the transfer: the next test starts outside it.
            _fixture.Dependency.Resolve<IConsoleWindow>().IsMonitoringMode = false;
            _stop();
            Directory.Delete(Folder, true);
        }
    }
}
