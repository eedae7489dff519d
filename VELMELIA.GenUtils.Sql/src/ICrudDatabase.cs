using System.Collections.Generic;
using System.Data.Common;
using System.Threading.Tasks;

namespace VELMELIA.GenUtils.Sql
{
	/// <summary>
	/// Represents the idea of a database that supports performing queries against it
	/// </summary>
	public interface ICrudDatabase
	{
		/// <inheritdoc cref="IQueryParameterCreator" />
		IQueryParameterCreator ParameterCreator { get; }

		/// <summary>
		/// Create a connection but not open it for the target database
		/// </summary>
		/// <param name="connectionTimeout">How long to wait when connecting</param>
		/// <returns>A connection configured for use with this database</returns>
		DbConnection CreateConnection(int connectionTimeout);

		/// <summary>
		/// Create a connection but not open it for the target database
		/// </summary>
		/// <param name="ignoreDatabase">Whether to ignore the database in the connection string</param>
		/// <param name="connectionTimeout">How long to wait when connecting. Negative for default settings</param>
		/// <returns>A connection configured for use with this database</returns>
		DbConnection CreateConnection(bool ignoreDatabase = false, int connectionTimeout = -1);

		/// <summary>
		/// Create a connection asynchronously but not open it for the target database
		/// </summary>
		/// <param name="connectionTimeout">How long to wait when connecting</param>
		/// <returns>A connection configured for use with this database</returns>
		Task<DbConnection> CreateConnectionAsync(int connectionTimeout);

		/// <summary>
		/// Create a connection asynchronously but not open it for the target database
		/// </summary>
		/// <param name="ignoreDatabase">Whether to ignore the database in the connection string</param>
		/// <param name="connectionTimeout">How long to wait when connecting. Negative for default settings</param>
		/// <returns>A connection configured for use with this database</returns>
		Task<DbConnection> CreateConnectionAsync(bool ignoreDatabase = false, int connectionTimeout = -1);

		/// <summary>
		/// Create a connection asynchronously for the target database
		/// </summary>
		/// <param name="cancelToken">the token to watch for cancellation requests</param>
		/// <param name="ignoreDatabase">Whether to ignore the database name in the connection string builder</param>
		/// <param name="connectionTimeout">How long to wait when connecting. Negative for default settings</param>
		/// <returns>A connection object configured for use with the target database</returns>
		Task<DbConnection> CreateConnectionAsync(
			System.Threading.CancellationToken cancelToken, bool ignoreDatabase = false, int connectionTimeout = -1);

		/// <summary>
		/// Execute a query that will return a collection of results, validates the return types
		/// before returning
		/// </summary>
		/// <typeparam name="T">what type is returned in each row</typeparam>
		/// <param name="query">the query to execute and what to do with the results</param>
		/// <returns>The items retrieved from this query</returns>
		IList<T> ExecuteCollection<T>(Query<T> query);

		/// <summary>
		/// Execute a query that will return a collection of results, validates the return types
		/// before returning
		/// </summary>
		/// <typeparam name="T">what type is returned in each row</typeparam>
		/// <param name="query">the query to execute</param>
		/// <param name="dbParameters">any parameters for the query</param>
		/// <returns>The items retrieved from this query</returns>
		IList<T> ExecuteCollection<T>(string query, params DbParameter[] dbParameters);

		/// <summary>
		/// Execute a query that will return a collection of results on the open connection, validates the return types
		/// before returning
		/// </summary>
		/// <typeparam name="T">what type is returned in each row</typeparam>
		/// <param name="connection">The connection to use for the query</param>
		/// <param name="query">the query to execute and what to do with the results</param>
		/// <returns>The items retrieved from this query</returns>
		IList<T> ExecuteCollection<T>(DbConnection connection, Query<T> query);

		/// <inheritdoc cref="ExecuteCollection{T}(Query{T})" />
		Task<IList<T>> ExecuteCollectionAsync<T>(Query<T> query);

		/// <inheritdoc cref="ExecuteCollection{T}(string,DbParameter[])" />
		Task<IList<T>> ExecuteCollectionAsync<T>(string query, params DbParameter[] dbParameters);

		/// <inheritdoc cref="ExecuteCollection{T}(DbConnection,Query{T})" />
		Task<IList<T>> ExecuteCollectionAsync<T>(DbConnection connection, Query<T> query);

		/// <summary>
		/// Non-queries are those queries that do not return results - essentially are
		/// intended to change the state of the system. Inserts, updates and deletes are
		/// examples. If there is a need to do more complex work than simply return an int
		/// then a scalar query may make more sense as it is given back an IDbCommand result
		/// with the engine working against it
		/// </summary>
		/// <param name="query">the query to execute</param>
		/// <returns>
		/// if the query supports it, the number of affected rows by the query otherwise
		/// the result reported back by executing this query.
		/// </returns>
		int ExecuteNonQuery(Query query);

