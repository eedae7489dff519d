using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Data.Common;
using System.Threading;

namespace VELMELIA.GenUtils.Sql
{
    /// <summary>
    /// Class that is to be extended by the implementation of an executor for
    /// a specific command type.
    /// </summary>
    public abstract class QueryExecutorBase<T> where T : QueryExecutorBase<T>
    {
        /// <summary>
        /// If and Else share this flag, so an Else only acts on the most recent If call; it starts
        /// true so that an Else with no preceding If does nothing.
        /// </summary>
        private bool ifIsTrue = true;

        /// <summary>
        /// Exposes the same Query instance that the fluent calls mutate, not a copy, so internal
        /// callers see every setting made so far.
        /// </summary>
        internal Query InternalQuery => QueryData;

        /// <summary>
        /// Only set through WithConnection; a null here means no connection was attached on this
        /// executor.
        /// </summary>
        protected DbConnection Connection { get; private set; }

        /// <summary>
        /// Only set through WithDatabase, which also copies the database's parameter creator into
        /// the query data.
        /// </summary>
        protected ICrudDatabase Database { get; private set; }

        /// <summary>
        /// Every fluent method writes through this property, so it must be assigned before any of
        /// them is called; a derived constructor is the place to do it, as ReturningExecutorBase
        /// shows.
        /// </summary>
        protected Query QueryData { get; set; }

        /// <summary>
        /// The parameters are handed to the query data as given; a null enumerable is passed
        /// through and its handling depends on Query.
        /// </summary>
        public T AddParameters(IEnumerable<DbParameter> parameters)
        {
            QueryData.AddParameters(parameters);
            // Casting to T is valid only because the generic constraint makes every concrete
            // executor pass itself as T; a subclass declared with a different T would fail this
            // cast at runtime.
            return (T)this;
        }

        /// <summary>
        /// Runs the else actions only when the last If saw a false predicate, then sets the flag
        /// back to true so a second Else in the same chain does nothing.
        /// </summary>
        public T Else(Action<ConditionalQueryExecutor<T>> elseActions)
        {
            // When no If has run, or the last If was true, the flag is true and the actions are
            // skipped entirely.
            if (!ifIsTrue)
            {
                // The conditional wrapper is given this executor, so changes made inside the
                // callback land on the same query data as the outer chain.
                elseActions.Invoke(new ConditionalQueryExecutor<T>(this));
                // Resetting after the else branch stops a later Else from running again without a
                // new If.
                ifIsTrue = true;
            }

            return (T)this;
        }

        /// <summary>
        /// These overrides only call the base implementation; the attribute hides them from editor
        /// completion so they do not crowd the fluent surface.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public override bool Equals(object obj)
        {
            return base.Equals(obj);
        }

        [EditorBrowsable(EditorBrowsableState.Never)]
        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        /// <summary>
        /// Create a query editing object with the properties set to match this 
        /// query's configuration.
        /// </summary>
        /// <returns>A query editor to create new queries of the same type</returns>
        public QueryEditor GetQueryEditor()
        {
            // The editor is built from the current query data, so it reflects whatever settings
            // have been applied up to this point in the chain.
            return new QueryEditor(QueryData);
        }

        /// <summary>
        /// Always overwrites the shared flag with the predicate, even when false, so a following
        /// Else can see the outcome; nested or repeated If calls replace the earlier result.
        /// </summary>
        public T If(bool predicate, Action<ConditionalQueryExecutor<T>> ifActions)
        {
            ifIsTrue = predicate;

            if (ifIsTrue)
            {
                // Actions run at once while the chain is being built, not deferred until
                // execution.
                ifActions.Invoke(new ConditionalQueryExecutor<T>(this));
            }

            return (T)this;
        }

        /// <summary>
        /// The logger, evaluator and wait time provider are only stored here; retry behaviour is
        /// applied by whatever executes the query.
        /// </summary>
        public T SetRetryErrorLogger(Action<string> retryErrorLogger)
        {
            QueryData.RetryErrorLogger = retryErrorLogger;
            return (T)this;
        }

        /// <summary>
        /// The evaluator receives an int and the exception and returns whether to retry.
        /// </summary>
        public T SetRetryEvaluator(Func<int, Exception, bool> retryEvaluator)
        {
            QueryData.RetryEvaluator = retryEvaluator;
            return (T)this;
        }

        /// <summary>
        /// The provider receives an int and the exception and returns an int wait time.
        /// </summary>
        public T SetRetryWaitTimeProvider(Func<int, Exception, int> retryWaitTimeProvider)
        {
            QueryData.RetryWaitTimeProvider = retryWaitTimeProvider;
            return (T)this;
        }

        [EditorBrowsable(EditorBrowsableState.Never)]
        public override string ToString()
        {
            return base.ToString();
        }

        public T WithCancellationToken(CancellationToken cancelAsyncToken)
        {
            // CancellationToken is a struct, so the token value itself is stored; cancelling its
            // source later still affects it.
            QueryData.CancelAsyncToken = cancelAsyncToken;
            return (T)this;
        }

        /// <summary>
        /// Set the command/query type (text command, stored procedure, etc.)
        /// </summary>
        /// <param name="commandType">The command text type</param>
        /// <returns>A QueryExecutor for the command</returns>
        public T WithCommandType(CommandType commandType)
        {
            QueryData.CommandType = commandType;
            return (T)this;
        }

        /// <summary>
        /// Associate this command with a specific connection.
        /// </summary>
        /// <param name="connector">The connection for the query</param>
        /// <returns>A QueryExecutor for the command</returns>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public T WithConnection(DbConnection connector)
        {
            // Stored on the executor rather than on the query data, unlike the transaction, so a
            // query editor built from the query data does not see it.
            Connection = connector;
            return (T)this;
        }

