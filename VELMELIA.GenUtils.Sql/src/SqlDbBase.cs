/*
 * Provides the shared ADO.NET execution layer that concrete database classes build on: subclasses
 * supply connection creation and database administration, and this base turns a Query into a
 * command, runs it through Retryable and maps the reader into a list or a single value. Overloads
 * that take only a Query or SQL text open their own connection and dispose it afterwards;
 * overloads that take a DbConnection leave its lifetime to the caller. Transaction helpers open
 * one connection and one transaction, then hand the user's delegate an executor bound to both. A
 * static NLog logger, set up once when the type is first used, traces the text of every command.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using VELMELIA.GenUtils.Sql.InternalUtility;
using NLog;

namespace VELMELIA.GenUtils.Sql
{
    /// <summary>
    /// Implements the provider-neutral half of IDatabase and ICrudDatabase; the abstract members at
    /// the end of the class are what a concrete provider must supply.
    /// </summary>
    public abstract class SqlDbBase : IDatabase, ICrudDatabase
    {
        #region Constructors

        protected SqlDbBase()
        {
            
        }
        
        /// <summary>
        /// Runs once, before the first use of the type, so every later call of InitializeDbCommand
        /// sees traceLogger already decided.
        /// </summary>
        static SqlDbBase()
        {
            InitializeTraceLogging();
        }

        #endregion Constructors
        
        #region IDatabase Methods
        
        public DbConnection CreateConnection(int connectionTimeout)
        {
            return CreateConnection(false, connectionTimeout);
        }

        public async Task<DbConnection> CreateConnectionAsync(int connectionTimeout)
        {
            return await CreateConnectionAsync(false, connectionTimeout).ConfigureAwait(false);
        }

        public async Task<DbConnection> CreateConnectionAsync(bool ignoreDatabase = false, int connectionTimeout = -1)
        {
            // Passes CancellationToken.None, so this overload cannot be cancelled once the
            // connection attempt starts.
            return await CreateConnectionAsync(CancellationToken.None, ignoreDatabase, connectionTimeout);
        }

        public async Task CreateDatabaseAsync(string databaseName = null, int growthFactorMb = 0)
        {
            await CreateDatabaseAsync(CancellationToken.None, databaseName, growthFactorMb);
        }

        public async Task<bool> DatabaseExistsAsync(string databaseName = null)
        {
            return await DatabaseExistsAsync(CancellationToken.None, databaseName);
        }

        public void DeleteDatabase(bool forceUsersOff)
        {
            // A null name is handed to the abstract overload, which decides what null means for
            // the database to delete.
            DeleteDatabase(null, forceUsersOff);
        }

        public async Task DeleteDatabaseAsync(bool forceUsersOff)
        {
            await DeleteDatabaseAsync(null, forceUsersOff).ConfigureAwait(false);
        }

        public async Task DeleteDatabaseAsync(string databaseName, bool forceUsersOff)
        {
            await DeleteDatabaseAsync(databaseName, forceUsersOff, CancellationToken.None);
        }

        /// <summary>
        /// The connection is opened for this one query and disposed when the list is complete, so
        /// the reader never outlives it. NonDatabaseQuery is passed as ignoreDatabase, letting
        /// server-level statements run without connecting to the configured database.
        /// </summary>
        public IList<T> ExecuteCollection<T>(Query<T> query)
        {
            using (var connection = CreateConnection(query.NonDatabaseQuery, query.CommandTimeout))
            {
                return this.ExecuteCollection(connection, query);
            }
        }

        public IList<T> ExecuteCollection<T>(string query, params DbParameter[] dbParameters)
        {
            return ExecuteCollection(new Query<T>() { Text = query, Parameters = dbParameters });
        }

        /// <summary>
        /// Uses the query's own Parser when set, otherwise a default parser for T.
        /// GetDefaultResultParser throws NoResultParserException if no default parser exists for T.
        /// </summary>
        public IList<T> ExecuteCollection<T>(DbConnection connection, Query<T> query)
        {
            var transformer = CreateListTransformer(query.Parser ?? GetDefaultResultParser<T>(), query.EstimatedNumberOfItemsReturned);
            return ExecuteInternal(connection, query, transformer);
        }

        public async Task<IList<T>> ExecuteCollectionAsync<T>(Query<T> query)
        {
            using (var connection = await CreateConnectionAsync(
                query.CancelAsyncToken,
                query.NonDatabaseQuery,
                query.CommandTimeout).ConfigureAwait(false))
            {
                return
                    await ExecuteCollectionAsync(connection, query).ConfigureAwait(false);
            }
        }

        public async Task<IList<T>> ExecuteCollectionAsync<T>(string query, params DbParameter[] dbParameters)
        {
            return await ExecuteCollectionAsync(new Query<T>() { Text = query, Parameters = dbParameters }).ConfigureAwait(false);
        }

        public async Task<IList<T>> ExecuteCollectionAsync<T>(DbConnection connection, Query<T> query)
        {
            // The query's cancel token is captured by the transformer, so cancellation can stop
            // the row loop as well as the command execution.
            var asyncTransformer = CreateAsyncListTransformer(
                query.Parser ?? GetDefaultResultParser<T>(),
                query.EstimatedNumberOfItemsReturned,
                query.CancelAsyncToken);

            return await ExecuteInternalAsync(
                connection,
                query,
                asyncTransformer).ConfigureAwait(false);
        }

        public int ExecuteNonQuery(Query query)
        {
            using (var connection = CreateConnection(query.NonDatabaseQuery, query.CommandTimeout))
            {
                return ExecuteNonQuery(connection, query);
            }
        }

        public int ExecuteNonQuery(string query, params DbParameter[] dbParameters)
        {
            return ExecuteNonQuery(new Query() { Text = query, Parameters = dbParameters });
        }

        public int ExecuteNonQuery(DbConnection connection, Query query)
        {
            // The lambda creates its own command, so each invocation of it by Retryable starts
            // from a fresh command. The query supplies the retry decision, the wait between
            // attempts and the error logging.
            var result = Retryable.Execute(
                () =>
                {
                    using (var command = connection.CreateCommand())
                    {
                        try
                        {
                            InitializeDbCommand(command, query);
                            return command.ExecuteNonQuery();
                        }
                        finally
                        {
                            // Detaches the query's parameter objects in every outcome, so the same
                            // DbParameter instances can be added to another command on a retry or
                            // a later call. Some providers reject a parameter that another
                            // command's collection still holds.
                            command.Parameters.Clear();
                        }
                    }
                },
                query.RetryEvaluator,
                query.RetryWaitTimeProvider,
                query.RetryErrorLogger);

            return result;
        }

        public async Task<int> ExecuteNonQueryAsync(Query query)
        {
            using (var connection = await CreateConnectionAsync(
                query.CancelAsyncToken,
                query.NonDatabaseQuery,
                query.CommandTimeout).ConfigureAwait(false))
            {
                return
                    await
                    ExecuteNonQueryAsync(connection, query).ConfigureAwait(false);
            }
        }

        public async Task<int> ExecuteNonQueryAsync(string query, params DbParameter[] dbParameters)
        {
            return await ExecuteNonQueryAsync(new Query<int>() { Text = query, Parameters = dbParameters }).ConfigureAwait(false);
        }

        public async Task<int> ExecuteNonQueryAsync(DbConnection connection, Query query)
        {
            var result = await Retryable.ExecuteAsync(
                async () =>
                {
                    using (var command = connection.CreateCommand())
                    {
                        try
                        {
                            InitializeDbCommand(command, query);
                            return
                                await
                                command.ExecuteNonQueryAsync(query.CancelAsyncToken)
                                       .ConfigureAwait(false);
                        }
                        finally
                        {
                            command.Parameters.Clear();
                        }
                    }
                },
                query.RetryEvaluator,
                query.RetryWaitTimeProvider,
                query.RetryErrorLogger);

            return result;
        }

        /// <summary>
        /// Only the first row's value is parsed. An empty result gives default(T), for example 0
        /// for int.
        /// </summary>
        public T ExecuteScalar<T>(Query<T> query)
        {
            using (var connection = CreateConnection(query.NonDatabaseQuery, query.CommandTimeout))
            {
                return this.ExecuteScalar(connection, query);
            }
        }

        public T ExecuteScalar<T>(string query, params DbParameter[] dbParameters)
        {
            return ExecuteScalar(new Query<T>() { Text = query, Parameters = dbParameters });
        }

        public T ExecuteScalar<T>(DbConnection connection, Query<T> query)
        {
            var transformer = CreateScalarTransformer(query.Parser ?? GetDefaultResultParser<T>());
            return ExecuteInternal(connection, query, transformer);
        }

        public async Task<T> ExecuteScalarAsync<T>(Query<T> query)
        {
            using (var connection = await CreateConnectionAsync(query.NonDatabaseQuery, query.CommandTimeout).ConfigureAwait(false))
            {
                return
                    await ExecuteScalarAsync(connection, query).ConfigureAwait(false);
            }
        }

        public async Task<T> ExecuteScalarAsync<T>(string query, params DbParameter[] dbParameters)
        {
            return await ExecuteScalarAsync(new Query<T>() { Text = query, Parameters = dbParameters }).ConfigureAwait(false);
        }

        public async Task<T> ExecuteScalarAsync<T>(DbConnection connection, Query<T> query)
        {
            var asyncTransform = CreateAsyncScalarTransformer(query.Parser ?? GetDefaultResultParser<T>(), query.CancelAsyncToken);
            return
                await ExecuteInternalAsync(connection, query, asyncTransform).ConfigureAwait(false);
        }

        /// <summary>
        /// The delegate runs against an executor that shares this connection and transaction.
        /// Commit happens only if the delegate returns normally. Any exception rolls the
        /// transaction back and is rethrown unchanged, and the connection is disposed either way.
        /// </summary>
        public void ExecuteTransaction(Action<TransactionQueryExecutor> queries, bool ignoreDatabase = false)
        {
            using (var connection = CreateConnection(ignoreDatabase))
            {
                using (var transaction = connection.BeginTransaction())
                {
                    try
                    {
                        queries(QueryStart.AsInternalTransaction(this, transaction, connection));
                        transaction.Commit();
                    }
                    catch
                    {
                        transaction.Rollback();
                        throw;
                    }
                }
            }
        }

        public T ExecuteTransaction<T>(Func<TransactionQueryExecutor, T> queries, bool ignoreDatabase = false)
        {
            using (var connection = CreateConnection(ignoreDatabase))
            {
                using (var transaction = connection.BeginTransaction())
                {
                    try
                    {
                        var result = queries(QueryStart.AsInternalTransaction(this, transaction, connection));
                        transaction.Commit();
                        return result;
                    }
                    catch
                    {
                        transaction.Rollback();
                        throw;
                    }
                }
            }
        }

        /// <summary>
        /// Commit waits until the delegate's task has completed, so every awaited query inside it
        /// runs under the transaction. A faulted task rolls back just as a synchronous throw would.
        /// </summary>
        public async Task<T> ExecuteTransactionAsync<T>(Func<TransactionQueryExecutor, Task<T>> queries, bool ignoreDatabase = false)
        {
            using (var connection = await CreateConnectionAsync(ignoreDatabase))
            {
                using (var transaction = connection.BeginTransaction())
                {
                    try
                    {
                        var result = await queries(QueryStart.AsInternalTransaction(this, transaction, connection));
                        transaction.Commit();
                        return result;
                    }
                    catch
                    {
                        transaction.Rollback();
                        throw;
                    }
                }
            }
        }

        public async Task ExecuteTransactionAsync(Func<TransactionQueryExecutor, Task> queries, bool ignoreDatabase = false)
        {
            using (var connection = await CreateConnectionAsync(ignoreDatabase))
            {
                using (var transaction = connection.BeginTransaction())
                {
                    try
                    {
                        await queries(QueryStart.AsInternalTransaction(this, transaction, connection));
                        transaction.Commit();
                    }
                    catch
                    {
                        transaction.Rollback();
                        throw;
                    }
                }
            }
        }

        /// <summary>
        /// Blank names throw ArgumentNullException, even when the value is whitespace and not null.
        /// </summary>
        public virtual bool TablePopulated(string tableName, string schemaName = "dbo")
        {
            if (String.IsNullOrWhiteSpace(tableName))
            {
                throw new ArgumentNullException("tableName");
            }

            if (String.IsNullOrWhiteSpace(schemaName))
            {
                throw new ArgumentNullException("schemaName");
            }

            // Each name is bracket-quoted with every ] doubled, so it stays one identifier. For
            // example, the table a]b in schema dbo becomes [dbo].[a]]b]. The statement returns 1
            // if at least one row exists, otherwise 0.
            var sqlTemplate = "IF EXISTS (SELECT TOP 1 1 FROM [" + schemaName.Replace("]", "]]") + "].[" + tableName.Replace("]", "]]") + "]) SELECT 1 ELSE SELECT 0";
            return this.ExecuteScalar<int>(sqlTemplate) == 1;
        }

        public virtual async Task<bool> TablePopulatedAsync(string tableName, string schemaName = "dbo")
        {
            if (String.IsNullOrWhiteSpace(tableName))
            {
                throw new ArgumentNullException("tableName");
            }

            if (String.IsNullOrWhiteSpace(schemaName))
            {
                throw new ArgumentNullException("schemaName");
            }

            var sqlTemplate = "IF EXISTS (SELECT TOP 1 1 FROM [" + schemaName.Replace("]", "]]") + "].[" + tableName.Replace("]", "]]") + "]) SELECT 1 ELSE SELECT 0";
            return await this.ExecuteScalarAsync<int>(sqlTemplate).ConfigureAwait(false) == 1;
        }

        /// <summary>
        /// The server check connects with ignoreDatabase set, so a reachable server with a missing
        /// database still counts as a successful connection. Only that first step is guarded; an
        /// exception from DatabaseExists propagates to the caller.
        /// </summary>
        public DbConnectionTestResult TestConnection(bool dontVerifyDatabaseExists = false, int timeout = -1)
        {
            Exception exception;
            var successfulConnection = TestServerConnection(out exception, timeout);
            if (!successfulConnection)
            {
                return new DbConnectionTestResult(successfulConnection, false, exception);
            }

            if (dontVerifyDatabaseExists)
            {
                // Skipping the check reports the database as not existing rather than unknown, so
                // callers that pass true should ignore that flag.
                return new DbConnectionTestResult(successfulConnection, false);
            }

            var databaseExists = DatabaseExists();
            return new DbConnectionTestResult(successfulConnection, databaseExists);
        }

        public async Task<DbConnectionTestResult> TestConnectionAsync(bool dontVerifyDatabaseExists = false, int connectionTimeout = -1)
        {
            var (success, exception) = await TestServerConnectionAsync(connectionTimeout).ConfigureAwait(false);
            if (!success)
            {
                return new DbConnectionTestResult(success, false, exception);
            }

            if (dontVerifyDatabaseExists)
            {
                return new DbConnectionTestResult(success, false);
            }

            var exists = await DatabaseExistsAsync().ConfigureAwait(false);
            return new DbConnectionTestResult(success, exists);
        }
        #endregion IDatabase Methods

        #region ICrudDatabase Methods

        public abstract IQueryParameterCreator ParameterCreator { get; }

        public abstract DbConnection CreateConnection(bool ignoreDatabase = false, int connectionTimeout = -1);

        public abstract Task<DbConnection> CreateConnectionAsync(CancellationToken cancelToken, bool ignoreDatabase = false, int connectionTimeout = -1);

        public abstract void CreateDatabase(string databaseName = null, int growthFactorMb = 0);

        public abstract Task CreateDatabaseAsync(CancellationToken cancelToken, string databaseName = null, int growthFactorMb = 0);

        public abstract bool DatabaseExists(string databaseName = null);

        public abstract Task<bool> DatabaseExistsAsync(CancellationToken cancelToken, string databaseName = null);

        public abstract void DeleteDatabase(string databaseName, bool forceUsersOff);

        public abstract Task DeleteDatabaseAsync(string databaseName, bool forceUsersOff, CancellationToken cancelToken);

        public abstract bool TableExists(string tableName);

        #endregion ICrudDatabase Methods

        #region Private Methods

        /// <summary>
        /// Trims unused list capacity after a read, weighing memory against the cost of copying.
        /// Examples: count 0 with capacity 16 becomes capacity 0. Count 150 with capacity 200 is
        /// kept because the slack is under 100. Count 1000 with capacity 1200 is trimmed to 1000.
        /// Count 10000 with capacity 16384 has a ratio of about 1.64, above 1.2, so it is trimmed.
        /// Count 300000 with capacity 320000 has a ratio of about 1.07, under 1.1, so it is kept.
        /// </summary>
        private static void AdjustListCapacity<T>(List<T> theList)
        {
            var count = theList.Count;
            var capacity = theList.Capacity;

            if (count == 0 && capacity > 0)
            {
                theList.Capacity = 0;
                return;
            }

            if (capacity - count < 100)
            {
                return;
            }

            // Large lists are only trimmed when the spare room is a big share of the list. Setting
            // Capacity copies every item, so a small overshoot on a big list is left alone.
            if (count > 5000)
            {
                var acceptableFill = count > 200000 ? 1.1f : 1.2f;
                if (((float)capacity / count) > acceptableFill)
                {
                    theList.Capacity = count;
                }
            }
            else
            {
                theList.Capacity = count;
            }
        }

        /// <summary>
        /// Loads a separate NLog configuration from a file under the common application data
        /// folder, without touching the application's main logging setup. Any failure, including a
        /// missing file, is swallowed and leaves traceLogger null, which turns SQL tracing off.
        /// </summary>
        private static void InitializeTraceLogging()
        {
            if (traceLogger == null)
            {
                try
                {
                    var factory = new LogFactory();
                    var configFilePath =
                        Path.Combine(
                            Environment.GetFolderPath(
                                Environment.SpecialFolder.CommonApplicationData),
                            @"PriviDor\SqlTrace\nlog.sqltrace.config");

                    var nlogConfig = new NLog.Config.XmlLoggingConfiguration(configFilePath);
                    factory.Configuration = nlogConfig;
                    traceLogger = factory.GetLogger("sqltrace");
                }
                catch (Exception)
                {

                }
            }
        }
        
        /// <summary>
        /// The transformer is built before the command runs and used once per execution. It starts
        /// the list at the caller's capacity estimate and calls the parser once per row.
        /// </summary>
        private static Func<DbDataReader, Task<IList<T>>> CreateAsyncListTransformer<T>(ResultParser<T> parser, int estimatedCapacity, CancellationToken cancelToken)
        {
            return async (DbDataReader reader) =>
            {
                var results = new List<T>(estimatedCapacity);

                while (await reader.ReadAsync(cancelToken).ConfigureAwait(false))
                {
                    results.Add(parser(reader));
                }

                AdjustListCapacity(results);
                return results;
            };
        }

        private static Func<DbDataReader, Task<T>> CreateAsyncScalarTransformer<T>(ResultParser<T> parser, CancellationToken cancelToken)
        {
            return async (DbDataReader reader) =>
            {
                if (await reader.ReadAsync(cancelToken).ConfigureAwait(false))
                {
                    return parser(reader);
                }

                return default(T);
            };
        }

        private static Func<DbDataReader, IList<T>> CreateListTransformer<T>(ResultParser<T> parser, int estimatedCapacity)
        {
            return (DbDataReader reader) =>
            {
                var results = new List<T>(estimatedCapacity);

                while (reader.Read())
                {
                    results.Add(parser(reader));
                }

                AdjustListCapacity(results);
                return results;
            };
        }

        private static Func<DbDataReader, T> CreateScalarTransformer<T>(ResultParser<T> parser)
        {
            return (DbDataReader reader) =>
            {
                if (reader.Read())
                {
                    return parser(reader);
                }

                return default(T);
            };
        }

        /// <summary>
        /// The reader is disposed inside the retried lambda, before the command. The transformer
        /// must therefore finish reading and build its result before returning, which both list and
        /// scalar transformers do.
        /// </summary>
        private static T ExecuteInternal<T>(DbConnection connection, Query query, Func<DbDataReader, T> transformer)
        {
            var result = Retryable.Execute(
                () =>
                {
                    using (var command = connection.CreateCommand())
                    {
                        try
                        {
                            InitializeDbCommand(command, query);
                            using (var reader = command.ExecuteReader())
                            {
                                return transformer(reader);
                            }
                        }
                        finally
                        {
                            command.Parameters.Clear();
                        }
                    }
                },
                query.RetryEvaluator,
                query.RetryWaitTimeProvider,
                query.RetryErrorLogger);

            return result;
        }

        private static async Task<T> ExecuteInternalAsync<T>(DbConnection connection, Query query, Func<DbDataReader, Task<T>> asyncTransformer)
        {
            var result = await Retryable.ExecuteAsync(
                async () =>
                {
                    using (var command = connection.CreateCommand())
                    {
                        try
                        {
                            InitializeDbCommand(command, query);
                            using (var reader = await command.ExecuteReaderAsync(query.CancelAsyncToken).ConfigureAwait(false))
                            {
                                return await asyncTransformer(reader).ConfigureAwait(false);
                            }
                        }
                        finally
                        {
                            command.Parameters.Clear();
                        }
                    }
                },
                query.RetryEvaluator,
                query.RetryWaitTimeProvider,
                query.RetryErrorLogger);

            return result;
        }

        private static ResultParser<T> GetDefaultResultParser<T>()
        {
            ResultParser<T> theParser;
            if (ResultParsers.TryGetSimpleParser(out theParser))
            {
                return theParser;
            }

            throw new NoResultParserException(typeof(T));
        }

        /// <summary>
        /// Copies the query onto the command. A CommandTimeout of -1 leaves the provider's default
        /// in place. A null Transaction leaves the command outside any transaction, so
        /// TransactionQueryExecutor queries rely on Query.Transaction being set.
        /// </summary>
        private static void InitializeDbCommand(DbCommand command, Query query)
        {
            command.CommandText = query.Text;
            command.CommandType = query.CommandType;
            if (query.Parameters.Count > 0)
            {
                command.Parameters.AddRange(query.Parameters.ToArray());
            }

            if (query.CommandTimeout != -1)
            {
                command.CommandTimeout = query.CommandTimeout;
            }

            if (query.Transaction != null)
            {
                command.Transaction = query.Transaction;
            }

            // Only the SQL text is traced; parameter values are not written.
            if (traceLogger != null)
            {
                traceLogger.Trace("SQL Trace: " + query.Text);
            }
        }

        /// <summary>
        /// Success means only that CreateConnection returned without throwing. The connection is
        /// disposed at once, and any exception is returned through the out parameter instead of
        /// being thrown.
        /// </summary>
        private bool TestServerConnection(out Exception exception, int connectionTimeout)
        {
            try
            {
                using (var testConnection = this.CreateConnection(true, connectionTimeout))
                {
                    exception = null;
                    return true;
                }
            }
            catch (Exception e)
            {
                exception = e;
                return false;
            }
        }

        private async Task<(bool success, Exception exception)> TestServerConnectionAsync(int connectionTimeout)
        {
            try
            {
                using (var testConnection = await CreateConnectionAsync(true, connectionTimeout).ConfigureAwait(false))
                {
                    return (true, null);
                }
            }
            catch (Exception e)
            {
                return (false, e);
            }
        }
        #endregion Private Methods

        #region Fields

        /// <summary>
        /// Stays null when the trace configuration cannot be loaded, and every check of it treats
        /// null as tracing disabled.
        /// </summary>
        private static Logger traceLogger;

        #endregion Fields
    }
}
