/*
 * Runs SQL against one SQL Server database, opening a fresh connection for each instance call and
 * disposing it when the call ends; static overloads run on the caller's connection and transaction
 * instead. Collection and scalar queries share ExecuteInternal, which sets up the command,
 * executes the reader and then asks a parser compiler for a row parser: the caller's transformer
 * if given, otherwise a binding the mapper picks from the reader's columns. Static helpers check
 * the server version and create, drop or look up databases through master. Async variants hand
 * command and connection to a completion callback that disposes them.
 */
namespace IXVARO.Analytics.Common.Database
{
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Data.Common;
    using System.Data.SqlClient;
    using System.Linq;
    using System.Threading.Tasks;
    using IXVARO.Analytics.Common.ExtensionMethods;

    /// <summary>
    /// Represents a SQL Server database.
    /// </summary>
    public class SqlDatabase : IDatabase
    {
        /// <summary>
        /// Shared by every instance built without a mapper and by the static overloads, so bindings
        /// cached for one database are reused by all of them.
        /// </summary>
        private static readonly ISqlMapper DefaultMapper = new CachingSqlMapper(new SqlMapCompiler());
        private readonly ISqlMapper _mapper;
        private readonly string _connectionString;
        /// <summary>
        /// Command timeout in seconds, set on every command this class creates; 7200 is two hours.
        /// </summary>
        public const int DefaultLongCommandTimeout = 7200;
        /// <summary>
        /// Used when a constructor or Create call passes no required version; null or empty skips
        /// the check.
        /// </summary>
        public static string DefaultRequiredVersion { get; set; }

        public SqlDatabase(string connectionString, ISqlMapper mapper = null, string requiredVersion = null)
        {
            if (connectionString == null)
            {
                throw new ArgumentNullException("connectionString");
            }

            if (mapper == null)
            {
                mapper = DefaultMapper;
            }

            var conStrBuilder = new SqlConnectionStringBuilder(connectionString);
            // Set on the stored connection string because the async variants call the Begin/End
            // methods of SqlCommand.
            conStrBuilder.AsynchronousProcessing = true;

            this._connectionString = conStrBuilder.ConnectionString;
            this._mapper = mapper;

            // Construction opens a connection whenever a version is required, so an unreachable or
            // too-old server throws here rather than on first use.
            CheckVersion(_connectionString, requiredVersion ?? DefaultRequiredVersion);
        }

        static void CheckVersion(string connectionString, string requiredVersion = null)
        {
            if (connectionString == null)
            {
                throw new ArgumentNullException("connectionString");
            }

            if (string.IsNullOrEmpty(requiredVersion))
            {
                return;
            }
            
            using (var connection = new SqlConnection(connectionString))
            {
                connection.Open();

                // A transformer is given, so no mapper binding is looked up; only the first column
                // of the first row is read.
                string version = ExecuteScalar<string>(connection, null,
                    "SELECT SERVERPROPERTY('productversion')", x => x.GetStringNullable(0), CommandType.Text);

                // The comparison is numeric on each dot-separated part, so "10.0" sorts above "9.0".
                if(string.IsNullOrEmpty(version) || new Version(version) < new Version(requiredVersion))
                {
                    throw new DatabaseVersionException(string.Format(
                        "SQL Server version {0} is not supported.  Version {1} or later required.", version, requiredVersion));
                }
            }
        }

        /// <summary>
        /// Creates a connection to the SQL Server.
        /// </summary>
        /// <returns>An open connection.</returns>
        public SqlConnection CreateConnection()
        {
            // The caller owns the returned open connection and must dispose it.
            var result = new SqlConnection(this._connectionString);
            result.Open();
            return result;
        }

        private static string QuoteIdentifier(string name)
        {
            // Brackets the name and doubles each closing bracket so it cannot end the identifier
            // early: a]b becomes [a]]b], and null becomes [].
            return "[" + (name ?? string.Empty).Replace("]", "]]") + "]";
        }

