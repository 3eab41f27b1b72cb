/*
 * Hosts a function block's code as a sub-document titled "Code". Loading asks the function block
 * service for an editor id for the path and, when that id is not empty, fills the imported code
 * view model from it. Activation is mirrored into that view model, and closing cleans it up and
 * then forces garbage collection.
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
    /// <summary>
    /// NonShared makes MEF build a new instance for every import, so each opened document gets its
    /// own view model.
    /// </summary>
    [Export]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public class FunctionBlockCodeEditorViewModel : ActiveDocumentViewModel
    {

        #region Properties

        [Import]
        public CodeViewModel CodeViewModel { get; set; }

        [Import]
        IFunctionBlockService FunctionBlockService { get; set; }
        #endregion

        [ImportingConstructor]
        public FunctionBlockCodeEditorViewModel(IEventAggregator eventAggregator) : base(eventAggregator)
        {
            DocumentType = DocumentType.Code;
            IsSubDocument = true;

            Title = "Code";
        }

        public override void OnActiveChanged()
        {
            base.OnActiveChanged();
            CodeViewModel.IsActive = IsActive;
        }

        public override void LoadFromFile(string documentPath)
        {
            Loading = true;
            base.LoadFromFile(documentPath);

            Guid editorId = FunctionBlockService.LoadFunctionBlock(documentPath, IsReadOnly);

            // Guid.Empty means the service produced no editor, so the code view stays unloaded;
            // Loading is still reset afterwards.
            if (editorId != Guid.Empty)
            {
                 CodeViewModel.LoadFromModel(editorId);
            }
            Loading = false;
        }

        public override void DocumentClosed()
        {
            base.DocumentClosed();
            CodeViewModel.Cleanup();
            // This blocks until a full collection runs and pending finalizers finish, so objects
            // released by Cleanup are reclaimed while the document closes.
            GC.Collect();
            GC.WaitForPendingFinalizers();


        }
    }
}
