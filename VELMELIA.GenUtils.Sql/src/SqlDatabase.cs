namespace VELMELIA.GenUtils.Sql
{
    using System;
    using System.Data;
    using System.Data.Common;
    using System.Linq;
    using System.Threading;
    using System.Threading.Tasks;

    using Microsoft.Data.SqlClient;

    using NLog;
    using NLog.Config;
    using NLog.Targets;

    /// <summary>
    /// SQL Server implementation of <see cref="IDatabase"/>.
    /// </summary>
    public sealed class SqlDatabase : SqlDbBase, ISqlServerDatabase
    {
        /// <summary>
        /// Holds the connection settings; every connection this class opens builds a fresh string
        /// from it.
        /// </summary>
        private readonly DbConnector DbConn;

        /// <inheritdoc />
        public override IQueryParameterCreator ParameterCreator { get; } = new SqlServer.SqlServerParameterCreator();

        /// <summary>
        /// Creates a new instance.
        /// </summary>
        /// <param name="dbConnector">Database target.</param>
        public SqlDatabase(DbConnector dbConnector)
        {
            // An empty connector is rejected the same way as null, both with
            // ArgumentNullException.
            bool connOk = dbConnector != null && !dbConnector.IsEmpty();
            if (!connOk)
            {
                throw new ArgumentNullException(nameof(dbConnector));
            }

            this.DbConn = dbConnector;
        }

        /// <summary>
        /// Bulk copies the data in the <see cref="DataTable"/> to the target database.
        /// </summary>
        /// <param name="sqlBulkCopyCreator">A function that returns a bulk copy object that's not connected.</param>
        /// <param name="dataSource">The source data for the operation.</param>
        /// <param name="timeout">The operation timeout.</param>
        /// <exception cref="ArgumentNullException"><c>Data Source</c> is null.</exception>

        public void BulkCopy(
            Func<SqlConnection, SqlBulkCopy> sqlBulkCopyCreator,
            DataTable dataSource,
            int timeout = -1)
        {
            // The connection is opened by CreateConnection and disposed here together with the
            // bulk copy.
            using (var conn = this.CreateConnection(connectionTimeout: timeout) as SqlConnection)
            {
                // The creator must bind the SqlBulkCopy to the given connection; its
                // configuration, such as the destination table, is up to the caller.
                using (var bulkCopy = sqlBulkCopyCreator(conn))
                {
                    bulkCopy.WriteToServer(dataSource);
                }
            }
        }

        /// <summary>
        /// Bulk copies the data in the <see cref="IDataReader"/> to the target database.
        /// </summary>
        /// <param name="sqlBulkCopyCreator">A function that returns a bulk copy object that's not connected.</param>
        /// <param name="dataSource">The source data for the operation.</param>
        /// <param name="timeout">The operation timeout.</param>
        /// <exception cref="ArgumentNullException"><c>Data Source</c> is null.</exception>
        public void BulkCopy(
            Func<SqlConnection, SqlBulkCopy> sqlBulkCopyCreator,
            IDataReader dataSource,
            int timeout = -1)
        {
            using (var conn = this.CreateConnection(connectionTimeout: timeout) as SqlConnection)
            {
                using (var bulkCopy = sqlBulkCopyCreator(conn))
                {
                    bulkCopy.WriteToServer(dataSource);
                }
            }
        }

        /// <summary>
        /// Bulk copies the data in the <see cref="DataTable"/> to the database.  Does not perform internal connection management.
        /// </summary>
        /// <param name="sqlBulkCopyCreator">A function that returns a bulk copy object that's not connected.</param>
        /// <param name="dataSource">The source data for the operation.</param>
        /// <param name="connection">The connection to use for the operation.</param>
        /// <exception cref="ArgumentNullException"><c>Data Source</c> is null.</exception>
        public void BulkCopy(
            Func<SqlConnection, SqlBulkCopy> sqlBulkCopyCreator,
            DataTable dataSource,
            SqlConnection connection)
        {
            // The caller owns the connection; only the bulk copy is disposed here.
            using (var bulkCopy = sqlBulkCopyCreator(connection))
            {
                bulkCopy.WriteToServer(dataSource);
            }
        }

        /// <summary>
        /// Bulk copies the data in the <see cref="IDataReader"/> to the database.  Does not perform internal connection management.
        /// </summary>
        /// <param name="sqlBulkCopyCreator">A function that returns a bulk copy object that's not connected.</param>
        /// <param name="dataSource">The source data for the operation.</param>
        /// <param name="connection">The connection to use for the operation.</param>
        /// <exception cref="ArgumentNullException"><c>Data Source</c> is null.</exception>
        public void BulkCopy(
            Func<SqlConnection, SqlBulkCopy> sqlBulkCopyCreator,
            IDataReader dataSource,
            SqlConnection connection)
        {
            using (var bulkCopy = sqlBulkCopyCreator(connection))
            {
                bulkCopy.WriteToServer(dataSource);
            }
        }

        /// <summary>
        /// Bulk copies the data in the <see cref="DataTable"/> to the target database (asynchronously).
        /// </summary>
        /// <param name="sqlBulkCopyCreator">A function that returns a bulk copy object that's not connected.</param>
        /// <param name="dataSource">The source data for the operation.</param>
        /// <param name="timeout">The operation timeout.</param>
        ///  <exception cref="ArgumentNullException"><c>Data Source</c> is null.</exception>
        public async Task BulkCopyAsync(
            Func<SqlConnection, SqlBulkCopy> sqlBulkCopyCreator,
            DataTable dataSource,
            int timeout = -1)
        {
            // Forwards with CancellationToken.None, so this overload cannot be cancelled.
            await this.BulkCopyAsync(
                sqlBulkCopyCreator,
                dataSource,
                CancellationToken.None,
                timeout);
        }

        /// <summary>
        /// Bulk copies the data in the <see cref="IDataReader"/> to the target database (asynchronously).
        /// </summary>
        /// <param name="sqlBulkCopyCreator">A function that returns a bulk copy object that's not connected.</param>
        /// <param name="dataSource">The source data for the operation.</param>
        /// <param name="timeout">The operation timeout.</param>
        /// <exception cref="ArgumentNullException"><c>Data Source</c> is null.</exception>
        public async Task BulkCopyAsync(
            Func<SqlConnection, SqlBulkCopy> sqlBulkCopyCreator,
            IDataReader dataSource,
            int timeout = -1)
        {
            await this.BulkCopyAsync(
                sqlBulkCopyCreator,
                dataSource,
                CancellationToken.None,
                timeout);
        }

        /// <summary>
        /// Bulk copies the data in the <see cref="DataTable"/> to the database.  Does not perform internal connection management.
        /// </summary>
        /// <param name="sqlBulkCopyCreator">A function that returns a bulk copy object that's not connected.</param>
        /// <param name="dataSource">The source data for the operation.</param>
        /// <param name="connection">The connection to use for the operation.</param>
        /// <exception cref="ArgumentNullException"><c>Data Source</c> is null.</exception>
        public async Task BulkCopyAsync(
            Func<SqlConnection, SqlBulkCopy> sqlBulkCopyCreator,
            DataTable dataSource,
            SqlConnection connection)
        {
            await this.BulkCopyAsync(
                sqlBulkCopyCreator,
                dataSource,
                connection,
                CancellationToken.None);
        }

        /// <summary>
        /// Bulk copies the data in the <see cref="IDataReader"/> to the database.  Does not perform internal connection management.
        /// </summary>
        /// <param name="sqlBulkCopyCreator">A function that returns a bulk copy object that's not connected.</param>
        /// <param name="dataSource">The source data for the operation.</param>
        /// <param name="connection">The connection to use for the operation.</param>
        /// <exception cref="ArgumentNullException"><c>Data Source</c> is null.</exception>
        public async Task BulkCopyAsync(
            Func<SqlConnection, SqlBulkCopy> sqlBulkCopyCreator,
            IDataReader dataSource,
            SqlConnection connection)
        {
            await this.BulkCopyAsync(
                sqlBulkCopyCreator,
                dataSource,
                connection,
                CancellationToken.None);
        }

        /// <summary>
        /// Bulk copies the data in the <see cref="DataTable"/> to the target database (asynchronously).
        /// </summary>
        /// <param name="sqlBulkCopyCreator">A function that returns a bulk copy object that's not connected.</param>
        /// <param name="dataSource">The source data for the operation.</param>
        /// <param name="cancelToken">The cancellation token.</param>
        /// <param name="timeout">The operation timeout.</param>
        /// <exception cref="ArgumentNullException"><c>Data Source</c> is null.</exception>
        public async Task BulkCopyAsync(
            Func<SqlConnection, SqlBulkCopy> sqlBulkCopyCreator,
            DataTable dataSource,
            CancellationToken cancelToken,
            int timeout = -1)
        {
            // The token covers both opening the connection and the write.
            using (var conn = (await this.CreateConnectionAsync(cancelToken, connectionTimeout: timeout).ConfigureAwait(false)) as SqlConnection)
            {
                using (var bulkCopy = sqlBulkCopyCreator(conn))
                {
                    await bulkCopy.WriteToServerAsync(dataSource, cancelToken).ConfigureAwait(false);
                }
            }
        }

        /// <summary>
        /// Bulk copies the data in the <see cref="IDataReader"/> to the target database (asynchronously).
        /// </summary>
        /// <param name="sqlBulkCopyCreator">A function that returns a bulk copy object that's not connected.</param>
        /// <param name="dataSource">The source data for the operation.</param>
        /// <param name="cancelToken">The cancellation token.</param>
        /// <param name="timeout">The operation timeout.</param>
        /// <exception cref="ArgumentNullException"><c>Data Source</c> is null.</exception>
        public async Task BulkCopyAsync(
            Func<SqlConnection, SqlBulkCopy> sqlBulkCopyCreator,
            IDataReader dataSource,
            CancellationToken cancelToken,
            int timeout = -1)
        {
            using (var conn = (await this.CreateConnectionAsync(cancelToken, connectionTimeout: timeout).ConfigureAwait(false)) as SqlConnection)
            {
                using (var bulkCopy = sqlBulkCopyCreator(conn))
                {
                    await bulkCopy.WriteToServerAsync(dataSource, cancelToken).ConfigureAwait(false);
                }
            }
        }

        /// <summary>
        /// Bulk copies the data in the <see cref="DataTable"/> to the database.  Does not perform internal connection management.
        /// </summary>
        /// <param name="sqlBulkCopyCreator">A function that returns a bulk copy object that's not connected.</param>
        /// <param name="dataSource">The source data for the operation.</param>
        /// <param name="connection">The connection to use for the operation.</param>
        /// <param name="cancelToken">The cancellation token.</param>
        /// <exception cref="ArgumentNullException"><c>Data Source</c> is null.</exception>
        public async Task BulkCopyAsync(
            Func<SqlConnection, SqlBulkCopy> sqlBulkCopyCreator,
            DataTable dataSource,
            SqlConnection connection,
            CancellationToken cancelToken)
        {
            // The connection must already be open and stays open after the write.
            using (var bulkCopy = sqlBulkCopyCreator(connection))
            {
                await bulkCopy.WriteToServerAsync(dataSource, cancelToken).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Bulk copies the data in the <see cref="IDataReader"/> to the database.  Does not perform internal connection management.
        /// </summary>
        /// <param name="sqlBulkCopyCreator">A function that returns a bulk copy object that's not connected.</param>
        /// <param name="dataSource">The source data for the operation.</param>
        /// <param name="connection">The connection to use for the operation.</param>
        /// <param name="cancelToken">The cancellation token.</param>
        /// <exception cref="ArgumentNullException"><c>Data Source</c> is null.</exception>
        public async Task BulkCopyAsync(
            Func<SqlConnection, SqlBulkCopy> sqlBulkCopyCreator,
            IDataReader dataSource,
            SqlConnection connection,
            CancellationToken cancelToken)
        {
            using (var bulkCopy = sqlBulkCopyCreator(connection))
            {
                await bulkCopy.WriteToServerAsync(dataSource, cancelToken).ConfigureAwait(false);
            }
        }

        /// <summary>Calls <see cref="Microsoft.Data.SqlClient.SqlConnection.ClearAllPools()" />.</summary>
        public void ClearAllPools()
        {
            // Clears the process-wide pools for every connection string, not only for this
            // database.
            SqlConnection.ClearAllPools();
        }

        /// <summary>
        /// Creates a new instance of a Data Connection
        /// </summary>
        /// <param name="ignoreDatabase">Directs the connection to ignore the initial catalog value.</param>
        /// <param name="connectionTimeout">Overridable connection timeout.</param>
        /// <returns>An open connection</returns>
        public override DbConnection CreateConnection(
            bool ignoreDatabase = false,
            int connectionTimeout = -1)
        {
            // The timeout is passed into the connection string; -1 is the default value of the
            // parameter.
            var connection = new SqlConnection(
                this.DbConn.GenerateConnectionString(ignoreDatabase, connectionTimeout));
            // Opened before returning, so callers receive an open connection and must dispose it.
            connection.Open();
            return connection;
        }

        /// <summary>
        /// Creates a new instance of a Data Connection Asynchronously.
        /// </summary>
        /// <param name="cancelToken">The cancellation Token.</param>
        /// <param name="ignoreDatabase">Directs the connection to ignore the initial catalog value.</param>
        /// <param name="connectionTimeout">Overridable connection timeout.</param>
        /// <returns>An open connection</returns>
        public override async Task<DbConnection> CreateConnectionAsync(
            CancellationToken cancelToken,
            bool ignoreDatabase = false,
            int connectionTimeout = -1)
        {
            var connStr = this.DbConn.GenerateConnectionString(ignoreDatabase, connectionTimeout);
            var connection = new SqlConnection(connStr);
            // If opening is cancelled or fails, the connection object is not disposed here.
            await connection.OpenAsync(cancelToken).ConfigureAwait(false);
            return connection;
        }

        /// <summary>
        /// Creates a database with the ones configured in the <see cref="DbConnector"/> object first
        /// passed into the constructor.
        /// </summary>
        /// <param name="databaseName">Name of the database. Defaults to the ones configured when database object created.</param>
        /// <param name="growthFactorMb">The growth factor in mu.</param>
        public override void CreateDatabase(string databaseName = null, int growthFactorMb = 0)
        {
            // A null, empty or whitespace name falls back to the database configured in the
            // connector.
            var dbName = string.IsNullOrWhiteSpace(databaseName) ? this.DbConn.Database : databaseName;

            // The existence check makes repeated calls a no-op, so the growth setting is not
            // applied to a database that already exists.
            if (this.DatabaseExists(dbName))
            {
                return;
            }

            // Names cannot be parameters in DDL, so ] is doubled to keep the name inside its
            // brackets.
            var commandText = "CREATE DATABASE [" + dbName.Replace("]", "]]") + "]";

            // NonDatabaseQuery is set because the target database does not exist yet and cannot be
            // the initial catalog.
            var query = new Query { Text = commandText, NonDatabaseQuery = true };
            this.ExecuteNonQuery(query);

            if (growthFactorMb > 0)
            {
                // The logical file name is assumed to equal the database name; quotes are doubled
                // for the string literal.
                string queryText = $@"
ALTER DATABASE [{dbName.Replace("]", "]]")}]
  MODIFY FILE (   
      NAME='{dbName.Replace("'", "''")}', 
      FILEGROWTH={growthFactorMb}MB)
";

                this.ExecuteNonQuery(queryText);
            }
        }

        /// <summary>
        /// Creates a new database asynchronously. If this database already exists, this method returns with no changes.
        /// </summary>
        /// <param name="cancelToken">The cancellation token.</param>
        /// <param name="databaseName">Name of the database. Defaults to the ones configured when database object created.</param>
        /// <param name="growthFactorMb">The growth factor in mu.</param>
        public override async Task CreateDatabaseAsync(
            CancellationToken cancelToken,
            string databaseName = null,
            int growthFactorMb = 0)
        {
            var dbName = string.IsNullOrWhiteSpace(databaseName) ? this.DbConn.Database : databaseName;

            // The check runs synchronously and ignores the token.
            if (this.DatabaseExists(dbName))
            {
                return;
            }

            var commandText = "CREATE DATABASE [" + dbName.Replace("]", "]]") + "]";

            var query = new Query { Text = commandText, NonDatabaseQuery = true, CancelAsyncToken = cancelToken };
            await this.ExecuteNonQueryAsync(query).ConfigureAwait(false);

            if (growthFactorMb > 0)
            {
                string queryText = $@"
ALTER DATABASE [{dbName.Replace("]", "]]")}]
  MODIFY FILE (
      NAME='{dbName.Replace("'", "''")}', 
      FILEGROWTH={growthFactorMb}MB)
";

                // This query leaves NonDatabaseQuery unset, unlike the CREATE query above, so it
                // runs with the configured catalog.
                var fileGrowthQuery = new Query { Text = queryText, CancelAsyncToken = cancelToken };
                await this.ExecuteNonQueryAsync(fileGrowthQuery).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Determines whether the specified database exists.
        /// </summary>
        /// <param name="databaseName">Name of the database. Defaults to the ones configured when database object created.</param>
        /// <returns>
        /// <c>true</c> if the specified database exists; otherwise, <c>false</c>.
        /// </returns>
        public override bool DatabaseExists(string databaseName = null)
        {
            var dbName = string.IsNullOrWhiteSpace(databaseName) ? this.DbConn.Database : databaseName;

            // The name is passed as a parameter, so no escaping is needed; a missing row gives a
            // non-1 result and so false.
            var query = new Query<int>
                            {
                                Text = "SELECT 1 from sys.databases WHERE name = @databaseName",
                                NonDatabaseQuery = true
                            };

            query.AddParameter(new SqlParameter("@databaseName", dbName));

            // True only when the scalar is exactly 1.
            return this.ExecuteScalar(query) == 1;
        }

        /// <summary>
        /// Determines whether the specified database exists.
        /// </summary>
        /// <param name="cancelToken">The cancellation Token.</param>
        /// <param name="databaseName">Name of the database. Defaults to the ones configured when database object created.</param>
        /// <returns>
        /// <c>true</c> if the specified database exists; otherwise, <c>false</c>.
        /// </returns>
        public override async Task<bool> DatabaseExistsAsync(
            CancellationToken cancelToken,
            string databaseName = null)
        {
            var dbName = string.IsNullOrWhiteSpace(databaseName) ? this.DbConn.Database : databaseName;

            var query = new Query<int>
            {
                Text = "SELECT 1 from sys.databases WHERE name = @databaseName",
                NonDatabaseQuery = true,
                CancelAsyncToken = cancelToken
            };

            query.AddParameter(new SqlParameter("@databaseName", dbName));

            return await this.ExecuteScalarAsync(query).ConfigureAwait(false) == 1;
        }

        /// <summary>
        /// Deletes the database.
        /// </summary>
        /// <param name="databaseName">Name of the database.</param>
        /// <param name="forceUsersOff">if set to <c>true</c> [force users off].</param>
        public override void DeleteDatabase(string databaseName, bool forceUsersOff)
        {
            var dbName = string.IsNullOrWhiteSpace(databaseName) ? this.DbConn.Database : databaseName;

            // A clone is changed so the shared connector keeps its own database name.
            var currentDb = this.DbConn.Clone();

            // Runs from master because a database cannot be dropped while the connection is using
            // it.
            currentDb.Database = "master";

            // Uses a fixed 5-second connection timeout for these admin connections.
            var masterDbConnectionString = currentDb.GenerateConnectionString(false, 5);

            if (forceUsersOff)
            {
                // SINGLE_USER WITH ROLLBACK IMMEDIATE disconnects other sessions and rolls back
                // their work so the drop is not blocked.
                var forceUsersOffQueryText = "IF EXISTS (SELECT name FROM master.dbo.sysdatabases WHERE name = @databaseName) " + $"ALTER DATABASE [{dbName.Replace("]", "]]")}] SET SINGLE_USER WITH ROLLBACK IMMEDIATE;";

                using (var connection = new SqlConnection(masterDbConnectionString))
                {
                    connection.Open();
                    this.ExecuteNonQuery(connection, new Query { Text = forceUsersOffQueryText }.AddParameter(new SqlParameter("@databaseName", dbName)));
                }
            }

            // The IF EXISTS guard makes dropping a missing database a no-op; the name is escaped
            // once for the literal and once for the brackets.
            string deleteDbQueryText =
                                        "IF EXISTS (SELECT name FROM master.dbo.sysdatabases " + $"WHERE name = N'{dbName.Replace("'", "''")}') DROP DATABASE [{dbName.Replace("]", "]]")}];";

            using (var connection = new SqlConnection(masterDbConnectionString))
            {
                connection.Open();
                this.ExecuteNonQuery(connection, new Query { Text = deleteDbQueryText });
            }
        }

        /// <summary>Deletes a database asynchronously.</summary>
        /// <param name="databaseName">Name of the database.</param>
        /// <param name="forceUsersOff">if set to <c>true</c> [force users off].</param>
        /// <param name="cancelToken">The cancellation token.</param>
        public override async Task DeleteDatabaseAsync(
            string databaseName,
            bool forceUsersOff,
            CancellationToken cancelToken)
        {
            var dbName = string.IsNullOrWhiteSpace(databaseName) ? this.DbConn.Database : databaseName;

            var currentDb = this.DbConn.Clone();

            currentDb.Database = "master";

            // The fixed 5-second connection timeout applies here as in the synchronous version.
            var masterDbConnectionString = currentDb.GenerateConnectionString(false, 5);

            if (forceUsersOff)
            {
                var forceUsersOffQueryText = "IF EXISTS (SELECT name FROM master.dbo.sysdatabases WHERE name = @databaseName) " + $"ALTER DATABASE [{dbName.Replace("]", "]]")}] SET SINGLE_USER WITH ROLLBACK IMMEDIATE;";

                using (var connection = new SqlConnection(masterDbConnectionString))
                {
                    await connection.OpenAsync(cancelToken).ConfigureAwait(false);
                    await this.ExecuteNonQueryAsync(
                        connection,
                        new Query { Text = forceUsersOffQueryText, CancelAsyncToken = cancelToken }.AddParameter(new SqlParameter("@databaseName", dbName))).ConfigureAwait(false);
                }
            }

            string deleteDbQueryText =
                                        "IF EXISTS (SELECT name FROM master.dbo.sysdatabases " + $"WHERE name = N'{dbName.Replace("'", "''")}') DROP DATABASE [{dbName.Replace("]", "]]")}];";

            using (var connection = new SqlConnection(masterDbConnectionString))
            {
                await connection.OpenAsync(cancelToken).ConfigureAwait(false);
                await this.ExecuteNonQueryAsync(
                    connection,
                    new Query { Text = deleteDbQueryText, CancelAsyncToken = cancelToken }).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Gets the compatibility level.
        /// </summary>
        /// <returns>This database object's compatibility level against the configured database.</returns>
        /// <exception cref="T:System.InvalidOperationException">If a connection to the database wasn't successful.</exception>
        public SqlServerVersion GetCompatibilityLevel()
        {
            // Always reads the configured database; there is no name argument.
            var dbName = this.DbConn.Database;

            const string Sql = "SELECT [compatibility_level]" + " FROM [sys].[databases] " + "WHERE [name] = @name";

            // compatibility_level is a tinyint, so it is read as a byte and then cast to the enum.
            return (SqlServerVersion)this.ExecuteScalar<byte>(
                       Sql,
                       new SqlParameter("@name", dbName));
        }

        /// <summary>
        /// Determines whether the specified table name exists.
        /// </summary>
        /// <param name="tableName">Name of the table.</param>
        /// <returns>
        /// <c>true</c> if the specified table name exists; otherwise, <c>false</c>.
        /// </returns>
        /// <exception cref="System.ArgumentNullException"><paramref name="tableName" /> is <c>null</c>.</exception>
        /// <exception cref="T:System.InvalidOperationException">If a connection to the database wasn't successful.</exception>
        public override bool TableExists(string tableName)
        {
            // Whitespace-only names are rejected with the same exception as null.
            if (string.IsNullOrWhiteSpace(tableName))
            {
                throw new ArgumentNullException(nameof(tableName));
            }

            using (var con = this.CreateConnection())
            {
                // The restriction array is catalog, schema, table; the nulls match any catalog and
                // schema, so a table name in any schema counts.
                var dataTable = con.GetSchema("TABLES", new[] { null, null, tableName });
                return dataTable.Rows.Count > 0;
            }
        }
    }
}
