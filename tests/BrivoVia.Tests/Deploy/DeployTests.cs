using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using BrivoVia.Editors.Infrastructure.Models.DeviceDefinition;
using BrivoVia.Infrastructure.Interfaces.Comm.Deployment;
using BrivoVia.Infrastructure.Types.Output;
using BrivoVia.Infrastructure.Types.Runtime;
using BrivoVia.ProjectCommands;
using BrivoVia.ProjectCommands.Commands;
using BrivoVia.ProjectCommands.Interfaces;
using BrivoVia.Tests.Support;
using Prism.Modularity;
using Xunit;
using AppCommands = BrivoVia.ProjectCommands.Commands.Commands;

namespace BrivoVia.Tests.Deploy
{
    /// <summary>
    /// Transfer, launch, kill and clean on a local win64 device through the commands the deploy
    /// parts register; the runtime is the stand-in runtime, built from the runtime folder that
    /// MelrevioPath names. The DRM transfer goes to the stand-in device runtime manager.
    /// </summary>
    [Collection("Settings")]
    public class DeployTests : IDisposable
    {
        private readonly DeployJob _job = DeployJob.Instance;
        private readonly string _root = Directory.CreateTempSubdirectory("brivovia-deploy-").FullName;
        private readonly int _port = DeployJob.FreePorts();
        private readonly int _outputBefore = DeployJob.Instance.Output.Count;
        private string Project => Path.Combine(_root, "Plant");
        private string Built => Path.Combine(Project, "Apps", "Line", "127.0.0.1", "Pc", "Mixer");
        private string Deployed => Path.Combine(_root, "deploy", "Line", "Pc", "Mixer");
        private IAppLauncher Launcher => _job.Dependency.Resolve<IAppLauncher>();
        private RuntimeDetail Runtime => new RuntimeDetail { Ip = "127.0.0.1", Port = _port };

        public DeployTests()
        {
            DeployJob.WriteRuntimes(Path.Combine(_root, "Runtimes"));
            Settings.Set("MelrevioPath", Path.Combine(_root, "Runtimes"));
            _job.Open(Project, DeployJob.Device("Pc", "127.0.0.1", "win64", Path.Combine(_root, "deploy"), _port));
        }

        public void Dispose()
        {
            Launcher.GetProcessForLaunchedRuntime(Runtime)?.Kill();
            Settings.Remove("MelrevioPath");
            Directory.Delete(_root, true);
        }

        /// <summary>
        /// With no build yet, the transfer builds first, then copies each enabled app of the device
        /// into the device's deploy folder; a disabled app is not transferred.
        /// </summary>
        [Fact]
        public async Task TransferBuildsAndCopiesEachEnabledAppToTheLocalDevice()
        {
            var device = DeployJob.Device("Pc", "127.0.0.1", "win64", Path.Combine(_root, "deploy"), _port);
            device.Apps.Add(new App { Name = "Dosing", Target = "BrivoVia", ManagementPort = (_port + 3).ToString(), Enabled = "False" });
            device.Apps.Add(new App { Name = "Panel", Target = "BrivoVia", ManagementPort = (_port + 6).ToString() });
            _job.Open(Project, device);

            await AppCommands.TransferApps.ExecuteAsync();

            foreach (var app in new[] { "Mixer", "Panel" })
            {
                var deployed = Path.Combine(_root, "deploy", "Line", "Pc", app);
                Assert.Contains(app + ".fzb", DeployJob.Tree(deployed));
                Assert.Contains("brivovia.exe", DeployJob.Tree(deployed));
                Assert.Equal(DeployJob.Tree(Path.Combine(Project, "Apps", "Line", "127.0.0.1", "Pc", app)), DeployJob.Tree(deployed));
            }
            Assert.False(Directory.Exists(Path.Combine(_root, "deploy", "Line", "Pc", "Dosing")));
            Assert.True(_job.Dependency.Resolve<IAppTransferer>().TransferExists);
        }

        /// <summary>
        /// Launch transfers what is missing, starts the runtime from the deploy folder with its
        /// ports and boot file, and its management port answers.
        /// </summary>
        [Fact]
        public async Task LaunchStartsTheRuntimeAndItsManagementPortAnswers()
        {
            await AppCommands.LaunchApps.ExecuteAsync();

            var process = Launcher.GetProcessForLaunchedRuntime(Runtime);
            Assert.NotNull(process);
            Assert.False(process.HasExited);
            Assert.Equal(Deployed, process.StartInfo.WorkingDirectory);
            Assert.Equal($"{_port} {_port + 1} {_port + 2} Mixer.fzb", process.StartInfo.Arguments);
            Assert.True(DeployJob.Answers("127.0.0.1", _port));
            Assert.True(Launcher.LaunchExists);
        }

