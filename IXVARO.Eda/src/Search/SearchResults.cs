/*
 * Holds the outcome of a search: per-index lists of dtSearch document IDs, their total count and,
 * if asked, facets. The constructor copies each index's IDs out of the SearchFilter, so position i
 * in the list is the index number later passed to the inventory model. Inventory IDs are mapped
 * lazily on first request and cached under a lock. Facets merge each field's value counts across
 * all indexes, limited to matching documents by the filter.
 */
using System.Collections.Generic;
using System.Linq;
using dtSearch.Engine;
using IXVARO.Eda.Models;


namespace IXVARO.Eda.Search
{
    /// <summary>
    /// A result from an <see cref="Search"/> operation.
    /// </summary>
    public class SearchResults
    {
        #region Properties
        public int Count { get; private set; }
        public List<Facet> Facets { get; private set; }
        #endregion

        #region Fields
        private IEdaCase _edaCase;
        private readonly object ResultsLock = new object();
        #endregion

        #region Constructor
        public SearchResults(IEdaCase edaCase, SearchFilter searchFilter, bool calculateFacets)
        {
            _edaCase = edaCase;

            _dtSearchIDsByIndex = new List<int[]>();
            // Count sums over all indexes: 3 hits in index 0 and 2 in index 1 give 5.
            for (int i = 0; i < searchFilter.IndexCount; i++)
            {
                var items = searchFilter.GetItems(i);
                _dtSearchIDsByIndex.Add(items);
                Count += items.Length;
            }

            //CHANGES TO THIS CODE HAVE CAUSED A LOT OF PERFORMANCE ISSUES. IF YOU CHANGE IT, TEST WITH LARGE DATA SET.
            if (calculateFacets) { SetFacets(searchFilter); }
        }

        #endregion

        #region Methods
        /// <summary>
        /// Gets a list of dtSearch ids that matched search criteria for each index.
        /// </summary>
        private List<int[]> _dtSearchIDsByIndex { get; set; }

        private System.Collections.Generic.ICollection<int> indexedInventoryIds;

        /// <summary>
        /// Gets a list of <see cref="EdaData.InventoryItem.InventoryID"/> values
        /// that matched search criteria across all indices.   
        /// </summary>
        private System.Collections.Generic.ICollection<int> GetIndexedInventoryIds()
        {
            lock (ResultsLock)
            {
                // The mapping runs once and later calls return the cached collection. The lock
                // keeps two threads from building it at the same time.
                if (indexedInventoryIds == null)
                {
                    var set = new List<int>();

                    for (int i = 0; i < _dtSearchIDsByIndex.Count; i++)
                    {
                        var ids = _dtSearchIDsByIndex[i];
                        // The index position i follows the order of GetItems in the constructor,
                        // since the inventory model resolves IDs per index number.
                        var invIds = _edaCase.InventoryItemModel.GetInventoryIdsForIndexIds(i, ids);
                        set.AddRange(invIds);
                    }

                    indexedInventoryIds = set;
                }
            }
            return indexedInventoryIds;
        }

        /// <summary>
        /// Gets an enumeration of inventory item ids for all the search results. 
        /// </summary>
        /// <remarks>
        /// Only inventory items that have been indexed are included.
        /// </remarks>
        /// <returns></returns>
        public IEnumerable<int> GetInventoryItemIDs()
        {
            // Returns the cached collection itself, not a copy.
            return GetIndexedInventoryIds();
        }

        private void SetFacets(SearchFilter searchFilter)
        {
            Facets = new List<Facet>();

            foreach (var index in _edaCase.IndexModel.GetAllIndexes())
            {
                using (var wordList = new WordListBuilder())
                {
                    wordList.OpenIndex(index.Path);
                    // The filter limits value counts to documents in this result set.
                    wordList.SetFilter(searchFilter);

                    foreach (var field in Search.GetAvailableFields(_edaCase))
                    {
                        // Looked up by field, so each index after the first adds to the same Facet
                        // instead of creating a second one.
                        Facet facet = Facets.FirstOrDefault(x => x.Field == field);

                        if (facet == null) { facet = new Facet(field); }

                        wordList.ListFieldValues(field, "", _edaCase.Properties.MaxValuesToReturnForField);
                        for (int i = 0; i < wordList.Count; i++)
                        {
                            string word = wordList.GetNthWord(i);
                            Facet.Item item = null;

                            if (_edaCase.Properties.CreateCaseSensitive)
                            {
                                item = facet.Items.FirstOrDefault(x => x.Field == field && x.Word == word);
                            }
                            else
                            {
                                // Case-insensitive cases store words lowercased. "PDF" with 2
                                // documents in one index and "pdf" with 3 in another become one
                                // item "pdf" with 5.
                                word = word.ToLower();
                                item = facet.Items.FirstOrDefault(x => x.Field == field && x.Word.ToLower() == word);
                            }

                            if (item == null)
                            {
                                facet.Items.Add(new Facet.Item(field, word, wordList.GetNthWordDocCount(i)));
                            }
                            else
                            {
                                item.DocumentCount += wordList.GetNthWordDocCount(i);
                            }
                        }

                        // Empty facets are dropped, and a facet already in the list is not added
                        // twice.
                        if (facet.Items.Count > 0 && !Facets.Contains(facet)) { Facets.Add(facet); }
                    }
                }
            }
        }
        #endregion

    }
}
