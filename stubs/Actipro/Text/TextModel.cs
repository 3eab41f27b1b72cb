// Stand-in for Actipro's text model (ActiproSoftware.Text): written from this project's callers;
// snapshots, ranges and their translation across edits do the real work.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text;

namespace ActiproSoftware.Text
{
    /// <summary>How line ends are written when a document is saved.</summary>
    public enum LineTerminator
    {
        CarriageReturnNewline,
        Newline
    }

    /// <summary>Why a text change was made.</summary>
    public enum TextChangeTypes
    {
        Replace
    }

    /// <summary>How a range follows edits made at its edges: by default an insertion at either edge
    /// stays outside the range.</summary>
    public enum TextRangeTrackingModes
    {
        Default
    }

    /// <summary>An offset range within a text, end exclusive.</summary>
    public struct TextRange
    {
        public TextRange(int startOffset, int endOffset)
        {
            StartOffset = Math.Min(startOffset, endOffset);
            EndOffset = Math.Max(startOffset, endOffset);
        }

        public int StartOffset { get; }

        public int EndOffset { get; }

        public int Length => EndOffset - StartOffset;

        public bool IsZeroLength => EndOffset == StartOffset;
    }

    /// <summary>One immutable version of a document's text.</summary>
    public interface ITextSnapshot
    {
        int Length { get; }

        /// <summary>The range covering the whole text.</summary>
        TextRange TextRange { get; }

        string GetText();

        string GetSubstring(TextRange range);
    }

    /// <summary>A range bound to the snapshot it was taken in. The default value has no snapshot and
    /// counts as deleted.</summary>
    public struct TextSnapshotRange
    {
        public TextSnapshotRange(ITextSnapshot snapshot, TextRange textRange)
        {
            Snapshot = snapshot ?? throw new ArgumentNullException(nameof(snapshot));
            if (textRange.EndOffset > snapshot.Length || textRange.StartOffset < 0)
                throw new ArgumentOutOfRangeException(nameof(textRange));
            TextRange = textRange;
        }

        public TextSnapshotRange(ITextSnapshot snapshot, int startOffset, int endOffset)
            : this(snapshot, new TextRange(startOffset, endOffset)) { }

        public ITextSnapshot Snapshot { get; }

        public TextRange TextRange { get; }

        public int StartOffset => TextRange.StartOffset;

        public int EndOffset => TextRange.EndOffset;

        public int Length => TextRange.Length;

        public bool IsDeleted => Snapshot == null;

        public bool IntersectsWith(TextSnapshotRange other)
        {
            var translated = other.TranslateTo(Snapshot, TextRangeTrackingModes.Default);
            if (Length == 0 || translated.Length == 0)
                return StartOffset <= translated.EndOffset && translated.StartOffset <= EndOffset;
            return StartOffset < translated.EndOffset && translated.StartOffset < EndOffset;
        }

        /// <summary>
        /// Follows the edits made between this range's snapshot and the given one, so the range
        /// covers the same text there. Text deleted under the range shrinks it.
        /// </summary>
        public TextSnapshotRange TranslateTo(ITextSnapshot snapshot, TextRangeTrackingModes trackingModes)
        {
            if (IsDeleted)
                throw new InvalidOperationException("A deleted range cannot be translated.");
            if (snapshot == null)
                throw new ArgumentNullException(nameof(snapshot));
            if (ReferenceEquals(snapshot, Snapshot))
                return this;

            var from = Snapshot as Implementation.TextSnapshot;
            var to = snapshot as Implementation.TextSnapshot;
            int start = StartOffset, end = EndOffset;
            if (from != null && to != null && ReferenceEquals(from.Document, to.Document) && from.Version < to.Version)
            {
                for (var s = from; s != null && s != to; s = s.Next)
                {
                    var change = s.ChangeToNext;
                    start = change.Translate(start, true);
                    end = change.Translate(end, false);
                    if (end < start)
                        end = start;
                }
            }
            // A snapshot that is older or from another document has no path of changes from this
            // one: the offsets are only kept inside its text.
            start = Math.Min(start, snapshot.Length);
            end = Math.Min(Math.Max(end, start), snapshot.Length);
            return new TextSnapshotRange(snapshot, start, end);
        }
    }

    /// <summary>The ranges a tagger is asked for: here always one range, the whole text.</summary>
    public class NormalizedTextSnapshotRangeCollection : ReadOnlyCollection<TextSnapshotRange>
    {
        public NormalizedTextSnapshotRangeCollection(TextSnapshotRange snapshotRange)
            : base(new[] { snapshotRange }) { }
    }

    /// <summary>A kind of classified text, e.g. a read-only region. The stand-in editor draws no
    /// classified text, so a kind carries nothing but its identity.</summary>
    public interface IClassificationType
    {
    }

    /// <summary>The classification types the project names.</summary>
    public static class ClassificationTypes
    {
        public static IClassificationType ReadOnlyRegion { get; } = new Implementation.ClassificationType();
    }
}

namespace ActiproSoftware.Text.Implementation
{
    public class ClassificationType : IClassificationType
    {
    }

    /// <summary>One replacement: Length characters at Offset became InsertedLength characters.</summary>
    internal struct TextChange
    {
        public int Offset;
        public int RemovedLength;
        public int InsertedLength;

        /// <summary>
        /// Moves an offset over this change. An offset at a pure insertion point moves past the
        /// inserted text when it starts a range (so the range does not grow at its start) and stays
        /// when it ends one. Offsets inside replaced text go to the start of the new text, or to its
        /// end when they ended the replaced text.
        /// </summary>
        public int Translate(int offset, bool isStart)
        {
            if (offset < Offset)
                return offset;
            if (offset > Offset + RemovedLength)
                return offset + InsertedLength - RemovedLength;
            if (RemovedLength == 0)
                return isStart ? offset + InsertedLength : offset;
            if (offset == Offset)
                return offset;
            if (offset == Offset + RemovedLength)
                return Offset + InsertedLength;
            return isStart ? Offset + InsertedLength : Offset;
        }
    }

    internal sealed class TextSnapshot : ITextSnapshot
    {
        private readonly string _text;

        public TextSnapshot(ITextDocument document, string text, int version)
        {
            Document = document;
            _text = text ?? string.Empty;
            Version = version;
        }

        public ITextDocument Document { get; }

        public int Version { get; }

        public int Length => _text.Length;

        public TextRange TextRange => new TextRange(0, _text.Length);

        /// <summary>The snapshot made by the next edit, and that edit; null while this is current.</summary>
        public TextSnapshot Next { get; set; }

        public TextChange ChangeToNext { get; set; }

        public string GetText() => _text;

        public string GetText(LineTerminator lineTerminator)
        {
            var builder = new StringBuilder(_text.Length);
            string newLine = lineTerminator == LineTerminator.Newline ? "\n" : "\r\n";
            for (int i = 0; i < _text.Length; i++)
            {
                char c = _text[i];
                if (c == '\r')
                {
                    if (i + 1 < _text.Length && _text[i + 1] == '\n')
                        i++;
                    builder.Append(newLine);
                }
                else if (c == '\n')
                {
                    builder.Append(newLine);
                }
                else
                {
                    builder.Append(c);
                }
            }
            return builder.ToString();
        }

        public string GetSubstring(TextRange range) => _text.Substring(range.StartOffset, range.Length);
    }
}
