using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Data.SqlClient;
using VELMELIA.GenUtils.Sql;
using VELMELIA.GenUtils.Sql.SqlServer;

namespace IXVARO.EdaRepository.Tests
{
    /// <summary>
    /// Test double for the case database: records each command the repositories send (text and
    /// parameters) and answers from result tables queued by the test, read through a
    /// DataTableReader the same way the SQL layer reads a server's reader. Bulk copies are read
    /// row by row from the data reader the repository hands over, as SqlBulkCopy reads it.
    /// </summary>
    internal sealed class FakeCaseDatabase : ISqlServerDatabase
    {
        /// <summary>
        /// Every query and non-query in the order sent. Bulk copies are kept apart in BulkCopies.
        /// </summary>
        public readonly List<Query> Commands = new List<Query>();
        /// <summary>
        /// Each entry answers one query, taken in order. The array holds that query's result sets,
        /// one table each.
        /// </summary>
        public readonly Queue<DataTable[]> Results = new Queue<DataTable[]>();
        /// <summary>
        /// Per bulk copy: the destination name as the repository set it, the column mappings, and
        /// each row's values as read.
        /// </summary>
        public readonly List<(string Table, List<(string Source, string Destination)> Mappings, List<object[]> Rows)> BulkCopies
            = new List<(string, List<(string, string)>, List<object[]>)>();

        /// <summary>
        /// The real SQL Server parameter creator, so parameter names and values match what the
        /// repositories would send to a server.
        /// </summary>
        public IQueryParameterCreator ParameterCreator { get; } = new SqlServerParameterCreator();

        public static DataTable Table(params (string Name, Type Type)[] columns)
        {
            var table = new DataTable();
            foreach (var c in columns) table.Columns.Add(c.Name, c.Type);
            return table;
        }

        /// <summary>
        /// One row and one column typed after the value. A null value throws here, since its type
        /// cannot be taken.
        /// </summary>
        public static DataTable Scalar(object value)
        {
            var table = Table(("Value", value.GetType()));
            table.Rows.Add(value);
            return table;
        }

        private DbDataReader NextReader(Query query)
        {
            Commands.Add(query);
            // With nothing queued, an empty table with no columns is read. Read is then false at
            // once, so collections come back empty and scalars default.
            var tables = Results.Count > 0 ? Results.Dequeue() : new[] { new DataTable() };
            var set = new DataSet();
            // A DataTable can belong to only one DataSet. Copying avoids that exception and leaves
            // the test's tables untouched.
            foreach (var t in tables) set.Tables.Add(t.Copy());
            // Several tables become several result sets in one reader, like a batch with more than
            // one SELECT.
            return set.CreateDataReader();
        }

        public IList<T> ExecuteCollection<T>(Query<T> query)
        {
            using (var reader = NextReader(query))
            {
                var list = new List<T>();
                while (reader.Read()) list.Add(query.Parser(reader));
                return list;
            }
        }

        public T ExecuteScalar<T>(Query<T> query)
        {
            using (var reader = NextReader(query))
            {
                // No row gives default(T), much as ExecuteScalar on a server returns null for an
                // empty result.
                if (!reader.Read()) return default(T);
                // A parser, when the query has one, takes precedence over reading column 0.
                if (query.Parser != null) return query.Parser(reader);
                var value = reader.GetValue(0);
                // DBNull gives default(T). Otherwise ChangeType lets, for example, an int column
                // answer a long query, and it throws on types it cannot convert.
                return value is DBNull ? default(T) : (T)Convert.ChangeType(value, typeof(T));
            }
        }

        public int ExecuteNonQuery(Query query)
        {
            Commands.Add(query);
            // This does not go through NextReader. The first cell of the first queued table is the
            // affected-row count, and it is dequeued, so queue a result only where the code reads
            // that count.
            return Results.Count > 0 ? Convert.ToInt32(Results.Dequeue()[0].Rows[0][0]) : 0;
        }