        public static void Create(string connectionString, string databaseName, string requiredVersion = null)
        {
            // CREATE DATABASE runs from master, and the version check uses that same master
            // connection string.
            var builder = new SqlConnectionStringBuilder(connectionString){InitialCatalog = "master"};
            CheckVersion(builder.ConnectionString, requiredVersion ?? DefaultRequiredVersion);

            using (var connection = new SqlConnection(builder.ConnectionString))
            {
                connection.Open();
                using (var command = connection.CreateCommand())
                {
                    command.CommandText = "CREATE DATABASE " + QuoteIdentifier(databaseName) + " COLLATE SQL_Latin1_General_CP1_CI_AS";
                    command.ExecuteNonQuery();

                    // Must follow the CREATE, since the option is set on the database just made.
                    command.CommandText = "alter database " + QuoteIdentifier(databaseName) + " set READ_COMMITTED_SNAPSHOT ON";
                    command.ExecuteNonQuery();
                }
            }
        }

        internal static void Delete(string connectionString, string databaseName, bool forceUsersOff)
        {
            var builder = new SqlConnectionStringBuilder(connectionString);
            if (string.IsNullOrEmpty(databaseName))
            {
                // An empty name means the database named in the connection string itself.
                databaseName = builder.InitialCatalog;
            }

            // Reconnects through master, as SQL Server cannot drop the database a connection is
            // using.
            builder.InitialCatalog = "master";
            using (var connection = new SqlConnection(builder.ConnectionString))
            {
                connection.Open();
                using (var command = connection.CreateCommand())
                {
                    // connections might be still active, so forcefully close them
                    if (forceUsersOff)
                    {
                        // ROLLBACK IMMEDIATE rolls back other sessions' open transactions and
                        // disconnects them, so the drop is not blocked.
                        command.CommandText = "ALTER DATABASE " + QuoteIdentifier(databaseName) + " SET SINGLE_USER WITH ROLLBACK IMMEDIATE;";
                        command.ExecuteNonQuery();
                    }

                    // delete
                    command.CommandText = "IF EXISTS (SELECT name FROM master.dbo.sysdatabases WHERE name = @name)DROP DATABASE " + QuoteIdentifier(databaseName) + ";";
                    // The existence test binds the name as a parameter, while DROP DATABASE uses
                    // the quoted identifier, because an identifier cannot be passed as a
                    // parameter.
                    command.Parameters.Add(new SqlParameter("@name", databaseName ?? string.Empty));
                    command.ExecuteNonQuery();
                }
            }
        }

        public IList<T> ExecuteCollection<T>(string query, ResultParser<T> transformer, CommandType commandType, params SqlParameter[] parameters)
        {
            // The params array becomes the query's parameter list directly, so these same objects
            // are attached to the command.
            return ExecuteCollection(new Query<T> { Text = query, Transformer = transformer, CommandType = commandType, Parameters = parameters });
        }

        public IList<T> ExecuteCollection<T>(string query, CommandType commandType, params SqlParameter[] parameters)
        {
            return ExecuteCollection(new Query<T> { Text = query, CommandType = commandType, Parameters = parameters });
        }

        public IList<T> ExecuteCollection<T>(Query<T> query)
        {
            using (var connection = CreateConnection())
            {
                // The list is fully built while the connection is open; nothing is read lazily
                // after disposal.
                return ExecuteCollectionInternal(connection, transaction: null, mapper: _mapper, query: query).ToList();
            }
        }

        public static IList<T> ExecuteCollection<T>(SqlConnection connection, SqlTransaction transaction, string queryString, ResultParser<T> transformer, CommandType commandType, params SqlParameter[] parameters)
        {
            var query = new Query<T> { Text = queryString, Transformer = transformer, CommandType = commandType, Parameters = parameters };
            // Uses DefaultMapper, not any instance's mapper, and leaves the connection and
            // transaction to the caller.
            return ExecuteCollectionInternal(connection, transaction, DefaultMapper, query).ToList();
        }

        private static IEnumerable<T> ExecuteCollectionInternal<T>(SqlConnection connection, SqlTransaction transaction, ISqlMapper mapper, Query<T> query)
        {
            var parserCompiler = CreateListParserCompiler(query.Transformer);
            return ExecuteInternal(connection, transaction, mapper, parserCompiler, query);
        }

