/*
 * Keeps the open project in step with the files on disk. It holds three things: the project model
 * (_currentProject), the path of its .fz file, and the tree of item view models that RootItems
 * shows. Commands registered in the constructor drive new, open, export and close. Loading reads
 * the project file, rebuilds the tree from the model's lists, publishes events for the loaded file
 * and its active run environment, and then adds device nodes read through the model provider.
 * Adding, pasting, renaming and removing an element each change the file on disk, the tree item
 * and the model entry (matched by relative path), save the project file and publish change events.
 */
using System;
using NorvaRio.Services;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel.Composition;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using BrivoVia.Editors.Infrastructure.FBDefinition;
using BrivoVia.Infrastructure.Common;
using BrivoVia.Infrastructure.Constants;
using BrivoVia.Infrastructure.Events;
using BrivoVia.Infrastructure.Events.ProjectExplorer;
using BrivoVia.Infrastructure.BrivoViaCommands;
using BrivoVia.Infrastructure.Interfaces;
using BrivoVia.ProjectExplorer.Models;
using BrivoVia.ProjectExplorer.ViewModels;
using BrivoVia.ProjectExplorer.Views;
using Microsoft.Win32;
using Newtonsoft.Json;
using NorvaRio.Interfaces;
using Prism.Commands;
using Prism.Events;
using Prism.Mvvm;

namespace BrivoVia.ProjectExplorer.Services
{
    /// <summary>
    /// MEF exports this class under IProjectManagerService. The [Import] properties below are
    /// filled only after the importing constructor has run, so the constructor must not use them.
    /// </summary>
    [Export(typeof(IProjectManagerService))]
    public class ProjectManagerService : BindableBase, IProjectManagerService
    {
        #region Private members        
        /// <summary>
        /// The constants ending in F serve both as folder names under the project directory
        /// (through GetProjectFolder) and as the names of tree nodes. Tree nodes are looked up by
        /// these names elsewhere, so changing one breaks those lookups. The constants ending in T
        /// are tooltip texts for the tree nodes.
        /// </summary>
        private const string DevicesF = "Devices";        
        private const string LuaLibrariesF = "Lua Libraries";
        private const string LuaLibrariesT = "Lua Library";
        private const string ScriptsF = "Scripts";
        private const string ScriptsT = "User define function blocks";
        private const string DevicesT = "Project defined devices";        
        private const string ServicesF = "Services";
        private const string DataMapsF = "Data Maps";
        private const string DataMapsT = "Data Maps";
        private const string FunctionBlocksF = "Function Blocks";
        private const string FunctionBlocksT = "Function Blocks";
        private const string ApplicationBlocksF = "Application Blocks";
        private const string ApplicationBlocksT = "Application Blocks";
        private const string RunEnvironmentF = "System Builder";
        private const string RunEnvironmentT = "System Builder";
        private const string DescriptionF = "Readme.txt";
        private const string DescriptionT = "Project notes.";
        private const string ProgramF = "Project Library";
        private const string ProgramT = "Project Library";
        private const string BinFolder = "bin";

        /// <summary>
        /// Set while the service changes the tree or publishes its own events.
        /// ConfigurationChangedHandler returns at once while it is set, so those events are not
        /// handled as user changes.
        /// </summary>
        private bool _loading;

        /// <summary>
        /// Full path of the open .fz file. The project directory, the project name and every
        /// relative path are derived from it. It is null until the first successful load, so
        /// GetProjectDirectory returns null before then.
        /// </summary>
        private string _currentProjectFileName;
        /// <summary>
        /// Not null after construction. A failed load and an unload both replace it with a new
        /// empty project, so the getters that read its lists keep working with no project open.
        /// </summary>
        private BrivoViaProject _currentProject;
        /// <summary>
        /// The single root tree item. It is created on the first load after RootItems has been
        /// cleared, and its children are rebuilt on every load. It is null before the first load,
        /// and the device and rename methods that walk it need a loaded project.
        /// </summary>
        private IProjectItemViewModel _rootItem;        
        private bool _isProjectOpen;
        #endregion

        #region Commands  

        /// <summary>
        /// Prism re-evaluates CanExecute whenever IsProjectOpen raises PropertyChanged, so closing
        /// is only offered while a project is open. The export command below follows the same rule.
        /// </summary>
        private DelegateCommand ProjectCloseCommand { get; }

        private DelegateCommand ProjectExportCommand { get; }

        #endregion

        #region Properties    
        /// <summary>
        /// Root elements of project hierarchy.
        /// </summary>
        public ObservableCollection<IProjectItemViewModel> RootItems { get; }

        /// <summary>
        /// SetProperty raises PropertyChanged only when the value actually changes. That
        /// notification is what refreshes the close and export commands.
        /// </summary>
        public bool IsProjectOpen
        {
            get => _isProjectOpen;
            set => SetProperty(ref _isProjectOpen, value);
        }

        /// <summary>
        /// Provides ability to communicate with another modules.
        /// </summary>
        [Import]
        private IEventAggregator EventAggregator { get; set; }

        /// <summary>
        /// Provides ability to get a new instance of an object.
        /// </summary>
        [Import]
        private IComponentResolver ComponentResolver { get; set; }

        /// <summary>
        /// Provides ability to save all opened documents.
        /// </summary>
        [Import]
        private IDocumentManager DocumentManager { get; set; }

        /// <summary>
        /// Provides possibility to show message boxes.
        /// </summary>
        [Import]
        private IMessageService MessageService { get; set; }

        /// <summary>
        /// Provides access to current data model.
        /// </summary>
        [Import]
        private IModelProvider ModelProvider { get; set; }

        /// <summary>
        /// Acts as a log container.
        /// </summary>
        [Import]
        private IBrivoViaLogger LoggerService { get; set; }

        /// <summary>
        /// Holds the result of the latest SelecteItem walk. The walk writes its findings into this
        /// field rather than returning them from the recursion.
        /// </summary>
        private IProjectItemViewModel _selectedItem { get; set; }

        /// <summary>
        /// Recomputed on every read by walking the whole tree from RootItems, so each access costs
        /// a full traversal.
        /// </summary>
        public IProjectItemViewModel SelectedItem
        {
            get
            {
                return SelecteItem(RootItems);
            }
        }


        /// <summary>
        /// Gives the dialogs (ExportProject, SelectSource), a new window each time they are shown.
        /// They are taken when shown rather than imported, so that composing this service needs
        /// no view.
        /// </summary>
        [Import]
        private IDependency Dependency { get; set; }

        /// <summary>
        /// Each CreateExport call yields a new view model instance. It is used only to make the
        /// root item, and the root builds all other items through CreateChild.
        /// </summary>
        [Import]
        ExportFactory<IProjectItemViewModel> RootItemFactory { get; set; }

        /// <summary>
        /// Shared with the export dialog. SaveProjectAsTemplate writes TemplateName and BrowsedPath
        /// before the dialog is shown, and ExportCurrentProject reads ExportPath, TemplateName and
        /// SelectedExportType after it closes.
        /// </summary>
        [Import]
        ExportProjectViewModel ExportProjectViewModel { get; set; }

        /// <summary>
        /// Shared with the SelectSource dialog. Setup is called before each showing, and
        /// TemplatePath, ProvidedName, MainFile and GetProjectFileName are read after the dialog is
        /// accepted.
        /// </summary>
        [Import]
        SelectSourceViewModel SelectSourceViewModel { get; set; }
        #endregion

        #region Constructors  
        /// <summary>
        /// Creates a new instance of the ProjectManagerService.
        /// </summary>
        [ImportingConstructor]
        public ProjectManagerService(ApplicationCommandsProxy applicationCommands,
            IEventAggregator eventAggregator)
        {
            // Starts with an empty project model and an empty root list, so the getters and
            // command CanExecute checks work before anything is loaded.
            _currentProject = new BrivoViaProject();
            RootItems = new ObservableCollection<IProjectItemViewModel>();


            // Create new command and register it.                    
            ICommand newCommand = new DelegateCommand<object>(NewHandler);
            // With a null proxy, none of the handlers get registered. NewHandler receives the
            // command parameter, which must be a ProjectElementType.
            applicationCommands?.NewCommand.RegisterCommand(newCommand);

            ICommand openCommand = new DelegateCommand<object>(OpenHandler);
            applicationCommands?.OpenCommand.RegisterCommand(openCommand);                       

            ProjectExportCommand = new DelegateCommand(ProjectExportHandler);
            // Export needs an open project, so it uses the same CanExecute rule as close.
            ProjectExportCommand.ObservesCanExecute(() => IsProjectOpen);
            applicationCommands?.ProjectExport.RegisterCommand(ProjectExportCommand);

            ProjectCloseCommand = new DelegateCommand(ProjectCloseHandler);
            ProjectCloseCommand.ObservesCanExecute(() => IsProjectOpen);
            applicationCommands?.ProjectClose.RegisterCommand(ProjectCloseCommand);


            // Subscribes through the constructor parameter, because the imported EventAggregator
            // property is not set yet at this point.
            eventAggregator.GetEvent<ConfigurationChangedEvent>().Subscribe(ConfigurationChangedHandler);
            eventAggregator.GetEvent<ApplicationExitEvent>().Subscribe(ApplicationExitHandler);
        }

        /// <summary>
        /// On application exit, UnloadProject saves the project file if one is open and then resets
        /// the tree and model.
        /// </summary>
        private void ApplicationExitHandler()
        {
            UnloadProject();
        }

        #endregion

        #region public  

        /// <summary>
        /// Depth-first walk. A selected item of one of the listed element types becomes the result.
        /// A selected item of any other type, such as a folder, clears the result. Unselected items
        /// leave the result as it is. Example: a selected Data Maps folder gives null, while a
        /// selected map inside it gives that map.
        /// </summary>
        public IProjectItemViewModel SelecteItem(
         ObservableCollection<IProjectItemViewModel> items)
        {
            foreach (IProjectItemViewModel item in items)
            {
                if (item.IsSelected)
                {
                    // Only these element types can be deleted, renamed, copied or pasted through
                    // SelectedItem.
                    if (item.ElementType == ProjectElementType.ApplicationBlock ||
                       item.ElementType == ProjectElementType.FunctionBlock ||
                       item.ElementType == ProjectElementType.RunEnvironment ||
                       item.ElementType == ProjectElementType.ServiceContract ||
                       item.ElementType == ProjectElementType.DataMap ||
                       item.ElementType == ProjectElementType.Scripts ||
                       item.ElementType == ProjectElementType.LuaLibrary)
                    {
                        _selectedItem = item;
                    }
                    else
                    {
                        _selectedItem = null;
                    }
                }
                // The return value is ignored here. Whatever the children find is written into
                // _selectedItem and read at the end of the outer call.
                SelecteItem(item.ChildItems);
            }
            return _selectedItem;
        }
        /// <summary>
        /// Clears InEditMode on every item in the given subtree, at every depth.
        /// </summary>
        public void EditmodeEnd(ObservableCollection<IProjectItemViewModel> items)
        {
            foreach (IProjectItemViewModel item in items)
            {
                item.InEditMode = false;

                EditmodeEnd(item.ChildItems);
            }
        }
        /// <summary>
        /// The selected item's own handler does the deletion. When the selection is a folder or
        /// there is none, nothing happens.
        /// </summary>
        public void DeleteElement(ObservableCollection<IProjectItemViewModel> items)
        {
            if (SelectedItem == null)
                return;

            SelectedItem.DeleteElementHandler();

        }
        public void ElementRenameEnable(ObservableCollection<IProjectItemViewModel> items)
        {
            // Ends edit mode everywhere first, so at most one item is in edit mode after the call.
            EditmodeEnd(items);

            if (SelectedItem == null)
                return;

            SelectedItem.InEditMode = true;
        }

        public void CopyElement(ObservableCollection<IProjectItemViewModel> items)
        {
            if (SelectedItem == null)
                return;

            SelectedItem.CopyElementHandler(null);
        }

