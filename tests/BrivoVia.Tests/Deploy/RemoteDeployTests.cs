using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using BrivoVia.DrmComm.Deployment.IdeDeployment;
using BrivoVia.Editors.Infrastructure.Models.DeviceDefinition;
using BrivoVia.Infrastructure.Types.Output;
using BrivoVia.ProjectCommands.Commands;
using BrivoVia.Tests.Support;
using Renci.SshNet;
using Xunit;
using AppCommands = BrivoVia.ProjectCommands.Commands.Commands;

namespace BrivoVia.Tests.Deploy
{
    /// <summary>
    /// Transfer to a remote raspbian device, and kill on a remote device, over SSH. The device is
    /// the OpenSSH server that .ci/run starts on 127.0.0.2:22 with user brivovia
    /// (DeployJob.SshDevice); without it these tests fail. The login is stored beforehand in
    /// DVM.Config, so no prompt opens.
    /// </summary>
    [Collection("Settings")]
    public class RemoteDeployTests : IDisposable
    {
        private const string Device = DeployJob.SshDevice;
        private readonly DeployJob _job = DeployJob.Instance;
        private readonly string _root = Directory.CreateTempSubdirectory("brivovia-remote-").FullName;
        private readonly string _deployPath = "deploy-" + Guid.NewGuid().ToString("N").Substring(0, 8);
        private readonly int _outputBefore = DeployJob.Instance.Output.Count;
        private BrivoViaDevice _device;
        private string Project => Path.Combine(_root, "Plant");
        private string Remote => $"/home/{DeployJob.SshUser}/{_deployPath}/Pi/Mixer";

        public RemoteDeployTests()
        {
            DeployJob.WriteRuntimes(Path.Combine(_root, "Runtimes"));
            Settings.Set("MelrevioPath", Path.Combine(_root, "Runtimes"));
        }

        public void Dispose()
        {
            if (_device != null && File.Exists(DeployJob.DvmConfig))
            {
                new DeviceManagerConfig().DeteleWrongUserNameAndPassword(DeployJob.DvmConfig, _device, "Plant");
            }
            if (DeployJob.Answers(Device, 22))
            {
                DeployJob.OnSshDevice($"sudo rm -f /etc/systemd/system/BrivoVia_Pi_Mixer.service; rm -rf ~/{_deployPath}");
            }
            Settings.Remove("MelrevioPath");
            Directory.Delete(_root, true);
        }

        /// <summary>
        /// The built app and its executable bits reach the device's deploy folder under the user's
        /// home, and its systemd unit file is moved to /etc/systemd/system with sudo.
        /// </summary>
        [Fact]
        public async Task TransferUploadsTheAppToTheRemoteDeviceOverSsh()
        {
            Open(DeployJob.SshPassword);

            await AppCommands.TransferApps.ExecuteAsync();

            using (var sftp = new SftpClient(Device, DeployJob.SshUser, DeployJob.SshPassword))
            {
                sftp.Connect();
                var built = Path.Combine(Project, "Apps", "Line", Device, "Pi", "Mixer");
                Assert.Equal(File.ReadAllBytes(Path.Combine(built, "Mixer.fzb")), sftp.ReadAllBytes(Remote + "/Mixer.fzb"));
                Assert.True(sftp.GetAttributes(Remote + "/brivovia").OwnerCanExecute);
                Assert.Contains($"ExecStart= {Remote}/brivovia 61499 61500 61501 Mixer.fzb",
                    sftp.ReadAllLines("/etc/systemd/system/BrivoVia_Pi_Mixer.service"));
            }
            Assert.DoesNotContain(Errors(), m => m.StartsWith("Error in Device:Pi"));
        }

        /// <summary>
        /// A stored login the device refuses fails the transfer, and is dropped from DVM.Config.
        /// </summary>
        [Fact]
        public async Task AWrongLoginFailsTheTransferAndIsDropped()
        {
            Open("wrong");

            await AppCommands.TransferApps.ExecuteAsync();

            Assert.Contains($"Error in Device:Pi, Ip:{Device}, Permission denied (password).", Errors());
            Assert.False(new DeviceManagerConfig().DeserailizeDMConfigFile(DeployJob.DvmConfig, _device, "Plant"));
        }

        /// <summary>
        /// A Windows device at a remote address is killed over SSH as other remote devices are: a
        /// stored login it refuses fails the kill, and is dropped from DVM.Config.
        /// </summary>
        [Fact]
        public async Task AWrongLoginFailsTheKillOnARemoteWindowsDevice()
        {
            _device = DeployJob.Device("Pi", Device, "win32", _deployPath, 61499);
            _job.Open(Project, _device);
            DeployJob.StoreLogin(_device, "wrong");

            await new CommandsProxy().KillDeployedApps.ExecuteAsync();

            Assert.Contains(_job.Output.Skip(_outputBefore), m => m.SourceType == OutputWindowSourceType.Kill
                && m.MessageType == OutputWindowMessageType.Error && m.Message == "Pi: Permission denied (password).");
            Assert.False(new DeviceManagerConfig().DeserailizeDMConfigFile(DeployJob.DvmConfig, _device, "Plant"));
        }

        private void Open(string password)
        {
            _device = DeployJob.Device("Pi", Device, "raspbian", _deployPath, 61499);
            _job.Open(Project, _device);
            DeployJob.StoreLogin(_device, password);
        }

        private string[] Errors()
        {
            return _job.Output.Skip(_outputBefore)
                .Where(m => m.SourceType == OutputWindowSourceType.Deploy && m.MessageType == OutputWindowMessageType.Error)
                .Select(m => m.Message).ToArray();
        }
    }
}
