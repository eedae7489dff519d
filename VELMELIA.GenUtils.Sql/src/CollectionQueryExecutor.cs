/*
 * Runs a query that yields rows and returns them as an IList<T>, calling IDatabase with or without
 * the executor's own Connection. Connection, Database, QueryData and QueryReturningData are
 * inherited from ReturningExecutorBase, so they must be set on the executor before Execute or
 * ExecuteAsync runs.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

namespace VELMELIA.GenUtils.Sql
{
    public sealed class CollectionQueryExecutor<T> : ReturningExecutorBase<CollectionQueryExecutor<T>, T>
    {
        #region Constructor
        internal CollectionQueryExecutor() { }
        #endregion

        #region Public Methods
        public IList<T> Execute()
        {
            // With no Connection, only the query goes to IDatabase.ExecuteCollection; otherwise
            // the stored connection is passed ahead of it.
            return Connection == null
                ? Database.ExecuteCollection<T>(QueryReturningData)
                : Database.ExecuteCollection<T>(Connection, QueryReturningData);
        }

        public async Task<IList<T>> ExecuteAsync()
        {
            //Use the original connection if one has been specified
            return Connection == null
                ? await Database.ExecuteCollectionAsync<T>(QueryReturningData).ConfigureAwait(false)
                : await Database.ExecuteCollectionAsync<T>(Connection, QueryReturningData).ConfigureAwait(false);
        }

		public CollectionQueryExecutor<T> WithEstimatedNumberReturnedRows(int estimatedNumberReturnedRows)
        {
            // This stores a sizing hint on the query without validation, so 0 or negative values
            // pass through, and it returns this so the call can be chained.
            QueryData.EstimatedNumberOfItemsReturned = estimatedNumberReturnedRows;
            return this;
        }
        #endregion
    }
}
