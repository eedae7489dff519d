/*
 * Runs a paged dtSearch query over the case's searchable inventory items, optionally narrowed to a
 * given set of inventory IDs, and wraps the job in an AdHocSearchResult. Errors are handled as in
 * Search.Execute: no errors or a lone code 122 count as success. Anything else throws
 * InvalidSearchRequestException with all the messages.
 */
using System.Collections.Generic;
using System.Linq;
using IXVARO.Eda.Models;
using dtSearch.Engine;
using System.Text;
using IXVARO.Eda.Search;

namespace IXVARO.Eda.Searches
{
    public class AdHocSearch : SearchBase
    {
        private IEdaCase _edaCase;

        public AdHocSearch(IEdaCase edaCase) : base(edaCase)
        {
            this._edaCase = edaCase;
        }

        public AdHocSearchResult Search(string searchTerm, IEnumerable<int> documentsToSearch = null, int pageNumber = 1, int pageSize = 100)
        {
            AdHocSearchResult adHocSearchResult = null;

            // MaxFilesToRetrieve is pageNumber * pageSize, so page 3 of size 100 fetches the top
            // 300 hits, enough to cover pages 1 through 3.
            using (var searchJob = new SearchJob
            {
                Request = searchTerm,
                IndexesToSearch = IndexesToSearch,
                MaxFilesToRetrieve = pageNumber * pageSize                
            })
            {
                try
                {

                    var itemsToSearch = _edaCase.InventoryItemModel.GetItemsIncludedSearch();
                    // A null list searches every included item, while an empty list leaves no
                    // items to put in the filter. The HashSet keeps each membership check constant
                    // time.
                    if (documentsToSearch != null)
                    {
                        var documentsToSearchHash = new HashSet<int>(documentsToSearch);
                        itemsToSearch = itemsToSearch.Where(x => documentsToSearchHash.Contains(x.InventoryID)).ToArray();
                    }

                    using (var searchFilter = GetSearchFilter(_edaCase.IndexModel.GetAllIndexes(), itemsToSearch))
                    {
                        searchJob.SetFilter(searchFilter);
                        searchJob.Execute();

                        //According to dtSearch documentation error code 122 isn't actually an error; it is 
                        //just a warning instead. It was with this error code that we decided to proceed with configuring
                        //the search results into an object. Any other error code leads to an exception called here.
                        if (searchJob.Errors.Count == 0 ||
                           (searchJob.Errors.Count == 1 && searchJob.Errors.Code(0) == 122))
                        {
                            // The result is built from the live job, before the finally block runs
                            // DisposeSearchJobChildren.
                            adHocSearchResult = new AdHocSearchResult(searchJob, pageNumber, pageSize);
                        }
                        else
                        {
                            var errorMessageBuilder = new StringBuilder();

                            for (int x = 0; x < searchJob.Errors.Count; x++)
                            {
                                if (errorMessageBuilder.Length > 0) { errorMessageBuilder.Append(System.Environment.NewLine); }
                                errorMessageBuilder.Append(searchJob.Errors.Message(x));
                            }

                            throw new InvalidSearchRequestException(errorMessageBuilder.ToString());
                        }
                    }
                }
                finally
                {
                    DisposeSearchJobChildren(searchJob);
                }
            }


            // Reached only on success, since every other path throws.
            return adHocSearchResult;
        }
    }
}
