namespace VELMELIA.GenUtils.Sql
{
    using System;
    using System.Data.Common;
    using System.Diagnostics.CodeAnalysis;

    /// <summary>
    /// Start Point for the FluentQuery.
    /// </summary>
    public static class QueryStart
    {
        /// <summary>
        /// Configures defaults related to queries.
        /// </summary>
        public static QueryDefaultSettings Defaults => QueryDefaultSettings.Singleton;

        /// <summary>
        /// Sets the database for the query to be executed on.
        /// </summary>
        /// <param name="connector">The database connection information.</param>
        /// <returns>The <see cref="QueryExecutor" />.</returns>
        /// <exception cref="ArgumentNullException">The connector was <c>null</c>.</exception>
        public static QueryExecutor WithDatabase(DbConnector connector)
        {
            // Checked here so a null connector fails at the fluent entry point rather than later
            // inside the database constructor.
            if (connector == null)
            {
                throw new ArgumentNullException(nameof(connector));
            }

            // Each call wraps the connector in a new SqlDatabase, so executors from separate calls
            // share no instance state.
            return new QueryExecutor(new SqlDatabase(connector));
        }

        /// <summary>
        /// Sets the database connection.
        /// </summary>
        /// <param name="database">The database.</param>
        /// <returns>The <see cref="QueryExecutor" />.</returns>
        /// <exception cref="ArgumentNullException">The database was <c>null</c>.</exception>
        public static QueryExecutor WithDatabase(ICrudDatabase database)
        {
            // Any ICrudDatabase implementation is accepted, which lets callers supply their own
            // database object.
            if (database == null)
            {
                throw new ArgumentNullException(nameof(database));
            }

            return new QueryExecutor(database);
        }

        /// <summary>
        /// Internal only: binds an executor to a transaction and connection the caller already
        /// owns, so this class opens and disposes neither.
        /// </summary>
        internal static TransactionQueryExecutor AsInternalTransaction(
            ICrudDatabase database,
            DbTransaction transaction,
            DbConnection connection)
            => new TransactionQueryExecutor(database, transaction, connection);
    }
}
