/*
 * Holds the function-block models that editors open and applies their edits in memory.
 * LoadFunctionBlock reads a file once and indexes the same FBType instance by path and by ID. The
 * Generate methods propose fresh IDs and unique names, and GenerateAlgorithm also inserts its
 * result; the Is*Valid methods check a proposed name against its siblings. The adds, updates and
 * deletes themselves arrive as Prism events subscribed in the constructor. Their handlers find the
 * model by the payload's block ID and return without changes when it is not loaded; ECC, algorithm
 * and internal-variable edits also need a BasicFB body. Event-to-data links (With) and transition
 * endpoints store names, so renames and deletions rewrite those references, while project explorer
 * rename and remove events rekey or drop the path index.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Globalization;
using System.IO;
using System.Linq;
using BrivoVia.EditorsModule.Events;
using BrivoVia.EditorsModule.Interfaces;
using BrivoVia.EditorsModule.Utils;
using BrivoVia.Editors.Infrastructure.FBDefinition;
using BrivoVia.Infrastructure.Common;
using BrivoVia.Infrastructure.Events.ProjectExplorer;
using BrivoVia.Infrastructure.Extensions;
using Prism.Events;

namespace BrivoVia.EditorsModule.Services
{
    /// <summary>
    /// Exported to MEF as IFunctionBlockService. Its only state is the three dictionaries below,
    /// which refer to the same FBType instances: one is keyed by file path and two are keyed by the
    /// model's ID.
    /// </summary>
    [Export(typeof(IFunctionBlockService))]
    public class FunctionBlockService : IFunctionBlockService
    {
        /// <summary>
        /// File path to loaded model, compared with the default case-sensitive string comparer and
        /// without any path normalisation, so "a.fbt" and "./a.fbt" would be distinct keys. Keys
        /// come from LoadFunctionBlock or from NewPath on a rename.
        /// </summary>
        private readonly Dictionary<string, FBType> _loadedFunctionBlocks;
        /// <summary>
        /// Model ID to the same instance held in _loadedFunctionBlocks. Every handler, Generate
        /// method and validator resolves its payload through this map.
        /// </summary>
        private readonly Dictionary<Guid, FBType> _guidFunctionBlocks;
        /// <summary>
        /// Read-only flag recorded on the first load of a path, keyed by model ID. A later
        /// LoadFunctionBlock call for the same path does not change it.
        /// </summary>
        private readonly Dictionary<Guid, bool> _readOnlyFlags;

        /// <summary>
        /// MEF supplies the aggregator, and all subscriptions are made here. Edit events are
        /// delivered with ThreadOption.UIThread. DocumentRenamed and DocumentRemoved use Prism's
        /// default, which runs them on the publisher's thread.
        /// </summary>
        [ImportingConstructor]
        public FunctionBlockService(IEventAggregator eventAggregator)
        {
            _loadedFunctionBlocks = new Dictionary<string, FBType>();
            _guidFunctionBlocks = new Dictionary<Guid, FBType>();
            _readOnlyFlags = new Dictionary<Guid, bool>();

            // Interface entries are added here and removed via DeleteInterfaceEntry. Internal
            // variables share the InterfaceElementInfo payload but have their own add and delete
            // events.
            eventAggregator.GetEvent<AddInterfaceElement>()?.Subscribe(AddInterfaceElementHandler, ThreadOption.UIThread);
            eventAggregator.GetEvent<UpdateInterfaceConnection>()?.Subscribe(ConnectionChangedHandler, ThreadOption.UIThread);
            eventAggregator.GetEvent<UpdateInterfaceElement>()?.Subscribe(UpdateInterfaceElementHandler, ThreadOption.UIThread);

            // State-machine payloads identify the block by FunctionBlockId rather than ParentId.
            eventAggregator.GetEvent<UpdateStateMachineElement>()?.Subscribe(ElementChanged, ThreadOption.UIThread);
            eventAggregator.GetEvent<AddStateMachineElement>()?.Subscribe(AddStateMachineEllement, ThreadOption.UIThread);
            eventAggregator.GetEvent<StateMachineConnection>()?.Subscribe(ConnectStateMachineEllement, ThreadOption.UIThread);
            eventAggregator.GetEvent<StateMachineDelete>()?.Subscribe(DeleteStateMachineElement, ThreadOption.UIThread);

            // Algorithm creation has no event, because GenerateAlgorithm inserts directly. Only
            // updates and deletions arrive here.
            eventAggregator.GetEvent<AlgorithmUpdated>().Subscribe(UpdateAlgorithm, ThreadOption.UIThread);
            eventAggregator.GetEvent<DeleteAlgorithm>().Subscribe(DeleteAlgorithmHandler, ThreadOption.UIThread);

            // Both internal-variable handlers ignore payloads whose EntryType is not
            // InternalVariable.
            eventAggregator.GetEvent<AddInternalVariable>().Subscribe(AddInternalVarHandler, ThreadOption.UIThread);
            eventAggregator.GetEvent<DeleteInternalVariable>().Subscribe(DeleteInternalVarHandler, ThreadOption.UIThread);

            eventAggregator.GetEvent<DeleteInterfaceEntry>()?.Subscribe(DeleteIEHandler, ThreadOption.UIThread);

            //Various events from ProjectExplorer module
            eventAggregator.GetEvent<DocumentRenamed>().Subscribe(DocumentRenamedHandler);
            eventAggregator.GetEvent<DocumentRemoved>().Subscribe(DocumentRemovedHandler);
        }

        /// <summary>
        /// Drops the path key of a removed document. Paths that were never loaded are ignored.
        /// </summary>
        private void DocumentRemovedHandler(DocumentInfo obj)
        {
            if (!_loadedFunctionBlocks.ContainsKey(obj.DocumentPath))
            {
                return;
            }

            _loadedFunctionBlocks.Remove(obj.DocumentPath);
        }

        /// <summary>
        /// Moves a loaded model to its new path key and renames it after the file, so NewPath
        /// "C:\fb\Pump2.fbt" sets fb.Name to "Pump2". The ID map needs no change because it holds
        /// the same instance.
        /// </summary>
        private void DocumentRenamedHandler(DocumentInfo obj)
        {
            if (!_loadedFunctionBlocks.ContainsKey(obj.DocumentPath))
            {
                return;
            }

            var fb = _loadedFunctionBlocks[obj.DocumentPath];
            fb.Name = Path.GetFileNameWithoutExtension(obj.NewPath);
            _loadedFunctionBlocks.Remove(obj.DocumentPath);
            _loadedFunctionBlocks.Add(obj.NewPath, fb);
        }

        /// <summary>
        /// Loads a model once per path and returns its ID, with Guid.Empty meaning the file could
        /// not be loaded. A repeat call for a cached path returns the existing ID without reading
        /// the file or touching the stored read-only flag.
        /// </summary>
        public Guid LoadFunctionBlock(string sourceFilePath, bool readOnly)
        {
            if (_loadedFunctionBlocks.Keys.Contains(sourceFilePath))
            {
                if (_loadedFunctionBlocks.TryGetValue(sourceFilePath, out FBType functionBlock))
                {
                    return functionBlock.ID;
                }

                return Guid.Empty;
            }

            // Any exception from loading or registering is swallowed and reported as Guid.Empty.
            // For example, a model whose ID is already registered from another path makes the
            // ID-map Add throw.
            try
            {
                var fb = EntityBase<FBType>.LoadFromFile(sourceFilePath);
                if (fb == null)
                {
                    return Guid.Empty;
                }

                // The three maps are filled together. UnloadFunctionBlock and the handlers rely on
                // the path and ID entries pointing at one instance.
                _loadedFunctionBlocks.Add(sourceFilePath, fb);
                _guidFunctionBlocks.Add(fb.ID, fb);
                _readOnlyFlags.Add(fb.ID, readOnly);
                return fb.ID;
            }
            catch
            {
            }

            return Guid.Empty;
        }

        /// <summary>
        /// Proposes a new interface entry without changing the model: a fresh EntryId, FiedType
        /// Name, and a name from HelperTools.GenerateUniqueName over the names already in the
        /// target list. AddInterfaceElementHandler, or AddInternalVarHandler for internal
        /// variables, inserts it when it arrives as that event's payload. Returns null for unknown
        /// IDs and for non-BasicFB bodies, even for plain interface entries.
        /// </summary>
        public InterfaceElementInfo GenerateInterfaceElement(InterfaceEntryType type, Guid functionBlockId)
        {
            if (!_guidFunctionBlocks.TryGetValue(functionBlockId, out FBType functionBlock))
            {
                return null;
            }

            if (!(functionBlock.Item is BasicFB basicFB))
            {
                return null;
            }

            var obj = new InterfaceElementInfo
            {
                EntryId = Guid.NewGuid(),
                EntryType = type,
                ParentId = functionBlockId,
                FiedType = InterfaceEntryFieldType.Name
            };

            // Each case looks only at names in its own list, so the same name could be proposed
            // for an input event and an output variable; IsNameValid checks across lists. Entry
            // types not listed leave NewValue unset.
            switch (type)
            {
                case InterfaceEntryType.InEvent:
                {
                    obj.NewValue = HelperTools.GenerateUniqueName(functionBlock.InterfaceList.EventInputs.Select(entry => entry.Name).ToList(),
                                                                     "InEvent"); 
                    break;
                }

                    case InterfaceEntryType.InputVariable:
                {
                    obj.NewValue = HelperTools.GenerateUniqueName(functionBlock.InterfaceList.InputVars.Select(entry => entry.Name).ToList(), 
                                                                     "InData");
                    break;
                }

                case InterfaceEntryType.OutEvent:
                {
                    obj.NewValue = HelperTools.GenerateUniqueName(functionBlock.InterfaceList.EventOutputs.Select(entry => entry.Name).ToList(),
                                                                     "OutEvent");
                    break;
                }

                case InterfaceEntryType.OutputVariable:
                {
                    obj.NewValue = HelperTools.GenerateUniqueName(functionBlock.InterfaceList.OutputVars.Select(entry => entry.Name).ToList(), 
                                                                     "OutData");
                    break;
                }

                case InterfaceEntryType.Socket:
                {
                    obj.NewValue = HelperTools.GenerateUniqueName(functionBlock.InterfaceList.Sockets.Select(entry => entry.Name).ToList(),
                                                                     "Soket");
                    break;
                }

                case InterfaceEntryType.Plug:
                {
                    obj.NewValue = HelperTools.GenerateUniqueName(functionBlock.InterfaceList.Plugs.Select(entry => entry.Name).ToList(),
                                                                     "Plug");
                    break;
                }

                // Internal variables live on the BasicFB body rather than in InterfaceList, and
                // IsNameValid does not check them.
                case InterfaceEntryType.InternalVariable:
                {
                    obj.NewValue = HelperTools.GenerateUniqueName(basicFB.InternalVars.Select(entry => entry.Name).ToList(), 
                                                                     "Variable");
                    break;
                }
            }

            return obj;
        }

        /// <summary>
        /// Proposes a state or transition with a fresh EntryId and a name unique within its own
        /// list. Nothing is added to the ECC until AddStateMachineElement is handled. NewPosition
        /// is not set here, and AddStateMachineEllement reads it to store x and y.
        /// </summary>
        public StateMachineElementInfo GenerateNewStateMachineElement(StateMachineElementType type, Guid functionBlockId)
        {
            if (!_guidFunctionBlocks.TryGetValue(functionBlockId, out FBType functionBlock))
            {
                return null;
            }

            if (!(functionBlock.Item is BasicFB basicFB))
            {
                return null;
            }

            var obj = new StateMachineElementInfo
            {
                EntryId = Guid.NewGuid(),
                EntryType = type
            };

            switch (type)
            {
                case StateMachineElementType.State:
                    {
                        obj.NewValue = HelperTools.GenerateUniqueName(basicFB.ECC.ECState.Select(entry => entry.Name).ToList(), 
                                                                         "State");
                        break;
                    }

                case StateMachineElementType.Transition:
                    {
                        obj.NewValue = HelperTools.GenerateUniqueName(basicFB.ECC.ECTransition.Select(entry => entry.Name).ToList(), 
                                                                        "Transition");
                        break;
                    }
            }

            obj.FunctionBlockId = functionBlockId;
            return obj;
        }

        /// <summary>
        /// Unlike the other Generate methods, this one inserts immediately. A Lua algorithm is
        /// added to the BasicFB as an Other item with Language "Lua". The returned AlgorithmInfo
        /// carries the same Id, so later AlgorithmUpdated and DeleteAlgorithm payloads can find it.
        /// Returns null for unknown IDs or non-BasicFB bodies.
        /// </summary>
        public AlgorithmInfo GenerateAlgorithm(Guid functionBlockId)
        {
            if (!_guidFunctionBlocks.TryGetValue(functionBlockId, out FBType fb))
            {
                return null;
            }

            if (!(fb.Item is BasicFB basicFb))
            {
                return null;
            }

            var obj = new AlgorithmInfo()
            {
                Id = Guid.NewGuid(),
                FunctionBlockId = functionBlockId,
                Type = AlgorithmType.Lua,
                FieldType = AlgorithmFieldType.Name,
                NewValue = HelperTools.GenerateUniqueName(basicFb.Algorithm.Select(entry => entry.Name).ToList(), "Algorithm")
            };
            
            // No text is set here. It is filled when an AlgorithmUpdated with FieldType Code
            // arrives, which UpdateAlgorithm writes to Other.Text.
            basicFb.Algorithm.Add(new Algorithm()
            {
                ID = obj.Id,
                Name = obj.NewValue, 
                Item = new Other()
                {
                    Language = "Lua"
                }
            });

            return obj;
        }

        /// <summary>
        /// True means the name may be used, and unknown blocks or non-BasicFB bodies pass. The
        /// entry itself is excluded by ID, so keeping an algorithm's current name is valid.
        /// Matching is exact and case-sensitive, so "Init" and "init" do not clash.
        /// </summary>
        public bool IsAlgorithmNameValid(Guid functionBlockId, Guid entryId, string name)
        {
            if (!_guidFunctionBlocks.TryGetValue(functionBlockId, out FBType fb))
            {
                return true;
            }

            if (!(fb.Item is BasicFB basicFb))
            {
                return true;
            }

            if (basicFb.Algorithm.Where(entry => entry.ID != entryId).Any(entry => entry.Name == name))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// States and transitions share one namespace here, so a transition named "S1" clashes with
        /// a state "S1". State names must stay unique because transitions refer to states by name
        /// through Source and Destination.
        /// </summary>
        public bool IsStateMechineElementsNameValid(Guid functionBlockId, Guid entryId, string name)
        {
            if (!_guidFunctionBlocks.TryGetValue(functionBlockId, out var fb))
            {
                return true;
            }

            if (!(fb.Item is BasicFB basicFB))
            {
                return true;
            }

            if (basicFB.ECC.ECState.Where(entry => entry.ID != entryId).Any(entry => entry.Name == name))
            {
                return false;
            }

            if (basicFB.ECC.ECTransition.Where(entry => entry.ID != entryId).Any(entry => entry.Name == name))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Checks the six InterfaceList collections as one namespace, excluding the entry's own ID;
        /// internal variables are not checked. For example, with an output event "Done", renaming
        /// an input variable to "Done" returns false. There is no BasicFB requirement here, and an
        /// unknown block still passes.
        /// </summary>
        public bool IsNameValid(Guid functionBlockId, Guid entryId, string name)
        {
            if (!_guidFunctionBlocks.TryGetValue(functionBlockId, out var fb))
            {
                return true;
            }

            if (fb.InterfaceList.EventInputs.Where(entry => entry.ID != entryId).Any(entry => entry.Name == name))
            {
                return false;
            }

            if (fb.InterfaceList.EventOutputs.Where(entry => entry.ID != entryId).Any(entry => entry.Name == name))
            {
                return false;
            }

            if (fb.InterfaceList.InputVars.Where(entry => entry.ID != entryId).Any(entry => entry.Name == name))
            {
                return false;
            }

            if (fb.InterfaceList.OutputVars.Where(entry => entry.ID != entryId).Any(entry => entry.Name == name))
            {
                return false;
            }

            if (fb.InterfaceList.Plugs.Where(entry => entry.ID != entryId).Any(entry => entry.Name == name))
            {
                return false;
            }

            if (fb.InterfaceList.Sockets.Where(entry => entry.ID != entryId).Any(entry => entry.Name == name))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Returns the flag recorded when the block was first loaded, read through the GetValue
        /// dictionary extension.
        /// </summary>
        public bool IsReadOnly(Guid functionBlockId)
        {
            return _readOnlyFlags.GetValue(functionBlockId);
        }

        /// <summary>
        /// Returns the shared model instance itself, so changes made through it are the same ones
        /// the event handlers apply.
        /// </summary>
        public FBType GetFunctionBlock(Guid functionBlockId)
        {
            if (!_guidFunctionBlocks.TryGetValue(functionBlockId, out var functionBlock))
            {
                return null;
            }

            return functionBlock;
        }

        /// <summary>
        /// Reverse lookup of the path by comparing each stored model with ==. For an unknown ID the
        /// model is null and nothing matches, so the default KeyValuePair yields a null key. After
        /// a rename the new path is returned, because DocumentRenamedHandler rekeys the same
        /// instance.
        /// </summary>
        public string GetFunctionBlockFile(Guid functionBlockId)
        {
            var model = GetFunctionBlock(functionBlockId);
            return _loadedFunctionBlocks.FirstOrDefault(item => item.Value == model).Key;
        }

        /// <summary>
        /// Removes a loaded block from the path and ID maps.
        /// </summary>
        public void UnloadFunctionBlock(string fileName)
        {
            if (!_loadedFunctionBlocks.ContainsKey(fileName))
            {
                return;
            }

            // LoadFunctionBlock serves only as a lookup here. The path is known to be cached, so
            // it returns the existing ID without reading the file, and the false argument has no
            // effect.
            var guid = LoadFunctionBlock(fileName, false);
            if (_guidFunctionBlocks.ContainsKey(guid))
            {
                _guidFunctionBlocks.Remove(guid);
            }

            _loadedFunctionBlocks.Remove(fileName);
        }

        #region Handlers

        /// <summary>
        /// Adds the entry proposed by GenerateInterfaceElement. Data entries start with type
        /// STRING. The name and ID are taken as given and are not checked for uniqueness here.
        /// InternalVariable is handled by its own event.
        /// </summary>
        private void AddInterfaceElementHandler(InterfaceElementInfo obj)
        {
            if (!_guidFunctionBlocks.TryGetValue(obj.ParentId, out var fb))
            {
                return;
            }

            switch (obj.EntryType)
            {
                case InterfaceEntryType.InEvent:
                {
                    fb.InterfaceList.EventInputs.Add(new Event {Name = obj.NewValue, ID = obj.EntryId});
                    break;
                }

                case InterfaceEntryType.InputVariable:
                {
                    fb.InterfaceList.InputVars.Add(new VarDeclaration {Name = obj.NewValue, ID = obj.EntryId, Type = AllDataTypes.STRING.ToString()});
                    break;
                }

                case InterfaceEntryType.OutEvent:
                {
                    fb.InterfaceList.EventOutputs.Add(new Event {Name = obj.NewValue, ID = obj.EntryId});
                    break;
                }

                case InterfaceEntryType.OutputVariable:
                {
                    fb.InterfaceList.OutputVars.Add(new VarDeclaration { Name = obj.NewValue, ID = obj.EntryId, Type = AllDataTypes.STRING.ToString() });
                    break;
                }

                case InterfaceEntryType.Socket:
                {
                    // Adapters start without a Type. It is set later through
                    // UpdateInterfaceAdapter with FiedType Type.
                    fb.InterfaceList.Sockets.Add(new AdapterDeclaration { Name = obj.NewValue, ID = obj.EntryId });
                    break;
                }

                case InterfaceEntryType.Plug:
                {
                    fb.InterfaceList.Plugs.Add(new AdapterDeclaration { Name = obj.NewValue, ID = obj.EntryId });
                    break;
                }
            }
        }

        /// <summary>
        /// Applies a single-field edit, chosen by FiedType, to the entry found by EntryId in the
        /// list chosen by EntryType. The helpers' null checks make missing entries a no-op.
        /// </summary>
        private void UpdateInterfaceElementHandler(InterfaceElementInfo obj)
        {
            if (!_guidFunctionBlocks.TryGetValue(obj.ParentId, out var fb))
            {
                return;
            }

            switch (obj.EntryType)
            {
                case InterfaceEntryType.InEvent:
                {
                    var inputEvent = fb.InterfaceList.EventInputs.FirstOrDefault(item => item.ID == obj.EntryId);
                    UpdateInterfaceEvent(obj, inputEvent);
                    break;
                }

                case InterfaceEntryType.OutEvent:
                {
                    var outputEvent = fb.InterfaceList.EventOutputs.FirstOrDefault(item => item.ID == obj.EntryId);
                    UpdateInterfaceEvent(obj, outputEvent);
                    break;
                }

                case InterfaceEntryType.InputVariable:
                {
                    var inputData = fb.InterfaceList.InputVars.FirstOrDefault(item => item.ID == obj.EntryId);
                    // This must run before UpdateVariable. It finds the With links by the
                    // variable's current name, which UpdateVariable would already have replaced.
                    // Input data is relinked only on input events, and output data only on output
                    // events.
                    UpdateEventWith(obj, inputData, fb.InterfaceList.EventInputs);
                    UpdateVariable(obj, inputData);
                    break;
                }

                case InterfaceEntryType.OutputVariable:
                {
                    var outputData = fb.InterfaceList.OutputVars.FirstOrDefault(item => item.ID == obj.EntryId);
                    UpdateEventWith(obj, outputData, fb.InterfaceList.EventOutputs);
                    UpdateVariable(obj, outputData);
                    break;
                }

                case InterfaceEntryType.Socket:
                {
                    var socket = fb.InterfaceList.Sockets.FirstOrDefault(item => item.ID == obj.EntryId);
                    UpdateInterfaceAdapter(obj, socket);
                    break;
                }

                case InterfaceEntryType.Plug:
                {
                    var plug = fb.InterfaceList.Plugs.FirstOrDefault(item => item.ID == obj.EntryId);
                    UpdateInterfaceAdapter(obj, plug);
                    break;
                }

                case InterfaceEntryType.InternalVariable:
                {
                    // This is an exact type test, so a subclass of BasicFB is skipped here even
                    // though the pattern match below would accept it.
                    if (fb.Item?.GetType() != typeof(BasicFB))
                    {
                        break;
                    }

                    if (!(fb.Item is BasicFB basicFB))
                    {
                        break;
                    }

                    var internalVar = basicFB.InternalVars.FirstOrDefault(item => item.ID == obj.EntryId);
                    UpdateVariable(obj, internalVar);
                    break;
                }
            }
        }

        /// <summary>
        /// Renames data references in event With links when a variable's name changes. For example,
        /// renaming input "Speed" to "Rate" turns every With{Var="Speed"} on the given events into
        /// Var="Rate". Edits to other fields do not affect links, so they return early.
        /// </summary>
        private static void UpdateEventWith(InterfaceElementInfo obj, VarDeclaration indata, List<Event> events)
        {
            if (indata == null)
            {
                return;
            }

            if (obj.FiedType != InterfaceEntryFieldType.Name)
            {
                return;
            }

            var oldName = indata.Name;
            foreach (var eventLink in events.SelectMany(eventInput => eventInput.With.Where(entry => entry.Var == oldName)))
            {
                eventLink.Var = obj.NewValue;
            }
        }

        /// <summary>
        /// Adapters accept Name, Comment and Type. Other field kinds such as ArraySize or
        /// InitialValue are ignored.
        /// </summary>
        private static void UpdateInterfaceAdapter(InterfaceElementInfo obj, AdapterDeclaration adapter)
        {
            if (adapter == null)
            {
                return;
            }

            switch (obj.FiedType)
            {
                case InterfaceEntryFieldType.Name:
                {
                    adapter.Name = obj.NewValue;
                    break;
                }
                case InterfaceEntryFieldType.Comment:
                {
                    adapter.Comment = obj.NewValue;
                    break;
                }
                case InterfaceEntryFieldType.Type:
                {
                    adapter.Type = obj.NewValue;
                    break;
                }
            }
        }

        /// <summary>
        /// Variables accept all five field kinds. Each value is stored as the raw string from the
        /// payload, so ArraySize and InitialValue are not parsed here.
        /// </summary>
        private static void UpdateVariable(InterfaceElementInfo obj, VarDeclaration data)
        {
            if (data == null)
            {
                return;
            }

            switch (obj.FiedType)
            {
                case InterfaceEntryFieldType.Name:
                {
                    data.Name = obj.NewValue;
                    break;
                }
                case InterfaceEntryFieldType.Comment:
                {
                    data.Comment = obj.NewValue;
                    break;
                }
                case InterfaceEntryFieldType.Type:
                {
                    data.Type = obj.NewValue;
                    break;
                }
                case InterfaceEntryFieldType.ArraySize:
                {
                    data.ArraySize = obj.NewValue;
                    break;
                }
                case InterfaceEntryFieldType.InitialValue:
                {
                    data.InitialValue = obj.NewValue;
                    break;
                }
            }
        }

        /// <summary>
        /// Events accept Name, Comment and Type. Renaming an event leaves With links alone, because
        /// those hold data names, not event names.
        /// </summary>
        private static void UpdateInterfaceEvent(InterfaceElementInfo obj, Event ev)
        {
            if (ev == null)
            {
                return;
            }

            switch (obj.FiedType)
            {
                case InterfaceEntryFieldType.Name:
                {
                    ev.Name = obj.NewValue;
                    break;
                }
                case InterfaceEntryFieldType.Comment:
                {
                    ev.Comment = obj.NewValue;
                    break;
                }
                case InterfaceEntryFieldType.Type:
                {
                    ev.Type = obj.NewValue;
                    break;
                }
            }
        }

        /// <summary>
        /// Adds or removes one With link between an event and a data entry on the same side.
        /// InConnector selects input variables with input events, and otherwise output variables
        /// with output events. The data ID is turned into a name because With stores names.
        /// </summary>
        private void ConnectionChangedHandler(ConnectionChangedPayload obj)
        {
            if (!_guidFunctionBlocks.TryGetValue(obj.FunctionBlockId, out var fb))
            {
                return;
            }

            var dataSource = obj.InConnector ? fb.InterfaceList.InputVars : fb.InterfaceList.OutputVars;

            var dataName = string.Empty;
            // Only the first entry with DataId is used.
            foreach (var data in dataSource.Where(data => data.ID == obj.DataId))
            {
                dataName = data.Name;
                break;
            }

            foreach (var interfaceEvent in (obj.InConnector ? fb.InterfaceList.EventInputs : fb.InterfaceList.EventOutputs).Where(eventRecord => eventRecord.ID == obj.EventId))
            {
                if (obj.Connected)
                {
                    // Connecting the same pair twice adds a second identical link, and each
                    // disconnect removes one.
                    interfaceEvent.With.Add(new With { Var = dataName });
                }
                else
                {
                    // Only the first matching link is removed, and the break is required. Removing
                    // from With while this foreach enumerates it would make the next MoveNext
                    // throw InvalidOperationException.
                    foreach (var withRecord in interfaceEvent.With.Where(withRecord => withRecord.Var == dataName))
                    {
                        interfaceEvent.With.Remove(withRecord);
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Removes the interface entry with EntryId. Deleting a variable also strips every With
        /// link naming it from the events on the same side, while deleting events or adapters
        /// touches nothing else. InternalVariable is handled by DeleteInternalVarHandler instead.
        /// </summary>
        private void DeleteIEHandler(InterfaceElementInfo obj)
        {
            if (!_guidFunctionBlocks.TryGetValue(obj.ParentId, out var fb))
            {
                return;
            }

            switch (obj.EntryType)
            {
                case InterfaceEntryType.InEvent:
                {
                    fb.InterfaceList.EventInputs.RemoveAll(interfaceEvent => interfaceEvent.ID == obj.EntryId);
                    break;
                }

                case InterfaceEntryType.InputVariable:
                {
                    var variable = fb.InterfaceList.InputVars.FirstOrDefault(record => record.ID == obj.EntryId);
                    if (variable == null)
                    {
                        return;
                    }

                    fb.InterfaceList.InputVars.Remove(variable);
                    foreach (var inputEvent in fb.InterfaceList.EventInputs)
                    {
                        // Links are matched by name. The variable is already out of InputVars but
                        // still holds its Name.
                        inputEvent.With.RemoveAll(eventLink => eventLink.Var == variable.Name);
                    }

                    break;
                }

                case InterfaceEntryType.Socket:
                {
                    fb.InterfaceList.Sockets.RemoveAll(socket => socket.ID == obj.EntryId);
                    break;
                }

                case InterfaceEntryType.OutEvent:
                {
                    fb.InterfaceList.EventOutputs.RemoveAll(interfaceEvent => interfaceEvent.ID == obj.EntryId);
                    break;
                }

                case InterfaceEntryType.OutputVariable:
                {
                    var variable = fb.InterfaceList.OutputVars.FirstOrDefault(record => record.ID == obj.EntryId);
                    if (variable == null)
                    {
                        return;
                    }

                    fb.InterfaceList.OutputVars.Remove(variable);
                    foreach (var inputEvent in fb.InterfaceList.EventOutputs)
                    {
                        inputEvent.With.RemoveAll(eventLink => eventLink.Var == variable.Name);
                    }

                    break;
                }

                case InterfaceEntryType.Plug:
                {
                    fb.InterfaceList.Plugs.RemoveAll(plug => plug.ID == obj.EntryId);
                    break;
                }
            }
        }

        /// <summary>
        /// Applies one property change, chosen by PropertyType, to the state or transition with
        /// EntryId in the BasicFB ECC. Missing elements are ignored.
        /// </summary>
        private void ElementChanged(StateMachineElementInfo obj)
        {
            if (!_guidFunctionBlocks.TryGetValue(obj.FunctionBlockId, out var fb))
            {
                return;
            }

            if (!(fb.Item is BasicFB basicFB))
            {
                return;
            }

            switch (obj.EntryType)
            {
                case StateMachineElementType.State:
                    {
                        var state = basicFB.ECC.ECState.FirstOrDefault(item => item.ID == obj.EntryId);
                        if (state == null)
                        {
                            return;
                        }

                        switch (obj.PropertyType)
                        {
                            // Transitions reference states by name, so each Source or Destination
                            // equal to the old name is rewritten first. state.Name changes last
                            // because those comparisons read it. For example, renaming "Idle" to
                            // "Wait" turns a transition Idle→Run into Wait→Run.
                            case StateMachineElementPropertyType.Name:
                                {
                                    foreach (var transition in basicFB.ECC.ECTransition)
                                    {
                                        if (transition.Source == state.Name)
                                        {
                                            transition.Source = obj.NewValue;
                                        }

                                        if (transition.Destination == state.Name)
                                        {
                                            transition.Destination = obj.NewValue;
                                        }
                                    }
                                    state.Name = obj.NewValue;
                                    break;
                                }
                            case StateMachineElementPropertyType.Position:
                                {
                                    // Coordinates are multiplied by 6 and rounded by
                                    // Convert.ToInt32, which rounds halves to even: X=10.25 gives
                                    // 61.5 → 62, and X=10.75 gives 64.5 → 64. The result is stored
                                    // as an invariant-culture string.
                                    state.x = (Convert.ToInt32(obj.NewPosition.X * 6)).ToString(CultureInfo.InvariantCulture);
                                    state.y = (Convert.ToInt32(obj.NewPosition.Y * 6)).ToString(CultureInfo.InvariantCulture);
                                    break;
                                }
                            case StateMachineElementPropertyType.EntryActions:
                                {
                                    state.ECAction = obj.NewStateActions;
                                    break;
                                }
                            case StateMachineElementPropertyType.SetStartState:
                                {
                                    // The start state is marked only by its position. Moving it to
                                    // index 0 puts it at the head of ECState.
                                    basicFB.ECC.ECState.Remove(state);
                                    basicFB.ECC.ECState.Insert(0, state);
                                    break;
                                }
                            case StateMachineElementPropertyType.OutTransitions:
                                {
                                    // SwitchTransitions holds two transition IDs, Key and Value,
                                    // whose places in ECTransition are swapped. For example, [A,
                                    // B, C] with Key=A and Value=C becomes [C, B, A]. If either ID
                                    // is missing, nothing changes.
                                    var transitionUp = basicFB.ECC.ECTransition.FirstOrDefault(item => item.ID == obj.SwitchTransitions.Key);
                                    var transitionDown = basicFB.ECC.ECTransition.FirstOrDefault(item => item.ID == obj.SwitchTransitions.Value);

                                    if(transitionUp != null && transitionDown != null)
                                    {
                                        var indexUp = basicFB.ECC.ECTransition.IndexOf(transitionUp);
                                        var indexDown = basicFB.ECC.ECTransition.IndexOf(transitionDown);

                                        if(indexUp != -1 && indexDown != -1)
                                        {
                                            basicFB.ECC.ECTransition[indexUp] = transitionDown;
                                            basicFB.ECC.ECTransition[indexDown] = transitionUp;
                                        }
                                    }
                                    break;
                                }
                            // State property types not handled above, such as Condition, throw
                            // ArgumentOutOfRangeException. For transitions, unhandled types are
                            // ignored instead.
                            default:
                                {
                                    throw new ArgumentOutOfRangeException();
                                }
                        }

                        break;
                    }

                case StateMachineElementType.Transition:
                    {
                        var transition = basicFB.ECC.ECTransition.FirstOrDefault(item => item.ID == obj.EntryId);
                        if (transition == null)
                        {
                            return;
                        }

                        switch (obj.PropertyType)
                        {
                            case StateMachineElementPropertyType.Name:
                                {
                                    transition.Name = obj.NewValue;
                                    break;
                                }
                            case StateMachineElementPropertyType.Condition:
                                {
                                    transition.Condition = obj.NewValue;
                                    break;
                                }
                            // Uses the same ×6 rounding as state positions.
                            case StateMachineElementPropertyType.Position:
                                {
                                    transition.x = (Convert.ToInt32(obj.NewPosition.X * 6)).ToString(CultureInfo.InvariantCulture);
                                    transition.y = (Convert.ToInt32(obj.NewPosition.Y * 6)).ToString(CultureInfo.InvariantCulture);
                                    break;
                                }
                        }
                        break;
                    }
            }
        }

        /// <summary>
        /// Inserts a state or transition with the name taken as given; uniqueness is not checked
        /// here. New transitions have no Source or Destination until StateMachineConnection events
        /// set them.
        /// </summary>
        private void AddStateMachineEllement(StateMachineElementInfo obj)
        {
            if (!_guidFunctionBlocks.TryGetValue(obj.FunctionBlockId, out var fb))
            {
                return;
            }

            if (!(fb.Item is BasicFB basicFB))
            {
                return;
            }

            switch (obj.EntryType)
            {
                case StateMachineElementType.State:
                {
                    basicFB.ECC.ECState.Add(new ECState
                    {
                        Name = obj.NewValue,
                        ID = obj.EntryId,
                        x = (Convert.ToInt32(obj.NewPosition.X * 6)).ToString(CultureInfo.InvariantCulture),
                        y = (Convert.ToInt32(obj.NewPosition.Y * 6)).ToString(CultureInfo.InvariantCulture)
                    });
                    break;
                }

                case StateMachineElementType.Transition:
                {
                    basicFB.ECC.ECTransition.Add(new ECTransition
                    {
                        Name = obj.NewValue,
                        ID = obj.EntryId,
                        Condition = "1",
                        x = (Convert.ToInt32(obj.NewPosition.X * 6)).ToString(CultureInfo.InvariantCulture),
                        y = (Convert.ToInt32(obj.NewPosition.Y * 6)).ToString(CultureInfo.InvariantCulture)
                    });
                    break;
                }
                // Any other element type throws ArgumentOutOfRangeException rather than being
                // ignored.
                default:
                {
                    throw new ArgumentOutOfRangeException();
                }
            }
        }

        /// <summary>
        /// Sets or clears transition endpoints. Source and Destination store the state's name, not
        /// its ID, which is why state renames and deletions rewrite them. A missing state or
        /// transition ends the handler without changes.
        /// </summary>
        private void ConnectStateMachineEllement(StateMachineConnectInfo smci)
        {
            if (!_guidFunctionBlocks.TryGetValue(smci.FunctionBlockId, out var fb))
            {
                return;
            }

            if (!(fb.Item is BasicFB basicFB))
            {
                return;
            }

            switch (smci.ConnectType)
            {
                case ConnectType.TransitionSource:
                    {
                        var ecState = basicFB.ECC.ECState.Find(obj => obj.ID == smci.IdState);
                        var ecTransition = basicFB.ECC.ECTransition.Find(obj => obj.ID == smci.IdTransition);

                        if (ecState == null || ecTransition == null)
                        {
                            return;
                        }

                        ecTransition.Source = ecState.Name;

                        break;
                    }
                case ConnectType.TransitionDestination:
                    {
                        var ecState = basicFB.ECC.ECState.Find(obj => obj.ID == smci.IdState);
                        var ecTransition = basicFB.ECC.ECTransition.Find(obj => obj.ID == smci.IdTransition);

                        if (ecState == null || ecTransition == null)
                        {
                            return;
                        }

                        ecTransition.Destination = ecState.Name;

                        break;
                    }
                // Clears both ends of one transition and leaves it in the ECC.
                case ConnectType.UnlinkTransition:
                    {
                        var ecTransition = basicFB.ECC.ECTransition.Find(obj => obj.ID == smci.IdTransition);
                        if (ecTransition == null)
                        {
                            return;
                        }

                        ecTransition.Source = string.Empty;
                        ecTransition.Destination = string.Empty;

                        break;
                    }
                // Detaches a state from every transition by clearing any end that names it. The
                // state and the transitions themselves stay.
                case ConnectType.Disconnect:
                    {
                        var ecState = basicFB.ECC.ECState.Find(obj => obj.ID == smci.IdState);
                        if (ecState == null)
                        {
                            return;
                        }

                        foreach (var ecTransition in basicFB.ECC.ECTransition)
                        {
                            if (ecTransition.Source == ecState.Name)
                            {
                                ecTransition.Source = string.Empty;
                            }

                            if (ecTransition.Destination == ecState.Name)
                            {
                                ecTransition.Destination = string.Empty;
                            }
                        }

                        break;
                    }
            }
        }

        
        /// <summary>
        /// Removes a state or transition by EntryId. Removing a state also clears transition ends
        /// that named it; the removed ECState object still holds its Name for that comparison.
        /// Removing a transition needs no follow-up here.
        /// </summary>
        private void DeleteStateMachineElement(StateMachineElementInfo smdi)
        {
            if (!_guidFunctionBlocks.TryGetValue(smdi.FunctionBlockId, out var fb))
            {
                return;
            }

            if (!(fb.Item is BasicFB basicFB))
            {
                return;
            }

            switch (smdi.EntryType)
            {
                case StateMachineElementType.State:
                    {
                        var ecState = basicFB.ECC.ECState.Find(state => state.ID == smdi.EntryId);
                        if (ecState == null)
                        {
                            return;
                        }
                        basicFB.ECC.ECState.Remove(ecState);

                        foreach (var ecTransition in basicFB.ECC.ECTransition)
                        {
                            if (ecTransition.Source == ecState.Name)
                            {
                                ecTransition.Source = string.Empty;
                            }

                            if (ecTransition.Destination == ecState.Name)
                            {
                                ecTransition.Destination = string.Empty;
                            }
                        }

                        break;
                    }

                case StateMachineElementType.Transition:
                    {
                        var ecTransition = basicFB.ECC.ECTransition.Find(transition => transition.ID == smdi.EntryId);
                        if (ecTransition == null)
                        {
                            return;
                        }

                        basicFB.ECC.ECTransition.Remove(ecTransition);

                        break;
                    }
            }
        }

        /// <summary>
        /// Applies a Name, Comment or Code edit to the algorithm with ai.Id. Blocks without a
        /// BasicFB body yield null through the as-cast and are ignored.
        /// </summary>
        private void UpdateAlgorithm(AlgorithmInfo ai)
        {
            if (!_guidFunctionBlocks.TryGetValue(ai.FunctionBlockId, out var fb))
            {
                return;
            }

            var algorithm = (fb.Item as BasicFB)?.Algorithm.FirstOrDefault(entry => entry.ID == ai.Id);
            if (algorithm == null)
            {
                return;
            }

            switch (ai.FieldType)
            {
                case AlgorithmFieldType.Name:
                    {
                        algorithm.Name = ai.NewValue;
                        break;
                    }
                case AlgorithmFieldType.Comment:
                    {
                        algorithm.Comment = ai.NewValue;
                        break;
                    }
                case AlgorithmFieldType.Code:
                    {
                        // Code goes to the Text of whichever body the algorithm has, ST or Other,
                        // matched by exact type; any other type leaves the algorithm unchanged.
                        // Item must be non-null here, since GetType on a null reference throws
                        // NullReferenceException.
                        if (((object)algorithm.Item).GetType() == typeof(ST))
                        {
                            if (!(algorithm.Item is ST st))
                            {
                                break;
                            }

                            st.Text = ai.NewValue;
                        }
                        else if (((object)algorithm.Item).GetType() == typeof(Other))
                        {
                            if (!(algorithm.Item is Other other))
                            {
                                break;
                            }

                            other.Text = ai.NewValue;
                        }
                        break;
                    }
            }
        }

        /// <summary>
        /// Removes the algorithm with ai.Id. Unknown IDs and non-BasicFB bodies leave the model
        /// unchanged.
        /// </summary>
        private void DeleteAlgorithmHandler(AlgorithmInfo ai)
        {
            if (!_guidFunctionBlocks.TryGetValue(ai.FunctionBlockId, out var fb))
            {
                return;
            }

            var algorithm = (fb.Item as BasicFB)?.Algorithm.FirstOrDefault(entry => entry.ID == ai.Id);
            if (algorithm != null)
            {
                ((BasicFB) fb.Item)?.Algorithm.Remove(algorithm);
            }
        }

        /// <summary>
        /// AddInterfaceElementHandler ignores InternalVariable, so this handler is the one that
        /// inserts internal variables, with the name taken as given and type STRING.
        /// </summary>
        private void AddInternalVarHandler(InterfaceElementInfo obj)
        {
            if (obj.EntryType != InterfaceEntryType.InternalVariable)
            {
                return;
            }

            if (!_guidFunctionBlocks.TryGetValue(obj.ParentId, out var fb))
            {
                return;
            }

            if (!(fb.Item is BasicFB basicFB))
            {
                return;
            }

            basicFB.InternalVars.Add(new VarDeclaration
            {
                ID = obj.EntryId,
                Name = obj.NewValue,
                Type = AllDataTypes.STRING.ToString()
            });
        }

        /// <summary>
        /// Removes the internal variable with EntryId from the BasicFB body. Unlike deleting an
        /// input or output variable, this does not scan any With links.
        /// </summary>
        private void DeleteInternalVarHandler(InterfaceElementInfo obj)
        {
            if (obj.EntryType != InterfaceEntryType.InternalVariable)
            {
                return;
            }

            if (!_guidFunctionBlocks.TryGetValue(obj.ParentId, out var fb))
            {
                return;
            }

            var internalVar = (fb.Item as BasicFB)?.InternalVars.FirstOrDefault(entry => entry.ID == obj.EntryId);
            if (internalVar != null)
            {
                ((BasicFB) fb.Item)?.InternalVars.Remove(internalVar);
            }
        }
        #endregion
    }
}
