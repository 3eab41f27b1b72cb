/*
 * Shows the interface part of a function block as a sub-document titled "Interface". It loads the
 * block through the service and hands its id to the imported InterfaceVm, and it passes on the
 * active state, renames and clicks outside the interface control.
 */
using System;
using System.ComponentModel.Composition;
using System.IO;
using System.Windows.Input;
using DevExpress.Xpf.Docking;
using BrivoVia.EditorsModule.Events;
using BrivoVia.EditorsModule.Interfaces;
using BrivoVia.EditorsModule.ViewModels.Controls;
using BrivoVia.EditorsModule.Views.Controls;
using BrivoVia.Infrastructure.Common;
using BrivoVia.Infrastructure.Events.ProjectExplorer;
using BrivoVia.Infrastructure.Interfaces;
using NorvaRio.ViewModels;
using Prism.Events;

namespace BrivoVia.EditorsModule.ViewModels
{
    [Export]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public class FunctionBlockInterfaceEditorViewModel : ActiveDocumentViewModel
    {
        [Import]
        public InterfaceViewModel InterfaceVm { get; set; }

        [Import]
        private IFunctionBlockService FunctionBlockService { get; set; }

        [ImportingConstructor]
        public FunctionBlockInterfaceEditorViewModel(IEventAggregator eventAggregator)
            : base(eventAggregator)
        {
            DocumentType = DocumentType.InterfaceFb;
            IsSubDocument = true;

            Title = "Interface";
        }

        public override void LoadFromFile(string documentPath)
        {
            Loading = true;
            base.LoadFromFile(documentPath);
            // The same id is passed as both block ids to Setup, with InterfaceEditor as the editor
            // type. If the load returns an empty id, InterfaceVm is not set up.
            var fb = FunctionBlockService.LoadFunctionBlock(documentPath, IsReadOnly);
            if (fb != Guid.Empty)
            {
                InterfaceVm.Setup(fb, fb, EditorType.InterfaceEditor);
            }
            Loading = false;
        }

        public override void OnActiveChanged()
        {
            base.OnActiveChanged();
            InterfaceVm.IsActive = IsActive;
        }

        /// <summary>
        /// The type name is the new file name without its extension, for example "Motor.fbt" gives
        /// "Motor".
        /// </summary>
        public override void OnDocumentRenamed(DocumentInfo obj)
        {
            base.OnDocumentRenamed(obj);
            InterfaceVm.ChangeType(Path.GetFileNameWithoutExtension(FileName));
        }

        /// <summary>
        /// Mouse handler on the surrounding area. A click whose source is anywhere other than the
        /// InterfaceControl publishes a clear-selection event for this interface's id.
        /// </summary>
        public void ClearSelection(object source, MouseEventArgs args)
        {
            // don't clear when the InterfaceControl is the direct source
            if (args.Source is InterfaceControl)
            {
                return;
            }
            EventAggregator.GetEvent<FunctionBlockClearSelection>().Publish(InterfaceVm.Id);
        }
    }
}
