/*
 * Pairs a known total item count with a callback that fetches one page of results on demand.
 */
using System.Collections.Generic;

namespace IXVARO.Eda.Data
{
    public class LazyQuery<T> where T : class, new()
    {
        protected LazyQuery()
        {}

        public int ItemCount { get; set; }
    }

    public class LazySqlQuery<T> : LazyQuery<T> where T : class, new()
    {
        private readonly System.Func<int, int, ICollection<T>> QueryExecutor;
        
        public LazySqlQuery(System.Func<int, int, ICollection<T>> queryExecutor, int itemCount)
        {
            QueryExecutor = queryExecutor;
            ItemCount = itemCount;
        }

        public ICollection<T> GetResults(int pageNumber, int numberOfItemsPerPage)
        {
            // Page number and size pass straight to the callback, which decides how pages are
            // numbered.
            return QueryExecutor.Invoke(pageNumber, numberOfItemsPerPage);
        }
    }
}
