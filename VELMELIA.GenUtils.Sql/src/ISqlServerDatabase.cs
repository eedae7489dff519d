using System;
using System.Data;
using System.Data.Common;
using System.Threading.Tasks;
using Microsoft.Data.SqlClient;

namespace VELMELIA.GenUtils.Sql
{
	/// <summary>
	/// The interface for a Sql Server database object
	/// </summary>
	public interface ISqlServerDatabase : IDatabase
	{
		/// <summary>
		/// Given a data reader create a sql bulk copy instance using the creator from the sql engine
		/// to bulk copy the data in the reader into the table.
		/// </summary>
		/// <param name="sqlBulkCopyCreator">A function that given a connection to use creates the sql bulk copier. The function must create a connection</param>
		/// <param name="dataSource">The data to bulk copy into the table</param>
		/// <param name="timeout">The amount of time to set the command timeout and connection timeout to during the operation. Value of -1 indicates to use default timeouts</param>
		void BulkCopy(
			Func<SqlConnection, SqlBulkCopy> sqlBulkCopyCreator, DataTable dataSource, int timeout = -1);

		/// <summary>
		/// Given a data reader create a sql bulk copy instance using the creator from the sql engine
		/// to bulk copy the data in the reader into the table.
		/// </summary>
		/// <param name="sqlBulkCopyCreator">A function that given a connection to use creates the sql bulk copier. The function must create a connection</param>
		/// <param name="dataSource">The data to bulk copy into the table</param>
		/// <param name="timeout">The amount of time to set the command timeout and connection timeout to during the operation. Value of -1 indicates to use default timeouts</param>
		void BulkCopy(
			Func<SqlConnection, SqlBulkCopy> sqlBulkCopyCreator, IDataReader dataSource, int timeout = -1);

		/// <summary>
		/// Given a data reader create a sql bulk copy instance using the creator from the sql engine
		/// to bulk copy the data in the reader into the table.
		/// </summary>
		/// <param name="sqlBulkCopyCreator">A function that given a connection to use creates the sql bulk copier.</param>
		/// <param name="dataSource">The data to bulk copy into the table</param>
		/// <param name="connection">The connection to use.</param>
		void BulkCopy(
			Func<SqlConnection, SqlBulkCopy> sqlBulkCopyCreator, DataTable dataSource, SqlConnection connection);

		/// <summary>
		/// Given a data reader create a sql bulk copy instance using the creator from the sql engine
		/// to bulk copy the data in the reader into the table.
		/// </summary>
		/// <param name="sqlBulkCopyCreator">A function that given a connection to use creates the sql bulk copier.</param>
		/// <param name="dataSource">The data to bulk copy into the table</param>
		/// <param name="connection">The connection to use. </param>
		void BulkCopy(
			Func<SqlConnection, SqlBulkCopy> sqlBulkCopyCreator, IDataReader dataSource, SqlConnection connection);

		/// <summary>
		/// Given a data reader create a sql bulk copy instance using the creator from the sql engine
		/// to bulk copy the data in the reader into the table - <em>Asynchronously</em>
		/// </summary>
		/// <param name="sqlBulkCopyCreator">A function that given a connection to use creates the sql bulk copier.</param>
		/// <param name="dataSource">The data to bulk copy into the table</param>
		/// <param name="timeout">The amount of time to set the command timeout and connection timeout to. Value of -1 indicates to use default timeouts</param>
		Task BulkCopyAsync(
			Func<SqlConnection, SqlBulkCopy> sqlBulkCopyCreator, DataTable dataSource, int timeout = -1);

		/// <summary>
		/// Given a data reader create a sql bulk copy instance using the creator from the sql engine
		/// to bulk copy the data in the reader into the table - <em>Asynchronously</em>
		/// </summary>
		/// <param name="sqlBulkCopyCreator">A function that given a connection to use creates the sql bulk copier. </param>
		/// <param name="dataSource">The data to bulk copy into the table</param>
		/// <param name="timeout">The amount of time to set the command timeout and connection timeout to during the operation. Value of -1 indicates to use default timeouts</param>
		Task BulkCopyAsync(
			Func<SqlConnection, SqlBulkCopy> sqlBulkCopyCreator, IDataReader dataSource, int timeout = -1);

