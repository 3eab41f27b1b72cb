/*
 * Backs the toolbox window: it exposes the shared tree from ToolboxManagerService, shows or hides
 * branches to suit the active editor or document, and fills a description panel for the selected
 * entry. A device editor shows the Extensions tray under BrivoVia Runtime, and an application
 * block editor shows the Standard Library function blocks. Other editors, some document kinds and
 * having no documents open hide every top-level entry. A selection sets an HTML description file,
 * a title, and the entry's source path relative to one of two runtime folders. The branch logic
 * matches entries by the names and child order that ToolboxManagerService builds.
 */
namespace BrivoVia.ProjectExplorer.ViewModels
{
    using System;
    using System.Collections.ObjectModel;
    using System.ComponentModel.Composition;
    using System.IO;

    using BrivoVia.Infrastructure.Common;
    using BrivoVia.Infrastructure.Events.Toolbox;
    using BrivoVia.Infrastructure.Interfaces;
    using BrivoVia.ProjectExplorer.Services;
    using NorvaRio.Interfaces;
    using NorvaRio.ViewModels;
    using Prism.Events;
    using Infrastructure.Events;

    /// <summary>
    /// The tool box view model.
    /// </summary>
    [Export, PartCreationPolicy(CreationPolicy.Shared)]
    public class ToolBoxViewModel : ToolItemViewModel
    {
        private const string SerializationIdText = "ToolboxWindow";

        private const string FunctionBlock = "Function Block";

        private const string ServiceInterface = "Service Interface";

        private const string NoElementSelected = "No element selected";

        /// <summary>
        /// Owner of the toolbox tree; ToolBoxes reads through to it, so the first read here builds
        /// the tree.
        /// </summary>
        private readonly ToolboxManagerService _tbms;

        private readonly IComponentResolver _icmp;

        /// <summary>
        /// Used only for its open-document count in OnActiveChanged.
        /// </summary>
        private readonly IDocumentManager _documentManager;

        //No need to have the whole path for identifying extensions or fb runtimes location
        //in the doc HTML. Discarding that extra path info in the doc explorer.
        private readonly string _fzFolder;

        /// <summary>
        /// Parent of FbrtFbFolder, stripped from source paths in the same way as _fzFolder; null
        /// when that folder has no parent.
        /// </summary>
        private readonly string _fbrtFolder;

        private string _descriptionTitle;

        private string _descriptionDetails;

        /// <summary>
        /// Description page shown in the panel: DescriptionHome with no selection, the entry's
        /// sibling .html file, or DescriptionNotAvailable.
        /// </summary>
        private string _descriptionFile;

        /// <summary>
        /// Gets or sets the description title.
        /// </summary>
        public string DescriptionTitle
        {
            get => this._descriptionTitle;

            set => this.SetProperty(ref this._descriptionTitle, value);
        }

        /// <summary>
        /// Gets or sets the description details.
        /// </summary>
        public string DescriptionDetails
        {
            get => this._descriptionDetails;

            set => this.SetProperty(ref this._descriptionDetails, value);
        }

        /// <summary>
        /// Gets or sets the description file.
        /// </summary>
        public string DescriptionFile
        {
            get => _descriptionFile;

            set => this.SetProperty(ref this._descriptionFile, value);
        }

        /// <summary>
        /// Gets the tool boxes.
        /// </summary>
        public ObservableCollection< ToolBoxEntryViewModel> ToolBoxes => _tbms.ToolBoxes;

