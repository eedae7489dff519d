using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using IXVARO.Eda.Models;
using IXVARO.Eda.Models.Tagging;
using IXVARO.Eda.Tagging;
using IXVARO.EdaData;
using IXVARO.EdaData.Search;
using IXVARO.EdaData.Tagging;

namespace IXVARO.Eda.SavedSearches
{
    public class SavedSearchDependancyHelper
    {
        /// <summary>
        /// Shared result buffer for both public methods: each call clears it, and keying by search
        /// ID stops duplicates and keeps cycles in the dependency graph from recursing forever.
        /// </summary>
        private Dictionary<int, SavedSearch> _searchesToReturn = new Dictionary<int, SavedSearch>();

        public ICollection<SavedSearch> AllSavedSearches { get; private set; }
        public Tag[] AllTags { get; private set; }
        private IEdaCase EdaCase { get; }
        public bool SuppressInvalidSearchFilterException { get; private set; }
        private IEdaTaggingModel TaggingModel { get; }

        /// <summary>
        /// Searches and tags are loaded once here, so searches or tags created or deleted
        /// afterwards are not seen by later calls on this instance.
        /// </summary>
        public SavedSearchDependancyHelper(IEdaCase edaCase, bool suppressInvalidSearchFilterException = false)
        {
            EdaCase = edaCase;
            AllSavedSearches = EdaCase.SavedSearches.GetAllSavedSearches();
            TaggingModel = new UntaggedTagModelDecorator(EdaCase.TaggingModel);
            // Tag lookups in the forward walk use this list, which comes through the decorator,
            // while the reverse walk reads tags straight from EdaCase.TaggingModel.
            AllTags = TaggingModel.GetAllTags().ToArray();
            SuppressInvalidSearchFilterException = suppressInvalidSearchFilterException;
        }

        /// <summary>
        /// Synchronized locks on the instance, so concurrent calls cannot clear or fill the shared
        /// dictionary while another call is still using it.
        /// </summary>
        [MethodImpl(MethodImplOptions.Synchronized)]
        public SavedSearch[] GetAllSavedSearchFilters(SavedSearch savedSearch)
        {
            _searchesToReturn.Clear();
            LoadAllSearchesThisSearchDependsOn(savedSearch);

            return _searchesToReturn.Values.ToArray();
        }

        /// <summary>
        /// Depth-first walk over what a search filters on, both other searches and searches
        /// carrying a filtered tag. A search is added before its own dependencies are walked, so a
        /// cycle ends on the ID check; with A depending on B and B on A, starting at A yields B
        /// then A, so the start search can appear in its own result.
        /// </summary>
        private void LoadAllSearchesThisSearchDependsOn(SavedSearch savedSearch)
        {
            if (savedSearch.IsOtherSearchFilterEnabled)
            {
                foreach (var savedSearchFilter in EdaCase.SavedSearchFilterModel.GetSearchFiltersForSavedSearch(savedSearch.ID).Where(x => x.FilterType == SavedSearchFilterType.OtherSearch))
                {
                    SavedSearch searchFilter =
                        AllSavedSearches.FirstOrDefault(x => x.ID == savedSearchFilter.FilterId);
                    // A filter pointing at an unknown search ID throws unless suppression was
                    // requested, in which case that filter is skipped.
                    if (searchFilter == null && !SuppressInvalidSearchFilterException)
                    {
                        throw new InvalidSearchFilterException("Could not find dependant search (the search was likely deleted): " + savedSearchFilter.FilterId);
                    }
                    if ((searchFilter != null) && !_searchesToReturn.Any(x => x.Key == searchFilter.ID))
                    {
                        _searchesToReturn.Add(searchFilter.ID, searchFilter);
                        LoadAllSearchesThisSearchDependsOn(searchFilter);
                    }
                }
            }

            // Tag filters count only when the search has them enabled, and every search tagged
            // with a filtered tag becomes a dependency.
            if (!savedSearch.IsTagsFilterEnabled)
                return;

            foreach (var savedSearchFilter in EdaCase.SavedSearchFilterModel.GetSearchFiltersForSavedSearch(savedSearch.ID).Where(x => x.FilterType == SavedSearchFilterType.Tag))
            {
                Tag tag = AllTags.FirstOrDefault(x => x.ID == savedSearchFilter.FilterId);
                if (tag != null)
                {
                    foreach (var taggedSavedSearch in EdaCase.SavedSearches.GetTaggedSearches(tag))
                    {
                        if (taggedSavedSearch == null && !SuppressInvalidSearchFilterException)
                        {
                            throw new InvalidSearchFilterException("Could not find dependent search (this search was likely deleted): " + savedSearchFilter.FilterId);
                        }
                        // Same ID check as above: a search reached through both a search filter
                        // and a tag is recorded and walked once.
                        if ((taggedSavedSearch != null) && !_searchesToReturn.Any(x => x.Key == taggedSavedSearch.ID))
                        {
                            _searchesToReturn.Add(taggedSavedSearch.ID, taggedSavedSearch);
                            LoadAllSearchesThisSearchDependsOn(taggedSavedSearch);
                        }
                    }
                }
                else if (!SuppressInvalidSearchFilterException)
                {
                    throw new InvalidSearchFilterException("Could not find tag for search filter, (the tag was likely deleted)");
                }
            }
        }


        /// <summary>
        /// Reverse of GetAllSavedSearchFilters: collects the searches that filter on the given one,
        /// directly or through other dependants.
        /// </summary>
        [MethodImpl(MethodImplOptions.Synchronized)]
        public SavedSearch[] GetDependantSavedSearches(SavedSearch savedSearch)
        {
            _searchesToReturn.Clear();
            LoadDependantSavedSearches(savedSearch);

            return _searchesToReturn.Values.ToArray();
        }


        /// <summary>
        /// Each level rescans every saved search and fetches its filters, so the cost grows with
        /// the number of searches times the depth of the chain.
        /// </summary>
        private void LoadDependantSavedSearches(SavedSearch savedSearch)
        {
            foreach (var ss in AllSavedSearches)
            {
                // Only the current search is skipped here, not the starting one, so a cycle can
                // bring the start search into the result.
                if (ss.ID == savedSearch.ID || _searchesToReturn.Any(x => x.Key == ss.ID))
                    continue;

                var searchFilters = EdaCase.SavedSearchFilterModel.GetSearchFiltersForSavedSearch(ss.ID);
                if (ss.IsOtherSearchFilterEnabled)
                {
                    if (searchFilters.Any(x => x.FilterType == SavedSearchFilterType.OtherSearch && x.FilterId == savedSearch.ID))
                    {
                        _searchesToReturn.Add(ss.ID, ss);
                        LoadDependantSavedSearches(ss);
                    }
                }
            }

            // A search that filters on any tag applied to this search also depends on it, if its
            // tag filter is enabled.
            foreach (var tag in EdaCase.TaggingModel.GetTags(savedSearch))
            {
                foreach (var ss in AllSavedSearches)
                {
                    if (ss.ID == savedSearch.ID || _searchesToReturn.Any(x => x.Key == ss.ID))
                        continue;

                    var searchFilters = EdaCase.SavedSearchFilterModel.GetSearchFiltersForSavedSearch(ss.ID);
                    if (ss.IsTagsFilterEnabled)
                    {
                        if (searchFilters.Any(x => x.FilterType == SavedSearchFilterType.Tag && x.FilterId == tag.ID))
                        {
                            _searchesToReturn.Add(ss.ID, ss);
                            LoadDependantSavedSearches(ss);
                        }
                    }
                }
            }
        }
    }
}
