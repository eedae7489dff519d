using System;
using System.Collections.Generic;
using System.Data;
using Microsoft.Data.SqlClient;
using VELMELIA.GenUtils.Sql;
using VELMELIA.GenUtils.Util;
using VELMELIA.Logging;
using IXVARO.Eda.Models;

namespace IXVARO.Eda.Data
{
    /// <summary>
    ///     Base class for all data managers.
    /// </summary>
    public abstract class DataManagerBase : RepositoryQueryBase
    {
        protected readonly QueryExecutor Qex;

        /// <summary>
        /// FromCase tolerates a null case, but the line that reads UnderlyingDb does not, so
        /// edaCase must not be null.
        /// </summary>
        protected DataManagerBase(IEdaCase edaCase)
            : base(ConnectionConfig.FromCase(edaCase))
        {
            EdaCase = edaCase;
            Qex = QueryStart.WithDatabase(edaCase.UnderlyingDb);
        }

        public IEdaCase EdaCase { get; }

        /// <summary>
        /// Decides from the attempt number and the failure whether a retryable command runs again
        /// (deadlocks, by default).
        /// </summary>
        protected Func<int, Exception, bool> RetryEvaluator { get; set; } = Retryable.DefaultRetryEvaluator;

        /// <summary>
        /// The wait in milliseconds before a retry.
        /// </summary>
        protected Func<int, Exception, int> WaitTimeProvider { get; set; } = Retryable.DefaultWaitTimeProvider;

        protected Action<string> DefaultRetryLog { get; } = message => Log.Warning(message);

        /// <summary>
        /// Runs the command on its own connection to the case database (retried as RetryEvaluator
        /// says when isRetryable); the rows affected.
        /// </summary>
        protected int ExecuteNonQuery(SqlCommand command, bool isRetryable = true)
            => Run(command, null, -1, false, isRetryable, c => c.ExecuteNonQuery());

        protected int ExecuteNonQuery(SqlCommand command, SqlConnection connection)
            => Run(command, connection, -1, false, false, c => c.ExecuteNonQuery());

        /// <summary>
        /// Runs the command with the given timeout (-1 keeps CommandTimeout), in a transaction when
        /// useTransaction.
        /// </summary>
        protected int ExecuteNonQuery(SqlCommand command, int timeout, bool useTransaction)
            => Run(command, null, timeout, useTransaction, false, c => c.ExecuteNonQuery());

        protected int ExecuteNonQuery(string sql, bool isRetryable = true)
        {
            using (var command = new SqlCommand(sql))
                return ExecuteNonQuery(command, isRetryable);
        }

        protected int ExecuteNonQuery(string sql, int timeout, bool useTransaction = false)
        {
            using (var command = new SqlCommand(sql))
                return ExecuteNonQuery(command, timeout, useTransaction);
        }

        protected object ExecuteScalar(SqlCommand command, bool isRetryable = true)
            => Run(command, null, -1, false, isRetryable, c => c.ExecuteScalar());

        protected object ExecuteScalar(SqlCommand command, int timeout)
            => Run(command, null, timeout, false, false, c => c.ExecuteScalar());

        protected object ExecuteScalar(SqlCommand command, SqlConnection connection)
            => Run(command, connection, -1, false, false, c => c.ExecuteScalar());

        protected object ExecuteScalar(string sql)
        {
            using (var command = new SqlCommand(sql))
                return ExecuteScalar(command);
        }

        /// <summary>
        /// The first result set of the command as a table.
        /// </summary>
        protected DataTable FillTable(SqlCommand command)
            => Run(command, null, -1, false, true, c =>
            {
                var table = new DataTable();
                using (var reader = c.ExecuteReader())
                    table.Load(reader);
                return table;
            });

        /// <summary>
        /// Every row of the command's result, each turned into a T by map. The rows are read
        /// before the call returns, so the command may be disposed right after it.
        /// </summary>
        protected IEnumerable<T> ExecuteDataReader<T>(SqlCommand command, Func<IDataReader, T> map, int itemId)
            => Run(command, null, -1, false, true, c =>
            {
                var items = new List<T>();
                using (var reader = c.ExecuteReader())
                    while (reader.Read())
                        items.Add(map(reader));
                return (IEnumerable<T>)items;
            });

        private T Run<T>(SqlCommand command, SqlConnection connection, int timeout, bool useTransaction, bool isRetryable, Func<SqlCommand, T> action)
        {
            Func<T> once = () =>
            {
                command.CommandTimeout = timeout >= 0 ? timeout : CommandTimeout;
                if (connection != null)
                {
                    if (connection.State != ConnectionState.Open)
                        connection.Open();
                    command.Connection = connection;
                    return action(command);
                }
                using (var ownConnection = new SqlConnection(ConnectionString))
                {
                    ownConnection.Open();
                    command.Connection = ownConnection;
                    try
                    {
                        if (!useTransaction)
                            return action(command);
                        using (var transaction = ownConnection.BeginTransaction())
                        {
                            command.Transaction = transaction;
                            var result = action(command);
                            transaction.Commit();
                            return result;
                        }
                    }
                    finally
                    {
                        command.Transaction = null;
                        command.Connection = null;
                    }
                }
            };
            return isRetryable ? Retryable.Execute(once, RetryEvaluator, WaitTimeProvider, DefaultRetryLog) : once();
        }
    }
}
