/*
 * Serves the floating "Search" tool window and tracks the most recently activated syntax editor.
 * It subscribes to ActivateSyntaxEditorEvent in its constructor, and each payload that carries a
 * SyntaxEditor replaces the editor exposed through the SyntaxEditor property.
 */
using ActiproSoftware.Windows.Controls.SyntaxEditor;
using BrivoVia.Infrastructure.Events.Editors;
using NorvaRio.ViewModels;
using Prism.Events;
using System.ComponentModel.Composition;

namespace BrivoVia.EditorsModule.ViewModels
{
    [Export]
    public class SearchAndReplaceViewModel : ToolItemViewModel
    {
        /// <summary>
        /// A public constant, so other code can refer to this tool window by the same id; the
        /// constructor assigns it to SerializationId.
        /// </summary>
        public const string SerializationIdText = "SearchAndReplaceToolWindow";
        private SyntaxEditor _syntaxEditor;

        public SyntaxEditor SyntaxEditor
        {
            get
            {
                return _syntaxEditor;
            }
            set
            {
                SetProperty(ref _syntaxEditor, value);
            }
        }

        [ImportingConstructor]
        public SearchAndReplaceViewModel(IEventAggregator eventAggregator)
        {
            DefaultDockSide = ToolItemDockSide.Center;
            SerializationId = SerializationIdText;
            State = ToolItemState.Floating;
            Title = "Search";

            eventAggregator.GetEvent<ActivateSyntaxEditorEvent>().Subscribe(NewActiveSyntaxEditorHandler); 
        }

        private void NewActiveSyntaxEditorHandler(SyntaxEditorPayload obj)
        {

            // The type pattern skips a null or non-SyntaxEditor payload editor, so the previously
            // tracked editor stays in place.
            if (obj.SyntaxEditor is SyntaxEditor se)
                SyntaxEditor = se;
        }
    }
}