        /// <summary>
        /// Associate this command with a database, this will be set for you
        /// when creating commands from the ICrudDatabase object and is not
        /// intended to be used directly by application logic.
        /// </summary>
        /// <param name="database">The database for the query</param>
        /// <returns>A QueryExecutor for the command</returns>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public T WithDatabase(ICrudDatabase database)
        {
            // A null database throws NullReferenceException on the next line after Database has
            // already been assigned.
            Database = database;
            // Setting the parameter creator here means database-specific parameters are created by
            // the attached database, so call this before adding parameters that rely on it.
            QueryData.ParameterCreator = database.ParameterCreator;
            return (T)this;
        }

        /// <summary>
        /// Declare that this is not a query against a Database, do not use the command builder.
        /// </summary>
        /// <returns>A QueryExecutor for the command</returns>
        public T WithNonDatabaseQuery(bool nonDatabaseQuery)
        {
            // Only records the flag on the query data; the code that executes the query decides
            // how it is used.
            QueryData.NonDatabaseQuery = nonDatabaseQuery;

            return (T)this;
        }

        /// <summary>
        /// Set the command/query text (the SQl statement to execute.)
        /// </summary>
        /// <param name="queryText">The query command text</param>
        /// <returns>A QueryExecutor for the command</returns>
        public T WithText(string queryText)
        {
            QueryData.Text = queryText;
            return (T)this;
        }

        /// <summary>
        /// Set the command timeout value.
        /// </summary>
        /// <param name="timeout">The timeout</param>
        /// <returns>A QueryExecutor for the command</returns>
        public T WithTimeout(int timeout)
        {
            // The value is passed unchanged; no range check is made here.
            QueryData.CommandTimeout = timeout;
            return (T)this;
        }

        /// <summary>
        /// Set the transaction for the command.
        /// </summary>
        /// <param name="transaction">A transaction</param>
        /// <returns>A QueryExecutor for the command</returns>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public T WithTransaction(DbTransaction transaction)
        {
            // Stored on the query data, so it travels with any query editor created afterwards.
            QueryData.Transaction = transaction;
            return (T)this;
        }

		#region Parameters


		/// <summary>
		/// Add a Nullable Bool parameter for the query (DbType.Byte).
		/// Handles Nulls as DbNull.
		/// </summary>
		/// <param name="parameterName">Name of the param</param>
		/// <param name="parameterValue">Value of the parameter</param>
		/// <returns>A QueryExecutor for the command</returns>
		public T AddBoolNullableParameter(string parameterName, bool? parameterValue)
        {
            QueryData.AddBoolNullableParameter(parameterName, parameterValue);
            return (T)this;
        }

		/// <summary>
		/// Add a Bool parameter for the query (DbType.Byte).
		/// Handles Nulls as DbNull and translates to true/false.
		/// </summary>
		/// <param name="parameterName">Name of the param</param>
		/// <param name="parameterValue">Value of the parameter</param>
		/// <returns>A QueryExecutor for the command</returns>
		public T AddBoolParameter(string parameterName, bool parameterValue)
        {
            QueryData.AddBoolParameter(parameterName, parameterValue);
            return (T)this;
        }

		/// <summary>
		/// Add a Byte? parameter for the query (DbType.Byte).
		/// Handles Nulls as DbNull.
		/// </summary>
		/// <param name="parameterName">Name of the param</param>
		/// <param name="parameterValue">Value of the parameter</param>
		/// <returns>A QueryExecutor for the command</returns>
		public T AddByteNullableParameter(string parameterName, byte? parameterValue)
        {
            QueryData.AddByteNullableParameter(parameterName, parameterValue);
            return (T)this;
        }

		/// <summary>
		/// Add a Byte parameter for the query (DbType.Byte).
		/// Handles Nulls as DbNull.
		/// </summary>
		/// <param name="parameterName">Name of the param</param>
		/// <param name="parameterValue">Value of the parameter</param>
		/// <returns>A QueryExecutor for the command</returns>
		public T AddByteParameter(string parameterName, byte parameterValue)
        {
            QueryData.AddByteParameter(parameterName, parameterValue);
            return (T)this;
        }

		/// <summary>
		/// Add a DateTime? parameter for the query (DbType.DateTime).
		/// Handles Nulls as DbNull.
		/// </summary>
		/// <param name="parameterName">Name of the param</param>
		/// <param name="parameterValue">Value of the parameter</param>
		/// <returns>A QueryExecutor for the command</returns>
		public T AddDateTimeNullableParameter(string parameterName, DateTime? parameterValue)
        {
            QueryData.AddDateTimeNullableParameter(parameterName, parameterValue);
            return (T)this;
        }

		/// <summary>
		/// Add a DateTime parameter for the query (DbType.DateTime).
		/// Handles Nulls as DbNull.
		/// </summary>
		/// <param name="parameterName">Name of the param</param>
		/// <param name="parameterValue">Value of the parameter</param>
		/// <returns>A QueryExecutor for the command</returns>
		public T AddDateTimeParameter(string parameterName, DateTime parameterValue)
        {
            QueryData.AddDateTimeParameter(parameterName, parameterValue);
            return (T)this;
        }

		/// <summary>
		/// Add a Nullable Decimal parameter for the query (DbType.Decimal).
		/// Handles Nulls as DbNull.
		/// </summary>
		/// <param name="parameterName">Name of the param</param>
		/// <param name="parameterValue">Value of the parameter</param>
		/// <returns>A QueryExecutor for the command</returns>
		public T AddDecimalNullableParameter(string parameterName, decimal? parameterValue)
        {
            QueryData.AddDecimalNullableParameter(parameterName, parameterValue);
            return (T)this;
        }

		/// <summary>
		/// Add a Decimal parameter for the query (DbType.Decimal).
		/// Handles Nulls as DbNull.
		/// </summary>
		/// <param name="parameterName">Name of the param</param>
		/// <param name="parameterValue">Value of the parameter</param>
		/// <returns>A QueryExecutor for the command</returns>
		public T AddDecimalParameter(string parameterName, decimal parameterValue)
        {
            QueryData.AddDecimalParameter(parameterName, parameterValue);
            return (T)this;
        }

