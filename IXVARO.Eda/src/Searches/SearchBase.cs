namespace IXVARO.Eda.Searches
{
    using System;
    using IXVARO.EdaCommon.Util;
    using System.Collections.Generic;
    using System.Collections.Specialized;
    using System.Linq;
    using dtSearch.Engine;
    using IXVARO.Eda.Models;
    using IXVARO.EdaCommon;
    using IXVARO.EdaCommon.Util;
    using IXVARO.EdaData.Search;
    using IXVARO.Eda.Search;
    using IXVARO.Eda.Util;

    public abstract class SearchBase : NotifyPropertyBase
    {
        private IEdaCase _edaCase;
        private StringCollection _indexesToSearch;

        public SearchBase(IEdaCase edaCase)
        {
            _edaCase = edaCase;
        }

        protected StringCollection IndexesToSearch
        {
            get
            {
                // Built lazily on first use and then cached, so indexes added to the case later
                // are not seen by this instance.
                if (_indexesToSearch == null)
                {
                    _indexesToSearch = new StringCollection();
                    var indexPaths = _edaCase.IndexModel.GetAllIndexes().Select(x => x.Path).ToArray();
                    _indexesToSearch.AddRange(indexPaths);
                }
                return _indexesToSearch;
            }
        }

        /// <summary>
        /// Releases the child objects of a job; the job itself is disposed by its owner.
        /// </summary>
        public static void DisposeSearchJobChildren(SearchJob searchJob)
        {
            if (searchJob.ResultsAsFilter != null) searchJob.ResultsAsFilter.Dispose();
            if (searchJob.Results != null) searchJob.Results.Dispose();
            if (searchJob.Errors != null) searchJob.Errors.Dispose();
        }

        /// <summary>
        /// Creates a dtSearch SearchFilter object using the index and indexItem information passed in.
        /// </summary>
        /// <param name="indexes">A list of <see cref="Index" />es containing index metadata information including STORAGE_ID and PATH.</param>
        /// <param name="itemsToSearch">Items for which to create a search filter. Null indicates all indexes will be searched.</param>
        /// <returns>A populated <see cref="SearchFilter" /> instance, or null if itemsToSearch is null.</returns>
        public static SearchFilter GetSearchFilter(IEnumerable<Index> indexes, IEnumerable<IndexItem> itemsToSearch)
        {
            SearchFilter filter = null;

            if (itemsToSearch != null)
            {
                filter = new SearchFilter();

                foreach (var index in indexes)
                {
                    int indexPathId = filter.AddIndex(index.Path);

                    // Items are matched by comparing their storage ID with the storage ID of each
                    // index, then selected using the id that AddIndex returns for its path.
                    int[] indexIds = itemsToSearch.Where(x => x.IndexStorageID == index.StorageId).Select(x => x.IndexID).ToArray();

                    // An index with no matching items still gets an empty selection, which leaves
                    // it with no selected documents.
                    filter.SelectItems(indexPathId, indexIds, true);
                }
            }
            return filter;
        }
    }
}
