/*
 * Registers an ActiPro SyntaxEditor with its document each time the editor's DataContext changes.
 * The handler finds the enclosing CodeEditorView, or else a FunctionBlockCodeEditorView, and
 * publishes a RegisterSyntaxEditorEvent that pairs that view's ActiveDocumentViewModel
 * SerializationId with this editor instance. Detaching removes the handler.
 */
using System.Windows;
using System.Windows.Interactivity;
using ActiproSoftware.Windows.Controls.SyntaxEditor;
using BrivoVia.Infrastructure.Events.Editors;
using BrivoVia.EditorsModule.Utils;
using BrivoVia.EditorsModule.Views;
using NorvaRio.ViewModels;

namespace BrivoVia.EditorsModule.Behaviours
{
    public class RegisterSyntaxEditor : Behavior<SyntaxEditor>
    {
        protected override void OnAttached()
        {
            base.OnAttached();
            AssociatedObject.DataContextChanged += OnAssociatedObjectDataContextChanged;
        }

        #region Protected Methods

        protected override void OnDetaching()
        {
            base.OnDetaching();
            AssociatedObject.DataContextChanged -= OnAssociatedObjectDataContextChanged;
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Runs on every DataContext change, so the same editor may be published more than once. A
        /// CodeEditorView ancestor takes precedence, and nothing is published when neither view or
        /// no ActiveDocumentViewModel is found.
        /// </summary>
        private void OnAssociatedObjectDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            FrameworkElement obj = HelperTools.FindAnchestorF<CodeEditorView>(AssociatedObject);
            if (obj == null)
                obj = HelperTools.FindAnchestorF<FunctionBlockCodeEditorView>(AssociatedObject);

            ActiveDocumentViewModel viewModel = obj?.DataContext as ActiveDocumentViewModel;

            if (viewModel == null) return;

            SyntaxEditorPayload syntaxEditor = new SyntaxEditorPayload
            {
                SerializationId = viewModel.SerializationId,
                SyntaxEditor = AssociatedObject
            };
            viewModel.EventAggregator.GetEvent<RegisterSyntaxEditorEvent>().Publish(syntaxEditor);
        }

        #endregion
    }
}
