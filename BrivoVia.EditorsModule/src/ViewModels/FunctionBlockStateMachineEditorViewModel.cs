/*
 * Hosts a function block's state machine as a sub-document titled "State Machine". Loading asks
 * the function block service for an editor id for the path and, when that id is not empty, fills
 * the imported state machine view model from it. Activation is mirrored into that view model, and
 * closing unregisters its commands.
 */
using System;
using BrivoVia.Infrastructure.Common;
using NorvaRio.ViewModels;
using Prism.Events;
using System.ComponentModel.Composition;
using BrivoVia.EditorsModule.Interfaces;
using BrivoVia.EditorsModule.ViewModels.Controls;

namespace BrivoVia.EditorsModule.ViewModels
{
    [Export]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public class FunctionBlockStateMachineEditorViewModel : ActiveDocumentViewModel
    {
        #region Properties

        [Import]
        public StateMachineViewModel SmViewModel { get; set; }

        [Import]
        IFunctionBlockService FunctionBlockService { get; set; }
        #endregion

        [ImportingConstructor]
        public FunctionBlockStateMachineEditorViewModel(IEventAggregator eventAggregator) : base(eventAggregator)
        {
            DocumentType = DocumentType.StateMachine;
            IsSubDocument = true;

            Title = "State Machine";
        }

        public override void OnActiveChanged()
        {
            base.OnActiveChanged();
            // This runs after the base handler, so the state machine view sees the already updated
            // IsActive value.
            SmViewModel.IsActive = IsActive;
        }

        public override void LoadFromFile(string documentPath)
        {
            Loading = true;
            base.LoadFromFile(documentPath);

            // base.LoadFromFile has already run, so IsReadOnly is passed as the base left it for
            // this path.
            Guid editorId = FunctionBlockService.LoadFunctionBlock(documentPath, IsReadOnly);
            if (editorId != Guid.Empty)
            {
                SmViewModel.LoadFromModel(editorId);
            }

            Loading = false;
        }

        public override void DocumentClosed()
        {
            base.DocumentClosed();
            // Unlike the code editor, closing only unregisters commands and does not force garbage
            // collection.
            SmViewModel.UnregisterCommands();
        }
    }
}
