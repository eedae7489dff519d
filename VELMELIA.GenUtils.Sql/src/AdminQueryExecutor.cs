/*
 * Exposes database administration (opening connections, creating, probing and dropping databases,
 * checking tables and testing connectivity) as a thin wrapper that forwards each of these
 * operations to the IDatabase it was built with. The wrapper keeps no state beyond that one
 * reference, so sync and async calls reach the same IDatabase. Most operations come as a
 * synchronous method, an async counterpart and, in several cases, a further async overload taking
 * a CancellationToken. The Equals, GetHashCode and ToString overrides are the only members that do
 * not forward.
 */
using System;
using System.ComponentModel;
using System.Data.Common;
using System.Threading;
using System.Threading.Tasks;

namespace VELMELIA.GenUtils.Sql
{
	public class AdminQueryExecutor
	{
		#region Constructor
		/// <summary>
		/// The constructor is internal, so only this assembly creates instances. The IDatabase is
		/// stored without a null check, so a null argument fails only on first use, as a
		/// NullReferenceException.
		/// </summary>
		internal AdminQueryExecutor(IDatabase database)
		{
			Database = database;
		}
		#endregion

		#region Internal Properties
		/// <summary>
		/// This field is readonly, so an instance keeps forwarding to the same IDatabase for its
		/// whole life.
		/// </summary>
		readonly IDatabase Database;
		#endregion

		#region Public Methods
		/// <summary>
		/// This overload is chosen for a lone int. CreateConnection(30) binds here because it needs
		/// no defaulted arguments, while CreateConnection() binds to the overload below.
		/// </summary>
		public DbConnection CreateConnection(int connectionTimeout)
		{
			return Database.CreateConnection(connectionTimeout);
		}

		public DbConnection CreateConnection(Boolean ignoreDatabase = false, int connectionTimeout = -1)
		{
			// Named arguments keep each value in its slot whatever the parameter order in
			// IDatabase. An omitted timeout is forwarded as -1, unchanged.
			return Database.CreateConnection(ignoreDatabase: ignoreDatabase, connectionTimeout: connectionTimeout);
		}
		
		/// <summary>
		/// This follows the same overload split as the synchronous pair: CreateConnectionAsync(30)
		/// lands here, and CreateConnectionAsync() lands on the next method.
		/// </summary>
		public async Task<DbConnection> CreateConnectionAsync(int connectionTimeout)
		{
			return await Database.CreateConnectionAsync(connectionTimeout);
		}

		public async Task<DbConnection> CreateConnectionAsync(Boolean ignoreDatabase = false, int connectionTimeout = -1)
		{
			return await Database.CreateConnectionAsync(ignoreDatabase: ignoreDatabase, connectionTimeout: connectionTimeout);
		}

		/// <summary>
		/// The token is the first and only required parameter, so this overload is picked only when
		/// a CancellationToken is passed.
		/// </summary>
		public async Task<DbConnection> CreateConnectionAsync(CancellationToken cancelToken, Boolean ignoreDatabase = false, int connectionTimeout = -1)
		{
			return await Database.CreateConnectionAsync(cancelToken, ignoreDatabase, connectionTimeout);
		}

		/// <summary>
		/// databaseName defaults to null and growthFactorMb to 0. Both are passed through
		/// untouched, so IDatabase decides how null and 0 are handled.
		/// </summary>
		public void CreateDatabase(String databaseName = null, int growthFactorMb = 0)
		{
			Database.CreateDatabase(databaseName, growthFactorMb);
		}

		public async Task CreateDatabaseAsync(String databaseName = null, int growthFactorMb = 0)
		{
			// ConfigureAwait(false) lets the continuation run without returning to the caller's
			// synchronization context.
			await Database.CreateDatabaseAsync(databaseName, growthFactorMb).ConfigureAwait(false);
		}

