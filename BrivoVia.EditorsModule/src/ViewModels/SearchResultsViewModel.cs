/*
 * Tool window that lists the last search's matches as text and, when a result line is
 * double-clicked, selects the matching range in the editor that was searched. It remembers the
 * most recent SyntaxEditor from ActivateSyntaxEditorEvent. UpdateSearchResults then captures that
 * editor's document, the result set, the file and the algorithm id. The double-click handler
 * reactivates that file and, if there is an algorithm id, publishes SelectAlgorithm. It then maps
 * the clicked text line to a result and selects it, but only if the active editor still shows the
 * searched document.
 */
using ActiproSoftware.Text;
using ActiproSoftware.Text.Searching;
using ActiproSoftware.Windows.Controls.SyntaxEditor;
using BrivoVia.EditorsModule.Events;
using BrivoVia.Infrastructure.Events.Editors;
using NorvaRio.Services;
using NorvaRio.ViewModels;
using Prism.Events;
using System;
using System.ComponentModel.Composition;
using System.IO;
using System.Windows.Input;

namespace BrivoVia.EditorsModule.ViewModels
{
    [Export]
    public class SearchResultsViewModel : ToolItemViewModel
    {
        public const string SerializationIdText = "SearchResultsToolWindow";
        private ISearchResultSet _lastResultSet;
        private string _searchResults;
        private string _lastDocument;
        private Guid _lastAlgorithmId;
        private SyntaxEditor _syntaxEditor;
        /// <summary>
        /// Document that was active when the results arrived; a double-click does nothing unless
        /// the editor again shows this document.
        /// </summary>
        private IEditorDocument _searchedDocument;
        private readonly IEventAggregator _eventAggregator;

        [Import]
        private DocumentManager DocumentManager { get; set; }

        public string SearchResults
        {
            get => _searchResults;
            set => SetProperty(ref _searchResults, value);
        }

        [ImportingConstructor]
        public SearchResultsViewModel(IEventAggregator eventAggregator)
        {
            _eventAggregator = eventAggregator;

            Title = "Search Results";
            DefaultDockSide = ToolItemDockSide.Right;
            SerializationId = SerializationIdText;

            _eventAggregator.GetEvent<Infrastructure.Events.Editors.ActivateSyntaxEditorEvent>().Subscribe(NewActiveSyntaxEditorHandler);

            _eventAggregator.GetEvent<UpdateSearchResults>().Subscribe(UpdateSearchResultsHandler);
        }

        private void NewActiveSyntaxEditorHandler(SyntaxEditorPayload obj)
        {
            var editor = obj.SyntaxEditor as SyntaxEditor;
            if (editor != null)
            {
                _syntaxEditor = editor;
            }
        }

        /// <summary>
        /// Assumes an editor has already been announced, since it reads _syntaxEditor.Document.
        /// </summary>
        private void UpdateSearchResultsHandler(SearchResultsInfo info)
        {
            _searchedDocument = _syntaxEditor.Document;
            // Pluralises by count: 1 gives "1 match", while 0 or 3 give "0 matches" and "3
            // matches".
            Title = $"Search Results - {info.ResultSet.Results.Count} match{(info.ResultSet.Results.Count == 1 ? string.Empty : "es")}";
            if (string.IsNullOrWhiteSpace(info.AlgorithmName))
                SearchResults = $"Searching in {Path.GetFileNameWithoutExtension(info.DocumentFileName)} \r\n";
            else
                SearchResults =
                    $"Searching in {Path.GetFileNameWithoutExtension(info.DocumentFileName)}/{info.AlgorithmName} \r\n";
            // The result set's string form follows the header line, so the results begin below the
            // header.
            SearchResults += info.ResultSet;
            _lastResultSet = info.ResultSet;
            _lastDocument = info.DocumentFileName;
            _lastAlgorithmId = info.AlgorithmId;

            IsActive = true;
        }

        public void OnResultsTextBoxDoubleClick(object sender, MouseButtonEventArgs e)
        {
            if (_lastResultSet == null)
                return;

            if (!DocumentManager.ActivateDocument(_lastDocument))
                return;

            if (_lastAlgorithmId != Guid.Empty)
                _eventAggregator.GetEvent<SelectAlgorithm>().Publish(new AlgorithmInfo() { Id = _lastAlgorithmId });

            if (_syntaxEditor.Document != _searchedDocument)
                return;


            var textBox = sender as System.Windows.Controls.TextBox;
            if (textBox == null) return;
            var charIndex = textBox.GetCharacterIndexFromPoint(e.GetPosition(textBox), true);
            var lineIndex = textBox.GetLineIndexFromCharacterIndex(charIndex) - 2; // Removing header offset!
            if (lineIndex < 0 || lineIndex >= _lastResultSet.Results.Count)
                return;
            ISearchResult result = _lastResultSet.Results[lineIndex];
            IEditorViewSelection selection = _syntaxEditor.ActiveView.Selection;
            // The replacement range is used unless it has been deleted, in which case the find
            // range is used. Either is translated to the current snapshot so that edits made since
            // the search still select the right text.
            TextRange range =
                !result.ReplaceSnapshotRange.IsDeleted ?
                result.ReplaceSnapshotRange.TranslateTo(_syntaxEditor.ActiveView.CurrentSnapshot, TextRangeTrackingModes.Default).TextRange
                : result.FindSnapshotRange.TranslateTo(_syntaxEditor.ActiveView.CurrentSnapshot, TextRangeTrackingModes.Default).TextRange;
            selection.SelectRange(range);
            _syntaxEditor.Focus();
        }
    }
}
