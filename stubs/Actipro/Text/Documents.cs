// Stand-in for Actipro's text documents (ActiproSoftware.Text, .Text.Implementation): written from
// this project's callers; the documents hold, change, load and save their text for real.
using System;
using System.Collections.Generic;
using System.IO;
using ActiproSoftware.Text.Implementation;
using ActiproSoftware.Text.Tagging;
using ActiproSoftware.Text.Utility;

namespace ActiproSoftware.Text
{
    /// <summary>A text that changes through snapshots.</summary>
    public interface ITextDocument
    {
        ITextSnapshot CurrentSnapshot { get; }

        bool IsReadOnly { get; }

        /// <summary>Values attached to the document, e.g. its taggers keyed by their type.</summary>
        PropertyDictionary Properties { get; }

        event EventHandler TextChanged;
    }

    /// <summary>A document with a syntax language.</summary>
    public interface ICodeDocument : ITextDocument
    {
    }
}

namespace ActiproSoftware.Text.Implementation
{
    public class TextDocument : ITextDocument
    {
        private TextSnapshot _currentSnapshot;
        private bool _isModified;
        private bool _isReadOnly;

        public TextDocument()
        {
            _currentSnapshot = new TextSnapshot(this, string.Empty, 0);
        }

        public ITextSnapshot CurrentSnapshot => _currentSnapshot;

        public string Text
        {
            get => _currentSnapshot.GetText();
            set => ApplyChange(0, _currentSnapshot.Length, value ?? string.Empty);
        }

        public bool IsModified
        {
            get => _isModified;
            set
            {
                if (_isModified == value)
                    return;
                _isModified = value;
                IsModifiedChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        public bool IsReadOnly
        {
            get => _isReadOnly;
            set
            {
                if (_isReadOnly == value)
                    return;
                _isReadOnly = value;
                IsReadOnlyChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        public PropertyDictionary Properties { get; } = new PropertyDictionary();

        public event EventHandler IsModifiedChanged;

        public event EventHandler TextChanged;

        /// <summary>Lets an editor view follow the flag.</summary>
        internal event EventHandler IsReadOnlyChanged;

        /// <summary>Replaces the range (translated to the current snapshot) with text; false when the
        /// document is read-only.</summary>
        public bool ReplaceText(TextChangeTypes changeType, TextSnapshotRange snapshotRange, string text)
        {
            if (IsReadOnly || snapshotRange.IsDeleted)
                return false;
            var range = snapshotRange.TranslateTo(_currentSnapshot, TextRangeTrackingModes.Default);
            ApplyChange(range.StartOffset, range.Length, text ?? string.Empty);
            return true;
        }

        /// <summary>Reads the file's text (its encoding detected from a byte order mark, else UTF-8)
        /// and leaves the document unmodified.</summary>
        public void LoadFile(string path)
        {
            Text = File.ReadAllText(ResolvePath(path));
            IsModified = false;
        }

        /// <summary>Writes the text as UTF-8 with every line end written as asked.</summary>
        public void SaveFile(string path, LineTerminator lineTerminator)
        {
            File.WriteAllText(path, _currentSnapshot.GetText(lineTerminator));
            IsModified = false;
        }

        /// <summary>Makes a new current snapshot with the change; any edit marks the document
        /// modified.</summary>
        internal void ApplyChange(int offset, int removedLength, string inserted)
        {
            var old = _currentSnapshot;
            string text = old.GetText();
            string newText = text.Substring(0, offset) + inserted + text.Substring(offset + removedLength);
            var next = new TextSnapshot(this, newText, old.Version + 1);
            old.ChangeToNext = new TextChange
            {
                Offset = offset,
                RemovedLength = removedLength,
                InsertedLength = inserted.Length
            };
            old.Next = next;
            _currentSnapshot = next;
            TextChanged?.Invoke(this, EventArgs.Empty);
            IsModified = true;
        }

        /// <summary>The project names files with Windows separators; elsewhere they are read with the
        /// local one.</summary>
        internal static string ResolvePath(string path)
        {
            if (File.Exists(path) || Path.DirectorySeparatorChar == '\\')
                return path;
            return path.Replace('\\', Path.DirectorySeparatorChar);
        }
    }

    public class CodeDocument : TextDocument, ICodeDocument
    {
        private ISyntaxLanguage _language;
        private readonly Dictionary<object, ITagger> _languageTaggers = new Dictionary<object, ITagger>();

        /// <summary>
        /// Setting a language drops the taggers the old one made and asks each tagger provider the
        /// new one holds for its tagger on this document.
        /// </summary>
        public ISyntaxLanguage Language
        {
            get => _language;
            set
            {
                if (ReferenceEquals(_language, value))
                    return;
                foreach (var key in _languageTaggers.Keys)
                    Properties.Remove(key);
                _languageTaggers.Clear();
                _language = value;
                if (value == null)
                    return;
                foreach (var provider in value.GetServices<ICodeDocumentTaggerProvider>())
                {
                    var tagger = provider.GetTagger(this);
                    if (tagger != null)
                        _languageTaggers[provider.TaggerKey] = tagger;
                }
            }
        }

        /// <summary>The taggers the language made for this document.</summary>
        internal IEnumerable<ITagger> Taggers => _languageTaggers.Values;
    }

    /// <summary>The document a syntax editor shows.</summary>
    public class EditorDocument : CodeDocument, Windows.Controls.SyntaxEditor.IEditorDocument
    {
    }
}
