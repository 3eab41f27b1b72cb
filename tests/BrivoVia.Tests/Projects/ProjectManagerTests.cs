using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using System.IO;
using System.Linq;
using BrivoVia.EditorsModule.Services;
using BrivoVia.EditorsModule.ViewModels;
using BrivoVia.Infrastructure.BrivoViaCommands;
using BrivoVia.Infrastructure.Common;
using BrivoVia.Infrastructure.Events;
using BrivoVia.Infrastructure.Events.ProjectExplorer;
using BrivoVia.Infrastructure.Interfaces;
using BrivoVia.Infrastructure.Services;
using BrivoVia.ProjectExplorer.Models;
using BrivoVia.ProjectExplorer.Services;
using BrivoVia.ProjectExplorer.ViewModels;
using NorvaRio.Interfaces;
using NorvaRio.Services;
using Prism.Events;
using Xunit;
using Environment = BrivoVia.Editors.Infrastructure.Models.DeviceDefinition.RunEnvironment;
using Device = BrivoVia.Editors.Infrastructure.Models.DeviceDefinition.BrivoViaDevice;
using BrivoVia.Tests.Support;

namespace BrivoVia.Tests.Projects
{
    /// <summary>
    /// The project manager and its tree nodes composed as the shell composes them, with the real
    /// component resolver (element templates shipped beside the program), the editors' model
    /// provider and the properties window. The dialogs and message boxes are WPF: the tests start
    /// with the calls made once a dialog has answered. The document manager is a stand-in.
    /// </summary>
    public class ProjectManagerTests : IDisposable
    {
        private readonly string _root = Path.Combine(Path.GetTempPath(), "projects-" + Guid.NewGuid().ToString("N"));
        private readonly EventAggregator _events = new EventAggregator();
        private readonly TestCommands _commands = new TestCommands();
        private readonly Stand _documents;
        private readonly CompositionContainer _container;
        private readonly ProjectManagerService _manager;
        private readonly List<ConfigurationInfo> _configurations = new List<ConfigurationInfo>();

        public ProjectManagerTests()
        {
            var container = _container = new CompositionContainer(new TypeCatalog(typeof(ProjectManagerService), typeof(ProjectItemViewModel),
                typeof(ExportProjectViewModel), typeof(SelectSourceViewModel), typeof(ComponentResolver), typeof(Dependency), typeof(ModelProvider), typeof(PropertiesViewModel)), true);
            container.ComposeExportedValue(container);
            container.ComposeExportedValue<IEventAggregator>(_events);
            container.ComposeExportedValue<ApplicationCommandsProxy>(_commands);
            // DocumentManager's close prompt takes MessageBoxResult from IMessageService.AskForSave.
            container.ComposeExportedValue(Stand.Of<IDocumentManager>(out _documents, (name, args) => true));
            container.ComposeExportedValue<IMessageService>(null);
            container.ComposeExportedValue<IBrivoViaLogger>(new BrivoViaLogger());
            _manager = (ProjectManagerService)container.GetExportedValue<IProjectManagerService>();
            _events.GetEvent<ConfigurationChangedEvent>().Subscribe(_configurations.Add, ThreadOption.PublisherThread, true);
        }

        public void Dispose()
        {
            Directory.Delete(_root, true);
        }

