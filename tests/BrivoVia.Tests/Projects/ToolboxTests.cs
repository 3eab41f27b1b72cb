using System;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using System.IO;
using System.Linq;
using BrivoVia.EditorsModule.Services;
using BrivoVia.EditorsModule.ViewModels;
using BrivoVia.Infrastructure.BrivoViaCommands;
using BrivoVia.Infrastructure.Common;
using BrivoVia.Infrastructure.Events;
using BrivoVia.Infrastructure.Events.Toolbox;
using BrivoVia.Infrastructure.Interfaces;
using BrivoVia.Infrastructure.Services;
using BrivoVia.ProjectExplorer.Services;
using BrivoVia.ProjectExplorer.ViewModels;
using BrivoVia.Tests.Support;
using NorvaRio.Services;
using Prism.Events;
using Prism.Regions;
using Xunit;

namespace BrivoVia.Tests.Projects
{
    /// <summary>
    /// The toolbox composed as the shell composes it: the BrivoVia runtime's standard library
    /// beside the program, the extensions in the folder of the MelrevioPath setting.
    /// </summary>
    [Collection("Settings")]
    public class ToolboxTests : IDisposable
    {
        private readonly string _root = Path.Combine(Path.GetTempPath(), "toolbox-" + Guid.NewGuid().ToString("N"));
        private string _motor;

        public void Dispose()
        {
            Settings.Remove("MelrevioPath");
            File.Delete(_motor);
            File.Delete(Path.ChangeExtension(_motor, "html"));
            Directory.Delete(_root, true);
        }

        /// <summary>
        /// The library's function blocks and the extensions' contracts are read from their folders
        /// when opened, and dragged as the editors expect; a selected one shows its description. An
        /// options change reads the extensions from the setting again.
        /// </summary>
        [Fact]
        public void TheToolboxOffersTheLibraryAndTheExtensions()
        {
            var events = new EventAggregator();
            var toolbox = Compose(events);

            var runtime = toolbox.ToolBoxes.Single(entry => entry.Name == "Runtimes").SubFoldersAndFiles.Single();
            var library = Open(runtime, "Standard Library");
            var motor = Open(library, "Function Blocks").SubFoldersAndFiles.Single(entry => entry.Name == "Motor");
            motor.IsSelected = true;

            Assert.Equal(ApplicationToolType.FunctionBlock, motor.ToolType);
            Assert.Equal(Path.ChangeExtension(_motor, "html"), toolbox.DescriptionFile);
            Assert.Equal("Function Block : Motor", toolbox.DescriptionTitle);

            var extensions = Open(runtime, "Extensions");
            var contract = Open(extensions, "Modbus").SubFoldersAndFiles.Single();
            contract.IsSelected = true;

            Assert.Equal(ApplicationToolType.ServiceProvider, contract.ToolType);
            Assert.Equal("Service Interface : Modbus", toolbox.DescriptionTitle);
            Assert.Equal(toolbox.DescriptionFile, Path.ChangeExtension(contract.Path, "html"));

            Settings.Set("MelrevioPath", Extension("Profinet"));
            events.GetEvent<OptionsChangedEvent>().Publish();

            Assert.Equal(new[] { "Profinet" }, extensions.SubFoldersAndFiles.Select(entry => entry.Name));
        }

        /// <summary>
        /// The application-block editor's notice shows the standard library's function blocks and
        /// hides the extensions; the device editor's shows the extensions and hides the library.
        /// </summary>
        [Fact]
        public void TheActiveEditorsNoticeShowsThePartsItTakes()
        {
            var events = new EventAggregator();
            var toolbox = Compose(events);
            var runtime = toolbox.ToolBoxes.Single(entry => entry.Name == "Runtimes").SubFoldersAndFiles.Single();
            var library = runtime.SubFoldersAndFiles.Single(entry => entry.Name == "Standard Library");
            var extensions = runtime.SubFoldersAndFiles.Single(entry => entry.Name == "Extensions");
            var notice = events.GetEvent<ToolBoxSelectionOnActiveEditor>();

            notice.Publish(new EditorInfo { IsActive = true, EditorName = ActiveEditorType.AppBlockEditor });
            Assert.Equal((true, false), (library.IsVisible, extensions.IsVisible));
            Assert.True(library.SubFoldersAndFiles.Single(entry => entry.Name == "Function Blocks").IsVisible);

            notice.Publish(new EditorInfo { IsActive = true, EditorName = ActiveEditorType.Device });
            Assert.Equal((false, true), (library.IsVisible, extensions.IsVisible));
        }

        /// <summary>
        /// The toolbox composed with the program's own services over a standard library holding
        /// Motor and an extensions folder holding Modbus. The region manager and the message service
        /// name WPF types (DependencyObject, MessageBoxResult) and stay null.
        /// </summary>
        private ToolBoxViewModel Compose(IEventAggregator events)
        {
            var container = new CompositionContainer(new TypeCatalog(typeof(ToolBoxViewModel), typeof(ToolboxManagerService),
                typeof(ComponentResolver), typeof(Dependency), typeof(SettingsProvider), typeof(ExtensionsService), typeof(ModelProvider),
                typeof(DocumentManager), typeof(UpdateDocumentService), typeof(ProjectManagerService), typeof(ProjectItemViewModel),
                typeof(ExportProjectViewModel), typeof(SelectSourceViewModel), typeof(PropertiesViewModel), typeof(ApplicationCommandsProxy)), true);
            container.ComposeExportedValue(container);
            container.ComposeExportedValue(events);
            container.ComposeExportedValue<IBrivoViaLogger>(new BrivoViaLogger());
            container.ComposeExportedValue<IRegionManager>(null);
            container.ComposeExportedValue<IMessageService>(null);
            var resolver = container.GetExportedValue<IComponentResolver>();
            _motor = Path.Combine(Directory.CreateDirectory(resolver.FzFbFolder).FullName, "Motor.fbt");
            File.WriteAllText(_motor, "<FBType />");
            File.WriteAllText(Path.ChangeExtension(_motor, "html"), "<html />");
            Settings.Set("MelrevioPath", Extension("Modbus"));
            return container.GetExportedValue<ToolBoxViewModel>();
        }

        private static ToolBoxEntryViewModel Open(ToolBoxEntryViewModel folder, string name)
        {
            var entry = folder.SubFoldersAndFiles.Single(item => item.Name == name);
            entry.IsExpanded = true;
            return entry;
        }

        /// <summary>
        /// An extensions folder holding one extension with its contract and description.
        /// </summary>
        private string Extension(string name)
        {
            string folder = Path.Combine(_root, name);
            Directory.CreateDirectory(Path.Combine(folder, name));
            File.WriteAllText(Path.Combine(folder, name, name + ".fzc"), "<BrivoViaServiceContract />");
            File.WriteAllText(Path.Combine(folder, name, name + ".html"), "<html />");
            return folder;
        }
    }
}
