using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using BrivoVia.Editors.Infrastructure.Models.DeviceDefinition;
using BrivoVia.Infrastructure.Events.Output;
using BrivoVia.Infrastructure.Interfaces;
using BrivoVia.Infrastructure.Interfaces.Comm.Management;
using BrivoVia.Infrastructure.Interfaces.Comm.Monitoring;
using BrivoVia.Infrastructure.Types.Output;
using BrivoVia.Infrastructure.Types.Runtime;
using Prism.Events;
using BrivoVia.Tests.Build;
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

        public RunEnvironment RunEnvironment { get; private set; }

        /// <summary>
        /// A stand-in runtime on free ports whose working folder holds App.fzb with the given
        /// blocks, and an open project whose active run environment holds one device with app
        /// "App" on it; its application block AB is Session.ApplicationBlockFile. The output
        /// collected so far is dropped.
        /// </summary>
        public Session Session(string platform, string target, params string[] blocks)
        {
            Output.Clear();
            var folder = Directory.CreateTempSubdirectory("standin").FullName;
            var bootApp = new App { Name = "App" };
            blocks.ToList().ForEach(b => bootApp.Blocks.Add(new Block { Name = b }));
            var bootFile = new BrivoViaBootFile();
            bootFile.Apps.Add(bootApp);
            bootFile.SaveToFile(Path.Combine(folder, "App.fzb"));
            var runtime = new Runtime(folder);
            runtime.Start(0, 0);

            var port = target == "UserInterface" ? runtime.FortePort : runtime.ManagementPort;
            var app = new App { Name = "App", Target = target, ManagementPort = port.ToString() };
            blocks.ToList().ForEach(b => app.Blocks.Add(new Block { Name = b, TypeName = "AB" }));
            var device = new BrivoViaDevice { Name = "Dev" + port, IP = "127.0.0.1", Platform = platform };
            device.Apps.Add(app);
            RunEnvironment = new RunEnvironment();
            RunEnvironment.BrivoViaDevice.Add(device);
            var project = Path.Combine(folder, "Plant");
            var environment = Path.Combine(project, "System Builder", "Env.fze");
            Directory.CreateDirectory(Path.GetDirectoryName(environment));
            Directory.CreateDirectory(Path.Combine(project, "Application Blocks"));
            RunEnvironment.SaveToFile(environment);
            var applicationBlock = Path.Combine(project, "Application Blocks", "AB.fza");
            BuildJob.Instance.Open(project, environment, applicationBlock);
            return new Session(this, runtime, Dependency.Resolve<IRuntimeModelProvider>().ConstructRuntimeDetail(app, device), folder, applicationBlock);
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
    /// A test's runtime; disposing ends the status polling of its app and stops the runtime.
    /// </summary>
    public sealed class Session : IDisposable
    {
        private readonly RuntimeCommFixture _fixture;

        public Session(RuntimeCommFixture fixture, Runtime runtime, RuntimeDetail detail, string folder, string applicationBlockFile)
        {
            _fixture = fixture;
            Runtime = runtime;
            Detail = detail;
            Folder = folder;
            ApplicationBlockFile = applicationBlockFile;
        }

        /// <summary>The runtime's working folder.</summary>
        public string Folder { get; }

        public Runtime Runtime { get; }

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
            Runtime.Stop();
        }
    }
}