        /// <summary>
        /// The clipboard entry is JSON. The first element of the array is the name of a
        /// ProjectElementType, and Enum.Parse turns it back into the type.
        /// </summary>
        public void PasteElement(ObservableCollection<IProjectItemViewModel> items)
        {

            string jsonElementType = Clipboard.GetData(BrivoViaClipFormats.ProjectElementData) as string;
            if (jsonElementType == null)
                return;

            // Enum.Parse throws if the first entry is not a member name of ProjectElementType.
            List<Object> deserializedData = JsonConvert.DeserializeObject<List<Object>>(jsonElementType);
            ProjectElementType type = (ProjectElementType)Enum.Parse(typeof(ProjectElementType), deserializedData[0].ToString());


            // At each level, the first item whose type equals the clipboard type handles the paste
            // and ends the loop at that level. Items of any other type are searched recursively
            // through their children.
            foreach (IProjectItemViewModel item in items)
            {
                if (item.ElementType == type)
                {
                    item.PasteElementHandler(null);
                    return;
                }
                else
                {
                    PasteElement(item.ChildItems);
                }

            }
        }

        #endregion
        #region Private helpers  

        /// <summary>
        /// Closing runs in this order: open documents first (a cancel there keeps the project),
        /// then the model provider, then the tree and model.
        /// </summary>
        private void ProjectCloseHandler()
        {
            if (!DocumentManager.CloseProjectDocuments())
                return;

            // Clears the data the model provider loaded for this project, such as the run
            // environments read by LoadDevices.
            ModelProvider.DeInitialize();

            // The name is taken before unloading, which replaces the project with an empty one.
            string projectName = _currentProject.Name;
            UnloadProject();
            EventAggregator.GetEvent<ProjectClosedEvent>().Publish(projectName);
            // Forces a full collection and runs pending finalizers, so objects of the closed
            // project are collected before the handler returns.
            GC.Collect();
            GC.WaitForPendingFinalizers();
        }

        /// <summary>
        /// Pre-fills the export dialog with the project name and a target folder, then exports only
        /// when the dialog is accepted.
        /// </summary>
        private void SaveProjectAsTemplate()
        {
            ExportProjectViewModel.TemplateName = _currentProject.Name;

            // The browsed path is the folder that contains the project folder. Example:
            // C:\P\Demo\Demo.fz gives C:\P.
            FileInfo fileInfo = new FileInfo(_currentProjectFileName);
            var projectFolder = fileInfo.Directory;
            var currentProjectFolderParent = projectFolder.Parent.FullName;
            ExportProjectViewModel.BrowsedPath = currentProjectFolderParent;

            ExportProject dialog = Dependency.Resolve<ExportProject>();
            dialog.ShowDialog();

            // DialogResult is a nullable bool. Both null and false mean the dialog was closed
            // without confirming.
            if (dialog.DialogResult == null || dialog.DialogResult == false)
                return;

            ExportCurrentProject();
        }

        /// <summary>
        /// Copies the open project's files into ExportPath\TemplateName, as the export dialog
        /// answered (ExportProjectViewModel); the copy's project file is named after TemplateName.
        /// A template export then opens the copy.
        /// </summary>
        public void ExportCurrentProject()
        {
            // The export target is ExportPath joined with TemplateName. Example: C:\Out and Demo2
            // give C:\Out\Demo2.
            var projectDirFullName = GetProjectDirectory();
            var exportPath = Path.Combine(ExportProjectViewModel.ExportPath, ExportProjectViewModel.TemplateName);
            // Exporting onto the project's own folder does nothing. Example: ExportPath C:\P with
            // TemplateName Demo, for a project in C:\P\Demo.
            if (exportPath == projectDirFullName) return;

            // An existing empty folder is reused as it is. A folder that holds anything is deleted
            // with all its contents, but only after the user confirms.
            if (Directory.Exists(exportPath))
            {
                DirectoryInfo dirInfo = new DirectoryInfo(exportPath);
                if (dirInfo.GetFiles().Length != 0 || dirInfo.GetDirectories().Length != 0)
                {
                    if (!MessageService.AskYesNoQuestion("Project with specified name already exist. Do you want to overwrite ?",
                        "Template exists"))
                    {
                        return;
                    }

                    Directory.Delete(exportPath, true);
                }

            }

            // Errors from creating the folder are swallowed. Each later copy creates its own
            // subfolder, and those calls report their own failures.
            try { Directory.CreateDirectory(exportPath); } catch (Exception) { }

            // These element types are copied from the paths listed in the project model, flat into
            // one folder per type. The exception is data maps: GetProjectFiles lists every .map
            // file in the project's Data Maps folder on disk.
            CopyProjectFiles(Path.Combine(exportPath, DevicesF), ProjectElementType.Device);
            CopyProjectFiles(Path.Combine(exportPath, ApplicationBlocksF), ProjectElementType.ApplicationBlock);
            CopyProjectFiles(Path.Combine(exportPath, FunctionBlocksF), ProjectElementType.FunctionBlock);
            CopyProjectFiles(Path.Combine(exportPath, RunEnvironmentF), ProjectElementType.RunEnvironment);
            CopyProjectFiles(Path.Combine(exportPath, DataMapsF), ProjectElementType.DataMap);
            CopyProjectFiles(Path.Combine(exportPath, LuaLibrariesF), ProjectElementType.LuaLibrary);
            // The Services folder is copied as a whole tree from disk, not from the model's
            // service list.
            DirectoryCopy(Path.Combine(GetProjectDirectory(), ServicesF), Path.Combine(exportPath, ServicesF), true);

            // Only a release export carries the project's bin folder along.
            if (ExportProjectViewModel.SelectedExportType == ExportType.Release)
            {
                DirectoryCopy(Path.Combine(GetProjectDirectory(), BinFolder), Path.Combine(exportPath, BinFolder), true);
            }

            // The copied project file takes its name from TemplateName, so the copy opens as a
            // project of that name. Example: TemplateName Demo2 gives Demo2.fz.
            string projectInFile = Path.Combine(exportPath, ExportProjectViewModel.TemplateName + ".fz");
            File.Copy(_currentProjectFileName, projectInFile);


            // ComponentResolver gives the name of the description file. It is copied only when the
            // open project has one.
            var descriptionFile = ComponentResolver.ProjectDescriptionFile;
            var currentDescriptionFile = Path.Combine(GetProjectDirectory(), descriptionFile);
            if (File.Exists(currentDescriptionFile))
            {
                var toDescriptionFile = Path.Combine(exportPath, descriptionFile);
                File.Copy(currentDescriptionFile, toDescriptionFile);
            }

            // A template export then opens the new copy. OpenProject first closes the documents of
            // the current project.
            if (ExportProjectViewModel.SelectedExportType == ExportType.Template)
            {
                OpenProject(projectInFile);
            }

        }

        /// <summary>
        /// Copies the listed files into folder, keeping their file names and dropping their
        /// subfolders. The folder is created even when there are no files, so every export contains
        /// each type folder.
        /// </summary>
        private void CopyProjectFiles(string folder, ProjectElementType elementType)
        {
            List<string> files = GetProjectFiles(elementType);
            // CreateDirectory does nothing when the folder already exists.
            Directory.CreateDirectory(folder);
            foreach (var file in files)
            {
                // Null entries in the list are skipped.
                if (file == null) continue;

                string toPath = Path.Combine(folder, Path.GetFileName(file));
                File.Copy(file, toPath);
            }
        }
        /// <summary>
        /// Reads entire project model from file and fills "observable object model".
        /// </summary>
        /// <param name="projectFileName">The project file name containing project model.</param>
        public bool LoadProject(string projectFileName)
        {
            // The state is reset before any checks, so every failed load returns false with
            // IsProjectOpen false and the model provider cleared.
            IsProjectOpen = false;

            ModelProvider.DeInitialize();

            // An empty name returns false here. A null name returns false at the next check,
            // because File.Exists returns false for null.
            if (projectFileName == string.Empty)
            {                
                return false;
            }

            if (!File.Exists(projectFileName))
            {
                return false;
            }



            // A file that cannot be read or parsed gives null here, not an exception.
            EntityBase<BrivoViaProject>.LoadFromFile(projectFileName, out _currentProject);
            // On failure an empty project takes the place of the null one, which keeps
            // _currentProject non-null for the getters.
            if (_currentProject == null)
            {
                _currentProject = new BrivoViaProject();
                return false;
            }

            // The flag stays set while the tree is built and the first ProjectFileChanged event is
            // published.
            _loading = true;

            _currentProjectFileName = projectFileName;
            // The project name always follows the file name, whatever name is stored in the file.
            // Example: C:\P\Demo\Demo.fz gives Demo.
            _currentProject.Name = Path.GetFileNameWithoutExtension(_currentProjectFileName);
            LoadProjectItemsVm();

            EventAggregator?.GetEvent<ProjectLoaded>().Publish(_currentProjectFileName);
            EventAggregator?.GetEvent<ConfigurationChangedEvent>()?.Publish(
                new ConfigurationInfo
                {
                    EventType = ConfigurationEventType.ProjectFileChanged
                });

            // Cleared before the active-configuration event, so listeners of that event see a
            // fully loaded, open project.
            _loading = false;
            IsProjectOpen = true;

            // IsActive is stored as a string. Here the match is exact with bool.TrueString
            // ("True"), and the first matching run environment wins.
            var active = _currentProject.RunEnvironments.FirstOrDefault(env => env.IsActive == bool.TrueString);
            if (active != null)
            {
                string path = Path.Combine(GetProjectDirectory(), active.ProjectElement.Path);
                EventAggregator?.GetEvent<ConfigurationChangedEvent>()?.Publish(
                    new ConfigurationInfo
                    {
                        EventType = ConfigurationEventType.ActiveConfiguration,
                        Name = active.ProjectElement.Name,
                        Path = path
                    });
            }
            else
            {
                EventAggregator?.GetEvent<ConfigurationChangedEvent>()?.Publish(
                    new ConfigurationInfo
                    {
                        EventType = ConfigurationEventType.ActiveConfiguration,
                        Path = null
                    });
            }

            // Runs last because it walks the System Builder node built by LoadProjectItemsVm and
            // reads environment files through the model provider.
            LoadDevices();

            return true;
        }

        /// <summary>
        /// Adds one device node under each run environment item for every device in that
        /// environment's file. Each device node carries the environment's file path, because
        /// devices have no file of their own.
        /// </summary>
        private void LoadDevices()
        {
            // Finds the run environment folder by its name. LoadProjectItemsVm always creates it,
            // so after a load it is present.
            var environements = _rootItem.ChildItems.FirstOrDefault(x => x.Name == RunEnvironmentF);

            foreach (var environementItem in environements.ChildItems)
            {
                // The model provider loads the environment file and returns an id for reading its
                // model back. A null model skips that environment.
                Guid environementId = ModelProvider.LoadEnvironment(environementItem.FilePath);
                BrivoVia.Editors.Infrastructure.Models.DeviceDefinition.RunEnvironment environement = ModelProvider.GetEnvironmentModel(environementId);
                if (environement == null)
                    continue;

                foreach (var device in environement.BrivoViaDevice)
                {
                    var newDevice = environementItem.CreateChild(ProjectElementType.Device, false);
                    newDevice.Name = device.Name;
                    newDevice.Tooltip = device.Type;
                    // Device nodes share the environment's path. Path rewrites on project rename
                    // therefore cover them, and removing an element by path can match them.
                    newDevice.FilePath = environementItem.FilePath;
                }
            }
        }

        /// <summary>
        /// Finds the run environment item by name and the device by its position among that item's
        /// children. deviceIndex must be below the child count, since ElementAt throws otherwise.
        /// </summary>
        public void RenameDevice(string runEnvName, string oldName, string newName, int deviceIndex)
        {
            var environements = _rootItem.ChildItems.FirstOrDefault(x => x.Name == RunEnvironmentF);

            foreach (var environementItem in environements.ChildItems)
            {
                if (environementItem.Name != runEnvName)
                    continue;

                // The index refers to child order, which follows the order of devices in the
                // environment file as LoadDevices or AddRemoveDevice added them.
                var device = environementItem.ChildItems.ElementAt(deviceIndex);
                if (device == null)
                    break;

                // Setting the name while the flag is on keeps ConfigurationChangedHandler from
                // reacting to anything the rename publishes synchronously.
                _loading = true;
                device.Name = newName;
                _loading = false;

                break;
            }
        }

