/*
 * Composes the shell's document manager with MEF over a small project written to a temporary
 * folder, then drives it the way the explorer and the shell do: by publishing Prism events and
 * invoking commands. Each document type gets a test factory whose editors only count the calls
 * they receive, so a test can check which editor was made, saved, renamed or asked to delete. The
 * manager, the update service and the project manager share one event aggregator, one command
 * proxy and one region set. The project on disk has to be written before it is loaded, because the
 * load and the later saves read and rewrite those files.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using System.IO;
using System.Linq;
using BrivoVia.Editors.Infrastructure.ABDefinition;
using BrivoVia.Editors.Infrastructure.Models.DeviceDefinition;
using BrivoVia.EditorsModule.Services;
using BrivoVia.EditorsModule.ViewModels;
using BrivoVia.Infrastructure.BrivoViaCommands;
using BrivoVia.Infrastructure.Common;
using BrivoVia.Infrastructure.Events;
using BrivoVia.Infrastructure.Events.Editors;
using BrivoVia.Infrastructure.Events.ProjectExplorer;
using BrivoVia.Infrastructure.Interfaces;
using BrivoVia.Infrastructure.Services;
using BrivoVia.ProjectExplorer.Models;
using BrivoVia.ProjectExplorer.Services;
using BrivoVia.ProjectExplorer.ViewModels;
using BrivoVia.Tests.Support;
using NorvaRio.Interfaces;
using NorvaRio.Services;
using NorvaRio.ViewModels;
using Prism.Events;
using Prism.Regions;
using Xunit;
using ApplicationBlock = BrivoVia.Editors.Infrastructure.ABDefinition.ApplicationBlock;
using FunctionBlock = BrivoVia.Editors.Infrastructure.ABDefinition.FunctionBlock;
using RunEnvironment = BrivoVia.Editors.Infrastructure.Models.DeviceDefinition.RunEnvironment;
using Setting = BrivoVia.Editors.Infrastructure.ABDefinition.Setting;

namespace BrivoVia.Tests.Documents
{
    /// <summary>
    /// The document manager composed as the shell composes it, with the update service, the
    /// project manager and the model provider, over an open project (Plant: application block
    /// Mixer, run environment Line); the editor factories, of every document type that the
    /// editors module exports, make plain test editors.
    /// </summary>
    public class DocumentManagerTests : IDisposable
    {
        /// <summary>
        /// xUnit builds a new instance of this class for each test, so every test gets its own
        /// folder, and Dispose deletes it with all it holds.
        /// </summary>
        private readonly string _root = Directory.CreateTempSubdirectory("brivovia-documents-").FullName;
        /// <summary>
        /// The tests publish explorer events on this aggregator and also hand it to each test
        /// editor, so the manager, the services and the editors all see the same events.
        /// </summary>
        private readonly EventAggregator _events = new EventAggregator();
        /// <summary>
        /// The tests read CanExecute and call Execute on the same command objects the manager
        /// receives as its ApplicationCommandsProxy.
        /// </summary>
        private readonly TestCommands _commands = new TestCommands();
        private readonly TestRegions _regions = new TestRegions();
        /// <summary>
        /// Keyed by document type, so a test can check that an opened element reached the factory
        /// of the type it expects.
        /// </summary>
        private readonly Dictionary<DocumentType, TestFactory> _factories = new Dictionary<DocumentType, TestFactory>();
        private readonly DocumentManager _manager;

        public DocumentManagerTests()
        {
            // The catalog lists only these parts, so nothing else can satisfy an import; the
            // second argument makes the container thread-safe.
            var container = new CompositionContainer(new TypeCatalog(typeof(DocumentManager), typeof(UpdateDocumentService), typeof(ProjectManagerService),
                typeof(ProjectItemViewModel), typeof(ExportProjectViewModel), typeof(SelectSourceViewModel), typeof(PropertiesViewModel),
                typeof(ModelProvider), typeof(ComponentResolver), typeof(Dependency)), true);
            // The container is exported as a value, so any part that imports the composition
            // container receives this same one.
            container.ComposeExportedValue(container);
            container.ComposeExportedValue<IEventAggregator>(_events);
            container.ComposeExportedValue<ApplicationCommandsProxy>(_commands);
            container.ComposeExportedValue<IRegionManager>(_regions);
            // Exported as null, so a part that imports the message service is still composed and
            // receives null.
            container.ComposeExportedValue<IMessageService>(null);
            container.ComposeExportedValue<IBrivoViaLogger>(new BrivoViaLogger());
            foreach (var type in new[] { DocumentType.Mapping, DocumentType.RunEnvironment, DocumentType.Device, DocumentType.ApplicationBlock,
                DocumentType.ApplicationBlockMonitor, DocumentType.FunctionBlock, DocumentType.ServiceInterface, DocumentType.Text })
            {
                _factories[type] = new TestFactory(type, _events);
                // All eight factories share the one contract name, so an import of that name sees
                // them as one collection.
                container.ComposeExportedValue<IEditorFactory>("EditorFactory", _factories[type]);
            }
            // Resolving the manager composes it and its imports; the project files are written
            // next and only then loaded.
            _manager = container.GetExportedValue<DocumentManager>();
            WriteProject();
            // Plant.fz names Mixer.fza and Line.fze by bare file name, so all three have to sit in
            // the same root folder.
            container.GetExportedValue<IProjectManagerService>().LoadProject(Path.Combine(_root, "Plant.fz"));
        }

        public void Dispose()
        {
            Directory.Delete(_root, true);
        }

        /// <summary>
        /// Mixer holds the function block Valve (Motor.fbt) with its setting Speed; Line, the
        /// active run environment, runs a Mixer block on device Pc whose settings are not yet set.
        /// </summary>
        private void WriteProject()
        {
            var mixer = new ApplicationBlock();
            mixer.FunctionBlocks.Add(new FunctionBlock { Name = "Valve", Path = "Motor.fbt" });
            // The save test expects this setting to show up in Line's block under the name
            // Valve.Speed with the value 5.
            mixer.Settings.Add(new Setting { FunctionBlock = "Valve", InterfaceElement = "Speed", Value = "5", Type = SettingType.Set });
            mixer.SaveToFile(Path.Combine(_root, "Mixer.fza"));
            var app = new App { Name = "Main" };
            // TypeName ties this block to the application block Mixer, and that link is what lets
            // a save carry Mixer's settings into Line.
            app.Blocks.Add(new Block { Name = "Mix", TypeName = "Mixer" });
            var device = new BrivoViaDevice { Name = "Pc" };
            device.Apps.Add(app);
            var line = new RunEnvironment();
            line.BrivoViaDevice.Add(device);
            line.SaveToFile(Path.Combine(_root, "Line.fze"));
            var project = new BrivoViaProject();
            // Fully qualified, because the ApplicationBlock alias at the top of the file points to
            // the definition model, not the explorer model.
            project.ApplicationBlocks.Add(new BrivoVia.ProjectExplorer.Models.ApplicationBlock { ProjectElement = new ProjectElement { Name = "Mixer", Path = "Mixer.fza" } });
            // IsActive is a string here; "True" marks Line as the active run environment.
            project.RunEnvironments.Add(new BrivoVia.ProjectExplorer.Models.RunEnvironment { IsActive = "True", ProjectElement = new ProjectElement { Name = "Line", Path = "Line.fze" } });
            project.SaveToFile(Path.Combine(_root, "Plant.fz"));
        }

        /// <summary>
        /// Opens as the explorer does. Documents stay active until the test deactivates them, as
        /// the shell's docking windows would.
        /// </summary>
        private TestDocument Open(string path, ProjectElementType type)
        {
            // Publishing DocumentOpen is the whole request; the editor is then found by its file
            // name among every factory's created documents.
            _events.GetEvent<DocumentOpen>().Publish(new DocumentInfo { DocumentPath = path, DocumentType = type });
            // FirstOrDefault returns null when nothing was opened, as for a folder, and returns
            // the earlier editor when a path is opened again.
            return _factories.Values.SelectMany(factory => factory.Created).FirstOrDefault(document => document.FileName == path);
        }

        /// <summary>
        /// Each element the explorer opens reaches the editor of its document type, which loads the
        /// file and is shown in the main region and the window menu; opening it again shows the same
        /// editor, and a folder opens nothing.
        /// </summary>
        [Fact]
        public void OpeningAnElementLoadsItInTheEditorOfItsType()
        {
            // Two element types, LuaLibrary and Description, both map to the Text editor, so that
            // factory creates two documents in this test.
            var elements = new Dictionary<ProjectElementType, DocumentType>
            {
                [ProjectElementType.DataMap] = DocumentType.Mapping,
                [ProjectElementType.FunctionBlock] = DocumentType.FunctionBlock,
                [ProjectElementType.ServiceContract] = DocumentType.ServiceInterface,
                [ProjectElementType.ApplicationBlock] = DocumentType.ApplicationBlock,
                [ProjectElementType.Device] = DocumentType.Device,
                [ProjectElementType.RunEnvironment] = DocumentType.RunEnvironment,
                [ProjectElementType.LuaLibrary] = DocumentType.Text,
                [ProjectElementType.Description] = DocumentType.Text,
            };
            foreach (var element in elements)
            {
                // Each element gets its own path built from its enum name, for example
                // "/p/DataMap", so no two opens share a file name.
                var path = "/p/" + element.Key;
                var document = Open(path, element.Key);

                // The document found by file name must be the one the expected factory created
                // last.
                Assert.Same(_factories[element.Value].Created.Last(), document);
                Assert.Same(document, _manager.GetActiveDocument());
                Assert.Equal(element.Value, document.DocumentType);
                Assert.True(document.Initialized);
                Assert.Contains(document, _regions["MainRegion"].Views);
                Assert.Contains(document, _regions["WindowMenuRegion"].Views);
                // Deactivating it, as a docking window losing focus would, lets the next opened
                // document become the active one.
                document.IsActive = false;
            }

            // Reopening a Lua library returns the Text factory's first editor and creates nothing
            // new.
            Assert.Same(_factories[DocumentType.Text].Created[0], Open("/p/LuaLibrary", ProjectElementType.LuaLibrary));
            Open("/p/maps", ProjectElementType.DataMaps);
            // Eight element types give eight documents; neither the reopen nor the folder adds
            // one.
            Assert.Equal(elements.Count, _manager.NumberofDoucmentsOpened);
        }

        /// <summary>
        /// Save, allowed while the active document has changes, saves every changed document and
        /// then lets the update service bring the environments in step: Line's Mixer block takes
        /// Mixer's settings.
        /// </summary>
        [Fact]
        public void SaveWritesEveryChangedDocument()
        {
            var map = Open("/p/a.map", ProjectElementType.DataMap);
            var lua = Open("/p/b.lua", ProjectElementType.LuaLibrary);
            var app = Open("/p/c.fza", ProjectElementType.ApplicationBlock);
            // Map and Lua are deactivated, so the application block is the active document, and it
            // has no changes.
            map.IsActive = lua.IsActive = false;
            map.IsDirty = true;
            lua.IsDirty = true;
            // Save is disabled here even though two other documents have changes, because the
            // active one has none.
            Assert.False(_commands.SaveCommand.CanExecute(null));
            app.IsActive = false;
            lua.IsActive = true;
            // A document with changes shows an asterisk after its file name in its title.
            Assert.Equal("b.lua*", lua.Title);
            Assert.True(_commands.SaveCommand.CanExecute(null));

            _commands.SaveCommand.Execute(null);

            // Map and Lua are saved once each; the application block had no changes and is not
            // saved at all.
            Assert.Equal(new[] { 1, 1, 0 }, new[] { map.Saves, lua.Saves, app.Saves });
            Assert.False(map.IsDirty || lua.IsDirty);
            Assert.Equal("b.lua", lua.Title);
            // Line.fze is read back from disk, so this checks what the update service wrote to the
            // file, not what is held in memory.
            var mix = RunEnvironment.LoadFromFile(Path.Combine(_root, "Line.fze")).BrivoViaDevice.Single().Apps.Single().Blocks.Single();
            // The setting name joins the function block and the interface element: Valve plus
            // Speed gives Valve.Speed, carrying the value 5.
            Assert.Equal(("Valve.Speed", "5"), mix.Setting.Select(setting => (setting.Name, setting.Value)).Single());
            // With nothing left changed, Save is disabled again.
            Assert.False(_commands.SaveCommand.CanExecute(null));
        }

        /// <summary>
        /// A search result double-clicked names its document by the file path: that document is
        /// brought to the front; a path with no open document activates nothing.
        /// </summary>
        [Fact]
        public void TheSearchActivatesADocumentByItsFilePath()
        {
            var first = Open("/p/Helpers.lua", ProjectElementType.LuaLibrary);
            first.IsActive = false;
            var second = Open("/p/Tools.lua", ProjectElementType.LuaLibrary);
            second.IsActive = false;

            // True means an open document matched the path and was activated.
            Assert.True(_manager.ActivateDocument("/p/Tools.lua"));
            Assert.Same(second, _manager.GetActiveDocument());
            Assert.False(_manager.ActivateDocument("/p/Other.lua"));
        }

        /// <summary>
        /// Renaming a function block in the explorer: its open document follows the file, the
        /// update service rewrites the application blocks that use it, and every open document
        /// renames its references.
        /// </summary>
        [Fact]
        public void ARenameReachesTheOpenDocuments()
        {
            var block = Open("/p/Motor.fbt", ProjectElementType.FunctionBlock);
            block.IsActive = false;
            var app = Open("/p/App.fza", ProjectElementType.ApplicationBlock);

            // Both events are published before any assert, so the checks below see their combined
            // effect.
            _events.GetEvent<DocumentRenamed>().Publish(new DocumentInfo { DocumentPath = "/p/Motor.fbt", NewPath = "/p/Pump.fbt", DocumentType = ProjectElementType.FunctionBlock });
            _events.GetEvent<ProjectReName>().Publish(new ProjectElementInfo { OldFilePath = "/p/Motor.fbt", NewFilePath = "/p/Pump.fbt", DocumentType = ProjectElementType.FunctionBlock });

            Assert.Equal("/p/Pump.fbt", block.FileName);
            Assert.Equal("Pump.fbt", block.Title);
            // Mixer.fza stored "Motor.fbt"; after the rename it stores "Pump.fbt", only the file
            // name and not the full event path.
            Assert.Equal("Pump.fbt", ApplicationBlock.LoadFromFile(Path.Combine(_root, "Mixer.fza")).FunctionBlocks.Single().Path);
            foreach (var document in new[] { block, app })
            {
                // Each open document, the renamed one included, receives exactly one rename that
                // carries the full old and new paths.
                var rename = Assert.Single(document.Renames);
                Assert.Equal(RenamedElementType.FunctionBlock, rename.ElementType);
                Assert.Equal(("/p/Motor.fbt", "/p/Pump.fbt"), (rename.OldName, rename.NewName));
            }
            // The rename moved an open document rather than opening a new one, so the count is
            // still two.
            Assert.Equal(2, _manager.NumberofDoucmentsOpened);
        }

        /// <summary>
        /// An instance monitor opens the application block it names, one view per instance; an
        /// environment monitor turns the open environment read-only until monitoring ends.
        /// </summary>
        [Fact]
        public void MonitorsOpenTheFilesTheyName()
        {
            string wentBack = null;
            // The second argument keeps the lambda referenced strongly; Prism would otherwise hold
            // it weakly and it could be collected.
            _events.GetEvent<RunEnvironmentGoBackNavigation>().Subscribe(name => wentBack = name, true);
            var environment = Open("/p/Line.fze", ProjectElementType.RunEnvironment);

            var instance = new MonitorInfo { Type = MonitorDocumentType.ApplicationBlock, DocumentPath = "/p/App.fza", InstancePath = "Dev.Main.Blk" };
            _events.GetEvent<OpenMonitor>().Publish(instance);
            // The same instance is opened twice; the single monitor asserted below shows that the
            // second request creates no new view.
            _events.GetEvent<OpenMonitor>().Publish(instance);
            _events.GetEvent<OpenMonitor>().Publish(new MonitorInfo { Type = MonitorDocumentType.RunEnvironment, DocumentPath = "/p/Line.fze" });

            var monitor = Assert.Single(_factories[DocumentType.ApplicationBlockMonitor].Created);
            // Both the serialization id and the title are taken from the instance path.
            Assert.Equal(("/p/App.fza", "Dev.Main.Blk", "Dev.Main.Blk", EditType.Monitor), (monitor.FileName, monitor.SerializationId, monitor.Title, monitor.EditType));
            // The run environment named on navigation is the file name without folder or
            // extension: "/p/Line.fze" gives "Line".
            Assert.Equal((EditType.Monitor, true, "Line"), (environment.EditType, environment.IsReadOnly, wentBack));

            _events.GetEvent<CloseMonitor>().Publish(new MonitorInfo { Type = MonitorDocumentType.RunEnvironment, DocumentPath = "/p/Line.fze" });

            Assert.Equal((EditType.Editor, false), (environment.EditType, environment.IsReadOnly));
        }

        /// <summary>
        /// Copy and delete act on the active document's selection; undo is offered once the editor
        /// reports an undo step.
        /// </summary>
        [Fact]
        public void EditCommandsActOnTheActiveDocument()
        {
            var other = Open("/p/a.fza", ProjectElementType.ApplicationBlock);
            other.IsActive = false;
            var document = Open("/p/b.fza", ProjectElementType.ApplicationBlock);
            DocumentType copied = DocumentType.Unknown;
            _events.GetEvent<EDocumentCopy>().Subscribe(type => copied = type, true);
            // Without a selection, neither copy nor delete is offered.
            Assert.False(_commands.CopySelection.CanExecute(null) || _commands.DeleteSelection.CanExecute(null));

            document.HasSelection = true;
            Assert.True(_commands.CopySelection.CanExecute(null) && _commands.DeleteSelection.CanExecute(null));
            _commands.CopySelection.Execute(null);
            _commands.DeleteSelection.Execute(null);
            // The copy event carries the active document's type, and only the active document's
            // delete counter goes up.
            Assert.Equal((DocumentType.ApplicationBlock, 1, 0), (copied, document.Deletes, other.Deletes));

            Assert.False(_commands.UndoSelection.CanExecute(null));
            // An undo count of one enables undo; redo stays disabled because this event sets no
            // redo count.
            _events.GetEvent<EDocumentEnableUndoCommand>().Publish(new UndoRedoEventCounter { UndoCounter = 1 });
            Assert.True(_commands.UndoSelection.CanExecute(null));
            Assert.False(_commands.RedoSelection.CanExecute(null));
        }

        /// <summary>
        /// Overrides only what the tests look at, recording each call instead of touching a file.
        /// </summary>
        private sealed class TestDocument : DocumentItemViewModel
        {
            public TestDocument(IEventAggregator eventAggregator) : base(eventAggregator)
            {
            }

            public bool Initialized;
            public int Saves;
            public int Deletes;
            public readonly List<ApplicationElementInfo> Renames = new List<ApplicationElementInfo>();

            public override void Initialize() => Initialized = true;

            public override void OnSave()
            {
                Saves++;
                // The count is taken first, and calling the base keeps the base class's own save
                // handling.
                base.OnSave();
            }

            public override void OnDeleteSelection() => Deletes++;

            /// <summary>
            /// The parameter name is spelled as the overridden method declares it; only the element
            /// info is recorded.
            /// </summary>
            public override void RenameElements(string doucmentFileName, ApplicationElementInfo aeInfo) => Renames.Add(aeInfo);
        }

        /// <summary>
        /// One instance per document type; every editor it makes is kept in Created, in creation
        /// order.
        /// </summary>
        private sealed class TestFactory : IEditorFactory
        {
            private readonly IEventAggregator _events;

            public TestFactory(DocumentType type, IEventAggregator events)
            {
                FactoryType = type;
                _events = events;
            }

            public List<TestDocument> Created { get; } = new List<TestDocument>();

            public DocumentType FactoryType { get; }

            public DocumentItemViewModel CreateDocumentEditor()
            {
                var document = new TestDocument(_events);
                // Initialize runs here, before the manager receives the editor, so every created
                // document already has Initialized set.
                document.Initialize();
                Created.Add(document);
                return document;
            }
        }

        /// <summary>
        /// The shell's regions, without the controls they stand on.
        /// </summary>
        private sealed class TestRegions : IRegionManager, IRegionCollection
        {
            /// <summary>
            /// Only these three regions exist; the indexer throws KeyNotFoundException for any
            /// other name.
            /// </summary>
            private readonly Dictionary<string, IRegion> _regions = new[] { "MainRegion", "WindowMenuRegion", "ViewMenuRegion" }
                .ToDictionary(name => name, name => (IRegion)new Region { Name = name });

            public IRegionCollection Regions => this;

            public IRegion this[string regionName] => _regions[regionName];

            /// <summary>
            /// The accessors do nothing, so adding or removing a region raises no change
            /// notification.
            /// </summary>
            public event NotifyCollectionChangedEventHandler CollectionChanged { add { } remove { } }

            /// <summary>
            /// Dictionary.Add throws when a region with the same name is already present.
            /// </summary>
            public void Add(IRegion region) => _regions.Add(region.Name, region);

            public bool Remove(string regionName) => _regions.Remove(regionName);

            public bool ContainsRegionWithName(string regionName) => _regions.ContainsKey(regionName);

            public IEnumerator<IRegion> GetEnumerator() => _regions.Values.GetEnumerator();

            IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
        }
    }
}