        /// <summary>
        /// The creator gets a connection that is never opened, and the timeout is ignored. Only the
        /// mappings and destination name are taken from the SqlBulkCopy.
        /// </summary>
        public void BulkCopy(Func<SqlConnection, SqlBulkCopy> sqlBulkCopyCreator, IDataReader dataSource, int timeout = -1)
        {
            using (var bulk = sqlBulkCopyCreator(new SqlConnection()))
            {
                // The mappings are captured before any row is read, because they decide which
                // columns are taken.
                var mappings = bulk.ColumnMappings.Cast<SqlBulkCopyColumnMapping>()
                    .Select(m => (m.SourceColumn, m.DestinationColumn)).ToList();
                // With mappings, SqlBulkCopy looks each source column up by name; without, it reads
                // the columns by ordinal, leaving out column 0, the table's identity column, which
                // it does not send unless KeepIdentity is set.
                var ordinals = mappings.Count > 0
                    ? mappings.Select(m => dataSource.GetOrdinal(m.SourceColumn)).ToList()
                    : Enumerable.Range(0, dataSource.FieldCount).ToList();
                // Values are copied out row by row, since the reader moves on with each Read.
                var rows = new List<object[]>();
                while (dataSource.Read())
                {
                    // Without mappings, column 0 is stored as null rather than dropped. The
                    // remaining columns keep their ordinals, which tests use as array indices,
                    // such as r[5].
                    rows.Add(ordinals.Select(o => mappings.Count > 0 || o > 0 ? dataSource.GetValue(o) : null).ToArray());
                }
                BulkCopies.Add((bulk.DestinationTableName, mappings, rows));
            }
        }

        public void BulkCopy(Func<SqlConnection, SqlBulkCopy> sqlBulkCopyCreator, DataTable dataSource, int timeout = -1)
            => BulkCopy(sqlBulkCopyCreator, dataSource.CreateDataReader(), timeout);

        /// <summary>
        /// The connection is ignored: one shared queue and log serve every connection.
        /// </summary>
        public IList<T> ExecuteCollection<T>(DbConnection connection, Query<T> query) => ExecuteCollection(query);
        public T ExecuteScalar<T>(DbConnection connection, Query<T> query) => ExecuteScalar(query);
        public int ExecuteNonQuery(DbConnection connection, Query query) => ExecuteNonQuery(query);