		/// <summary>
		/// Given a data reader create a sql bulk copy instance using the creator from the sql engine
		/// to bulk copy the data in the reader into the table - <em>Asynchronously</em>
		/// </summary>
		/// <param name="sqlBulkCopyCreator">A function that given a connection to use creates the sql bulk copier. </param>
		/// <param name="dataSource">The data to bulk copy into the table</param>
		/// <param name="connection">The connection to use. </param>
		Task BulkCopyAsync(
			Func<SqlConnection, SqlBulkCopy> sqlBulkCopyCreator, DataTable dataSource, SqlConnection connection);

		/// <summary>
		/// Given a data reader create a sql bulk copy instance using the creator from the sql engine
		/// to bulk copy the data in the reader into the table - <em>Asynchronously</em>
		/// </summary>
		/// <param name="sqlBulkCopyCreator">A function that given a connection to use creates the sql bulk copier.</param>
		/// <param name="dataSource">The data to bulk copy into the table</param>
		/// <param name="connection">The connection to use. </param>
		Task BulkCopyAsync(Func<SqlConnection, SqlBulkCopy> sqlBulkCopyCreator, IDataReader dataSource,
		                   SqlConnection connection);

		/// <summary>
		/// Given a data reader create a sql bulk copy instance using the creator from the sql engine
		/// to bulk copy the data in the reader into the table - <em>Asynchronously</em>
		/// </summary>
		/// <param name="sqlBulkCopyCreator">A function that given a connection to use creates the sql bulk copier. </param>
		/// <param name="dataSource">The data to bulk copy into the table</param>
		/// <param name="cancelToken">the cancellation token to watch</param>
		/// <param name="timeout">The amount of time to set the command timeout and connection timeout to. Value of -1 indicates to use default timeouts</param>
		Task BulkCopyAsync(
			Func<SqlConnection, SqlBulkCopy> sqlBulkCopyCreator, DataTable dataSource,
			System.Threading.CancellationToken cancelToken, int timeout = -1);

		/// <summary>
		/// Given a data reader create a sql bulk copy instance using the creator from the sql engine
		/// to bulk copy the data in the reader into the table - <em>Asynchronously</em>
		/// </summary>
		/// <param name="sqlBulkCopyCreator">A function that given a connection to use creates the sql bulk copier. </param>
		/// <param name="dataSource">The data to bulk copy into the table</param>
		/// <param name="cancelToken">the cancellation token to watch</param>
		/// <param name="timeout">The amount of time to set the command timeout and connection timeout to during the operation. Value of -1 indicates to use default timeouts</param>
		Task BulkCopyAsync(
			Func<SqlConnection, SqlBulkCopy> sqlBulkCopyCreator, IDataReader dataSource,
			System.Threading.CancellationToken cancelToken, int timeout = -1);

		/// <summary>
		/// Given a data reader create a sql bulk copy instance using the creator from the sql engine
		/// to bulk copy the data in the reader into the table - <em>Asynchronously</em>
		/// </summary>
		/// <param name="sqlBulkCopyCreator">A function that given a connection to use creates the sql bulk copier. </param>
		/// <param name="dataSource">The data to bulk copy into the table</param>
		/// <param name="connection">The connection to use. </param>
		/// <param name="cancelToken">the cancellation token to watch</param>
		Task BulkCopyAsync(Func<SqlConnection, SqlBulkCopy> sqlBulkCopyCreator, DataTable dataSource,
		                   SqlConnection connection, System.Threading.CancellationToken cancelToken);

		/// <summary>
		/// Given a data reader create a sql bulk copy instance using the creator from the sql engine
		/// to bulk copy the data in the reader into the table - <em>Asynchronously</em>
		/// </summary>
		/// <param name="sqlBulkCopyCreator">A function that given a connection to use creates the sql bulk copier. </param>
		/// <param name="dataSource">The data to bulk copy into the table</param>
		/// <param name="connection">The connection to use. </param>
		/// <param name="cancelToken">the cancellation token to watch</param>
		Task BulkCopyAsync(Func<SqlConnection, SqlBulkCopy> sqlBulkCopyCreator, IDataReader dataSource,
		                   SqlConnection connection, System.Threading.CancellationToken cancelToken);

		/// <summary>
		/// Clear all connections from all pools currently utilized
		/// </summary>
		void ClearAllPools();

		/// <summary>
		/// Enumeration mapped to the possible Sql Server versions
		/// <remarks>
		/// Note that the enumeration mapping
		/// holds the true underlying compatibility version after the work to determine the actual
		/// compatibility mode.
		/// </remarks>
		/// </summary>
		/// <returns>The compatibility level of the currently connected to database</returns>
		SqlServerVersion GetCompatibilityLevel();
	}
}
