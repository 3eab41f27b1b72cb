// Stand-in for Actipro's SyntaxEditor control (ActiproSoftware.Windows.Controls.SyntaxEditor):
// written from this project's callers. A plain WPF text box kept in step with its document; it
// keeps the user out of read-only regions and searches through the text model. It draws no syntax
// colours.
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using ActiproSoftware.Text;
using ActiproSoftware.Text.Implementation;
using ActiproSoftware.Text.Searching;
using ActiproSoftware.Text.Tagging;

namespace ActiproSoftware.Windows.Controls.SyntaxEditor
{
    /// <summary>A code document that an editor can show.</summary>
    public interface IEditorDocument : ICodeDocument
    {
    }

    /// <summary>The selection of an editor view.</summary>
    public interface IEditorViewSelection
    {
        TextRange TextRange { get; }

        void SelectRange(TextRange textRange);
    }

    /// <summary>A view of an editor's document.</summary>
    public interface IEditorView
    {
        SyntaxEditor SyntaxEditor { get; }

        ITextSnapshot CurrentSnapshot { get; }

        IEditorViewSelection Selection { get; }

        EditorViewSearcher Searcher { get; }
    }

    public class EditorViewSearchEventArgs : EventArgs
    {
        public EditorViewSearchEventArgs(ISearchResultSet resultSet)
        {
            ResultSet = resultSet;
        }

        public ISearchResultSet ResultSet { get; }
    }

    /// <summary>
    /// Deriving from WPF's TextBox means the text lives both in Text and in the document, and the
    /// handlers below copy each change across, with _syncing stopping a copy from echoing back.
    /// Actipro's SyntaxEditor is not a TextBox and renders its document itself.
    /// </summary>
    public class SyntaxEditor : TextBox
    {
        public static readonly DependencyProperty DocumentProperty = DependencyProperty.Register(
            nameof(Document), typeof(IEditorDocument), typeof(SyntaxEditor),
            new PropertyMetadata(null, (d, e) => ((SyntaxEditor)d).OnDocumentChanged((IEditorDocument)e.OldValue, (IEditorDocument)e.NewValue)));

        private bool _syncing;

        public SyntaxEditor()
        {
            AcceptsReturn = true;
            AcceptsTab = true;
            HorizontalScrollBarVisibility = ScrollBarVisibility.Auto;
            VerticalScrollBarVisibility = ScrollBarVisibility.Auto;
            FontFamily = new FontFamily("Consolas");
            // One view is made here and kept for the editor's lifetime, so ActiveView never
            // changes. Actipro's editor can be split into several views, and its active view
            // follows the one in use.
            ActiveView = new EditorView(this);
            CommandManager.AddPreviewExecutedHandler(this, OnPreviewCommandExecuted);
            Document = new EditorDocument();
        }

        public IEditorDocument Document
        {
            get => (IEditorDocument)GetValue(DocumentProperty);
            set => SetValue(DocumentProperty, value);
        }

        public IEditorView ActiveView { get; }

        /// <summary>Raised after each search made through the active view's searcher.</summary>
        public event EventHandler<EditorViewSearchEventArgs> ViewSearch;

        internal void RaiseViewSearch(ISearchResultSet resultSet) =>
            ViewSearch?.Invoke(this, new EditorViewSearchEventArgs(resultSet));

        /// <summary>True when an edit of the range would touch a read-only region of the document:
        /// an insertion strictly inside one, or a removal overlapping one.</summary>
        internal bool TouchesReadOnlyRegion(TextRange range)
        {
            if (!(Document is CodeDocument document))
                return false;
            var snapshot = document.CurrentSnapshot;
            var query = new NormalizedTextSnapshotRangeCollection(new TextSnapshotRange(snapshot, snapshot.TextRange));
            var regions = document.Taggers.OfType<ITagger<IReadOnlyRegionTag>>()
                .SelectMany(tagger => tagger.GetTags(query, null)).Select(tag => tag.SnapshotRange.TextRange);
            return regions.Any(r => range.IsZeroLength
                ? r.StartOffset < range.StartOffset && range.StartOffset < r.EndOffset
                : range.StartOffset < r.EndOffset && r.StartOffset < range.EndOffset);
        }

