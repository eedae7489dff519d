/*
 * Adds SQL Server-only features to the generic query executors. Extension methods check that the
 * executor's database is an ISqlServerDatabase and otherwise throw MustBeMsSqlServerDatabase.
 * BulkCopyQueryExecutor is a fluent builder whose settings are stored in fields and applied only
 * when Execute or ExecuteAsync builds the SqlBulkCopy. SqlServerAdminExecutor forwards pool and
 * compatibility calls to the database.
 */
using System;
using System.ComponentModel;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Data.SqlClient;

namespace VELMELIA.GenUtils.Sql.SqlServer
{
    public static class SqlServerExtensions
    {
        #region Methods

        public static BulkCopyQueryExecutor AsBulkCopy(this QueryExecutor qex)
        {
            var database = qex.Database as ISqlServerDatabase;
            if (database != null)
            {
                return new BulkCopyQueryExecutor(database);
            }

            throw new MustBeMsSqlServerDatabase("Bulk Copy can only be used on an ISqlServerDatabase implementation.");
        }

        /// <summary>
        /// Inside a transaction, the bulk copy must reuse the executor's own connection and
        /// transaction, so the database, transaction and connection must all be the SQL Server
        /// types. Any other type throws, and all three failures give the same message.
        /// </summary>
        public static BulkCopyQueryExecutor AsBulkCopy(this TransactionQueryExecutor tex)
        {
            var database = tex.Database as ISqlServerDatabase;
            if (database == null)
            {
                throw new MustBeMsSqlServerDatabase("Bulk Copy can only be used on an ISqlServerDatabase implementation.");
            }

            var transaction = tex.DbTransaction as SqlTransaction;
            if (transaction == null)
            {
                throw new MustBeMsSqlServerDatabase("Bulk Copy can only be used on an ISqlServerDatabase implementation.");
            }

            var connection = tex.DbConnection as SqlConnection;
            if (connection == null)
            {
                throw new MustBeMsSqlServerDatabase("Bulk Copy can only be used on an ISqlServerDatabase implementation.");
            }

            return new BulkCopyQueryExecutor(database).WithTransaction(transaction).WithConnection(connection);
        }

        public static SqlServerAdminExecutor AsSqlServerAdmin(this QueryExecutor qex)
        {
            var database = qex.Database as ISqlServerDatabase;
            if (database != null)
            {
                return new SqlServerAdminExecutor(database);
            }

            throw new MustBeMsSqlServerDatabase("SqlServerAdmin can only be used on an ISqlServerDatabase implementation.");
        }
        #endregion Methods
    }

    /// <summary>
    /// All settings are optional and can be chained in any order before Execute. The builder keeps
    /// its state afterwards, so repeated Execute calls reuse the same settings.
    /// </summary>
    public sealed class BulkCopyQueryExecutor
    {
        #region Constructors

        internal BulkCopyQueryExecutor(ISqlServerDatabase database)
        {
            Database = database;
        }

        #endregion Constructors

        #region Methods

        public BulkCopyQueryExecutor AddColumnMapping(string sourceColumn, string destinationColumn)
        {
            // Keyed by source column, so mapping the same source twice keeps only the last
            // destination.
            ColumnNappings[sourceColumn] = destinationColumn;
            return this;
        }

        /// <summary>
        /// Hidden from editor completion so the fluent With methods stand out. Behaviour stays that
        /// of object.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public override bool Equals(object obj)
        {
            return base.Equals(obj);
        }

        public void Execute(System.Data.DataTable dataSource)
        {
            // Without a connection from a transaction executor, the database supplies the
            // connection and the builder's timeout is passed along. With one, the copy runs on
            // that connection.
            Func<SqlConnection, SqlBulkCopy> bulkCopyCreator = GetBulkCopyCreator();

            if (sqlConnection == null)
            {
                Database.BulkCopy(bulkCopyCreator, dataSource, this.commandTimeout);
            }
            else
            {
                Database.BulkCopy(bulkCopyCreator, dataSource, sqlConnection);
            }
        }

        public void Execute(System.Data.IDataReader dataSource)
        {
            Func<SqlConnection, SqlBulkCopy> bulkCopyCreator = GetBulkCopyCreator();

            if (sqlConnection == null)
            {
                Database.BulkCopy(bulkCopyCreator, dataSource, this.commandTimeout);
            }
            else
            {
                Database.BulkCopy(bulkCopyCreator, dataSource, sqlConnection);
            }
        }

        public async Task ExecuteAsync(System.Data.DataTable dataSource)
        {
            Func<SqlConnection, SqlBulkCopy> bulkCopyCreator = GetBulkCopyCreator();

            if (sqlConnection == null)
            {
                await Database.BulkCopyAsync(bulkCopyCreator, dataSource, this.cancelToken, this.commandTimeout).ConfigureAwait(false);
            }
            else
            {
                await Database.BulkCopyAsync(bulkCopyCreator, dataSource, sqlConnection, cancelToken).ConfigureAwait(false);
            }
        }