        /// <summary>
        /// Initializes a new instance of the <see cref="ToolBoxViewModel"/> class.
        /// </summary>
        /// <param name="eventAggregator">
        /// The event aggregator service
        /// </param>
        /// <param name="icmp">
        /// The component resolver service.
        /// </param>
        [ImportingConstructor]
        public ToolBoxViewModel(IEventAggregator eventAggregator,
            ToolboxManagerService toolboxManagerService,
            IComponentResolver icmp,
             IDocumentManager documentManager)
        {
            _tbms = toolboxManagerService;
            _icmp = icmp;
            _documentManager = documentManager;
        
            this.DefaultDockSide = ToolItemDockSide.Right;
            this.SerializationId = SerializationIdText;
            this.State = ToolItemState.Floating;
            this.Title = "Toolbox";
            // Starts in the no-selection state that OnToolboxSelectionChanged also returns to for
            // other entry types.
            this.DescriptionFile = icmp.DescriptionHome;
            this.DescriptionTitle = NoElementSelected;
            if (eventAggregator != null)
            {
                eventAggregator.GetEvent<ToolBoxSelectionChanged>().Subscribe(this.OnToolboxSelectionChanged);
            }
            eventAggregator.GetEvent<EDocumentActive>().Subscribe(ActiveDocumentChangedHandler);

            eventAggregator.GetEvent<Infrastructure.Events.Toolbox.ToolBoxSelectionOnActiveEditor>().Subscribe(OnActiveEditorHandler);

            //Trim the last folder from the full path
            DirectoryInfo fzInfo = new DirectoryInfo(_icmp.FzFbFolder);
            // Keeps the parent of FzFbFolder, e.g. C:\rt\Lib\Function Blocks gives C:\rt\Lib, so
            // details show the path from that level down; a root folder has no parent and leaves
            // _fzFolder null.
            if(fzInfo.Parent != null)
            {
                _fzFolder = fzInfo.Parent.FullName;
            }

            DirectoryInfo fbRtInfo = new DirectoryInfo(_icmp.FbrtFbFolder);
            if (fbRtInfo.Parent != null)
            {
                _fbrtFolder = fbRtInfo.Parent.FullName;
            }
        }
        /// <summary>
        /// Ignores deactivation notices; on activation a device editor gets the service provider
        /// view, an application block editor the function block view, and any other editor hides
        /// all top-level entries.
        /// </summary>
        public void OnActiveEditorHandler(EditorInfo editorInfo)
        {
            if (editorInfo.IsActive)
            {
                switch (editorInfo.EditorName)
                {
                    case ActiveEditorType.Device:
                        ServiceProviderSelection(ToolBoxes);
                        break;
                    case ActiveEditorType.AppBlockEditor:
                        FuntionBlockSelection(ToolBoxes);
                        break;
                    default:
                        HideToolBoxItems(ToolBoxes);
                        break;
                }
            }
        }

        private void ActiveDocumentChangedHandler(Infrastructure.Events.EDocumentActivePayload obj)
        {
            // Only documents becoming active matter; the four kinds below hide the toolbox, and
            // every other kind leaves visibility unchanged.
            if (!obj.Active)
                return;

            switch (obj.DocumentType)
            {
                case DocumentType.ApplicationBlockMonitor:
                case DocumentType.ServiceInterface:
                case DocumentType.Text:
                case DocumentType.Mapping:
                    HideToolBoxItems(ToolBoxes);
                    break;
            }
        }

        public override void OnActiveChanged()
        {
            // With no documents open the top-level entries are hidden, on both activation and
            // deactivation; without a document manager this check is skipped.
            if (_documentManager != null && _documentManager.NumberofDoucmentsOpened == 0)
                HideToolBoxItems(ToolBoxes);

            base.OnActiveChanged();
        }

        /// <summary>
        /// Hides only top-level entries; nested IsVisible and IsExpanded values are kept, and the
        /// two selection methods set them again.
        /// </summary>
        private void HideToolBoxItems(ObservableCollection<ToolBoxEntryViewModel> _ToolBoxes)
        {
            foreach (var root in _ToolBoxes)
            {
                root.IsVisible = false;
            }
        }