        /// <summary>
        /// A new project from a template folder: the folder is filled from the template, the
        /// template's project file takes the project's name, and the project opens with its tree,
        /// the devices of its run environments and its active run environment announced.
        /// </summary>
        [Fact]
        public void ANewProjectOpensWithTheTemplatesElements()
        {
            string loaded = null;
            _events.GetEvent<ProjectLoaded>().Subscribe(file => loaded = file, ThreadOption.PublisherThread, true);

            string file = NewProject("Plant");

            Assert.Equal(file, loaded);
            Assert.True(File.Exists(Path.Combine(_root, "Plant", "Readme.txt")));
            Assert.False(File.Exists(Path.Combine(_root, "Plant", "Template.fz")));
            Assert.Contains("CloseAllDocuments", _documents.Calls);
            Assert.Equal("Plant", Node().Name);
            Assert.Equal(new[] { "Readme.txt", "Project Library", "System Builder" }, Node().ChildItems.Select(item => item.Name));
            Assert.Equal(new[] { "Tank" }, Node("Project Library", "Data Maps").ChildItems.Select(item => item.Name));
            Assert.Equal(new[] { "Mixer" }, Node("Project Library", "Application Blocks").ChildItems.Select(item => item.Name));
            Assert.Equal(Path.Combine(_root, "Plant", "Function Blocks", "Valve.fbt"), Node("Project Library", "Scripts", "Function Blocks", "Valve").FilePath);
            Assert.Equal(new[] { "Helpers" }, Node("Project Library", "Scripts", "Lua Libraries").ChildItems.Select(item => item.Name));
            Assert.Equal(new[] { ProjectElementIconType.RunEnvironment, ProjectElementIconType.ActiveRunEnvironment },
                Node("System Builder").ChildItems.Select(item => item.IconType));
            Assert.Equal(new[] { "Pi" }, Node("System Builder", "Main").ChildItems.Select(item => item.Name));
            Assert.Equal("Main", _manager.GetActiveConfiguration());
            var active = _configurations.Last();
            Assert.Equal(ConfigurationEventType.ActiveConfiguration, active.EventType);
            Assert.Equal(Path.Combine(_root, "Plant", "System Builder", "Main.fze"), active.Path);
        }

        /// <summary>
        /// New elements (a data map, a run environment) come from the shipped templates, a name the
        /// project already holds gets a number, and renames (from the tree, and from an editor for a Lua library under Scripts
        /// and a run environment) move the files; each change, and a comment given to an element that had none, is saved
        /// in the project file.
        /// </summary>
        [Fact]
        public void AddedAndRenamedElementsAreSavedInTheProjectFile()
        {
            string file = NewProject("Plant");
            var maps = Node("Project Library", "Data Maps");

            ((ProjectItemViewModel)maps).NewElement.Execute(null);
            ((ProjectItemViewModel)maps).NewElement.Execute(null);
            ((ProjectItemViewModel)Node("System Builder")).NewElement.Execute(null);
            Node("Project Library", "Scripts", "Function Blocks", "Valve").Name = "Pump";
            Node("Project Library", "Data Maps", "Tank").Tooltip = "Tank levels";
            string luaPath = Node("Project Library", "Scripts", "Lua Libraries", "Helpers").FilePath;
            string newLuaPath = null;
            Assert.True(_manager.RenameProjectElement(ProjectElementType.LuaLibrary, luaPath, "Tools", ref newLuaPath));
            string testPath = Node("System Builder", "Test").FilePath;
            string newTestPath = null;
            Assert.True(_manager.RenameProjectElement(ProjectElementType.RunEnvironment, testPath, "Trial", ref newTestPath));

            var saved = BrivoViaProject.LoadFromFile(file);
            Assert.Equal(new[] { "Tank", "DataMap", "DataMap_1" }, saved.DataMaps.Select(map => map.ProjectElement.Name));
            Assert.Equal(Path.Combine("Data Maps", "DataMap_1.map"), saved.DataMaps.Last().ProjectElement.Path);
            Assert.Equal("Tank levels", saved.DataMaps.First().ProjectElement.Comment);
            Assert.True(File.Exists(Path.Combine(_root, "Plant", "Data Maps", "DataMap_1.map")));
            Assert.Equal(Path.Combine("System Builder", "RunEnvironment.fze"), saved.RunEnvironments.Last().ProjectElement.Path);
            Assert.Equal(Path.Combine("Function Blocks", "Pump.fbt"), saved.FunctionBlocks.Single().ProjectElement.Path);
            Assert.True(File.Exists(Path.Combine(_root, "Plant", "Function Blocks", "Pump.fbt")));
            Assert.Equal("Tools", saved.LuaLibraries.Single().ProjectElement.Name);
            Assert.Equal(Path.Combine(_root, "Plant", "Lua Libraries", "Tools.lua"), newLuaPath);
            Assert.Equal(newLuaPath, Node("Project Library", "Scripts", "Lua Libraries", "Tools").FilePath);
            Assert.Contains(Path.Combine("System Builder", "Trial.fze"), saved.RunEnvironments.Select(env => env.ProjectElement.Path));
        }

