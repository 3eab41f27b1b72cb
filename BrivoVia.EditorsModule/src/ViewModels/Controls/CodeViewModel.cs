/*
 * Shows one function block's algorithms and interface variables in a code editor, reading both
 * from the injected CodeManager that LoadFromModel fills for a function block id. Selection
 * arrives through Prism events (variable clicks, algorithm selection, delete requests) and through
 * the SelectedAlgorithm setter, which swaps the shown EditorDocument and applies ReadOnly to it.
 * ShowSelectionProperties sends the selected variable, or else the selected algorithm, to the
 * property grid, but only while IsActive is true. LoadFromModel sets ReadOnly before it selects
 * the first algorithm, so that document gets the function block's read-only flag.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel.Composition;
using System.Linq;
using ActiproSoftware.Text.Implementation;
using ActiproSoftware.Windows.Controls.SyntaxEditor;
using BrivoVia.Editors.Infrastructure.Interfaces;
using BrivoVia.EditorsModule.Events;
using BrivoVia.Infrastructure.Common;
using BrivoVia.EditorsModule.Services.Controls;
using BrivoVia.EditorsModule.Interfaces;
using Prism.Events;
using Prism.Mvvm;

namespace BrivoVia.EditorsModule.ViewModels.Controls
{
    [Export]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public class CodeViewModel : BindableBase
    {
        private StateMachineAlgorithmVm _selectedAlgorithm;

        #region Public Properties
        /// <summary>
        /// These collection getters ask the code manager on every read and keep no copy here, so
        /// they reflect whatever CodeManager.LoadFromModel last loaded.
        /// </summary>
        public ObservableCollection<StateMachineAlgorithmVm> Algorithms => _codeManager.Algorithms;

        public ObservableCollection<InterfaceVariableModel> InternalVariables =>
            _codeManager.GetVariables(VariableSource.InternalVariables);

        public ObservableCollection<InterfaceVariableModel> InputVariables =>
            _codeManager.GetVariables(VariableSource.InputVariables);
        public ObservableCollection<InterfaceVariableModel> OutputVariables =>
            _codeManager.GetVariables(VariableSource.OutputVariables);

        /// <summary>
        /// Stays Guid.Empty until LoadFromModel runs.
        /// </summary>
        public Guid FuntionblockId => _functionBlockId;

        public StateMachineAlgorithmVm SelectedAlgorithm
        {
            get => _selectedAlgorithm;
            set
            {
                // Null clears the selection and the shown document, as when the last algorithm is deleted.
                if (value == null)
                {
                    SetProperty(ref _selectedAlgorithm, null);
                    CodeDocument = null;
                    return;
                }

                //ensure algorithm variable items are deselected
                foreach (var item in _codeManager.GetVariables(VariableSource.AllVariables))
                    item.Selected = false;

                SetProperty(ref _selectedAlgorithm, value);

                CodeDocument = SelectedAlgorithm.AlgorithmDocument;
                // ReadOnly is copied onto the document only at selection time, so a later change
                // to ReadOnly reaches the shown document only when an algorithm is selected again.
                CodeDocument.IsReadOnly = ReadOnly;
                ShowSelectionProperties();
            }

        }

        private bool _isActive;
        public bool IsActive
        {
            get => _isActive;
            // Raises no change notification; each assignment refreshes the property grid, though
            // setting false returns early there and leaves the grid unchanged.
            set
            {
                _isActive = value;
                ShowSelectionProperties();
            }
        }

        public bool ReadOnly { get; set; }
        #endregion

        private ActiproSoftware.Text.Implementation.EditorDocument _codeDocument;
        public EditorDocument CodeDocument
        {
            get => _codeDocument;
            set => SetProperty(ref _codeDocument, value);
        }



        private Guid _functionBlockId;


        /// <summary>
        /// Code editor view model
        /// </summary>
        /// <param name="eventAggregator"></param>
        /// <param name="codeManager"></param>
        [ImportingConstructor]
        public CodeViewModel(IEventAggregator eventAggregator, CodeManager codeManager)
        {
            _eventAggregator = eventAggregator;
            _codeManager = codeManager;
            _functionBlockId = Guid.Empty;

            // Every instance subscribes to the same aggregator events, so the handlers filter by
            // IsActive or by function block id before acting.
            _eventAggregator.GetEvent<InterfaceSelectionChanged>().Subscribe(VariableSelectionChangedHandler);
            _eventAggregator.GetEvent<SelectAlgorithm>().Subscribe(AlgorithmSelectHandler);

            _eventAggregator.GetEvent<DeleteSelectedAlgorithm>().Subscribe(DeleteSelectedAlgorithmHandler);
            _eventAggregator.GetEvent<DeleteSelectedInternalVariable>().Subscribe(DeleteSelectedInternalVarHandler);

        }

        #region Private
        /// <summary>
        /// MEF fills these imports after the importing constructor has run, so they cannot be used
        /// inside the constructor.
        /// </summary>
        [Import]
        private IFunctionBlockService _functionBlockService;

        [Import]
        private IPropertyGrid _propertyGrid;

        private readonly CodeManager _codeManager;
        private readonly IEventAggregator _eventAggregator;



        public void Cleanup()
        {
        }

        public void LoadFromModel(Guid functionBlockId)
        {
            _functionBlockId = functionBlockId;
            _codeManager.LoadFromModel(_functionBlockId);
            ReadOnly = _functionBlockService.IsReadOnly(functionBlockId);
            if (Algorithms.Count > 0)
            {
                SelectedAlgorithm = Algorithms[0];
            }
        }

        private void ShowSelectionProperties()
        {
            if (!IsActive) return;
            // With several variables selected through Ctrl-clicks, only the first in collection
            // order is shown in the grid.
            var selected = _codeManager.GetVariables(VariableSource.AllVariables).Where(item => item.Selected)
                .ToList();
            if (selected.Count >= 1)
            {
                _propertyGrid.AttachToObject(selected[0]);
            }
            else
            {
                _propertyGrid.AttachToObject(SelectedAlgorithm);
            }
        }

        private void VariableSelectionChangedHandler(SelectionInfo obj)
        {
            if (!IsActive) return;

            foreach (var variable in _codeManager.GetVariables(VariableSource.AllVariables))
            {
                // Without Ctrl the selection becomes exactly the clicked id, for example clicking
                // B while A is selected leaves only B. With Ctrl the clicked variable is added and
                // others are kept, so Ctrl-click never deselects.
                if (!obj.CtrlKey)
                {
                    variable.Selected = variable.Id == obj.Id;
                }

                else if (variable.Id == obj.Id)
                {
                    variable.Selected = true;
                }
            }

            ShowSelectionProperties();
        }

        private void AlgorithmSelectHandler(AlgorithmInfo obj)
        {
            var alg = Algorithms.FirstOrDefault(entry => entry.Id == obj.Id);
            if (alg == null) return;
            // Selecting an algorithm makes this editor the active one, so the property grid
            // updates follow.
            IsActive = true;
            //deselect all algorithm variables
            foreach (var variable in InternalVariables)
                variable.Selected = false;

            SelectedAlgorithm = alg;
            ShowSelectionProperties();
        }
        private void DeleteSelectedAlgorithmHandler(Guid fbid)
        {
            if (SelectedAlgorithm == null) return;
            // Ignores delete requests for other function blocks, because every instance receives
            // the event.
            if (fbid != SelectedAlgorithm.FunctionBlockId) return;
            _codeManager?.DeleteAlgorithm(SelectedAlgorithm.Id);
            // After deletion the first remaining algorithm is selected; with none left the
            // selection is cleared.
            SelectedAlgorithm = Algorithms.Count > 0 ? Algorithms[0] : null;
            ShowSelectionProperties();
        }

        private void DeleteSelectedInternalVarHandler(Guid fbid)
        {
            // Compares against the loaded function block id, so the request is ignored before
            // LoadFromModel runs.
            if (fbid != _functionBlockId) return;
            _codeManager?.DeleteSelectedInternalVar();
        }
        #endregion

        public void OnAlgorithmActive()
        {
            foreach (var variable in _codeManager.GetVariables(VariableSource.AllVariables))
            {
                variable.Selected = false;
            }
            ShowSelectionProperties();
        }

        /// <summary>
        /// Publishes the editor's search results tagged with the function block file and the
        /// current algorithm. It does nothing when no algorithm is selected.
        /// </summary>
        public void OnViewSearch(object sender, EditorViewSearchEventArgs e)
        {
            if (SelectedAlgorithm == null) return;
            var fileName = _functionBlockService.GetFunctionBlockFile(_functionBlockId);
            _eventAggregator.GetEvent<UpdateSearchResults>().Publish(new SearchResultsInfo()
            {
                ResultSet = e.ResultSet,
                DocumentFileName = fileName,
                AlgorithmId = SelectedAlgorithm.Id,
                AlgorithmName = SelectedAlgorithm.Name
            });
        }
    }
}
