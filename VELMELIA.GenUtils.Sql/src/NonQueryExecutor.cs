/*
 * Executes a statement that returns no result set and yields the int that
 * IDatabase.ExecuteNonQuery reports. The executor uses its own Connection when one is set and
 * otherwise lets IDatabase choose.
 */
using System.Threading.Tasks;

namespace VELMELIA.GenUtils.Sql
{
    public sealed class NonQueryExecutor : QueryExecutorBase<NonQueryExecutor>
    {
        #region Constructor
        internal NonQueryExecutor()
        {
            // Unlike the returning executors, this one builds its own Query, so each instance
            // edits a separate query.
            QueryData = new Query();
        }
        #endregion

        #region Public Methods

        public int Execute() 
        {
            // The same null test on Connection as in ExecuteAsync means both paths pick matching
            // IDatabase overloads.
            return Connection == null 
                ? Database.ExecuteNonQuery(QueryData) 
                : Database.ExecuteNonQuery(Connection, QueryData);
        }
        
        public async Task<int> ExecuteAsync()
        {
            //Use the original connection if one has been specified
            return Connection == null 
                ? await Database.ExecuteNonQueryAsync(QueryData).ConfigureAwait(false) 
                : await Database.ExecuteNonQueryAsync(Connection, QueryData).ConfigureAwait(false);
        }
        #endregion
    }
}