		/// <summary>
		/// Add a Nullable Double parameter for the query (DbType.Double).
		/// Handles Nulls as DbNull.
		/// </summary>
		/// <param name="parameterName">Name of the param</param>
		/// <param name="parameterValue">Value of the parameter</param>
		/// <returns>A QueryExecutor for the command</returns>
		public T AddDoubleNullableParameter(string parameterName, double? parameterValue)
        {
            QueryData.AddDoubleNullableParameter(parameterName, parameterValue);
            return (T)this;
        }

		/// <summary>
		/// Add a Double parameter for the query (DbType.Double).
		/// Handles Nulls as DbNull.
		/// </summary>
		/// <param name="parameterName">Name of the param</param>
		/// <param name="parameterValue">Value of the parameter</param>
		/// <returns>A QueryExecutor for the command</returns>
		public T AddDoubleParameter(string parameterName, double parameterValue)
        {
            QueryData.AddDoubleParameter(parameterName, parameterValue);
            return (T)this;
        }

		/// <summary>
		/// Add a Nullable Float parameter for the query (DbType.Float).
		/// Handles Nulls as DbNull.
		/// </summary>
		/// <param name="parameterName">Name of the param</param>
		/// <param name="parameterValue">Value of the parameter</param>
		/// <returns>A QueryExecutor for the command</returns>
		public T AddFloatNullableParameter(string parameterName, float? parameterValue)
        {
            QueryData.AddFloatNullableParameter(parameterName, parameterValue);
            return (T)this;
        }

		/// <summary>
		/// Add a Float parameter for the query (DbType.Float).
		/// Handles Nulls as DbNull.
		/// </summary>
		/// <param name="parameterName">Name of the param</param>
		/// <param name="parameterValue">Value of the parameter</param>
		/// <returns>A QueryExecutor for the command</returns>
		public T AddFloatParameter(string parameterName, float parameterValue)
        {
            QueryData.AddFloatParameter(parameterName, parameterValue);
            return (T)this;
        }

		/// <summary>
		/// Add a List of Guids for the query, an alternative to SqlArrays.
		/// Handles Nulls as DbNull.
		/// </summary>
		/// <param name="parameterName">Name of the param (will also be used as the column name)</param>
		/// <param name="list">IEnumerable of guids</param>
		/// <remarks>
		/// The query must use a Join as in this example:
		/// <example>CROSS APPLY STRING_SPLIT(@GuidParameterName, ',') WHERE id = value</example>
		/// </remarks>
		/// <returns>A QueryExecutor for the command</returns>
		public T AddGuidListParameter(string parameterName, IEnumerable<Guid> list)
        {
            QueryData.AddGuidListParameter(parameterName, list);
            return (T)this;
        }

		/// <summary>
		/// Add a Nullable Guid parameter for the query (DbType.Guid).
		/// Handles Nulls as DbNull.
		/// </summary>
		/// <param name="parameterName">Name of the param</param>
		/// <param name="parameterValue">Value of the parameter</param>
		/// <returns>A QueryExecutor for the command</returns>
		public T AddGuidNullableParameter(string parameterName, Guid? parameterValue)
        {
            QueryData.AddGuidNullableParameter(parameterName, parameterValue);
            return (T)this;
        }

		/// <summary>
		/// Add a Guid parameter for the query (DbType.Guid).
		/// Handles Nulls as DbNull.
		/// </summary>
		/// <param name="parameterName">Name of the param</param>
		/// <param name="parameterValue">Value of the parameter</param>
		/// <returns>A QueryExecutor for the command</returns>
		public T AddGuidParameter(string parameterName, Guid parameterValue)
        {
            QueryData.AddGuidParameter(parameterName, parameterValue);
            return (T)this;
        }

		/// <summary>
		/// Add a List of Ints for the query, an alternative to SqlArrays.
		/// Handles Nulls as DbNull.
		/// </summary>
		/// <param name="parameterName">Name of the param (will also be used as the column name)</param>
		/// <param name="list">IEnumerable of ints</param>
		/// <remarks>
		/// The query must use a Join as in this example:
		/// <example>CROSS APPLY STRING_SPLIT(@IntParameterName, ',') WHERE id = value</example>
		/// </remarks>
		/// <returns>A QueryExecutor for the command</returns>
		public T AddIntListParameter(string parameterName, IEnumerable<int> list)
        {
            QueryData.AddIntListParameter(parameterName, list);
            return (T)this;
        }

		/// <summary>
		/// Add a Nullable Int parameter for the query (DbType.Int32).
		/// Handles Nulls as DbNull.
		/// </summary>
		/// <param name="parameterName">Name of the param</param>
		/// <param name="parameterValue">Value of the parameter</param>
		/// <returns>A QueryExecutor for the command</returns>
		public T AddIntNullableParameter(string parameterName, int? parameterValue)
        {
            QueryData.AddIntNullableParameter(parameterName, parameterValue);
            return (T)this;
        }

		/// <summary>
		/// Add a Int parameter for the query (DbType.Int32).
		/// Handles Nulls as DbNull.
		/// </summary>
		/// <param name="parameterName">Name of the param</param>
		/// <param name="parameterValue">Value of the parameter</param>
		/// <returns>A QueryExecutor for the command</returns>
		public T AddIntParameter(string parameterName, int parameterValue)
        {
            QueryData.AddIntParameter(parameterName, parameterValue);
            return (T)this;
        }

		/// <summary>
		/// Add a Nullable Long parameter for the query (DbType.Int64).
		/// Handles Nulls as DbNull.
		/// </summary>
		/// <param name="parameterName">Name of the param</param>
		/// <param name="parameterValue">Value of the parameter</param>
		/// <returns>A QueryExecutor for the command</returns>
		public T AddLongNullableParameter(string parameterName, long? parameterValue)
        {
            QueryData.AddLongNullableParameter(parameterName, parameterValue);
            return (T)this;
        }

