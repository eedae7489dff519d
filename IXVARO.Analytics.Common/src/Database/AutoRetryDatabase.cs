/*
 * Wraps another IDatabase so that a call is retried when it fails with a SqlException whose error
 * number maps to one of a chosen set of SqlError values. Every public method hands a lambda to
 * Execute, which runs it, logs failures through Trace, sleeps for a fixed delay and tries again
 * until the retry limit is passed. Most methods clone their parameter arrays on every attempt, so
 * each try hands fresh SqlParameter objects to the wrapped database.
 */
namespace IXVARO.Analytics.Common.Database
{
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Data.Common;
    using System.Data.SqlClient;
    using System.Diagnostics;
    using System.Linq;
    using System.Threading;

    public class AutoRetryDatabase : IDatabase
    {
        private readonly IDatabase _base;
        private readonly SqlError[] _retryErrors;
        private readonly int _maxRetries;
        private readonly TimeSpan _retryDelay;

        public AutoRetryDatabase(IDatabase @base, IEnumerable<SqlError> retryErrors = null, int maxRetries = 5, TimeSpan? retryDelay = null)
        {
            if (@base == null) throw new ArgumentNullException("base");

            if (retryErrors == null)
            {
                // With no list given, every SqlError value except Unknown counts as retryable, so
                // only error numbers outside the enum fail at once.
                retryErrors = ((SqlError[])Enum.GetValues(typeof(SqlError))).Where(x => x != SqlError.Unknown);
            }

            if (!retryDelay.HasValue)
            {
                retryDelay = TimeSpan.FromSeconds(1);
            }

            _base = @base;
            _retryErrors = retryErrors.ToArray();
            _maxRetries = maxRetries;
            _retryDelay = retryDelay.Value;
        }

        private T Execute<T>(Func<T> operation)
        {
            // The loop has no end condition and leaves only by returning or rethrowing. With
            // maxRetries 5, failures at tries 0 through 5 are retried and a failure at try 6 is
            // rethrown, so the operation runs at most 7 times.
            for (int i = 0; ; i++)
            {
                try
                {
                    return operation();
                }
                catch (SqlException ex)
                {
                    var returnCode = SqlExceptionHelper.Interpret(ex);
                    Trace.WriteLine(string.Format("SQLException (try {0}): {1}", i, returnCode));
                    if (i <= _maxRetries && _retryErrors.Contains(SqlExceptionHelper.Interpret(ex)))
                    {
                        // A zero or negative delay retries immediately without sleeping.
                        if (_retryDelay > TimeSpan.Zero)
                        {
                            Thread.Sleep(_retryDelay);
                        }

                        continue;
                    }

                    Trace.WriteLine("SQLException error count exceeded; rethrowing.");
                    // Exceptions other than SqlException are not caught here and pass straight
                    // through on the first try.
                    throw;
                }
            }
        }

        public SqlConnection CreateConnection()
        {
            return this.Execute(() => _base.CreateConnection());
        }

        public IList<T> ExecuteCollection<T>(string query, ResultParser<T> transformer, CommandType commandType, params SqlParameter[] parameters)
        {
            return this.Execute(() => _base.ExecuteCollection(query, transformer, commandType, Clone(parameters)));
        }
        public IList<T> ExecuteCollection<T>(string query, CommandType commandType, params SqlParameter[] parameters)
        {
            return this.Execute(() => _base.ExecuteCollection<T>(query, commandType, Clone(parameters)));
        }
        public IList<T> ExecuteCollection<T>(Query<T> query)
        {
            return this.Execute(() => _base.ExecuteCollection(query));
        }

        public T ExecuteScalar<T>(string query, ResultParser<T> transformer, CommandType commandType, params SqlParameter[] parameters)
        {
            return this.Execute(() => _base.ExecuteScalar(query, transformer, commandType, Clone(parameters)));
        }
        public T ExecuteScalar<T>(string query, CommandType commandType, params SqlParameter[] parameters)
        {
            return this.Execute(() => _base.ExecuteScalar<T>(query, commandType, Clone(parameters)));
        }

        public int ExecuteNonQuery(string query, CommandType commandType, params SqlParameter[] parameters)
        {
            return this.Execute(() => _base.ExecuteNonQuery(query, commandType, Clone(parameters)));
        }

        /// <summary>
        /// A SqlParameter can belong to only one SqlParameterCollection at a time, so each attempt
        /// gets its own copies made through ICloneable. The array itself must not be null, since
        /// its Length is read.
        /// </summary>
        private static SqlParameter[] Clone(SqlParameter[] parameters)
        {
            var result = new SqlParameter[parameters.Length];
            for (int i = 0; i < parameters.Length; i++)
            {
                var parameter = parameters[i];
                result[i] = (SqlParameter)((System.ICloneable)parameter).Clone();
            }

            return result;
        }
    }
}
