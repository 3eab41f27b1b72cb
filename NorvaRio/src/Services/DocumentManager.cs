/*
 * Keeps the list of open document view models and connects it to application-wide commands and
 * event aggregator messages. The constructor registers save, delete, copy, paste, undo and redo
 * commands with composite application commands and subscribes to open, remove, rename, modify and
 * monitor events. Each handler then looks up, creates, reloads or closes entries in the shared
 * _documents list. New documents come from the imported editor factory that matches a DocumentType
 * and are placed in MainRegion and WindowMenuRegion. Closing first prompts for dirty documents in
 * DocumentsBeforeClose and then tears them down in DocumentsAfterClose. Most command enablement
 * follows whichever document has IsActive set, and saving reloads other open documents that
 * reference the saved file.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.Composition;
using System.IO;
using System.Linq;
using System.Windows;
using BrivoVia.Editors.Infrastructure.ABDefinition;
using BrivoVia.Editors.Infrastructure.Models.DeviceDefinition;
using BrivoVia.Infrastructure.Common;
using BrivoVia.Infrastructure.Events;
using BrivoVia.Infrastructure.Events.Editors;
using BrivoVia.Infrastructure.Events.ProjectExplorer;
using BrivoVia.Infrastructure.BrivoViaCommands;
using BrivoVia.Infrastructure.Interfaces;
using BrivoVia.ProjectCommands.Commands;
using NorvaRio.Interfaces;
using NorvaRio.ViewModels;
using Prism.Commands;
using Prism.Events;
using Prism.Regions;

namespace NorvaRio.Services
{
    /// <summary>
    /// Shared creation policy gives one instance to every importer, whether it asks for the
    /// concrete class or IDocumentManager, so all of them see the same document list.
    /// </summary>
    [Export]
    [Export(typeof(IDocumentManager))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class DocumentManager : IDocumentManager
    {
        #region members

        /// <summary>
        /// Entries are added only in CreateDocumentEditor and removed only in DocumentsAfterClose;
        /// every lookup, command target and close path reads this list.
        /// </summary>
        private readonly List<DocumentItemViewModel> _documents;

        [Import] private IRegionManager RegionManager { get; set; }

        [Import] private IMessageService MessageService { get; set; }

        [Import] private IModelProvider ModelProvider { get; set; }

        /// <summary>
        /// CreateDocumentEditor takes the first factory whose FactoryType equals the requested
        /// type, so if two factories declare the same type, enumeration order decides which one is
        /// used.
        /// </summary>
        [ImportMany("EditorFactory", typeof (IEditorFactory))] private IEnumerable<IEditorFactory> EditorFactories { get; set; }

        [Import] private IUpdateDocumentService UpdateDocument { get; set; }

        /// <summary>
        /// False when no documents are open, because Any on an empty list returns false.
        /// </summary>
        public bool SaveRequired => _documents.Any(doc => doc.IsDirty);

        private IEventAggregator _eventAggregator;
        #endregion

        #region commands
        private readonly DelegateCommand _saveDocumentCommand;
        private readonly DelegateCommand _deleteSelectionCommand;
        private readonly DelegateCommand _copySelectionCommand;
        private readonly DelegateCommand _pasteSelectionCommand;
        private readonly DelegateCommand _undoSelectionCommand;
        private readonly DelegateCommand _redoSelectionCommand;
        #endregion

        #region properties
        /// <summary>
        /// Set by OnEnableUndoCommand from the undo counter and read by OnCanUndoSelection; the
        /// redo flag below works the same way with the redo counter.
        /// </summary>
        private bool EnableUndoCommand { get; set; }

        private bool EnableRedoCommand { get; set; }

        private bool EnablePasteCommand { get; set; }

        public int NumberofDoucmentsOpened
        {
            get { return _documents.Count; }
        }
        #endregion

        #region constructors
        /// <summary>
        /// MEF fills the [Import] properties only after this constructor returns, so the
        /// constructor may use only its two parameters and not RegionManager, MessageService or the
        /// other imports.
        /// </summary>
        [ImportingConstructor]
        public DocumentManager(IEventAggregator eventAggregator, ApplicationCommandsProxy applicationCommands)
        {
            _eventAggregator = eventAggregator;
            _documents = new List<DocumentItemViewModel>();

            _saveDocumentCommand = new DelegateCommand(OnSaveDocument, OnCanSaveDocument);
            applicationCommands.SaveCommand.RegisterCommand(_saveDocumentCommand);

            // Registered inline with no can-execute delegate and no stored reference, so Save All
            // stays enabled and never needs a requery.
            applicationCommands.SaveAllCommand.RegisterCommand(new DelegateCommand(SaveAllDocuments));

            _deleteSelectionCommand = new DelegateCommand(OnDeleteSelection, OnCanDeleteSelection);
            applicationCommands.DeleteSelection.RegisterCommand(_deleteSelectionCommand);

            eventAggregator.GetEvent<DocumentOpen>().Subscribe(OpenDocumentRequest);
            eventAggregator.GetEvent<DocumentRemoved>().Subscribe(DocumentRemovedHandler);
            eventAggregator.GetEvent<ProjectReName>().Subscribe(OnProjectModified);
            // Passing true keeps a strong reference to the handler, while the other subscriptions
            // here use Prism's default weak reference.
            eventAggregator.GetEvent<OpenMonitor>().Subscribe(OpenMonitorRequest, true);
            eventAggregator.GetEvent<CloseMonitor>().Subscribe(CloseMonitorRequest, true);
            eventAggregator.GetEvent<EDocumentEnableUndoCommand>().Subscribe(OnEnableCommand);
            eventAggregator.GetEvent<EDocumentActive>().Subscribe(OnDocumentActive);
            eventAggregator.GetEvent<EDocumentChanged>().Subscribe(OnDocumentChanged);

            eventAggregator.GetEvent<EDocumentSelectionChanged>().Subscribe(OnDocumentSelectionChanged);

            _copySelectionCommand = new DelegateCommand(OnCopySelection, OnCanCopySelection);
            applicationCommands.CopySelection.RegisterCommand(_copySelectionCommand);

            _pasteSelectionCommand = new DelegateCommand(OnPastSelection, OnCanPastSelection);
            applicationCommands.PasteSelection.RegisterCommand(_pasteSelectionCommand);

            _undoSelectionCommand = new DelegateCommand(OnUndoSelection, OnCanUndoSelection);
            applicationCommands.UndoSelection.RegisterCommand(_undoSelectionCommand);

            _redoSelectionCommand = new DelegateCommand(OnRedoSelection, OnCanRedoSeleciton);
            applicationCommands.RedoSelection.RegisterCommand(_redoSelectionCommand);

            _eventAggregator.GetEvent<RenameElement>().Subscribe(OnRenameEventHandler);
            _eventAggregator.GetEvent<ElementModified>().Subscribe(OnModificationEventHandler);
        }
        #endregion

        /// <summary>
        /// Hands every open document its own file name together with the rename info.
        /// OnProjectModified also calls this directly after a project item is renamed.
        /// </summary>
        private void OnRenameEventHandler(ApplicationElementInfo obj)
        {
            foreach (var doc in _documents)
            {
                doc.RenameElements(doc.FileName, obj);
            }

        }

        /// <summary>
        /// Only ApplicationBlock and RunEnvironment documents receive the modification; all other
        /// types are skipped. DocumentRemovedHandler calls this after a delete.
        /// </summary>
        private void OnModificationEventHandler(ModifiedElementInfo obj)
        {
            foreach (var doc in _documents)
            {
                if (doc.DocumentType == DocumentType.ApplicationBlock || doc.DocumentType == DocumentType.RunEnvironment)
                {
                    doc.ModificationOfElement(doc.FileName, obj);
                }
            }

        }
        /// <summary>
        /// Both counters are applied on every event, so undo and redo enablement are always
        /// refreshed together.
        /// </summary>
        private void OnEnableCommand(UndoRedoEventCounter obj)
        {
            OnEnableUndoCommand(obj.UndoCounter);
            OnEnableRedoCommand(obj.RedoCounter);
        }

        /// <summary>
        /// A counter of zero or less disables the command. CanExecuteChanged is raised in both
        /// branches so bound controls requery OnCanUndoSelection either way.
        /// </summary>
        private void OnEnableUndoCommand(int UndoEventCounter)
        {
            if (UndoEventCounter>0)
            {
                EnableUndoCommand = true;
                _undoSelectionCommand.RaiseCanExecuteChanged();
            } 
            else
            {
                EnableUndoCommand = false;
                _undoSelectionCommand.RaiseCanExecuteChanged();
            }          
        }

        private void OnEnableRedoCommand(int RedoEventCounter)
        {
            if (RedoEventCounter > 0)
            {
                EnableRedoCommand = true;
                _redoSelectionCommand.RaiseCanExecuteChanged();
            }
            else
            {
                EnableRedoCommand = false;
                _redoSelectionCommand.RaiseCanExecuteChanged();
            }
        }

        private bool OnCanRedoSeleciton()
        {
            return EnableRedoCommand;
        }

        /// <summary>
        /// Publishes a payload-free event instead of calling a document, so whichever editor
        /// subscribes to EDocumentRedo carries out the redo.
        /// </summary>
        private void OnRedoSelection()
        {
            _eventAggregator.GetEvent<EDocumentRedo>().Publish();
        }

        private bool OnCanUndoSelection()
        {
            return EnableUndoCommand;
        }

     

        private void OnUndoSelection()
        {
            _eventAggregator.GetEvent<EDocumentUndo>().Publish();
        }

        /// <summary>
        /// Handles a project item rename. If documents with the new path are already open, each
        /// inactive one leads to a GetDocument lookup by path and mapped type, and the result is
        /// activated; if none are open, GetDocument opens the renamed file in a new editor and
        /// activates it. A null from GetDocument returns early, which also skips the auto-update
        /// and the rename broadcast below. Enum.Parse at the end needs a RenamedElementType member
        /// with the same name as obj.DocumentType, and throws ArgumentException otherwise.
        /// </summary>
        private void OnProjectModified(ProjectElementInfo obj)
        {
            var openDocuments = _documents.Where(doc => doc.FileName == obj.NewFilePath).ToList();
            if (openDocuments.Count > 0)
            {
                foreach (var document in openDocuments)
                {
                    if (document.IsActive==false)
                    {
                        var activeDocument = GetDocument(obj.NewFilePath, false,
                                EnumMappings.ProjectElementType2DocumentType(obj.DocumentType));
                            if (activeDocument==null)
                            {
                                return;
                            }
                            activeDocument.IsActive = true;
                    }
                    
                }
                

            }
            else
            {
                var activeDocument = GetDocument(obj.NewFilePath, false,
                        EnumMappings.ProjectElementType2DocumentType(obj.DocumentType));
                    if (activeDocument == null)
                    {
                         return;
                    }
                    activeDocument.IsActive = true;
            }
         

            // A fresh ProjectElementInfo carries only the new path, old path and type over to the
            // update service, not the received object itself.
            var ProjectElementInfo = new ProjectElementInfo()
            {
                NewFilePath = obj.NewFilePath,
                DocumentType = obj.DocumentType,
                OldFilePath = obj.OldFilePath 
            };


            UpdateDocument.RenameProjectElementAutoUpdate(ProjectElementInfo);

            var renameInfo = new ApplicationElementInfo()
            {
                EditorType = RenameEditorType.ProjectItems,
                OldName = obj.OldFilePath,
                NewName = obj.NewFilePath,
                ElementType = (RenamedElementType)Enum.Parse(typeof(RenamedElementType), obj.DocumentType.ToString())
            };
            OnRenameEventHandler(renameInfo);


        }

        #region  Paste command

        /// <summary>
        /// Paste is always enabled; with no active document the null-conditional call in
        /// OnPastSelection does nothing.
        /// </summary>
        private bool OnCanPastSelection()
        {
            return true;
        }

        private void OnPastSelection()
        {
            GetActiveDocument()?.OnPaste();
        }
        #endregion


        #region Copy command

        /// <summary>
        /// Without an active document the null-coalescing fallback makes this false, so copy is
        /// enabled only when an active document reports CanCopy.
        /// </summary>
        private bool OnCanCopySelection()
        {
            var copy = GetActiveDocument()?.CanCopy ?? false;
            return copy;

        }

        private void OnCopySelection()
        {
            GetActiveDocument()?.OnCopy();
            // After copying, raises paste's CanExecuteChanged so controls bound to paste requery.
            OnApplicationBlockSelectionChanged();
        }
        #endregion

        /// <summary>
        /// Closes every open document whose FileName equals the removed path, whatever its type.
        /// For types other than Device and Description it then builds a Delete modification with
        /// the path as parentElementName, passes it to the update service and forwards it to the
        /// open ApplicationBlock and RunEnvironment documents.
        /// </summary>
        private void DocumentRemovedHandler(DocumentInfo obj)
        {
            // ToList takes a snapshot, so the loop is unaffected if closing removes entries from
            // _documents.
            var removedDocuments = _documents.Where(document => document.FileName == obj.DocumentPath).ToList();
            foreach (var document in removedDocuments)
            {
                document.IsActive = true;
                // The close command gets no argument, so the document is made active first to be
                // the one it targets.
                ApplicationCommands.CloseActiveDocument.Execute(null);
            }
            // Devices and the project description are closed but cause no dependent update; the other
            // types are converted by name into ModifiedElementType, so both enums must share
            // member names.
            if (obj.DocumentType == ProjectElementType.Device ||obj.DocumentType == ProjectElementType.Description )
            {
                return;
            }
            var modifiedElementInfo = new ModifiedElementInfo()
            {
                EventType = ModifiedEventType.Delete,
                EditorType = ModifiedEditorType.ProjectItems,
                ElementType =
                    (ModifiedElementType)
                        Enum.Parse(typeof (ModifiedElementType), obj.DocumentType.ToString()),
                parentElementName = obj.DocumentPath
            };

            UpdateDocument.UpdateAfterDeleteEvent(modifiedElementInfo);

            OnModificationEventHandler(modifiedElementInfo );

        }


        /// <summary>
        /// docs holds serialization ids. Unknown ids and clean documents are dropped, and the user
        /// is asked only if at least one dirty document remains. Yes saves each one, No clears
        /// IsDirty so SaveRequired and later checks no longer see them, and Cancel sets
        /// cancel.Cancel for the caller to read. Any other dialog result changes nothing.
        /// </summary>
        public void DocumentsBeforeClose(List<string> docs, ref CancelEventArgs cancel)
        {
            var documents = docs
                .Select(doc => new {doc, vm = _documents.FirstOrDefault(document => document.SerializationId == doc)})
                .Where(d => d.vm != null)
                .Where(d => d.vm.IsDirty)
                .Select(d => d.vm).ToList();

            if (documents.Count <= 0)
            {

                return;
            }
            var fileNames = documents.Select(d => d.FileName).ToList();
            var result = MessageService.AskForSave(fileNames);
            switch (result)
            {
                case MessageBoxResult.Yes:
                    foreach (var document in documents)
                    {
                        document.OnSave();
                    }
                    break;
                case MessageBoxResult.No:
                    foreach (var document in documents)
                    {
                        document.IsDirty = false;
                    }
                    break;
                case  MessageBoxResult.Cancel:
                    cancel.Cancel = true;
                    break;
            }
        }
        /// <summary>
        /// For each id that matches an open document: a run-environment monitor stops monitoring
        /// first, then the view model is deinitialized, removed from both regions, notified through
        /// DocumentClosed and dropped from the list. Ids with no match are ignored.
        /// </summary>
        public void DocumentsAfterClose(List<string> docs)
        {
            foreach (var doc in docs)
            {
                var document = _documents.FirstOrDefault(vm => vm.SerializationId == doc);
                if (document != null)
                {
                    if (document.EditType == EditType.Monitor && document.DocumentType == DocumentType.RunEnvironment)
                    {
                        //Environment monitoring
                        Commands.MonitoringStop.Execute(null);
                    }

                    // Passes true here, while the reload path in SelectReloadEditorType passes
                    // false before reloading the same kind of document.
                    document.DeInitialize(true);

                    var windowMenuRegion = RegionManager.Regions["WindowMenuRegion"];
                    var mainRegion = RegionManager.Regions["MainRegion"];
                    var viewRegion = RegionManager.Regions["ViewMenuRegion"];

                    windowMenuRegion.Remove(document);
                    mainRegion.Remove(document);
                    document.DocumentClosed();
                    _documents.Remove(document);
                    // The full collection and finalizer wait run once per closed document, so
                    // closing n documents runs them n times.
                    GC.Collect();
                    GC.WaitForPendingFinalizers();
                }
            }


        }

        /// <summary>
        /// Returns false and changes nothing when no open document has this serialization id.
        /// </summary>
        public bool ActivateDocument(string serializationId)
        {
            var document = _documents.FirstOrDefault(doc => doc.SerializationId == serializationId);
            if (document == null)
            {
                return false;
            }
            document.IsActive = true;
            return true;
        }



        /// <summary>
        /// Returns null when no factory matches. Otherwise the new view model gets its type, joins
        /// the list, is added to MainRegion and WindowMenuRegion and is activated in MainRegion. No
        /// file is loaded here; GetDocument and GetMonitorDocument load one afterwards.
        /// </summary>
        public DocumentItemViewModel CreateDocumentEditor(DocumentType docType)
        {
            var factory = EditorFactories.FirstOrDefault(
                entry => entry.FactoryType == docType);
            if (factory == null)
            {
                return null;
            }
            var document = factory.CreateDocumentEditor();
            document.DocumentType = docType;
            _documents.Add(document);
            var mainRegion = RegionManager.Regions["MainRegion"];

            mainRegion.Add(document);
            RegionManager.Regions["WindowMenuRegion"].Add(document);
            mainRegion.Activate(document);

            return document;
        }

        /// <summary>
        /// Returns the first document in list order whose IsActive is true, or null if there is
        /// none.
        /// </summary>
        public DocumentItemViewModel GetActiveDocument()
        {
            return _documents.FirstOrDefault(doc => doc.IsActive);
        }

        #region command callbacks

        /// <summary>
        /// Saves every dirty document, not only the active one, even though OnCanSaveDocument looks
        /// only at the active document's CanSave.
        /// </summary>
        private void OnSaveDocument()
        {
            SaveAllDocuments();
        }

        private bool OnCanSaveDocument()
        {
            var doc = GetActiveDocument();
            var result = doc != null && doc.CanSave;
            return result;
        }

        /// <summary>
        /// Marks every document of the given type dirty and then saves all dirty documents,
        /// including those of other types that were already dirty. Unlike SaveAllDocuments it
        /// publishes no toolbox event, calls no update service and reloads no dependents.
        /// </summary>
        public void SavAllDocumentsWithDirtyMode(DocumentType paramDocType)
        {
            foreach (var document in _documents)
            {
                if (document.DocumentType == paramDocType)
                {
                    document.IsDirty = true;
                }
            }
            foreach (var document in _documents)
            {
                if (document.IsDirty)
                {
                    document.OnSave();
                }
            }
        }
        private void OnDeleteSelection()
        {
            var doc = GetActiveDocument();
            doc?.OnDeleteSelection();
        }

        private bool OnCanDeleteSelection()
        {
            var doc = GetActiveDocument();
            return doc != null && doc.CanDeleteSelection;
        }

        /// <summary>
        /// Publishes ActiveProjectToolBox, saves each dirty document and collects it, then runs the
        /// global update, and only after that reloads dependents of each saved document. OrderBy on
        /// the enum sorts by its underlying numeric value, which sets the order in which reload
        /// rules run.
        /// </summary>
        public void SaveAllDocuments()
        {
            _eventAggregator.GetEvent<ActiveProjectToolBox>().Publish();
            var documents = new List<DocumentItemViewModel>();
            foreach (var document in _documents)
            {
                if (!document.IsDirty)
                {
                    continue;
                }
                documents.Add(document);
                document.OnSave();
            }
            UpdateDocument.AllDocumentsUpdate();
            foreach (var document in documents.OrderBy(x=>x.DocumentType).ToList())
            {
                SelectReloadEditorType(document);
            }
            documents.Clear();
        }

        /// <summary>
        /// If a FunctionBlock or Mapping was saved, each open ApplicationBlock is loaded through
        /// ModelProvider and reloaded only if one of its FunctionBlocks or IOBlocks has a Path
        /// equal to the saved file name with extension. For example, a save of C:\p\Motor.fb is
        /// compared as Motor.fb. If an ApplicationBlock was saved, each open RunEnvironment is
        /// reloaded when any device app has a block whose TypeName equals the saved name without
        /// extension. Other types trigger nothing. Any exception silently ends the whole pass, so
        /// the remaining dependents are not reloaded.
        /// </summary>
        private void SelectReloadEditorType(DocumentItemViewModel doc )
        {
            try
            {
                switch (doc.DocumentType)
                {
                    case DocumentType.FunctionBlock:
                    case DocumentType.Mapping:
                        foreach (var file in _documents.Where(doc1 => doc1.DocumentType == DocumentType.ApplicationBlock).ToList())
                        {
                            var guiId = ModelProvider.LoadApplicationBlock(file.FileName);
                            var applicationBlock = ModelProvider.GetApplicationBlockModel(guiId);
                            // The application block is skipped only when neither its function
                            // blocks nor its IO blocks reference the saved file.
                            if (!applicationBlock.FunctionBlocks.Any(x => x.Path == Path.GetFileName(doc.FileName)))
                            {
                                if (!applicationBlock.IOBlocks.Any(x => x.Path == Path.GetFileName(doc.FileName)))
                                {
                                    continue;
                                }
                            }
                            file.DeInitialize(false);
                            ReloadEditor(file);
                        }
                        break;
                    case DocumentType.ApplicationBlock:
                        foreach (var file in _documents.Where(doc1 => doc1.DocumentType == DocumentType.RunEnvironment).ToList())
                        {
                            var guiId = ModelProvider.LoadEnvironment(file.FileName);
                            
                            var environments = ModelProvider.GetEnvironmentModel(guiId);
                            if (environments.BrivoViaDevice.Any(x=>x.Apps.Any(y=>y.Blocks.Any(z=>z.TypeName==Path.GetFileNameWithoutExtension(doc.FileName)))))
                            {
                                file.DeInitialize(false);
                                ReloadEditor(file);
                            }
                        }
                        break;
                    case DocumentType.RunEnvironment:
                    case DocumentType.Device:
                        break;
                }
            }
            catch (Exception )
            {
              return;
            }
        }

        /// <summary>
        /// Looks up the first open entry with the same FileName and DocumentType, which may be doc
        /// itself, and reloads it from disk. RunEnvironment and Device documents also re-run device
        /// navigation. A missing match is a no-op.
        /// </summary>
        private void ReloadEditor(DocumentItemViewModel doc)
        {
            var document = _documents.FirstOrDefault(
                x => x.FileName == doc.FileName && x.DocumentType == doc.DocumentType);
            if (document == null)
            {
                return;
            }
            document.LoadFromFile(doc.FileName);
            if (doc.DocumentType == DocumentType.RunEnvironment || doc.DocumentType == DocumentType.Device)
            {
                document.OnDeviceReNavigate();
            }
        }

        /// <summary>
        /// Activates and closes every document of the given type from a snapshot, then collects
        /// garbage once for the whole batch.
        /// </summary>
        public void CloseDocuments(DocumentType docType)
        {
            var documents = _documents.Where(document => document.DocumentType == docType).ToList();
            foreach (var document in documents)
            {
                document.IsActive = true;
                ApplicationCommands.CloseActiveDocument.Execute(null);
            }

            GC.Collect();
            GC.WaitForPendingFinalizers();
        }

        /// <summary>
        /// Prompts for all open documents and returns false if the user cancels. Otherwise it
        /// closes each document one by one through a snapshot, since closing may change _documents.
        /// </summary>
        public bool CloseProjectDocuments()
        {
            var cancel = new CancelEventArgs();
            DocumentsBeforeClose(_documents.Select(doc => doc.SerializationId).ToList(), ref cancel);
            if (cancel.Cancel)
            {
                return false;
            }
            foreach (var document in _documents.ToList())
            {
                
                document.IsActive = true;
                ApplicationCommands.CloseActiveDocument.Execute(null);
            }
            GC.Collect();
            GC.WaitForPendingFinalizers();
            return true;
        }

        /// <summary>
        /// Uses the same save prompt as CloseProjectDocuments, but then closes everything with the
        /// single close-all command rather than one document at a time.
        /// </summary>
        public bool CloseAllDocuments()
        {
            var cancel = new CancelEventArgs();
            DocumentsBeforeClose(_documents.Select(doc => doc.SerializationId).ToList(), ref cancel);
            if (cancel.Cancel)
            {
                return false;
            }
            ApplicationCommands.CloseAllDocuments.Execute(null);

            GC.Collect();
            GC.WaitForPendingFinalizers();
            return true;
        }

        /// <summary>
        /// Maps the project element type to a DocumentType, reuses an open document or creates one,
        /// then activates it; nothing happens if no editor could be made.
        /// </summary>
        private void OpenDocumentRequest(DocumentInfo obj)
        {
            var document = GetDocument(obj.DocumentPath, obj.ReadOnly, EnumMappings.ProjectElementType2DocumentType(obj.DocumentType ));
            if (document == null)
            {
                return;
            }
            document.IsActive = true;
        }

        /// <summary>
        /// An application block monitor is identified by its instance path: GetMonitorDocument
        /// matches on SerializationId, so each instance gets one tab, titled and keyed by that
        /// path. A run-environment monitor reuses the editing document for that file, switching it
        /// to Monitor mode and read-only, and publishes the file name without extension. Any other
        /// type, including DebugOutputMonitor, throws ArgumentOutOfRangeException.
        /// </summary>
        private void OpenMonitorRequest(MonitorInfo obj)
        {
            switch (obj.Type)
            {
                case MonitorDocumentType.ApplicationBlock:
                    var doc = GetMonitorDocument(obj.DocumentPath, obj.InstancePath, DocumentType.ApplicationBlockMonitor);
                    if (doc != null)
                    {
                        // Set after creation so the next request for this instance finds this
                        // document instead of opening another.
                        doc.SerializationId = obj.InstancePath;
                        doc.Title = obj.InstancePath;
                        doc.EditType = EditType.Monitor;
                        doc.IsActive = true;
                    }
                    break;
                case MonitorDocumentType.RunEnvironment:
                    var document = GetDocument(obj.DocumentPath, false, DocumentType.RunEnvironment);
                    if (document != null)
                    {
                        document.EditType = EditType.Monitor;
                        document.IsActive = true;
                        document.IsReadOnly = true;
                        _eventAggregator.GetEvent<RunEnvironmentGoBackNavigation>().Publish(Path.GetFileNameWithoutExtension(document.FileName));
                    }
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        /// <summary>
        /// The ApplicationBlock case closes every application block monitor, not only the one named
        /// in obj. The RunEnvironment case closes nothing; it returns every run-environment
        /// document to writable editor mode.
        /// </summary>
        private void CloseMonitorRequest(MonitorInfo obj)
        {
            switch (obj.Type)
            {
                case MonitorDocumentType.ApplicationBlock:
                    CloseDocuments(DocumentType.ApplicationBlockMonitor);
                    break;
                case MonitorDocumentType.RunEnvironment:
                    foreach (var document in _documents)
                    {
                        if (document.DocumentType == DocumentType.RunEnvironment)
                        {
                            document.EditType = EditType.Editor;
                            document.IsReadOnly = false;
                            if (document.IsActive)
                            {
                                document.IsActive = true;//Just to re-trigger keyboard focus and update commands
                            }
                        }
                    }
                    break;
                case MonitorDocumentType.DebugOutputMonitor:
                    // Sent when monitoring stops; no document opens as a debug output monitor, so
                    // there is nothing to close.
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }

            
        }

        /// <summary>
        /// Reuses an open document matching both FileName and type. Only a newly created one gets
        /// readOnly and a file load, so an existing document keeps its current read-only state.
        /// DocumentType is set again unless the editor reports IsSubDocument. Callers activate the
        /// result themselves.
        /// </summary>
        private DocumentItemViewModel GetDocument(string fileName, bool readOnly, DocumentType docType)
        {
            //open document check
            var document = _documents
                .FirstOrDefault(doc=>doc.FileName == fileName  && doc.DocumentType == docType);
            if (document != null)
            {
                return document;
            }

            //create new document
            document = CreateDocumentEditor(docType);
            if (document == null)
            {
                return null;
            }
            document.IsReadOnly = readOnly;
            if (!document.IsSubDocument)
            {
                document.DocumentType = docType;
            }
            document.LoadFromFile(fileName);
            return document;
        }

        /// <summary>
        /// Matches on SerializationId instead of FileName, so several monitors of the same file can
        /// be open at once. A new document's SerializationId is set afterwards by
        /// OpenMonitorRequest.
        /// </summary>
        private DocumentItemViewModel GetMonitorDocument(string fileName, string instanceName, DocumentType docType)
        {
            //open document check
            var document = _documents
                .FirstOrDefault(doc => doc.SerializationId == instanceName
                                       && doc.DocumentType == docType);
            if (document != null)
            {
                return document;
            }

            //create new document
            document = CreateDocumentEditor(docType);
            if (document == null)
            {
                return null;
            }
            document.LoadFromFile(fileName);
            return document;
        }
        #endregion

        #region event handlers

        /// <summary>
        /// Ignores the payload and only makes save and delete requery, since both depend on which
        /// document is active.
        /// </summary>
        private void OnDocumentActive(EDocumentActivePayload obj)
        {
            _saveDocumentCommand.RaiseCanExecuteChanged();
            _deleteSelectionCommand.RaiseCanExecuteChanged();
        }

        /// <summary>
        /// Selection changes affect delete and copy enablement but not paste, whose can-execute is
        /// always true.
        /// </summary>
        private void OnDocumentSelectionChanged()
        {
            _deleteSelectionCommand.RaiseCanExecuteChanged();
            _copySelectionCommand.RaiseCanExecuteChanged();
        }

        private void OnApplicationBlockSelectionChanged()
        {
            _pasteSelectionCommand.RaiseCanExecuteChanged();
        }

        /// <summary>
        /// Content changes can alter CanSave, so only the save command is requeried.
        /// </summary>
        private void OnDocumentChanged()
        {
            _saveDocumentCommand.RaiseCanExecuteChanged();
        }
        #endregion
    }
}