		/// <summary>
		/// Add a Long parameter for the query (DbType.Int64).
		/// Handles Nulls as DbNull.
		/// </summary>
		/// <param name="parameterName">Name of the param</param>
		/// <param name="parameterValue">Value of the parameter</param>
		/// <returns>A QueryExecutor for the command</returns>
		public T AddLongParameter(string parameterName, long parameterValue)
        {
            QueryData.AddLongParameter(parameterName, parameterValue);
            return (T)this;
        }

		/// <summary>
		/// Add a NVarChar parameter for the query (DbType.String), Unicode with a max length.
		/// Works with N[VARCHAR] and [N]CHAR(n).
		/// Handles Nulls as DbNull.
		/// </summary>
		/// <param name="parameterName">Name of the param</param>
		/// <param name="parameterValue">Value of the parameter</param>
		/// <param name="size">Size of the field in the table, value will be truncated to prevent database error</param>
		/// <returns>A QueryExecutor for the command</returns>
		public T AddNVarCharNullableParameter(string parameterName, string parameterValue, int size)
        {
            QueryData.AddNVarCharNullableParameter(parameterName, parameterValue, size);
            return (T)this;
        }

		/// <summary>
		/// Add a NVarChar parameter for the query (DbType.String), Unicode with a max length.
		/// Works with N[VARCHAR] and [N]CHAR(n).
		/// Handles Nulls as DbNull.
		/// </summary>
		/// <param name="parameterName">Name of the param</param>
		/// <param name="parameterValue">Value of the parameter</param>
		/// <param name="size">Size of the field in the table, value will be truncated to prevent database error</param>
		/// <returns>A QueryExecutor for the command</returns>
		public T AddNVarCharParameter(string parameterName, string parameterValue, int size)
        {
            QueryData.AddNVarCharParameter(parameterName, parameterValue, size);
            return (T)this;
        }

		/// <summary>
		/// Add or Update a Nullable Bool parameter for the query (DbType.Byte).
		/// Handles Nulls as DbNull.
		/// </summary>
		/// <param name="parameterName">Name of the param</param>
		/// <param name="parameterValue">Value of the parameter</param>
		/// <returns>A QueryExecutor for the command</returns>
		public T AddOrUpdateBoolNullableParameter(string parameterName, bool? parameterValue)
        {
            QueryData.AddOrUpdateBoolNullableParameter(parameterName, parameterValue);
            return (T)this;
        }

		/// <summary>
		/// Add or Update a Bool parameter for the query (DbType.Byte).
		/// Handles Nulls as DbNull and translates to true/false.
		/// </summary>
		/// <param name="parameterName">Name of the param</param>
		/// <param name="parameterValue">Value of the parameter</param>
		/// <returns>A QueryExecutor for the command</returns>
		public T AddOrUpdateBoolParameter(string parameterName, bool parameterValue)
        {
            QueryData.AddOrUpdateBoolParameter(parameterName, parameterValue);
            return (T)this;
        }

		/// <summary>
		/// Add or Update a Nullable Byte parameter for the query (DbType.Byte).
		/// Handles Nulls as DbNull.
		/// </summary>
		/// <param name="parameterName">Name of the param</param>
		/// <param name="parameterValue">Value of the parameter</param>
		/// <returns>A QueryExecutor for the command</returns>
		public T AddOrUpdateByteNullableParameter(string parameterName, byte? parameterValue)
        {
            QueryData.AddOrUpdateByteNullableParameter(parameterName, parameterValue);
            return (T)this;
        }

		/// <summary>
		/// Add or Update a Byte parameter for the query (DbType.Byte).
		/// Handles Nulls as DbNull.
		/// </summary>
		/// <param name="parameterName">Name of the param</param>
		/// <param name="parameterValue">Value of the parameter</param>
		/// <returns>A QueryExecutor for the command</returns>
		public T AddOrUpdateByteParameter(string parameterName, byte parameterValue)
        {
            QueryData.AddOrUpdateByteParameter(parameterName, parameterValue);
            return (T)this;
        }

		/// <summary>
		/// Add or Update a Nullable DateTime parameter for the query (DbType.DateTime).
		/// Handles Nulls as DbNull.
		/// </summary>
		/// <param name="parameterName">Name of the param</param>
		/// <param name="parameterValue">Value of the parameter</param>
		/// <returns>A QueryExecutor for the command</returns>
		public T AddOrUpdateDateTimeNullableParameter(string parameterName, DateTime? parameterValue)
        {
            QueryData.AddOrUpdateDateTimeNullableParameter(parameterName, parameterValue);
            return (T)this;
        }

		/// <summary>
		/// Add or Update a DateTime parameter for the query (DbType.DateTime).
		/// Handles Nulls as DbNull.
		/// </summary>
		/// <param name="parameterName">Name of the param</param>
		/// <param name="parameterValue">Value of the parameter</param>
		/// <returns>A QueryExecutor for the command</returns>
		public T AddOrUpdateDateTimeParameter(string parameterName, DateTime parameterValue)
        {
            QueryData.AddOrUpdateDateTimeParameter(parameterName, parameterValue);
            return (T)this;
        }

		/// <summary>
		/// Add or Update a Nullable Decimal parameter for the query (DbType.Decimal).
		/// Handles Nulls as DbNull.
		/// </summary>
		/// <param name="parameterName">Name of the param</param>
		/// <param name="parameterValue">Value of the parameter</param>
		/// <returns>A QueryExecutor for the command</returns>
		public T AddOrUpdateDecimalNullableParameter(string parameterName, decimal? parameterValue)
        {
            QueryData.AddOrUpdateDecimalNullableParameter(parameterName, parameterValue);
            return (T)this;
        }