        // Not used by the repository calls under test.
        public DbConnection CreateConnection(int connectionTimeout) => throw new NotSupportedException();
        public DbConnection CreateConnection(bool ignoreDatabase = false, int connectionTimeout = -1) => throw new NotSupportedException();
        public Task<DbConnection> CreateConnectionAsync(int connectionTimeout) => throw new NotSupportedException();
        public Task<DbConnection> CreateConnectionAsync(bool ignoreDatabase = false, int connectionTimeout = -1) => throw new NotSupportedException();
        public Task<DbConnection> CreateConnectionAsync(CancellationToken cancelToken, bool ignoreDatabase = false, int connectionTimeout = -1) => throw new NotSupportedException();
        public IList<T> ExecuteCollection<T>(string query, params DbParameter[] dbParameters) => throw new NotSupportedException();
        public Task<IList<T>> ExecuteCollectionAsync<T>(Query<T> query) => throw new NotSupportedException();
        public Task<IList<T>> ExecuteCollectionAsync<T>(string query, params DbParameter[] dbParameters) => throw new NotSupportedException();
        public Task<IList<T>> ExecuteCollectionAsync<T>(DbConnection connection, Query<T> query) => throw new NotSupportedException();
        public int ExecuteNonQuery(string query, params DbParameter[] dbParameters) => throw new NotSupportedException();
        public Task<int> ExecuteNonQueryAsync(Query query) => throw new NotSupportedException();
        public Task<int> ExecuteNonQueryAsync(string query, params DbParameter[] dbParameters) => throw new NotSupportedException();
        public Task<int> ExecuteNonQueryAsync(DbConnection connection, Query query) => throw new NotSupportedException();
        public T ExecuteScalar<T>(string query, params DbParameter[] dbParameters) => throw new NotSupportedException();
        public Task<T> ExecuteScalarAsync<T>(Query<T> query) => throw new NotSupportedException();
        public Task<T> ExecuteScalarAsync<T>(string query, params DbParameter[] dbParameters) => throw new NotSupportedException();
        public Task<T> ExecuteScalarAsync<T>(DbConnection connection, Query<T> query) => throw new NotSupportedException();
        public void ExecuteTransaction(Action<TransactionQueryExecutor> queries, bool ignoreDatabase = false) => throw new NotSupportedException();
        public T ExecuteTransaction<T>(Func<TransactionQueryExecutor, T> queries, bool ignoreDatabase = false) => throw new NotSupportedException();
        public Task<T> ExecuteTransactionAsync<T>(Func<TransactionQueryExecutor, Task<T>> queries, bool ignoreDatabase = false) => throw new NotSupportedException();
        public Task ExecuteTransactionAsync(Func<TransactionQueryExecutor, Task> queries, bool ignoreDatabase = false) => throw new NotSupportedException();
        public void CreateDatabase(string databaseName = null, int growthFactorMb = 0) => throw new NotSupportedException();
        public Task CreateDatabaseAsync(string databaseName = null, int growthFactorMb = 0) => throw new NotSupportedException();
        public Task CreateDatabaseAsync(CancellationToken cancelToken, string databaseName = null, int growthFactorMb = 0) => throw new NotSupportedException();
        public bool DatabaseExists(string databaseName = null) => throw new NotSupportedException();
        public Task<bool> DatabaseExistsAsync(string databaseName = null) => throw new NotSupportedException();
        public Task<bool> DatabaseExistsAsync(CancellationToken cancelToken, string databaseName = null) => throw new NotSupportedException();
        public void DeleteDatabase(bool forceUsersOff) => throw new NotSupportedException();
        public void DeleteDatabase(string databaseName, bool forceUsersOff) => throw new NotSupportedException();
        public Task DeleteDatabaseAsync(bool forceUsersOff) => throw new NotSupportedException();
        public Task DeleteDatabaseAsync(string databaseName, bool forceUsersOff) => throw new NotSupportedException();
        public Task DeleteDatabaseAsync(string databaseName, bool forceUsersOff, CancellationToken cancelToken) => throw new NotSupportedException();
        public bool TableExists(string tableName) => throw new NotSupportedException();
        public bool TablePopulated(string tableName, string schemaName = "dbo") => throw new NotSupportedException();
        public Task<bool> TablePopulatedAsync(string tableName, string schemaName = "dbo") => throw new NotSupportedException();
        public DbConnectionTestResult TestConnection(bool dontVerifyDatabaseExists = false, int connectionTimeout = -1) => throw new NotSupportedException();
        public Task<DbConnectionTestResult> TestConnectionAsync(bool dontVerifyDatabaseExists = false, int connectionTimeout = -1) => throw new NotSupportedException();
        public void BulkCopy(Func<SqlConnection, SqlBulkCopy> sqlBulkCopyCreator, DataTable dataSource, SqlConnection connection) => throw new NotSupportedException();
        public void BulkCopy(Func<SqlConnection, SqlBulkCopy> sqlBulkCopyCreator, IDataReader dataSource, SqlConnection connection) => throw new NotSupportedException();
        public Task BulkCopyAsync(Func<SqlConnection, SqlBulkCopy> sqlBulkCopyCreator, DataTable dataSource, int timeout = -1) => throw new NotSupportedException();
        public Task BulkCopyAsync(Func<SqlConnection, SqlBulkCopy> sqlBulkCopyCreator, IDataReader dataSource, int timeout = -1) => throw new NotSupportedException();
        public Task BulkCopyAsync(Func<SqlConnection, SqlBulkCopy> sqlBulkCopyCreator, DataTable dataSource, SqlConnection connection) => throw new NotSupportedException();
        public Task BulkCopyAsync(Func<SqlConnection, SqlBulkCopy> sqlBulkCopyCreator, IDataReader dataSource, SqlConnection connection) => throw new NotSupportedException();
        public Task BulkCopyAsync(Func<SqlConnection, SqlBulkCopy> sqlBulkCopyCreator, DataTable dataSource, CancellationToken cancelToken, int timeout = -1) => throw new NotSupportedException();
        public Task BulkCopyAsync(Func<SqlConnection, SqlBulkCopy> sqlBulkCopyCreator, IDataReader dataSource, CancellationToken cancelToken, int timeout = -1) => throw new NotSupportedException();
        public Task BulkCopyAsync(Func<SqlConnection, SqlBulkCopy> sqlBulkCopyCreator, DataTable dataSource, SqlConnection connection, CancellationToken cancelToken) => throw new NotSupportedException();
        public Task BulkCopyAsync(Func<SqlConnection, SqlBulkCopy> sqlBulkCopyCreator, IDataReader dataSource, SqlConnection connection, CancellationToken cancelToken) => throw new NotSupportedException();
        public void ClearAllPools() => throw new NotSupportedException();
        public SqlServerVersion GetCompatibilityLevel() => throw new NotSupportedException();
    }
}
