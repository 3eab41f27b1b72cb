/*
 * Builds and holds the one toolbox tree shared through MEF. The first read of ToolBoxes creates a
 * Runtimes root whose only child, BrivoVia Runtime, holds an Extensions tray followed by a
 * Standard Library tray, and every read returns that same collection. The imported services are
 * filled in by MEF only after the constructor, so the tree is built on first access instead. The
 * Extensions tray is kept in a field so that an OptionsChangedEvent can point it at the current
 * setting and mark it unloaded. ToolBoxViewModel shows and hides branches by the entry names and
 * child order built here.
 */
namespace BrivoVia.ProjectExplorer.Services
{
    using System;
    using System.Collections.ObjectModel;
    using System.ComponentModel.Composition;
    using System.IO;
    using System.Linq;

    using BrivoVia.Infrastructure.Common;
    using BrivoVia.Infrastructure.Events;
    using BrivoVia.Infrastructure.Events.ProjectExplorer;
    using BrivoVia.Infrastructure.Interfaces;
    using BrivoVia.ProjectExplorer.ViewModels;

    using Prism.Events;

    /// <summary>
    /// Do not let other components to directly manipulate. Holds the entries of the tool box.
    /// </summary>
    [Export, PartCreationPolicy(CreationPolicy.Shared)]
    public class ToolboxManagerService
    {
        /// <summary>
        /// Top-level toolbox entries, created once in the constructor and handed out by reference
        /// from ToolBoxes, so callers see later additions.
        /// </summary>
        private readonly ObservableCollection<ToolBoxEntryViewModel> _toolboxes;

        /// <summary>
        /// Entry names compared with ordinal, case-sensitive ==; the Runtimes, BrivoVia Runtime and
        /// Extensions names must equal the literals ToolBoxViewModel tests.
        /// </summary>
        private const string Devices = "Devices";

        private const string Services = "Services";

        private const string DataMaps = "Data Maps";

        private const string FunctionBlocks = "Function Blocks";

        private const string ApplicationBlocks = "Application Blocks";

        private const string Runtimes = "Runtimes";

        private const string Fzrt = "BrivoVia Runtime";

        private const string Extensions = "Extensions";

        /// <summary>
        /// Extensions tray built in LoadRuntimes and updated in place by ReloadExtensions.
        /// </summary>
        private ToolBoxEntryViewModel _extensions;


        #region Imports

        /// <summary>
        /// MEF sets these property imports after construction, so none may be used from the
        /// constructor.
        /// </summary>
        [Import]
        private IComponentResolver ComponentResolver { get; set; }

        [Import]
        private IExtensionsService ExtensionsService { get; set; }

        [Import]
        private IEventAggregator EventAggregator { get; set; }

        [Import]
        private IModelProvider ModelProvider { get; set; }

        [Import]
        private ISettingsProvider SettingsProvider { get; set; }

        #endregion Imports

        /// <summary>
        /// Gets the runtimes for the tool box.
        /// </summary>
        public ObservableCollection<ToolBoxEntryViewModel> ToolBoxes
        {
            get
            {
                // A non-empty list means the tree exists already; LoadRuntimes adds exactly one
                // root, so it runs again only if the list has been emptied.
                if (this._toolboxes.Count != 0)
                {
                    return _toolboxes;
                }

                this.LoadRuntimes();
                return _toolboxes;
            }
        }

        public ToolboxManagerService()
        {
            _toolboxes = new ObservableCollection<ToolBoxEntryViewModel>();
        }

        /// <summary>
        /// Picks the first top-level entry whose Name equals the constant for the document's
        /// element type; returns null for any other type or when no top-level entry has that name.
        /// </summary>
        private ToolBoxEntryViewModel GetEntryFor(DocumentInfo documentInfo)
        {
            switch (documentInfo.DocumentType)
            {
                case ProjectElementType.Device:
                    {
                        return
                            this._toolboxes.FirstOrDefault(
                                item => item.Name == ToolboxManagerService.Devices);

                    }
                case ProjectElementType.ApplicationBlock:
                    {
                        return
                            this._toolboxes.FirstOrDefault(
                                item => item.Name == ToolboxManagerService.ApplicationBlocks);

                    }
                case ProjectElementType.FunctionBlock:
                    {
                        return
                            this._toolboxes.FirstOrDefault(
                                item => item.Name == ToolboxManagerService.FunctionBlocks);

                    }
                case ProjectElementType.DataMap:
                    {
                        return
                            this._toolboxes.FirstOrDefault(
                                item => item.Name == ToolboxManagerService.DataMaps);

                    }
                case ProjectElementType.ServiceContract:
                    {
                        return
                            this._toolboxes.FirstOrDefault(
                                item => item.Name == ToolboxManagerService.Services);

                    }
                default:
                    return null;
            }
        }

