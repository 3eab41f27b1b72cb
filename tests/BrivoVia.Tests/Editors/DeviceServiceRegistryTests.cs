using System;
using System.IO;
using System.Linq;
using BrivoVia.Editors.Infrastructure.Models.DeviceDefinition;
using BrivoVia.EditorsModule.Commands;
using BrivoVia.EditorsModule.Services;
using BrivoVia.EditorsModule.ViewModels.Controls;
using BrivoVia.Infrastructure.Common;
using BrivoVia.Infrastructure.Interfaces;
using BrivoVia.Tests.Support;
using Prism.Events;
using Xunit;

namespace BrivoVia.Tests.Editors
{
    /// <summary>
    /// The device service registry reads a device's providers against the contracts of the
    /// runtime extensions installed for its platform (in the folder of the MelrevioPath setting),
    /// and writes its edits back into the device file.
    /// </summary>
    [Collection("Settings")]
    public class DeviceServiceRegistryTests : IDisposable
    {
        private readonly string _folder = Path.Combine(Path.GetTempPath(), "edB-runtime-" + Guid.NewGuid());
        private readonly string _devicePath;
        private readonly BrivoViaDevice _device;
        private readonly DeviceServicesViewModel _registry;

        /// <summary>
        /// The registry composed with the program's own services, loading a win64 device whose
        /// providers Udp1 (service Rx) and Udp2 (service Tx) take the Udp contract of extension
        /// FzUDP.
        /// </summary>
        public DeviceServiceRegistryTests()
        {
            Directory.CreateDirectory(Path.Combine(_folder, "udp"));
            File.WriteAllText(Path.Combine(_folder, "udp", "udp.xml"),
                "<body><BrivoViaExtension Name=\"FzUDP\" Platform=\"win64\"><ServiceContract Name=\"Udp.fzc\" /></BrivoViaExtension>" +
                "<BrivoViaExtension Name=\"PiUDP\" Platform=\"raspbian\"><ServiceContract Name=\"PiUdp.fzc\" /></BrivoViaExtension></body>");
            File.WriteAllText(Path.Combine(_folder, "udp", "Udp.fzc"),
                "<BrivoViaServiceContract xmlns=\"http://tempuri.org/FZServiceContract\" Name=\"Udp\"><VersionInfo Number=\"2.0\" />" +
                "<Services><Service Name=\"Send\" Type=\"Out\" MapType=\"INT\" /><Service Name=\"Receive\" Type=\"In\" MapType=\"INT\" /></Services>" +
                "<Parameters /></BrivoViaServiceContract>");
            _devicePath = Path.Combine(_folder, "Press.fze");
            File.WriteAllText(_devicePath,
                "<BrivoViaDevice Name=\"Press\" Platform=\"win64\"><Apps /><ServiceProviders>" +
                "<ServiceProvider Name=\"Udp1\" Contract=\"Udp\" Extension=\"FzUDP\" VersionNumber=\"2.0\">" +
                "<Services><Service Name=\"Rx\" TypeName=\"Receive\" ProviderName=\"Udp1\" Direction=\"Out\" /></Services></ServiceProvider>" +
                "<ServiceProvider Name=\"Udp2\" Contract=\"Udp\" Extension=\"FzUDP\" VersionNumber=\"2.0\">" +
                "<Services><Service Name=\"Tx\" TypeName=\"Send\" ProviderName=\"Udp2\" Direction=\"Out\" /></Services></ServiceProvider>" +
                "</ServiceProviders></BrivoViaDevice>");
            Settings.Set("MelrevioPath", _folder);

            var container = DeviceEditorTests.ComposeWithProject(new EventAggregator(), typeof(DeviceServicesViewModel),
                typeof(DeviceServiceProviderVm), typeof(DeviceServiceVm), typeof(ExtensionsService), typeof(DeviceCommandsProxy));
            var models = container.GetExportedValue<IModelProvider>();
            _device = models.GetDeviceModel(models.LoadDevice(_devicePath));
            _registry = container.GetExportedValue<DeviceServicesViewModel>();
            _registry.Load(_device);
            _registry.ValidateForPlatform(BrivoViaDevicePlatform.win64);
        }

        public void Dispose()
        {
            _registry.DeInitialize();
            Settings.Remove("MelrevioPath");
            Directory.Delete(_folder, true);
        }

        /// <summary>
        /// Only the platform's contracts are offered; a saved service takes its direction from its
        /// contract, and a renamed service is saved under its new name.
        /// </summary>
        [Fact]
        public void ProviderServicesFollowTheirContractIntoTheDeviceFile()
        {
            var contract = Assert.Single(_registry.ContractTypes);
            Assert.Equal(("Udp", "FzUDP"), (contract.Name, contract.Extension));

            Assert.Equal(new[] { "Udp1", "Udp2" }, _registry.ServiceProviders.Select(provider => provider.Name));
            _registry.AllServices.First().Name = "Input";
            _registry.SaveToModel(_device);
            // The device editor, DeviceEditorExViewModel, holds a WPF Visibility: its OnSave is followed here.
            _device.SaveToFile(_devicePath);

            var saved = BrivoViaDevice.LoadFromFile(_devicePath).ServiceProviders.First();
            Assert.Equal(("Udp1", "Udp", "FzUDP", "2.0"), (saved.Name, saved.Contract, saved.Extension, saved.VersionNumber));
            var service = Assert.Single(saved.Services);
            Assert.Equal(("Input", "Receive", "Udp1", "In"), (service.Name, service.TypeName, service.ProviderName, service.Direction));
        }

        /// <summary>
        /// A provider renamed to another provider's name is flagged and its services take the name
        /// it is given; when it loses focus it takes the first free name, which its services follow.
        /// </summary>
        [Fact]
        public void ARenamedProviderIsCheckedAgainstTheOthersAndItsServicesFollowIt()
        {
            var renamed = _registry.ServiceProviders[1];

            renamed.Name = "Udp1";
            Assert.True(renamed.IsError);
            Assert.Equal("Udp1", renamed.Services.Single().Provider);

            renamed.LostFocusCommand.Execute("Udp1");
            Assert.Equal(("Udp1_1", false), (renamed.Name, renamed.IsError));
            _registry.SaveToModel(_device);
            Assert.Equal("Udp1_1", _device.ServiceProviders[1].Services.Single().ProviderName);
        }
    }
}