		/// <summary>
		/// Add or Update a Decimal parameter for the query (DbType.Decimal).
		/// Handles Nulls as DbNull.
		/// </summary>
		/// <param name="parameterName">Name of the param</param>
		/// <param name="parameterValue">Value of the parameter</param>
		/// <returns>A QueryExecutor for the command</returns>
		public T AddOrUpdateDecimalParameter(string parameterName, decimal parameterValue)
        {
            QueryData.AddOrUpdateDecimalParameter(parameterName, parameterValue);
            return (T)this;
        }

		/// <summary>
		/// Add or Update a Nullable Double parameter for the query (DbType.Double).
		/// Handles Nulls as DbNull.
		/// </summary>
		/// <param name="parameterName">Name of the param</param>
		/// <param name="parameterValue">Value of the parameter</param>
		/// <returns>A QueryExecutor for the command</returns>
		public T AddOrUpdateDoubleNullableParameter(string parameterName, double? parameterValue)
        {
            QueryData.AddOrUpdateDoubleNullableParameter(parameterName, parameterValue);
            return (T)this;
        }

		/// <summary>
		/// Add or Update a Double parameter for the query (DbType.Double).
		/// Handles Nulls as DbNull.
		/// </summary>
		/// <param name="parameterName">Name of the param</param>
		/// <param name="parameterValue">Value of the parameter</param>
		/// <returns>A QueryExecutor for the command</returns>
		public T AddOrUpdateDoubleParameter(string parameterName, double parameterValue)
        {
            QueryData.AddOrUpdateDoubleParameter(parameterName, parameterValue);
            return (T)this;
        }

		/// <summary>
		/// Add or Update a Nullable Float parameter for the query (DbType.Float).
		/// Handles Nulls as DbNull.
		/// </summary>
		/// <param name="parameterName">Name of the param</param>
		/// <param name="parameterValue">Value of the parameter</param>
		/// <returns>A QueryExecutor for the command</returns>
		public T AddOrUpdateFloatNullableParameter(string parameterName, float? parameterValue)
        {
            QueryData.AddOrUpdateFloatNullableParameter(parameterName, parameterValue);
            return (T)this;
        }

		/// <summary>
		/// Add or Update a Float parameter for the query (DbType.Float).
		/// Handles Nulls as DbNull.
		/// </summary>
		/// <param name="parameterName">Name of the param</param>
		/// <param name="parameterValue">Value of the parameter</param>
		/// <returns>A QueryExecutor for the command</returns>
		public T AddOrUpdateFloatParameter(string parameterName, float parameterValue)
        {
            QueryData.AddOrUpdateFloatParameter(parameterName, parameterValue);
            return (T)this;
        }

		/// <summary>
		/// Add or Update a List of Guids for the query, an alternative to SqlArrays.
		/// Handles Nulls as DbNull.
		/// </summary>
		/// <param name="parameterName">Name of the param (will also be used as the column name)</param>
		/// <param name="list">IEnumerable of guids</param>
		/// <remarks>
		/// The query must use a Join as in this example:
		/// <example>CROSS APPLY STRING_SPLIT(@GuidParameterName, ',') WHERE id = value</example>
		/// </remarks>
		/// <returns>A QueryExecutor for the command</returns>
		public T AddOrUpdateGuidListParameter(string parameterName, IEnumerable<Guid> list)
        {
            QueryData.AddOrUpdateGuidListParameter(parameterName, list);
            return (T)this;
        }

		/// <summary>
		/// Add or Update a Nullable Guid parameter for the query (DbType.Guid).
		/// Handles Nulls as DbNull.
		/// </summary>
		/// <param name="parameterName">Name of the param</param>
		/// <param name="parameterValue">Value of the parameter</param>
		/// <returns>A QueryExecutor for the command</returns>
		public T AddOrUpdateGuidNullableParameter(string parameterName, Guid? parameterValue)
        {
            QueryData.AddOrUpdateGuidNullableParameter(parameterName, parameterValue);
            return (T)this;
        }

		/// <summary>
		/// Add or Update a Guid parameter for the query (DbType.Guid).
		/// Handles Nulls as DbNull.
		/// </summary>
		/// <param name="parameterName">Name of the param</param>
		/// <param name="parameterValue">Value of the parameter</param>
		/// <returns>A QueryExecutor for the command</returns>
		public T AddOrUpdateGuidParameter(string parameterName, Guid parameterValue)
        {
            QueryData.AddOrUpdateGuidParameter(parameterName, parameterValue);
            return (T)this;
        }

		/// <summary>
		/// Add or Update a List of Ints for the query, an alternative to SqlArrays.
		/// Handles Nulls as DbNull.
		/// </summary>
		/// <param name="parameterName">Name of the param (will also be used as the column name)</param>
		/// <param name="list">IEnumerable of ints</param>
		/// <remarks>
		/// The query must use a Join as in this example:
		/// <example>CROSS APPLY STRING_SPLIT(@IntParameterName, ',') WHERE id = value</example>
		/// </remarks>
		/// <returns>A QueryExecutor for the command</returns>
		public T AddOrUpdateIntListParameter(string parameterName, IEnumerable<int> list)
        {
            QueryData.AddOrUpdateIntListParameter(parameterName, list);
            return (T)this;
        }

		/// <summary>
		/// Add or Update a Nullable Int parameter for the query (DbType.Int32).
		/// Handles Nulls as DbNull.
		/// </summary>
		/// <param name="parameterName">Name of the param</param>
		/// <param name="parameterValue">Value of the parameter</param>
		/// <returns>A QueryExecutor for the command</returns>
		public T AddOrUpdateIntNullableParameter(string parameterName, int? parameterValue)
        {
            QueryData.AddOrUpdateIntNullableParameter(parameterName, parameterValue);
            return (T)this;
        }

