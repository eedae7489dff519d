/*
 * Turns a finished dtSearch job into one page of results: the total hit count, the page count, and
 * the inventory IDs on the requested page, read from each result's InventoryId field.
 */
namespace IXVARO.Eda.Searches
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    public class AdHocSearchResult
    {
        public int ResultCount { get; private set; }
        public int[] InventoryItemIDs { get; private set; }
        public int PageNumber { get; private set; }
        public int PageSize { get; private set; }
        public int PageCount { get; private set; } // How many pages for the given search result

        public AdHocSearchResult(dtSearch.Engine.SearchJob searchJob, int pageNumber, int pageSize)
        {
            PageNumber = pageNumber;
            PageSize = pageSize;
            ResultCount = searchJob.FileCount;
            // Rounds up: 25 results at size 10 give 25 / 10 = 2, and the remainder 5 makes it 3.
            PageCount = ResultCount / PageSize;
            if (ResultCount % PageSize > 0) PageCount++;

            List<int> tempIds = new List<int>();
            // Pages are 1-based, so page 3 of size 10 reads results 20 to 29; slots GetNthDoc
            // can't fill are skipped, so the last page may be shorter.
            for (int i = (PageNumber - 1) * PageSize; i < PageNumber * PageSize; i++)
            {
                if (searchJob.Results.GetNthDoc(i))
                {
                    tempIds.Add(Convert.ToInt32(searchJob.Results.CurrentItem.UserFields["InventoryId"]));
                }
            }

            InventoryItemIDs = tempIds.ToArray();
        }
    }
}
