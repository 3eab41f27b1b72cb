// Stand-in for Actipro's tagging (ActiproSoftware.Text.Tagging, .Text.Tagging.Implementation):
// written from this project's callers; taggers keep their ranges across edits for real.
using System;
using System.Collections.Generic;
using System.Linq;
using ActiproSoftware.Text.Utility;

namespace ActiproSoftware.Text.Tagging
{
    /// <summary>Data attached to a text range.</summary>
    public interface ITag
    {
    }

    public interface IClassificationTag : ITag
    {
    }

    /// <summary>Marks a range that the user may not edit.</summary>
    public interface IReadOnlyRegionTag : ITag
    {
    }

    public interface ITagger
    {
    }

    public interface ITagger<T> : ITagger where T : ITag
    {
        /// <summary>The tags over the given ranges, with their ranges in the ranges' snapshot.</summary>
        IEnumerable<TagSnapshotRange<T>> GetTags(NormalizedTextSnapshotRangeCollection snapshotRanges, object parameter);
    }

    /// <summary>A tag with the range it covers.</summary>
    public class TagSnapshotRange<T> where T : ITag
    {
        public TagSnapshotRange(TextSnapshotRange snapshotRange, T tag)
        {
            SnapshotRange = snapshotRange;
            Tag = tag;
        }

        public TextSnapshotRange SnapshotRange { get; }

        public T Tag { get; }
    }

    /// <summary>Reports the tags of a range as changed; nothing here listens.</summary>
    public class TagsChangedEventArgs : EventArgs
    {
        public TagsChangedEventArgs(TextSnapshotRange snapshotRange)
        {
        }
    }

    /// <summary>A language service that gives each code document its tagger.</summary>
    public interface ICodeDocumentTaggerProvider
    {
        /// <summary>The key the tagger is kept under in the document's properties.</summary>
        object TaggerKey { get; }

        ITagger GetTagger(ICodeDocument document);
    }
}

namespace ActiproSoftware.Text.Tagging.Implementation
{
    /// <summary>A tagger over a list of tagged ranges that the owner adds and clears.</summary>
    public class CollectionTagger<T> : ITagger<T> where T : ITag
    {
        private readonly List<TagSnapshotRange<T>> _tags = new List<TagSnapshotRange<T>>();

        public CollectionTagger(string key, IEnumerable<Ordering> orderings, ICodeDocument document,
            bool isForLanguage)
        {
            Document = document ?? throw new ArgumentNullException(nameof(document));
        }

        public ICodeDocument Document { get; }

        public void Add(TextSnapshotRange snapshotRange, T tag)
        {
            _tags.Add(new TagSnapshotRange<T>(snapshotRange, tag));
        }

        public void Clear()
        {
            _tags.Clear();
        }

        public IEnumerable<TagSnapshotRange<T>> GetTags(NormalizedTextSnapshotRangeCollection snapshotRanges,
            object parameter)
        {
            if (snapshotRanges == null || snapshotRanges.Count == 0)
                yield break;
            var snapshot = snapshotRanges[0].Snapshot;
            foreach (var tag in _tags.ToList())
            {
                var range = tag.SnapshotRange.TranslateTo(snapshot, TextRangeTrackingModes.Default);
                if (snapshotRanges.Any(r => r.IntersectsWith(range)))
                    yield return new TagSnapshotRange<T>(range, tag.Tag);
            }
        }

        /// <summary>Nothing here listens for changed tags: the editor asks for them at each edit.</summary>
        protected virtual void OnTagsChanged(TagsChangedEventArgs e)
        {
        }
    }

    public class ReadOnlyRegionTag : IReadOnlyRegionTag, IClassificationTag
    {
    }

    /// <summary>Creates one tagger of the given type per document, kept in the document's properties
    /// under typeof(T). The tagger type needs a constructor taking the document.</summary>
    public class CodeDocumentTaggerProvider<T> : ICodeDocumentTaggerProvider where T : ITagger
    {
        private readonly Type _taggerType;

        public CodeDocumentTaggerProvider(Type taggerType)
        {
            if (taggerType == null)
                throw new ArgumentNullException(nameof(taggerType));
            if (!typeof(T).IsAssignableFrom(taggerType))
                throw new ArgumentException($"{taggerType} is not a {typeof(T)}.", nameof(taggerType));
            _taggerType = taggerType;
        }

        public object TaggerKey => typeof(T);

        public ITagger GetTagger(ICodeDocument document) =>
            document.Properties.GetOrCreateSingleton(typeof(T), () => (T)Activator.CreateInstance(_taggerType, document));
    }
}