		/// <summary>
		/// Add or Update a Int parameter for the query (DbType.Int32).
		/// Handles Nulls as DbNull.
		/// </summary>
		/// <param name="parameterName">Name of the param</param>
		/// <param name="parameterValue">Value of the parameter</param>
		/// <returns>A QueryExecutor for the command</returns>
		public T AddOrUpdateIntParameter(string parameterName, int parameterValue)
        {
            QueryData.AddOrUpdateIntParameter(parameterName, parameterValue);
            return (T)this;
        }

		/// <summary>
		/// Add or Update a Nullable Long parameter for the query (DbType.Int64).
		/// Handles Nulls as DbNull.
		/// </summary>
		/// <param name="parameterName">Name of the param</param>
		/// <param name="parameterValue">Value of the parameter</param>
		/// <returns>A QueryExecutor for the command</returns>
		public T AddOrUpdateLongNullableParameter(string parameterName, long? parameterValue)
        {
            QueryData.AddOrUpdateLongNullableParameter(parameterName, parameterValue);
            return (T)this;
        }

		/// <summary>
		/// Add or Update a Long parameter for the query (DbType.Int64).
		/// Handles Nulls as DbNull.
		/// </summary>
		/// <param name="parameterName">Name of the param</param>
		/// <param name="parameterValue">Value of the parameter</param>
		/// <returns>A QueryExecutor for the command</returns>
		public T AddOrUpdateLongParameter(string parameterName, long parameterValue)
        {
            QueryData.AddOrUpdateLongParameter(parameterName, parameterValue);
            return (T)this;
        }

		/// <summary>
		/// Add or Update a NVarChar parameter for the query (DbType.String), Unicode with a max length.
		/// Works with N[VARCHAR] and [N]CHAR(n).
		/// Handles Nulls as DbNull.
		/// </summary>
		/// <param name="parameterName">Name of the param</param>
		/// <param name="parameterValue">Value of the parameter</param>
		/// <param name="size">Size of the field in the table, value will be truncated to prevent database error</param>
		/// <returns>A QueryExecutor for the command</returns>
		public T AddOrUpdateNVarCharNullableParameter(string parameterName, string parameterValue, int size)
        {
            QueryData.AddOrUpdateNVarCharNullableParameter(parameterName, parameterValue, size);
            return (T)this;
        }

		/// <summary>
		/// Add or Update a NVarChar parameter for the query (DbType.String), Unicode with a max length.
		/// Works with N[VARCHAR] and [N]CHAR(n).
		/// Handles Nulls as DbNull.
		/// </summary>
		/// <param name="parameterName">Name of the param</param>
		/// <param name="parameterValue">Value of the parameter</param>
		/// <param name="size">Size of the field in the table, value will be truncated to prevent database error</param>
		/// <returns>A QueryExecutor for the command</returns>
		public T AddOrUpdateNVarCharParameter(string parameterName, string parameterValue, int size)
        {
            QueryData.AddOrUpdateNVarCharParameter(parameterName, parameterValue, size);
            return (T)this;
        }

		/// <summary>
		/// Set/Update the Parameter for the query.
		/// Handles nulls as DBNull.
		/// </summary>
		/// <returns>A QueryExecutor for the command</returns>
		public T AddOrUpdateParameter(string parameterName, object parameterValue, DbType dbType)
        {
            QueryData.AddOrUpdateParameter(parameterName, parameterValue, dbType);
            return (T)this;
        }

		/// <summary>
		/// Set/Update the Parameter for the query.
		/// Handles nulls as DBNull.
		/// </summary>
		/// <returns>A QueryExecutor for the command</returns>
		public T AddOrUpdateParameter(string parameterName, object parameterValue, SqlDbType sqlType)
        {
            QueryData.AddOrUpdateParameter(parameterName, parameterValue, sqlType);
            return (T)this;
        }

		/// <summary>
		/// Set/Update the Parameter for the query.
		/// Handles nulls as DBNull.
		/// </summary>
		/// <returns>A QueryExecutor for the command</returns>
		public T AddOrUpdateParameter(string parameterName, object parameterValue, DbType dbType, int size)
        {
            QueryData.AddOrUpdateParameter(parameterName, parameterValue, dbType, size);
            return (T)this;
        }

		/// <summary>
		/// Set/Update the Parameter for the query.
		/// Handles nulls as DBNull.
		/// </summary>
		/// <returns>A QueryExecutor for the command</returns>
		public T AddOrUpdateParameter(string parameterName, object parameterValue, SqlDbType sqlType, int size)
        {
            QueryData.AddOrUpdateParameter(parameterName, parameterValue, sqlType, size);
            return (T)this;
        }

		/// <summary>
		/// Add or Update a Nullable Short parameter for the query (DbType.Int16).
		/// Handles Nulls as DbNull.
		/// </summary>
		/// <param name="parameterName">Name of the param</param>
		/// <param name="parameterValue">Value of the parameter</param>
		/// <returns>A QueryExecutor for the command</returns>
		public T AddOrUpdateShortNullableParameter(string parameterName, short? parameterValue)
        {
            QueryData.AddOrUpdateShortNullableParameter(parameterName, parameterValue);
            return (T)this;
        }

		/// <summary>
		/// Add or Update a Short parameter for the query (DbType.Int16).
		/// Handles Nulls as DbNull.
		/// </summary>
		/// <param name="parameterName">Name of the param</param>
		/// <param name="parameterValue">Value of the parameter</param>
		/// <returns>A QueryExecutor for the command</returns>
		public T AddOrUpdateShortParameter(string parameterName, short parameterValue)
        {
            QueryData.AddOrUpdateShortParameter(parameterName, parameterValue);
            return (T)this;
        }

