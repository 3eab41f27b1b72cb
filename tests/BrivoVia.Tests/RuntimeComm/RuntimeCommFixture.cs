using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using BrivoVia.Editors.Infrastructure.ABDefinition;
using BrivoVia.Editors.Infrastructure.Models.DeviceDefinition;
using BrivoVia.Infrastructure.Events.Output;
using BrivoVia.Infrastructure.Interfaces;
using BrivoVia.Infrastructure.Interfaces.Build;
using BrivoVia.Infrastructure.Interfaces.Comm.Deployment;
using BrivoVia.Infrastructure.Interfaces.Comm.Management;
using BrivoVia.Infrastructure.Services;
using BrivoVia.Infrastructure.Types.Output;
using BrivoVia.Infrastructure.Types.Runtime;
using BrivoVia.RuntimeComm.Services.Management;
using NorvaRio.Interfaces;
using Prism.Events;
using Prism.Modularity;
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
    /// The runtime parts composed once, as the program composes them (every part of the runtime
    /// assembly, the infrastructure services they resolve, the event aggregator, the container
    /// exported into itself, the module initialised), since the commands they register are static.
    /// Parts of other assemblies are fakes; the message service is null, as it names WPF types.
    /// </summary>
    public sealed class RuntimeCommFixture
    {
        public RuntimeCommFixture()
        {
            var parts = typeof(ApplicationStartManager).Assembly.GetTypes().Concat(new[]
            {
                typeof(Dependency), typeof(OutputMessageManager), typeof(StatusBarNotifier), typeof(RuntimeModelProvider),
                typeof(ComponentModelProvider), typeof(EventAggregator)
            });
            var container = new CompositionContainer(new TypeCatalog(parts), true);
            container.ComposeExportedValue(container);
            container.ComposeExportedValue<IMessageService>(null);
            container.ComposeExportedValue(Stand.In<IModelProvider>(("GetActiveRunEnvironment", a => RunEnvironment), ("GetApplicationBlockModel", a => ApplicationBlock)));
            container.ComposeExportedValue(Stand.In<IAppLauncher>(("get_LaunchExists", a => true)));
            container.ComposeExportedValue(Stand.In<IBootDirectoryBuilder>(("GetBootFileName", a => a[0] + ".fzb")));
            container.ComposeExportedValue(Stand.In<IBrivoViaLogger>());
            container.ComposeExportedValue(Stand.In<IProjectManagerService>());
            container.ComposeExportedValue(Stand.In<IDocumentManager>());
            container.ComposeExportedValue(Stand.In<IComponentResolver>());
            container.ComposeExportedValue(Stand.In<IAppBuilder>());
            container.ComposeExportedValue(Stand.In<IAppCleaner>());
            container.ComposeExportedValue(Stand.In<IAppKiller>());
            Dependency = container.GetExportedValue<IDependency>();
            Events = container.GetExportedValue<IEventAggregator>();
            Events.GetEvent<OutputPostedEvent>().Subscribe(Output.Enqueue, ThreadOption.PublisherThread, true);
            container.GetExportedValue<IModule>().Initialize();
        }

        public IDependency Dependency { get; }

        public IEventAggregator Events { get; }

        public ConcurrentQueue<OutputMessage> Output { get; } = new ConcurrentQueue<OutputMessage>();

        public RunEnvironment RunEnvironment { get; set; }

        public ApplicationBlock ApplicationBlock { get; set; }

        /// <summary>
        /// A stand-in runtime on free ports whose working folder holds App.fzb with the given
        /// blocks, and the active run environment holding one device with app "App" on it. The
        /// output collected so far is dropped.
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
            RunEnvironment = new RunEnvironment { Name = "Env" };
            RunEnvironment.BrivoViaDevice.Add(device);
            return new Session(this, runtime, Dependency.Resolve<IRuntimeModelProvider>().ConstructRuntimeDetail(app, device), folder);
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

        public Session(RuntimeCommFixture fixture, Runtime runtime, RuntimeDetail detail, string folder)
        {
            _fixture = fixture;
            Runtime = runtime;
            Detail = detail;
            Folder = folder;
        }

        /// <summary>The runtime's working folder.</summary>
        public string Folder { get; }

        public Runtime Runtime { get; }

        public RuntimeDetail Detail { get; }

        public IMelrevioAppStarter Starter => _fixture.Dependency.Resolve<IMelrevioAppStarter>(_fixture.Dependency.GetInstanceName(Detail));

        public void Dispose()
        {
            Starter?.Disconnect(Detail);
            _fixture.Dependency.Resolve<IApplicationStartManager>().StartedAppBlocks.Clear();
            Runtime.Stop();
        }
    }
}
