// Stand-in for the dtSearch Engine .NET API, search side (native engine, not served by any
// registry). A plain stand-in: the engine is not present, so a SearchJob runs no search; it reports
// that through Errors and hands back an empty result set (and, if asked for, an empty results
// filter over the indexes it was given). A WordListBuilder opens no index and lists no words.
// SearchFilter is the engine's plain document-selection set and works as such: per index, the set
// of document ids selected.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;

namespace dtSearch.Engine
{
    /// <summary>Search options (bit values chosen here; the stand-in runs no search).</summary>
    [Flags]
    public enum SearchFlags
    {
        dtsSearchFuzzy = 0x1,
        dtsSearchPhonic = 0x2,
        dtsSearchStemming = 0x4,
        dtsSearchSynonyms = 0x8,
        dtsSearchUserSynonyms = 0x10,
        dtsSearchWordNetSynonyms = 0x20,
        dtsSearchWordNetRelated = 0x40,
        dtsSearchTypeAllWords = 0x80,
        dtsSearchTypeAnyWords = 0x100,
        dtsSearchRegularExpression = 0x200,
        dtsSearchFastSearchFilterOnly = 0x10000
    }

    public partial class JobErrorInfo : IDisposable
    {
        public void Dispose() { }
    }

    /// <summary>The engine version; zero, since the engine is not present.</summary>
    public partial class Server
    {
        public int MajorVersion => 0;
        public int MinorVersion => 0;
        public int Build => 0;
    }

    /// <summary>
    /// A selection of documents per index: AddIndex gives each index path its position, and
    /// SelectItems adds or removes document ids at that position.
    /// </summary>
    public class SearchFilter : IDisposable
    {
        private readonly List<string> _indexes = new List<string>();
        private readonly List<SortedSet<int>> _selected = new List<SortedSet<int>>();

        public int IndexCount => _indexes.Count;

        public int AddIndex(string indexPath)
        {
            int i = _indexes.FindIndex(x => string.Equals(x, indexPath, StringComparison.OrdinalIgnoreCase));
            if (i >= 0) return i;
            _indexes.Add(indexPath);
            _selected.Add(new SortedSet<int>());
            return _indexes.Count - 1;
        }

        public void SelectItems(int indexId, int[] docIds, bool select)
        {
            foreach (var id in docIds)
            {
                if (select) _selected[indexId].Add(id); else _selected[indexId].Remove(id);
            }
        }

        public void SelectItems(int indexId, int firstDocId, int lastDocId, bool select)
        {
            for (long id = firstDocId; id <= lastDocId; id++)
            {
                if (select) _selected[indexId].Add((int)id); else _selected[indexId].Remove((int)id);
            }
        }

        public int[] GetItems(int indexId) => _selected[indexId].ToArray();

        public void Dispose() { }
    }

    public class SearchResultsItem
    {
        public string DisplayName { get; internal set; }
        public int DocId { get; internal set; }
        public StringDictionary UserFields { get; } = new StringDictionary();
    }

    public class SearchResults : IDisposable
    {
        private readonly List<SearchResultsItem> _items = new List<SearchResultsItem>();

        public int Count => _items.Count;
        public int DocHitCount { get; private set; }
        public SearchResultsItem CurrentItem { get; private set; } = new SearchResultsItem();

        public bool GetNthDoc(int n)
        {
            if (n < 0 || n >= _items.Count) return false;
            CurrentItem = _items[n];
            return true;
        }

        public void Dispose() { }
    }

    public class SearchJob : IDisposable
    {
        private SearchFilter _filter;

        public string Request { get; set; }
        public SearchFlags SearchFlags { get; set; }
        public int Fuzziness { get; set; }
        public StringCollection IndexesToSearch { get; set; } = new StringCollection();
        public bool WantResultsAsFilter { get; set; }
        public int MaxFilesToRetrieve { get; set; }
        public SearchResults Results { get; private set; }
        public SearchFilter ResultsAsFilter { get; private set; }
        public JobErrorInfo Errors { get; } = new JobErrorInfo();
        public int FileCount => Results?.Count ?? 0;

        public void SetFilter(SearchFilter filter) { _filter = filter; }

        /// <summary>Runs no search: the engine is not present. Returns false with the error.</summary>
        public bool Execute()
        {
            Results = new SearchResults();
            if (WantResultsAsFilter)
            {
                ResultsAsFilter = new SearchFilter();
                foreach (var index in IndexesToSearch) ResultsAsFilter.AddIndex(index);
            }
            Errors.Add(ErrorCodes.EngineNotPresent, "the dtSearch engine is not present", Request);
            return false;
        }

        public void Dispose() { }
    }

    /// <summary>Lists the words or field values of an index; with no engine, it opens none.</summary>
    public class WordListBuilder : IDisposable
    {
        private readonly List<Tuple<string, int, int>> _words = new List<Tuple<string, int, int>>();

        public int Count => _words.Count;

        public bool OpenIndex(string indexPath) => false;
        public void SetFilter(SearchFilter filter) { }
        public int ListWords(string cursorWord, int range) => Count;
        public int ListMatchingWords(string expression, int maxWords, SearchFlags flags, int fuzziness) => Count;
        public int ListFields() => Count;
        public int ListFieldValues(string field, string cursorWord, int range) => Count;

        public string GetNthWord(int n) => _words[n].Item1;
        public int GetNthWordCount(int n) => _words[n].Item2;
        public int GetNthWordDocCount(int n) => _words[n].Item3;

        public void Dispose() { }
    }
}
