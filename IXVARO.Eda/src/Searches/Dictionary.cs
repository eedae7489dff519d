/*
 * Builds a word list from one or more dtSearch indexes around a search term. GetSortedResults asks
 * each index for words near the term, merges them into a case-insensitive sorted map that sums hit
 * and document counts for words found in several indexes, and then cuts the sorted list to a
 * window of about ResultCount entries centred on the term. Setting ResultCount or SearchTerm
 * raises change notifications.
 */
namespace IXVARO.Eda.Searches
{
    using System;
    using IXVARO.EdaCommon.Util;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Linq;
    using dtSearch.Engine;
    using IXVARO.EdaCommon;
    using IXVARO.EdaCommon.Util;
    using IXVARO.EdaData.Search;

    public class DictionaryResult
    {
        public string Word { get; set; }
        public int HitCount { get; set; }
        public int DocCount { get; set; }

        public DictionaryResult(string word, int hitCount, int docCount)
        {
            Word = word;
            HitCount = hitCount;
            DocCount = docCount;
        }
    }

    /// <summary>
    /// The SearchTerm setter has no getter; it and ResultCount raise PropertyChanged only when the
    /// value changes.
    /// </summary>
    public class Dictionary : NotifyPropertyBase
    {
        private List<Index> _indexes;
        private string _searchTerm;
        /// <summary>
        /// Each index is asked for words within ResultCount / 2 of the term (50 by default).
        /// </summary>
        private int _resultCount = 100;

        public Dictionary(List<Index> indexes)
        {
            _indexes = indexes;
        }

        public string SearchTerm
        {
            set
            {
                if (value == _searchTerm) return;
                _searchTerm = value;
                RaisePropertyChanged("SearchTerm");
            }
        }

        public int ResultCount
        {
            get
            {
                return _resultCount;
            }
            set
            {
                if (value == _resultCount) return;
                _resultCount = value;
                RaisePropertyChanged("ResultCount");
            }
        }

        public List<DictionaryResult> GetSortedResults()
        {
            var sw = new Stopwatch();
            var totalTime = new Stopwatch();
            totalTime.Start();

            // Returns null, not an empty list, when there are no indexes or no words were found.
            if (_indexes.Count == 0) return null;

            // Current-culture, case-insensitive keys make "Apple" and "apple" one entry, and the
            // sorted order is what the window below relies on.
            var master = new SortedDictionary<string, DictionaryResult>(StringComparer.CurrentCultureIgnoreCase);

            sw.Start();
            foreach (var index in _indexes)
            {
                List<DictionaryResult> searchResults = GetDictionaryResults(index.Path);
                UpdateSortedDictionary(master, searchResults);
            }

            if (master.Count == 0) return null;

            sw.Restart();
            var dictionaryResults = master.Values.ToList();
            sw.Restart();
            if (dictionaryResults.Count > ResultCount && _searchTerm != null)
            {
                // The exact match is case-sensitive. Failing that, the position just before the
                // first word sorting after the term is used; if no word sorts after it, the index
                // stays -1 and the first branch keeps the first ResultCount words.
                var exactMatchIndex = dictionaryResults.FindIndex(x => x.Word == _searchTerm);
                if (exactMatchIndex == -1)
                {
                    foreach (var term in dictionaryResults)
                    {
                        if (string.Compare(term.Word, _searchTerm, true) > 0)
                        {
                            exactMatchIndex = dictionaryResults.IndexOf(term) - 1;
                            break;
                        }
                    }
                }
                // Example with ResultCount 100 (half 50) and 300 words: a match at 30 keeps words
                // 0–99, a match at 260 drops the first 200, and a match at 120 keeps words 70–170,
                // which is 101 entries.
                int numResultsInHalfPage = ResultCount / 2;
                if (exactMatchIndex < numResultsInHalfPage)
                {
                    //Search term is at the beginning of the result set.
                    dictionaryResults.RemoveRange(ResultCount, dictionaryResults.Count - ResultCount);
                }
                else if (exactMatchIndex + numResultsInHalfPage >= dictionaryResults.Count)
                {
                    //Search term is at the end of the result set.
                    int numItemsRemoved = dictionaryResults.Count - ResultCount;
                    dictionaryResults.RemoveRange(0, numItemsRemoved);
                }
                else
                {
                    //Search term is in the middle of the result set.
                    int upperBound = exactMatchIndex + numResultsInHalfPage + 1;
                    int lowerBound = exactMatchIndex - numResultsInHalfPage;

                    dictionaryResults.RemoveRange(upperBound, dictionaryResults.Count - upperBound);
                    dictionaryResults.RemoveRange(0, lowerBound);
                }
            }
            return dictionaryResults;
        }

        private void UpdateSortedDictionary(SortedDictionary<string, DictionaryResult> master, List<DictionaryResult> searchResults)
        {
            var newEntries = 0;
            var updatedEntries = 0;
            // The first index's words are added directly, so of two words differing only by case
            // in that list, the first is kept and the other is skipped. Later lists sum into the
            // existing entries, whose objects come from the first list they appeared in.
            if (master.Count == 0)
            {
              foreach (var result in searchResults)
              try
              {
                master.Add(result.Word, result);
                newEntries++;
              }
              catch (ArgumentException) // Case-insensitive duplicate key
              {
                // skip result
              }
            }
            else
            {
                foreach (var result in searchResults)
                {
                    DictionaryResult r;
                    if (master.TryGetValue(result.Word, out r))
                    {
                        r.DocCount += result.DocCount;
                        r.HitCount += result.HitCount;
                        updatedEntries++;
                    }
                    else
                    {
                        master.Add(result.Word, result);
                        newEntries++;
                    }
                }
            }
        }

        /// <summary>
        /// Opens one index and reads every word, with its hit and document counts, that dtSearch
        /// lists within ResultCount / 2 of the search term.
        /// </summary>
        List<DictionaryResult> GetDictionaryResults(string indexPath)
        {
            var sw = new Stopwatch();
            var results = new List<DictionaryResult>();

            var wordListBuilder = new WordListBuilder();

            sw.Start();
            wordListBuilder.OpenIndex(indexPath);
            sw.Restart();
            wordListBuilder.ListWords(_searchTerm, this.ResultCount / 2);
            sw.Restart();
            for (int index = 0; index < wordListBuilder.Count; index++)
            {
                results.Add(new DictionaryResult(wordListBuilder.GetNthWord(index), wordListBuilder.GetNthWordCount(index), wordListBuilder.GetNthWordDocCount(index)));
            }
            return results;
        }
    }
}
