using System;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using System.IO;
using System.Linq;
using BrivoVia.Editors.Infrastructure.Interfaces;
using BrivoVia.Editors.Infrastructure.Models.DeviceDefinition;
using BrivoVia.EditorsModule.Services;
using BrivoVia.EditorsModule.ViewModels;
using BrivoVia.Infrastructure.BrivoViaCommands;
using BrivoVia.Infrastructure.Events.ProjectExplorer;
using BrivoVia.Infrastructure.Interfaces;
using BrivoVia.Infrastructure.Services;
using BrivoVia.ProjectExplorer.Services;
using BrivoVia.ProjectExplorer.ViewModels;
using NorvaRio.Services;
using Prism.Events;
using Prism.Regions;
using Xunit;

namespace BrivoVia.Tests.Editors
{
    /// <summary>
    /// The device and run-environment editors read and write their files through the model
    /// provider: the editor keeps the id it loaded the file under and saves the model found by it.
    /// </summary>
    public class DeviceEditorTests : IDisposable
    {
        private readonly string _folder = Path.Combine(Path.GetTempPath(), "edB-devices-" + Guid.NewGuid());
        private readonly EventAggregator _events = new EventAggregator();
        private readonly IModelProvider _models;

        public DeviceEditorTests()
        {
            Directory.CreateDirectory(_folder);
            _models = Compose(_events, typeof(ModelProvider)).GetExportedValue<IModelProvider>();
        }

        public void Dispose() => Directory.Delete(_folder, true);

        /// <summary>
        /// The parts named, composed as the program composes them, with the program's logger and
        /// property grid.
        /// </summary>
        internal static CompositionContainer Compose(IEventAggregator events, params Type[] parts)
        {
            var container = new CompositionContainer(new TypeCatalog(parts.Append(typeof(PropertiesViewModel))), true);
            container.ComposeExportedValue(events);
            container.ComposeExportedValue<IBrivoViaLogger>(new BrivoViaLogger());
            return container;
        }

        /// <summary>
        /// The parts named with the program's resolver, settings, model provider, project manager
        /// and document services, as the shell composes them. The region manager and the message
        /// service name WPF types (DependencyObject, MessageBoxResult) and stay null.
        /// </summary>
        internal static CompositionContainer ComposeWithProject(IEventAggregator events, params Type[] parts)
        {
            var container = Compose(events, parts.Concat(new[] { typeof(ComponentResolver), typeof(SettingsProvider), typeof(Dependency),
                typeof(ModelProvider), typeof(ProjectManagerService), typeof(ProjectItemViewModel), typeof(ExportProjectViewModel),
                typeof(SelectSourceViewModel), typeof(DocumentManager), typeof(UpdateDocumentService), typeof(ApplicationCommandsProxy) }).ToArray());
            container.ComposeExportedValue(container);
            container.ComposeExportedValue<IRegionManager>(null);
            container.ComposeExportedValue<IMessageService>(null);
            return container;
        }

        private string Write(string name, string xml)
        {
            var path = Path.Combine(_folder, name);
            File.WriteAllText(path, xml);
            return path;
        }

        /// <summary>
        /// A device file is loaded once under one id, edited in its model and saved to the same
        /// file; a renamed file keeps its model under the new path and name.
        /// </summary>
        [Fact]
        public void DeviceEditsReachTheFileTheDeviceWasLoadedFrom()
        {
            var path = Write("Press.fze", "<BrivoViaDevice Name=\"Old\" IP=\"10.0.0.1\" Platform=\"win64\"><Apps /></BrivoViaDevice>");

            var id = _models.LoadDevice(path);
            Assert.Equal(id, _models.LoadDevice(path));
            var device = _models.GetDeviceModel(id);
            Assert.Equal("Press", device.Name);
            device.IP = "127.0.0.1";
            device.Apps.Add(new App { Name = "Main", Target = "BrivoVia" });
            // The device editor, DeviceEditorExViewModel, holds a WPF Visibility: its OnSave is followed here.
            device.SaveToFile(path);

            var saved = BrivoViaDevice.LoadFromFile(path);
            Assert.Equal(("127.0.0.1", "win64", "Main"), (saved.IP, saved.Platform, saved.Apps.Single().Name));

            var renamed = Path.Combine(_folder, "Drill.fze");
            _events.GetEvent<DocumentRenamed>().Publish(new DocumentInfo { DocumentPath = path, NewPath = renamed });
            Assert.Equal((id, "Drill"), (_models.LoadDevice(renamed), device.Name));
            Assert.Null(_models.GetDeviceModel(Guid.NewGuid()));
        }

        /// <summary>
        /// A run environment loads only once the explorer has announced the active configuration;
        /// other configuration events leave it unloaded. Its devices are saved back to its file.
        /// </summary>
        [Fact]
        public void RunEnvironmentLoadsOnceTheActiveConfigurationIsAnnounced()
        {
            var path = Write("Line.fze", "<RunEnvironment Name=\"Line\"><BrivoViaDevice Name=\"Press\" IP=\"127.0.0.1\" /></RunEnvironment>");
            Assert.Equal(Guid.Empty, _models.LoadEnvironment(path));

            var configuration = _events.GetEvent<ConfigurationChangedEvent>();
            configuration.Publish(new ConfigurationInfo { EventType = ConfigurationEventType.ProjectFileChanged, Path = path });
            Assert.Null(_models.GetActiveRunEnvironment());
            configuration.Publish(new ConfigurationInfo { EventType = ConfigurationEventType.ActiveConfiguration, Path = path });

            var environment = _models.GetActiveRunEnvironment();
            Assert.Same(environment, _models.GetEnvironmentModel(_models.LoadEnvironment(path)));
            environment.BrivoViaDevice.Single().Position = "40,60";
            environment.BrivoViaDevice.Add(new BrivoViaDevice { Name = "Drill" });
            // RunEnvironmentEditorViewModel holds a WPF Visibility: the editor's OnSave is followed here.
            environment.SaveToFile(path);

            var saved = RunEnvironment.LoadFromFile(path);
            Assert.Equal(new[] { ("Press", "40,60"), ("Drill", null) }, saved.BrivoViaDevice.Select(d => (d.Name, d.Position)));
        }
    }
}
