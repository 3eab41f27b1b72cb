/*
 * Keeps the algorithms and variables of one basic function block in step with the code editor.
 * LoadFromModel fetches the block through FunctionBlockService, empties all state with Reset and
 * refills Algorithms and the variable lists, where every variable sits in _allVariables and in
 * exactly one of the input, output or internal lists. Handlers subscribed in the constructor add
 * to these lists when other parts of the program publish additions or input and output renames,
 * and DeleteAlgorithm and DeleteSelectedInternalVar publish their removals back. Syntax languages
 * are built lazily from .langdef files and cached per instance, so algorithms of the same type
 * share one language object.
 */
using ActiproSoftware.Text;
using ActiproSoftware.Text.Implementation;
using ActiproSoftware.Text.Tagging.Implementation;
using BrivoVia.Editors.Infrastructure.FBDefinition;
using BrivoVia.EditorsModule.Actipro;
using BrivoVia.EditorsModule.Events;
using BrivoVia.EditorsModule.Interfaces;
using BrivoVia.EditorsModule.ViewModels.Controls;
using BrivoVia.Infrastructure.Common;
using Prism.Events;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel.Composition;
using System.Linq;

namespace BrivoVia.EditorsModule.Services.Controls
{
    [Export]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public class CodeManager
    {
        /// <summary>
        /// Superset of the three lists below: any add or remove must touch both this list and the
        /// matching typed list, or GetVariable and the typed views drift apart.
        /// </summary>
        private readonly ObservableCollection<InterfaceVariableModel> _allVariables;
        private readonly ObservableCollection<InterfaceVariableModel> _inputVariables;
        private readonly ObservableCollection<InterfaceVariableModel> _outputVariables;
        private readonly ObservableCollection<InterfaceVariableModel> _internalVariables;
        /// <summary>
        /// Null until SelectLanguageForType first needs the language, then reused for the lifetime
        /// of this instance.
        /// </summary>
        private ISyntaxLanguage _stLanguage;
        private ISyntaxLanguage _luaLanguage;
        private ISyntaxLanguage _cppLanguage;
        private readonly IEventAggregator _eventAggregator;
        /// <summary>
        /// Guid.Empty until LoadFromModel succeeds; AddAlgorithmHandler drops every event whose
        /// block id differs from this.
        /// </summary>
        private Guid _functionBlockId;

        /// <summary>
        /// Each CreateExport call yields a fresh InterfaceVariableModel, so every variable added
        /// here is a distinct object.
        /// </summary>
        [Import]
        private ExportFactory<InterfaceVariableModel> _variableFactory;

        public ObservableCollection<StateMachineAlgorithmVm> Algorithms { get; set; }

        /// <summary>
        /// Builds a new list on every read, so callers get a snapshot that does not follow later
        /// changes to Algorithms.
        /// </summary>
        public List<string> AlgorithmNames
        {
            get { return Algorithms.Select(al => al.Name).ToList(); }
        }

        [Import]
        private IFunctionBlockService FunctionBlockService { get; set; }

        [Import]
        private Editors.Infrastructure.Interfaces.IPropertyGrid PropertyGrid { get; set; }

        /// <summary>
        /// Subscriptions are made here, before any block is loaded. Variable events that arrive before
        /// LoadFromModel still add to the lists and are dropped by the next Reset.
        /// </summary>
        [ImportingConstructor]
        public CodeManager(IEventAggregator eventAggregator)
        {
            _eventAggregator = eventAggregator;
            Algorithms = new ObservableCollection<StateMachineAlgorithmVm>();
            _allVariables = new ObservableCollection<InterfaceVariableModel>();
            _inputVariables = new ObservableCollection<InterfaceVariableModel>();
            _outputVariables = new ObservableCollection<InterfaceVariableModel>();
            _internalVariables = new ObservableCollection<InterfaceVariableModel>();

            eventAggregator.GetEvent<AddAlgorithm>().Subscribe(AddAlgorithmHandler);
            eventAggregator.GetEvent<AddInternalVariable>().Subscribe(AddIntenalVariableHandler);
            eventAggregator.GetEvent<AddInterfaceElement>().Subscribe(AddInterfaceVariableHandler);
            eventAggregator.GetEvent<UpdateInterfaceElement>().Subscribe(VariableChanged);
        }

        public void LoadFromModel(Guid functionblockId)
        {
            FBType model = FunctionBlockService.GetFunctionBlock(functionblockId);
            // The check is for the exact type BasicFB, and it returns before Reset, so an unknown
            // id or a non-basic block leaves the previously loaded contents untouched.
            if (model?.Item == null || model.Item.GetType() != typeof(BasicFB))
                return;

            var blockModel = model.Item as BasicFB;
            if (blockModel is null)
                return;

            // clear actual form
            Reset();
            _functionBlockId = functionblockId;

            // Fill Algorithms and code with data from the model
            SelectLanguageForType(AlgorithmType.Lua);
            ReadAlgorithms(blockModel.Algorithm, functionblockId);

            // Fill up Variables from the model
            if (blockModel.InternalVars != null)
            {
                // Order of the three reads fixes the order of _allVariables: internal variables
                // first, then inputs, then outputs.
                ReadInternalVariables(blockModel.InternalVars, functionblockId);
            }

            if (model.InterfaceList?.InputVars != null)
            {
                ReadInputVariables(model.InterfaceList.InputVars, functionblockId);
            }

            if (model.InterfaceList?.OutputVars != null)
            {
                ReadOutputVariables(model.InterfaceList.OutputVars, functionblockId);
            }
        }

        #region Public helpers

        /// <summary>
        /// Collections are cleared in place instead of replaced, so anything bound to the instances
        /// returned by GetVariables or Algorithms stays attached; the block id is not reset here.
        /// </summary>
        public void Reset()
        {
            // drop connected data
            Algorithms.Clear();
            _allVariables.Clear();
            _inputVariables.Clear();
            _outputVariables.Clear();
            _internalVariables.Clear();
        }

        /// <summary>
        /// Each model algorithm becomes a view model loaded from the model, tagged with the block
        /// id and given the language for its type; for FBD the language is null and the document
        /// keeps whatever language it already had.
        /// </summary>
        public void ReadAlgorithms(List<Algorithm> list, Guid functionBlockId)
        {
            foreach (var algorithm in list)
            {
                var vm = new StateMachineAlgorithmVm(_eventAggregator, FunctionBlockService);
                vm.LoadFromModel(algorithm);
                vm.FunctionBlockId = functionBlockId;

                var lang = SelectLanguageForType(vm.Type);
                // The cast assumes AlgorithmDocument is a CodeDocument; any other document type
                // throws here.
                if (lang != null)
                    ((CodeDocument)vm.AlgorithmDocument).Language = lang;

                // Runs after the language is attached, once per loaded algorithm.
                vm.SetReadOnlySections();
                Algorithms.Add(vm);
            }
        }

        public StateMachineAlgorithmVm GetAlgorithm(Guid algorithmId)
        {
            // Returns null when no algorithm has the id; with duplicate ids the first in list
            // order wins.
            return Algorithms.FirstOrDefault(algorithm => algorithm.Id == algorithmId);
        }

        /// <summary>
        /// Unknown ids are a silent no-op, and nothing is published for them.
        /// </summary>
        public void DeleteAlgorithm(Guid algorithmId)
        {
            var algorithmVm = GetAlgorithm(algorithmId);

            if (algorithmVm is null)
                return;

            Algorithms.Remove(algorithmVm);

            // Publishes the block id stored on the removed view model, not the field
            // _functionBlockId.
            _eventAggregator?.GetEvent<DeleteAlgorithm>().Publish(new AlgorithmInfo{FunctionBlockId=algorithmVm.FunctionBlockId,Id=algorithmId});
        }

        public InterfaceVariableModel GetVariable(Guid variableId)
        {
            // Searches the combined list, so input, output and internal variables are all found by
            // id.
            return _allVariables.FirstOrDefault(variable => variable.Id == variableId);
        }

        /// <summary>
        /// Returns the live collection rather than a copy, so changes made by the caller show up in
        /// this manager; an unlisted source yields null.
        /// </summary>
        public ObservableCollection<InterfaceVariableModel> GetVariables(VariableSource source)
        {
            switch (source)
            {
                case VariableSource.AllVariables:
                    return _allVariables;
                case VariableSource.InputVariables:
                    return _inputVariables;
                case VariableSource.OutputVariables:
                    return _outputVariables;
                case VariableSource.InternalVariables:
                    return _internalVariables;
                default:
                    return null;
            }
        }

        public void DeleteSelectedInternalVar()
        {
            // Only the first selected internal variable is removed per call, even if several are
            // selected.
            var deletedLines = _internalVariables.FirstOrDefault(entry => entry.Selected);

            if (deletedLines == null)
                return;

            _internalVariables.Remove(deletedLines);
            _allVariables.Remove(deletedLines);

            // Publication happens after the local removal, so subscribers see the lists already
            // without the variable.
            _eventAggregator.GetEvent<DeleteInternalVariable>().Publish(new InterfaceElementInfo{
                ParentId = deletedLines.FunctionBlockId,
                EntryId = deletedLines.Id,
                EntryType = InterfaceEntryType.InternalVariable
            });

            //Clear the propertygrid
            PropertyGrid.AttachToObject(null);
        }

        #endregion

        #region Event Handlers

        private void VariableChanged(InterfaceElementInfo obj)
        {
            // Updates for internal variables and all field types other than Name and Type are
            // ignored.
            if(obj.EntryType == InterfaceEntryType.InputVariable || obj.EntryType == InterfaceEntryType.OutputVariable)
            {
                var entry = _allVariables.FirstOrDefault(v => v.Id == obj.EntryId);
                if (entry == null)
                    return;
                if(obj.FiedType == InterfaceEntryFieldType.Name)
                {
                    entry.DataName = obj.NewValue;
                }
                else if (obj.FiedType == InterfaceEntryFieldType.Type)
                {
                    // Parsing ignores case, so "none" maps to AllDataTypes.NONE; text that names
                    // no member falls back to default(AllDataTypes) instead of throwing.
                    entry.DataType = System.Enum.TryParse<AllDataTypes>(obj.NewValue, true,
                        out AllDataTypes result) ? result : default(AllDataTypes);
                }
            }
        }

        /// <summary>
        /// Creates an algorithm from a published event and fills its document from the template
        /// after the language is set.
        /// </summary>
        private void AddAlgorithmHandler(AlgorithmInfo obj)
        {
            // Before any LoadFromModel the field is Guid.Empty, so only events carrying Guid.Empty
            // pass.
            if (obj.FunctionBlockId != _functionBlockId)
                return;
            var vm = new StateMachineAlgorithmVm(_eventAggregator, FunctionBlockService)
            {
                Name = obj.NewValue, Type = obj.Type, Id = obj.Id, FunctionBlockId = obj.FunctionBlockId
            };

            var lang = SelectLanguageForType(obj.Type);
            if (lang != null)
                ((CodeDocument)vm.AlgorithmDocument).Language = lang;

            vm.LoadFromTemplate();

            Algorithms.Add(vm);
        }

        /// <summary>
        /// Accepts every event without checking EntryType or ParentId, and the new variable starts
        /// with DataType NONE until a later change sets it.
        /// </summary>
        private void AddIntenalVariableHandler(InterfaceElementInfo obj)
        {
            var internalVar = _variableFactory.CreateExport().Value;

            internalVar.EntryType = InterfaceEntryType.InternalVariable;
            internalVar.FunctionBlockId = obj.ParentId;
            internalVar.DataName = obj.NewValue;
            internalVar.DataType = AllDataTypes.NONE;
            internalVar.Id = obj.EntryId;

            _internalVariables.Add(internalVar);
            _allVariables.Add(internalVar);
        }

        private void AddInterfaceVariableHandler(InterfaceElementInfo obj)
        {
            // Internal variables arrive through AddIntenalVariableHandler instead; anything else
            // is dropped here.
            if (obj.EntryType != InterfaceEntryType.InputVariable && obj.EntryType != InterfaceEntryType.OutputVariable)
                return;

            var internalVar = _variableFactory.CreateExport().Value;

            // Stored as InternalVariable whatever the incoming type. The Input or Output distinction
            // is kept only by which list holds the variable.
            internalVar.EntryType = InterfaceEntryType.InternalVariable;
            internalVar.FunctionBlockId = obj.ParentId;
            internalVar.DataName = obj.NewValue;
            internalVar.DataType = AllDataTypes.NONE;
            internalVar.Id = obj.EntryId;

            if (obj.EntryType == InterfaceEntryType.InputVariable)
            {
                _inputVariables.Add(internalVar);
            }

            if (obj.EntryType == InterfaceEntryType.OutputVariable)
            {
                _outputVariables.Add(internalVar);
            }

            _allVariables.Add(internalVar);
        }
        #endregion

        #region Loadder Functions

        /// <summary>
        /// Each declaration becomes a new variable with LoadData filling its fields; EntryType and
        /// block id are set first.
        /// </summary>
        private void ReadInternalVariables(List<VarDeclaration> variablesSource, Guid functionBlockId)
        {
            foreach (var variable in variablesSource)
            {
                var newVar = _variableFactory.CreateExport().Value;
                newVar.EntryType = InterfaceEntryType.InternalVariable;
                newVar.FunctionBlockId = functionBlockId;
                newVar.LoadData(variable);

                _internalVariables.Add(newVar);
                _allVariables.Add(newVar);
            }
        }

        /// <summary>
        /// Same steps as ReadInternalVariables, but the variable goes to the input list; as with
        /// events, EntryType stays InternalVariable and only list membership marks it as input.
        /// </summary>
        private void ReadInputVariables(List<VarDeclaration> variablesSource, Guid functionBlockId)
        {
            foreach (var variable in variablesSource)
            {
                var newVar = _variableFactory.CreateExport().Value;
                newVar.EntryType = InterfaceEntryType.InternalVariable;
                newVar.FunctionBlockId = functionBlockId;
                newVar.LoadData(variable);

                _inputVariables.Add(newVar);
                _allVariables.Add(newVar);
            }
        }

        /// <summary>
        /// Mirrors ReadInputVariables for the output list.
        /// </summary>
        private void ReadOutputVariables(List<VarDeclaration> variablesSource, Guid functionBlockId)
        {
            foreach (var variable in variablesSource)
            {
                var newVar = _variableFactory.CreateExport().Value;
                newVar.EntryType = InterfaceEntryType.InternalVariable;
                newVar.FunctionBlockId = functionBlockId;
                newVar.LoadData(variable);

                _outputVariables.Add(newVar);
                _allVariables.Add(newVar);
            }
        }

        #endregion

        #region Private helpers

        /// <summary>
        /// Maps an algorithm type to its cached syntax language, building it on first use: ST and
        /// C++ comment lines with "//", Lua with "--", and only Lua registers the read-only region
        /// tagger provider.
        /// </summary>
        private ISyntaxLanguage SelectLanguageForType(AlgorithmType newType)
        {
            switch (newType)
            {
                case AlgorithmType.ST:
                    if (_stLanguage == null)
                    {
                        var builder = new SyntaxLanguageDefinitionSerializer();
                        _stLanguage = builder.LoadFromFile(@"Actipro\StructuredText.langdef");
                        _stLanguage.RegisterLineCommenter(new LineBasedLineCommenter {
                            StartDelimiter = "//"
                        });
                    }
                    return _stLanguage;
                case AlgorithmType.Lua:
                    if (_luaLanguage == null)
                    {
                        var builder = new SyntaxLanguageDefinitionSerializer();
                        _luaLanguage = builder.LoadFromFile(@"Actipro\Lua.langdef");
                        _luaLanguage.RegisterLineCommenter(new LineBasedLineCommenter {
                            StartDelimiter = "--"
                        });
                        _luaLanguage.RegisterService(new CodeDocumentTaggerProvider<CodeReadOnlyRegionTagger>(
                            typeof(CodeReadOnlyRegionTagger)));
                    }
                    return _luaLanguage;
                case AlgorithmType.CPP:
                    if (_cppLanguage == null)
                    {
                        var builder = new SyntaxLanguageDefinitionSerializer();
                        _cppLanguage = builder.LoadFromFile(@"Actipro\Cpp.langdef");
                        _cppLanguage.RegisterLineCommenter(new LineBasedLineCommenter {
                            StartDelimiter = "//"
                        });
                    }
                    return _cppLanguage;
                case AlgorithmType.FBD:
                    // FBD has no text language; callers check for null and skip assigning it.
                    return null;
                default:
                    // Any enum value outside the four handled cases throws instead of returning
                    // null.
                    throw new ArgumentOutOfRangeException(nameof(newType), newType, null);
            }
        }
        #endregion
    }
}