        private static Func<ISqlMapper, SqlDataReader, ResultParser<IList<T>>> CreateListParserCompiler<T>(ResultParser<T> transformer)
        {
            // The parser is chosen only after ExecuteReader, because a mapper binding depends on
            // the columns the reader exposes.
            return (mapper, dataReader) =>
            {
                // Assigning to the captured transformer keeps a binding found once for later calls
                // of this same closure.
                transformer = transformer ?? mapper.TryGetBinding<T>(dataReader);
                return reader =>
                {
                    var result = new List<T>();
                    while(reader.Read())
                    {
                        // Each row is parsed while the reader sits on it; zero rows give an empty
                        // list.
                        result.Add(transformer.Invoke(reader));
                    }
                    return result;
                };
            };
        }

        static R ExecuteInternal<R, T>(SqlConnection connection, SqlTransaction transaction, ISqlMapper mapper, Func<ISqlMapper, SqlDataReader, ResultParser<R>> parserCompiler, Query<T> query)
        {
            using (var command = connection.CreateCommand())
            {
                try
                {
                    command.Transaction = transaction;
                    command.CommandText = query.Text;
                    command.CommandType = query.CommandType;
                    command.CommandTimeout = DefaultLongCommandTimeout;
                    if (query.Parameters != null)
                    {
                        // The caller's SqlParameter objects themselves are added to the command.
                        command.Parameters.AddRange(query.Parameters.ToArray());
                    }
                    
                    using (var dataReader = command.ExecuteReader())
                    {
                        // The compiler sees the open reader's schema before any row is read.
                        var parser = parserCompiler(mapper, dataReader);
                        return parser(dataReader);
                    }
                }
                finally
                {
                    // Clearing in finally detaches the parameters even when execution fails, since
                    // a SqlParameter held by one collection cannot be added to another.
                    command.Parameters.Clear();
                }
            }
        }

        static Task<T> ExecuteInternalAsync<T>(SqlConnection connection, string query, ResultParser<T> parser, CommandType commandType, SqlParameter[] parameters)
        {
            // The command and connection outlive this method; the end callback disposes both, so
            // the connection passed in belongs to the returned task.
            var command = connection.CreateCommand();
            command.CommandText = query;
            command.CommandType = commandType;
            command.CommandTimeout = DefaultLongCommandTimeout;

            if (parameters != null)
            {
                command.Parameters.AddRange(parameters);
            }

            Func<IAsyncResult, T> resultTransform = ar =>
            {
                try
                {
                    using (var dataReader = command.EndExecuteReader(ar))
                    {
                        return parser(dataReader);
                    }
                }
                finally
                {

                    command.Parameters.Clear();
                    command.Dispose();
                    connection.Dispose();
                }
            };

            // BeginExecuteReader starts the query at once; FromAsync runs resultTransform when it
            // completes, and an exception from EndExecuteReader faults the task.
            return Task.Factory.FromAsync<T>(command.BeginExecuteReader(), resultTransform);
        }

        /// <summary>
        /// Executes a query and returns a single value as the result.
        /// </summary>
        /// <typeparam name="T">Result type.</typeparam>
        /// <param name="query">The query to execute.</param>
        /// <param name="transformer">The transformer that converts a <see cref="DbDataReader"/> into a value.</param>        
        /// <param name="commandType">The command type to be executed.</param>        
        /// <param name="parameters">The parameters to send on to the query.</param>
        /// <returns>The value of the first column of the first returned row.</returns>
        public T ExecuteScalar<T>(string query, ResultParser<T> transformer, CommandType commandType, params SqlParameter[] parameters)
        {
            using (var connection = CreateConnection())
            {
                // The caller's transformer parses the row directly, so no mapper is passed.
                return ExecuteScalarInternal(connection, transaction: null, mapper: null, queryText: query, transformer: transformer, commandType: commandType, parameters: parameters);
            }
        }

        public T ExecuteScalar<T>(string query, CommandType commandType, params SqlParameter[] parameters)
        {
            using (var connection = CreateConnection())
            {
                // No transformer is given, so the instance mapper picks the binding from the
                // reader's columns.
                return ExecuteScalarInternal<T>(connection, transaction: null, mapper: this._mapper, queryText: query, transformer: null, commandType: commandType, parameters: parameters);
            }
        }

        public static T ExecuteScalar<T>(SqlConnection connection, SqlTransaction transaction, string query, ResultParser<T> transformer, CommandType commandType, params SqlParameter[] parameters)
        {
            return ExecuteScalarInternal(connection, transaction, DefaultMapper, query, transformer, commandType, parameters);
        }