        private void OnDocumentChanged(IEditorDocument oldDocument, IEditorDocument newDocument)
        {
            if (oldDocument != null)
            {
                oldDocument.TextChanged -= OnDocumentTextChanged;
                if (oldDocument is TextDocument oldText)
                    oldText.IsReadOnlyChanged -= OnDocumentReadOnlyChanged;
            }
            if (newDocument != null)
            {
                newDocument.TextChanged += OnDocumentTextChanged;
                if (newDocument is TextDocument newText)
                    newText.IsReadOnlyChanged += OnDocumentReadOnlyChanged;
            }
            OnDocumentReadOnlyChanged(this, EventArgs.Empty);
            ShowDocumentText();
        }

        private void OnDocumentReadOnlyChanged(object sender, EventArgs e) =>
            IsReadOnly = Document == null || Document.IsReadOnly;

        private void OnDocumentTextChanged(object sender, EventArgs e)
        {
            if (!_syncing)
                ShowDocumentText();
        }

        private void ShowDocumentText()
        {
            _syncing = true;
            try
            {
                // A change made outside the box replaces all of its text, so any selection
                // collapses and only the caret offset survives, clamped to the new length: a caret
                // at 10 in text cut to 6 characters lands at 6. Actipro's editor carries its
                // selection through each change instead.
                int caret = CaretIndex;
                Text = Document?.CurrentSnapshot.GetText() ?? string.Empty;
                CaretIndex = Math.Min(caret, Text.Length);
            }
            finally
            {
                _syncing = false;
            }
        }

        /// <summary>Hands the user's edit to the document as one change: the span between the common
        /// start and the common end of the old and new text.</summary>
        protected override void OnTextChanged(TextChangedEventArgs e)
        {
            base.OnTextChanged(e);
            if (_syncing || !(Document is TextDocument document))
                return;
            string oldText = document.CurrentSnapshot.GetText();
            string newText = Text;
            // The change is worked out by comparing the old and new texts, so an edit inside a run
            // of equal characters is placed at the end of that run. For example, typing "a" before
            // "ab" gives old "ab" and new "aab", which yields prefix 1 and suffix 1. That is
            // recorded as an insertion of "a" at offset 1, not at 0 where it was typed. Actipro's
            // editor records each edit where it was made.
            int prefix = 0;
            while (prefix < oldText.Length && prefix < newText.Length && oldText[prefix] == newText[prefix])
                prefix++;
            int suffix = 0;
            while (suffix < oldText.Length - prefix && suffix < newText.Length - prefix
                && oldText[oldText.Length - 1 - suffix] == newText[newText.Length - 1 - suffix])
                suffix++;
            if (prefix == oldText.Length && prefix == newText.Length)
                return;
            _syncing = true;
            try
            {
                document.ApplyChange(prefix, oldText.Length - prefix - suffix,
                    newText.Substring(prefix, newText.Length - prefix - suffix));
            }
            finally
            {
                _syncing = false;
            }
        }

        protected override void OnPreviewTextInput(TextCompositionEventArgs e)
        {
            if (TouchesReadOnlyRegion(new TextRange(SelectionStart, SelectionStart + SelectionLength)))
                e.Handled = true;
            base.OnPreviewTextInput(e);
        }

        protected override void OnPreviewKeyDown(KeyEventArgs e)
        {
            int start = SelectionStart, end = SelectionStart + SelectionLength;
            if (start == end && e.Key == Key.Back)
                start = Math.Max(0, start - 1);
            else if (start == end && e.Key == Key.Delete)
                end = Math.Min(Text.Length, end + 1);
            if ((e.Key == Key.Back || e.Key == Key.Delete || e.Key == Key.Enter || e.Key == Key.Tab)
                && TouchesReadOnlyRegion(new TextRange(start, end)))
                e.Handled = true;
            base.OnPreviewKeyDown(e);
        }