        /// <summary>
        /// Shows and expands Runtimes and, when its first child is BrivoVia Runtime, that child
        /// too, then hides Extensions and shows and expands Standard Library. SubFoldersAndFiles[0]
        /// must exist; ToolboxManagerService adds BrivoVia Runtime as the only child.
        /// </summary>
        private void FuntionBlockSelection(ObservableCollection<ToolBoxEntryViewModel> _ToolBoxes)
        {
            foreach (var root in _ToolBoxes)
            {
                if (root.Name == "Runtimes")
                {
                    root.IsVisible = true;
                    root.IsExpanded = true;
                    if (root.SubFoldersAndFiles[0].Name == "BrivoVia Runtime")
                    {
                        root.SubFoldersAndFiles[0].IsVisible = true;
                        root.SubFoldersAndFiles[0].IsExpanded = true;
                        foreach (var child in root.SubFoldersAndFiles[0].SubFoldersAndFiles)
                        {
                            if (child.Name == "Extensions")
                            {
                                child.IsVisible = false;
                            }
                            if (child.Name == "Standard Library")
                            {
                                child.IsVisible = true;
                                child.IsExpanded = true;

                                // Looks for Function Blocks among Standard Library's direct
                                // children; no match leaves that level untouched.
                                foreach (var subchild in child.SubFoldersAndFiles)
                                {
                                    if (subchild.Name == "Function Blocks")
                                    {
                                        subchild.IsVisible = true;
                                        subchild.IsExpanded = true;
                                        foreach (var subsubchild in child.SubFoldersAndFiles)
                                        {
                                            subsubchild.IsExpanded = true;
                                        }
                                    }

                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Device-editor counterpart of FuntionBlockSelection: Extensions is expanded, enabled and
        /// shown, and Standard Library is hidden, with the same first-child precondition.
        /// </summary>
        private void ServiceProviderSelection(ObservableCollection<ToolBoxEntryViewModel> _ToolBoxes)
        {
            foreach (var root in _ToolBoxes)
            {
                if (root.Name == "Runtimes")
                {
                    root.IsVisible = true;
                    root.IsExpanded = true;
                    if (root.SubFoldersAndFiles[0].Name == "BrivoVia Runtime")
                    {
                        root.SubFoldersAndFiles[0].IsVisible = true;
                        root.SubFoldersAndFiles[0].IsExpanded = true;
                        foreach (var child in root.SubFoldersAndFiles[0].SubFoldersAndFiles)
                        {
                            if (child.Name == "Extensions")
                            {
                                child.IsExpanded = true;
                                child.IsEnabled = true;
                                child.IsVisible = true;
                            }
                            if (child.Name == "Standard Library")
                            {
                                child.IsVisible = false;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Toolbox selection change handler.
        /// </summary>
        /// <param name="info">
        /// The information.
        /// </param>
        private void OnToolboxSelectionChanged(ToolboxSelectionInfo info)
        {
            //We need to handle only when selected entry is a service interface or function block
            if (info.ItemType == ToolBoxEntryType.Basic
               || info.ItemType == ToolBoxEntryType.ServiceContract
               || info.ItemType == ToolBoxEntryType.Extension)
            {
                // Looks for a page beside the source file with the extension swapped, e.g.
                // Timer.fbt becomes Timer.html in the same folder, and falls back to
                // DescriptionNotAvailable when it is missing.
                string htmlPath = Path.ChangeExtension(info.SourceFile, "html");
                DescriptionFile = File.Exists(htmlPath) ? htmlPath : _icmp.DescriptionNotAvailable;

                //Now read the interface details of the item.
                string sbName = Path.GetFileNameWithoutExtension(htmlPath);

                // Basic entries are labelled as function blocks; both service kinds share the
                // service interface label.
                string itemType = (info.ItemType == ToolBoxEntryType.Basic)
                    ? FunctionBlock
                    : ServiceInterface;
                // The name comes from the html path, which keeps the source file's base name, so a
                // Basic entry from Timer.fbt gets the title Function Block : Timer.
                DescriptionTitle = itemType + " : " + sbName;
            }
            else
            {
                // Any other entry type resets the panel to the no-selection title and home page.
                DescriptionTitle = NoElementSelected;
                DescriptionFile = _icmp.DescriptionHome;
            }

            //Also let us identify from which path we are picking the function block or service provider from. and update.
            if(string.IsNullOrEmpty(info.SourceFile))
            {
                // With no source file there is no path to show, so the details are cleared.
                DescriptionDetails = string.Empty;
                return;
            }

            // _fzFolder is tested first, so a source under both folders is shown relative to it;
            // StartsWith here is culture-sensitive and case-sensitive.
            if (info.SourceFile.StartsWith(_fzFolder))
            {
                // E.g. _fzFolder C:\rt\Lib and source C:\rt\Lib\Function Blocks\Timer.fbt leave
                // \Function Blocks\Timer.fbt, which becomes Function Blocks->Timer.fbt; Replace
                // removes every occurrence of the folder text, not only the prefix.
                DescriptionDetails = info.SourceFile.Replace(_fzFolder, string.Empty);

                //Dont want to see this "/" or "\" in the beginning
                DescriptionDetails = DescriptionDetails.TrimStart(Path.DirectorySeparatorChar);
                // Backslashes become arrows; forward slashes stay as they are.
                DescriptionDetails = DescriptionDetails.Replace("\\", "->");

                return;
            }
            if (info.SourceFile.StartsWith(_fbrtFolder))
            {
                // The same trimming for sources under _fbrtFolder.
                DescriptionDetails = info.SourceFile.Replace(_fbrtFolder, string.Empty);

                //Dont want to see this "/" or "\" in the beginning
                DescriptionDetails = DescriptionDetails.TrimStart(Path.DirectorySeparatorChar);
                DescriptionDetails = DescriptionDetails.Replace("\\", "->");

                return;
            }

            // Sources under neither folder show no details.
            DescriptionDetails = string.Empty;
        }
    }
}
