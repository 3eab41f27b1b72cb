using System;
using System.ComponentModel.Composition;
using System.IO;
using System.Linq;
using BrivoVia.Editors.Infrastructure.Models.DeviceDefinition;
using BrivoVia.EditorsModule.Commands;
using BrivoVia.EditorsModule.Services;
using BrivoVia.EditorsModule.ViewModels.Controls;
using BrivoVia.Infrastructure.Common;
using BrivoVia.Infrastructure.Interfaces;
using Prism.Events;
using Xunit;

namespace BrivoVia.Tests.Editors
{
    /// <summary>
    /// The device service registry reads a device's providers against the contracts of the
    /// runtime extensions installed for its platform, and writes its edits back into the device
    /// file.
    /// </summary>
    public class DeviceServiceRegistryTests : IDisposable
    {
        private readonly string _folder = Path.Combine(Path.GetTempPath(), "edB-runtime-" + Guid.NewGuid());

        public void Dispose() => Directory.Delete(_folder, true);

        /// <summary>
        /// Only the platform's contracts are offered; a saved service takes its direction from its
        /// contract, and a renamed service is saved under its new name.
        /// </summary>
        [Fact]
        public void ProviderServicesFollowTheirContractIntoTheDeviceFile()
        {
            Directory.CreateDirectory(Path.Combine(_folder, "udp"));
            File.WriteAllText(Path.Combine(_folder, "udp", "udp.xml"),
                "<body><BrivoViaExtension Name=\"FzUDP\" Platform=\"win64\"><ServiceContract Name=\"Udp.fzc\" /></BrivoViaExtension>" +
                "<BrivoViaExtension Name=\"PiUDP\" Platform=\"raspbian\"><ServiceContract Name=\"PiUdp.fzc\" /></BrivoViaExtension></body>");
            File.WriteAllText(Path.Combine(_folder, "udp", "Udp.fzc"),
                "<BrivoViaServiceContract xmlns=\"http://tempuri.org/FZServiceContract\" Name=\"Udp\"><VersionInfo Number=\"2.0\" />" +
                "<Services><Service Name=\"Send\" Type=\"Out\" MapType=\"INT\" /><Service Name=\"Receive\" Type=\"In\" MapType=\"INT\" /></Services>" +
                "<Parameters /></BrivoViaServiceContract>");
            var devicePath = Path.Combine(_folder, "Press.fze");
            File.WriteAllText(devicePath,
                "<BrivoViaDevice Name=\"Press\" Platform=\"win64\"><Apps /><ServiceProviders>" +
                "<ServiceProvider Name=\"Udp1\" Contract=\"Udp\" Extension=\"FzUDP\" VersionNumber=\"2.0\">" +
                "<Services><Service Name=\"Rx\" TypeName=\"Receive\" ProviderName=\"Udp1\" Direction=\"Out\" /></Services>" +
                "</ServiceProvider></ServiceProviders></BrivoViaDevice>");

            var events = new EventAggregator();
            var container = DeviceEditorTests.Compose(events, typeof(DeviceServicesViewModel), typeof(DeviceServiceProviderVm),
                typeof(DeviceServiceVm), typeof(ExtensionsService), typeof(ModelProvider), typeof(DeviceCommandsProxy));
            container.ComposeExportedValue(DeviceEditorTests.Nothing<IComponentResolver>(_folder));
            container.ComposeExportedValue(DeviceEditorTests.Nothing<ISettingsProvider>());
            container.ComposeExportedValue(DeviceEditorTests.Nothing<IProjectManagerService>());
            container.ComposeExportedValue(DeviceEditorTests.Nothing<IDependency>());
            var models = container.GetExportedValue<IModelProvider>();
            var device = models.GetDeviceModel(models.LoadDevice(devicePath));
            var registry = container.GetExportedValue<DeviceServicesViewModel>();
            try
            {
                registry.Load(device);
                registry.ValidateForPlatform(BrivoViaDevicePlatform.win64);
                var contract = Assert.Single(registry.ContractTypes);
                Assert.Equal(("Udp", "FzUDP"), (contract.Name, contract.Extension));

                Assert.Equal("Udp1", Assert.Single(registry.ServiceProviders).Name);
                Assert.Single(registry.AllServices).Name = "Input";
                registry.SaveToModel(device);
                device.SaveToFile(devicePath);
            }
            finally
            {
                registry.DeInitialize();
            }

            var saved = Assert.Single(BrivoViaDevice.LoadFromFile(devicePath).ServiceProviders);
            Assert.Equal(("Udp1", "Udp", "FzUDP", "2.0"), (saved.Name, saved.Contract, saved.Extension, saved.VersionNumber));
            var service = Assert.Single(saved.Services);
            Assert.Equal(("Input", "Receive", "Udp1", "In"), (service.Name, service.TypeName, service.ProviderName, service.Direction));
        }
    }
}
