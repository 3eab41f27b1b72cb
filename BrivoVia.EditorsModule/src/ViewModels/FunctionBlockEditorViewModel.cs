/*
 * Turns one function block file into an editable document: it loads the block through
 * IFunctionBlockService, keeps its id, and saves or unloads it by file name. It wires its own
 * commands into the editor-wide FunctionBlockCommandsProxy shared with other open editors, and
 * removes them again when the document closes. Event-aggregator notifications from sub-editors are
 * filtered by block id or file name, so only changes to this block mark it dirty. The Loading flag
 * keeps events raised while a file is being read from setting IsDirty. Edit handlers ask the
 * service for a new element, set IsDirty, and then publish an event so views can add the element.
 */
using System;
using System.ComponentModel.Composition;
using BrivoVia.EditorsModule.Commands;
using BrivoVia.EditorsModule.Events;
using BrivoVia.EditorsModule.Interfaces;
using BrivoVia.EditorsModule.ViewModels.Controls;
using BrivoVia.Editors.Infrastructure.ABDefinition;
using BrivoVia.Infrastructure.Common;
using BrivoVia.Infrastructure.Interfaces;
using NorvaRio.ViewModels;
using Prism.Commands;
using Prism.Events;

namespace BrivoVia.EditorsModule.ViewModels
{
    [Export]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public class FunctionBlockEditorViewModel : CompositeDocumentViewModel
    {
        /// <summary>
        /// Id of the loaded block in the service. ChangeDetected and every handler compare against
        /// it or pass it on. It stays Guid.Empty until a load returns a non-empty id.
        /// </summary>
        public Guid FunctionBlockId { get; set; }

        [Import]
        private IFunctionBlockService FunctionBlockService { get; set; }

        /// <summary>
        /// Command instances kept in fields so UnregisterCommands can remove exactly the objects
        /// that RegisterCommands added to the proxy.
        /// </summary>
        private DelegateCommand _addInEventCommand;
        private DelegateCommand _addOutEventCommand;
        private DelegateCommand _addInDataCommand;
        private DelegateCommand _addOutDataCommand;
        private DelegateCommand _addPlugCommand;
        private DelegateCommand _addSocketCommand;

        private DelegateCommand _smAddAction;
        private DelegateCommand _smDeleteAction;
        private DelegateCommand _smActionUp;
        private DelegateCommand _smActionDown;
        private DelegateCommand _smTransitionUp;
        private DelegateCommand _smTransitionDown;

        private DelegateCommand<object> _addAlgorithmCommand;
        private DelegateCommand _deleteAlgorithmCommand;

        private DelegateCommand _addinternalVariableCommand;
        private DelegateCommand _deleteInternalVariableCommand;

        private FunctionBlockCommandsProxy _functionBlockCommandsProxy;

        /// <summary>
        /// Every change event below is delivered to all open editors, so each subscription forwards
        /// only the id carried by the event. ChangeDetected then drops events for other blocks.
        /// </summary>
        [ImportingConstructor]
        public FunctionBlockEditorViewModel(IEventAggregator eventAggregator
            , FunctionBlockCommandsProxy fbCommandsProxy)
            : base(eventAggregator)
        {
            DocumentType = DocumentType.FunctionBlock;

            eventAggregator.GetEvent<FunctionBlockSelectionUpdate>().Subscribe(FBSelectionChangedHandler);
            eventAggregator.GetEvent<UpdateInterfaceElement>().Subscribe(info => ChangeDetected(info.ParentId));
            eventAggregator.GetEvent<DeleteInterfaceEntry>().Subscribe(info => ChangeDetected(info.ParentId));
            eventAggregator.GetEvent<UpdateInterfaceConnection>().Subscribe(info => ChangeDetected(info.FunctionBlockId));

            eventAggregator.GetEvent<AddStateMachineElement>().Subscribe(info => ChangeDetected(info.FunctionBlockId));
            eventAggregator.GetEvent<UpdateStateMachineElement>().Subscribe(info => ChangeDetected(info.FunctionBlockId));
            eventAggregator.GetEvent<StateMachineDelete>().Subscribe(info => ChangeDetected(info.FunctionBlockId));
            eventAggregator.GetEvent<StateMachineConnection>().Subscribe(info => ChangeDetected(info.FunctionBlockId));

            eventAggregator.GetEvent<AlgorithmUpdated>().Subscribe(info => ChangeDetected(info.FunctionBlockId));

            // Runs after the subscriptions, so the commands exist before OnActiveChanged can call
            // RaiseCanExecuteChanged.
            RegisterCommands(fbCommandsProxy);
        }

        /// <summary>
        /// For each proxy entry, creates a command whose execute and can-execute both check this
        /// editor's own state, then registers it with that entry. The proxy is kept so
        /// UnregisterCommands can reach the same entries later.
        /// </summary>
        private void RegisterCommands(FunctionBlockCommandsProxy functionBlockCommandsProxy)
        {
            _functionBlockCommandsProxy = functionBlockCommandsProxy;

            // InEvent
            _addInEventCommand = new DelegateCommand(() => AddElementHandler(InterfaceEntryType.InEvent), () => CanAddInterfaceElement(InterfaceEntryType.InEvent));
            functionBlockCommandsProxy.AddInEvent.RegisterCommand(_addInEventCommand);

            // OutEvent
            _addOutEventCommand = new DelegateCommand(() => AddElementHandler(InterfaceEntryType.OutEvent), () => CanAddInterfaceElement(InterfaceEntryType.OutEvent));
            functionBlockCommandsProxy.AddOutEvent.RegisterCommand(_addOutEventCommand);

            // InData
            _addInDataCommand = new DelegateCommand(() => AddElementHandler(InterfaceEntryType.InputVariable), () => CanAddInterfaceElement(InterfaceEntryType.InputVariable));
            functionBlockCommandsProxy.AddInData.RegisterCommand(_addInDataCommand);

            // OutData
            _addOutDataCommand = new DelegateCommand(() => AddElementHandler(InterfaceEntryType.OutputVariable), () => CanAddInterfaceElement(InterfaceEntryType.OutputVariable));
            functionBlockCommandsProxy.AddOutData.RegisterCommand(_addOutDataCommand);

            // Plug
            _addPlugCommand = new DelegateCommand(() => AddElementHandler(InterfaceEntryType.Plug), () => CanAddInterfaceElement(InterfaceEntryType.Plug));
            functionBlockCommandsProxy.AddPlug.RegisterCommand(_addPlugCommand);
            // Socket
            _addSocketCommand = new DelegateCommand(() => AddElementHandler(InterfaceEntryType.Socket), () => CanAddInterfaceElement(InterfaceEntryType.Socket));
            functionBlockCommandsProxy.AddSocket.RegisterCommand(_addSocketCommand);

            // SM Actions/Transitions
            _smAddAction = new DelegateCommand(() => { }, CanModify);
            // These execute actions do nothing. The registrations add only the CanModify
            // enablement rule to the shared state machine commands.
            functionBlockCommandsProxy.AddAction.RegisterCommand(_smAddAction);
            _smDeleteAction = new DelegateCommand(() => { }, CanModify);
            functionBlockCommandsProxy.DeleteAction.RegisterCommand(_smDeleteAction);
            _smActionUp = new DelegateCommand(() => { }, CanModify);
            functionBlockCommandsProxy.ActionUp.RegisterCommand(_smActionUp);
            _smActionDown = new DelegateCommand(() => { }, CanModify);
            functionBlockCommandsProxy.ActionDown.RegisterCommand(_smActionDown);
            _smTransitionUp = new DelegateCommand(() => { }, CanModify);
            functionBlockCommandsProxy.TransitionUp.RegisterCommand(_smTransitionUp);
            _smTransitionDown = new DelegateCommand(() => { }, CanModify);
            functionBlockCommandsProxy.TransitionDown.RegisterCommand(_smTransitionDown);

            // Algorithms
            _addAlgorithmCommand = new DelegateCommand<object>(AddAlgorithmHandler, CanAddAlgorithm);
            // Takes the clicked CodeViewModel as its parameter. AddAlgorithmHandler uses that
            // parameter to tell whether the request belongs to this block.
            functionBlockCommandsProxy.AddAlgorithm.RegisterCommand(_addAlgorithmCommand);
            _deleteAlgorithmCommand = new DelegateCommand(DeleteSelectedAlgorithmHandler, CanRemoveAlgorithm);
            functionBlockCommandsProxy.DeleteAlgorithm.RegisterCommand(_deleteAlgorithmCommand);

            // Internal Variables
            _addinternalVariableCommand = new DelegateCommand(AddInternalVarHandler);
            // No can-execute predicate is given, so these two commands always report executable.
            // The handlers return early when the editor is inactive or read-only.
            functionBlockCommandsProxy.AddInternalVariable.RegisterCommand(_addinternalVariableCommand);
            _deleteInternalVariableCommand = new DelegateCommand(DeleteInternalVarHandler);
            functionBlockCommandsProxy.DeleteInternalVariable.RegisterCommand(_deleteInternalVariableCommand);
        }

        /// <summary>
        /// Must mirror RegisterCommands entry for entry, or the proxy keeps a reference to a closed
        /// editor. It depends on RegisterCommands having set every field.
        /// </summary>
        private void UnregisterCommands()
        {
            var proxy = _functionBlockCommandsProxy;
            proxy.AddInEvent.UnregisterCommand(_addInEventCommand);
            proxy.AddOutEvent.UnregisterCommand(_addOutEventCommand);
            proxy.AddInData.UnregisterCommand(_addInDataCommand);
            proxy.AddOutData.UnregisterCommand(_addOutDataCommand);
            proxy.AddPlug.UnregisterCommand(_addPlugCommand);
            proxy.AddSocket.UnregisterCommand(_addSocketCommand);
            proxy.AddAction.UnregisterCommand(_smAddAction);
            proxy.DeleteAction.UnregisterCommand(_smDeleteAction);
            proxy.ActionUp.UnregisterCommand(_smActionUp);
            proxy.ActionDown.UnregisterCommand(_smActionDown);
            proxy.TransitionUp.UnregisterCommand(_smTransitionUp);
            proxy.TransitionDown.UnregisterCommand(_smTransitionDown);
            proxy.AddAlgorithm.UnregisterCommand(_addAlgorithmCommand);
            proxy.DeleteAlgorithm.UnregisterCommand(_deleteAlgorithmCommand);
            proxy.AddInternalVariable.UnregisterCommand(_addinternalVariableCommand);
            proxy.DeleteInternalVariable.UnregisterCommand(_deleteInternalVariableCommand);
        }

        /// <summary>
        /// Passes the active state on to the selected sub-editor. When this editor becomes active,
        /// it makes the bound controls re-query can-execute so they reflect this document's
        /// read-only state.
        /// </summary>
        public override void OnActiveChanged()
        {
            base.OnActiveChanged();

            if (SelectedSubEditor != null)
            {
                SelectedSubEditor.IsActive = IsActive;
            }

            if (IsActive)
            {
                RaiseCanExecuteChanged();
            }
        }

        /// <summary>
        /// Loading is raised before the base load and the service call, so change events published
        /// while the file is read cannot set IsDirty through ChangeDetected.
        /// </summary>
        public override void LoadFromFile(string documentPath)
        {
            Loading = true;
            base.LoadFromFile(documentPath);
            var fb = FunctionBlockService.LoadFunctionBlock(documentPath, IsReadOnly);
            // An empty id means no block was produced, so FunctionBlockId keeps its earlier value.
            if (fb != Guid.Empty)
            {
                FunctionBlockId = fb;
            }
            Loading = false;
        }

        /// <summary>
        /// Raises only the commands that have a can-execute predicate. The internal variable
        /// commands are left out because they always report executable.
        /// </summary>
        private void RaiseCanExecuteChanged()
        {
            _addInEventCommand.RaiseCanExecuteChanged();
            _addOutEventCommand.RaiseCanExecuteChanged();

            _addInDataCommand.RaiseCanExecuteChanged();
            _addOutDataCommand.RaiseCanExecuteChanged();

            _addPlugCommand.RaiseCanExecuteChanged();
            _addSocketCommand.RaiseCanExecuteChanged();

            _addAlgorithmCommand.RaiseCanExecuteChanged();
            _deleteAlgorithmCommand.RaiseCanExecuteChanged();

            _smAddAction.RaiseCanExecuteChanged();
            _smDeleteAction.RaiseCanExecuteChanged();
            _smActionUp.RaiseCanExecuteChanged();
            _smActionDown.RaiseCanExecuteChanged();
            _smTransitionUp.RaiseCanExecuteChanged();
            _smTransitionDown.RaiseCanExecuteChanged();
        }

        /// <summary>
        /// Selection updates are broadcast for every block file. Only the one whose FileName
        /// matches this document updates HasSelection.
        /// </summary>
        private void FBSelectionChangedHandler(FunctionBlockSelectionUpdateInfo obj)
        {
            if (obj.FileName != FileName)
            {
                return;
            }

            HasSelection = obj.HasSelection;
        }

        /// <summary>
        /// The four can-execute methods use the same rule. An inactive editor reports true so it
        /// does not disable the shared command for whichever editor is active. An active editor
        /// allows edits only when it is not read-only.
        /// </summary>
        protected virtual bool CanAddAlgorithm(object obj)
        {
            if (!IsActive)
            {
                return true;
            }
            return !IsReadOnly;
        }

        protected virtual bool CanRemoveAlgorithm()
        {
            if (!IsActive)
            {
                return true;
            }
            return !IsReadOnly;
        }

        protected virtual bool CanAddInterfaceElement(InterfaceEntryType inEvent)
        {
            if (!IsActive)
            {
                return true;
            }
            return !IsReadOnly;
        }

        private bool CanModify()
        {
            if (!IsActive)
            {
                return true;
            }
            return !IsReadOnly;
        }

        /// <summary>
        /// Sets IsDirty only for this block and only outside a load. For example, an
        /// UpdateInterfaceElement event whose ParentId belongs to another open block is ignored.
        /// </summary>
        private void ChangeDetected(Guid fbId)
        {
            if (fbId != FunctionBlockId)
            {
                return;
            }

            if (Loading)
            {
                return;
            }

            IsDirty = true;
        }

        /// <summary>
        /// The shared command reaches every registered editor, so only the active, writable one
        /// acts. A null result from the service means nothing was created, and the document is then
        /// not marked dirty.
        /// </summary>
        protected void AddElementHandler(InterfaceEntryType type)
        {
            if (!IsActive || IsReadOnly)
            {
                return;
            }
            var ipInfo = FunctionBlockService.GenerateInterfaceElement(type, FunctionBlockId);
            if (ipInfo == null)
            {
                return;
            }

            IsDirty = true;
            EventAggregator.GetEvent<AddInterfaceElement>().Publish(ipInfo);
        }

        /// <summary>
        /// Ownership is decided by the CodeViewModel's block id, not by IsActive. A parameter of
        /// any other type, or one for another block, is ignored.
        /// </summary>
        protected void AddAlgorithmHandler(object obj)
        {
            var algController = obj as CodeViewModel;
            if (algController == null)
            {
                return;
            }
            if (algController.FuntionblockId != FunctionBlockId)
            {
                return;
            }

            if (IsReadOnly)
            {
                return;
            }

            var algorithmInfo = FunctionBlockService.GenerateAlgorithm(FunctionBlockId);
            if (algorithmInfo == null)
            {
                return;
            }

            IsDirty = true;
            // The add event is published before the select event, so subscribers already hold the
            // new algorithm when they are asked to select it.
            EventAggregator.GetEvent<AddAlgorithm>().Publish(algorithmInfo);
            EventAggregator.GetEvent<SelectAlgorithm>().Publish(algorithmInfo);
        }

        /// <summary>
        /// Sets IsDirty and publishes the block id without checking that an algorithm is selected.
        /// Subscribers delete whatever is currently selected for this block.
        /// </summary>
        protected void DeleteSelectedAlgorithmHandler()
        {
            if (!IsActive || IsReadOnly)
            {
                return;
            }
            IsDirty = true;
            EventAggregator.GetEvent<DeleteSelectedAlgorithm>().Publish(FunctionBlockId);
        }

        /// <summary>
        /// Internal variables are created through the same interface element generator as the other
        /// entry types, using InterfaceEntryType.InternalVariable. They are announced with their
        /// own AddInternalVariable event.
        /// </summary>
        protected void AddInternalVarHandler()
        {
            if (!IsActive || IsReadOnly)
            {
                return;
            }
            var ipInfo = FunctionBlockService.GenerateInterfaceElement(InterfaceEntryType.InternalVariable, FunctionBlockId);
            if (ipInfo == null)
            {
                return;
            }

            IsDirty = true;
            EventAggregator.GetEvent<AddInternalVariable>().Publish(ipInfo);
        }

        protected void DeleteInternalVarHandler()
        {
            if (!IsActive || IsReadOnly)
            {
                return;
            }
            IsDirty = true;
            EventAggregator.GetEvent<DeleteSelectedInternalVariable>().Publish(FunctionBlockId);
        }

        /// <summary>
        /// The base save runs first. The block is then read back from the service by id and written
        /// to the document's current FileName.
        /// </summary>
        public override void OnSave()
        {
            base.OnSave();
            var fb = FunctionBlockService.GetFunctionBlock(FunctionBlockId);
            fb.SaveToFile(FileName);
        }

        public override void OnDeleteSelection()
        {
            EventAggregator.GetEvent<FunctionBlockDeleteSelection>().Publish(FunctionBlockId);
        }

        /// <summary>
        /// Unloads the block from the service by file name and detaches the commands from the
        /// shared proxy. It then forces a full garbage collection and waits for pending finalizers.
        /// </summary>
        public override void DocumentClosed()
        {
            base.DocumentClosed();
            FunctionBlockService.UnloadFunctionBlock(FileName);
            UnregisterCommands();
            GC.Collect();
            GC.WaitForPendingFinalizers();
        }
    }
}
