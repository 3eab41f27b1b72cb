/*
 * Hosts an application block document and forwards loading, activation, save, rename, delete and
 * element changes to the imported ApplicationBlockVm. Copy writes the selected function blocks and
 * I/O blocks to the clipboard as JSON in two custom formats. Paste reads those formats back,
 * resolves each block's source file and publishes one AddFunctionBlock or AddDataMapBlock event
 * per block on the shared aggregator. ChangeDetected sees those events for its own application id
 * and sets IsDirty. The paste offset counter is shared by copy, paste and activation, and the
 * constructor's subscriptions stay in place until the document closes.
 */
using BrivoVia.EditorsModule.ViewModels.Controls;
using BrivoVia.EditorsModule.Events;
using BrivoVia.Infrastructure.Common;
using BrivoVia.Infrastructure.Events;
using BrivoVia.Infrastructure.Events.ProjectExplorer;
using BrivoVia.Infrastructure.Interfaces;
using NorvaRio.ViewModels;
using Prism.Events;
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.IO;
using System.Linq;
using BrivoVia.Infrastructure.Events.Editors;
using NorvaRio.Services;
using Newtonsoft.Json;

namespace BrivoVia.EditorsModule.ViewModels
{
    /// <summary>
    /// Each resolution of this view model creates a new instance, with its own paste offset and
    /// event subscriptions.
    /// </summary>
    [Export]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public class ApplicationEditorViewModel : ActiveDocumentViewModel
    {
        #region Properties

        /// <summary>
        /// These property imports are set after construction, so they are still null inside the
        /// constructor; only the event aggregator is available there.
        /// </summary>
        [Import]
        IProjectManagerService ProjectManager { get; set; }
        [Import]
        IComponentResolver ComponentResolver { get; set; }

        [Import]
        public ApplicationBlockVm ApplicationBlock { get; set; }

        [Import]
        IModelProvider ModelProvider { get; set; }

        [Import]
        DocumentManager DocumentManager { get; set; }

        #endregion Properties

        #region Member Variables

        private IEventAggregator _eventAggregator;

        /// <summary>
        /// The offset is added to both X and Y, so pasted blocks move diagonally: a block copied at
        /// (100, 40) lands at (125, 65) on the first paste and (150, 90) on the second.
        /// </summary>
        private int FunctionBlockLocationCounter = 0;
        #endregion Member Variables

        [ImportingConstructor]
        public ApplicationEditorViewModel(IEventAggregator eventAggregator)
            : base(eventAggregator)
        {
            _eventAggregator = eventAggregator;
            // Copy and paste handlers are marshalled to the UI thread, where the
            // System.Windows.Clipboard calls must run. ChangeDetected uses the default thread
            // option.
            eventAggregator.GetEvent<ApplicationEvent>().Subscribe(ChangeDetected);
            eventAggregator.GetEvent<EDocumentCopy>().Subscribe(OnCopySelection, ThreadOption.UIThread);
            eventAggregator.GetEvent<EDocumentPaste>().Subscribe(OnPastSelection, ThreadOption.UIThread);
        }

        /// <summary>
        /// Each paste shifts blocks by a further 25 units from their copied position, so repeated
        /// pastes fan out: the first paste adds 25, the second 50. Copy and activation reset the
        /// offset to 0.
        /// </summary>
        private void OnPastSelection()
        {
            FunctionBlockLocationCounter = FunctionBlockLocationCounter + 25;
            string FBDir = ProjectManager.GetFunctionBlocksDirectory();
            // Function blocks are pasted first, then data maps. Each kind is skipped when its
            // clipboard entry is missing, since its block then throws and the error is ignored.
            try
            {
                List<BrivoVia.Editors.Infrastructure.ABDefinition.FunctionBlock> fb = JsonConvert.DeserializeObject<List<BrivoVia.Editors.Infrastructure.ABDefinition.FunctionBlock>>(System.Windows.Clipboard.GetData("<FzDataFunctionBlock>") as String);
                // Every open editor receives the paste event, so only the editor whose application
                // block is active publishes anything; in the others the clipboard is read and
                // discarded.
                if (ApplicationBlock.IsActive)
                {
                    for (int i = 0; i < fb.Count; i++)
                    {
                        // Blocks from the BrivoVia type source load from the shared library
                        // folder; all others load from the project's function blocks directory.
                        var FBType = fb[i].TypeSource == "BrivoVia"
                            ? BrivoVia.Editors.Infrastructure.FBDefinition.EntityBase<BrivoVia.Editors.Infrastructure.FBDefinition.FBType>.LoadFromFile(ComponentResolver.FzFbFolder + "\\" + fb[i].Path)
                            : BrivoVia.Editors.Infrastructure.FBDefinition.EntityBase<BrivoVia.Editors.Infrastructure.FBDefinition.FBType>.LoadFromFile(FBDir + "\\" + fb[i].Path);

                        // ElementId comes from the loaded type, and SourceFile repeats the same
                        // path choice used to load it. The Location strings are parsed with the
                        // current culture, matching the ToString calls in OnCopySelection, so
                        // "100" plus an offset of 25 gives 125.
                        var payload = new ApplicationEventPayload
                        {
                            AppId = ApplicationBlock.ApplicationId,
                            ElementId = FBType.ID,
                            Type = ApplicationEventType.AddFunctionBlock,
                            SourceFile = fb[i].TypeSource == "BrivoVia"
                                ? ComponentResolver.FzFbFolder + "\\" + fb[i].Path
                                : FBDir + "\\" + fb[i].Path,
                            DropX = Double.Parse(fb[i].Location.X) + FunctionBlockLocationCounter,
                            DropY = Double.Parse(fb[i].Location.Y) + FunctionBlockLocationCounter
                        };

                        // Because AppId matches, this editor's own ChangeDetected receives each
                        // event and marks the document dirty.
                        _eventAggregator.GetEvent<ApplicationEvent>().Publish(payload);
                    }
                }
            }
            catch (Exception ex)
            {
                // The exception is swallowed, and blocks published before the failing one stay
                // pasted. The data map section below still runs, so maps can paste even when
                // function blocks fail.
                var e = ex.Message;
            }
            try
            {
                List<BrivoVia.Editors.Infrastructure.ABDefinition.IOBlock> IO = JsonConvert.DeserializeObject<List<BrivoVia.Editors.Infrastructure.ABDefinition.IOBlock>>(System.Windows.Clipboard.GetData("<FzDataMapData>") as String);
                string DataMapsDir = ProjectManager.GetMapsDirectory();
                string BrivoviaFBPath = ComponentResolver.FzFbFolder;
                if (ApplicationBlock.IsActive)
                {
                    for (int i = 0; i < IO.Count; i++)
                    {
                        // Paths containing "None" resolve to a built-in map named after the target
                        // in the library's "data maps" folder; others are relative to the project
                        // maps directory.
                        var mapFilePath = IO[i].Path.Contains("None")
                            ? Path.Combine(BrivoviaFBPath, "data maps", IO[i].Target + ".map")
                            : Path.Combine(DataMapsDir, IO[i].Path);
                        // Data map payloads carry Target rather than an ElementId, and use the
                        // same shared offset as function blocks.
                        var payload = new ApplicationEventPayload
                        {
                            Target = IO[i].Target,
                            AppId = ApplicationBlock.ApplicationId,
                            Type = ApplicationEventType.AddDataMapBlock,
                            SourceFile = mapFilePath,
                            DropX = Double.Parse(IO[i].Location.X) + FunctionBlockLocationCounter,
                            DropY = Double.Parse(IO[i].Location.Y) + FunctionBlockLocationCounter
                        };
                        _eventAggregator.GetEvent<ApplicationEvent>().Publish(payload);
                    }
                }
            }
            catch (Exception ex)
            {
                // Failures here are swallowed in the same way, after any maps already published.
                var e = ex.Message;
            }
        }

        /// <summary>
        /// Copy resets the paste offset so the first paste after it is shifted by exactly 25.
        /// </summary>
        private void OnCopySelection(DocumentType docType)
        {
            FunctionBlockLocationCounter = 0;
            List < BrivoVia.Editors.Infrastructure.ABDefinition.FunctionBlock> fb = new List<BrivoVia.Editors.Infrastructure.ABDefinition.FunctionBlock>();
            List < BrivoVia.Editors.Infrastructure.ABDefinition.IOBlock > IO = new List<BrivoVia.Editors.Infrastructure.ABDefinition.IOBlock>();
            // An empty FBJson means no function block was selected. The I/O loop checks it to
            // decide whether the function block format goes into the combined data object.
            string FBJson = "";
            string IOJson = "";
            // Only the active application block document copies. Otherwise the clipboard keeps its
            // previous content, although the paste offset has still been reset.
            if (docType == DocumentType.ApplicationBlock && ApplicationBlock.IsActive)
            {
                foreach (var x in ApplicationBlock.FunctionBlocks)
                {
                    if (x.ElementDetails.Selected)
                    {
                        // ID receives the application id, not the block's own id. Paste reads only
                        // Path, TypeSource and Location from these entries.
                        fb.Add(new BrivoVia.Editors.Infrastructure.ABDefinition.FunctionBlock()
                        {
                            ID = ApplicationBlock.ApplicationId,
                            Name = x.Name,
                            Comment = x.Comment,
                            Location = new BrivoVia.Editors.Infrastructure.ABDefinition.Location() { X = x.Left.ToString(), Y = x.Top.ToString() },
                            Locked = x.Locked.ToString(),
                            Path = x.RelativePath,
                            TypeSource = x.TypeSource.ToString()
                        });
                        // The whole list is serialized again after each added block, so the
                        // clipboard ends up holding every selected block.
                        FBJson = JsonConvert.SerializeObject(fb);
                        // SetData replaces the whole clipboard with this single format, so any map
                        // data from an earlier copy is removed.
                        System.Windows.Clipboard.SetData("<FzDataFunctionBlock>", FBJson);
                    }
                }
                foreach (var x in ApplicationBlock.IoBlocks)
                {
                    if (x.ElementDetails.Selected)
                    {
                        // For built-in maps, Path stores the map type name plus ".map" instead of
                        // a relative path.
                        IO.Add(new BrivoVia.Editors.Infrastructure.ABDefinition.IOBlock()
                        {
                            Target = x.ElementDetails.Target,
                            Name = x.Name,
                            Comment = x.Comment,
                            Location = new BrivoVia.Editors.Infrastructure.ABDefinition.Location() { X = x.Left.ToString(), Y = x.Top.ToString() },
                            Path = x.MapType == DataMapType.BrivoVia ? x.ElementDetails.MapTypes + ".map" : x.RelativePath
                        });
                        IOJson = JsonConvert.SerializeObject(IO);
                        // SetDataObject replaces the clipboard, so the function block JSON is
                        // added again to keep both formats together; passing true keeps the data
                        // after the application exits. With two blocks and one map selected, the
                        // clipboard holds both lists. With no map selected, only the format set
                        // above remains.
                        var dataObject = new System.Windows.DataObject();
                        if (FBJson != "")
                            dataObject.SetData("<FzDataFunctionBlock>", FBJson);
                        dataObject.SetData("<FzDataMapData>", IOJson);
                        System.Windows.Clipboard.SetDataObject(dataObject, true);
                    }
                }
            }
        }

        /// <summary>
        /// The base initializes first, then the block; EditorType is assigned after the block's own
        /// Initialize.
        /// </summary>
        public override void Initialize()
        {
            base.Initialize();
            ApplicationBlock.Initialize();
            ApplicationBlock.EditorType = EditorType.ApplicationEditor;
        }

        /// <summary>
        /// Event subscriptions are removed only when the document is closing, so a deinitialized
        /// but open editor still reacts to copy, paste and changes.
        /// </summary>
        public override void DeInitialize(bool IsDocumentClosing)
        {
            base.DeInitialize(IsDocumentClosing);
            ApplicationBlock.DeInitialize(IsDocumentClosing);
            if (IsDocumentClosing)
            {
                UnsubcribeEvents();
            }
        }

        private void UnsubcribeEvents()
        {
            _eventAggregator.GetEvent<ApplicationEvent>().Unsubscribe(ChangeDetected);
            _eventAggregator.GetEvent<EDocumentCopy>().Unsubscribe(OnCopySelection);
            _eventAggregator.GetEvent<EDocumentPaste>().Unsubscribe(OnPastSelection);
        }

        public override void LoadFromFile(string documentPath)
        {
            Loading = true;
            base.LoadFromFile(documentPath);
            // An empty Guid from the model provider leaves ApplicationBlock without a loaded
            // model.
            Guid applicationId = ModelProvider.LoadApplicationBlock(documentPath);
            if (applicationId != Guid.Empty)
            {
                ApplicationBlock.LoadFromModel(applicationId);
            }
            Loading = false;
        }

        /// <summary>
        /// Undo and redo counts are published for this application, or zero when it has no undo
        /// entry, so the shell's undo buttons match the document just activated.
        /// </summary>
        public override void OnActiveChanged()
        {
            // The undo history is looked up by application id among all entries, and the first
            // match is used.
            var currentId = ApplicationBlock.UndoRedo.FirstOrDefault(x => x.AppID == ApplicationBlock.ApplicationId);
            if (currentId != null)
            {
                var currentUndo = currentId.UndoStackEvent.Count;
                var currentRedo = currentId.RedoStackEvent.Count;
                EventAggregator.GetEvent<EDocumentEnableUndoCommand>().Publish(new UndoRedoEventCounter()
                {
                    UndoCounter = currentUndo,
                    RedoCounter = currentRedo
                });
            }
            else
            {
                EventAggregator.GetEvent<EDocumentEnableUndoCommand>().Publish(new UndoRedoEventCounter()
                {
                    UndoCounter = 0,
                    RedoCounter = 0
                });
            }

            // Switching documents resets the paste offset.
            FunctionBlockLocationCounter = 0;
            base.OnActiveChanged();
            // Copy and paste check ApplicationBlock.IsActive, so this assignment decides which
            // editor responds to them.
            ApplicationBlock.IsActive = IsActive;
        }

        public override void OnDocumentRenamed(DocumentInfo obj)
        {
            base.OnDocumentRenamed(obj);
            // The application type is renamed after the base has updated FileName.
            ApplicationBlock.ChangeType(Path.GetFileNameWithoutExtension(FileName));
        }

        /// <summary>
        /// Events for other applications are ignored, since every open editor receives them.
        /// </summary>
        private void ChangeDetected(ApplicationEventPayload info)
        {
            if (info.AppId != ApplicationBlock.ApplicationId)
            {
                return;
            }
            // SelectionChanged refreshes HasSelection from the block. SelectNoneFunctionBlock and
            // any type not listed leave the editor's state unchanged.
            switch (info.Type)
            {
                case ApplicationEventType.AddDataMapBlock:
                case ApplicationEventType.AddFunctionBlock:
                    IsDirty = true;
                    break;

                case ApplicationEventType.SelectNoneFunctionBlock:
                    break;

                case ApplicationEventType.SelectionChanged:
                    HasSelection = ApplicationBlock.HasSelection();
                    break;

                case ApplicationEventType.Undo:
                case ApplicationEventType.Changed:
                    IsDirty = true;
                    break;
            }
        }

        public override void ModificationOfElement(string doucmentFileName, ModifiedElementInfo aeInfo)
        {
            // Loading is held true while the base and then the block apply the modification.
            Loading = true;
            base.ModificationOfElement(doucmentFileName, aeInfo);
            ApplicationBlock.ModificationOfElement(aeInfo);
            Loading = false;
        }

        public override void RenameElements(string doucmentFileName, ApplicationElementInfo aeInfo)
        {
            // The base handles the rename first, then the block renames the element, with Loading
            // raised throughout.
            Loading = true;
            base.RenameElements(doucmentFileName, aeInfo);
            ApplicationBlock.RenameElement(aeInfo);
            Loading = false;
        }

        public override void OnSave()
        {
            // The base save runs before the block writes itself to FileName.
            base.OnSave();
            ApplicationBlock.Save(FileName);
        }

        /// <summary>
        /// The block handles copy and paste before the base notification runs.
        /// </summary>
        public override void OnCopy()
        {
            ApplicationBlock.OnCopy();
            base.OnCopy();
        }

        public override void OnPaste()
        {
            ApplicationBlock.OnPaste();
            base.OnPaste();
        }

        /// <summary>
        /// The base runs first, then the selected elements are removed from the block.
        /// </summary>
        public override void OnDeleteSelection()
        {
            base.OnDeleteSelection();
            ApplicationBlock.DeleteSelection();
        }
    }
}
