/*
 * Runs a dtSearch query restricted to chosen inventory items and publishes the matches as a
 * SearchResults object, with facets if asked. Execute first clears the previous results. It then
 * builds flags and fuzziness from the case's SearchOptions, narrows the job with a filter from the
 * base class and turns the result filter into SearchResults. Any error other than a lone warning
 * code 122 becomes an InvalidSearchRequestException. The static helpers open each index with a
 * WordListBuilder to list field names or a field's values, and collect every dtSearch ID in a
 * single index.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using dtSearch.Engine;
using VELMELIA.GenUtils.Extensions;
using IXVARO.Eda.Models;
using IXVARO.Eda.Searches;
using IXVARO.Eda.Util;
using IXVARO.EdaData;
using IXVARO.EdaData.Indexing;

namespace IXVARO.Eda.Search
{
    /// <summary>
    /// Performs a document search using <see cref="dtSearch"/>
    /// and stores the current set of search results.
    /// </summary>
    public class Search : SearchBase
    {
        #region Fields
        private readonly IEdaCase _edaCase;
        private SearchResults _searchResults;
        #endregion

        #region Properties
        public SearchResults SearchResults
        {
            get
            {
                return _searchResults;
            }
            set
            {
                // Compares by reference: setting the same object again raises no change
                // notification, while a new object or null does.
                if (value == _searchResults) return;
                _searchResults = value;
                RaisePropertyChanged();
            }
        }

        public bool CalculateFacets { get; set; }

        private IEnumerable<IndexItem> ItemsToSearch { get; set; }

        public string SearchTerm { get; private set; }
        #endregion

        #region Constructor   
        public Search(IEdaCase edaCase) : base(edaCase)
        {
            _edaCase = edaCase;
            DtSearchUtil.ConfigureOptions(_edaCase);

            CalculateFacets = true;
        }
        #endregion

        #region Methods
        public void Execute(string searchTerm, IEnumerable<IndexItem> itemsToSearch)
        {
            SearchTerm = searchTerm;
            // Copies the items into a list before anything else, so later use doesn't re-run the
            // caller's query.
            ItemsToSearch = itemsToSearch.ToList();

            // Clearing first raises a change notification and leaves SearchResults null if the job
            // below throws.
            SearchResults = null;

            SearchFlags searchFlags = _edaCase.SearchOptions.GetSearchFlags();
            // Together with WantResultsAsFilter, this makes the job produce a SearchFilter of
            // matching document IDs per index rather than a result list. That filter is all
            // SearchResults needs.
            searchFlags |= SearchFlags.dtsSearchFastSearchFilterOnly;

            using (SearchJob searchJob = new SearchJob
            {
                Request = SearchTerm,
                SearchFlags = searchFlags,
                Fuzziness = _edaCase.SearchOptions.GetFuzziness(),
                IndexesToSearch = IndexesToSearch,
                WantResultsAsFilter = true
            })
            {
                try
                {
                    using (var searchFilter = GetSearchFilter(_edaCase.IndexModel.GetAllIndexes(), ItemsToSearch))
                    {
                        // A null filter leaves the job unrestricted across IndexesToSearch.
                        if (searchFilter != null) { searchJob.SetFilter(searchFilter); }
                        searchJob.Execute();

                        //According to dtSearch documentation error code 122 isn't actually an error; it is 
                        //just a warning instead. It was with this error code that we decided to proceed with configuring
                        //the search results into an object. Any other error code leads to an exception called here.
                        if (searchJob.Errors.Count == 0 ||
                           (searchJob.Errors.Count == 1 && searchJob.Errors.Code(0) == 122))
                        {
                            SearchResults = new SearchResults(_edaCase, searchJob.ResultsAsFilter, CalculateFacets);
                            return;
                        }

                        // Every error message is joined, one per line, into the exception text.
                        var errorMessageBuilder = new System.Text.StringBuilder();

                        for (int x = 0; x < searchJob.Errors.Count; x++)
                        {
                            if (errorMessageBuilder.Length > 0) { errorMessageBuilder.Append(System.Environment.NewLine); }
                            errorMessageBuilder.Append(searchJob.Errors.Message(x));
                        }

                        throw new InvalidSearchRequestException(errorMessageBuilder.ToString());

                    }
                }
                finally
                {
                    // Runs on every exit path (success, early return or throw), so the base-class
                    // cleanup of the job always happens.
                    DisposeSearchJobChildren(searchJob);
                }
            }
        }
        #endregion

        #region Static Methods
        /// <summary>
        /// Gets a list of all fields contained in the specified EdaCase.
        /// </summary>
        /// <param name="edaCase"></param>
        /// <returns></returns>
        public static List<string> GetAvailableFields(IEdaCase edaCase)
        {
            // Fields from every index are pooled, then duplicates are removed and the list is
            // sorted, so a field present in two indexes appears once.
            var fields = new List<string>();

            foreach (var index in edaCase.IndexModel.GetAllIndexes())
            {
                using (var wordList = new WordListBuilder())
                {
                    wordList.OpenIndex(index.Path);
                    wordList.ListFields();
                    for (int i = 0; i < wordList.Count; i++)
                    {
                        fields.Add(wordList.GetNthWord(i));
                    }
                }
            }

            fields = fields.Distinct().ToList();
            fields.Sort();
            return fields;
        }
        /// <summary>
        /// Get a list of all possible values for a field.
        /// </summary>
        /// <param name="edaCase">EdaCase the field is contained in.</param>
        /// <param name="field">The name of the field.</param>
        /// <returns></returns>
        public static List<string> GetAvailableValues(IEdaCase edaCase, string field)
        {
            var values = new List<string>();

            foreach (var index in edaCase.IndexModel.GetAllIndexes())
            {
                using (var wordList = new WordListBuilder())
                {
                    wordList.OpenIndex(index.Path);
                    // Passing int.MaxValue means no value of the field is cut off.
                    wordList.ListFieldValues(field, "", int.MaxValue);
                    for (int i = 0; i < wordList.Count; i++)
                    {
                        string newWord = wordList.GetNthWord(i);
                        // In a case-insensitive case, values are lowercased before deduplication,
                        // so "PDF" and "pdf" from different indexes collapse into one entry.
                        values.Add(edaCase.Properties.CreateCaseSensitive ? newWord : newWord.ToLower());
                    }
                }
            }

            values = values.Distinct().ToList();

            if (field != null)
            {
                // For the file type field, descriptions of ignored container file types are
                // removed. They are lowercased the same way so they match the stored values.
                if (field.ToLower() == IndexItemFields.FileType.ToString().ToLower())
                {
                    foreach (var ignoredContainerFileType in edaCase.FiltersModel.Filters.IgnoredContainerFileTypes)
                    {
                        var filetype = IXVARO.Eda.Util.Dps.GetFileTypeDescription(ignoredContainerFileType);
                        if (!edaCase.Properties.CreateCaseSensitive) { filetype = filetype.ToLower(); }
                        values.Remove(filetype);
                    }
                }
            }

            values.Sort();
            return values;
        }

        public static int[] GetAllDtSearchIDs(string indexPath)
        {
            using (var searchJob = new SearchJob
            {
                Request = "xlastword",
                SearchFlags = SearchFlags.dtsSearchFastSearchFilterOnly,
                WantResultsAsFilter = true
            })
            {
                try
                {
                    // The job searches only this one index, so the filter's first slot, index 0,
                    // holds all of its IDs.
                    searchJob.IndexesToSearch.Add(indexPath);
                    searchJob.Execute();
                    return searchJob.ResultsAsFilter.GetItems(0);
                }
                finally
                {
                    DisposeSearchJobChildren(searchJob);
                }
            }
        }

        #endregion
    }
}