        private void OnPreviewCommandExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            if ((e.Command == ApplicationCommands.Paste || e.Command == ApplicationCommands.Cut)
                && TouchesReadOnlyRegion(new TextRange(SelectionStart, SelectionStart + SelectionLength)))
                e.Handled = true;
        }

        private sealed class EditorView : IEditorView, IEditorViewSelection
        {
            public EditorView(SyntaxEditor editor)
            {
                SyntaxEditor = editor;
                Searcher = new EditorViewSearcher(this);
            }

            public SyntaxEditor SyntaxEditor { get; }

            public ITextSnapshot CurrentSnapshot => SyntaxEditor.Document?.CurrentSnapshot;

            public IEditorViewSelection Selection => this;

            public EditorViewSearcher Searcher { get; }

            public TextRange TextRange =>
                new TextRange(SyntaxEditor.SelectionStart, SyntaxEditor.SelectionStart + SyntaxEditor.SelectionLength);

            public void SelectRange(TextRange textRange)
            {
                int length = SyntaxEditor.Text.Length;
                int start = Math.Min(textRange.StartOffset, length);
                SyntaxEditor.Select(start, Math.Min(textRange.EndOffset, length) - start);
            }
        }
    }

    /// <summary>Find and replace on an editor view; each operation raises the editor's ViewSearch
    /// with its results.</summary>
    public class EditorViewSearcher
    {
        private readonly IEditorView _view;

        internal EditorViewSearcher(IEditorView view)
        {
            _view = view;
        }

        /// <summary>Selects the next match after the selection (wrapping to the top).</summary>
        public ISearchResultSet FindNext(SearchOptions options)
        {
            var set = TextSearcher.FindNext(_view.CurrentSnapshot, options, _view.Selection.TextRange.EndOffset);
            if (set.Results.Count > 0)
                _view.Selection.SelectRange(set.Results[0].FindSnapshotRange.TextRange);
            return Raise(set);
        }

        public ISearchResultSet FindAll(SearchOptions options) =>
            Raise(TextSearcher.FindAll(_view.CurrentSnapshot, options));

        /// <summary>Replaces the selection when it is a match, then selects the next match.</summary>
        public ISearchResultSet ReplaceNext(SearchOptions options)
        {
            var selection = _view.Selection.TextRange;
            bool selectionIsMatch = TextSearcher.Matches(_view.CurrentSnapshot, options, selection)
                .Any(m => m.Index == selection.StartOffset && m.Length == selection.Length);
            var set = TextSearcher.Replace((TextDocument)_view.SyntaxEditor.Document, options,
                selectionIsMatch ? new[] { selection } : new TextRange[0], SearchOperationType.ReplaceNext,
                range => !_view.SyntaxEditor.TouchesReadOnlyRegion(range));
            int from = set.Results.Count > 0 ? set.Results[0].ReplaceSnapshotRange.EndOffset : selection.EndOffset;
            var next = TextSearcher.FindNext(_view.CurrentSnapshot, options, from);
            if (next.Results.Count > 0)
                _view.Selection.SelectRange(next.Results[0].FindSnapshotRange.TextRange);
            return Raise(set);
        }

        /// <summary>Replaces every match outside the read-only regions.</summary>
        public ISearchResultSet ReplaceAll(SearchOptions options)
        {
            var matches = TextSearcher.Matches(_view.CurrentSnapshot, options, null)
                .Select(m => new TextRange(m.Index, m.Index + m.Length)).ToList();
            return Raise(TextSearcher.Replace((TextDocument)_view.SyntaxEditor.Document, options, matches,
                SearchOperationType.ReplaceAll, range => !_view.SyntaxEditor.TouchesReadOnlyRegion(range)));
        }

        private ISearchResultSet Raise(ISearchResultSet set)
        {
            _view.SyntaxEditor.RaiseViewSearch(set);
            return set;
        }
    }
}