        /// <summary>
        /// Keeps the device nodes of a named run environment in step with an editor change.
        /// Removing drops the first device with that name and stops. Adding appends a node to each
        /// environment item with that name.
        /// </summary>
        public void AddRemoveDevice(string runEnvName, string devicename, bool isRemoving)
        {
            var environements = _rootItem.ChildItems.FirstOrDefault(x => x.Name == RunEnvironmentF);

            foreach (var environementItem in environements.ChildItems)
            {
                if (environementItem.Name != runEnvName)
                    continue;

                // Removal only touches the tree. The project model has no device list to update.
                if (isRemoving)
                {
                    var device = environementItem.ChildItems.FirstOrDefault(x => x.Name == devicename);
                    if (device != null)
                        environementItem.ChildItems.Remove(device);

                    break;
                }
       
                // A new device node gets a fixed tooltip and the environment's file path, the same
                // way LoadDevices builds its nodes.
                var devcieItem = environementItem.CreateChild(ProjectElementType.Device, false);
                devcieItem.Name = devicename;
                devcieItem.Tooltip = "Device";
                devcieItem.FilePath = environementItem.FilePath;

            }

        }

        /// <summary>
        /// Saves project model contained within represented model into specified file.        
        /// </summary>
        /// <returns>
        /// The value indicating if the operation was successful.
        /// </returns>
        public bool SaveProject()
        {
            // Resets the stored name from the current file name before writing, so a renamed
            // project file is saved with its new name. The method always returns true.
            _currentProject.Name = Path.GetFileNameWithoutExtension(_currentProjectFileName);
            _currentProject.SaveToFile(_currentProjectFileName);
            return true;
        }
        /// <summary>
        /// Saves only when a project is open, then resets the state. Clearing RootItems makes the
        /// next LoadProjectItemsVm create a fresh root item.
        /// </summary>
        public void UnloadProject()
        {
            if (IsProjectOpen)
                SaveProject();
            IsProjectOpen = false;
            // The root list is emptied, but _currentProjectFileName keeps the old path until the
            // next successful load.
            RootItems.Clear();
            _currentProject = new BrivoViaProject();
            // Two events tell listeners that the run environment list has changed and that no
            // configuration is active any more.
            EventAggregator?.GetEvent<ConfigurationChangedEvent>()?.Publish(
                    new ConfigurationInfo
                    {
                        EventType = ConfigurationEventType.ProjectFileChanged
                    });
            EventAggregator?.GetEvent<ConfigurationChangedEvent>()?.Publish(
                    new ConfigurationInfo
                    {
                        EventType = ConfigurationEventType.ActiveConfiguration,
                        Path = null
                    });

        }

        /// <summary>
        /// Gets directory part of loaded project file.
        /// </summary>
        /// <returns>
        /// String representing the path to a directory where the loaded project is stored.
        /// </returns>
        public string GetProjectDirectory()
        {
            // Returns null while no project has been loaded, because Path.GetDirectoryName returns
            // null for null.
            return Path.GetDirectoryName(_currentProjectFileName);
        }

        /// <summary>
        /// Gets "Function Blocks" directory of loaded project.
        /// </summary>
        /// <returns>
        /// String representing the path to a directory where project function blocks are stored.
        /// </returns>
        public string GetFunctionBlocksDirectory()
        {
            // GetProjectFolder creates the folder when it is missing, so this getter and the ones
            // below can create folders on disk.
            return GetProjectFolder(FunctionBlocksF);
        }

        /// <summary>
        /// Gets "Services" directory of loaded project.
        /// </summary>
        /// <returns>
        /// String representing the path to a directory where project service interfaces are stored.
        /// </returns>
        public string GetSiDirectory()
        {
            return GetProjectFolder(ServicesF);
        }

        /// <summary>
        /// Gets "Maps" directory of loaded project.
        /// </summary>
        /// <returns>
        /// String representing the path to a directory where project maps are stored.
        /// </returns>
        public string GetMapsDirectory()
        {
            return GetProjectFolder(DataMapsF);
        }

        /// <summary>
        /// Gets "LuaLibraries" directory of loaded project.
        /// </summary>
        /// <returns>
        /// String representing the path to a directory where project lua libraries are stored.
        /// </returns>
        public string GetLuaLibrariesDirectory()
        {
            return GetProjectFolder(LuaLibrariesF);
        }

        /// <summary>
        /// Gets "bin" directory of project.
        /// </summary>
        /// <returns>
        /// String representing the path to project bin directory.
        /// </returns>
        public string GetBinProjectDirectory()
        {
            return GetProjectFolder(BinFolder);
        }

        /// <summary>
        /// Gets the project name.
        /// </summary>
        /// <returns>
        /// String representing the project name.
        /// </returns>
        public string GetProjectName()
        {
            // Derived from the file name alone. Example: C:\P\Demo\Demo.fz gives Demo.
            return Path.GetFileNameWithoutExtension(_currentProjectFileName);
        }

        /// <summary>
        /// Adds new or existing project element to the project.
        /// </summary>
        /// <param name="parent">
        /// Target project item.
        /// </param>
        /// <param name="type">
        /// Type of target project item.
        /// </param>
        /// <param name="bNew">
        /// New or add existing element flag
        /// </param>
        public void AddProjectElement(IProjectItemViewModel parent, ProjectElementType type, bool bNew)
        {
            // The project file is saved after every add, even when the user cancels the file
            // dialog or nothing is added.
            AddProjectBasicElement(parent, type, bNew);
            SaveProject();
        }

        /// <summary>
        /// Accepts the paste when parent is itself of the type, or when it already holds a child of
        /// that type. Example: a DataMap pasted onto a map, or onto a Data Maps folder that
        /// contains at least one map. Pasted onto an empty folder, it is refused with an error.
        /// </summary>
        public void PasteProjectElement(IProjectItemViewModel parent, string filePath, ProjectElementType type)
        {
            // Element types here are the single-element types, such as DataMap. Folder types such
            // as DataMaps never equal them.
            if (parent.ElementType == type ||
                parent.ChildItems.Any(x => x.ElementType == type))
            {

                AddProjectBasicElement(parent, filePath, type);

                SaveProject();

                return;

            }
            MessageService.ShowError($"Fail to paste [{type.ToString()}] element to [{parent.ElementType.ToString()}] Folder");
        }
        /// <summary>
        /// Copies the pasted file into the type's folder under a free name, adds the tree item and
        /// the model entry, then publishes DocumentAdded and ProjectModified.
        /// </summary>
        private void AddProjectBasicElement(IProjectItemViewModel parent, string filePath, ProjectElementType type)
        {
            string selectedFileName = string.Empty;

            var name = Path.GetFileName(filePath);
            selectedFileName = filePath;

            // GenerateFileName picks the target path in the type's folder and appends a number
            // when the name is taken. An empty result (a type without a folder) ends the paste
            // silently.
            string fileName = GenerateFileName(type, name, false);
            if (string.IsNullOrEmpty(fileName))
                return;

            string sourceFile = selectedFileName;
            try
            {
                // When the source already is the target path, no copy is made. Otherwise any file
                // at the target is deleted first, because File.Copy without overwrite throws on an
                // existing file.
                if (sourceFile != fileName)
                {
                    if (File.Exists(fileName))
                        File.Delete(fileName);
                    File.Copy(sourceFile, fileName);
                }
            }
            catch (Exception ex)
            {
                MessageService.ShowError(ex.Message);
                return;
            }

            string elementName = Path.GetFileNameWithoutExtension(fileName);
            if (string.IsNullOrEmpty(elementName))
                return;


            // When the paste target is a folder, the new item goes under it. When it is an
            // element, the item becomes that element's sibling under the same parent.
            if (parent.ElementType == ProjectElementType.ApplicationBlocks ||
                parent.ElementType == ProjectElementType.DataMaps ||
                parent.ElementType == ProjectElementType.RunEnvironments ||
                parent.ElementType == ProjectElementType.Services ||
                parent.ElementType == ProjectElementType.FunctionBlocks ||
                parent.ElementType == ProjectElementType.LuaLibraries ||
                parent.ElementType == ProjectElementType.Devices)
            {
                var newElement = parent.CreateChild(type, false);
                newElement.Name = elementName;
                newElement.Tooltip = SelectElementTooltip(type);
                newElement.FilePath = fileName;
                AddToProjectModel(newElement);
                UpdateConfigurationCombo(type);
            }
            else
            {
                // parent.Parent is the folder that holds the element the user pasted onto.
                var newElement = parent.Parent.CreateChild(type, false);
                newElement.Name = elementName;
                newElement.Tooltip = SelectElementTooltip(type);
                newElement.FilePath = fileName;
                AddToProjectModel(newElement);
                UpdateConfigurationCombo(type);
            }

            // DocumentAdded carries the new file's path and type, and ProjectModified marks the
            // project as changed.
            EventAggregator?.GetEvent<DocumentAdded>().Publish(new DocumentInfo { DocumentPath = fileName, DocumentType = type });
            EventAggregator?.GetEvent<ProjectModified>().Publish(true);

        }

        /// <summary>
        /// With bNew false, the user picks existing files and each one is added. With bNew true,
        /// one element is created from a template under desiredName. A non-empty template parameter
        /// replaces the type's default template.
        /// </summary>
        private void AddProjectBasicElement(IProjectItemViewModel parent, ProjectElementType type,
                        bool bNew, string desiredName = "", string template = "")
        {
            string selectedFileName = string.Empty;
            // The file dialog allows several files, and each one goes through the same add path.
            if (!bNew)
            {
                string[] fileNames = SelectExistingFiles(type);
                if (fileNames == null)
                    return;

                foreach (var selectedfilename in fileNames)
                {
                    desiredName = Path.GetFileName(selectedfilename);
                    selectedFileName = selectedfilename;

                    // Computed before the add, so it names the same target path the add uses.
                    // Afterwards the name would be taken, and GenerateFileName would return a
                    // numbered one.
                    var newDesiredFileName = GenerateFileName(type, desiredName, false);
                    AddProjectBasicElements(parent, type, bNew, selectedFileName, desiredName, template);

                    //Check if we have import abapp from external site use
                    if (!string.IsNullOrEmpty(newDesiredFileName))
                        if (GetProjectDirectory() != Directory.GetParent(selectedfilename).Parent.FullName)
                            if (type == ProjectElementType.ApplicationBlock)
                            {
                                // Only application blocks taken from outside this project get
                                // their referenced blocks offered for import. That is the case
                                // when the file's grandparent folder is not the project directory.
                                // Example: C:\Other\Application Blocks\a.fza, whose grandparent
                                // C:\Other is a different project.
                                ImportApplicationblockElements(parent, selectedfilename, newDesiredFileName);
                            }

                }

            }
            else
            {
                AddProjectBasicElements(parent, type, bNew, selectedFileName, desiredName, template);
            }
        }

        /// <summary>
        /// Asks for the existing files of an element type to add; null when cancelled. The file
        /// dialog (WPF) stands apart from the methods that add, so that those run without it.
        /// </summary>
        private string[] SelectExistingFiles(ProjectElementType type)
        {
            // The dialog starts in the type's folder, which SelectTargetFolder creates when it is
            // missing.
            OpenFileDialog oDialog = new OpenFileDialog();
            oDialog.InitialDirectory = SelectTargetFolder(type);
            oDialog.Filter = SelectOpenFilter(type);
            oDialog.FilterIndex = 1;
            oDialog.RestoreDirectory = true;
            oDialog.Multiselect = true;
            // ShowDialog returns a nullable bool. Only an explicit false counts as cancel here.
            return oDialog.ShowDialog() == false ? null : oDialog.FileNames;
        }

