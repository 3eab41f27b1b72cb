using System;
using System.IO;
using System.Linq;
using BrivoVia.Editors.Infrastructure.ABDefinition;
using BrivoVia.Infrastructure.Common;
using BrivoVia.Infrastructure.Events.Editors;
using BrivoVia.Infrastructure.Interfaces;
using Prism.Events;
using Xunit;
using Device = BrivoVia.Editors.Infrastructure.Models.DeviceDefinition;
using Project = BrivoVia.ProjectExplorer.Models;

namespace BrivoVia.Tests.Editors
{
    /// <summary>
    /// A deletion in an editor or in the explorer reaches the files of the project that no editor
    /// holds open, through the update service, by the editor it comes from.
    /// </summary>
    public class DeletionUpdateTests : IDisposable
    {
        private readonly string _folder = Path.Combine(Path.GetTempPath(), "edB-project-" + Guid.NewGuid());
        private readonly IUpdateDocumentService _updates;

        /// <summary>
        /// Project Plant: application block Mixer holds IO block Tank_1 (map Tank) wired from its
        /// tags Speed and Level to function block Valve_1; the active run environment Main has an
        /// app with a Mixer block wired at Tank_1.
        /// </summary>
        public DeletionUpdateTests()
        {
            Directory.CreateDirectory(_folder);
            var mixer = new ApplicationBlock();
            mixer.IOBlocks.Add(new IOBlock { Name = "Tank_1", Path = "Tank.map" });
            mixer.FunctionBlocks.Add(new FunctionBlock { Name = "Valve_1", Path = "Valve.fbt" });
            foreach (var tag in new[] { "Speed", "Level" })
                mixer.Connectors.Add(new Connector { Terminal = new Terminal { FunctionBlock = "Tank_1", InterfaceElement = tag },
                    Terminal1 = new Terminal { FunctionBlock = "Valve_1", InterfaceElement = "In" } });
            mixer.SaveToFile(Path.Combine(_folder, "Mixer.fza"));
            var app = new Device.App { Name = "Main" };
            app.Blocks.Add(new Device.Block { Name = "Mixer_1", TypeName = "Mixer" });
            app.DeviceConnectors.Add(new Device.DeviceConnector { Terminal = new Device.Terminal { AppBlock = "Mixer_1", Element = "Tank_1" },
                Terminal1 = new Device.Terminal { AppBlock = "Mixer_1", Element = "Tank_1" } });
            var environment = new Device.RunEnvironment { Name = "Main" };
            environment.BrivoViaDevice.Add(new Device.BrivoViaDevice { Name = "Pi", Apps = { app } });
            environment.SaveToFile(Path.Combine(_folder, "Main.fze"));
            var project = new Project.BrivoViaProject();
            project.ApplicationBlocks.Add(new Project.ApplicationBlock { ProjectElement = new Project.ProjectElement { Name = "Mixer", Path = "Mixer.fza" } });
            project.RunEnvironments.Add(new Project.RunEnvironment { IsActive = "True", ProjectElement = new Project.ProjectElement { Name = "Main", Path = "Main.fze" } });
            project.SaveToFile(Path.Combine(_folder, "Plant.fz"));

            var container = DeviceEditorTests.ComposeWithProject(new EventAggregator());
            Assert.True(container.GetExportedValue<IProjectManagerService>().LoadProject(Path.Combine(_folder, "Plant.fz")));
            _updates = container.GetExportedValue<IUpdateDocumentService>();
        }

        public void Dispose() => Directory.Delete(_folder, true);

        private void Deleted(ModifiedEditorType editor, ModifiedElementType element, string parent, string name = null) =>
            _updates.UpdateAfterDeleteEvent(new ModifiedElementInfo { EventType = ModifiedEventType.Delete, EditorType = editor,
                ElementType = element, parentElementName = parent, OldName = name });

        /// <summary>
        /// A tag deleted in the mapping editor takes its connectors out of the application blocks;
        /// an IO block deleted in the application editor takes the connectors at it out of the run
        /// environments; a function block file deleted in the explorer takes its instances and
        /// their connectors out of the application blocks, and an application block file its
        /// blocks out of the run environments.
        /// </summary>
        [Fact]
        public void DeletionsReachTheFilesThatNoEditorHolds()
        {
            Deleted(ModifiedEditorType.Mapping, ModifiedElementType.Tag, "Tank", "Speed");
            var mixer = ApplicationBlock.LoadFromFile(Path.Combine(_folder, "Mixer.fza"));
            Assert.Equal("Level", Assert.Single(mixer.Connectors).Terminal.InterfaceElement);

            Deleted(ModifiedEditorType.ApplicationBlock, ModifiedElementType.DataMap, "Mixer", "Tank_1");
            var app = Device.RunEnvironment.LoadFromFile(Path.Combine(_folder, "Main.fze")).BrivoViaDevice.Single().Apps.Single();
            Assert.Empty(app.DeviceConnectors);

            Deleted(ModifiedEditorType.ProjectItems, ModifiedElementType.FunctionBlock, Path.Combine(_folder, "Valve.fbt"));
            mixer = ApplicationBlock.LoadFromFile(Path.Combine(_folder, "Mixer.fza"));
            Assert.Equal((0, 0), (mixer.FunctionBlocks.Count, mixer.Connectors.Count));

            Deleted(ModifiedEditorType.ProjectItems, ModifiedElementType.ApplicationBlock, Path.Combine(_folder, "Mixer.fza"));
            app = Device.RunEnvironment.LoadFromFile(Path.Combine(_folder, "Main.fze")).BrivoViaDevice.Single().Apps.Single();
            Assert.Empty(app.Blocks);
        }
    }
}