		/// <summary>
		/// Here the token leads the parameter list, whereas the cancellable DeleteDatabaseAsync
		/// takes it last.
		/// </summary>
		public async Task CreateDatabaseAsync(CancellationToken cancelToken,String databaseName = null, int growthFactorMb = 0)
		{
			await Database.CreateDatabaseAsync(cancelToken, databaseName, growthFactorMb).ConfigureAwait(false);
		}

		public Boolean DatabaseExists(String databaseName = null)
		{
			// This returns whatever IDatabase reports; a null name is forwarded as is.
			return Database.DatabaseExists(databaseName);
		}
		
		public async Task<Boolean> DatabaseExistsAsync(String databaseName = null)
		{
			return await Database.DatabaseExistsAsync(databaseName).ConfigureAwait(false);
		}

		public async Task<Boolean> DatabaseExistsAsync(CancellationToken cancelToken, String databaseName = null)
		{
			return await Database.DatabaseExistsAsync(cancelToken, databaseName).ConfigureAwait(false);
		}

		/// <summary>
		/// forceUsersOff has no default, so every caller must choose it; this overload passes no
		/// name at all.
		/// </summary>
		public void DeleteDatabase(Boolean forceUsersOff)
		{
			Database.DeleteDatabase(forceUsersOff);
		}

		public void DeleteDatabase(String databaseName, Boolean forceUsersOff)
		{
			Database.DeleteDatabase(databaseName,forceUsersOff);
		}

		public async Task DeleteDatabaseAsync(Boolean forceUsersOff)
		{
			await Database.DeleteDatabaseAsync(forceUsersOff).ConfigureAwait(false);
		}

		public async Task DeleteDatabaseAsync(String databaseName, Boolean forceUsersOff)
		{
			await Database.DeleteDatabaseAsync(databaseName, forceUsersOff).ConfigureAwait(false);
		}

		/// <summary>
		/// The token comes last here, after the required name and flag.
		/// </summary>
		public async Task DeleteDatabaseAsync(String databaseName, Boolean forceUsersOff, CancellationToken cancelToken)
		{
			 await Database.DeleteDatabaseAsync(databaseName, forceUsersOff, cancelToken).ConfigureAwait(false);
		}
		
		/// <inheritdoc />
		[EditorBrowsable(EditorBrowsableState.Never)]
		public override bool Equals(object obj)
		{
			// These overrides keep object's behaviour; EditorBrowsable(Never) only hides them from
			// editor completion lists.
			return base.Equals(obj);
		}

		/// <inheritdoc />
		[EditorBrowsable(EditorBrowsableState.Never)]
		public override int GetHashCode()
		{
			return base.GetHashCode();
		}

		/// <summary>
		/// Only the table name is forwarded; unlike TablePopulated, there is no schema argument.
		/// </summary>
		public Boolean TableExists(String tableName)
		{
			return Database.TableExists(tableName);
		}

		/// <param name="schemaName">Defaults to dbo</param>
		public Boolean TablePopulated(String tableName,String schemaName = "dbo")
		{
			return Database.TablePopulated(tableName, schemaName);
		}

		/// <param name="schemaName">Default is DBO</param>
		public async Task<Boolean> TablePopulatedAsync(String tableName,String schemaName = "dbo")
		{
			return await Database.TablePopulatedAsync(tableName, schemaName).ConfigureAwait(false);
		}

		public DbConnectionTestResult TestConnection(Boolean dontVerifyDatabaseExists = false, int connectionTimeout = -1)
		{
			// The defaults (false, -1) match CreateConnection's, so TestConnection() and
			// CreateConnection() forward the same timeout value.
			return Database.TestConnection(dontVerifyDatabaseExists, connectionTimeout);
		}

		public async Task<DbConnectionTestResult> TestConnectionAsync(Boolean dontVerifyDatabaseExists = false, int connectionTimeout = -1)
		{
			return await Database.TestConnectionAsync(dontVerifyDatabaseExists, connectionTimeout).ConfigureAwait(false);
		}

		/// <inheritdoc />
		[EditorBrowsable(EditorBrowsableState.Never)]
		public override string ToString()
		{
			return base.ToString();
		}
		#endregion
	}
}