        /// <summary>
        /// Loads the application block from its source path. It then offers to import the function
        /// blocks and data maps it references from the source project, and saves the block model
        /// over the copy in this project so its references follow any renamed files.
        /// </summary>
        private void ImportApplicationblockElements(IProjectItemViewModel parent, string fileName, string newDesiredFileName)
        {
            Guid appid = ModelProvider.LoadApplicationBlock(fileName);
            BrivoVia.Editors.Infrastructure.ABDefinition.ApplicationBlock appmodel = ModelProvider.GetApplicationBlockModel(appid);

            if (appmodel != null)
            {
                // Only function blocks whose TypeSource is "Project" are project files. Grouping
                // by Path keeps one entry for each distinct file.
                var selectedFuncionBlockPaths = appmodel.FunctionBlocks.Where(x => x.TypeSource == "Project").GroupBy(f => f.Path).Select(x => x.First()).ToList();
                // Every IO block is taken, with one entry for each distinct path.
                var selectedIoBlockPaths = appmodel.IOBlocks.GroupBy(f => f.Path).Select(x => x.First()).ToList();

                // A block that references no such files needs no question and no re-save.
                if (selectedFuncionBlockPaths.Count == 0 && selectedIoBlockPaths.Count == 0)
                    return;

                var functionBlockPaths = string.Join(Environment.NewLine, selectedFuncionBlockPaths.Select(x => x.Path));
                var functionBlocksInfo = selectedFuncionBlockPaths.Count > 0 ? $"{functionBlockPaths}" : "";

                var iOBlockPaths = string.Join(Environment.NewLine, selectedIoBlockPaths.Select(x => x.Path));
                var iOBlocksInfo = selectedIoBlockPaths.Count > 0 ? $"{iOBlockPaths}" : "";

                // The question lists the referenced file names, one per line, with the function
                // blocks first and then the IO blocks.
                var importResult = MessageService.AskYesNoQuestion($"{Path.GetFileName(fileName)} using these {Environment.NewLine}{functionBlocksInfo}{Environment.NewLine}{iOBlocksInfo}" +
                    $"  files.{Environment.NewLine}Do you want to import also these files?");
                // The source block sits in a type folder of its own project, so the grandparent
                // folder is that project's directory.
                var parentdir = Directory.GetParent(fileName).Parent;

                if (importResult)
                {
                    foreach (var element in selectedFuncionBlockPaths)
                    {
                        // Function blocks are read from the source project's Function Blocks
                        // folder, and IO blocks from its Data Maps folder, using the relative name
                        // stored in the block.
                        var path = Path.Combine(parentdir.FullName, FunctionBlocksF, element.Path);
                        ImportFunblockAndIoBlocksfile(appmodel, ProjectElementType.FunctionBlock, path, element.Path);
                    }
                    foreach (var element in selectedIoBlockPaths)
                    {
                        var path = Path.Combine(parentdir.FullName, DataMapsF, element.Path);
                        ImportFunblockAndIoBlocksfile(appmodel, ProjectElementType.DataMap, path, element.Path);
                    }

                    // Saved over the copy in this project, not over the source file. Any
                    // retargeted references are written with it.
                    appmodel.SaveToFile(newDesiredFileName);
                }

            }
        }

        /// <summary>
        /// Imports one referenced file into this project under the matching tree folder. Function
        /// blocks go under Project Library, then Scripts, then Function Blocks. Data maps go under
        /// Project Library, then Data Maps.
        /// </summary>
        private void ImportFunblockAndIoBlocksfile(BrivoVia.Editors.Infrastructure.ABDefinition.ApplicationBlock appmodel, ProjectElementType type, string filePath, string desiredName)
        {
            string parentName = SelectParentName(type);
           
            // The Project Library node is found by its name, ProgramF.
            var projectlibrary = _rootItem.ChildItems.FirstOrDefault(x => x.Name == ProgramF);
            var parent = type == ProjectElementType.FunctionBlock ? projectlibrary?.ChildItems.FirstOrDefault(x => x.Name == ScriptsF).
                         ChildItems.FirstOrDefault(y=>y.Name == parentName) :
                         projectlibrary?.ChildItems.FirstOrDefault(y => y.Name == parentName);

            // desiredName is the reference as stored in the block. The target is numbered when
            // that name is already used in this project.
            string fileName = GenerateFileName(type, desiredName, false);
            if (string.IsNullOrEmpty(fileName))
                return;

            // Example: with x.fbt already in the project, the target becomes x_1.fbt. The names x
            // and x_1 then differ, and references stored as x.fbt are changed to x_1.fbt.
            string desriredNameOnlyfn = Path.GetFileNameWithoutExtension(filePath);
            string onlyfn = Path.GetFileNameWithoutExtension(fileName);
            // If importing a function block or data map forced a numbered name, references in the
            // application block are retargeted to that name before it is saved.
            if (onlyfn != desriredNameOnlyfn)
            {
                (from x in appmodel.FunctionBlocks where x.Path == desiredName select x).ToList().ForEach(x => { x.Path = Path.GetFileName(fileName); });
                (from x in appmodel.IOBlocks where x.Path == desiredName select x).ToList().ForEach(x => { x.Path = Path.GetFileName(fileName); });
            }
            // The add computes the target name again. The model has not changed in between, so it
            // gets the same name as above.
            AddProjectBasicElements(parent, type, false, filePath, desiredName);
        }

        /// <summary>
        /// Creates one element: it picks a free target path, copies the source there, adds the tree
        /// item and the model entry, and publishes DocumentAdded and ProjectModified. Empty names
        /// or sources end it without any change.
        /// </summary>
        private void AddProjectBasicElements(IProjectItemViewModel parent, ProjectElementType type,
                bool bNew, string selectedFileName, string desiredName, string template = "")
        {
            string fileName = GenerateFileName(type, desiredName, false);
            if (string.IsNullOrEmpty(fileName))
                return;

            // The type's default template comes from ComponentResolver. A non-empty template
            // argument overrides it.
            string templateFile = SelectTemplateFile(type);
            if (!string.IsNullOrEmpty(template))
                templateFile = template;
            // A new element is copied from the template, an existing one from the file the user
            // selected.
            string sourceFile = !bNew ? selectedFileName : templateFile;
            if (string.IsNullOrEmpty(sourceFile))
                return;
            try
            {
                // An existing file at the target is replaced, because File.Copy does not
                // overwrite. A copy error is shown to the user and nothing is added.
                if (sourceFile != fileName)
                {
                    if (File.Exists(fileName))
                        File.Delete(fileName);
                    File.Copy(sourceFile, fileName);
                }
            }
            catch (Exception ex)
            {
                MessageService.ShowError(ex.Message);
                return;
            }

            string name = Path.GetFileNameWithoutExtension(fileName);
            if (string.IsNullOrEmpty(name))
                return;

            // The item is created under the given parent. Callers pass the type's folder node.
            var newElement = parent.CreateChild(type, false);
            newElement.Name = name;
            newElement.Tooltip = SelectElementTooltip(type);
            newElement.FilePath = fileName;
            // The model stores the path relative to the project directory.
            // UpdateConfigurationCombo reacts only for run environments.
            AddToProjectModel(newElement);
            UpdateConfigurationCombo(type);

            
            EventAggregator?.GetEvent<DocumentAdded>().Publish(new DocumentInfo { DocumentPath = fileName, DocumentType = type });
            EventAggregator?.GetEvent<ProjectModified>().Publish(true);

        }