        /// <summary>
        /// In a project folder whose name holds braces, a name the project holds still gets a number.
        /// </summary>
        [Fact]
        public void ATakenNameIsNumberedInAFolderWithBraces()
        {
            NewProject("Plant {1}");
            var maps = (ProjectItemViewModel)Node("Project Library", "Data Maps");

            maps.NewElement.Execute(null);
            maps.NewElement.Execute(null);

            Assert.True(File.Exists(Path.Combine(_root, "Plant {1}", "Data Maps", "DataMap_1.map")));
        }

        /// <summary>
        /// Renaming the project renames its file and folder; the elements, those under Scripts and
        /// the devices included, follow the folder.
        /// </summary>
        [Fact]
        public void RenamingTheProjectMovesItsFolder()
        {
            NewProject("Plant");

            Node().Name = "Works";

            string folder = Path.Combine(_root, "Works");
            Assert.True(File.Exists(Path.Combine(folder, "Works.fz")));
            Assert.False(Directory.Exists(Path.Combine(_root, "Plant")));
            Assert.Equal("Works", _manager.GetProjectName());
            Assert.Equal(Path.Combine(folder, "Function Blocks", "Valve.fbt"), Node("Project Library", "Scripts", "Function Blocks", "Valve").FilePath);
            Assert.Equal(Path.Combine(folder, "System Builder", "Main.fze"), Node("System Builder", "Main", "Pi").FilePath);
        }

        /// <summary>
        /// Closing saves the project (with the run environment made active meanwhile) and announces
        /// it by name; documents that refuse to close keep the project open, and so does a project
        /// opened meanwhile. A new application block asked for once it is closed changes nothing.
        /// </summary>
        [Fact]
        public void ClosingSavesTheProjectUnlessItsDocumentsStayOpen()
        {
            string file = NewProject("Plant");
            string other = NewProject("Other");
            string closed = null;
            _events.GetEvent<ProjectClosedEvent>().Subscribe(name => closed = name, ThreadOption.PublisherThread, true);
            _commands.OpenCommand.Execute(file);
            ((ProjectItemViewModel)Node("System Builder", "Test")).SetConfig.Execute(null);

            _documents.Answer = (name, args) => false;
            _commands.OpenCommand.Execute(other);
            _commands.ProjectClose.Execute(null);
            Assert.Equal("Plant", _manager.GetProjectName());
            Assert.True(_manager.IsProjectOpen);

            _documents.Answer = (name, args) => true;
            _commands.ProjectClose.Execute(null);

            Assert.Equal("Plant", closed);
            Assert.False(_manager.IsProjectOpen);
            Assert.Empty(_manager.RootItems);
            Assert.False(_commands.ProjectClose.CanExecute(null));
            _commands.NewCommand.Execute(ProjectElementType.ApplicationBlock);
            Assert.Equal(new[] { "True", "False" }, BrivoViaProject.LoadFromFile(file).RunEnvironments.Select(env => env.IsActive));
            Assert.Equal(new[] { "Mixer" }, BrivoViaProject.LoadFromFile(file).ApplicationBlocks.Select(app => app.ProjectElement.Name));
        }

        /// <summary>
        /// A template export copies the project's files under the template's name and opens the
        /// copy, which then serves as a template for a new project.
        /// </summary>
        [Fact]
        public void AnExportedTemplateMakesNewProjects()
        {
            NewProject("Plant");
            var export = _container.GetExportedValue<ExportProjectViewModel>();
            export.TemplateName = "Tank Line";
            export.ExportPath = Path.Combine(_root, "Exports");
            export.SelectedExportType = ExportType.Template;

            _manager.ExportCurrentProject();

            string exported = Path.Combine(_root, "Exports", "Tank Line");
            Assert.Equal(Path.Combine(exported, "Tank Line.fz"), Node().FilePath);
            foreach (var element in new[] { "Data Maps/Tank.map", "Application Blocks/Mixer.fza", "Function Blocks/Valve.fbt",
                "Lua Libraries/Helpers.lua", "System Builder/Main.fze", "Readme.txt" })
                Assert.True(File.Exists(Path.Combine(exported, element)), element);

            _manager.NewProject(exported, Path.Combine(Directory.CreateDirectory(Path.Combine(_root, "Line 2")).FullName, "Line 2.fz"));

            Assert.Equal("Line 2", Node().Name);
            Assert.Equal(new[] { "Valve" }, Node("Project Library", "Scripts", "Function Blocks").ChildItems.Select(item => item.Name));
        }