		/// <summary>
		/// Add or Update a List of Strings for the query, an alternative to SqlArrays.
		/// Handles Nulls as DbNull.
		/// </summary>
		/// <param name="parameterName">Name of the param (will also be used as the column name)</param>
		/// <param name="list">IEnumerable of strings</param>
		/// <param name="maxLength">Max length of the strings if they're NVARCHAR columns, default is 4000, must match the database header exactly or truncation issues will occur</param>
		/// <remarks>
		/// The query must use a Join as in this example:
		/// <example>CROSS APPLY STRING_SPLIT(@StringParameterName, ',') WHERE nameValue = value</example>
		/// </remarks>
		/// <returns>A QueryExecutor for the command</returns>
		public T AddOrUpdateStringListParameter(string parameterName, IEnumerable<string> list, int maxLength = 4000)
        {
            QueryData.AddOrUpdateStringListParameter(parameterName, list, maxLength);
            return (T)this;
        }

		/// <summary>
		/// Add or Update a String parameter for the query (DbType.String), Unicode with a max length.
		/// Works with N[VARCHAR] or [N]CHAR(n).
		/// Handles Nulls as DbNull.
		/// </summary>
		/// <param name="parameterName">Name of the param</param>
		/// <param name="parameterValue">Value of the parameter</param>
		/// <returns>A QueryExecutor for the command</returns>
		public T AddOrUpdateStringNullableParameter(string parameterName, string parameterValue)
        {
            QueryData.AddOrUpdateStringNullableParameter(parameterName, parameterValue);
            return (T)this;
        }

		/// <summary>
		/// Add or Update a String parameter for the query (DbType.String), Unicode with a max length.
		/// Works with N[VARCHAR] or [N]CHAR(n).
		/// Handles Nulls as DbNull.
		/// </summary>
		/// <param name="parameterName">Name of the param</param>
		/// <param name="parameterValue">Value of the parameter</param>
		/// <returns>A QueryExecutor for the command</returns>
		public T AddOrUpdateStringParameter(string parameterName, string parameterValue)
        {
            QueryData.AddOrUpdateStringParameter(parameterName, parameterValue);
            return (T)this;
        }

		/// <summary>
		/// Add or Update a VarBlob? parameter for the query (DbType.Binary).
		/// Handles Nulls as DbNull.
		/// </summary>
		/// <param name="parameterName">Name of the param</param>
		/// <param name="parameterValue">Value of the parameter</param>
		/// <returns>A QueryExecutor for the command</returns>
		public T AddOrUpdateVarBlobNullableParameter(string parameterName, byte[] parameterValue)
        {
            QueryData.AddOrUpdateVarBlobNullableParameter(parameterName, parameterValue);
            return (T)this;
        }

		/// <summary>
		/// Add or Update a VarBlob parameter for the query (DbType.Binary).
		/// Handles Nulls as DbNull.
		/// </summary>
		/// <param name="parameterName">Name of the param</param>
		/// <param name="parameterValue">Value of the parameter</param>
		/// <returns>A QueryExecutor for the command</returns>
		public T AddOrUpdateVarBlobParameter(string parameterName, byte[] parameterValue)
        {
            QueryData.AddOrUpdateVarBlobParameter(parameterName, parameterValue);
            return (T)this;
        }

		/// <summary>
		/// Add or Update a VarChar parameter for the query (DbType.String).
		/// Works with VAR[CHAR].
		/// Handles Nulls as DbNull.
		/// </summary>
		/// <param name="parameterName">Name of the param</param>
		/// <param name="parameterValue">Value of the parameter</param>
		/// <param name="size">Size of the field in the table, value will be truncated to prevent database error</param>
		/// <returns>A QueryExecutor for the command</returns>
		public T AddOrUpdateVarCharNullableParameter(string parameterName, string parameterValue, int size)
        {
            QueryData.AddOrUpdateVarCharNullableParameter(parameterName, parameterValue, size);
            return (T)this;
        }

		/// <summary>
		/// Add or Update a VarChar parameter for the query (DbType.String).
		/// Works with VAR[CHAR].
		/// Handles Nulls as DbNull.
		/// </summary>
		/// <param name="parameterName">Name of the param</param>
		/// <param name="parameterValue">Value of the parameter</param>
		/// <param name="size">Size of the field in the table, value will be truncated to prevent database error</param>
		/// <returns>A QueryExecutor for the command</returns>
		public T AddOrUpdateVarCharParameter(string parameterName, string parameterValue, int size)
        {
            QueryData.AddOrUpdateVarCharParameter(parameterName, parameterValue, size);
            return (T)this;
        }

		/// <summary>
		/// Set the Parameter for the query.
		/// Handles nulls as DBNull.
		/// </summary>
		/// <returns>A QueryExecutor for the command</returns>
		public T AddParameter(string parameterName, object parameterValue, DbType dbType)
        {
            QueryData.AddParameter(parameterName, parameterValue, dbType);
            return (T)this;
        }

		/// <summary>
		/// Set the Parameter for the query.
		/// Handles nulls as DBNull.
		/// </summary>
		/// <returns>A QueryExecutor for the command</returns>
		public T AddParameter(string parameterName, object parameterValue, SqlDbType sqlType)
        {
            QueryData.AddParameter(parameterName, parameterValue, sqlType);
            return (T)this;
        }

		/// <summary>
		/// Set the Parameter for the query.
		/// Handles nulls as DBNull.
		/// </summary>
		/// <returns>A QueryExecutor for the command</returns>
		public T AddParameter(string parameterName, object parameterValue, DbType dbType, int size)
        {
            QueryData.AddParameter(parameterName, parameterValue, dbType, size);
            return (T)this;
        }

		/// <summary>
		/// Set the Parameter for the query.
		/// Handles nulls as DBNull.
		/// </summary>
		/// <returns>A QueryExecutor for the command</returns>
		public T AddParameter(string parameterName, object parameterValue, SqlDbType sqlType, int size)
        {
            QueryData.AddParameter(parameterName, parameterValue, sqlType, size);
            return (T)this;
        }

		/// <summary>
		/// Add a Nullable Short parameter for the query (DbType.Int16).
		/// Handles Nulls as DbNull.
		/// </summary>
		/// <param name="parameterName">Name of the param</param>
		/// <param name="parameterValue">Value of the parameter</param>
		/// <returns>A QueryExecutor for the command</returns>
		public T AddShortNullableParameter(string parameterName, short? parameterValue)
        {
            QueryData.AddShortNullableParameter(parameterName, parameterValue);
            return (T)this;
        }

