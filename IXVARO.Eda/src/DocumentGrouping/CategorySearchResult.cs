/*
 * Holds one page of category search results. PageCount is derived from ResultCount and PageSize.
 */
using System.Collections.Generic;

namespace IXVARO.Eda.DocumentGrouping
{
    public class CategorySearchResult
    {
        public int PageCount
        {
            get
            {
                // Rounds up, so 25 results at size 10 give 2 plus 1 for the remainder, making 3; a
                // PageSize of zero throws.
                var result = ResultCount / PageSize;
                if (ResultCount % PageSize > 0)
                    result++;
                return result;
            }
        }

        public int ResultCount { get; set; }
        public IEnumerable<DocumentGroupDescriptor> Results { get; set; }

        public int PageNumber { get; set; }

        public int PageSize { get; set; }
    }
}