		/// <summary>
		/// Non-queries are those queries that do not return results - essentially are
		/// intended to change the state of the system. Inserts, updates and deletes are
		/// examples. If there is a need to do more complex work than simply return an int
		/// then a scalar query may make more sense as it is given back an IDbCommand result
		/// with the engine working against it
		/// </summary>
		/// <param name="query">the query to execute</param>
		/// <param name="dbParameters">any known parameters for the query</param>
		/// <returns>
		/// if the query supports it, the number of affected rows by the query otherwise
		/// the result reported back by executing this query.
		/// </returns>
		int ExecuteNonQuery(string query, params DbParameter[] dbParameters);

		/// <summary>
		/// Non-queries are those queries that do not return results - essentially are
		/// intended to change the state of the system. Inserts, updates and deletes are
		/// examples. If there is a need to do more complex work than simply return an int
		/// then a scalar query may make more sense as it is given back an IDbCommand result
		/// with the engine working against it
		/// </summary>
		/// <param name="connection">the open connection to use for the query</param>
		/// <param name="query">the query to execute</param>
		/// <returns>
		/// if the query supports it, the number of affected rows by the query otherwise
		/// the result reported back by executing this query.
		/// </returns>
		int ExecuteNonQuery(DbConnection connection, Query query);

		/// <inheritdoc cref="ExecuteNonQuery(Query)" />
		Task<int> ExecuteNonQueryAsync(Query query);

		/// <inheritdoc cref="ExecuteNonQuery(string,DbParameter[])" />
		Task<int> ExecuteNonQueryAsync(string query, params DbParameter[] dbParameters);

		/// <inheritdoc cref="ExecuteNonQuery(DbConnection,Query)" />
		Task<int> ExecuteNonQueryAsync(DbConnection connection, Query query);


		/// <summary>
		/// Execute a scalar query, a query which returns a single value, a database engine has
		/// only one value that can be returned from a scalar query (a value, not an actual reader).
		/// This query also validates the type retrieved  before returning the value. Therefore, probably best to
		/// use for things like Count, Max, single value selects.
		/// </summary>
		/// <typeparam name="T">What is the expected type for the value</typeparam>
		/// <param name="query">What query to execute</param>
		/// <returns>The value retrieved from the row in question</returns>
		T ExecuteScalar<T>(Query<T> query);

		/// <inheritdoc cref="ExecuteScalar{T}(Query{T})" />
		T ExecuteScalar<T>(string query, params DbParameter[] dbParameters);

		/// <inheritdoc cref="ExecuteScalar{T}(Query{T})" />
		T ExecuteScalar<T>(DbConnection connection, Query<T> query);


		/// <inheritdoc cref="ExecuteScalar{T}(Query{T})" />
		Task<T> ExecuteScalarAsync<T>(Query<T> query);

		/// <inheritdoc cref="ExecuteScalar{T}(string,DbParameter[])" />
		Task<T> ExecuteScalarAsync<T>(string query, params DbParameter[] dbParameters);

		/// <inheritdoc cref="ExecuteScalar{T}(DbConnection,Query{T})" />
		Task<T> ExecuteScalarAsync<T>(DbConnection connection, Query<T> query);

		/// <summary>
		/// Execute a set of queries against the database ensuring that if any single
		/// query should fail, that the transaction will be rolled back
		/// </summary>
		/// <param name="queries">What queries to execute as a group</param>
		/// <param name="ignoreDatabase">When creating the connection for the transaction, should the current database in the connection string be ignored</param>
		void ExecuteTransaction(System.Action<TransactionQueryExecutor> queries, bool ignoreDatabase = false);

		/// <summary>
		/// Execute a set of queries against the database ensuring that if any single
		/// query should fail, that the transaction will be rolled back
		/// </summary>
		/// <param name="queries">What queries to execute as a group</param>
		/// <param name="ignoreDatabase">When creating the connection for the transaction, should the current database in the connection string be ignored</param>
		/// <returns>The value returned from the permitted query in the set</returns>
		T ExecuteTransaction<T>(System.Func<TransactionQueryExecutor, T> queries, bool ignoreDatabase = false);

		/// <summary>
		/// Execute a set of queries <em>asynchronously</em> against the database ensuring that if any single
		/// query should fail, that the transaction will be rolled back
		/// </summary>
		/// <param name="queries">What queries to execute as a group</param>
		/// <param name="ignoreDatabase">When creating the connection for the transaction, should the current database in the connection string be ignored</param>
		/// <returns>The value returned from the permitted query in the set</returns>
		Task<T> ExecuteTransactionAsync<T>(System.Func<TransactionQueryExecutor, Task<T>> queries, bool ignoreDatabase = false);

		/// <summary>
		/// Execute a set of queries <em>asynchronously</em> against the database ensuring that if any single
		/// query should fail, that the transaction will be rolled back
		/// </summary>
		/// <param name="queries">What queries to execute as a group</param>
		/// <param name="ignoreDatabase">When creating the connection for the transaction, should the current database in the connection string be ignored</param>
		Task ExecuteTransactionAsync(System.Func<TransactionQueryExecutor, Task> queries, bool ignoreDatabase = false);
	}
}