        /// <summary>
        /// Build, the editors and the model providers turn a block's type name into the open
        /// project's file that defines it, ignoring case; a name the project lacks gives an empty
        /// path. Event map types are the project's maps plus the standard library's.
        /// </summary>
        [Fact]
        public void TypeNamesResolveToTheOpenProjectsFiles()
        {
            NewProject("Plant");
            var resolver = _container.GetExportedValue<IComponentResolver>();
            if (Directory.Exists(resolver.StandardDataMapFolder))
                Directory.Delete(resolver.StandardDataMapFolder, true);
            Directory.CreateDirectory(resolver.StandardDataMapFolder);
            File.WriteAllText(Path.Combine(resolver.StandardDataMapFolder, "INT.map"), "");
            File.WriteAllText(Path.Combine(resolver.StandardDataMapFolder, "tank.map"), "");

            Assert.Equal(Path.Combine(_root, "Plant", "Application Blocks", "Mixer.fza"), resolver.GetFileForType("mixer", ProjectElementType.ApplicationBlock));
            Assert.Equal(string.Empty, resolver.GetFileForType("Valve", ProjectElementType.ApplicationBlock));
            Assert.Equal(new[] { "Tank", "INT" }, resolver.GetTypesForAllDataMaps());
        }

        /// <summary>
        /// A project file that cannot be read does not open.
        /// </summary>
        [Fact]
        public void AnUnreadableProjectFileDoesNotOpen()
        {
            string file = Path.Combine(Directory.CreateDirectory(_root).FullName, "Broken.fz");
            File.WriteAllText(file, "<BrivoViaProject");

            Assert.False(_manager.LoadProject(file));
            Assert.False(_manager.IsProjectOpen);
        }

        /// <summary>
        /// Creates the project from a template folder as the new-project dialog answers: a name and
        /// an empty folder of that name.
        /// </summary>
        private string NewProject(string name)
        {
            string template = Path.Combine(_root, "Template");
            if (!Directory.Exists(template))
                WriteTemplate(template);
            string file = Path.Combine(Directory.CreateDirectory(Path.Combine(_root, name)).FullName, name + ".fz");
            _manager.NewProject(template, file);
            return file;
        }

        /// <summary>
        /// A template with an element of each kind and two run environments, Test and Main, the
        /// second (with a device) active.
        /// </summary>
        private static void WriteTemplate(string folder)
        {
            var project = new BrivoViaProject { Comment = "Tank plant" };
            project.DataMaps.Add(new DataMap { ProjectElement = Element(folder, "Data Maps", "Tank.map") });
            project.ApplicationBlocks.Add(new ApplicationBlock { ProjectElement = Element(folder, "Application Blocks", "Mixer.fza") });
            project.FunctionBlocks.Add(new FunctionBlock { ProjectElement = Element(folder, "Function Blocks", "Valve.fbt") });
            project.LuaLibraries.Add(new LuaLibrary { ProjectElement = Element(folder, "Lua Libraries", "Helpers.lua") });
            foreach (var name in new[] { "Test", "Main" })
            {
                project.RunEnvironments.Add(new RunEnvironment { IsActive = (name == "Main").ToString(), ProjectElement = Element(folder, "System Builder", name + ".fze") });
                var environment = new Environment { Name = name };
                if (name == "Main")
                    environment.BrivoViaDevice.Add(new Device { Name = "Pi", Type = "raspbian" });
                environment.SaveToFile(Path.Combine(folder, "System Builder", name + ".fze"));
            }
            project.SaveToFile(Path.Combine(folder, "Template.fz"));
            File.WriteAllText(Path.Combine(folder, "Readme.txt"), "Notes");
        }

        private static ProjectElement Element(string folder, string kind, string file)
        {
            Directory.CreateDirectory(Path.Combine(folder, kind));
            File.WriteAllText(Path.Combine(folder, kind, file), "<Element />");
            return new ProjectElement { Name = Path.GetFileNameWithoutExtension(file), Path = Path.Combine(kind, file) };
        }

        /// <summary>
        /// The tree node reached from the root by the names given.
        /// </summary>
        private IProjectItemViewModel Node(params string[] names)
        {
            var node = _manager.RootItems.Single();
            foreach (var name in names)
                node = node.ChildItems.Single(item => item.Name == name);
            return node;
        }
    }
}