        public async Task ExecuteAsync(System.Data.IDataReader dataSource)
        {
            Func<SqlConnection, SqlBulkCopy> bulkCopyCreator = GetBulkCopyCreator();

            if (sqlConnection == null)
            {
                await Database.BulkCopyAsync(bulkCopyCreator, dataSource, this.cancelToken, this.commandTimeout).ConfigureAwait(false);
            }
            else
            {
                await Database.BulkCopyAsync(bulkCopyCreator, dataSource, sqlConnection, cancelToken).ConfigureAwait(false);
            }
        }

        [EditorBrowsable(EditorBrowsableState.Never)]
        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        [EditorBrowsable(EditorBrowsableState.Never)]
        public override string ToString()
        {
            return base.ToString();
        }

        public BulkCopyQueryExecutor WithBatchSize(int size)
        {
            // A negative size is turned into 0 when the SqlBulkCopy is built, and 0 makes
            // SqlBulkCopy send all rows as one batch.
            batchSize = size;
            return this;
        }

        public BulkCopyQueryExecutor WithBulkCopyOptions(SqlBulkCopyOptions options)
        {
            bulkCopyOptions = options;
            return this;
        }

        public BulkCopyQueryExecutor WithCancellationToken(CancellationToken cancelAsyncToken)
        {
            cancelToken = cancelAsyncToken;
            return this;
        }

        public BulkCopyQueryExecutor WithDestinationTableName(string tableName)
        {
            destinationTableName = tableName;
            return this;
        }

        public BulkCopyQueryExecutor WithEnableStreaming(bool enabled)
        {
            enableStreaming = enabled;
            return this;
        }

        /// <summary>
        /// Both values are needed: the handler is attached only when numberOfRows is above zero and
        /// receiver is not null.
        /// </summary>
        public BulkCopyQueryExecutor WithNotification(int numberOfRows, SqlRowsCopiedEventHandler receiver)
        {
            notifyAfter = numberOfRows;
            subscriber = receiver;
            return this;
        }

        public BulkCopyQueryExecutor WithTimeout(int timeout)
        {
            commandTimeout = timeout;
            return this;
        }

        internal BulkCopyQueryExecutor WithConnection(SqlConnection connection)
        {
            sqlConnection = connection;
            return this;
        }

        internal BulkCopyQueryExecutor WithTransaction(SqlTransaction transaction)
        {
            dbTransaction = transaction;
            return this;
        }

        /// <summary>
        /// The lambda reads the builder's fields when it runs, not when it is created, so it always
        /// uses the settings current at that moment. A negative timeout becomes 0, which
        /// SqlBulkCopy treats as no time limit.
        /// </summary>
        private Func<SqlConnection, SqlBulkCopy> GetBulkCopyCreator()
        {
            return
                (SqlConnection connectionToUse) =>
                {
                    var copy = new SqlBulkCopy(connectionToUse, bulkCopyOptions, dbTransaction)
                    {
                        DestinationTableName = destinationTableName,
                        BatchSize = batchSize < 0 ? 0 : batchSize,
                        BulkCopyTimeout = commandTimeout < 0 ? 0 : commandTimeout,
                        EnableStreaming = enableStreaming
                    };

                    foreach (var nApping in ColumnNappings)
                    {
                        copy.ColumnMappings.Add(nApping.Key, nApping.Value);
                    }

                    if (notifyAfter > default(int) && subscriber != null)
                    {
                        copy.NotifyAfter = notifyAfter;
                        copy.SqlRowsCopied += subscriber;
                    }

                    return copy;
                };
        }

        #endregion Methods

        #region Fields

        private readonly ISqlServerDatabase Database;
        private readonly System.Collections.Generic.IDictionary<string, string> ColumnNappings =
            new System.Collections.Generic.Dictionary<string, string>();
        private int batchSize;
        private SqlBulkCopyOptions bulkCopyOptions;
        private SqlTransaction dbTransaction;
        private string destinationTableName;
        private bool enableStreaming;
        private int notifyAfter;
        private SqlConnection sqlConnection;
        private SqlRowsCopiedEventHandler subscriber;
        private CancellationToken cancelToken = CancellationToken.None;
        /// <summary>
        /// Starts at the shared query default, so a bulk copy without WithTimeout uses the same
        /// timeout as ordinary queries.
        /// </summary>
        private int commandTimeout = Query.DefaultCommandTimeout;

        #endregion Fields
    }

    /// <summary>
    /// Extends the generic admin executor with SQL Server-only calls, keeping a typed reference
    /// alongside the base-class one.
    /// </summary>
    public sealed class SqlServerAdminExecutor : AdminQueryExecutor
    {
        #region Constructors

        internal SqlServerAdminExecutor(ISqlServerDatabase sqlServerDatabse)
            : base(sqlServerDatabse)
        {
            this.SqlServerDatabse = sqlServerDatabse;
        }

        #endregion Constructors

        #region Methods

        public void ClearAllPools()
        {
            SqlServerDatabse.ClearAllPools();
        }

        public SqlServerVersion GetCompatibilityLevel()
        {
            return SqlServerDatabse.GetCompatibilityLevel();
        }

        #endregion Methods

        #region Fields

        private readonly ISqlServerDatabase SqlServerDatabse;

        #endregion Fields
    }
}