        /// <summary>
        /// Kill (Stop's command) asks the runtime to stop over its management port; it ends.
        /// </summary>
        [Fact]
        public async Task KillStopsTheLaunchedRuntime()
        {
            await AppCommands.LaunchApps.ExecuteAsync();
            var process = Launcher.GetProcessForLaunchedRuntime(Runtime);

            await new CommandsProxy().KillDeployedApps.ExecuteAsync();

            Assert.True(process.WaitForExit(5000));
            Assert.False(DeployJob.Answers("127.0.0.1", _port));
        }

        [Fact]
        public async Task CleanDeletesTheTransferredApps()
        {
            await AppCommands.TransferApps.ExecuteAsync();
            Assert.True(Directory.Exists(Deployed));

            await AppCommands.CleanDeploy.ExecuteAsync();

            Assert.False(Directory.Exists(Path.Combine(_root, "deploy")));
        }

        /// <summary>
        /// A build that fails leaves nothing to transfer: the transfer reports it as a deploy error.
        /// </summary>
        [Fact]
        public async Task ATransferWhoseBuildFailsReportsItAndCopiesNothing()
        {
            Settings.Set("MelrevioPath", "");

            await AppCommands.TransferApps.ExecuteAsync();

            Assert.Contains(_job.Output.Skip(_outputBefore), m => m.SourceType == OutputWindowSourceType.Deploy
                && m.MessageType == OutputWindowMessageType.Error && m.Message == "The build failed, so nothing was transferred.");
            Assert.False(Directory.Exists(Deployed));
        }

        /// <summary>
        /// An app that cannot be copied to the device (a file stands where its deploy folder goes)
        /// fails the transfer, and the reason is reported.
        /// </summary>
        [Fact]
        public async Task ATransferWhoseCopyFailsReportsIt()
        {
            Directory.CreateDirectory(Path.GetDirectoryName(Deployed));
            File.WriteAllText(Deployed, "");

            await AppCommands.TransferApps.ExecuteAsync();

            Assert.Contains(_job.Output.Skip(_outputBefore), m => m.SourceType == OutputWindowSourceType.Deploy
                && m.MessageType == OutputWindowMessageType.Error && m.Message.StartsWith("The app could not be copied to its deploy folder."));
        }

        /// <summary>
        /// With EnableDrm the module registers the DRM transferer, which sends each built file to
        /// the device runtime manager that FatpServerIp/FatpServerPort name; it stores them.
        /// </summary>
        [Fact]
        public async Task DrmTransferHandsTheBuiltAppsToTheDeviceRuntimeManager()
        {
            await AppCommands.BuildApps.ExecuteAsync();
            var brokerPort = DeployJob.FreePorts();
            var stored = Path.Combine(_root, "drm");
            var module = _job.Container.GetExportedValues<IModule>().OfType<ProjectCommandsModule>().Single();
            using (var broker = DeployJob.Start("DrmBroker.dll", $"tcp://127.0.0.1:{brokerPort}", stored))
            {
                try
                {
                    Settings.Set("EnableDrm", "True");
                    Settings.Set("FatpServerIp", "127.0.0.1");
                    Settings.Set("FatpServerPort", brokerPort.ToString());
                    module.Initialize();
                    Assert.IsAssignableFrom<IDrmAppTransferer>(_job.Dependency.Resolve<IAppTransferer>());

                    await AppCommands.TransferApps.ExecuteAsync();

                    Assert.Equal(DeployJob.Tree(Built), DeployJob.Tree(Path.Combine(stored, "127.0.0.1", "Pc", "Mixer")));
                    Assert.Equal(File.ReadAllBytes(Path.Combine(Built, "Mixer.fzb")), File.ReadAllBytes(Path.Combine(stored, "127.0.0.1", "Pc", "Mixer", "Mixer.fzb")));
                }
                finally
                {
                    broker.Kill();
                    Settings.Remove("EnableDrm");
                    Settings.Remove("FatpServerIp");
                    Settings.Remove("FatpServerPort");
                    module.Initialize();
                }
            }
        }
    }
}
