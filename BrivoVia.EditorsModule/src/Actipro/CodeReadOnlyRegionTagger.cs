/*
 * Keeps read-only region tags for an Actipro code document and also reports the same ranges as
 * classification tags, so the editor can shade those regions. The static constructor registers a
 * translucent gray ambient style for the read-only classification once, before any instance
 * exists. The classification view reads the same tag collection as the read-only view and yields
 * nothing while highlighting is off. Setting HighlightReadOnlyRegions to a new value raises a
 * tags-changed event over the whole current snapshot, which makes views ask for tags again.
 */
using ActiproSoftware.Text;
using ActiproSoftware.Text.Searching;
using ActiproSoftware.Text.Tagging;
using ActiproSoftware.Text.Tagging.Implementation;
using ActiproSoftware.Text.Utility;
using ActiproSoftware.Windows.Controls.SyntaxEditor.Highlighting;
using ActiproSoftware.Windows.Controls.SyntaxEditor.Highlighting.Implementation;
using System.Collections.Generic;
using System.Windows.Media;

namespace BrivoVia.EditorsModule.Actipro
{
    public class CodeReadOnlyRegionTagger : CollectionTagger<IReadOnlyRegionTag>, ITagger<IClassificationTag>
    {
        /// <summary>
        /// Starts true, so regions are shaded until a caller turns highlighting off.
        /// </summary>
        private bool _highlightReadOnlyRegions = true;

        /// <summary>
        /// Runs once per type, so the style is registered no matter how many documents create a
        /// tagger.
        /// </summary>
        static CodeReadOnlyRegionTagger()
        {
            //Create the ambient read-only region highlighting style
            IHighlightingStyle style =
                new HighlightingStyle(
                    null,
                    Color.FromArgb(64, 176, 176, 176));

            AmbientHighlightingStyleRegistry.Instance.Register(
                ClassificationTypes.ReadOnlyRegion,
                style);
        }

        public CodeReadOnlyRegionTagger(ICodeDocument document)
            : base("Custom", new Ordering[] { new Ordering("Token", OrderPlacement.After) }, document, true) { }

        IEnumerable<TagSnapshotRange<IClassificationTag>> ITagger<IClassificationTag>.GetTags(NormalizedTextSnapshotRangeCollection snapshotRanges, object parameter)
        {
            // While highlighting is off, the read-only tags still exist but no shading is
            // produced.
            if (!_highlightReadOnlyRegions)
                yield break;

            foreach (var tag in GetTags(snapshotRanges, parameter))
            {
                // Every tag in the collection must also implement IClassificationTag, or this cast
                // throws.
                yield return new TagSnapshotRange<IClassificationTag>(tag.SnapshotRange, (IClassificationTag)tag.Tag);
            }
        }

        /// <summary>
        /// Gets or sets whether to highlight read only regions on a code document.
        /// </summary>
        public bool HighlightReadOnlyRegions
        {
            get => _highlightReadOnlyRegions;
            set
            {
                // Skips the document-wide refresh when the value is unchanged.
                if (_highlightReadOnlyRegions != value)
                {
                    _highlightReadOnlyRegions = value;

                    ITextSnapshot snapshot = Document.CurrentSnapshot;
                    // The event covers the whole snapshot because the setting affects every region
                    // at once.
                    OnTagsChanged(new TagsChangedEventArgs(new TextSnapshotRange(snapshot, snapshot.TextRange)));
                }
            }
        }
    }
}
