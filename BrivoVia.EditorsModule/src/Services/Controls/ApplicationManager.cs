/*
 * Keeps the live model behind one application-block editor: function blocks, IO blocks, the
 * endpoints on their interface entries, and the connectors drawn between endpoints. Each is held
 * in an observable collection. Most work is driven by event aggregator messages. Tool-mode events
 * build and edit connectors, application events add, rename or retype blocks, ElementDiscovered
 * registers endpoints, and document undo/redo events replay entries from per-application stacks
 * kept in UndoRedoAction. Endpoints live both in a list and in a dictionary keyed by the qualified
 * name "Element.Entry", and the methods that change endpoints keep the two in step. Every instance
 * subscribes to the same events, so handlers filter on IsActive, on the payload's AppId or on ids
 * found in their own collections.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel.Composition;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows;
using Newtonsoft.Json;
using Prism.Events;
using BrivoVia.Editors.Infrastructure.ABDefinition;
using BrivoVia.Editors.Infrastructure.FBDefinition;
using BrivoVia.Editors.Infrastructure.Interfaces;
using BrivoVia.EditorsModule.Events;
using BrivoVia.EditorsModule.Interfaces;
using BrivoVia.EditorsModule.Utils;
using BrivoVia.EditorsModule.ViewModels.Controls;
using BrivoVia.Infrastructure.Common;
using BrivoVia.Infrastructure.Events;
using BrivoVia.Infrastructure.Events.Editors;
using BrivoVia.Infrastructure.Events.ProjectExplorer;
using BrivoVia.Infrastructure.Interfaces;
using BrivoVia.Infrastructure.Types.Output;
using BrivoVia.Infrastructure.Utilities;

namespace BrivoVia.EditorsModule.Services.Controls
{
    /// <summary>
    /// NonShared makes MEF create a separate instance for each import, so every open application
    /// editor gets its own collections, undo list and event subscriptions.
    /// </summary>
    [Export]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public class ApplicationManager : IAppConnectors, IAppFunctionBlocks, IAppEndPoints, IAppSelection, IAppIoBlocks
    {
        #region events

        /// <summary>
        /// The same aggregator instance is used to subscribe, unsubscribe and publish. Unsubscribe
        /// only removes handlers registered on this instance's events.
        /// </summary>
        private readonly IEventAggregator _eventAggregator;

        #endregion

        #region Properties

        /// <summary>
        /// Maps a qualified name such as "FB1.IN" to its endpoint. It mirrors _endPoints and serves
        /// GetEndPoint, GetEndPointConnectionPoint, GetEndPointAtLocation and FunctionBlockMoved.
        /// AddEndPoint skips names already present, and Dictionary.Add throws on a duplicate key,
        /// so a name must be removed before it is re-added.
        /// </summary>
        private readonly Dictionary<string, ApplicationBlockEndPointVm> _endPointsDictionary;

        /// <summary>
        /// Function block instances placed in this application. Their Name values, together with
        /// the IO block names, form the namespace that GenerateUniqueName checks.
        /// </summary>
        private readonly ObservableCollection<ApplicationBlockElementVm<InterfaceViewModel>> _functionBlocks;

        /// <summary>
        /// IO block (data map) instances placed in this application. They share the naming
        /// namespace with the function blocks.
        /// </summary>
        private readonly ObservableCollection<ApplicationBlockElementVm<IoBlockViewModel>> _ioBlocks;

        /// <summary>
        /// Connectors whose Source and Destination hold endpoint qualified names. The Connected
        /// flags on endpoints are recomputed from these two strings after removals.
        /// </summary>
        private readonly ObservableCollection<ApplicationBlockConnectorVm> _connectors;
        
        /// <summary>
        /// Endpoint list in insertion order. SelectTargetEndpoints and EnableAllEndpoints walk it
        /// to narrow or restore which endpoints accept a connection.
        /// </summary>
        private readonly ObservableCollection<ApplicationBlockEndPointVm> _endPoints;
        
        /// <summary>
        /// The connector being drawn or edited. It is set when a connection tool starts or
        /// undo/redo rebuilds a connector, and only ExitToolModeHandler sets it back to null. While
        /// it is non-null, OnAddConnectionEndPoint treats the next endpoint click as the second
        /// end.
        /// </summary>
        private ApplicationBlockConnectorVm _editedConnector;

        /// <summary>
        /// Identifies the application. It filters incoming AddFunctionBlock and AddDataMapBlock
        /// payloads, tags published payloads, and selects this instance's entry in UndoRedoAction.
        /// </summary>
        public Guid AppId { get; set; }

        public EditorType EditorType { get; set; }
        /// <summary>
        /// Gates undo, redo, tool-mode handling and the Changed publication. Only the active editor
        /// instance acts on these shared events.
        /// </summary>
        public bool IsActive { get; set; }


        #endregion

        #region MEF Import

        /// <summary>
        /// Receives the single selected object in ShowSelectionProperties, or null when zero or
        /// several objects are selected.
        /// </summary>
        [Import] private IPropertyGrid PropertyGrid { get; set; }

        [Import] private ISnapService SnapService { get; set; }

        [Import] private IProjectManagerService ProjectManager { get; set; }

        [Import] private IComponentResolver ComponentResolver { get; set; }

        [Import] private IModelProvider ModelProvider { get; set; }

        [Import] private IUpdateDocumentService DocumentUpdate { get; set; }

        [Import] private IColorCodingService ColorCodingService { get; set; }

        /// <summary>
        /// Target of every error this class reports: unsupported blocks, invalid block files, and
        /// failed undo or redo.
        /// </summary>
        [Import] private IOutputMessageManager OutputMessage { get; set; }

        [Import] private IFunctionBlockService FunctionBlockService { get; set; }

        /// <summary>
        /// Each CreateExport call yields a fresh connector view model, so rebuilt connectors are
        /// new objects distinct from the instances kept on the undo stacks.
        /// </summary>
        [Import] private ExportFactory<ApplicationBlockConnectorVm> _connectorFactory;

        /// <summary>
        /// The factories ending in M create the block models (InterfaceViewModel or
        /// IoBlockViewModel). The paired factories create the canvas element that wraps a model
        /// through Initialize.
        /// </summary>
        [Import] private ExportFactory<InterfaceViewModel> _fbFactoryM;
        [Import] private ExportFactory<ApplicationBlockElementVm<InterfaceViewModel>> _fbFactory;

        [Import] private ExportFactory<IoBlockViewModel> _iobFactoryM;
        [Import] private ExportFactory<ApplicationBlockElementVm<IoBlockViewModel>> _iobFactory;

        [Import] private ExportFactory<ApplicationBlockEndPointVm> _epFactory;

        #endregion
       
        /// <summary>
        /// Holds at most one UndoRedoItems per AppId. An entry is added lazily by the first
        /// recorded action and looked up by AppId everywhere. Dropping the entry, as the undo and
        /// redo catch blocks do, discards the whole history of that application.
        /// </summary>
        public ObservableCollection<UndoRedoItems> UndoRedoAction { get; set; }



        #region Constructor

        /// <summary>
        /// MEF fills the [Import] properties and fields only after the constructor returns, so the
        /// constructor touches only the aggregator and the collections it creates.
        /// </summary>
        [ImportingConstructor]
        public ApplicationManager(IEventAggregator eventAggregator)
        {
            _eventAggregator = eventAggregator;

            _endPointsDictionary = new Dictionary<string, ApplicationBlockEndPointVm>();
            _functionBlocks = new ObservableCollection<ApplicationBlockElementVm<InterfaceViewModel>>();
            _ioBlocks = new ObservableCollection<ApplicationBlockElementVm<IoBlockViewModel>>();
            _connectors = new ObservableCollection<ApplicationBlockConnectorVm>();
            _endPoints = new ObservableCollection<ApplicationBlockEndPointVm>();

            // Every subscription here has a matching Unsubscribe in UnsubcribeEvents. A handler
            // added here must be added there too, or it stays attached after the document closes.
            _eventAggregator.GetEvent<EnterToolMode>().Subscribe(EnterToolModeHandler);
            _eventAggregator.GetEvent<ExitToolMode>().Subscribe(ExitToolModeHandler);
            _eventAggregator.GetEvent<ToolEvent>().Subscribe(ToolEventHandler);
            _eventAggregator.GetEvent<ApplicationEvent>().Subscribe(ApplicationEventsHandler);
            _eventAggregator.GetEvent<UpdateInterfaceElement>().Subscribe(InterfaceElementChangedHandler);
            _eventAggregator.GetEvent<ElementDiscovered>().Subscribe(AddEndPoint);
            _eventAggregator.GetEvent<EDocumentUndo>().Subscribe(OnUndo1);
            _eventAggregator.GetEvent<EDocumentRedo>().Subscribe(OnRedo1);
            UndoRedoAction =new ObservableCollection<UndoRedoItems>();   
            // Starts out of edit mode, so ToolEventHandler ignores path-point events until a
            // connector is being drawn or edited.
            EditMode = false;
        }
        #endregion

        /// <summary>
        /// Releases the connectors and the block models. It keeps the collections themselves
        /// intact, so the model can still be read afterwards.
        /// </summary>
        public void DeInitialize(bool IsDocumentClosing)
        {

            foreach (var connector in Connectors)
            {
                connector.DeInitialize();
            }
            foreach (var fb in _functionBlocks)
            {
                fb.ElementDetails.DeInitialize();
            }

            foreach (var port in _ioBlocks)
            {
                port.ElementDetails.DeInitialize();
            }

            // With false, the instance stays subscribed and keeps reacting to tool, application,
            // discovery and undo events. Only a closing document detaches it.
            if (!IsDocumentClosing)
            {
                return;
            }

            UnsubcribeEvents();
        }

        private void UnsubcribeEvents()
        {
            _eventAggregator.GetEvent<EnterToolMode>().Unsubscribe(EnterToolModeHandler);
            _eventAggregator.GetEvent<ExitToolMode>().Unsubscribe(ExitToolModeHandler);
            _eventAggregator.GetEvent<ToolEvent>().Unsubscribe(ToolEventHandler);
            _eventAggregator.GetEvent<ApplicationEvent>().Unsubscribe(ApplicationEventsHandler);
            _eventAggregator.GetEvent<UpdateInterfaceElement>().Unsubscribe(InterfaceElementChangedHandler);
            _eventAggregator.GetEvent<ElementDiscovered>().Unsubscribe(AddEndPoint);
            _eventAggregator.GetEvent<EDocumentUndo>().Unsubscribe(OnUndo1);
            _eventAggregator.GetEvent<EDocumentRedo>().Unsubscribe(OnRedo1);
        }




        /// <summary>
        /// Removes every block whose file name matches the removed document, together with its
        /// endpoints and any connectors touching those endpoints. Only function block and data map
        /// documents are handled. The match uses the file name only, so same-named files in
        /// different folders are removed together.
        /// </summary>
        private void DocumentRemovedHandler(DocumentInfo obj)
        {
            if (obj.DocumentType != ProjectElementType.FunctionBlock && obj.DocumentType != ProjectElementType.DataMap)
            {
                return;
            }

            // Blocks store only a file name in RelativePath, so the removed document's full path
            // is cut down to the same form, for example "C:\Proj\FBs\Motor.fbt" becomes
            // "Motor.fbt".
            var fbReativePath = Path.GetFileName(obj.DocumentPath);

            // The block Ids are gathered before anything is removed, because endpoints are matched
            // to blocks through ElementId and the blocks themselves are removed further down.
            var elementsToRemove = FunctionBlocks.Where(fb => fb.RelativePath == fbReativePath).Select(fb => fb.ElementDetails.Id).ToList();
            elementsToRemove.AddRange(IoBlocks.Where(port => port.RelativePath == fbReativePath).Select(port => port.ElementDetails.Id));
          
            //Get all ep that are from the same elements
            var epToRemove = EndPoints.Where(ep => elementsToRemove.Contains(ep.ElementId)).Select(ep => ep.QualifiedName).ToList();

            //Select all connectors that deal with that ep
            foreach (ApplicationBlockConnectorVm aep in Connectors.Where(con => epToRemove.Contains(con.Source) || epToRemove.Contains(con.Destination)))
            {
                // Selected serves as the removal mark read at the end of the method. No separate
                // list of connectors is kept.
                aep.Selected = true;
            }

            // Endpoints leave the list here and the dictionary in the next loop. The names were
            // captured beforehand because the list no longer holds them after RemoveAll.
            EndPoints.RemoveAll(ep => elementsToRemove.Contains(ep.ElementId));

            foreach (var ep in epToRemove)
            {
                _endPointsDictionary.Remove(ep);
            }

            FunctionBlocks.RemoveAll(entry => entry.RelativePath == fbReativePath);
            IoBlocks.RemoveAll(entry => entry.RelativePath == fbReativePath);

            // Each marked connector is DeInitialized before it leaves the collection, while it can
            // still be enumerated.
            foreach (var add in Connectors.Where(entry => entry.Selected))
            {
                add.DeInitialize();
            }
            Connectors.RemoveAll(entry => entry.Selected);

            //refresh conncted flag
            var allEps = new List<string>();
            // Connected is rebuilt from the remaining connectors only. For example, if FB1.OUT was
            // wired only to a block that was just removed, its flag becomes false. This also
            // replaces any value-based flag on inputs.
            foreach (var con in Connectors)
            {
                allEps.Add(con.Source);
                allEps.Add(con.Destination);
            }
            foreach (var ep in EndPoints)
            {
                ep.Connected = allEps.Contains(ep.QualifiedName);
            }

            // Validate is published only when at least one block matched. A document not used in
            // this application leaves the model and listeners untouched.
            if (elementsToRemove.Count > 0)
            {
                _eventAggregator.GetEvent<ApplicationEvent>().Publish(new ApplicationEventPayload()
                {
                    Type = ApplicationEventType.Validate,
                    AppId = AppId
                });
            }


        }
        #region RedoUndo

        /// <summary>
        /// Replays the top redo entry. Each case pops its own typed stack, so the order of the
        /// event stack and the typed stacks must match exactly. A step that throws has already
        /// popped its event, so the stacks no longer match: the application's history is dropped
        /// and the failure reported.
        /// </summary>
        private void OnRedo1()
        {
            try
            {
                // Only this application's entry is consulted. Other editor instances receive the
                // same redo event but find their own entry or are inactive.
                var RedoAction = UndoRedoAction.FirstOrDefault(item => item.AppID == AppId);
                if ((RedoAction != null) && (RedoAction.RedoStackEvent.Count > 0) && IsActive)
                {
                    var eventType = RedoAction.RedoStackEvent.Pop();
                    switch (eventType)
                    {
                        // Endpoint events have no replay step. Popping them still consumes one
                        // entry from the event stack.
                        case UndoRedoEventType.RemoveEndPoint:
                        case UndoRedoEventType.AddEndPoint:
                            break;

                        case UndoRedoEventType.AddFunctionBlock:
                            RedoAddFunctionBlock(RedoAction);
                            break;
                        case UndoRedoEventType.RemoveFunctionBlock:
                            RedoRemoveFunctionBlock(RedoAction);
                            break;

                        case UndoRedoEventType.AddIoBlock:
                            RedoAddIoBlock(RedoAction);
                            break;
                        case UndoRedoEventType.RemoveIoBlock:
                            RedoRemoveIoBlock(RedoAction);
                            break;

                        case UndoRedoEventType.AddConnector:
                            RedoAddConnector(RedoAction);
                            break;
                        case UndoRedoEventType.RemoveConnector:
                            RedoRemoveConnector(RedoAction);
                            break;
                    }
                }
            }
            catch (System.Exception e)
            {
                // The whole entry for this AppId is dropped, not just the failed step. The next
                // recorded action starts a fresh UndoRedoItems through the lazy creation in the
                // add and delete paths.
                UndoRedoAction.RemoveAll(item => item.AppID == AppId);
                OutputMessage.PostOutputMessage($"Redo failed, the undo history is cleared: {e.Message}",
                    new int?(0), 0, OutputWindowMessageType.Error, OutputWindowSourceType.Project);
            }

        }

        /// <summary>
        /// Redoes a connector removal. The event goes onto the undo stack first, and the connector
        /// moves from the redo stack to the undo stack, where UndoRemoveConnector later reads its
        /// Source, Destination and EditorType to rebuild it.
        /// </summary>
        private void RedoRemoveConnector(UndoRedoItems _RedoAction)
        {
            _RedoAction.UndoStackEvent.Push(UndoRedoEventType.RemoveConnector);
            var _Connector = _RedoAction.ConnectorsRedoStack.Pop();

            // Matches on Source and Destination, so the instance that was re-created, a different
            // object from the one on the stack, is removed and its fan-out siblings stay.
            Connectors.RemoveAll(entry => entry.Source == _Connector.Source && entry.Destination == _Connector.Destination);
            // DeInitialize is called on the instance taken from the stack, which is then pushed
            // onto the undo stack again.
            _Connector.DeInitialize();
            //refresh conncted flag
            var allEps = new List<string>();
            // Connected flags are recomputed from the remaining connectors, the same way as after
            // DocumentRemovedHandler and DeleteSelection.
            foreach (var con in Connectors)
            {
                allEps.Add(con.Source);
                allEps.Add(con.Destination);
            }
            foreach (var ep in EndPoints)
            {
                ep.Connected = allEps.Contains(ep.QualifiedName);
            }

            _RedoAction.ConnectorsUndoStack.Push(_Connector);
        }

        /// <summary>
        /// Redoes a connector addition by replaying the interactive drawing steps on a new
        /// connector: Initialize, connect the source, narrow the targets, add it to Connectors,
        /// then connect the destination if one was recorded.
        /// </summary>
        private void RedoAddConnector(UndoRedoItems _RedoAction)
        {
            _RedoAction.UndoStackEvent.Push(UndoRedoEventType.AddConnector);
            var _Connector = _RedoAction.ConnectorsRedoStack.Pop();

            // EditMode and _editedConnector are left set when this returns. Only
            // ExitToolModeHandler resets them.
            EditMode = true;
            _editedConnector = _connectorFactory.CreateExport().Value;

            _editedConnector.Initialize(null, this, AppId);
            _editedConnector.EditorType = _Connector.EditorType;
            _editedConnector.ConnectToEndPoint(_Connector.Source);
            SelectTargetEndpoints(_Connector.Source);
            Connectors.Add(_editedConnector);

            // With a null Destination the rebuilt connector stays open and the endpoints stay
            // narrowed to the source's compatible targets.
            if (_Connector.Destination != null)
            {
                _editedConnector.ConnectToEndPoint(_Connector.Destination);
                EnableAllEndpoints();
            }
            
            // The stack instance, not the rebuilt connector, goes onto the undo stack.
            // UndoAddConnector therefore removes by Source and Destination rather than by
            // reference.
            _RedoAction.ConnectorsUndoStack.Push(_Connector);
        }

        /// <summary>
        /// Redoes an IO block removal by reference. Endpoints and connectors that belong to the
        /// block are not touched here.
        /// </summary>
        private void RedoRemoveIoBlock(UndoRedoItems _RedoAction)
        {
            _RedoAction.UndoStackEvent.Push(UndoRedoEventType.RemoveIoBlock);
            var remove = _RedoAction.IoBlockRedoStack.Pop();
            _ioBlocks.Remove(remove);
            _RedoAction.IoBlockUndoStack.Push(remove);
        }

        /// <summary>
        /// Puts the same IO block instance back into the collection and records it for undo again.
        /// </summary>
        private void RedoAddIoBlock(UndoRedoItems _RedoAction)
        {
            _RedoAction.UndoStackEvent.Push(UndoRedoEventType.AddIoBlock);
            var ioBlock = _RedoAction.IoBlockRedoStack.Pop();
            _ioBlocks.Add(ioBlock);
            _RedoAction.IoBlockUndoStack.Push(ioBlock);
        }

        /// <summary>
        /// Redoes a function block removal. The block's endpoints are snapshotted onto
        /// EndPointUndoStack so that UndoRemoveFunctionBlock can restore them. Connectors that
        /// reference the block stay in Connectors.
        /// </summary>
        private void RedoRemoveFunctionBlock(UndoRedoItems _RedoAction)
        {
            _RedoAction.UndoStackEvent.Push(UndoRedoEventType.RemoveFunctionBlock);
            var functionBlock = _RedoAction.FunctionBlockRedoStack.Pop();
            _functionBlocks.Remove(functionBlock);

            // Both queries run before RemoveAll. Afterwards no endpoint with this ElementId
            // remains to be found.
            var epToRemove = new ObservableCollection<ApplicationBlockEndPointVm>(EndPoints.Where(entry => entry.ElementId == functionBlock.ElementDetails.Id).ToList());
            var epToRemove1 = EndPoints.Where(ep => ep.ElementId == functionBlock.ElementDetails.Id).Select(ep => ep.QualifiedName).ToList();
            EndPoints.RemoveAll(entry => entry.ElementId == functionBlock.ElementDetails.Id);
            foreach (var ep in epToRemove1)
            {
                _endPointsDictionary.Remove(ep);
            }
            _RedoAction.EndPointUndoStack.Push(epToRemove);
            _RedoAction.FunctionBlockUndoStack.Push(functionBlock);
        }

        /// <summary>
        /// Redoes a function block addition. It pops the endpoint snapshot that
        /// UndoAddFunctionBlock pushed, so the function block and endpoint redo stacks must advance
        /// together.
        /// </summary>
        private void RedoAddFunctionBlock(UndoRedoItems _RedoAction)
        {
            _RedoAction.UndoStackEvent.Push(UndoRedoEventType.AddFunctionBlock);
            var functionBlock = _RedoAction.FunctionBlockRedoStack.Pop();
            _functionBlocks.Add(functionBlock);

            var endPoints = _RedoAction.EndPointRedoStack.Pop();
            foreach (ApplicationBlockEndPointVm ep in endPoints)
            {
                // A data input counts as connected when it holds a literal value. For example,
                // DataValue "5" gives true and an empty value gives false, whether or not a
                // connector is attached.
                var model = GetEntryDataModel(ep.ElementId, ep.Id, ep.ElementType);
                if ((model != null) && (ep.ElementType == InterfaceEntryType.InputVariable))
                {
                    ep.Connected = !string.IsNullOrEmpty(model.DataValue);
                }
                _endPoints.Add(ep);
                // Dictionary.Add throws if AddEndPoint registered the same qualified name in the
                // meantime. OnRedo1's catch then discards the history.
                _endPointsDictionary.Add(ep.QualifiedName, ep);
            }
            _RedoAction.FunctionBlockUndoStack.Push(functionBlock);
        }
        #endregion
        #region UnDo
        /// <summary>
        /// Mirror of OnRedo1: pops the top undo event, reverts it and pushes onto the redo stacks.
        /// A step that throws drops the history the same way.
        /// </summary>
        private void OnUndo1()
        {
            try
            {
                var UndoAction = UndoRedoAction.FirstOrDefault(item => item.AppID == AppId);
                if ((UndoAction != null) && (UndoAction.UndoStackEvent.Count > 0) && IsActive)
                {
                    var eventType = UndoAction.UndoStackEvent.Pop();
                    switch (eventType)
                    {
                        case UndoRedoEventType.RemoveEndPoint:
                        case UndoRedoEventType.AddEndPoint:
                            break;

                        case UndoRedoEventType.AddFunctionBlock:
                            UndoAddFunctionBlock(UndoAction);
                            break;
                        case UndoRedoEventType.RemoveFunctionBlock:
                            UndoRemoveFunctionBlock(UndoAction);
                            break;

                        case UndoRedoEventType.AddIoBlock:
                            UndoAddIoBlock(UndoAction);
                            break;
                        case UndoRedoEventType.RemoveIoBlock:
                            UndoRemoveIoBlock(UndoAction);
                            break;

                        case UndoRedoEventType.AddConnector:
                            UndoAddConnector(UndoAction);
                            break;
                        case UndoRedoEventType.RemoveConnector:
                            UndoRemoveConnector(UndoAction);
                            break;
                    }
                }
            }
            catch (System.Exception e)
            {
                // Same recovery as redo: the whole history for this AppId is dropped and the error
                // goes to the output window.
                UndoRedoAction.RemoveAll(item => item.AppID == AppId);
                OutputMessage.PostOutputMessage($"Undo failed, the undo history is cleared: {e.Message}",
                    new int?(0), 0, OutputWindowMessageType.Error, OutputWindowSourceType.Project);
            }

        }

        /// <summary>
        /// Undoes a connector removal. It builds a new connector from the stored Source,
        /// Destination and EditorType, then moves the stored instance onto the redo stack.
        /// </summary>
        private void UndoRemoveConnector(UndoRedoItems _UndoAction)
        {
            _UndoAction.RedoStackEvent.Push(UndoRedoEventType.RemoveConnector);
            var connector = _UndoAction.ConnectorsUndoStack.Pop();
            // As in RedoAddConnector, this leaves edit mode on with _editedConnector pointing at
            // the rebuilt connector until ExitToolModeHandler runs.
            EditMode = true;
            _editedConnector = _connectorFactory.CreateExport().Value;
            _editedConnector.Initialize(null, this, AppId);
            _editedConnector.EditorType = connector.EditorType;
            _editedConnector.ConnectToEndPoint(connector.Source);
            SelectTargetEndpoints(connector.Source);
            Connectors.Add(_editedConnector);
            if (connector.Destination != null)
            {               
                _editedConnector.ConnectToEndPoint(connector.Destination);
                EnableAllEndpoints();
            }
            _UndoAction.ConnectorsRedoStack.Push(connector);
        }

        /// <summary>
        /// Undoes a connector addition. For a connector drawn interactively, the stack holds the
        /// live instance added by OnAddConnectionEndPoint, so the DeInitialize below acts on the
        /// connector just removed.
        /// </summary>
        private void UndoAddConnector(UndoRedoItems _UndoAction)
        {
            _UndoAction.RedoStackEvent.Push(UndoRedoEventType.AddConnector);
            var _Connector = _UndoAction.ConnectorsUndoStack.Pop();

            // Removes by Source and Destination, so connectors sharing that source endpoint stay.
            Connectors.RemoveAll(entry => entry.Source == _Connector.Source && entry.Destination == _Connector.Destination);

            _Connector.DeInitialize();
            //refresh conncted flag
            var allEps = new List<string>();
            foreach (var con in Connectors)
            {
                allEps.Add(con.Source);
                allEps.Add(con.Destination);
            }
            foreach (var ep in EndPoints)
            {
                ep.Connected = allEps.Contains(ep.QualifiedName);
            }

            _UndoAction.ConnectorsRedoStack.Push(_Connector);
        }

        /// <summary>
        /// Restores the IO block instance that a removal recorded. Its endpoints come back only
        /// through later AddEndPoint discovery events.
        /// </summary>
        private void UndoRemoveIoBlock(UndoRedoItems _UndoAction)
        {
            _UndoAction.RedoStackEvent.Push(UndoRedoEventType.RemoveIoBlock);
            var ioBlock = _UndoAction.IoBlockUndoStack.Pop();
            _ioBlocks.Add(ioBlock);
            _UndoAction.IoBlockRedoStack.Push(ioBlock);
        }

        /// <summary>
        /// Removes the IO block that an addition recorded and keeps it for redo. Its endpoints stay
        /// registered.
        /// </summary>
        private void UndoAddIoBlock(UndoRedoItems _UndoAction)
        {
            _UndoAction.RedoStackEvent.Push(UndoRedoEventType.AddIoBlock);
            var remove = _UndoAction.IoBlockUndoStack.Pop();
            _ioBlocks.Remove(remove);
            _UndoAction.IoBlockRedoStack.Push(remove);
        }

        /// <summary>
        /// Undoes a removal. The block instance returns to the collection, and its endpoints are
        /// restored from the snapshot when one exists.
        /// </summary>
        private void UndoRemoveFunctionBlock(UndoRedoItems _UndoAction)
        {
            _UndoAction.RedoStackEvent.Push(UndoRedoEventType.RemoveFunctionBlock);
            var functionBlock = _UndoAction.FunctionBlockUndoStack.Pop();
            _functionBlocks.Add(functionBlock);
            // The guard is needed because DeleteSelection pushes RemoveFunctionBlock without an endpoint
            // snapshot. In that case the block comes back without endpoints until AddEndPoint
            // registers them again.
            if (_UndoAction.EndPointUndoStack.Count > 0)
            {
                foreach (ApplicationBlockEndPointVm ep in _UndoAction.EndPointUndoStack.Pop())
                {
                    // Input endpoints get Connected refreshed from the current data value, as in
                    // RedoAddFunctionBlock, because the value may have changed while the block was
                    // gone.
                    var model = GetEntryDataModel(ep.ElementId, ep.Id, ep.ElementType);
                    if ((model != null) && (ep.ElementType == InterfaceEntryType.InputVariable))
                    {
                        ep.Connected = !string.IsNullOrEmpty(model.DataValue);
                    }
                    _endPoints.Add(ep);
                    _endPointsDictionary.Add(ep.QualifiedName, ep);
                }
            }
            _UndoAction.FunctionBlockRedoStack.Push(functionBlock);
        }

        /// <summary>
        /// Undoes an addition. The block's endpoints are captured into a new collection and pushed
        /// onto EndPointRedoStack, which RedoAddFunctionBlock pops to re-register them.
        /// </summary>
        private void UndoAddFunctionBlock(UndoRedoItems _UndoAction)
        {
            _UndoAction.RedoStackEvent.Push(UndoRedoEventType.AddFunctionBlock);
            var functionBlock = _UndoAction.FunctionBlockUndoStack.Pop();
            _functionBlocks.Remove(functionBlock);           

            var epToRemove = new ObservableCollection<ApplicationBlockEndPointVm>(EndPoints.Where(entry => entry.ElementId == functionBlock.ElementDetails.Id).ToList());
            var epToRemove1 = EndPoints.Where(ep => ep.ElementId == functionBlock.ElementDetails.Id).Select(ep => ep.QualifiedName).ToList();
            EndPoints.RemoveAll(ep => ep.ElementId == functionBlock.ElementDetails.Id);
            foreach (var ep in epToRemove1)
            {
                _endPointsDictionary.Remove(ep);
            }
            _UndoAction.EndPointRedoStack.Push(epToRemove);
            _UndoAction.FunctionBlockRedoStack.Push(functionBlock);
        }
        #endregion

        #region Events

        public string ApplicationType { get; set; }

        /// <summary>
        /// Handles a changed interface entry value. The lookup uses entry id and parent block id,
        /// so it matches only this instance's endpoints, which is why the flag is updated even
        /// while the editor is inactive.
        /// </summary>
        private void InterfaceElementChangedHandler(InterfaceElementInfo obj)
        {
            var targetEp = _endPoints.FirstOrDefault(ep => (ep.Id == obj.EntryId) && (ep.ElementId == obj.ParentId));
            if (targetEp != null)
            {
                targetEp.Connected = !string.IsNullOrEmpty(obj.NewValue);
            }
            // Inactive instances stop here, so only the active editor announces a Changed
            // application event.
            if (!IsActive)
            {
                return;
            }
            // Only input variables trigger Changed, because their value is what AddEndPoint and
            // the undo paths read into the Connected flag.
            if (obj.EntryType == InterfaceEntryType.InputVariable)
            {
                _eventAggregator.GetEvent<ApplicationEvent>().Publish(
                    new ApplicationEventPayload
                    {
                        AppId = AppId,
                        Type = ApplicationEventType.Changed
                    });
            }
        }

        /// <summary>
        /// Also receives the events this class publishes itself (EndPointMoved, EndPointAdded,
        /// Changed, SelectionChanged, Validate), which fall through as no-ops. Any
        /// ApplicationEventType value not listed throws ArgumentOutOfRangeException, so a new value
        /// must be added here.
        /// </summary>
        private void ApplicationEventsHandler(ApplicationEventPayload obj)
        {
            switch (obj.Type)
            {
                case ApplicationEventType.AddFunctionBlock:
                    OnAddFunctionBlock(obj);
                    break;

                case ApplicationEventType.AddDataMapBlock:
                    OnAddMap(obj);
                    break;

                case ApplicationEventType.EndPointMoved:
                case ApplicationEventType.EndPointAdded:
                    break;

                case ApplicationEventType.Changed:
                    break;

                case ApplicationEventType.RenameFunctionBlock:
                    OnRenameFunctionBlock(obj);
                    break;

                case ApplicationEventType.SelectionChanged:
                case ApplicationEventType.Validate:
                    break;

                case ApplicationEventType.RenameIoBlock:
                    OnRenameIoBlock(obj);
                    break;

                case ApplicationEventType.ChangeTypeOfIOBlock:
                    OnChangeTypeOfIoBlock(obj);
                    break;

                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        /// <summary>
        /// There is no AppId check here. The block is looked up by Id in this instance's own
        /// collection, so other applications' editors find nothing and return.
        /// </summary>
        private void OnRenameFunctionBlock(ApplicationEventPayload aep)
        {
            var ab = FunctionBlocks.FirstOrDefault(entry => entry.ElementDetails.Id == aep.FunctionBlockId);
            if (ab == null)
            {
                return;
            }
            // The block loaded from "events\E_RESTART.fbt" keeps its current name.
            // TriggerInstanceRename is called with the old name and the unchanged Name.
            if (ab.RelativePath == "events\\E_RESTART.fbt")
            {
                ab.ElementDetails.TriggerInstanceRename(aep.FunctionBlockOldName, ab.Name);
            }
            else
            {
                // A different result means the desired name was taken or contained parentheses.
                // For example, if "FB2" exists, "FB2" becomes "FB2_1". TriggerInstanceRename then
                // receives that adjusted name, and nothing else in the model changes in this call.
                var x = GenerateUniqueName(aep.FunctionBlockDesiredName);
                if (x != aep.FunctionBlockDesiredName)
                {
                    ab.ElementDetails.TriggerInstanceRename(aep.FunctionBlockOldName, x);
                }
                else
                {
                    // The name is accepted as is. The block is renamed, and every connector end
                    // and endpoint key that starts with the old name is rewritten.
                    ab.Name = aep.FunctionBlockDesiredName;

                    var oldName = aep.FunctionBlockOldName;
                    // The trailing dot limits matches to a name prefix. For example, "FB1." does
                    // not match "FB10.IN", and StartsWith leaves "XFB1.IN" alone.
                    oldName = oldName + ".";
                    var newName = aep.FunctionBlockDesiredName;
                    newName = newName + ".";


                    foreach (var connector in Connectors)
                    {
                        if (connector.Source != null && connector.Source.StartsWith(oldName))
                        {
                            // Replace rewrites every occurrence, not just the prefix. For example,
                            // "FB1.OUT" becomes "FB2.OUT" when FB1 is renamed to FB2.
                            connector.Source = connector.Source.Replace(oldName, newName);
                        }
                        if (connector.Destination != null && connector.Destination.StartsWith(oldName))
                        {
                            connector.Destination = connector.Destination.Replace(oldName, newName);
                        }                        
                    }
                    // ToList snapshots the endpoints before keys change. Each key is removed, the
                    // name rewritten and the entry re-added only if the new key is free. An
                    // endpoint whose new name already exists stays in the list but leaves the
                    // dictionary.
                    foreach (var ep in EndPoints.ToList().Where(ep => ep.QualifiedName.StartsWith(oldName)))
                    {
                        _endPointsDictionary.Remove(ep.QualifiedName);
                        ep.QualifiedName = ep.QualifiedName.Replace(oldName, newName);
                        if (!_endPointsDictionary.ContainsKey(ep.QualifiedName))
                        {
                            _endPointsDictionary.Add(ep.QualifiedName, ep);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Same renaming logic as for function blocks, without the E_RESTART exception. After the
        /// local update, the rename is passed to the device connector update and published as
        /// RenameElement, with the application block's name as parent.
        /// </summary>
        private void OnRenameIoBlock(ApplicationEventPayload aep)
        {
            var ab = IoBlocks.FirstOrDefault(entry => entry.ElementDetails.Id == aep.FunctionBlockId);
            if (ab == null)
            {
                return;
            }
            var x = GenerateUniqueName(aep.FunctionBlockDesiredName);
            if (x != aep.FunctionBlockDesiredName)
            {
                ab.ElementDetails.TriggerInstanceRename(aep.FunctionBlockOldName, x);                

                // When the name is adjusted, the method returns before anything is renamed or
                // published.
                return;
            }

            ab.Name = aep.FunctionBlockDesiredName;


            var oldName = aep.FunctionBlockOldName;
            oldName = oldName + ".";
            var newName = aep.FunctionBlockDesiredName;
            newName = newName + ".";
            foreach (var connector in Connectors)
            {
                //Replace (.InputNames)           
                if (connector.Source!=null && connector.Source.StartsWith(oldName) )
                {
                    connector.Source = connector.Source.Replace(oldName, newName);
                }
                if (connector.Destination != null && connector.Destination.StartsWith(oldName) )
                {
                    connector.Destination = connector.Destination.Replace(oldName, newName);
                    
                }
            }
            foreach (var ep in EndPoints.ToList().Where(ep => ep.QualifiedName.StartsWith(oldName)))
            {
                _endPointsDictionary.Remove(ep.QualifiedName);
                ep.QualifiedName = ep.QualifiedName.Replace(oldName, newName);
                if (!_endPointsDictionary.ContainsKey(ep.QualifiedName))
                {
                    _endPointsDictionary.Add(ep.QualifiedName, ep);
                }
            }
            // The ?. yields a null parent name when the model provider has no application block
            // for this AppId. Publishing continues either way.
            var instanceName = this.ModelProvider.GetApplicationBlockModel(AppId)?.Name;
            var newEntry = new ApplicationElementInfo()
            {
                OldName = aep.FunctionBlockOldName,
                NewName = aep.FunctionBlockDesiredName,
                parentElementName = instanceName,
                EditorType = RenameEditorType.ApplicationBlock
            };
            DocumentUpdate.DeviceConnectorUpdate(newEntry, false);
            _eventAggregator.GetEvent<RenameElement>().Publish(newEntry);
        }

        /// <summary>
        /// Retypes an IO block. SourceFile carries a data type name, which becomes both the map
        /// file stem and the parsed AllDataTypes value. For example, a SourceFile of "X" gives
        /// RelativePath "X.map" and AllDataTypes.X. Enum.Parse throws ArgumentException for a name
        /// that is not a member.
        /// </summary>
        private void OnChangeTypeOfIoBlock(ApplicationEventPayload aep)
        {
            var ab = IoBlocks.FirstOrDefault(entry => entry.ElementDetails.Id == aep.FunctionBlockId);
            if (ab == null)
            {
                return;
            }
            ab.RelativePath = aep.SourceFile + ".map";
            var oldName = aep.FunctionBlockOldName;
            var newName = aep.FunctionBlockDesiredName;
            var dataType = (AllDataTypes)Enum.Parse(typeof(AllDataTypes), aep.SourceFile);

            // Matching here uses the old name without an added dot, unlike the rename handlers.
            // Each matching end takes the new data type, and the connector is reclassified as
            // Invalid or DataFlow through IsInVaidConnector.
            foreach (var connector in Connectors)
            {
                //Replace (.Datatype)
                if (connector.Source != null && connector.Source.StartsWith(oldName))
                {
                    connector.Source = connector.Source.Replace(oldName, newName);
                    connector.SourceDataType = dataType;
                    if (connector.IsInVaidConnector())
                    {
                        connector.ConnectorType = AppConnectorType.Invalid;
                    }
                    else
                    {
                        connector.ConnectorType = AppConnectorType.DataFlow;
                    }
                }
                if (connector.Destination != null && connector.Destination.StartsWith(oldName))
                {
                    connector.Destination = connector.Destination.Replace(oldName, newName);
                    connector.DestinationDataType = dataType;
                    if (connector.IsInVaidConnector())
                    {
                        connector.ConnectorType = AppConnectorType.Invalid;
                    }
                    else
                    {
                        connector.ConnectorType = AppConnectorType.DataFlow;
                    }
                }
            }
            // Endpoints under the old name leave both the list and the dictionary, and nothing
            // here re-adds them. AddEndPoint registers endpoints again when ElementDiscovered
            // events arrive for the retyped block.
            foreach (var ep in EndPoints.ToList().Where(ep => ep.QualifiedName.StartsWith(oldName)))
            {
                _endPointsDictionary.Remove(ep.QualifiedName);
                EndPoints.Remove(ep);
            }
        }

        /// <summary>
        /// Adds a function block dropped on this application's canvas. The order is: classify the
        /// source folder, check target support, load the type, name the instance, create the model
        /// and element, then record the addition for undo.
        /// </summary>
        private void OnAddFunctionBlock(ApplicationEventPayload obj)
        {
            // Is this event for us
            if (obj.AppId != AppId)
            {
                return;
            }
          
            //Determine the AB.FunctionBlock.TypeSource
            FunctionBlockTypeSource functionBlockTypeSource;
            string localFunctionBlockFilePath;
            var isSystem = false;
            // Folders are tested in a fixed order: FzFbFolder, FbrtFbFolder, the SI directory, and
            // otherwise the project's function blocks directory. The final branch expects
            // SourceFile to be at least as long as that directory path, because Substring throws
            // ArgumentOutOfRangeException otherwise.
            if (obj.SourceFile.StartsWith(ComponentResolver.FzFbFolder))
            {
                functionBlockTypeSource = FunctionBlockTypeSource.BrivoVia;
                localFunctionBlockFilePath = obj.SourceFile.Substring(ComponentResolver.FzFbFolder.Length);
                isSystem = true;
            }
            else if (obj.SourceFile.StartsWith(ComponentResolver.FbrtFbFolder))
            {
                functionBlockTypeSource = FunctionBlockTypeSource.Fbrt;
                localFunctionBlockFilePath = obj.SourceFile.Substring(ComponentResolver.FbrtFbFolder.Length);
                isSystem = true;
            }
            else
            {
                var siDirectory = ProjectManager.GetSiDirectory();
                if (obj.SourceFile.StartsWith(siDirectory))
                {
                    localFunctionBlockFilePath = obj.SourceFile.Substring(siDirectory.Length);
                    functionBlockTypeSource = FunctionBlockTypeSource.Module;
                }
                else
                {
                    var functionBlocksDirectory = ProjectManager.GetFunctionBlocksDirectory();
                    localFunctionBlockFilePath = obj.SourceFile.Substring(functionBlocksDirectory.Length);
                    functionBlockTypeSource = FunctionBlockTypeSource.Project;
                }
            }

            // IsFbSupported returns false for Fbrt and Module, so only BrivoVia and Project
            // sources get past this check, and only with a Core target. Nothing is loaded for a
            // rejected file.
            if (!IsFbSupported(functionBlockTypeSource))
            {
                var message = $"{Path.GetFileNameWithoutExtension(obj.SourceFile)} function block not supported by target {Target} runtime";
                OutputMessage.PostOutputMessage(
                    message,
                    new int?(0),
                    0,
                    OutputWindowMessageType.Error,
                    OutputWindowSourceType.Project);
                return;
            }
            // The remainder keeps its leading separator after Substring. For example, with
            // directory "C:\P\FBs" and file "C:\P\FBs\sub\A.fbt", the cut gives "\sub\A.fbt" and
            // the trim gives "sub\A.fbt".
            localFunctionBlockFilePath = localFunctionBlockFilePath.TrimStart(Path.DirectorySeparatorChar);
            var fbGuid = FunctionBlockService.LoadFunctionBlock(obj.SourceFile, isSystem);

            // LoadFunctionBlock signals failure with Guid.Empty, and the drop is then abandoned
            // with an error message.
            if (fbGuid == Guid.Empty)
            {
                OutputMessage.PostOutputMessage(
                    $"Invalid function flock file {obj.SourceFile}",
                    new int?(0),
                    0,
                    OutputWindowMessageType.Error,
                    OutputWindowSourceType.Project);
                return;
            }
            String shortname = (Path.GetFileNameWithoutExtension(obj.SourceFile));
            // The instance name starts from the file name without extension and is made unique
            // across both block collections. For example, "Timer" becomes "Timer_1" when "Timer"
            // exists.
            var desiredName = GenerateUniqueName(shortname);
            //Store the functionblock
            var functionBlockModel = _fbFactoryM.CreateExport().Value;
            functionBlockModel.Setup(fbGuid, Guid.NewGuid(), EditorType.ApplicationEditor);
            functionBlockModel.Color = ColorCodingService.GetFunctionBlockColor(functionBlockTypeSource, functionBlockModel.FunctionBlockType);
           
            //Only one E_RESTART element is allowed.
            if (functionBlockModel.FunctionBlockType == "E_RESTART")
            {
                // A second E_RESTART is refused without a message. The model created above is
                // discarded, and no element or undo entry is added.
                if (FunctionBlocks.Any(fb => fb.ElementDetails.FunctionBlockType == "E_RESTART"))
                {
                    return;
                }
            }

            var appElement = _fbFactory.CreateExport().Value;
            appElement.Initialize(this, AppId, functionBlockModel);
            appElement.Left = SnapService.SnapHorizontalValue(obj.DropX);
            appElement.Top = SnapService.SnapVerticalValue(obj.DropY);
            appElement.RelativePath = localFunctionBlockFilePath;
            appElement.TypeSource = functionBlockTypeSource;
            appElement.Name = desiredName;
            appElement.Comment = "Application function block";
            _functionBlocks.Add(appElement);

            // The element just added goes onto FunctionBlockUndoStack together with an
            // AddFunctionBlock event, so UndoAddFunctionBlock can pop the two as a pair.
            var undoAction = appElement;
            // Adding a block records it for undo; a new action clears the redo stacks.
            if (!UndoRedoAction.Any(x => x.AppID == AppId))
            {
                UndoRedoAction.Add(new UndoRedoItems() { AppID = AppId });
            }
            UndoRedoItems _UndoAction = UndoRedoAction.FirstOrDefault(item => item.AppID == AppId);
            _UndoAction.FunctionBlockUndoStack.Push(undoAction);
            _UndoAction.UndoStackEvent.Push(UndoRedoEventType.AddFunctionBlock);
            _UndoAction.ClearRedo();

        }

        /// <summary>
        /// Adds an IO block dropped on this application's canvas. It is accepted only for the Core
        /// target, and only when the map file lies under FzFbFolder (a BrivoVia map) or the project
        /// maps directory. Other locations are ignored without a message.
        /// </summary>
        private void OnAddMap(ApplicationEventPayload obj)
        {
            // Is this event for us
            if (obj.AppId != AppId)
            {
                return;
            }
       
            if (Target != ApplicationBlockTarget.Core)
            {
                OutputMessage.PostOutputMessage(
                    "IO Blocks not supported by User Interface runtime",
                    new int?(0),
                    0,
                    OutputWindowMessageType.Error,
                    OutputWindowSourceType.Project);
                return;
            }
            DataMapType dataMapType;
            string localMapFilePath;
            if (obj.SourceFile.StartsWith(ComponentResolver.FzFbFolder))
            {
                dataMapType = DataMapType.BrivoVia;
                localMapFilePath = obj.SourceFile.Substring(ComponentResolver.FzFbFolder.Length);
            }
            else
            {
                var mapDirectory = ProjectManager.GetMapsDirectory();
                if (!obj.SourceFile.StartsWith(mapDirectory))
                {
                    return;
                }
                dataMapType = DataMapType.Project;
                localMapFilePath = obj.SourceFile.Substring(mapDirectory.Length);
            }

            // The mapping is loaded before the name is computed. The instance name is the file
            // stem made unique, as for function blocks.
            var iob = ModelProvider.LoadMapping(obj.SourceFile);
            localMapFilePath = localMapFilePath.TrimStart(Path.DirectorySeparatorChar);
            String shortname = (Path.GetFileNameWithoutExtension(obj.SourceFile));
            var desiredName = GenerateUniqueName(shortname);

            var ioBlockModel = _iobFactoryM.CreateExport().Value;
            ioBlockModel.Setup(iob, Guid.NewGuid(), EditorType.ApplicationEditor);
            ioBlockModel.Color = ColorCodingService.GetMapColor();
            ioBlockModel.DataMapTypeEditor = dataMapType;
            ioBlockModel.OpactiyInitailValue = 1;
            // The file stem is checked before the payload's target. For example, a file named
            // "Output" gives OUT even if the payload says IN. Any other stem without a payload
            // target gives NONE.
            if (shortname == "Output" || obj.Target == IOBlockTarget.OUT)
                ioBlockModel.Target = IOBlockTarget.OUT;
            else if (shortname == "Input" || obj.Target == IOBlockTarget.IN)
                ioBlockModel.Target = IOBlockTarget.IN;
            else 
                ioBlockModel.Target = IOBlockTarget.NONE;

            var appElement = _iobFactory.CreateExport().Value;
            appElement.Initialize(this, AppId, ioBlockModel);
            appElement.Left = SnapService.SnapHorizontalValue(obj.DropX);
            appElement.Top = SnapService.SnapVerticalValue(obj.DropY);
            appElement.RelativePath = localMapFilePath;
            appElement.MapType = dataMapType;                       
            appElement.Name = desiredName;
            appElement.Comment = "Application block IOBlock";
            _ioBlocks.Add(appElement);

            // The addition is recorded the same way as for function blocks: the element on
            // IoBlockUndoStack and an AddIoBlock event, with the redo side cleared.
            if (!UndoRedoAction.Any(x => x.AppID == AppId))
            {
                UndoRedoAction.Add(new UndoRedoItems() { AppID = AppId });
            }
            UndoRedoItems _UndoAction = UndoRedoAction.FirstOrDefault(item => item.AppID == AppId);
            _UndoAction.IoBlockUndoStack.Push(appElement);
            _UndoAction.UndoStackEvent.Push(UndoRedoEventType.AddIoBlock);
            _UndoAction.ClearRedo();
        }

        /// <summary>
        /// Only the active editor reacts to tool-mode entry. Tool types other than the two listed
        /// are ignored here.
        /// </summary>
        private void EnterToolModeHandler(ToolEventInfo tei)
        {
            if (!IsActive)
            {
                return;
            }
            switch (tei.Type)
            {
                case ToolType.AddConnectionEndPoint:
                    OnAddConnectionEndPoint(tei);
                    break;

                case ToolType.EditConnection:
                    OnEditConnection(tei);
                    break;
            }
        }

        /// <summary>
        /// A second endpoint click completes the connector being drawn. A first click starts one,
        /// narrows the valid targets, and records AddConnector for undo straight away, before the
        /// connector is finished.
        /// </summary>
        private void OnAddConnectionEndPoint(ToolEventInfo tei)
        {
            // Second click: the open connector gets its other end and all endpoints are
            // re-enabled. EditMode and _editedConnector stay set until ExitToolModeHandler runs.
            if (_editedConnector != null)
            {
                _editedConnector.ConnectToEndPoint(tei.EndPointQualifiedName);
                EnableAllEndpoints();
                return;
            }
            EditMode = true;
            _editedConnector = _connectorFactory.CreateExport().Value;
            _editedConnector.Initialize(null, this, AppId);
            _editedConnector.EditorType = EditorType;
            _editedConnector.ConnectToEndPoint(tei.EndPointQualifiedName);
            // From here on, only endpoints compatible with the source's entry type, data type and
            // fan-in setting accept the next click.
            SelectTargetEndpoints(tei.EndPointQualifiedName);
            
            // The connector joins Connectors at once, before it has a destination, so it exists in
            // the model while it is being drawn.
            Connectors.Add(_editedConnector);

            if (!UndoRedoAction.Any(x => x.AppID == AppId))
            {
                UndoRedoAction.Add(new UndoRedoItems() { AppID = AppId });
            }            
            UndoRedoItems _UndoAction = UndoRedoAction.FirstOrDefault(item => item.AppID == AppId);                
            // The live connector instance is recorded, which lets UndoAddConnector DeInitialize
            // the same object it removes.
            _UndoAction.ConnectorsUndoStack.Push(_editedConnector);
            _UndoAction.UndoStackEvent.Push(UndoRedoEventType.AddConnector);
            _UndoAction.ClearRedo();

        }

        /// <summary>
        /// Starts editing an existing connector from one of its points. A connector already being
        /// edited blocks a new edit.
        /// </summary>
        private void OnEditConnection(ToolEventInfo tei)
        {
            if (_editedConnector != null)
            {
                return;
            }
            _editedConnector = Connectors.FirstOrDefault(entry => entry.Id == tei.ConnectionId);
            if (_editedConnector != null)
            {
                // The source endpoint is preferred and the destination is the fallback. Either one
                // decides which endpoints are offered as compatible targets.
                var endPointQualifiedName = _editedConnector.Source;
                if (string.IsNullOrEmpty(endPointQualifiedName))
                {
                    endPointQualifiedName = _editedConnector.Destination;
                }
                // On this return and the next, _editedConnector stays set to the found connector
                // while EditMode is unchanged. Later OnEditConnection calls then return at once
                // until ExitToolModeHandler clears it.
                if (string.IsNullOrEmpty(endPointQualifiedName))
                {
                    return;
                }
                var ep = GetEndPoint(endPointQualifiedName);
                if (ep == null)
                {
                    return;
                }
                EditMode = true;
                SelectTargetEndpoints(endPointQualifiedName);
                _editedConnector.EditFromPoint(tei.ConnectionPointId);
            }
        }

        /// <summary>
        /// Configures every endpoint, including the source itself, against the source's element
        /// type, data type and CanFanIn. An unknown qualified name leaves every endpoint as it was.
        /// </summary>
        private void SelectTargetEndpoints(string qName)
        {
            var sourceEndPoint = GetEndPoint(qName);
            if (sourceEndPoint == null)
            {
                return;
            }
            foreach (var ep in _endPoints)
            {
                ep.SetupFor(sourceEndPoint.ElementType, sourceEndPoint.DataType, sourceEndPoint.CanFanIn);
            }
        }

        /// <summary>
        /// Undoes the narrowing done by SelectTargetEndpoints, so every endpoint accepts
        /// connections again.
        /// </summary>
        private void EnableAllEndpoints()
        {
            foreach (var ep in _endPoints)
            {
                ep.SetupForAnything();
            }
        }

        /// <summary>
        /// Leaving tool mode ends editing. EndPath runs only for EndConnection. Any other exit type
        /// just drops the editing state, and the connector stays in Connectors either way.
        /// </summary>
        private void ExitToolModeHandler(ToolEventInfo tei)
        {
            if (!IsActive)
            {
                return;
            }
            if (_editedConnector == null)
            {
                return;
            }
            if (tei.Type == ToolType.EndConnection)
            {
                _editedConnector.EndPath();
            }
            EnableAllEndpoints();
            EditMode = false;
            _editedConnector = null;
        }

        private void ToolEventHandler(ToolEventInfo tei)
        {
            if (!IsActive)
            {
                return;
            }
            // Every place that sets EditMode to true also sets _editedConnector, so this gate
            // protects the dereferences below.
            if (!EditMode)
            {
                return;
            }
            switch (tei.Type)
            {
                case ToolType.AddConnectionPathPoint:
                    _editedConnector.AddPathPoint(tei.MousePoint);
                    break;

                case ToolType.MovePathPoint:
                    _editedConnector.MoveFloatingPoint(tei);
                    break;
            }
        }

        #endregion
     
        #region Functions

        /// <summary>
        /// Parentheses become underscores first, then the name is checked against all function and
        /// IO block names using ordinal, case-sensitive comparison. For example, "Timer(2)" becomes
        /// "Timer_2_". If "Add" and "Add_1" are both taken, "Add" becomes "Add_2". A null name
        /// throws at Replace.
        /// </summary>
        public string GenerateUniqueName(string desiredName)
        {
            desiredName = desiredName.Replace("(", "_");
            desiredName = desiredName.Replace(")", "_");
            var usedNames = _functionBlocks.Select(fb => fb.Name).ToList();
            usedNames.AddRange(_ioBlocks.Select(pt => pt.Name));
            if (!usedNames.Contains(desiredName))
            {
                return desiredName;
            }
            // The counter starts at 1 and rises until a free name appears. The loop always ends
            // because the used-name list is finite.
            var prefix = desiredName + "_";
            var i = 1;
            string newName;
            do
            {
                newName = prefix + i;
                i++;
            } while (usedNames.Contains(newName));
            return newName;
        }

        /// <summary>
        /// True while a connector is being drawn or edited. ToolEventHandler forwards path-point
        /// events only in this state.
        /// </summary>
        public bool EditMode { get; set; }

        #endregion


        // IAppConnectors

        #region IAppConnectors implementation

        public ObservableCollection<ApplicationBlockConnectorVm> Connectors
        {
            get { return _connectors; }
            // Assignments are discarded, so the same collection instance is returned for the
            // lifetime of the manager. EndPoints and FunctionBlocks use the same pattern.
            set { }
        }

        #endregion

        // IAppSelection

        #region IAppSelection implementation     
  
        public List<ApplicationBlockElementVm<IoBlockViewModel>> SelectedIoBlocks
        {
            // Each call builds a new list, so callers get a snapshot that does not follow later
            // selection changes.
            get { return _ioBlocks.Where(x => x.ElementDetails.Selected).ToList(); }
        }
        public List<ApplicationBlockElementVm<InterfaceViewModel>> SelectedFunctionBlocks
        {
            get { return _functionBlocks.Where(x => x.ElementDetails.Selected).ToList(); }
        }
       

        #region IAppConnectors implementation
        /// <summary>
        /// Creates a connector from a stored model. Matching is by block name, so the blocks must
        /// be added before their connectors. A connector with neither terminal naming a known block
        /// is dropped silently.
        /// </summary>
        public void AddConnector(Connector connector)
        {
            if (_functionBlocks.Any(x => x.Name == connector.Terminal.FunctionBlock) || _functionBlocks.Any(x => x.Name == connector.Terminal1.FunctionBlock))
            {
                var conn = _connectorFactory.CreateExport().Value;
                conn.Initialize(connector, this, AppId);
                conn.EditorType = EditorType;
                Connectors.Add(conn);
            }
            else if (_ioBlocks.Any(x => x.Name == connector.Terminal.FunctionBlock) ||
                _ioBlocks.Any(x => x.Name == connector.Terminal1.FunctionBlock))
            {
                var conn = _connectorFactory.CreateExport().Value;
                conn.Initialize(connector, this, AppId);
                conn.EditorType = EditorType;
                Connectors.Add(conn);
            }
        }

        #endregion

        #endregion


        // IAppEndPoints

        #region IAppEndPoints implementation
  
        public void FunctionBlockMoved(Guid functionBlockId, Vector moveVector)
        {
            // Shifts each endpoint of the moved block and the points of connectors attached to it,
            // then publishes EndPointMoved per endpoint. For example, a move of (10, 0) adds 10 to
            // the boundary's X. Rect is a struct, so the boundary is copied, offset and assigned
            // back.
            foreach (var ep in _endPointsDictionary)
            {
                if (ep.Value.ElementId != functionBlockId)
                {
                    continue;
                }
                var rect = ep.Value.Boundaries;
                rect.Offset(moveVector);
                ep.Value.Boundaries = rect;
                ep.Value.Boundaries.Offset(moveVector);
               
                foreach (var con in Connectors)
                {
                    // Connectors starting at this endpoint move their points that are not free
                    // points. Connectors ending here move only their free points.
                    if (con.Source == ep.Value.QualifiedName)
                    {
                        foreach (var point in con.Points)
                        {
                            if (point.PointType != ConnectorPointType.FreePoint)
                            {
                                point.X = point.X + moveVector.X;
                                point.Y = point.Y + moveVector.Y;
                            }
                        }
                    }
                    else if (con.Destination == ep.Value.QualifiedName)
                    {
                        foreach (var point in con.Points)
                        {
                            if (point.PointType == ConnectorPointType.FreePoint)
                            {
                                point.X = point.X + moveVector.X;
                                point.Y = point.Y + moveVector.Y;
                            }
                        }
                    }
                }

                var eventPayload = new ApplicationEventPayload
                {
                    AppId = AppId,
                    ElementQualifiedName = ep.Value.QualifiedName,
                    ElementId = ep.Value.Id,
                    Type = ApplicationEventType.EndPointMoved
                };
                _eventAggregator?.GetEvent<ApplicationEvent>().Publish(eventPayload);
            }
        }
        public ObservableCollection<ApplicationBlockEndPointVm> EndPoints
        {
            get { return _endPoints; }
            set { }
        }

        /// <summary>
        /// Registers an endpoint reported by ElementDiscovered, but only for blocks owned by this
        /// instance. Discovery of an existing qualified name is ignored, so repeated events for the
        /// same entry are harmless.
        /// </summary>
        private void AddEndPoint(InterfaceElementInfo info)
        {
            var sourceFbEntry = FunctionBlocks.FirstOrDefault(entry => entry.ElementDetails.Id == info.ParentId);
            var ioEntry = IoBlocks.FirstOrDefault(entry => entry.ElementDetails.Id == info.ParentId);

            if (sourceFbEntry == null && ioEntry == null)
            {
                return;
            }
            var elementName = GetElementName(info.ParentId);
            var isRestart = IsRestart(info.ParentId);
            var entryName = GetEntryName(info.ParentId, info.EntryId, info.EntryType);
            // The key is "BlockName.EntryName". For example, block "FB1" with input "IN" gives
            // "FB1.IN". Renames later rewrite this key in both the list and the dictionary.
            var qualifiedName = elementName + "." + entryName;
            if (_endPointsDictionary.ContainsKey(qualifiedName))
            {
                return;
            }
            var ep = _epFactory.CreateExport().Value;
            ep.EditorType = EditorType;
            ep.ElementId = info.ParentId;
            ep.Id = info.EntryId;
            ep.ElementType = info.EntryType;
            ep.Boundaries = info.Position;
            ep.QualifiedName = qualifiedName;
            // Fan-in is allowed only on endpoints of an E_RESTART function block. IsRestart
            // returns false for IO blocks.
            ep.CanFanIn = isRestart;

            // Only variable entries carry a data type. An input also starts as connected when it
            // already holds a value.
            if (info.EntryType == InterfaceEntryType.InputVariable || info.EntryType == InterfaceEntryType.OutputVariable)
            {
                var dataEntry = GetEntryDataModel(info.ParentId, info.EntryId, info.EntryType);
                if (dataEntry != null)
                {
                    if (info.EntryType == InterfaceEntryType.InputVariable)
                    {
                        ep.Connected = !string.IsNullOrEmpty(dataEntry.DataValue);
                    }
                    ep.DataType = dataEntry.DataType;
                }
            }
            _endPointsDictionary.Add(qualifiedName, ep);
            _endPoints.Add(ep);

            var eventPayload = new ApplicationEventPayload
            {
                Type = ApplicationEventType.EndPointAdded,
                ElementQualifiedName = qualifiedName,
                ElementId = info.EntryId
            };
            _eventAggregator?.GetEvent<ApplicationEvent>().Publish(eventPayload);
        }

        /// <summary>
        /// Returns the first endpoint whose boundary contains the point. When boundaries overlap,
        /// the result follows dictionary enumeration order. Null means no endpoint was hit.
        /// </summary>
        public ApplicationBlockEndPointVm GetEndPointAtLocation(Point point)
        {
            foreach (var ep in _endPointsDictionary)
            {
                if (ep.Value.Boundaries.Contains(point))
                {
                    return ep.Value;
                }
            }
            return null;
        }
        public ApplicationBlockEndPointVm GetEndPoint(string qName)
        {
            if (!_endPointsDictionary.TryGetValue(qName, out ApplicationBlockEndPointVm ep))
            {
                return null;
            }
            return ep;
        }
        /// <summary>
        /// Unknown names give (0, 0) rather than failing. Otherwise the result is the centre of the
        /// endpoint's boundary.
        /// </summary>
        public Point GetEndPointConnectionPoint(string qName)
        {
            if (!_endPointsDictionary.TryGetValue(qName, out ApplicationBlockEndPointVm ep))
            {
                return new Point(0, 0);
            }
            return ep.Boundaries.Center();
        }

        #endregion


        // IAppFunctionBlocks

        #region IAppFunctionBlocks implementation

       
        public ApplicationBlockTarget Target { get; set; }

        public ObservableCollection<ApplicationBlockElementVm<InterfaceViewModel>> FunctionBlocks
        {
            get { return _functionBlocks; }
            set { }
        }

        /// <summary>
        /// Recreates a function block from a stored FunctionBlock entry. It shares the support
        /// check, path rooting, naming and model setup with OnAddFunctionBlock, but it records no
        /// undo entry, so loading does not fill the history.
        /// </summary>
        public void AddFunctionBlock(FunctionBlock entry, EditorType editorType)
        {
            var path = string.Empty;
            // TypeSource is parsed case-insensitively. An unparsable value becomes Unknown, which
            // IsFbSupported rejects with the error message.
            if (!Enum.TryParse(entry.TypeSource, true, out FunctionBlockTypeSource sourceType))
            {
                sourceType = FunctionBlockTypeSource.Unknown;
            }
            if (!IsFbSupported(sourceType))
            {
                var message = $"{Path.GetFileNameWithoutExtension(entry.Path)} function block not supported by target {Target} runtime";
                OutputMessage.PostOutputMessage(
                    message,
                    new int?(0),
                    0,
                    OutputWindowMessageType.Error,
                    OutputWindowSourceType.Project);
                return;
            }
            var isSystem = false;
            switch (sourceType)
            {
                case FunctionBlockTypeSource.Fbrt:
                    isSystem = true;
                    path = ComponentResolver.FbrtFbFolder;
                    break;
               
                case FunctionBlockTypeSource.BrivoVia:
                    isSystem = true;
                    path =  ComponentResolver.FzFbFolder;
                    break;

                case FunctionBlockTypeSource.Project:
                    path = ProjectManager.GetFunctionBlocksDirectory();
                    break;

                case FunctionBlockTypeSource.Module:
                    path = ProjectManager.GetSiDirectory();
                    break;

                case FunctionBlockTypeSource.Unknown:
                    break;

                default:
                    throw new ArgumentOutOfRangeException();
            }

            // An empty root path or a missing file skips the block without any message.
            if (path == string.Empty)
            {
                return;
            }
            var fullpath = Path.Combine(path, entry.Path);
            if (!File.Exists(fullpath))
            {
                return;
            }
            var fbGuid = FunctionBlockService.LoadFunctionBlock(fullpath, isSystem);

            // Names are made unique against blocks loaded so far. A stored name that duplicates an
            // earlier one receives a suffix such as "_1".
            var desiredName = GenerateUniqueName(entry.Name);

            var fbm = _fbFactoryM.CreateExport().Value;
            fbm.Setup(fbGuid, Guid.NewGuid(), editorType);
            fbm.Color = ColorCodingService.GetFunctionBlockColor(sourceType, fbm.FunctionBlockType);
            var appElement = _fbFactory.CreateExport().Value;
            appElement.Initialize(this, AppId, fbm);            
            appElement.LoadFromModel(entry, desiredName);
            _functionBlocks.Add(appElement);
        }

        /// <summary>
        /// Project and BrivoVia blocks need the Core target. Fbrt blocks, which run on the FBRT
        /// runtime, and Module blocks are not supported by it; any other value throws.
        /// </summary>
        private bool IsFbSupported(FunctionBlockTypeSource entryType)
        {
            switch (entryType)
            {
                case FunctionBlockTypeSource.Project:
                case FunctionBlockTypeSource.BrivoVia:
                    return Target == ApplicationBlockTarget.Core;

                case FunctionBlockTypeSource.Fbrt:
                case FunctionBlockTypeSource.Module:
                case FunctionBlockTypeSource.Unknown:
                    return false;
                default:
                    throw new ArgumentOutOfRangeException(nameof(entryType), entryType, null);
            }
        }
       
        /// <summary>
        /// Identifies the E_RESTART type by the model's FunctionBlockType string. Unknown ids and
        /// IO blocks give false.
        /// </summary>
        public bool IsRestart(Guid fbId)
        {
            var functionBlock = _functionBlocks.FirstOrDefault(entry => entry.ElementDetails.Id == fbId);
            if (functionBlock == null)
            {
                return false;
            }
            return functionBlock.ElementDetails.FunctionBlockType == "E_RESTART";
        }
      
        /// <summary>
        /// Function blocks are searched before IO blocks. An empty string means the id belongs to
        /// neither.
        /// </summary>
        public string GetElementName(Guid fbId)
        {
            var functionBlock = _functionBlocks.FirstOrDefault(entry => entry.ElementDetails.Id == fbId);
            if (functionBlock != null)
            {
                return functionBlock.Name;
            }
            var element = _ioBlocks.FirstOrDefault(entry => entry.ElementDetails.Id == fbId);
            if (element != null)
            {
                return element.Name;
            }
            return string.Empty;
        }

        /// <summary>
        /// Function block entries are tried before IO block entries. The empty string is the shared
        /// "not found" value, which also comes back for InternalVariable.
        /// </summary>
        public string GetEntryName(Guid id, Guid entryId, InterfaceEntryType type)
        {
            var entryName = GetFunctionBlockEntryName(id, entryId, type);
            if (entryName != string.Empty)
            {
                return entryName;
            }
            entryName= GetPortEntryName(id, entryId, type);
            if (entryName != string.Empty)
            {
                return entryName;
            }
            return string.Empty;
        }

        /// <summary>
        /// Each entry type maps to its own list on the block model: events by EventName, data by
        /// DataName, adapters by AdapterName. Any type not listed, or an id not found, gives an
        /// empty string.
        /// </summary>
        private string GetFunctionBlockEntryName(Guid fbId, Guid entryId, InterfaceEntryType type)
        {
            var functionBlock = _functionBlocks.FirstOrDefault(entry => entry.ElementDetails.Id == fbId);
            if (functionBlock == null)
            {
                return string.Empty;
            }
            switch (type)
            {
                case InterfaceEntryType.InEvent:
                    var i = functionBlock.ElementDetails.EventInModels.FirstOrDefault(item => item.Id == entryId);
                    if (i != null)
                    {
                        return i.EventName;
                    }
                    break;

                case InterfaceEntryType.InputVariable:
                    var j = functionBlock.ElementDetails.DataInModels.FirstOrDefault(item => item.Id == entryId);
                    if (j != null)
                    {
                        return j.DataName;
                    }
                    break;

                case InterfaceEntryType.OutEvent:
                    var k = functionBlock.ElementDetails.EventOutModels.FirstOrDefault(item => item.Id == entryId);
                    if (k != null)
                    {
                        return k.EventName;
                    }
                    break;

                case InterfaceEntryType.OutputVariable:
                    var l = functionBlock.ElementDetails.DataOutModels.FirstOrDefault(item => item.Id == entryId);
                    if (l != null)
                    {
                        return l.DataName;
                    }
                    break;

                case InterfaceEntryType.Socket:
                    var m = functionBlock.ElementDetails.AdapterSockets.FirstOrDefault(item => item.Id == entryId);
                    if (m != null)
                    {
                        return m.AdapterName;
                    }
                    break;

                case InterfaceEntryType.Plug:
                    var n = functionBlock.ElementDetails.AdapterPlugs.FirstOrDefault(item => item.Id == entryId);
                    if (n != null)
                    {
                        return n.AdapterName;
                    }
                    break;
            }
            return string.Empty;
        }

        /// <summary>
        /// IO blocks keep events of both directions in one EventModels list and data of both
        /// directions in one DataModels list.
        /// </summary>
        private string GetPortEntryName(Guid id, Guid entryId, InterfaceEntryType type)
        {
            var port = _ioBlocks.FirstOrDefault(entry => entry.ElementDetails.Id == id);
            if (port == null)
            {
                return string.Empty;
            }
            switch (type)
            {
                case InterfaceEntryType.InEvent:
                case InterfaceEntryType.OutEvent:
                    var i = port.ElementDetails.EventModels.FirstOrDefault(item => item.Id == entryId);
                    if (i != null)
                    {
                        return i.EventName;
                    }
                    break;

                case InterfaceEntryType.InputVariable:
                case InterfaceEntryType.OutputVariable:
                    var j = port.ElementDetails.DataModels.FirstOrDefault(item => item.Id == entryId);
                    if (j != null)
                    {
                        return j.DataName;
                    }
                    break;
            }
            return string.Empty;
        }

        /// <summary>
        /// Returns the data model for a variable entry. Function blocks split inputs and outputs,
        /// while IO blocks use one list. Event and adapter types give null. An enum value not
        /// listed throws on whichever block kind matched the id, and an unknown id gives null.
        /// </summary>
        public InterfaceVariableModel GetEntryDataModel(Guid fbId, Guid elementId, InterfaceEntryType type)
        {
            var functionBlock = _functionBlocks.FirstOrDefault(entry => entry.ElementDetails.Id == fbId);
            if (functionBlock != null)
            {
                switch (type)
                {
                    case InterfaceEntryType.InputVariable:
                       return functionBlock.ElementDetails.DataInModels.FirstOrDefault(item => item.Id == elementId);

                    case InterfaceEntryType.OutputVariable:
                        return functionBlock.ElementDetails.DataOutModels.FirstOrDefault(item => item.Id == elementId);

                    case InterfaceEntryType.InEvent:
                    case InterfaceEntryType.OutEvent:
                    case InterfaceEntryType.Socket:
                    case InterfaceEntryType.Plug:
                    case InterfaceEntryType.InternalVariable:
                        return null;

                    default:
                        throw new ArgumentOutOfRangeException(nameof(type), type, null);
                }
            }
            var element = _ioBlocks.FirstOrDefault(entry => entry.ElementDetails.Id == fbId);
            if (element == null)
            {
                return null;
            }
            switch (type)
            {
                case InterfaceEntryType.InputVariable:
                case InterfaceEntryType.OutputVariable:
                    return element.ElementDetails.DataModels.FirstOrDefault(item => item.Id == elementId);

                case InterfaceEntryType.InEvent:
                case InterfaceEntryType.OutEvent:
                case InterfaceEntryType.Socket:
                case InterfaceEntryType.Plug:
                case InterfaceEntryType.InternalVariable:
                    return null;

                default:
                    throw new ArgumentOutOfRangeException(nameof(type), type, null);
            }
        }

        /// <summary>
        /// Addresses the value by block Name and input DataName. A missing block or input leaves
        /// everything unchanged. Sealed is true only for SettingType.Seal, so any other type
        /// unseals the input.
        /// </summary>
        public void SetFunctionBlockDataValue(string functionBlock, string interfaceElement, string value,
            SettingType type, ValueSourceType sourceType)
        {
            var data = FunctionBlocks.FirstOrDefault(entry => entry.Name == functionBlock)?.ElementDetails.DataInModels.FirstOrDefault(entry => entry.DataName == interfaceElement);
            if (data == null)
            {
                return;
            }
            data.SetDefaultValue(value, sourceType);
            data.Sealed = (type == SettingType.Seal);
        }

        #endregion


        // IAppIoBlocks

        #region IAppIoBlocks implementation

        public ObservableCollection<ApplicationBlockElementVm<IoBlockViewModel>> IoBlocks
        {
            get { return _ioBlocks; }
        }


        /// <summary>
        /// Recreates an IO block from a stored model, only for the Core target. An unparsable
        /// TypeSource defaults to Project. No undo entry is recorded.
        /// </summary>
        public void AddIoBlock(IOBlock port, EditorType editorType)
        {
            if (Target != ApplicationBlockTarget.Core)
            {
                OutputMessage.PostOutputMessage(
                    "IO Blocks not supported by User Interface runtime",
                    new int?(0),
                    0,
                    OutputWindowMessageType.Error,
                    OutputWindowSourceType.Project);
                return;
            }
            if (!Enum.TryParse(port.TypeSource, true, out DataMapType dataMapType))
            {
                dataMapType = DataMapType.Project;
            }
            // The map file is looked up in three places: the project maps directory, then
            // FzFbFolder with the stored path, then FzFbFolder\Ioblocks\<Target>.map. For example,
            // Target OUT falls back to "Ioblocks\OUT.map". If all three are missing, the block is
            // skipped.
            var path = ProjectManager.GetMapsDirectory();
            var fullpath = Path.Combine(path, port.Path);
            if (!File.Exists(fullpath))
            {
                path = ComponentResolver.FzFbFolder;
                fullpath = Path.Combine(path, port.Path);
                if (!File.Exists(fullpath))
                {
                    fullpath = Path.Combine(path, @"Ioblocks", port.Target.ToString() + ".map");
                    if (!File.Exists(fullpath))
                    {
                        return;
                    }
                }
            }

            var iob = ModelProvider.LoadMapping(fullpath);
            var desiredName = GenerateUniqueName(port.Name);

            var ioBlockModel = _iobFactoryM.CreateExport().Value;
            ioBlockModel.Setup(iob, Guid.NewGuid(), editorType);
            ioBlockModel.Color = ColorCodingService.GetMapColor();
            ioBlockModel.DataMapTypeEditor = dataMapType;
            ioBlockModel.Target = port.Target;
            var appElement = _iobFactory.CreateExport().Value;
            appElement.Initialize(this, AppId, ioBlockModel);
            appElement.LoadFromModel(port, desiredName);
            _ioBlocks.Add(appElement);
        }
        #endregion

        #region Methods      

        /// <summary>
        /// Empties the five collections only. Undo stacks, edit state and subscriptions remain, and
        /// nothing is DeInitialized.
        /// </summary>
        public void Reset()
        {
            _functionBlocks.Clear();
            _endPoints.Clear();
            _endPointsDictionary.Clear();
            _connectors.Clear();
            _ioBlocks.Clear();
        }

        #region Selection
        /// <summary>
        /// Exclusive selection: only the element with this id stays selected and every connector is
        /// deselected. The property grid then reflects the result.
        /// </summary>
        public void SelectElement(Guid id)
        {
            //deselect all connectors
            foreach (var ab in FunctionBlocks)
            {
                ab.ElementDetails.Selected = (id == ab.ElementDetails.Id);
            }
            foreach (var ab in IoBlocks)
            {
                ab.ElementDetails.Selected = (id == ab.ElementDetails.Id);
            }
            foreach (var con in Connectors)
            {
                con.Selected = false;
            }
            ShowSelectionProperties();
        }

        /// <summary>
        /// Exclusive connector selection: all blocks are deselected, and only the connector with
        /// this id is selected.
        /// </summary>
        public void SelectConnector(Guid id)
        {
            //deselect all elements
            foreach (var ab in FunctionBlocks)
            {
                ab.ElementDetails.Selected = false;
            }
            foreach (var ab in IoBlocks)
            {
                ab.ElementDetails.Selected = false;
            }
            foreach (var con in Connectors)
            {
                con.Selected = (con.Id == id);
            }
            ShowSelectionProperties();
        }

        /// <summary>
        /// Toggles one element's selection without touching the others. This supports
        /// multi-selection, which leaves the property grid empty.
        /// </summary>
        public void ChangeSelectionForElement(Guid id)
        {
            foreach (var ab in FunctionBlocks.Where(fb => fb.ElementDetails.Id == id))
            {
                ab.ElementDetails.Selected = !ab.ElementDetails.Selected;
            }
            foreach (var ab in IoBlocks.Where(fb => fb.ElementDetails.Id == id))
            {
                ab.ElementDetails.Selected = !ab.ElementDetails.Selected;
            }
            ShowSelectionProperties();
        }

        public void ChangeSelectionForConnector(Guid id)
        {
            foreach (var con in Connectors.Where(con => con.Id == id))
            {
                con.Selected = !con.Selected;
            }
            ShowSelectionProperties();
        }

        /// <summary>
        /// Applies renames made outside the canvas. ProjectItems renames a block's file and type,
        /// Mapping renames a data entry of every IO block using that map, and FunctionBlock renames
        /// entries of every instance of that type. Connector ends and endpoint keys are then
        /// rewritten through UpdateConnectorsAfterRenaming.
        /// </summary>
        public void RenameElement(ApplicationElementInfo aeInfo)
        {
            switch (aeInfo.EditorType)
            {
                case RenameEditorType.ApplicationBlock:
                    break;

                case RenameEditorType.ProjectItems:
                    // RelativePath holds only a file name, so both old and new paths are reduced
                    // to file names. The new stem becomes the type name or map type.
                    var oldPath = Path.GetFileName(aeInfo.OldName);
                    var newPath = Path.GetFileName(aeInfo.NewName);
                    var newName = Path.GetFileNameWithoutExtension(aeInfo.NewName);

                    if (aeInfo.ElementType == RenamedElementType.FunctionBlock)
                    {
                        FunctionBlocks.Where(x => x.RelativePath == oldPath).ToList().ForEach(x => { x.RelativePath = newPath; x.ElementDetails.ChangeType(newName); });

                    }
                    if (aeInfo.ElementType == RenamedElementType.DataMap)
                    {
                        IoBlocks.Where(x => x.RelativePath == oldPath).ToList().ForEach(x => { x.RelativePath = newPath; x.ElementDetails.MapType = newName; });
                    }
                    break;

                case RenameEditorType.Mapping:
                    // Matches IO blocks by map file stem. For example, for map "Motor" with block
                    // "Motor_1", renaming "Speed" to "Rpm" turns "Motor_1.Speed" into
                    // "Motor_1.Rpm".
                    foreach (var port in IoBlocks.Where(x => Path.GetFileNameWithoutExtension(x.RelativePath) == aeInfo.parentElementName).ToList())
                    {
                        port.ElementDetails.DataModels.Where(x => x.DataName == aeInfo.OldName).ToList().ForEach(x => { x.Loading = true; x.DataName = aeInfo.NewName; x.Loading = false; });
                        UpdateConnectorsAfterRenaming($"{port.Name}.{aeInfo.OldName}", $"{port.Name}.{aeInfo.NewName}");
                    }
                    break;

                case RenameEditorType.FunctionBlock:
                    foreach (var fb in FunctionBlocks.Where(x => Path.GetFileNameWithoutExtension(x.RelativePath) == aeInfo.parentElementName).ToList())
                    {
                        // DataIn renames matching entries in both the input and the output list.
                        // EventIn does the same for both event lists.
                        if (aeInfo.ElementType == RenamedElementType.DataIn)
                        {
                            fb.ElementDetails.DataInModels.Where(x => x.DataName == aeInfo.OldName).ToList().ForEach(x => { x.Loading = true; x.DataName = aeInfo.NewName; x.Loading = false; });
                            fb.ElementDetails.DataOutModels.Where(x => x.DataName == aeInfo.OldName).ToList().ForEach(x => { x.Loading = true; x.DataName = aeInfo.NewName; x.Loading = false; });
                        }
                        if (aeInfo.ElementType == RenamedElementType.EventIn)
                        {
                            fb.ElementDetails.EventInModels.Where(x => x.EventName == aeInfo.OldName).ToList().ForEach(x => { x.Loading = true; x.EventName = aeInfo.NewName; x.Loading = false; });
                            fb.ElementDetails.EventOutModels.Where(x => x.EventName == aeInfo.OldName).ToList().ForEach(x => { x.Loading = true; x.EventName = aeInfo.NewName; x.Loading = false; });
                        }
                        UpdateConnectorsAfterRenaming($"{fb.Name}.{aeInfo.OldName}", $"{fb.Name}.{aeInfo.NewName}");
                    }
                    break;
            }

        }

        /// <summary>
        /// Connectors and endpoints are matched on the exact qualified name, so "FB1.IN" leaves
        /// "FB1.IN2" alone, also at the other end of a connector.
        /// </summary>
        private void UpdateConnectorsAfterRenaming(string oldName, string newName)
        {
            foreach (var con in Connectors.Where(con => con.Source == oldName || con.Destination == oldName))
            {
                // _loading is raised around the endpoint-name assignments and lowered afterwards
                // for each connector.
                con._loading = true;
                if (con.Source == oldName)
                {
                    con.Source = newName;
                }
                if (con.Destination == oldName)
                {
                    con.Destination = newName;
                }
                con._loading = false;
            }
            // Endpoint keys are rewritten with the same remove, rename and add-if-free steps as
            // the rename handlers.
            foreach (var ep in EndPoints.ToList().Where(ep => ep.QualifiedName == oldName))
            {
                _endPointsDictionary.Remove(ep.QualifiedName);
                ep.QualifiedName = newName;
                if (!_endPointsDictionary.ContainsKey(ep.QualifiedName))
                {
                    _endPointsDictionary.Add(ep.QualifiedName, ep);
                }
            }
        }

        /// <summary>
        /// Only Rename and Delete are dispatched. Any other event type does nothing.
        /// </summary>
        public void ModificationOfElement(ModifiedElementInfo meInfo)
        {
            switch (meInfo.EventType)
            {
                case ModifiedEventType.Rename:
                    RenameElement(meInfo);
                    break;

                case ModifiedEventType.Delete:
                    DeleteElement(meInfo);
                    break;
            }
        }

        /// <summary>
        /// Deletions made outside the canvas go through DeleteSelection, so they are recorded for
        /// undo. ClearSelection runs first so that only the affected blocks or connectors are
        /// removed.
        /// </summary>
        private void DeleteElement(ModifiedElementInfo meInfo)
        {

            switch (meInfo.EditorType)
            {
                case ModifiedEditorType.ProjectItems:
                    ClearSelection();
                    if (meInfo.ElementType == ModifiedElementType.FunctionBlock)
                    {
                        // Blocks are matched by file name. Locked function blocks survive because
                        // DeleteSelection deselects them before removing anything.
                        FunctionBlocks.Where(x => x.RelativePath == Path.GetFileName(meInfo.parentElementName)).ToList().ForEach(x => x.ElementDetails.Selected = true);
                        DeleteSelection();
                    }
                    if (meInfo.ElementType == ModifiedElementType.DataMap)
                    {
                        IoBlocks.Where(x => x.RelativePath == Path.GetFileName(meInfo.parentElementName)).ToList().ForEach(x => x.ElementDetails.Selected = true);
                        DeleteSelection();
                    }
                    break;
                case ModifiedEditorType.Mapping:
                    ClearSelection();
                    foreach (var ab in IoBlocks.Where(x => Path.GetFileNameWithoutExtension(x.RelativePath) == Path.GetFileNameWithoutExtension(meInfo.parentElementName)).ToList())
                    {
                        // The data entry leaves every IO block built from this map. Its connectors
                        // and endpoint are then removed through DeleteConnectors using
                        // "BlockName.Entry".
                        ab.ElementDetails.DataModels.RemoveAll(x => x.DataName == meInfo.OldName);
                        var oldQualifiedName = $"{ab.Name}.{meInfo.OldName}";                        
                        DeleteConnectors(oldQualifiedName);

                    }
                    break;
                    
                case ModifiedEditorType.InternalVariable:
                    ClearSelection();
                    foreach (var ab in FunctionBlocks.Where(x => Path.GetFileNameWithoutExtension(x.RelativePath) == Path.GetFileNameWithoutExtension(meInfo.parentElementName)).ToList())
                    {
                        switch (meInfo.ElementType)
                        {
                            case ModifiedElementType.DataIn:
                                // Only the list named by ElementType is pruned. The connectors of
                                // the entry go for every function block of this type.
                                ab.ElementDetails.DataInModels.RemoveAll(x => x.DataName == meInfo.OldName);
                                break;
                            case ModifiedElementType.DataOut:
                                ab.ElementDetails.DataOutModels.RemoveAll(x => x.DataName == meInfo.OldName);
                                break;
                            case ModifiedElementType.EventIn:
                                ab.ElementDetails.EventInModels.RemoveAll(x => x.EventName == meInfo.OldName);
                                break;
                            case ModifiedElementType.EventOut:
                                ab.ElementDetails.EventOutModels.RemoveAll(x => x.EventName == meInfo.OldName);
                                break;
                        }
                        var oldQualifiedName = $"{ab.Name}.{meInfo.OldName}";
                        DeleteConnectors(oldQualifiedName);
                    }
                    
                    break;
            }
        }

        /// <summary>
        /// Marks the connectors touching the name and lets DeleteSelection remove them and record
        /// RemoveConnector entries. The callers cleared the selection first, so no block is removed
        /// with them. The endpoint is dropped from both stores afterwards.
        /// </summary>
        private void DeleteConnectors(string qualifiedName)
        {
            foreach (var ab in Connectors.Where(x => x.Source == qualifiedName || x.Destination == qualifiedName).ToList())
            {

                ab.Selected = true;
            }
        
            DeleteSelection();  
            
            EndPoints.RemoveAll(x => x.QualifiedName == qualifiedName);
            _endPointsDictionary.Remove(qualifiedName);            

        }

        private void RenameElement(ModifiedElementInfo meInfo)
        {
            switch (meInfo.EditorType)
            {
                case ModifiedEditorType.ApplicationBlock:

                    break;
                case ModifiedEditorType.Mapping:

                    break;
                case ModifiedEditorType.InternalVariable:

                    break;
                case ModifiedEditorType.ProjectItems:

                    break;
            }

        }

        /// <summary>
        /// Removes the selected blocks, their endpoints and every connector touching those
        /// endpoints, and records each removal for undo. Locked function blocks are deselected
        /// first and so survive.
        /// </summary>
        public void DeleteSelection()
        {
            foreach (var ab in FunctionBlocks.Where(entry => entry.Locked))
            {
                ab.ElementDetails.Selected = false;
            }

            var elementsToRemove = FunctionBlocks.Where(entry => entry.ElementDetails.Selected).Select(fb => fb.ElementDetails.Id).ToList();            
            elementsToRemove.AddRange(IoBlocks.Where(entry => entry.ElementDetails.Selected).Select(entry => entry.ElementDetails.Id).ToList());                 
           
            //Get all ep that are from the same elements
            var epToRemove = EndPoints.Where(ep => elementsToRemove.Contains(ep.ElementId)).Select(ep => ep.QualifiedName).ToList();
            
            //Select all connectors that deal with that ep
            foreach (ApplicationBlockConnectorVm aep in Connectors.Where(con => epToRemove.Contains(con.Source) || epToRemove.Contains(con.Destination)))
            {
                aep.Selected = true;
            }          
            
            EndPoints.RemoveAll(ep => elementsToRemove.Contains(ep.ElementId));

            foreach (var ep in epToRemove)
            {
                _endPointsDictionary.Remove(ep);
            }

            // Both lists are taken before removal, because the selection flags are what the
            // removal below reads.
            var tempFbs = FunctionBlocks.Where(entry => entry.ElementDetails.Selected).ToList();
            var selectedConnectors = Connectors.Where(con => con.Selected).ToList();


            if (!UndoRedoAction.Any(x => x.AppID == AppId))
            {
                UndoRedoAction.Add(new UndoRedoItems()
                    {AppID = AppId});
            }

            UndoRedoItems _UndoAction = UndoRedoAction.FirstOrDefault(item => item.AppID == AppId);            
            // The redo history is cleared only when something will actually be removed. An empty
            // selection keeps it.
            if (selectedConnectors.Count > 0 || elementsToRemove.Count > 0)
            {
                _UndoAction.ClearRedo();
            }

            // Recording order is connectors, then function blocks, then IO blocks. Undo pops in
            // reverse, so the blocks come back before the connectors that refer to their
            // endpoints.
            foreach (var con in selectedConnectors)
            {
                _UndoAction.ConnectorsUndoStack.Push(con);                
                _UndoAction.UndoStackEvent.Push(UndoRedoEventType.RemoveConnector);                
            }

            foreach (var ab in tempFbs)
            {
                _UndoAction.FunctionBlockUndoStack.Push(ab);                
                _UndoAction.UndoStackEvent.Push(UndoRedoEventType.RemoveFunctionBlock);               
            }

            var tempIoBlocks = IoBlocks.Where(entry => entry.ElementDetails.Selected).ToList();
            foreach (var port in tempIoBlocks)
            {
                // The application block model must exist here, because its Name is read without a
                // null check. Each removed IO block is announced as a DataMap deletion and passed
                // to UpdateAfterDeleteEvent before it is recorded.
                var instanceName = this.ModelProvider.GetApplicationBlockModel(AppId).Name;
                var newEntry = new ModifiedElementInfo()
                {
                    OldName = port.Name,
                    EventType = ModifiedEventType.Delete,
                    parentElementName = instanceName,
                    EditorType = ModifiedEditorType.ApplicationBlock,
                    ElementType = ModifiedElementType.DataMap

                };
                _eventAggregator.GetEvent<ElementModified>().Publish(newEntry);
                DocumentUpdate.UpdateAfterDeleteEvent(newEntry);
                _UndoAction.IoBlockUndoStack.Push(port);
                _UndoAction.UndoStackEvent.Push(UndoRedoEventType.RemoveIoBlock);                
            }

            FunctionBlocks.RemoveAll(entry => entry.ElementDetails.Selected);
            IoBlocks.RemoveAll(entry => entry.ElementDetails.Selected);

            foreach (var add in Connectors.Where(entry => entry.Selected))
            {
                add.DeInitialize();
            }
            Connectors.RemoveAll(entry => entry.Selected);

            //refresh conncted flag
            var allEps = new List<string>();
            // Connected flags are rebuilt from the surviving connectors, which also overrides
            // flags that came from input values.
            foreach (var con in Connectors)
            {
                allEps.Add(con.Source);
                allEps.Add(con.Destination);
            }
            foreach (var ep in EndPoints)
            {
                ep.Connected = allEps.Contains(ep.QualifiedName);
            }

            // SelectionChanged is published even when nothing was removed.
            _eventAggregator.GetEvent<ApplicationEvent>().Publish(
                new ApplicationEventPayload()
                {
                    AppId = AppId,
                    Type = ApplicationEventType.SelectionChanged
                });
        }

        /// <summary>
        /// Deselects everything and announces the change. The property grid is not updated here,
        /// unlike ShowSelectionProperties.
        /// </summary>
        public void ClearSelection()
        {
            foreach (var ab in FunctionBlocks)
            {
                ab.ElementDetails.Selected = false;
            }
            foreach (var port in IoBlocks)
            {
                port.ElementDetails.Selected = false;
            }
            foreach (var con in Connectors)
            {
                con.Selected = false;
            }
            _eventAggregator.GetEvent<ApplicationEvent>().Publish(
                new ApplicationEventPayload()
                {
                    AppId = AppId,
                    Type = ApplicationEventType.SelectionChanged
                });
        }

        /// <summary>
        /// The grid shows an object only when exactly one block or connector is selected. For
        /// example, one block plus one connector gives null, so the grid shows nothing.
        /// </summary>
        public void ShowSelectionProperties()
        {
            var selectedObjects = FunctionBlocks.Where(entry => entry.ElementDetails.Selected).Cast<object>().ToList();
            selectedObjects.AddRange(IoBlocks.Where(entry => entry.ElementDetails.Selected));
            selectedObjects.AddRange(Connectors.Where(entry => entry.Selected));
            var toShow = selectedObjects.Count == 1 ? selectedObjects.ElementAt(0) : null;
            PropertyGrid.AttachToObject(toShow);
            _eventAggregator.GetEvent<ApplicationEvent>().Publish(
                new ApplicationEventPayload()
                {
                    AppId = AppId,
                    Type = ApplicationEventType.SelectionChanged
                });
        }

        /// <summary>
        /// Counts selected function blocks, IO blocks and connectors alike. Locked blocks count
        /// too, although DeleteSelection keeps them.
        /// </summary>
        public bool HasSelection()
        {
            var selectedObjects = FunctionBlocks.Where(entry => entry.ElementDetails.Selected).Cast<object>().ToList();
            selectedObjects.AddRange(IoBlocks.Where(entry => entry.ElementDetails.Selected));
            selectedObjects.AddRange(Connectors.Where(entry => entry.Selected));
            return selectedObjects.Count>0;
        }

        #endregion

        #endregion
    }
}