        /// <summary>
        /// Constructs the tool box.
        /// </summary>
        private void LoadRuntimes()
        {
           
            #region Standard/Installed Runtimes

            // Runtimes root at the resolver's runtimes folder, or with a null Path when no
            // resolver was imported.
            var runtimesEntry = new ToolBoxEntryViewModel(EventAggregator,
                ModelProvider,
                ToolBoxEntryType.ToolBox) { Name = ToolboxManagerService.Runtimes, Path = ComponentResolver?.RuntimesFolder };

            // Clear out our master list or any subsequent runtime entries if they exist.
            runtimesEntry.SubFoldersAndFiles.Clear();

            // BrivoVia Runtime node, added as the first and only child of Runtimes;
            // ToolBoxViewModel reads it as SubFoldersAndFiles[0].
            var fzrtEntryModel = new ToolBoxEntryViewModel(EventAggregator,
                ModelProvider,
                ToolBoxEntryType.ToolBox) { Name = ToolboxManagerService.Fzrt, Path = ComponentResolver?.FzRuntimeFolder };

            fzrtEntryModel.SubFoldersAndFiles.Clear();

            //Build the Extensions
            _extensions = new ToolBoxEntryViewModel(EventAggregator,
                ModelProvider,
                ToolBoxEntryType.ToolBoxTray)
            { Name = ToolboxManagerService.Extensions, Path = this.SettingsProvider.ReadString("MelrevioPath", "") };
            // Added before Standard Library, so the children are Extensions then Standard Library;
            // its Path comes from the MelrevioPath setting.
            fzrtEntryModel.SubFoldersAndFiles.Add(_extensions);

            //Build the Standard Library
            //Standard library may not have function blocks Folder. In that case just show empty folder
            var standardLibrary = new ToolBoxEntryViewModel(EventAggregator,
                ModelProvider,
                ToolBoxEntryType.ToolBoxTray)
            { Name = "Standard Library", Path = Path.Combine(ComponentResolver.FzRuntimeFolder, "Standard Library") };
            // Standard Library is a fixed subfolder of the runtime folder, e.g. FzRuntimeFolder
            // C:\rt gives C:\rt\Standard Library; like Extensions it is not marked Loaded here.
            fzrtEntryModel.SubFoldersAndFiles.Add(standardLibrary);
            // Only the two nodes whose children are added here by hand are marked Loaded.
            fzrtEntryModel.Loaded = true;

           //Adding Extensions/StdLibrary to runtimes node
           runtimesEntry.SubFoldersAndFiles.Add(fzrtEntryModel);
           runtimesEntry.Loaded = true;
            _toolboxes.Add(runtimesEntry);
            // Subscribed only after _extensions is assigned, so ReloadExtensions always finds the
            // tray set.
            EventAggregator.GetEvent<OptionsChangedEvent>().Subscribe(ReloadExtensions);
            #endregion

        }

        /// <summary>
        /// Re-reads the MelrevioPath setting into the existing Extensions tray and clears Loaded;
        /// the tray keeps its place in the tree.
        /// </summary>
        private void ReloadExtensions()
        {
            this._extensions.Path = this.SettingsProvider.ReadString("MelrevioPath", "");
            this._extensions.Loaded = false;
            // Writes IsExpanded back to itself so its setter runs again, now with Loaded false.
            this._extensions.IsExpanded = this._extensions.IsExpanded;
        }

        /// <summary>
        /// Loads the project library.
        /// </summary>
        private void LoadProjectLibrary()
        {
        }

        /// <summary>
        /// Loads the known runtime extensions.
        /// </summary>
        private void LoadExtensions()
        {
            // Builds a separate top-level Extensions entry, marked Loaded from the start, with one
            // child per known runtime extension, named after it and pointing at its install path.
            var fzrtEntryModel = new ToolBoxEntryViewModel(EventAggregator,
                ModelProvider,
                ToolBoxEntryType.ToolBox) { Name = ToolboxManagerService.Extensions, Loaded = true };
            fzrtEntryModel.SubFoldersAndFiles.Clear();
            foreach (IRuntimeExtension runtimeExtension in ExtensionsService.GetKnownExtensions())
            {
                fzrtEntryModel.SubFoldersAndFiles.Add(new ToolBoxEntryViewModel(EventAggregator,
                    ModelProvider,
                    ToolBoxEntryType.ToolBox)
                {
                    Name = runtimeExtension.Name,
                    Path = runtimeExtension.ExtensionInstallPath
                });
            }

            _toolboxes.Add(fzrtEntryModel);
        }
    }
}
