// Stand-in for Actipro's text searching (ActiproSoftware.Text.Searching): written from this
// project's callers; finds and replaces over a document's text for real.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using ActiproSoftware.Text.Implementation;

namespace ActiproSoftware.Text.Searching
{
    public enum SearchOperationType
    {
        FindNext,
        FindAll,
        ReplaceNext,
        ReplaceAll
    }

    /// <summary>What to look for and what to put in its place.</summary>
    public class SearchOptions
    {
        public string FindText { get; set; }

        /// <summary>With regular expressions on, $1 and the like name groups of the match.</summary>
        public string ReplaceText { get; set; }

        public bool MatchCase { get; set; }

        public bool MatchWholeWord { get; set; }

        public bool UseRegularExpressions { get; set; }
    }

    /// <summary>One match: where it was found, and where its replacement stands (deleted when nothing
    /// was replaced).</summary>
    public interface ISearchResult
    {
        TextSnapshotRange FindSnapshotRange { get; }

        TextSnapshotRange ReplaceSnapshotRange { get; }
    }

    /// <summary>
    /// The matches of one search. Its text is a summary line followed by one line per result, so
    /// result i stands on line i + 1.
    /// </summary>
    public interface ISearchResultSet
    {
        IList<ISearchResult> Results { get; }
    }

    internal sealed class SearchResult : ISearchResult
    {
        public TextSnapshotRange FindSnapshotRange { get; set; }

        public TextSnapshotRange ReplaceSnapshotRange { get; set; }
    }

    internal sealed class SearchResultSet : ISearchResultSet
    {
        public SearchResultSet(SearchOperationType operationType, SearchOptions options)
        {
            OperationType = operationType;
            Options = options;
        }

        public SearchOperationType OperationType { get; }

        public SearchOptions Options { get; }

        public IList<ISearchResult> Results { get; } = new List<ISearchResult>();

        public override string ToString()
        {
            bool replaced = OperationType == SearchOperationType.ReplaceNext
                || OperationType == SearchOperationType.ReplaceAll;
            var text = new StringBuilder();
            text.Append($"{(replaced ? "Replaced" : "Found")} \"{Options.FindText}\": {Results.Count} "
                + (Results.Count == 1 ? "match" : "matches") + "\r\n");
            foreach (var result in Results)
            {
                var range = result.ReplaceSnapshotRange.IsDeleted ? result.FindSnapshotRange : result.ReplaceSnapshotRange;
                string all = range.Snapshot.GetText();
                int lineStart = all.LastIndexOf('\n', Math.Max(range.StartOffset - 1, 0)) + 1;
                if (range.StartOffset == 0)
                    lineStart = 0;
                int lineEnd = all.IndexOfAny(new[] { '\r', '\n' }, range.StartOffset);
                if (lineEnd < 0)
                    lineEnd = all.Length;
                int line = all.Take(range.StartOffset).Count(c => c == '\n');
                text.Append($"({line + 1}, {range.StartOffset - lineStart + 1}): "
                    + all.Substring(lineStart, lineEnd - lineStart).Trim() + "\r\n");
            }
            return text.ToString();
        }
    }

    /// <summary>Runs searches over a snapshot and replacements over a document.</summary>
    public static class TextSearcher
    {
        /// <summary>Every match in the range (the whole text when null).</summary>
        public static ISearchResultSet FindAll(ITextSnapshot snapshot, SearchOptions options, TextRange? within = null)
        {
            var set = new SearchResultSet(SearchOperationType.FindAll, options);
            foreach (var match in Matches(snapshot, options, within))
                set.Results.Add(new SearchResult { FindSnapshotRange = new TextSnapshotRange(snapshot, match.Index, match.Index + match.Length) });
            return set;
        }

        /// <summary>The first match starting at or after the offset, else the first from the top.</summary>
        public static ISearchResultSet FindNext(ITextSnapshot snapshot, SearchOptions options, int fromOffset)
        {
            var set = new SearchResultSet(SearchOperationType.FindNext, options);
            var matches = Matches(snapshot, options, null).ToList();
            var match = matches.FirstOrDefault(m => m.Index >= fromOffset) ?? matches.FirstOrDefault();
            if (match != null)
                set.Results.Add(new SearchResult { FindSnapshotRange = new TextSnapshotRange(snapshot, match.Index, match.Index + match.Length) });
            return set;
        }

        /// <summary>
        /// Replaces the given ranges of the document's current snapshot, last first, skipping those
        /// the filter refuses; each result then holds its replacement's range in the final text.
        /// </summary>
        public static ISearchResultSet Replace(TextDocument document, SearchOptions options,
            IEnumerable<TextRange> ranges, SearchOperationType operationType, Func<TextRange, bool> canReplace = null)
        {
            var set = new SearchResultSet(operationType, options);
            var snapshot = document.CurrentSnapshot;
            var regex = CreateRegex(options);
            var done = new List<SearchResult>();
            foreach (var range in ranges.OrderByDescending(r => r.StartOffset))
            {
                if (canReplace != null && !canReplace(range))
                    continue;
                var find = new TextSnapshotRange(snapshot, range);
                string found = snapshot.GetSubstring(range);
                string replacement = options.UseRegularExpressions
                    ? regex.Match(found).Result(options.ReplaceText ?? string.Empty)
                    : options.ReplaceText ?? string.Empty;
                if (!document.ReplaceText(TextChangeTypes.Replace, find, replacement))
                    break;
                int start = find.TranslateTo(document.CurrentSnapshot, TextRangeTrackingModes.Default).StartOffset;
                done.Add(new SearchResult
                {
                    FindSnapshotRange = find,
                    ReplaceSnapshotRange = new TextSnapshotRange(document.CurrentSnapshot, start, start + replacement.Length)
                });
            }
            // Each replacement range is given in the final text, past the replacements made after it.
            done.Reverse();
            foreach (var result in done)
            {
                result.ReplaceSnapshotRange = result.ReplaceSnapshotRange.TranslateTo(document.CurrentSnapshot,
                    TextRangeTrackingModes.Default);
                set.Results.Add(result);
            }
            return set;
        }

        internal static IEnumerable<Match> Matches(ITextSnapshot snapshot, SearchOptions options, TextRange? within)
        {
            if (string.IsNullOrEmpty(options?.FindText))
                return Enumerable.Empty<Match>();
            var range = within ?? snapshot.TextRange;
            return CreateRegex(options).Matches(snapshot.GetText(), 0).Cast<Match>()
                .Where(m => m.Length > 0 && m.Index >= range.StartOffset && m.Index + m.Length <= range.EndOffset);
        }

        private static Regex CreateRegex(SearchOptions options)
        {
            string pattern = options.UseRegularExpressions ? options.FindText : Regex.Escape(options.FindText);
            if (options.MatchWholeWord)
                pattern = @"\b(?:" + pattern + @")\b";
            var regexOptions = RegexOptions.Multiline | (options.MatchCase ? RegexOptions.None : RegexOptions.IgnoreCase);
            return new Regex(pattern, regexOptions);
        }
    }
}
