using System.Data.Common;
using System.Threading.Tasks;

namespace VELMELIA.GenUtils.Sql
{
	/// <summary>
	/// The interface used to describe what a CRUD database looks like
	/// </summary>
	public interface IDatabase : ICrudDatabase
	{
		/// <summary>
		/// Create the database using default parameters (using whatever the DB engine desires)
		/// </summary>
		/// <param name="databaseName">An override to the existing database name</param>
		/// <param name="growthFactorMb">When creating, set the growth factor to utilize</param>
		void CreateDatabase(string databaseName = null, int growthFactorMb = 0);

		/// <summary>
		/// Create the database asynchronously using default parameters (using whatever the DB engine desires)
		/// </summary>
		/// <param name="databaseName">An override to the existing database name</param>
		/// <param name="growthFactorMb">When creating, set the growth factor to utilize</param>
		Task CreateDatabaseAsync(string databaseName = null, int growthFactorMb = 0);

		/// <summary>
		/// Create the database asynchronously using default parameters (using whatever the DB engine desires)
		/// </summary>
		/// <param name="cancelToken">the token to watch for cancellation requests</param>
		/// <param name="databaseName">An override to the existing database name</param>
		/// <param name="growthFactorMb">When creating, set the growth factor to utilize</param>
		Task CreateDatabaseAsync(
			System.Threading.CancellationToken cancelToken, string databaseName = null, int growthFactorMb = 0);

		/// <summary>
		/// Verify if a given named database exists
		/// </summary>
		/// <param name="databaseName">The database to test. null to use the connection string database name</param>
		/// <returns>yes or no</returns>
		/// <exception cref="System.NotSupportedException">if invoked on MSAccess</exception>
		bool DatabaseExists(string databaseName = null);

		/// <summary>
		/// Verify if a given named database exists
		/// </summary>
		/// <param name="databaseName">The database to test. null to use the connection string database name</param>
		/// <returns>yes or no</returns>
		/// <exception cref="System.NotSupportedException">if invoked on MSAccess</exception>
		Task<bool> DatabaseExistsAsync(string databaseName = null);

		/// <summary>
		/// Verify if a given named database exists
		/// </summary>
		/// <param name="cancelToken">the cancellation token to watch for cancel requests</param>
		/// <param name="databaseName">The database to test. null to use the connection string database name</param>
		/// <returns>yes or no</returns>
		/// <exception cref="System.NotSupportedException">if invoked on MSAccess</exception>
		Task<bool> DatabaseExistsAsync(System.Threading.CancellationToken cancelToken, string databaseName = null);

		/// <summary>
		/// Drop the database. The database is the one specified in the connection string
		/// </summary>
		/// <param name="forceUsersOff">should the database first be disconnected from any current connections</param>
		/// <exception cref="System.NotSupportedException">if invoked on MSAccess</exception>
		void DeleteDatabase(bool forceUsersOff);

		/// <summary>
		/// Drop the database
		/// </summary>
		/// <param name="databaseName">the database to drop</param>
		/// <param name="forceUsersOff">should the database first be disconnected from any current connections</param>
		/// <exception cref="System.NotSupportedException">if invoked on MSAccess</exception>
		void DeleteDatabase(string databaseName, bool forceUsersOff);

		/// <summary>
		/// Drop the database asynchronously. The database is the one specified in the connection string
		/// </summary>
		/// <param name="forceUsersOff">should the database first be disconnected from any current connections</param>
		/// <exception cref="System.NotSupportedException">if invoked on MSAccess</exception>
		Task DeleteDatabaseAsync(bool forceUsersOff);

		/// <summary>
		/// Drop the database asynchronously
		/// </summary>
		/// <param name="databaseName">the database to drop</param>
		/// <param name="forceUsersOff">should the database first be disconnected from any current connections</param>
		/// <exception cref="System.NotSupportedException">if invoked on MSAccess</exception>
		Task DeleteDatabaseAsync(string databaseName, bool forceUsersOff);

		/// <summary>
		/// Drop the database asynchronously
		/// </summary>
		/// <param name="databaseName">the database to drop</param>
		/// <param name="forceUsersOff">should the database first be disconnected from any current connections</param>
		/// <param name="cancelToken">the cancellation token to watch</param>
		/// <exception cref="System.NotSupportedException">if invoked on MSAccess</exception>
		Task DeleteDatabaseAsync(string databaseName, bool forceUsersOff, System.Threading.CancellationToken cancelToken);

		/// <summary>
		/// Given a table name verify it exists in the connected database
		/// </summary>
		/// <param name="tableName">The table name to search for</param>
		/// <returns>true if the table exists in the target database</returns>
		bool TableExists(string tableName);

		/// <summary>
		/// Given a table name verify it is populated with at least one row of data in the connected database
		/// </summary>
		/// <param name="tableName">The table name to search for</param>
		/// <param name="schemaName">the schema to apply</param>
		/// <returns>true if the table exists in the target database</returns>
		bool TablePopulated(string tableName, string schemaName = "dbo");

		/// <summary>
		/// Given a table name verify it is populated with at least one row of data in the connected database
		/// </summary>
		/// <param name="tableName">The table name to search for</param>
		/// <param name="schemaName">the schema to apply</param>
		/// <returns>true if the table exists in the target database</returns>
		Task<bool> TablePopulatedAsync(string tableName, string schemaName = "dbo");

		/// <summary>
		/// Test the connection to a database to determine if the settings in the connection string object
		/// </summary>
		/// <returns>The results of the connection test</returns>
		DbConnectionTestResult TestConnection(bool dontVerifyDatabaseExists = false, int connectionTimeout = -1);

		/// <summary>
		/// Test that the connection allows for the engine to reach a target database <em>asynchronously</em>
		/// </summary>
		/// <returns>The results of the connection test</returns>
		Task<DbConnectionTestResult> TestConnectionAsync(bool dontVerifyDatabaseExists = false, int connectionTimeout = -1);
	}
}
