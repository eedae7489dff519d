/*
 * Runs a query for a single value of type T, forwarding to IDatabase.ExecuteScalar with or without
 * the executor's inherited Connection.
 */
using System.Threading.Tasks;

namespace VELMELIA.GenUtils.Sql
{
	/// <typeparam name="T"></typeparam>
	public sealed class ScalarQueryExecutor<T> : ReturningExecutorBase<ScalarQueryExecutor<T>,T>
	{
		#region Constructor
		internal ScalarQueryExecutor() { }
		#endregion

		#region Public Methods
		public T Execute()
		{
			// A null Connection routes to the overload that takes only the query.
			return Connection == null 
				? Database.ExecuteScalar<T>(QueryReturningData) 
				: Database.ExecuteScalar<T>(Connection, QueryReturningData);
		}

		public async Task<T> ExecuteAsync()
		{
			//Use the original connection if one has been specified
			return Connection == null 
				? await Database.ExecuteScalarAsync<T>(QueryReturningData).ConfigureAwait(false) 
				: await Database.ExecuteScalarAsync<T>(Connection, QueryReturningData).ConfigureAwait(false);
		}
		#endregion
	}
}