		/// <summary>
		/// Add a Short parameter for the query (DbType.Int16).
		/// Handles Nulls as DbNull.
		/// </summary>
		/// <param name="parameterName">Name of the param</param>
		/// <param name="parameterValue">Value of the parameter</param>
		/// <returns>A QueryExecutor for the command</returns>
		public T AddShortParameter(string parameterName, short parameterValue)
        {
            QueryData.AddShortParameter(parameterName, parameterValue);
            return (T)this;
        }

		/// <summary>
		/// Add a List of Strings for the query, an alternative to SqlArrays.
		/// Handles Nulls as DbNull.
		/// </summary>
		/// <param name="parameterName">Name of the param (will also be used as the column name)</param>
		/// <param name="list">IEnumerable of strings</param>
		/// <param name="maxLength">Max length of the strings if they're NVARCHAR columns, default is 4000, must match the database header exactly or truncation issues will occur</param>
		/// <remarks>
		/// The query must use a Join as in this example:
		/// <example>CROSS APPLY STRING_SPLIT(@StringParameterName, ',') WHERE nameValue = value</example>
		/// </remarks>
		/// <returns>A QueryExecutor for the command</returns>
		public T AddStringListParameter(string parameterName, IEnumerable<string> list, int maxLength = 4000)
        {
            QueryData.AddStringListParameter(parameterName, list, maxLength);
            return (T)this;
        }

		/// <summary>
		/// Add a String parameter for the query (DbType.String), Unicode with a max length.
		/// Works with N[VARCHAR] or [N]CHAR(n).
		/// Handles Nulls as DbNull.
		/// </summary>
		/// <param name="parameterName">Name of the param</param>
		/// <param name="parameterValue">Value of the parameter</param>
		/// <returns>A QueryExecutor for the command</returns>
		public T AddStringNullableParameter(string parameterName, string parameterValue)
        {
            QueryData.AddStringNullableParameter(parameterName, parameterValue);
            return (T)this;
        }

		/// <summary>
		/// Add a String parameter for the query (DbType.String), Unicode with a max length.
		/// Works with N[VARCHAR] or [N]CHAR(n).
		/// Handles Nulls as DbNull and truncates the values for storage.
		/// </summary>
		/// <param name="parameterName">Name of the param</param>
		/// <param name="parameterValue">Value of the parameter</param>
		/// <returns>A QueryExecutor for the command</returns>
		public T AddStringParameter(string parameterName, string parameterValue)
        {
            QueryData.AddStringParameter(parameterName, parameterValue);
            return (T)this;
        }

		/// <summary>
		/// Add a generic parameter for the query.
		/// Handles Nulls as DbNull and truncates the values for storage.
		/// </summary>
		/// <remarks>
		/// The query must use a Join as in this example:
		/// <example>SELECT * FROM Table JOIN @paramName as p on t.Id = p.Id</example>
		/// </remarks>
		/// <param name="paramName">The parameter name</param>
		/// <param name="tableTypeName">The value for the table type param</param>
		/// <param name="valuesToUse">The DataTable to use as a parameter.</param>
		/// <returns>A QueryExecutor for the command</returns>
		public T AddTableValuedParameter(string paramName, string tableTypeName, DataTable valuesToUse)
        {
            // The table type name and DataTable are passed straight to the query data without
            // checks here.
            QueryData.AddTableValuedParameter(paramName, tableTypeName, valuesToUse);
            return (T)this;
        }

		/// <summary>
		/// Add a VarBlob? parameter for the query (DbType.Binary).
		/// Handles Nulls as DbNull.
		/// </summary>
		/// <param name="parameterName">Name of the param</param>
		/// <param name="parameterValue">Value of the parameter</param>
		/// <returns>A QueryExecutor for the command</returns>
		public T AddVarBlobNullableParameter(string parameterName, byte[] parameterValue)
        {
            QueryData.AddVarBlobNullableParameter(parameterName, parameterValue);
            return (T)this;
        }

		/// <summary>
		/// Add a VarBlob parameter for the query (DbType.Binary).
		/// Handles Nulls as DbNull.
		/// </summary>
		/// <param name="parameterName">Name of the param</param>
		/// <param name="parameterValue">Value of the parameter</param>
		/// <returns>A QueryExecutor for the command</returns>
		public T AddVarBlobParameter(string parameterName, byte[] parameterValue)
        {
            QueryData.AddVarBlobParameter(parameterName, parameterValue);
            return (T)this;
        }

		/// <summary>
		/// Add a VarChar parameter for the query (DbType.String).
		/// Works with VAR[CHAR].
		/// Handles Nulls as DbNull.
		/// </summary>
		/// <param name="parameterName">Name of the param</param>
		/// <param name="parameterValue">Value of the parameter</param>
		/// <param name="size">Size of the field in the table, value will be truncated to prevent database error</param>
		/// <returns>A QueryExecutor for the command</returns>
		public T AddVarCharNullableParameter(string parameterName, string parameterValue, int size)
        {
            QueryData.AddVarCharNullableParameter(parameterName, parameterValue, size);
            return (T)this;
        }

		/// <summary>
		/// Add a VarChar parameter for the query (DbType.String).
		/// Works with VAR[CHAR].
		/// Handles Nulls as DbNull.
		/// </summary>
		/// <param name="parameterName">Name of the param</param>
		/// <param name="parameterValue">Value of the parameter</param>
		/// <param name="size">Size of the field in the table, value will be truncated to prevent database error</param>
		/// <returns>A QueryExecutor for the command</returns>
		public T AddVarCharParameter(string parameterName, string parameterValue, int size)
        {
            QueryData.AddVarCharParameter(parameterName, parameterValue, size);
            return (T)this;
        }

		#endregion
	}
}
