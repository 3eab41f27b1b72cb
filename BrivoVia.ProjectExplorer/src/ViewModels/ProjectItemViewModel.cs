/*
 * Backs one node of the project explorer tree: its name, file path, comment, icon, expansion,
 * selection and rename state, plus the commands shown for it. Edits to the name or comment go
 * through the imported project manager service and then publish ProjectModified. Opening,
 * selecting and setting configuration publish events through the event aggregator or attach the
 * node to the property grid. Nodes are made through the MEF export factory and must have
 * Initialize called before use, because Initialize creates ChildItems and every command. A lazily
 * loaded node holds one Empty placeholder child until first expanded, when OnProvideContent fills
 * the real children.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel.Composition;
using System.IO;
using System.Windows;
using System.Windows.Input;
using BrivoVia.Editors.Infrastructure.Interfaces;
using BrivoVia.Infrastructure.Common;
using BrivoVia.Infrastructure.Events;
using BrivoVia.Infrastructure.Events.ProjectExplorer;
using BrivoVia.Infrastructure.Interfaces;
using Newtonsoft.Json;
using Prism.Commands;
using Prism.Events;
using Prism.Mvvm;

namespace BrivoVia.ProjectExplorer.ViewModels
{
    /// <summary>
    /// NonShared means each CreateExport call yields a fresh instance, so every tree node,
    /// including the Empty placeholder, is a separate view model.
    /// </summary>
    [Export(typeof(IProjectItemViewModel))]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public class ProjectItemViewModel : BindableBase, IProjectItemViewModel, IToolInfo
    {
        private string _name;
        private string _filePath;
        private string _tooltip;
        /// <summary>
        /// Records whether Tooltip has been assigned once, so that the first assignment is treated
        /// as loading the comment rather than as an edit.
        /// </summary>
        private bool _tooltipSet;
        private bool _isExpanded;
        private bool _isSelected;
        private bool _inEditMode;
        private bool _warningIcon;
        private ProjectElementType _elementType;
        private ProjectElementIconType _iconType;

        // Bootstrap loading of children since ObservableCollection is used (if there is at least one element observable, binding is made using "XXType.Static)
        private bool _lazyLoaded;
        /// <summary>
        /// True once real children are in place: set at once for eager nodes, and set by
        /// LoadContent for lazy ones.
        /// </summary>
        private bool _loaded;

        public IProjectItemViewModel Parent { get; set; }
        public ObservableCollection<IProjectItemViewModel> ChildItems { get; set; }

        /// <summary>
        /// The first non-empty value is stored silently without notification; later changes are
        /// renamed through the project manager first and only stored if that succeeds.
        /// </summary>
        public string Name
        {
            get { return _name;}
            set
            {
                // While _name is null or empty, the value is taken as the initial name, with no
                // rename call and no ProjectModified event.
                if (String.IsNullOrEmpty(_name))
                {
                    _name = value;
                    return;
                }

                if (_name == value)
                    return;

                string error = string.Empty;
                // If the rename fails, _name keeps its old value and no change notification is
                // raised; the error text filled in by the service is not used here.
                if (ProjectManagerService.RenameElement(Parent, ElementType, FilePath, value, ref error))
                {
                    SetProperty(ref _name, value);
                    ProjectChanged();
                }
            }
        }

        public string FilePath
        {
            get => _filePath;
            set
            {
                // Setting the path also refreshes the warning flag and the icon. A path with no
                // file on disk, including null, sets WarningIcon to true because File.Exists
                // returns false.
                SetProperty(ref _filePath, value);
                WarningIcon = !File.Exists(value);
                UpdateIconType();
            }
        }

        public string Tooltip
        {
            get => _tooltip;
            // The first value, even an empty one, only initialises the comment. Later values are
            // stored first, then written through the project manager, and then the project is
            // marked modified.
            set
            {
                if (!_tooltipSet)
                {
                    _tooltipSet = true;
                    _tooltip = value;
                    return;
                }

                if (_tooltip == value)
                    return;
                SetProperty(ref _tooltip, value);

                ProjectManagerService.UpdateComment(Parent, ElementType, FilePath, value);
                ProjectChanged();
            }
        }

        public bool IsExpanded
        {
            get => _isExpanded;
            set
            {
                // Children are loaded before the expansion is stored, so the real items replace
                // the placeholder before the tree shows them.
                LoadContent();
                SetProperty(ref _isExpanded, value);
            }
        }

        public bool IsSelected
        {
            get { return _isSelected; }
            set
            {
                // NewItemSelected only acts when the new value is true, so deselection changes
                // nothing outside this node.
                SetProperty(ref _isSelected, value);
                NewItemSelected();
            }
        }

        public bool InEditMode
        {
            get { return _inEditMode; }
            set
            {
                // Entering or leaving edit mode re-runs the selection logic, which again attaches
                // or clears the property grid if the node is selected.
                SetProperty(ref _inEditMode, value);
                NewItemSelected();
            }
        }

        public bool WarningIcon
        {
            get => _warningIcon;
            set => SetProperty(ref _warningIcon, value);
        }

        public ProjectElementType ElementType
        {
            get => _elementType;
            set
            {
                SetProperty(ref _elementType, value);
                UpdateIconType();
            }
        }

        public ProjectElementIconType IconType
        {
            get => _iconType;
            set => SetProperty(ref _iconType, value);
        }

        public ICommand SetConfig { get; set; }
        public ICommand NewElement { get; set; }
        public ICommand ExistingElement { get; set; }

        public ICommand DeleteElement { get; set; }
        public ICommand RemoveElement { get; set; }
        public ICommand RenameElement { get; set; }
        public ICommand OpenDocument { get; set; }
        public ICommand SaveElement { get; set; }
        public ICommand Copy { get; set; }
        public ICommand Paste { get; set; }

        /// <summary>
        /// These members are filled by MEF composition; the factory, services and aggregator are
        /// all dereferenced without null checks, so composition must finish before Initialize or
        /// any command runs.
        /// </summary>
        [Import] private IProjectManagerService ProjectManagerService { get; set; }
        [Import] private IComponentResolver ComponentResolver { get; set; }
        [Import] private IEventAggregator EventAggregator { get; set; }
        [Import] private IPropertyGrid PropertyGrid { get; set; }
        [Import] private IModelProvider ModelProvider { get; set; }
        [Import] private IMessageService MessageService { get; set; }
        [Import] private ExportFactory<IProjectItemViewModel> ItemsFactory { get; set; }

        /// <summary>
        /// Requires Initialize to have run on this node, since ChildItems is null until then. The
        /// child is initialised with this node as parent and appended last.
        /// </summary>
        public IProjectItemViewModel CreateChild(ProjectElementType type, bool lazyLoaded)
        {
            var child = ItemsFactory.CreateExport();
            child.Value.Initialize(this, type,lazyLoaded);
            ChildItems.Add(child.Value);
            return child.Value;
        }

        /// <summary>
        /// Parent and _lazyLoaded are stored before ElementType because the ElementType setter runs
        /// UpdateIconType. At this point _filePath is usually still unset, so an ApplicationBlock
        /// gets its icon only once FilePath is assigned.
        /// </summary>
        public void Initialize(IProjectItemViewModel parent, ProjectElementType type, bool lazyLoaded)
        {
            Parent = parent;
            _lazyLoaded = lazyLoaded;
            ElementType = type;

            // A lazily loaded node gets one Empty child so the tree shows an expander before any
            // real content exists. It starts collapsed and not loaded.
            if (_lazyLoaded)
            {
                ChildItems = new ObservableCollection<IProjectItemViewModel>();
                var dummyChild = ItemsFactory.CreateExport();
                dummyChild.Value.Initialize(this, ProjectElementType.Empty, false);
                ChildItems.Add(dummyChild.Value);
                _loaded = false;
                // The backing fields are set directly, so no change notification is raised during
                // initialisation.
                _isExpanded = false;
            }
            else
            {
                // An eager node starts with no children, already loaded and already expanded.
                ChildItems = new ObservableCollection<IProjectItemViewModel>();
                _loaded = true;
                _isExpanded = true;
            }

            SetConfig = new DelegateCommand<object>(ActivateConfig);
            NewElement = new DelegateCommand<object>(NewElementHandler);
            ExistingElement = new DelegateCommand<object>(ExistingElementHandler);
            DeleteElement = new DelegateCommand(DeleteElementHandler);
            RemoveElement = new DelegateCommand(RemoveElementHandler);
            RenameElement = new DelegateCommand(RenameElementHandler);
            SaveElement = new DelegateCommand(SaveElementHandler);
            OpenDocument = new DelegateCommand(OpenDocumentHandler);
            Copy =new DelegateCommand<object>(CopyElementHandler);
            Paste = new DelegateCommand<object>(PasteElementHandler);
        }

        /// <summary>
        /// The clipboard holds a JSON array written by CopyElementHandler: element type name first,
        /// then file path. For example, after copying a DataMap node the text is
        /// ["DataMap","&lt;path&gt;"], which here becomes PasteProjectElement(this, "&lt;path&gt;",
        /// DataMap) with this node as the target.
        /// </summary>
        public void PasteElementHandler(object obj)
        {
            try
            {
                var json = Clipboard.GetData("<ProjectElementData>") as string;
                if (json == null)
                    return;

                // A missing array entry, an unknown type name or any failure inside the service
                // throws, and the catch below ends the paste without a message.
                var parameters = JsonConvert.DeserializeObject<List<object>>(json);
                var type = (ProjectElementType) Enum.Parse(typeof(ProjectElementType), parameters[0].ToString());
                var filePath = parameters[1].ToString();


                // Only the five listed types are pasted; any other parsed type, such as Device, is
                // ignored.
                switch (type)
                {
                        case ProjectElementType.DataMap:
                            ProjectManagerService.PasteProjectElement(this, filePath, ProjectElementType.DataMap);
                            break;
                        case ProjectElementType.FunctionBlock:
                            ProjectManagerService.PasteProjectElement(this, filePath, ProjectElementType.FunctionBlock);
                     break;
                        case ProjectElementType.ApplicationBlock:
                            ProjectManagerService.PasteProjectElement(this, filePath, ProjectElementType.ApplicationBlock);
                     break;
                        case ProjectElementType.ServiceContract:
                            ProjectManagerService.PasteProjectElement(this, filePath, ProjectElementType.ServiceContract);
                     break;

                     case ProjectElementType.Reference:
                            ProjectManagerService.PasteProjectElement(this, filePath, ProjectElementType.Reference);
                     break;

                }
            }
            catch (Exception e)
            {
                return;
            }
        }

        public void CopyElementHandler(object obj)
        {
            // The type is stored as its enum name so that PasteElementHandler can turn it back
            // with Enum.Parse.
            var json = JsonConvert.SerializeObject(new List<object> {ElementType.ToString(), FilePath});
            Clipboard.SetData("<ProjectElementData>", json);
        }

        /// <summary>
        /// Unlike the Name setter, this updates the name without calling the project manager and
        /// without publishing ProjectModified; it still raises the Name change notification.
        /// </summary>
        public void ExternalRename(string newName)
        {
            if (_name == newName)
                return;

            _name = newName;
            OnPropertyChanged("Name");
        }

        /// <summary>
        /// Runs at most once per lazy node: the first expansion clears the placeholder, asks the
        /// override for content and marks the node loaded. Eager nodes return at once.
        /// </summary>
        private void LoadContent()
        {
            if (!_lazyLoaded || _loaded)
                return;

            // Remove dummy child
            ChildItems.Clear();
            OnProvideContent();
            _loaded = true;

        }

        // overridden to load specific content, just after dummy element is removed
        public virtual void OnProvideContent()
        {

        }

        /// <summary>
        /// Only the Return key ends edit mode; other keys and event types that are not KeyEventArgs
        /// are ignored.
        /// </summary>
        public void KeyPressed(object sender, EventArgs args)
        {
           if (((args as KeyEventArgs)?.Key == Key.Return))
                InEditMode = false;
        }

        /// <summary>
        /// Any click ends edit mode, whether or not a rename was in progress.
        /// </summary>
        public void ClickPressed()
        {
            InEditMode = false;
        }

        /// <summary>
        /// Maps a container node to the type of new child it creates, passing true to the service.
        /// Container types not listed, such as ApplicationBlocks, do nothing here.
        /// </summary>
        private void NewElementHandler(object parameter)
        {
            switch (ElementType)
            {
                case ProjectElementType.Devices:
                    ProjectManagerService.AddProjectElement(this, ProjectElementType.Device, true);
                    break;
                case ProjectElementType.DataMaps:
                    ProjectManagerService.AddProjectElement(this, ProjectElementType.DataMap, true);
                    break;
                case ProjectElementType.FunctionBlocks:
                    ProjectManagerService.AddProjectElement(this, ProjectElementType.FunctionBlock, true);
                    break;
                case ProjectElementType.Services:
                    ProjectManagerService.AddProjectElement(this, ProjectElementType.ServiceContract, true);
                    break;
                case ProjectElementType.RunEnvironments:
                    ProjectManagerService.AddProjectElement(this, ProjectElementType.RunEnvironment, true);
                    break;
                case ProjectElementType.LuaLibraries:
                    ProjectManagerService.AddProjectElement(this, ProjectElementType.LuaLibrary, true);
                    break;
                case ProjectElementType.References:
                    ProjectManagerService.AddProjectElement(this, ProjectElementType.Reference, true);
                    break;
            }
        }

        /// <summary>
        /// Same mapping as NewElementHandler but passes false to the service. Devices is absent
        /// here and ApplicationBlocks is present, so the two menus differ.
        /// </summary>
        private void ExistingElementHandler(object parameter)
        {
            switch (ElementType)
            {
                case ProjectElementType.DataMaps:
                    ProjectManagerService.AddProjectElement(this, ProjectElementType.DataMap, false);
                    break;
                case ProjectElementType.FunctionBlocks:
                    ProjectManagerService.AddProjectElement(this, ProjectElementType.FunctionBlock, false);
                    break;
                case ProjectElementType.ApplicationBlocks:
                    ProjectManagerService.AddProjectElement(this, ProjectElementType.ApplicationBlock, false);
                    break;
                case ProjectElementType.Services:
                    ProjectManagerService.AddProjectElement(this, ProjectElementType.ServiceContract, false);
                    break;
                case ProjectElementType.RunEnvironments:
                    ProjectManagerService.AddProjectElement(this, ProjectElementType.RunEnvironment, false);
                    break;
                case ProjectElementType.LuaLibraries:
                    ProjectManagerService.AddProjectElement(this, ProjectElementType.LuaLibrary, false);
                    break;
                case ProjectElementType.References:
                    ProjectManagerService.AddProjectElement(this, ProjectElementType.Reference, false);
                    break;
            }
        }

        private void SaveElementHandler()
        {
        }

        public void DeleteElementHandler()
        {
            // Delete and remove both ask through AskForDelete and differ only in the message and
            // in the boolean passed to RemoveProjectElement. If the user declines, nothing
            // changes.
            if (MessageService.AskForDelete($" '{Name}' will be deleted permanently.", "BrivoVia Studio"))
            {
                // 'Delete' file on disk
                ProjectManagerService.RemoveProjectElement(this, false);
            }
        }

        private void RemoveElementHandler()
        {
            if (MessageService.AskForDelete($" '{Name}' will be Removed.", "BrivoVia Studio"))
            {
                ProjectManagerService.RemoveProjectElement(this, true);
            }
        }

        private void RenameElementHandler()
        {
            // Only switches the node into edit mode; the new text reaches the service later
            // through the Name setter.
            InEditMode = true;
        }

        private void OpenDocumentHandler()
        {
            // Prevents a double click during rename from opening the document.
            if (InEditMode) return; // We are in rename mode           

            // Leaf documents open at their own FilePath. Description opens a file whose path is
            // built from the project directory and the resolver's description file name.
            // Containers and Empty publish nothing here, while any enum value not listed throws.
            switch (ElementType)
            {
                case ProjectElementType.ApplicationBlock:
                case ProjectElementType.FunctionBlock:
                case ProjectElementType.ServiceContract:
                case ProjectElementType.Reference:
                case ProjectElementType.DataMap:
                case ProjectElementType.RunEnvironment:
                case ProjectElementType.LuaLibrary:
                    EventAggregator.GetEvent<DocumentOpen>().Publish(new DocumentInfo {DocumentPath = FilePath, DocumentType = ElementType});
                    break;
                case ProjectElementType.Description:
                    string projectDir = ProjectManagerService.GetProjectDirectory();
                    var fileLocal = ComponentResolver.ProjectDescriptionFile;
                    var projectPath = Path.Combine(projectDir, fileLocal);
                    EventAggregator.GetEvent<DocumentOpen>()
                        .Publish(new DocumentInfo { DocumentPath = projectPath, DocumentType = ProjectElementType.Description});
                    break;
                case ProjectElementType.Device:
                    // Device files open with the device editor. The device event then
                    // syncs the tree view.
                    EventAggregator.GetEvent<DocumentOpen>().Publish(new DocumentInfo { DocumentPath = FilePath, DocumentType = ProjectElementType.Device });
                    // Update tree view
                    EventAggregator.GetEvent<DeviceEditorActiveEvent>().Publish(new DeviceInfo{ DeviceName = Name, FilePath = FilePath});
                    break;
                case ProjectElementType.Project:
                case ProjectElementType.Program:
                case ProjectElementType.RunEnvironments:
                case ProjectElementType.ApplicationBlocks:
                case ProjectElementType.Empty:
                case ProjectElementType.Devices:
                case ProjectElementType.FunctionBlocks:
                case ProjectElementType.Services:
                case ProjectElementType.LuaLibraries:
                case ProjectElementType.DataMaps:
                case ProjectElementType.References:
                case ProjectElementType.Scripts:
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }

            // Runs for every handled type, containers included: the tool box is activated, and
            // setting IsSelected runs NewItemSelected.
            EventAggregator.GetEvent<ActiveProjectToolBox>().Publish();
            IsSelected = true;
        }

        /// <summary>
        /// Called from the IsSelected and InEditMode setters. Note that LuaLibrary clears the
        /// property grid here even though it opens as a document.
        /// </summary>
        private void NewItemSelected()
        {
            if (!_isSelected)
                return;

            switch (ElementType)
            {
                case ProjectElementType.Project:
                case ProjectElementType.ApplicationBlock:
                case ProjectElementType.FunctionBlock:
                case ProjectElementType.ServiceContract:
                case ProjectElementType.Reference:
                case ProjectElementType.DataMap:
                case ProjectElementType.RunEnvironment:
                    // Leaf documents and the explorer root show this node in the property grid.
                    // Containers, folders and Empty clear it.
                    PropertyGrid.AttachToObject(this);
                    break;
                case ProjectElementType.Device:
                    // Update Tree View
                    EventAggregator.GetEvent<SelectDevice>().Publish(new DeviceInfo { DeviceName = Name, FilePath = FilePath });
                    break;
                case ProjectElementType.Description:
                case ProjectElementType.Program:
                case ProjectElementType.LuaLibrary:
                case ProjectElementType.Scripts:
                case ProjectElementType.Devices:
                case ProjectElementType.FunctionBlocks:
                case ProjectElementType.Services:
                case ProjectElementType.LuaLibraries:
                case ProjectElementType.RunEnvironments:
                case ProjectElementType.ApplicationBlocks:
                case ProjectElementType.References:
                case ProjectElementType.Empty:
                case ProjectElementType.DataMaps:
                    // Passing null detaches whatever object the property grid was showing.
                    PropertyGrid.AttachToObject(null);
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        private void ActivateConfig(object obj)
        {
            // Publishes a request to make this node's file the default configuration; the node's
            // name and path identify it to subscribers.
            var parameter = new ConfigurationInfo();
            parameter.Name = Name;
            parameter.Path = FilePath;
            parameter.EventType = ConfigurationEventType.SetDefaultConfiguration;
            EventAggregator.GetEvent<ConfigurationChangedEvent>().Publish(parameter);
        }

        private void ProjectChanged()
        {
            EventAggregator.GetEvent<ProjectModified>().Publish(true);
        }

        /// <summary>
        /// Reads _elementType and _filePath, so it gives the right result only after both are set.
        /// Any enum value not listed throws.
        /// </summary>
        private void UpdateIconType()
        {
            switch (_elementType)
            {
                case ProjectElementType.Project:
                    IconType = ProjectElementIconType.Project;
                    break;
                case ProjectElementType.Program:
                    IconType = ProjectElementIconType.Folder;
                    break;
                case ProjectElementType.ApplicationBlocks:
                case ProjectElementType.Services:
                case ProjectElementType.FunctionBlocks:
                case ProjectElementType.RunEnvironments:
                case ProjectElementType.Devices:
                case ProjectElementType.LuaLibraries:
                case ProjectElementType.DataMaps:
                    IconType = ProjectElementIconType.Folder;
                    break;
                case ProjectElementType.Device:
                    IconType = ProjectElementIconType.Device;
                    break;

                case ProjectElementType.ApplicationBlock:
                    // With no path yet, the icon is left unchanged, since the target can only be
                    // read from the file.
                    if (!String.IsNullOrEmpty(_filePath))
                    {
                        ApplicationBlockTarget appType = ApplicationBlockTarget.Core;
                        // When the model provider reports failure, the icon is left unchanged. A
                        // successful read of any target other than Core throws.
                        if (!ModelProvider.GetApplicationBlockTarget(_filePath, ref appType))
                            break; // Just return if exception occurs

                        switch (appType)
                        {
                            case ApplicationBlockTarget.Core:
                                IconType = ProjectElementIconType.ApplicationBlock;
                                break;
                            default:
                                throw new ArgumentOutOfRangeException();
                        }
                    }
                    break;
                case ProjectElementType.ServiceContract:
                    IconType = ProjectElementIconType.ServiceContract;
                    break;
                case ProjectElementType.RunEnvironment:
                    IconType = ProjectElementIconType.RunEnvironment;
                    break;
                case ProjectElementType.References:
                    IconType = ProjectElementIconType.References;
                    break;
                case ProjectElementType.Reference:
                    IconType = ProjectElementIconType.Reference;
                    break;
                case ProjectElementType.FunctionBlock:
                    IconType = ProjectElementIconType.FunctionBlock;
                    break;
                case ProjectElementType.DataMap:
                    IconType = ProjectElementIconType.DataMap;
                    break;
                case ProjectElementType.Empty:
                    IconType = ProjectElementIconType.None;
                    break;
                case ProjectElementType.Description:
                    IconType = ProjectElementIconType.TextFile;
                    break;
                case ProjectElementType.LuaLibrary:
                    IconType = ProjectElementIconType.LuaLibrary;
                    break;
                case ProjectElementType.Scripts:
                    IconType = ProjectElementIconType.Folder;
                    break;
                default:
                    throw new ArgumentOutOfRangeException();

            }
        }

        // IToolInfo
        public ApplicationToolType ToolType => ToApplicationToolType();
        public string SourceFile => FilePath;
        public string ToolName => Name;

        /// <summary>
        /// Only Device, ApplicationBlock, ServiceContract, DataMap and RunEnvironment map to a tool
        /// type. Every other listed type gives None, and an unlisted value throws.
        /// </summary>
        private ApplicationToolType ToApplicationToolType()
        {
            switch (ElementType)
            {
                case ProjectElementType.Device:
                    return ApplicationToolType.Device;
                case ProjectElementType.ApplicationBlock:
                    return ApplicationToolType.ApplicationBlock;
                case ProjectElementType.ServiceContract:
                    return ApplicationToolType.Service;
                case ProjectElementType.DataMap:
                    return ApplicationToolType.Map;
                case ProjectElementType.RunEnvironment:
                    return ApplicationToolType.RunEnvironment;
                case ProjectElementType.Project:
                case ProjectElementType.Description:
                case ProjectElementType.Program:
                case ProjectElementType.Devices:
                case ProjectElementType.ApplicationBlocks:
                case ProjectElementType.Services:
                case ProjectElementType.References:
                case ProjectElementType.Reference:
                case ProjectElementType.FunctionBlocks:
                case ProjectElementType.FunctionBlock:
                case ProjectElementType.DataMaps:
                case ProjectElementType.LuaLibraries:
                case ProjectElementType.RunEnvironments:
                case ProjectElementType.Scripts:
                case ProjectElementType.LuaLibrary:
                case ProjectElementType.Empty:
                    return ApplicationToolType.None;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }
    }
}