        /// <summary>
        /// Records a new element in the model list that matches its type, with the tooltip as its
        /// comment and a relative path. Folder types and devices have no list and are left out.
        /// </summary>
        private void AddToProjectModel(IProjectItemViewModel newElement)
        {
            // An empty relative path, which happens when no project is loaded, leaves the model
            // unchanged.
            string relativePath = GetRelativePath(newElement.FilePath);
            if (string.IsNullOrEmpty(relativePath))
                return;

            // Each case adds one entry. Removal, rename and comment changes later find it again by
            // the same relative path.
            switch (newElement.ElementType)
            {
                case ProjectElementType.DataMap:
                    _currentProject.DataMaps.Add(new DataMap
                    {
                        ProjectElement = new ProjectElement
                        {
                            Name = newElement.Name,
                            Comment = newElement.Tooltip,
                            Path = relativePath
                        }
                    });
                    break;
                case ProjectElementType.ServiceContract:


                    _currentProject.ServiceInterfaces.Add(new ServiceInterface
                    {
                        ProjectElement = new ProjectElement
                        {
                            Name = newElement.Name,
                            Comment = newElement.Tooltip,
                            Path = relativePath
                        }
                    });
                    break;
                case ProjectElementType.ApplicationBlock:
                    _currentProject.ApplicationBlocks.Add(new ApplicationBlock
                    {
                        ProjectElement = new ProjectElement
                        {
                            Name = newElement.Name,
                            Comment = newElement.Tooltip,
                            Path = relativePath
                        }
                    });
                    break;
                case ProjectElementType.FunctionBlock:

                    _currentProject.FunctionBlocks.Add(new FunctionBlock
                    {
                        ProjectElement = new ProjectElement
                        {
                            Name = newElement.Name,
                            Comment = newElement.Tooltip,
                            Path = relativePath
                        }
                    });
                    break;
                case ProjectElementType.LuaLibrary:

                    _currentProject.LuaLibraries.Add(new LuaLibrary
                    {
                        ProjectElement = new ProjectElement
                        {
                            Name = newElement.Name,
                            Comment = newElement.Tooltip,
                            Path = relativePath
                        }
                    });
                    break;
                case ProjectElementType.RunEnvironment:
                    _currentProject.RunEnvironments.Add(new RunEnvironment
                    {
                        ProjectElement = new ProjectElement
                        {
                            Name = newElement.Name,
                            Comment = newElement.Tooltip,
                            Path = relativePath
                        }
                    });
                    break;
                // Folders and devices have no entry of their own in the project model.
                case ProjectElementType.RunEnvironments:
                case ProjectElementType.Device:
                case ProjectElementType.Devices:
                case ProjectElementType.Project:
                case ProjectElementType.Description:
                case ProjectElementType.Services:
                case ProjectElementType.DataMaps:
                case ProjectElementType.LuaLibraries:
                case ProjectElementType.Scripts:
                case ProjectElementType.ApplicationBlocks:
                case ProjectElementType.FunctionBlocks:
                case ProjectElementType.Program:
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Strips the project directory and one separator from the front of path. Example: project
        /// directory C:\P\Demo and path C:\P\Demo\Data Maps\a.map give Data Maps\a.map. path must
        /// lie inside the project directory.
        /// </summary>
        private string GetRelativePath(string path)
        {
            string projectReferencePath = GetProjectDirectory();
            if (projectReferencePath == null)
                return string.Empty;
            projectReferencePath = projectReferencePath + Path.DirectorySeparatorChar;
            // The prefix is removed by its length without checking its text, which is why path
            // must start with the project directory.
            return path.Remove(0, projectReferencePath.Length);
        }

        /// <summary>
        /// Builds the tree under the root in a fixed order. Description comes first, then Project
        /// Library (holding Data Maps, Application Blocks, and Scripts with Lua Libraries and
        /// Function Blocks), then System Builder. RenameBasicElement relies on the positions 1 and
        /// 2 of this order.
        /// </summary>
        private void LoadProjectItemsVm()
        {
            // The root is created only when RootItems is empty, which happens on the first load
            // and after UnloadProject. Later loads reuse it.
            if (RootItems.Count == 0)
            {
                // Time to create instances of the root element
                _rootItem = RootItemFactory.CreateExport().Value;
                _rootItem.Initialize(null, ProjectElementType.Project, false);
                // Add root element to the list of top level elements.
                RootItems.Add(_rootItem);
            }

            // In any case clear chain of children.
            _rootItem.ChildItems.Clear();

            // With no directory part, the tree is left with only the root and no children.
            string projectreferencePath = Path.GetDirectoryName(_currentProjectFileName);
            if (string.IsNullOrEmpty(projectreferencePath))
                return;

            string projectReferenceName = Path.GetFileNameWithoutExtension(_currentProjectFileName);
            if (string.IsNullOrEmpty(projectReferenceName))
                return;

            // The root is named after the project file, and its tooltip shows the project comment.
            _rootItem.ExternalRename(projectReferenceName);
            _rootItem.Tooltip = _currentProject.Comment;
            _rootItem.FilePath = _currentProjectFileName;

            // Create Description
            IProjectItemViewModel vmDescription = _rootItem.CreateChild(ProjectElementType.Description, false);
            // The Description node has no file path.
            vmDescription.Name = DescriptionF;
            vmDescription.Tooltip = DescriptionT;



            // Create head of program tree
            IProjectItemViewModel vmProgram = _rootItem.CreateChild(ProjectElementType.Program, false);
            // Project Library has no file path. Only leaf elements carry one.
            vmProgram.Name = ProgramF;
            vmProgram.Tooltip = ProgramT;

            // Data Maps is built from the model list, not from the files in the folder.
            IProjectItemViewModel vmMaps = vmProgram.CreateChild(ProjectElementType.DataMaps, false);
            vmMaps.Name = DataMapsF;
            vmMaps.Tooltip = DataMapsT;

            // One node is made for each model entry, in model order.
            foreach (DataMap map in _currentProject.DataMaps)
            {
                // The node name is the stored name without an extension.
                // Path.GetFileNameWithoutExtension returns null only for a null name, and such
                // entries are skipped.
                string mapName = Path.GetFileNameWithoutExtension(map.ProjectElement.Name);
                if (mapName == null)
                    continue;

                IProjectItemViewModel vmMap = vmMaps.CreateChild(ProjectElementType.DataMap, false);
                vmMap.Name = mapName;
                vmMap.Tooltip = map.ProjectElement.Comment;
                // The full path is the project directory joined with the stored relative path.
                // Example: C:\P\Demo and Data Maps\a.map give C:\P\Demo\Data Maps\a.map.
                vmMap.FilePath = Path.Combine(projectreferencePath, map.ProjectElement.Path);
            }

            IProjectItemViewModel appBlocks = vmProgram.CreateChild(ProjectElementType.ApplicationBlocks, false);
            appBlocks.Name = ApplicationBlocksF;
            appBlocks.Tooltip = ApplicationBlocksT;

            foreach (ApplicationBlock app in _currentProject.ApplicationBlocks)
            {
                string appName = Path.GetFileNameWithoutExtension(app.ProjectElement.Name);
                if (appName == null)
                    continue;

                IProjectItemViewModel vmApp = appBlocks.CreateChild(ProjectElementType.ApplicationBlock, false);
                vmApp.Name = appName;
                vmApp.Tooltip = app.ProjectElement.Comment;
                vmApp.FilePath = Path.Combine(projectreferencePath, app.ProjectElement.Path);
            }

            IProjectItemViewModel vmScripts = vmProgram.CreateChild(ProjectElementType.Scripts, false);
            vmScripts.Name = ScriptsF;
            vmScripts.Tooltip = ScriptsT;

            IProjectItemViewModel vmLuaLibs = vmScripts.CreateChild(ProjectElementType.LuaLibraries, false);
            vmLuaLibs.Name = LuaLibrariesF;
            vmLuaLibs.Tooltip = LuaLibrariesT;

            foreach (LuaLibrary app in _currentProject.LuaLibraries)
            {
                string luaLibName = Path.GetFileNameWithoutExtension(app.ProjectElement.Name);
                if (luaLibName == null)
                    continue;

                IProjectItemViewModel vmLuaLib = vmLuaLibs.CreateChild(ProjectElementType.LuaLibrary, false);
                vmLuaLib.Name = luaLibName;
                vmLuaLib.Tooltip = app.ProjectElement.Comment;
                vmLuaLib.FilePath = Path.Combine(projectreferencePath, app.ProjectElement.Path);
            }

            IProjectItemViewModel vmFunBlocks = vmScripts.CreateChild(ProjectElementType.FunctionBlocks, false);
            vmFunBlocks.Name = FunctionBlocksF;
            vmFunBlocks.Tooltip = FunctionBlocksT;

            foreach (FunctionBlock fun in _currentProject.FunctionBlocks)
            {
                string funName = Path.GetFileNameWithoutExtension(fun.ProjectElement.Name);
                if (funName == null)
                    continue;

                IProjectItemViewModel vmFunBlock = vmFunBlocks.CreateChild(ProjectElementType.FunctionBlock, false);
                vmFunBlock.Name = funName;
                vmFunBlock.Tooltip = fun.ProjectElement.Comment;
                vmFunBlock.FilePath = Path.Combine(projectreferencePath, fun.ProjectElement.Path);
            }


            // Create devices
            IProjectItemViewModel vmDevices = _rootItem.CreateChild(ProjectElementType.RunEnvironments, false);
            // The run environment folder; lookups elsewhere find it by its name, RunEnvironmentF.
            vmDevices.Name = RunEnvironmentF;
            vmDevices.Tooltip = RunEnvironmentT;

            // One child is made per run environment. Devices are added under them later by
            // LoadDevices.
            foreach (RunEnvironment run in _currentProject.RunEnvironments)
            {
                string runName = Path.GetFileNameWithoutExtension(run.ProjectElement.Name);
                if (runName == null)
                    continue;

                // Case-insensitive, so a stored "true" also marks the environment as active.
                bool isActive = string.Compare(run.IsActive, bool.TrueString, StringComparison.InvariantCultureIgnoreCase) == 0;

                IProjectItemViewModel vmDevice = vmDevices.CreateChild(ProjectElementType.RunEnvironment, false);
                vmDevice.Name = runName;
                vmDevice.Tooltip = run.ProjectElement.Comment;
                vmDevice.FilePath = Path.Combine(projectreferencePath, run.ProjectElement.Path);
                // The active environment gets its own icon. ConfigurationChangedHandler later
                // switches the icons when the default changes.
                vmDevice.IconType = isActive ? ProjectElementIconType.ActiveRunEnvironment : ProjectElementIconType.RunEnvironment;
            }

        }

        /// <summary>
        /// Removes the first model entry of the type whose relative path matches. A missing entry
        /// is ignored.
        /// </summary>
        private void RemoveFromProjectModel(ProjectElementType type, string filePath)
        {
            string relative = GetRelativePath(filePath);
            if (string.IsNullOrEmpty(relative))
                return;

            // Folders and devices have no model entry, so for those types nothing is removed.
            switch (type)
            {
                case ProjectElementType.DataMap:
                    {
                        var removeItem = _currentProject.DataMaps.FirstOrDefault(entry => entry.ProjectElement.Path == relative);
                        if (removeItem == null)
                            break;

                        _currentProject.DataMaps.Remove(removeItem);
                    }
                    break;
                case ProjectElementType.ServiceContract:
                    {
                        var removeItem = _currentProject.ServiceInterfaces.FirstOrDefault(entry => entry.ProjectElement.Path == relative);
                        if (removeItem == null)
                            break;

                        _currentProject.ServiceInterfaces.Remove(removeItem);
                    }
                    break;
                case ProjectElementType.ApplicationBlock:
                    {
                        var removeItem = _currentProject.ApplicationBlocks.FirstOrDefault(entry => entry.ProjectElement.Path == relative);
                        if (removeItem == null)
                            break;

                        _currentProject.ApplicationBlocks.Remove(removeItem);
                    }
                    break;
                case ProjectElementType.FunctionBlock:
                    {
                        var removeItem = _currentProject.FunctionBlocks.FirstOrDefault(entry => entry.ProjectElement.Path == relative);
                        if (removeItem == null)
                            break;

                        _currentProject.FunctionBlocks.Remove(removeItem);
                    }
                    break;
                case ProjectElementType.LuaLibrary:
                    {
                        var removeItem = _currentProject.LuaLibraries.FirstOrDefault(entry => entry.ProjectElement.Path == relative);
                        if (removeItem == null)
                            break;

                        _currentProject.LuaLibraries.Remove(removeItem);
                    }
                    break;
                case ProjectElementType.RunEnvironment:
                    {
                        // Only run environment removal publishes ProjectFileChanged from here,
                        // because the configuration list depends on them.
                        var removeItem = _currentProject.RunEnvironments.FirstOrDefault(entry => entry.ProjectElement.Path == relative);
                        if (removeItem != null)
                        {
                            _currentProject.RunEnvironments.Remove(removeItem);

                            EventAggregator?.GetEvent<ConfigurationChangedEvent>()?.Publish(
                            new ConfigurationInfo
                            {
                                EventType = ConfigurationEventType.ProjectFileChanged
                            });



                        }
                    }
                    break;
                case ProjectElementType.RunEnvironments:
                case ProjectElementType.Device:
                case ProjectElementType.Devices:
                case ProjectElementType.Project:
                case ProjectElementType.Description:
                case ProjectElementType.Services:
                case ProjectElementType.DataMaps:
                case ProjectElementType.LuaLibraries:
                case ProjectElementType.Scripts:
                case ProjectElementType.ApplicationBlocks:
                case ProjectElementType.FunctionBlocks:
                case ProjectElementType.Program:
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Moves the matching model entry to its new relative path and name. Both paths must lie
        /// inside the project directory.
        /// </summary>
        private void UpdateProjectItemName(ProjectElementType type, string filePath, string newPath, string newName)
        {
            string relative = GetRelativePath(filePath);
            if (string.IsNullOrEmpty(relative))
                return;

            // Both paths are converted before any change, so an empty result leaves the entry
            // untouched.
            string newrelative = GetRelativePath(newPath);
            if (string.IsNullOrEmpty(newrelative))
                return;

            switch (type)
            {
                case ProjectElementType.DataMap:
                    {
                        var item = _currentProject.DataMaps.FirstOrDefault(entry => entry.ProjectElement.Path == relative);
                        if (item == null)
                            break;

                        item.ProjectElement.Path = newrelative;
                        item.ProjectElement.Name = newName;
                    }
                    break;
                case ProjectElementType.ServiceContract:
                    {
                        var item = _currentProject.ServiceInterfaces.FirstOrDefault(entry => entry.ProjectElement.Path == relative);
                        if (item == null)
                            break;

                        item.ProjectElement.Path = newrelative;
                        item.ProjectElement.Name = newName;
                    }
                    break;
                case ProjectElementType.ApplicationBlock:
                    {
                        var item = _currentProject.ApplicationBlocks.FirstOrDefault(entry => entry.ProjectElement.Path == relative);
                        if (item == null)
                            break;

                        item.ProjectElement.Path = newrelative;
                        item.ProjectElement.Name = newName;
                    }
                    break;
                case ProjectElementType.FunctionBlock:
                    {
                        var item = _currentProject.FunctionBlocks.FirstOrDefault(entry => entry.ProjectElement.Path == relative);
                        if (item == null)
                            break;

                        item.ProjectElement.Path = newrelative;
                        item.ProjectElement.Name = newName;
                    }
                    break;
                case ProjectElementType.LuaLibrary:
                    {
                        var item = _currentProject.LuaLibraries.FirstOrDefault(entry => entry.ProjectElement.Path == relative);
                        if (item == null)
                            break;

                        item.ProjectElement.Path = newrelative;
                        item.ProjectElement.Name = newName;
                    }
                    break;
                case ProjectElementType.RunEnvironment:
                    {
                        var item = _currentProject.RunEnvironments.FirstOrDefault(entry => entry.ProjectElement.Path == relative);
                        if (item == null)
                            break;

                        item.ProjectElement.Path = newrelative;
                        item.ProjectElement.Name = newName;

                    }
                    break;
                case ProjectElementType.RunEnvironments:
                case ProjectElementType.Device:
                case ProjectElementType.Devices:
                case ProjectElementType.Project:
                case ProjectElementType.Description:
                case ProjectElementType.Services:
                case ProjectElementType.DataMaps:
                case ProjectElementType.LuaLibraries:
                case ProjectElementType.Scripts:
                case ProjectElementType.ApplicationBlocks:
                case ProjectElementType.FunctionBlocks:
                case ProjectElementType.Program:
                    break;
                default:
                    break;
            }


            // ProjectModified is published even when no entry matched.
            EventAggregator?.GetEvent<ProjectModified>().Publish(true);
        }

        /// <summary>
        /// Sets the stored comment of the first model entry of the type whose relative path
        /// matches.
        /// </summary>
        private void UpdateProjectItemComment(ProjectElementType type, string filePath, string newComment)
        {
            string relative = GetRelativePath(filePath);
            if (string.IsNullOrEmpty(relative))
                return;

            switch (type)
            {
                case ProjectElementType.DataMap:
                    {
                        var item = _currentProject.DataMaps.FirstOrDefault(entry => entry.ProjectElement.Path == relative);
                        if (item == null)
                            break;

                        item.ProjectElement.Comment = newComment;
                    }
                    break;
                case ProjectElementType.ServiceContract:
                    {
                        var item = _currentProject.ServiceInterfaces.FirstOrDefault(entry => entry.ProjectElement.Path == relative);
                        if (item == null)
                            break;

                        item.ProjectElement.Comment = newComment;
                    }
                    break;
                case ProjectElementType.ApplicationBlock:
                    {
                        var item = _currentProject.ApplicationBlocks.FirstOrDefault(entry => entry.ProjectElement.Path == relative);
                        if (item == null)
                            break;

                        item.ProjectElement.Comment = newComment;
                    }
                    break;
                case ProjectElementType.FunctionBlock:
                    {
                        var item = _currentProject.FunctionBlocks.FirstOrDefault(entry => entry.ProjectElement.Path == relative);
                        if (item == null)
                            break;

                        item.ProjectElement.Comment = newComment;
                    }
                    break;
                case ProjectElementType.LuaLibrary:
                    {
                        var item = _currentProject.LuaLibraries.FirstOrDefault(entry => entry.ProjectElement.Path == relative);
                        if (item == null)
                            break;
        
                        item.ProjectElement.Comment = newComment;
                    }
                    break;
                case ProjectElementType.RunEnvironment:
                    {
                        var item = _currentProject.RunEnvironments.FirstOrDefault(entry => entry.ProjectElement.Path == relative);
                        if (item == null)
                            break;

                        item.ProjectElement.Comment = newComment;
                    }
                    break;
                case ProjectElementType.RunEnvironments:
                case ProjectElementType.Device:
                case ProjectElementType.Devices:
                case ProjectElementType.Project:
                case ProjectElementType.Description:
                case ProjectElementType.Services:
                case ProjectElementType.DataMaps:
                case ProjectElementType.LuaLibraries:
                case ProjectElementType.Scripts:
                case ProjectElementType.ApplicationBlocks:
                case ProjectElementType.FunctionBlocks:
                case ProjectElementType.Program:
                    break;
                default:
                    break;
            }
        }


        /// <summary>
        /// Returns element.FilePath when a sibling under the same parent has that path, and "" when
        /// none does. The loop keeps the last match.
        /// </summary>
        public string CopyProjectElement(IProjectItemViewModel element)
        {
            string result = "";
            // Equals is called on each sibling's FilePath, so every sibling needs a non-null path.
            foreach (IProjectItemViewModel vmEntry in
                       element.Parent.ChildItems.Where(vmEntry => vmEntry.FilePath.Equals(element.FilePath)))
            {
                result = vmEntry.FilePath;
            }

            return result;
        }
        /// <summary>
        /// Removes the element in this order: the tree item, DocumentRemoved, the model entry, a
        /// project save, the configuration update, ProjectModified, and finally the file unless
        /// keepFile is set.
        /// </summary>
        public void RemoveProjectElement(IProjectItemViewModel element, bool keepFile)
        {
            // Only the first sibling with the same path is removed, and Lua Libraries folder items
            // are never matched.
            foreach (IProjectItemViewModel vmEntry in
                    element.Parent.ChildItems.Where(vmEntry => vmEntry.ElementType != ProjectElementType.LuaLibraries && vmEntry.FilePath.Equals(element.FilePath)))
            {
                element.Parent.ChildItems.Remove(vmEntry);
                break;
            }

            // Published before the model entry and the file go away, while the path still names an
            // existing file.
            EventAggregator?.GetEvent<DocumentRemoved>().Publish(new DocumentInfo { DocumentPath = element.FilePath, DocumentType = element.ElementType });
            RemoveFromProjectModel(element.ElementType, element.FilePath);
            // The save happens before the file is deleted, so a failed delete still leaves the
            // element out of the project file.
            SaveProject();
            UpdateConfigurationCombo(element.ElementType);
            EventAggregator?.GetEvent<ProjectModified>().Publish(true);

            // With keepFile set, the file stays on disk and only leaves the project.
            if (keepFile)
                return;

            try
            {
                File.Delete(element.FilePath);
            }
            catch (Exception e)
            {
                MessageService.ShowError(e.Message);
            }
        }


        /// <summary>
        /// Renames project element.
        /// </summary>
        /// <param name="parent">
        /// Parent project item.
        /// </param>
        /// <param name="type">
        /// Type of element being renamed.
        /// </param>
        /// <param name="filePath">
        /// Path of element.
        /// </param>
        /// <param name="value">
        /// New file name.
        /// </param>
        /// <param name="outPath">
        /// New path of element.
        /// </param>
        /// <returns>
        /// The value indicating if the operation was successful.
        /// </returns>
        public bool RenameElement(IProjectItemViewModel parent, ProjectElementType type, string filePath, string value, ref string outPath)
        {
            // Devices live in run environment files, so a rename here changes nothing and reports
            // success.
            if (type == ProjectElementType.Device)
                return true;

            // After a successful rename, the project is saved and ProjectReName carries the old
            // and new paths.
            bool result = RenameBasicElement(parent, type, filePath, value, ref outPath);
            if (result)
            {
                SaveProject();
                EventAggregator?.GetEvent<ProjectReName>()?.Publish(
                    new ProjectElementInfo
                    {
                        NewFilePath = outPath,
                        DocumentType = type,
                        OldFilePath = filePath
                    });
            }
            return result;
        }

        /// <summary>
        /// Used when only a type and a path are known. The parent tree folder is looked up by name
        /// before the shared rename runs.
        /// </summary>
        public bool RenameProjectElement(ProjectElementType type, string filePath, string value, ref string outPath)
        {
            string parentName = SelectParentName(type);
            // The parent folder is found by name under Project Library, under its Scripts folder
            // (function blocks, Lua libraries) or under the root (run environments); types without
            // such a folder yield no parent and false.
            var projectlibrary = _rootItem.ChildItems.FirstOrDefault(item => item.Name == ProgramF);
            var parent = projectlibrary?.ChildItems.FirstOrDefault(item => item.Name == parentName)
                ?? projectlibrary?.ChildItems.FirstOrDefault(item => item.Name == ScriptsF)?.ChildItems.FirstOrDefault(item => item.Name == parentName)
                ?? _rootItem.ChildItems.FirstOrDefault(item => item.Name == parentName);

            if (parent == null)
                return false;

            // The project is saved only after a successful rename.
            bool result = RenameBasicElement(parent, type, filePath, value, ref outPath);
            if (result)
                SaveProject();
            // A project rename publishes no ProjectReName, because RenameBasicElement has already
            // published DocumentRenamed for it.
            if (type != ProjectElementType.Project && result)
                EventAggregator?.GetEvent<ProjectReName>()?.Publish(
                    new ProjectElementInfo
                    {
                        NewFilePath = outPath,
                        DocumentType = type,
                        OldFilePath = filePath
                    });

            return result;
        }
        /// <summary>
        /// Checks the new name, moves the file, and then updates the tree, the model and the
        /// listeners. For the project itself, it also moves the project folder and rebases every
        /// item path. It returns false on a refused name or a failed move, with the error shown.
        /// </summary>
        private bool RenameBasicElement(IProjectItemViewModel parent, ProjectElementType type, string filePath, string value, ref string outPath)
        {
            // Function block and service contract names must be unique across the whole resolver
            // scope, not just among siblings. A non-empty file from GetFileForType means the name
            // is taken.
            if (type == ProjectElementType.FunctionBlock || type == ProjectElementType.ServiceContract)
            {
                if (ComponentResolver.GetFileForType(value, type) != string.Empty)
                {
                    MessageService.ShowError("Element with name - " + value + " already defined.");
                    return false;
                }
            }

            // The check compares siblings of the same type, ignoring case. With no parent, this
            // check is skipped.
            if (parent != null &&
                    parent.ChildItems.Where(sibling => sibling.ElementType == type)
                    .Any(sibling => string.Equals(sibling.Name, value, StringComparison.OrdinalIgnoreCase)))
            {
                MessageService.ShowError("Element with name - " + value + " already exist in project.");

                return false;

            }
            // The old extension is kept and any extension in value is dropped. Example:
            // C:\P\Demo\Data Maps\a.map renamed with value b.txt gives b.map, so the new path is
            // C:\P\Demo\Data Maps\b.map.
            string extension = Path.GetExtension(filePath);
            string directory = Path.GetDirectoryName(filePath);
            string fileName = Path.GetFileNameWithoutExtension(value);
            string changedName = Path.ChangeExtension(fileName, extension);
            if (extension == null || directory == null || fileName == null)
            {
                return false;
            }

            // The file stays in its own folder, and only the name changes.
            string newPath = Path.Combine(directory, changedName);

            try
            {
                // File.Move throws when the target exists, which is shown as an error and leaves
                // the tree and model unchanged.
                File.Move(filePath, newPath);
            }
            catch (Exception ex)
            {
                MessageService.ShowError(ex.Message);

                return false;
            }


            // Renaming the project renames the .fz file first and then the project folder.
            // Example: C:\P\Demo\Demo.fz renamed to New gives C:\P\Demo\New.fz, then folder
            // C:\P\New and project file C:\P\New\New.fz.
            if (type == ProjectElementType.Project)
            {
                FileInfo fileInfo = new FileInfo(filePath);
                // The new folder is a sibling of the old one and takes the new name without an
                // extension.
                string newdirectory = Path.Combine(fileInfo.Directory.Parent.FullName, fileName);
                string newFilePath = Path.Combine(newdirectory, changedName);

                try
                {
                    // Directory.Move throws when the target folder exists.
                    Directory.Move(directory, newdirectory);
                }
                catch (Exception ex)
                {
                    MessageService.ShowError(ex.Message);

                    return false;
                }

                // The root path and _currentProjectFileName now point at the moved file, so
                // GetProjectDirectory and GetRelativePath use the new folder.
                _rootItem.FilePath = newFilePath;
                _currentProjectFileName = newFilePath;
                // ChildItems[2] is the System Builder node and ChildItems[1] is Project Library,
                // following the order LoadProjectItemsVm creates them in. Each run environment is
                // rebased together with its device nodes.
                foreach (var serviceitem in _rootItem.ChildItems[2].ChildItems)
                {
                    UpdateChildPathName(serviceitem, newdirectory);
                }
                // Items under Project Library are rewritten from one level down, the folders under
                // Scripts through their elements. UpdateChildPathName keeps just the last folder
                // name and the file name, so each path must sit directly inside a folder of the
                // project directory.
                foreach (var programitem in _rootItem.ChildItems[1].ChildItems)
                {
                    foreach (var childitem in programitem.ChildItems)
                    {
                        UpdateChildPathName(childitem, newdirectory);
                    }
                }

                EventAggregator?.GetEvent<DocumentRenamed>().Publish(new DocumentInfo { DocumentPath = filePath, DocumentType = type, NewPath = newFilePath });
                outPath = newFilePath;
                return true;
            }

            // Only the first matching sibling is renamed, and Lua Libraries folder items are never
            // matched.
            var foundElement = parent?.ChildItems.Where(vmEntry => vmEntry.ElementType != ProjectElementType.LuaLibraries && vmEntry.FilePath.Equals(filePath));
            if (foundElement != null)
                foreach (var vmEntry in foundElement)
                {
                    vmEntry.ExternalRename(value);
                    vmEntry.FilePath = newPath;
                    break;
                }

            // The model is looked up by the old relative path. It stores the new relative path and
            // the name without an extension.
            UpdateProjectItemName(type, filePath, newPath, fileName);
            UpdateConfigurationCombo(type);

            EventAggregator?.GetEvent<DocumentRenamed>().Publish(new DocumentInfo { DocumentPath = filePath, DocumentType = type, NewPath = newPath });
            EventAggregator?.GetEvent<ProjectModified>().Publish(true);

            outPath = newPath;
            return true;
        }

        /// <summary>
        /// Rebases a tree item onto a new project directory while keeping its immediate folder.
        /// Example: C:\P\Old\Data Maps\a.map with new directory C:\P\New gives C:\P\New\Data
        /// Maps\a.map. The item's children (a folder's elements, a run environment's devices) are
        /// rebased too; a folder has no file of its own.
        /// </summary>
        private void UpdateChildPathName(IProjectItemViewModel item, string newDirectory)
        {
            // Children are rebased first. Items without a file path, such as folders, only pass
            // the rebase on to their children.
            foreach (var child in item.ChildItems)
                UpdateChildPathName(child, newDirectory);
            if (item.FilePath == null)
                return;

            FileInfo fileInfo = new FileInfo(item.FilePath);
            string fileName = fileInfo.Name;
            string dirname = fileInfo.Directory.Name;

            string changedPath = Path.Combine(dirname, fileName);
            item.FilePath = Path.Combine(newDirectory, changedPath);

        }

        /// <summary>
        /// Renames project element comment.
        /// </summary>
        /// <param name="parent">
        /// Parent project item.
        /// </param>
        /// <param name="elementType">
        /// Type of element with comment.
        /// </param>
        /// <param name="filePath">
        /// Path of element.
        /// </param>
        /// <param name="value">
        /// New comment.
        /// </param>
        public void UpdateComment(IProjectItemViewModel parent, ProjectElementType elementType, string filePath, string value)
        {
            // The project comment goes into the model only. It is written to disk at the next
            // save.
            if (elementType == ProjectElementType.Project)
            {
                _currentProject.Comment = value;
                return;
            }

            // Only the first sibling with the same path gets the new tooltip. The model comment is
            // then updated, and the project is saved.
            foreach (IProjectItemViewModel vmEntry in parent.ChildItems.Where(vmEntry => vmEntry.FilePath.Equals(filePath)))
            {
                vmEntry.Tooltip = value;
                break;
            }

            UpdateProjectItemComment(elementType, filePath, value);
            SaveProject();
        }
        /// <summary>
        /// Gets list of specific type project files.
        /// </summary>
        /// <param name="type">
        /// The type of file list requested.
        /// </param>
        public List<string> GetProjectFiles(ProjectElementType type)
        {
            // Returns full paths. For most types they come from the model lists, but for data maps
            // they come from the .map files found in the Data Maps folder on disk. Folder types
            // give an empty list.
            if (_currentProject == null)
                return new List<string>();

            switch (type)
            {
                case ProjectElementType.Device:
                    return _currentProject.Devices.Select(dev => GetFullPath(dev.ProjectElement.Path)).ToList();

                // Reads the disk, not the model. GetMapsDirectory creates the folder when it is
                // missing, and the single-element Path.Combine just returns that folder.
                case ProjectElementType.DataMap:
                    return Directory.GetFiles(Path.Combine(new[] { GetMapsDirectory() }), @"*.map").ToList();

                case ProjectElementType.ServiceContract:
                    return _currentProject.ServiceInterfaces.Select(si => GetFullPath(si.ProjectElement.Path))
                        .ToList();

                case ProjectElementType.ApplicationBlock:
                    return _currentProject.ApplicationBlocks.Select(app => GetFullPath(app.ProjectElement.Path))
                        .ToList();

                case ProjectElementType.FunctionBlock:
                    return
                        _currentProject.FunctionBlocks.Select(fb => GetFullPath(fb.ProjectElement.Path)).ToList();

                case ProjectElementType.LuaLibrary:
                    return _currentProject.LuaLibraries.Select(lua => GetFullPath(lua.ProjectElement.Path)).ToList();

                case ProjectElementType.RunEnvironment:
                    return _currentProject.RunEnvironments.Select(config => GetFullPath(config.ProjectElement.Path))
                        .ToList();

                case ProjectElementType.RunEnvironments:
                case ProjectElementType.Description:
                case ProjectElementType.Project:
                case ProjectElementType.Devices:
                case ProjectElementType.DataMaps:
                case ProjectElementType.LuaLibraries:
                case ProjectElementType.Scripts:
                case ProjectElementType.Services:
                case ProjectElementType.ApplicationBlocks:
                case ProjectElementType.FunctionBlocks:
                case ProjectElementType.Program:
                    break;
                default:
                    break;
            }
            return new List<string>();
        }

        /// <summary>
        /// Joins the project directory with a stored relative path. It needs a loaded project,
        /// because Path.Combine throws on a null directory.
        /// </summary>
        private string GetFullPath(string relativepath)
        {
            string result = Path.Combine(GetProjectDirectory(), relativepath);
            return  !string.IsNullOrEmpty(result) ? result : string.Empty;
        }

        /// <summary>
        /// Gets list of run configuration names.
        /// </summary>
        public List<string> GetConfigurations()
        {
            // Names in model order. The ?. only matters if the model is null, which does not
            // happen after construction.
            return _currentProject?.RunEnvironments.Select(conf => conf.ProjectElement.Name).ToList();
        }

        /// <summary>
        /// Gets the active configuration name.
        /// </summary>
        /// <returns>
        /// Returns name of active configuration.
        /// </returns>
        public string GetActiveConfiguration()
        {
            // Returns the name of the first run environment whose IsActive is exactly "True". It
            // returns an empty string when none is active.
            if (_currentProject == null)
                return null;

            var conf =
                _currentProject.RunEnvironments.FirstOrDefault(config => config.IsActive == bool.TrueString);
            if (conf == null)
                return string.Empty;
            return conf.ProjectElement.Name;
        }
        #endregion
        #region Private helpers


        /// <summary>
        /// Generate full path to new file
        /// </summary>
        /// <param name="type">
        /// Type of project element.
        /// </param>
        /// <param name="desiredName">
        /// Path to new element file.
        /// </param>
        /// <param name="withFolder">
        /// Insert elemnt file to its own folder if true
        /// </param>
        private string GenerateFileName(ProjectElementType type, string desiredName, bool withFolder)
        {
            // An empty desiredName falls back to the type's default file name. Example: DataMap
            // gives DataMap.map.
            var fileName = desiredName == string.Empty ? SelectDefaultFileName(type) : desiredName;
            if (string.IsNullOrEmpty(fileName))
                return string.Empty;

            string rootName = Path.GetFileNameWithoutExtension(fileName);
            string targetFolder = SelectTargetFolder(type);
            if (string.IsNullOrEmpty(targetFolder))
                return string.Empty;

            // The names taken are the file names of the type's current project files, without
            // folders.
            List<string> avaiableFiles = GetProjectFiles(type).Select(Path.GetFileName).ToList();
            // A free name is used as it is, without checking the disk. Callers delete any file at
            // the target before copying.
            if (!avaiableFiles.Contains(fileName))
            {
                if (withFolder)
                    fileName = rootName + Path.DirectorySeparatorChar + fileName;
                return Path.Combine(targetFolder, fileName);
            }

            string testPath;
            string testName;
            int index = 1;

            // Numbering starts at 1 and continues until a name is neither among the project files
            // nor on disk. Example: with DataMap.map taken and DataMap_1.map on disk, the result
            // is DataMap_2.map.
            do
            {
                string numberedName = rootName + "_" + index;
                testName = numberedName + Path.GetExtension(fileName);
                testPath = Path.Combine(targetFolder, withFolder ? numberedName + Path.DirectorySeparatorChar + testName : testName);
                index++;
            }
            while (avaiableFiles.Contains(testName) || File.Exists(testPath));

            return testPath;
        }

        /// <summary>
        /// Returns the project directory plus folderName and creates that folder when it is
        /// missing.
        /// </summary>
        private string GetProjectFolder(string folderName)
        {
            // Plain concatenation. With no project loaded, the directory part is null and the
            // result is just a separator plus folderName.
            string folder = Path.GetDirectoryName(_currentProjectFileName) + Path.DirectorySeparatorChar + folderName;
            if (!Directory.Exists(folder))
                Directory.CreateDirectory(folder);
            return folder;
        }

        /// <summary>
        /// Maps an element type to the name of its tree folder. The rename and import lookups
        /// search the tree with this name.
        /// </summary>
        private static string SelectParentName(ProjectElementType type)
        {
            switch (type)
            {
                case ProjectElementType.Device:
                    return DevicesF;
                case ProjectElementType.DataMap:
                    return DataMapsF;
                case ProjectElementType.ServiceContract:
                    return ServicesF;
                case ProjectElementType.ApplicationBlock:
                    return ApplicationBlocksF;
                case ProjectElementType.FunctionBlock:
                    return FunctionBlocksF;
                case ProjectElementType.LuaLibrary:
                    return LuaLibrariesF;
                case ProjectElementType.RunEnvironment:
                    return RunEnvironmentF;
                default:
                    return string.Empty;
            }
        }
        /// <summary>
        /// The tooltip given to a newly added element, which is stored as its model comment.
        /// </summary>
        private static string SelectElementTooltip(ProjectElementType type)
        {
            switch (type)
            {
                case ProjectElementType.Device:
                    return "Project device";
                case ProjectElementType.DataMap:
                    return "Project data map";
                case ProjectElementType.ServiceContract:
                    return "Project service contract";
                case ProjectElementType.ApplicationBlock:
                    return "Project application block";
                case ProjectElementType.FunctionBlock:
                    return "Project function block";
                case ProjectElementType.LuaLibrary:
                    return "Project lua library";
                case ProjectElementType.RunEnvironment:
                    return "Project run environment";
                default:
                    return string.Empty;
            }
        }

        /// <summary>
        /// File dialog filters as pairs of a description and a pattern. The type's own extension
        /// comes first, and FilterIndex 1 selects it.
        /// </summary>
        private static string SelectOpenFilter(ProjectElementType type)
        {
            switch (type)
            {
                case ProjectElementType.Device:
                    return "Device files (*.fzd)|*.fzd|All files (*.*)|*.*";
                case ProjectElementType.DataMap:
                    return "DataMap files (*.map)|*.map|All files (*.*)|*.*";
                case ProjectElementType.ServiceContract:
                    return "Service Contract files (*.fzc)|*.fzc|All files (*.*)|*.*";
                case ProjectElementType.ApplicationBlock:
                    return "Application files (*.fza)|*.fza|All files (*.*)|*.*";
                case ProjectElementType.FunctionBlock:
                    return "Function block files (*.fbt)|*.fbt|All files (*.*)|*.*";
                case ProjectElementType.LuaLibrary:
                    return "Lua files (*.Lua)|*.Lua|All files (*.*)|*.*";
                case ProjectElementType.RunEnvironment:
                    return "Run environment files (*.fze)|*.fze|All files (*.*)|*.*";
                default:
                    return string.Empty;
            }
        }

        /// <summary>
        /// Maps an element type to its folder on disk, creating the folder. Folder types return
        /// empty, which makes GenerateFileName fail.
        /// </summary>
        private string SelectTargetFolder(ProjectElementType type)
        {
            switch (type)
            {
                case ProjectElementType.Device:
                    return GetProjectFolder(DevicesF);
                case ProjectElementType.LuaLibrary:
                    return GetProjectFolder(LuaLibrariesF);
                case ProjectElementType.DataMap:
                    return GetProjectFolder(DataMapsF);
                case ProjectElementType.ServiceContract:
                    return GetProjectFolder(ServicesF);
                case ProjectElementType.ApplicationBlock:
                    return GetProjectFolder(ApplicationBlocksF);
                case ProjectElementType.FunctionBlock:
                    return GetProjectFolder(FunctionBlocksF);
                case ProjectElementType.RunEnvironment:
                    return GetProjectFolder(RunEnvironmentF);
                case ProjectElementType.Project:
                case ProjectElementType.Program:
                case ProjectElementType.Services:
                case ProjectElementType.ApplicationBlocks:
                case ProjectElementType.FunctionBlocks:
                case ProjectElementType.Scripts:
                case ProjectElementType.DataMaps:
                case ProjectElementType.LuaLibraries:
                case ProjectElementType.Devices:
                case ProjectElementType.RunEnvironments:
                case ProjectElementType.Empty:
                    return string.Empty;
                // Any ProjectElementType value not listed above throws here.
                default:
                    throw new ArgumentOutOfRangeException(nameof(type), type, null);
            }
        }

        /// <summary>
        /// Default file names for new elements when the dialog gives no name. Numbering in
        /// GenerateFileName keeps them unique.
        /// </summary>
        private static string SelectDefaultFileName(ProjectElementType type)
        {
            switch (type)
            {
                case ProjectElementType.Device:
                    return "Device.fzd";
                case ProjectElementType.DataMap:
                    return "DataMap.map";
                case ProjectElementType.ServiceContract:
                    return "ServiceContract.fzc";
                case ProjectElementType.ApplicationBlock:
                    return "ApplicationBlock.fza";
                case ProjectElementType.FunctionBlock:
                    return "FunctionBlock.fbt";
                case ProjectElementType.LuaLibrary:
                    return "LuaLibrary.lua";
                case ProjectElementType.RunEnvironment:
                    return "RunEnvironment.fze";
                default:
                    return string.Empty;
            }
        }

        /// <summary>
        /// Template files come from ComponentResolver. The template is the copy source for a new
        /// element of that type.
        /// </summary>
        private string SelectTemplateFile(ProjectElementType type)
        {
            switch (type)
            {
                case ProjectElementType.Device:
                    return ComponentResolver.TemplateDevice;
                case ProjectElementType.DataMap:
                    return ComponentResolver.TemplateMapping;
                case ProjectElementType.ApplicationBlock:
                    return ComponentResolver.TemplateApplication;
                case ProjectElementType.FunctionBlock:
                    return ComponentResolver.TemplateFunctionBlock;
                case ProjectElementType.RunEnvironment:
                    return ComponentResolver.TemplateRunEnvironment;
                case ProjectElementType.ServiceContract:
                    return ComponentResolver.TemplateServiceContract;
                case ProjectElementType.LuaLibrary:
                    return ComponentResolver.TemplateLuaLibrary;
                default:
                    return string.Empty;
            }
        }

        /// <summary>
        /// The command parameter must be a ProjectElementType. Any other parameter, and any type
        /// other than Project or ApplicationBlock, is ignored.
        /// </summary>
        private void NewHandler(object type)
        {
            if (!(type is ProjectElementType eType))
                return;

            switch (eType)
            {
                case ProjectElementType.Project:
                    RunNewProjectDialog();
                    break;
                case ProjectElementType.ApplicationBlock:
                    // A new application block goes into the open project; with none open there is
                    // no tree to add it to and no project file to save it in.
                    if (IsProjectOpen)
                        RunNewApplicationDialog();
                    break;
            }

        }

        private void RunNewProjectDialog()
        {
            // The view model is set up before the dialog is resolved, so the new window shows the
            // project variant.
            SelectSourceViewModel.Setup(ProjectElementType.Project);
            var dialog = Dependency.Resolve<SelectSource>();


            dialog.ShowDialog();

            if (dialog.DialogResult == null || dialog.DialogResult == false)
                return;

            // TemplatePath is the template folder, and GetProjectFileName gives the full path of
            // the new .fz file.
            NewProject(SelectSourceViewModel.TemplatePath, SelectSourceViewModel.GetProjectFileName());
        }

        /// <summary>
        /// Creates a project from a template folder and opens it, as the new-project dialog
        /// answered: a folder that already holds a project is refused, one that holds other files
        /// is emptied only when the user agrees, the open documents are closed first, then the
        /// folder is emptied and filled from the template.
        /// </summary>
        public void NewProject(string templatePath, string filename)
        {
            // The folder checks run inside the try block. An exception there is logged, and the
            // method goes on to close the documents and create the project.
            try
            {
                string projectdirname = Path.GetDirectoryName(filename);
                if (string.IsNullOrEmpty(projectdirname))
                    return;

                // Check if selected project directory doesn't include project file (*.fz)
                if (Directory.GetFiles(projectdirname, "*.fz", SearchOption.TopDirectoryOnly).Length > 0)
                {
                    MessageService.ShowError("The project cannot be created because another project already exists in the folder: \n" + projectdirname);
                    return;
                }

                // The folder is emptied before the template is copied, so other files in it are
                // deleted only when the user agrees.
                if (Directory.EnumerateFileSystemEntries(projectdirname).Any() &&
                    !MessageService.AskYesNoQuestion("The folder is not empty and all its files will be deleted: \n" + projectdirname + "\nDo you want to continue?", "Folder not empty"))
                {
                    return;
                }
            }
            catch (Exception e)
            {
                // Only the message is logged. The project is still created afterwards.
                LoggerService.LogError(e.Message);
            }


            // A cancelled close ends project creation. Nothing on disk has been changed by then.
            if (!DocumentManager.CloseAllDocuments())
            {
                GC.Collect();
                GC.WaitForPendingFinalizers();
                return;
            }

            // The new project is opened only when the template was copied. Otherwise an error is
            // shown.
            if (CreateFromTemplate(templatePath, filename))
            {
                LoadProject(filename);
            }
            else
            {
                MessageService.ShowError("Failed to create new project");
            }
        }

        /// <summary>
        /// Adds a new application block, made from the file the dialog chose as its template, to
        /// the Application Blocks folder of the open project.
        /// </summary>
        private void RunNewApplicationDialog()
        {
            SelectSourceViewModel.Setup(ProjectElementType.ApplicationBlock);
            var dialog = Dependency.Resolve<SelectSource>();

            dialog.ShowDialog();

            if (dialog.DialogResult == null || dialog.DialogResult == false)
                return;

            var app = _rootItem.ChildItems.FirstOrDefault(item => item.Name == ProgramF)?.ChildItems
                        .FirstOrDefault(item => item.Name == ApplicationBlocksF);

            if (app == null)
                return;

            // The provided name always gets the .fza extension. Example: Pump.txt gives Pump.fza.
            var newDesiredPath = Path.GetFileNameWithoutExtension(SelectSourceViewModel.ProvidedName);
            newDesiredPath = newDesiredPath + ".fza";

            // bNew is true, so the template-copy path runs with MainFile as its source.
            AddProjectBasicElement(app, ProjectElementType.ApplicationBlock, true, newDesiredPath, SelectSourceViewModel.MainFile);

            SaveProject();
        }

        /// <summary>
        /// Open documents are saved first, so the exported files hold the current edits.
        /// </summary>
        private void ProjectExportHandler()
        {
            DocumentManager.SaveAllDocuments();
            SaveProjectAsTemplate();
        }

        /// <summary>
        /// A non-null parameter must be a project file path. Without one, the user picks the file.
        /// </summary>
        private void OpenHandler(object obj)
        {
            // ProjectOpenEvent is published before any file is chosen, even when the user then
            // cancels.
            EventAggregator.GetEvent<ProjectOpenEvent>().Publish();

            if (obj != null)
            {
                // The cast throws when the parameter is not a string.
                OpenProject((string)obj);
            }
            else
            {
                string projectFile = SelectProjectFile();
                if (projectFile == null)
                    return;

                OpenProject(projectFile);
            }



        }

        /// <summary>
        /// Asks for the project file to open; null when cancelled. The file dialog (WPF) stands
        /// apart from the open handler, so that opening a given file runs without it.
        /// </summary>
        private string SelectProjectFile()
        {
            OpenFileDialog openFileDialog = new OpenFileDialog();
            openFileDialog.Filter = "BrivoVia project file (*.fz)|*.fz|All files (*.*)|*.*";
            openFileDialog.FilterIndex = 1;
            openFileDialog.RestoreDirectory = true;

            // With a project loaded, the result is the project directory plus a trailing
            // separator. With none loaded, it is a bare separator, and the dialog keeps its
            // default start folder.
            string projectFolder = GetProjectFolder(string.Empty);
            // Compares against a one-character separator string, which is the result when no
            // project is loaded.
            if (projectFolder != new string(Path.DirectorySeparatorChar, 1))
            {
                openFileDialog.InitialDirectory = projectFolder;
            }

            return openFileDialog.ShowDialog() == false ? null : openFileDialog.FileName;
        }

        /// <summary>
        /// Opens the given project file. LoadProject returns false for a missing or unreadable
        /// file, which leaves no project open.
        /// </summary>
        private void OpenProject(string projectFile)
        {
            // A cancelled close of the open documents keeps the current project.
            if (!DocumentManager.CloseAllDocuments())
                return;

            // The return value is not checked. IsProjectOpen shows whether the load succeeded.
            LoadProject(projectFile);
        }

        /// <summary>
        /// Handles only SetDefaultConfiguration. The named run environment becomes active and every
        /// other one inactive, in both the model and the tree icons.
        /// </summary>
        private void ConfigurationChangedHandler(ConfigurationInfo obj)
        {
            if (_loading)
                return;

            // Other event types, including those this service publishes itself, are ignored here.
            if (obj.EventType == ConfigurationEventType.SetDefaultConfiguration)
            {
                foreach (RunEnvironment config in _currentProject.RunEnvironments)
                {
                    if (config.ProjectElement.Name == obj.Name)
                    {
                        // An environment that is already active changes nothing and publishes
                        // nothing. The others are still set to inactive.
                        if (config.IsActive != bool.TrueString)
                        {
                            if (!_loading)
                                EventAggregator?.GetEvent<ProjectModified>().Publish(true);

                            config.IsActive = bool.TrueString;
                            string path = Path.Combine(GetProjectDirectory(), config.ProjectElement.Path);
                            if (string.IsNullOrEmpty(path))
                                return;

                            EventAggregator?.GetEvent<ConfigurationChangedEvent>()?.Publish(
                            new ConfigurationInfo
                            {
                                EventType = ConfigurationEventType.ActiveConfiguration,
                                Path = path,
                                Name = config.ProjectElement.Name
                            });
                        }
                    }
                    else
                    {
                        // Run environments with other names are switched off, so at most one stays
                        // active when names are unique.
                        config.IsActive = bool.FalseString;
                    }
                }

                // The System Builder tree node is found by its name. Its children get their icons
                // set to match the new default.
                var parent = _rootItem.ChildItems.FirstOrDefault(item => item.Name == RunEnvironmentF);
                if (parent == null)
                    return;

                foreach (IProjectItemViewModel vmConfig in parent.ChildItems)
                {
                    // Icons follow the event's name, whether or not a model entry matched it.
                    vmConfig.IconType = vmConfig.Name == obj.Name
                        ? ProjectElementIconType.ActiveRunEnvironment
                        : ProjectElementIconType.RunEnvironment;
                }
            }
        }

        /// <summary>
        /// Only changes to run environments affect the configuration list. Other element types
        /// return at once.
        /// </summary>
        private void UpdateConfigurationCombo(ProjectElementType type)
        {
            if (type != ProjectElementType.RunEnvironment)
                return;

            EventAggregator?.GetEvent<ConfigurationChangedEvent>()?.Publish(
                    new ConfigurationInfo
                    {
                        EventType = ConfigurationEventType.ProjectFileChanged
                    });

            // When the last run environment is gone, listeners are told that no configuration is
            // active.
            if (GetProjectFiles(ProjectElementType.RunEnvironment).Count == 0)
                EventAggregator?.GetEvent<ConfigurationChangedEvent>()?.Publish(
                    new ConfigurationInfo
                    {
                        EventType = ConfigurationEventType.ActiveConfiguration,
                        Path = null
                    });
        }

        /// <summary>
        /// Creates new project based on template
        /// </summary>
        /// <param name="templateDirectory">
        /// Path to project template
        /// </param>
        /// <param name="projectFileName">
        /// Path to new project file
        /// </param>
        private static bool CreateFromTemplate(string templateDirectory, string projectFileName)
        {
            // Empties the target folder, copies the template folder into it, and renames the first
            // .fz file found at its top level to the requested project file name.
            if (string.IsNullOrWhiteSpace(projectFileName))
                return false;

            string directoryPath = Path.GetDirectoryName(projectFileName);

            if (templateDirectory == null || directoryPath == null)
                return false;

            // Delete all files in directory
            DirectoryClear(directoryPath);

            // Copy all files from template to new directory
            DirectoryCopy(templateDirectory, directoryPath, true);

            // Rename new project file
            var destinationDir = new DirectoryInfo(directoryPath);
            // Only the top level is searched. Example: a template holding Base.fz, for target
            // C:\P\Demo\Demo.fz, has Base.fz moved to Demo.fz.
            var fileInfo = destinationDir.EnumerateFiles("*.fz").FirstOrDefault();

            // if project file was not found return true as a project was succesfully copied
            if (fileInfo == null)
                return true;

            try
            {
                // File.Move throws when the target exists, and that is reported as failure.
                File.Move(fileInfo.FullName, projectFileName);
            }
            catch (Exception)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Copies the files of sourceDirName into destDirName, overwriting existing ones, and
        /// copies subfolders too when copySubDirs is set. A missing source folder copies nothing.
        /// </summary>
        private static void DirectoryCopy(string sourceDirName, string destDirName, bool copySubDirs)
        {
            // Get the subdirectories for the specified directory.
            var dir = new DirectoryInfo(sourceDirName);

            // A missing source is not an error. For example, an export of a project without a
            // Services folder simply skips that folder.
            if (!dir.Exists)
                return;

            var dirs = dir.GetDirectories();

            if (!Directory.Exists(destDirName))
            {
                Directory.CreateDirectory(destDirName);
            }

            // Get the files in the directory and copy them to the new location.
            var files = dir.GetFiles();
            foreach (var file in files)
            {
                var temppath = Path.Combine(destDirName, file.Name);
                // The true argument overwrites files that already exist at the destination.
                file.CopyTo(temppath, true);
            }

            // If copying subdirectories, copy them and their contents to new location.
            if (copySubDirs == false)
                return;

            // Each subfolder is copied recursively into a folder of the same name under the
            // destination.
            foreach (var subdir in dirs)
            {
                var temppath = Path.Combine(destDirName, subdir.Name);
                DirectoryCopy(subdir.FullName, temppath, true);
            }
        }

        /// <summary>
        /// Deletes every file and subfolder inside dirName but keeps dirName itself. The folder
        /// must exist, because GetFiles throws otherwise.
        /// </summary>
        private static void DirectoryClear(string dirName)
        {
            var dirInfo = new DirectoryInfo(dirName);

            var files = dirInfo.GetFiles();
            foreach (var file in files)
            {
                file.Delete();
            }

            var dirs = dirInfo.GetDirectories();
            foreach (var dir in dirs)
            {
                // Each subfolder is emptied before it is deleted, because DirectoryInfo.Delete
                // without arguments only removes empty folders.
                DirectoryClear(dir.FullName);
                dir.Delete();
            }

        }

        #endregion private helpers
    }
}
