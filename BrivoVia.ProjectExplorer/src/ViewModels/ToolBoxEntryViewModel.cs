using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using BrivoVia.Infrastructure.Common;
using BrivoVia.Infrastructure.Events.Toolbox;
using BrivoVia.Infrastructure.Interfaces;
using Prism.Events;
using Prism.Mvvm;

namespace BrivoVia.ProjectExplorer.ViewModels
{
    /// <summary>
    /// One entry of the toolbox: a folder (ToolBox, ToolBoxTray) whose entries are read from its
    /// Path on the first expansion, or a file that can be dragged into an editor. Until it is
    /// loaded a folder holds one Empty entry, so that the tree offers to expand it; setting Loaded
    /// to false and IsExpanded again reads the folder anew.
    /// </summary>
    public class ToolBoxEntryViewModel : BindableBase, IToolInfo
    {
        private readonly IEventAggregator _eventAggregator;
        private readonly IModelProvider _modelProvider;
        private string _name;
        private string _path;
        private bool _isVisible = true;
        private bool _isExpanded;
        private bool _isEnabled = true;
        private bool _isSelected;

        public ToolBoxEntryViewModel(IEventAggregator eventAggregator, IModelProvider modelProvider, ToolBoxEntryType entryType)
        {
            _eventAggregator = eventAggregator;
            _modelProvider = modelProvider;
            EntryType = entryType;
            SubFoldersAndFiles = new ObservableCollection<ToolBoxEntryViewModel>();
        }

        public ToolBoxEntryType EntryType { get; }

        public string Name
        {
            get => _name;
            set => SetProperty(ref _name, value);
        }

        /// <summary>
        /// The folder or file of the entry. A folder entry that is not loaded shows an expander.
        /// </summary>
        public string Path
        {
            get => _path;
            set
            {
                SetProperty(ref _path, value);
                if (IsFolder && !Loaded && SubFoldersAndFiles.Count == 0)
                    SubFoldersAndFiles.Add(new ToolBoxEntryViewModel(_eventAggregator, _modelProvider, ToolBoxEntryType.Empty));
            }
        }

        public ObservableCollection<ToolBoxEntryViewModel> SubFoldersAndFiles { get; }

        /// <summary>
        /// True once the entries are in SubFoldersAndFiles, read from Path or added by hand.
        /// </summary>
        public bool Loaded { get; set; }

        public bool IsVisible
        {
            get => _isVisible;
            set => SetProperty(ref _isVisible, value);
        }

        public bool IsEnabled
        {
            get => _isEnabled;
            set => SetProperty(ref _isEnabled, value);
        }

        /// <summary>
        /// Expanding a folder that is not loaded reads its entries, even when it is already
        /// expanded.
        /// </summary>
        public bool IsExpanded
        {
            get => _isExpanded;
            set
            {
                if (value && !Loaded)
                    Load();
                SetProperty(ref _isExpanded, value);
            }
        }

        /// <summary>
        /// Selecting an entry tells the toolbox which description to show.
        /// </summary>
        public bool IsSelected
        {
            get => _isSelected;
            set
            {
                if (SetProperty(ref _isSelected, value) && value)
                    _eventAggregator?.GetEvent<ToolBoxSelectionChanged>().Publish(
                        new ToolboxSelectionInfo { ItemType = EntryType, SourceFile = IsFolder ? null : Path });
            }
        }

        private bool IsFolder => EntryType == ToolBoxEntryType.ToolBox || EntryType == ToolBoxEntryType.ToolBoxTray;

        // IToolInfo: function blocks go to application blocks, contracts to device services, the
        // other element files to the editors that take them.
        public ApplicationToolType ToolType
        {
            get
            {
                switch (EntryType)
                {
                    case ToolBoxEntryType.Basic:
                    case ToolBoxEntryType.Composite:
                    case ToolBoxEntryType.Adapter:
                        return ApplicationToolType.FunctionBlock;
                    case ToolBoxEntryType.ServiceContract:
                    case ToolBoxEntryType.Extension:
                        return ApplicationToolType.ServiceProvider;
                    case ToolBoxEntryType.ApplicationBlock:
                        return ApplicationToolType.ApplicationBlock;
                    case ToolBoxEntryType.Device:
                        return ApplicationToolType.Device;
                    case ToolBoxEntryType.Map:
                        return ApplicationToolType.Map;
                    default:
                        return ApplicationToolType.None;
                }
            }
        }

        public string SourceFile => Path;

        public string ToolName => Name;

        /// <summary>
        /// Reads the folder: its subfolders, then the element files it holds. Other files (such as
        /// the .html descriptions beside the elements) are not entries.
        /// </summary>
        private void Load()
        {
            SubFoldersAndFiles.Clear();
            Loaded = true;
            if (!Directory.Exists(Path))
                return;

            foreach (var folder in Directory.GetDirectories(Path).OrderBy(dir => dir))
            {
                SubFoldersAndFiles.Add(new ToolBoxEntryViewModel(_eventAggregator, _modelProvider, ToolBoxEntryType.ToolBoxTray)
                    { Name = System.IO.Path.GetFileName(folder), Path = folder });
            }

            foreach (var file in Directory.GetFiles(Path).OrderBy(file => file))
            {
                var type = EntryTypeOf(file);
                if (type == ToolBoxEntryType.Empty)
                    continue;
                SubFoldersAndFiles.Add(new ToolBoxEntryViewModel(_eventAggregator, _modelProvider, type)
                    { Name = System.IO.Path.GetFileNameWithoutExtension(file), Path = file });
            }
        }

        private static ToolBoxEntryType EntryTypeOf(string file)
        {
            switch (System.IO.Path.GetExtension(file).ToLowerInvariant())
            {
                case ".fbt":
                    return ToolBoxEntryType.Basic;
                case ".fzc":
                    return ToolBoxEntryType.ServiceContract;
                case ".fza":
                    return ToolBoxEntryType.ApplicationBlock;
                case ".fzd":
                    return ToolBoxEntryType.Device;
                case ".map":
                    return ToolBoxEntryType.Map;
                default:
                    return ToolBoxEntryType.Empty;
            }
        }
    }
}