        private static T ExecuteScalarInternal<T>(SqlConnection connection, SqlTransaction transaction, ISqlMapper mapper, string queryText, ResultParser<T> transformer, CommandType commandType, SqlParameter[] parameters)
        {
            var parserCompiler = CreateScalarParserCompiler(transformer);
            var query = new Query<T>{ Text = queryText, CommandType = commandType, Transformer = transformer, Parameters = parameters};
            return ExecuteInternal<T, T>(connection, transaction, mapper, parserCompiler, query);
        }

        private static Func<ISqlMapper, SqlDataReader, ResultParser<T>> CreateScalarParserCompiler<T>(ResultParser<T> transformer)
        {
            return (mapper, dataReader) =>
            {
                transformer = transformer ?? mapper.TryGetBinding<T>(dataReader);
                return reader =>
                {
                    // Only the first row is read, and any further rows are ignored. No rows yield
                    // default(T): 0 for int, null for a reference type.
                    if (reader.Read())
                    {
                        return transformer(reader);
                    }

                    return default(T);
                };
            };
        }

        /// <summary>
        /// Executes a query that does not return any results.
        /// </summary>
        /// <param name="query">The query to execute.</param>
        /// <param name="commandType">The command type to be executed.</param>        
        /// <param name="parameters">The parameters to send on to the query.</param>
        /// <returns>The number of rows effected.</returns>
        public int ExecuteNonQuery(string query, CommandType commandType, params SqlParameter[] parameters)
        {
            using (var connection = CreateConnection())
            {
                // Returns the affected row count reported by SQL Server; statements that report
                // none, such as under SET NOCOUNT ON, give -1.
                return ExecuteNonQuery(connection, null, query, commandType, parameters);
            }
        }

        public Task<int> ExecuteNonQueryAsync(string query, CommandType commandType, params SqlParameter[] parameters)
        {
            // The connection is opened synchronously before the command starts; only the execution
            // is asynchronous.
            var connection = CreateConnection();
            var command = connection.CreateCommand();
            command.CommandText = query;
            command.CommandType = commandType;
            command.CommandTimeout = DefaultLongCommandTimeout;
            if (parameters != null)
            {
                command.Parameters.AddRange(parameters);
            }

            Func<IAsyncResult, int> resultTransform = ar =>
            {
                try
                {
                    return command.EndExecuteNonQuery(ar);
                }
                finally
                {
                    // Cleanup runs in the end callback after the command completes, whether it
                    // succeeded or threw.
                    command.Parameters.Clear();
                    command.Dispose();
                    connection.Dispose();
                }
            };

            return Task.Factory.FromAsync<int>(command.BeginExecuteNonQuery(), resultTransform);
        }

        public static int ExecuteNonQuery(SqlConnection connection, SqlTransaction transaction, string query, CommandType commandType, params SqlParameter[] parameters)
        {
            // The caller keeps ownership of the connection and transaction; only the command is
            // created and disposed here.
            using (var command = connection.CreateCommand())
            {
                try
                {
                    command.Transaction = transaction;
                    command.CommandText = query;
                    command.CommandType = commandType;
                    command.CommandTimeout = DefaultLongCommandTimeout;
                    if (parameters != null)
                    {
                        command.Parameters.AddRange(parameters);
                    }

                    return command.ExecuteNonQuery();
                }
                finally
                {
                    // As in ExecuteInternal, clearing lets the caller reuse these parameter
                    // objects on another command.
                    command.Parameters.Clear();
                }
            }
        }

        public bool TestConnection()
        {
            try
            {
                // Opens and at once disposes a connection; any exception, such as a bad connection
                // string or an unreachable server, yields false instead of propagating.
                using (this.CreateConnection())
                {
                    return true;
                }
            }
            catch
            {
                return false;
            }
        }

        public static bool Exists(string connectionString, string databaseName)
        {
            var builder = new SqlConnectionStringBuilder(connectionString) { InitialCatalog = "master" };
            // Building the SqlDatabase runs the version check against DefaultRequiredVersion, so a
            // too-old server throws rather than returning false.
            var database = new SqlDatabase(builder.ConnectionString);
            // Each matching row maps to 1 without reading a column; Any only tests whether some
            // row came back.
            return database.ExecuteCollection<int>("select name from sysdatabases where name = @name", reader => 1, CommandType.Text, 
                new SqlParameter("@name", databaseName)).Any();
        }
    }
}
