/*
 * Wraps a query executor in a fluent builder whose every method forwards its arguments unchanged
 * to the executor's InternalQuery and then returns the same wrapper, so calls can be chained. The
 * wrapper keeps no state beyond its reference to the executor. Parameters, retry delegates, text
 * and timeout all land on the shared query object, where the executor can see them. Each call
 * reads Qex.InternalQuery afresh, so settings apply in the order the calls are made, to whatever
 * query object the executor holds at that moment. No method here returns the executor itself, so a
 * caller who needs to run the query must keep its own reference to the executor.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;

namespace VELMELIA.GenUtils.Sql
{
    /// <summary>
    /// The class is sealed, so any new forwarding method has to be added here. The constraint T :
    /// QueryExecutorBase&lt;T&gt; ties the type argument to the executor's own derived type. T
    /// appears only in that constraint and in return types, never inside a method body.
    /// </summary>
    public sealed class ConditionalQueryExecutor<T> where T : QueryExecutorBase<T>
    {
        /// <summary>
        /// This field is the wrapper's only state; the constructor sets it once and it is readonly
        /// afterwards. It is never checked for null, so a null executor shows up as a
        /// NullReferenceException on the first forwarded call, not at construction.
        /// </summary>
        private readonly QueryExecutorBase<T> Qex;

        /// <summary>
        /// The constructor is internal, so only code in the same assembly can create a wrapper.
        /// Several wrappers built over one executor all write to that executor's single query, so
        /// their parameters and settings mix.
        /// </summary>
        internal ConditionalQueryExecutor(QueryExecutorBase<T> queryExecutor)
        {
            Qex = queryExecutor;
        }

        /// <summary>
        /// The typed parameter methods start here. Each passes the name and value straight through,
        /// and nothing is validated or converted at this level. A nullable argument that is null
        /// reaches the query as null, and the query's method decides how it is stored.
        /// </summary>
        public ConditionalQueryExecutor<T> AddBoolNullableParameter(string parameterName, bool? parameterValue)
        {
            Qex.InternalQuery.AddBoolNullableParameter(parameterName, parameterValue);
            // Returning this rather than a new wrapper keeps one object per chain, so every later
            // call in the chain goes through the same Qex.
            return this;
        }

        public ConditionalQueryExecutor<T> AddBoolParameter(string parameterName, bool parameterValue)
        {
            Qex.InternalQuery.AddBoolParameter(parameterName, parameterValue);
            return this;
        }

        public ConditionalQueryExecutor<T> AddByteNullableParameter(string parameterName, byte? parameterValue)
        {
            Qex.InternalQuery.AddByteNullableParameter(parameterName, parameterValue);
            return this;
        }

        public ConditionalQueryExecutor<T> AddByteParameter(string parameterName, byte parameterValue)
        {
            Qex.InternalQuery.AddByteParameter(parameterName, parameterValue);
            return this;
        }

        /// <summary>
        /// The DateTime is passed as the struct it is, Kind included. Any conversion to a database
        /// type happens in the query's method, not here.
        /// </summary>
        public ConditionalQueryExecutor<T> AddDateTimeNullableParameter(string parameterName, DateTime? parameterValue)
        {
            Qex.InternalQuery.AddDateTimeNullableParameter(parameterName, parameterValue);
            return this;
        }

        public ConditionalQueryExecutor<T> AddDateTimeParameter(string parameterName, DateTime parameterValue)
        {
            Qex.InternalQuery.AddDateTimeParameter(parameterName, parameterValue);
            return this;
        }

        public ConditionalQueryExecutor<T> AddDecimalNullableParameter(string parameterName, decimal? parameterValue)
        {
            Qex.InternalQuery.AddDecimalNullableParameter(parameterName, parameterValue);
            return this;
        }

        public ConditionalQueryExecutor<T> AddDecimalParameter(string parameterName, decimal parameterValue)
        {
            Qex.InternalQuery.AddDecimalParameter(parameterName, parameterValue);
            return this;
        }

        public ConditionalQueryExecutor<T> AddDoubleNullableParameter(string parameterName, double? parameterValue)
        {
            Qex.InternalQuery.AddDoubleNullableParameter(parameterName, parameterValue);
            return this;
        }

        public ConditionalQueryExecutor<T> AddDoubleParameter(string parameterName, double parameterValue)
        {
            Qex.InternalQuery.AddDoubleParameter(parameterName, parameterValue);
            return this;
        }

        public ConditionalQueryExecutor<T> AddFloatNullableParameter(string parameterName, float? parameterValue)
        {
            Qex.InternalQuery.AddFloatNullableParameter(parameterName, parameterValue);
            return this;
        }

        public ConditionalQueryExecutor<T> AddFloatParameter(string parameterName, float parameterValue)
        {
            Qex.InternalQuery.AddFloatParameter(parameterName, parameterValue);
            return this;
        }

        /// <summary>
        /// The list is handed over as the IEnumerable it is, without being enumerated or
        /// materialised here. When it is read, and whether a lazy sequence runs once or several
        /// times, depends on the query's method.
        /// </summary>
        public ConditionalQueryExecutor<T> AddGuidListParameter(string parameterName, IEnumerable<Guid> list)
        {
            Qex.InternalQuery.AddGuidListParameter(parameterName, list);
            return this;
        }

        public ConditionalQueryExecutor<T> AddGuidNullableParameter(string parameterName, Guid? parameterValue)
        {
            Qex.InternalQuery.AddGuidNullableParameter(parameterName, parameterValue);
            return this;
        }

        public ConditionalQueryExecutor<T> AddGuidParameter(string parameterName, Guid parameterValue)
        {
            Qex.InternalQuery.AddGuidParameter(parameterName, parameterValue);
            return this;
        }

        public ConditionalQueryExecutor<T> AddIntListParameter(string parameterName, IEnumerable<int> list)
        {
            Qex.InternalQuery.AddIntListParameter(parameterName, list);
            return this;
        }

        public ConditionalQueryExecutor<T> AddIntNullableParameter(string parameterName, int? parameterValue)
        {
            Qex.InternalQuery.AddIntNullableParameter(parameterName, parameterValue);
            return this;
        }

        public ConditionalQueryExecutor<T> AddIntParameter(string parameterName, int parameterValue)
        {
            Qex.InternalQuery.AddIntParameter(parameterName, parameterValue);
            return this;
        }

        public ConditionalQueryExecutor<T> AddLongNullableParameter(string parameterName, long? parameterValue)
        {
            Qex.InternalQuery.AddLongNullableParameter(parameterName, parameterValue);
            return this;
        }

        public ConditionalQueryExecutor<T> AddLongParameter(string parameterName, long parameterValue)
        {
            Qex.InternalQuery.AddLongParameter(parameterName, parameterValue);
            return this;
        }

        /// <summary>
        /// The size travels unchanged alongside the value. Nothing at this level checks that the
        /// string fits in size or that size is positive. Because parameterName and parameterValue
        /// are both strings, swapping them still compiles, so argument order is the caller's
        /// responsibility.
        /// </summary>
        public ConditionalQueryExecutor<T> AddNVarCharNullableParameter(string parameterName, string parameterValue, int size)
        {
            Qex.InternalQuery.AddNVarCharNullableParameter(parameterName, parameterValue, size);
            return this;
        }

        public ConditionalQueryExecutor<T> AddNVarCharParameter(string parameterName, string parameterValue, int size)
        {
            Qex.InternalQuery.AddNVarCharParameter(parameterName, parameterValue, size);
            return this;
        }

        /// <summary>
        /// The AddOrUpdate methods mirror the Add methods one for one and call the same-named
        /// method on the query. Whatever distinguishes the two families happens there, not in this
        /// wrapper, so changing that behaviour means editing the query class.
        /// </summary>
        public ConditionalQueryExecutor<T> AddOrUpdateBoolNullableParameter(string parameterName, bool? parameterValue)
        {
            Qex.InternalQuery.AddOrUpdateBoolNullableParameter(parameterName, parameterValue);
            return this;
        }

        public ConditionalQueryExecutor<T> AddOrUpdateBoolParameter(string parameterName, bool parameterValue)
        {
            Qex.InternalQuery.AddOrUpdateBoolParameter(parameterName, parameterValue);
            return this;
        }

        public ConditionalQueryExecutor<T> AddOrUpdateByteNullableParameter(string parameterName, byte? parameterValue)
        {
            Qex.InternalQuery.AddOrUpdateByteNullableParameter(parameterName, parameterValue);
            return this;
        }

        public ConditionalQueryExecutor<T> AddOrUpdateByteParameter(string parameterName, byte parameterValue)
        {
            Qex.InternalQuery.AddOrUpdateByteParameter(parameterName, parameterValue);
            return this;
        }

        public ConditionalQueryExecutor<T> AddOrUpdateDateTimeNullableParameter(string parameterName, DateTime? parameterValue)
        {
            Qex.InternalQuery.AddOrUpdateDateTimeNullableParameter(parameterName, parameterValue);
            return this;
        }

        public ConditionalQueryExecutor<T> AddOrUpdateDateTimeParameter(string parameterName, DateTime parameterValue)
        {
            Qex.InternalQuery.AddOrUpdateDateTimeParameter(parameterName, parameterValue);
            return this;
        }

        public ConditionalQueryExecutor<T> AddOrUpdateDecimalNullableParameter(string parameterName, decimal? parameterValue)
        {
            Qex.InternalQuery.AddOrUpdateDecimalNullableParameter(parameterName, parameterValue);
            return this;
        }

        public ConditionalQueryExecutor<T> AddOrUpdateDecimalParameter(string parameterName, decimal parameterValue)
        {
            Qex.InternalQuery.AddOrUpdateDecimalParameter(parameterName, parameterValue);
            return this;
        }

        public ConditionalQueryExecutor<T> AddOrUpdateDoubleNullableParameter(string parameterName, double? parameterValue)
        {
            Qex.InternalQuery.AddOrUpdateDoubleNullableParameter(parameterName, parameterValue);
            return this;
        }

        public ConditionalQueryExecutor<T> AddOrUpdateDoubleParameter(string parameterName, double parameterValue)
        {
            Qex.InternalQuery.AddOrUpdateDoubleParameter(parameterName, parameterValue);
            return this;
        }

        public ConditionalQueryExecutor<T> AddOrUpdateFloatNullableParameter(string parameterName, float? parameterValue)
        {
            Qex.InternalQuery.AddOrUpdateFloatNullableParameter(parameterName, parameterValue);
            return this;
        }

        public ConditionalQueryExecutor<T> AddOrUpdateFloatParameter(string parameterName, float parameterValue)
        {
            Qex.InternalQuery.AddOrUpdateFloatParameter(parameterName, parameterValue);
            return this;
        }


        /// <summary>
        /// This is the AddOrUpdate counterpart of AddGuidListParameter. The sequence is forwarded
        /// without being enumerated here, just as in the Add form.
        /// </summary>
        public ConditionalQueryExecutor<T> AddOrUpdateGuidListParameter(string parameterName, IEnumerable<Guid> list)
        {
            Qex.InternalQuery.AddOrUpdateGuidListParameter(parameterName, list);
            return this;
        }

        public ConditionalQueryExecutor<T> AddOrUpdateGuidNullableParameter(string parameterName, Guid? parameterValue)
        {
            Qex.InternalQuery.AddOrUpdateGuidNullableParameter(parameterName, parameterValue);
            return this;
        }

        public ConditionalQueryExecutor<T> AddOrUpdateGuidParameter(string parameterName, Guid parameterValue)
        {
            Qex.InternalQuery.AddOrUpdateGuidParameter(parameterName, parameterValue);
            return this;
        }

        public ConditionalQueryExecutor<T> AddOrUpdateIntListParameter(string parameterName, IEnumerable<int> list)
        {
            Qex.InternalQuery.AddOrUpdateIntListParameter(parameterName, list);
            return this;
        }

        public ConditionalQueryExecutor<T> AddOrUpdateIntNullableParameter(string parameterName, int? parameterValue)
        {
            Qex.InternalQuery.AddOrUpdateIntNullableParameter(parameterName, parameterValue);
            return this;
        }

        public ConditionalQueryExecutor<T> AddOrUpdateIntParameter(string parameterName, int parameterValue)
        {
            Qex.InternalQuery.AddOrUpdateIntParameter(parameterName, parameterValue);
            return this;
        }

        public ConditionalQueryExecutor<T> AddOrUpdateLongNullableParameter(string parameterName, long? parameterValue)
        {
            Qex.InternalQuery.AddOrUpdateLongNullableParameter(parameterName, parameterValue);
            return this;
        }

        public ConditionalQueryExecutor<T> AddOrUpdateLongParameter(string parameterName, long parameterValue)
        {
            Qex.InternalQuery.AddOrUpdateLongParameter(parameterName, parameterValue);
            return this;
        }

        /// <summary>
        /// As in the Add form, the string value and its size go through untouched.
        /// </summary>
        public ConditionalQueryExecutor<T> AddOrUpdateNVarCharNullableParameter(string parameterName, string parameterValue, int size)
        {
            Qex.InternalQuery.AddOrUpdateNVarCharNullableParameter(parameterName, parameterValue, size);
            return this;
        }

        public ConditionalQueryExecutor<T> AddOrUpdateNVarCharParameter(string parameterName, string parameterValue, int size)
        {
            Qex.InternalQuery.AddOrUpdateNVarCharParameter(parameterName, parameterValue, size);
            return this;
        }

        /// <summary>
        /// Four AddOrUpdateParameter overloads differ only in whether the type is a DbType or a
        /// SqlDbType and whether a size is given. This one forwards a System.Data.DbType with no
        /// size.
        /// </summary>
        public ConditionalQueryExecutor<T> AddOrUpdateParameter(string parameterName, object parameterValue, DbType dbType)
        {
            Qex.InternalQuery.AddOrUpdateParameter(parameterName, parameterValue, dbType);
            return this;
        }

        public ConditionalQueryExecutor<T> AddOrUpdateParameter(string parameterName, object parameterValue, SqlDbType sqlType)
        {
            Qex.InternalQuery.AddOrUpdateParameter(parameterName, parameterValue, sqlType);
            return this;
        }

        /// <summary>
        /// When a size is supplied, it is forwarded as the fourth argument to the matching
        /// four-argument overload on the query.
        /// </summary>
        public ConditionalQueryExecutor<T> AddOrUpdateParameter(string parameterName, object parameterValue, DbType dbType, int size)
        {
            Qex.InternalQuery.AddOrUpdateParameter(parameterName, parameterValue, dbType, size);
            return this;
        }

        public ConditionalQueryExecutor<T> AddOrUpdateParameter(string parameterName, object parameterValue, SqlDbType sqlType, int size)
        {
            Qex.InternalQuery.AddOrUpdateParameter(parameterName, parameterValue, sqlType, size);
            return this;
        }

        public ConditionalQueryExecutor<T> AddOrUpdateShortNullableParameter(string parameterName, short? parameterValue)
        {
            Qex.InternalQuery.AddOrUpdateShortNullableParameter(parameterName, parameterValue);
            return this;
        }


        public ConditionalQueryExecutor<T> AddOrUpdateShortParameter(string parameterName, short parameterValue)
        {
            Qex.InternalQuery.AddOrUpdateShortParameter(parameterName, parameterValue);
            return this;
        }

        public ConditionalQueryExecutor<T> AddOrUpdateStringListParameter(string parameterName, IEnumerable<string> list, int maxLength = 4000)
        {
            Qex.InternalQuery.AddOrUpdateStringListParameter(parameterName, list, maxLength);
            return this;
        }

        /// <summary>
        /// Unlike the VarChar and NVarChar variants, the plain string methods take no size. Any
        /// length handling for them is left entirely to the query.
        /// </summary>
        public ConditionalQueryExecutor<T> AddOrUpdateStringNullableParameter(string parameterName, string parameterValue)
        {
            Qex.InternalQuery.AddOrUpdateStringNullableParameter(parameterName, parameterValue);
            return this;
        }

        public ConditionalQueryExecutor<T> AddOrUpdateStringParameter(string parameterName, string parameterValue)
        {
            Qex.InternalQuery.AddOrUpdateStringParameter(parameterName, parameterValue);
            return this;
        }

        public ConditionalQueryExecutor<T> AddOrUpdateVarCharNullableParameter(string parameterName, string parameterValue, int size)
        {
            Qex.InternalQuery.AddOrUpdateVarCharNullableParameter(parameterName, parameterValue, size);
            return this;
        }

        public ConditionalQueryExecutor<T> AddOrUpdateVarCharParameter(string parameterName, string parameterValue, int size)
        {
            Qex.InternalQuery.AddOrUpdateVarCharParameter(parameterName, parameterValue, size);
            return this;
        }

        /// <summary>
        /// The AddParameter overloads follow the same DbType/SqlDbType and with/without-size split
        /// as the AddOrUpdateParameter overloads. Each one forwards to the query overload with the
        /// identical argument list.
        /// </summary>
        public ConditionalQueryExecutor<T> AddParameter(string parameterName, object parameterValue, DbType dbType)
        {
            Qex.InternalQuery.AddParameter(parameterName, parameterValue, dbType);
            return this;
        }

        public ConditionalQueryExecutor<T> AddParameter(string parameterName, object parameterValue, SqlDbType sqlType)
        {
            Qex.InternalQuery.AddParameter(parameterName, parameterValue, sqlType);
            return this;
        }

        public ConditionalQueryExecutor<T> AddParameter(string parameterName, object parameterValue, DbType dbType, int size)
        {
            Qex.InternalQuery.AddParameter(parameterName, parameterValue, dbType, size);
            return this;
        }

        public ConditionalQueryExecutor<T> AddParameter(string parameterName, object parameterValue, SqlDbType sqlType, int size)
        {
            Qex.InternalQuery.AddParameter(parameterName, parameterValue, sqlType, size);
            return this;
        }

        /// <summary>
        /// Ready-made DbParameter objects are passed on as a sequence. The wrapper neither reads
        /// their names and types nor checks them against parameters added earlier.
        /// </summary>
        public ConditionalQueryExecutor<T> AddParameters(IEnumerable<DbParameter> parameters)
        {
            Qex.InternalQuery.AddParameters(parameters);
            return this;
        }

        public ConditionalQueryExecutor<T> AddShortNullableParameter(string parameterName, short? parameterValue)
        {
            Qex.InternalQuery.AddShortNullableParameter(parameterName, parameterValue);
            return this;
        }

        public ConditionalQueryExecutor<T> AddShortParameter(string parameterName, short parameterValue)
        {
            Qex.InternalQuery.AddShortParameter(parameterName, parameterValue);
            return this;
        }

        /// <summary>
        /// This 4000 default is declared separately from the one on AddOrUpdateStringListParameter.
        /// Changing either default leaves the other as it was.
        /// </summary>
        public ConditionalQueryExecutor<T> AddStringListParameter(string parameterName, IEnumerable<string> list, int maxLength = 4000)
        {
            Qex.InternalQuery.AddStringListParameter(parameterName, list, maxLength);
            return this;
        }

        public ConditionalQueryExecutor<T> AddStringNullableParameter(string parameterName, string parameterValue)
        {
            Qex.InternalQuery.AddStringNullableParameter(parameterName, parameterValue);
            return this;
        }

        public ConditionalQueryExecutor<T> AddStringParameter(string parameterName, string parameterValue)
        {
            Qex.InternalQuery.AddStringParameter(parameterName, parameterValue);
            return this;
        }

        /// <summary>
        /// paramName and tableTypeName are both strings and are forwarded in that order. Swapping
        /// them still compiles, so callers must keep the order right. The DataTable is handed over
        /// as the same object reference the caller holds.
        /// </summary>
        public ConditionalQueryExecutor<T> AddTableValuedParameter(string paramName, string tableTypeName, DataTable valuesToUse)
        {
            Qex.InternalQuery.AddTableValuedParameter(paramName, tableTypeName, valuesToUse);
            return this;
        }

        public ConditionalQueryExecutor<T> AddVarCharNullableParameter(string parameterName, string parameterValue, int size)
        {
            Qex.InternalQuery.AddVarCharNullableParameter(parameterName, parameterValue, size);
            return this;
        }

        public ConditionalQueryExecutor<T> AddVarCharParameter(string parameterName, string parameterValue, int size)
        {
            Qex.InternalQuery.AddVarCharParameter(parameterName, parameterValue, size);
            return this;
        }

        /// <summary>
        /// The three retry setters assign delegates with = onto the query's properties, rather than
        /// combining them with +=. What a second call does to an earlier delegate therefore depends
        /// on those property setters.
        /// </summary>
        public ConditionalQueryExecutor<T> SetRetryErrorLogger(Action<string> retryErrorLogger)
        {
            Qex.InternalQuery.RetryErrorLogger = retryErrorLogger;
            return this;
        }

        /// <summary>
        /// The evaluator is given an int and the caught Exception and returns a bool. What the int
        /// counts and how the bool is acted on are decided by the query's retry handling, not by
        /// this wrapper.
        /// </summary>
        public ConditionalQueryExecutor<T> SetRetryEvaluator(Func<int, Exception, bool> retryEvaluator)
        {
            Qex.InternalQuery.RetryEvaluator = retryEvaluator;
            return this;
        }

        /// <summary>
        /// The provider receives the same int and Exception pair and returns an int to the query.
        /// The unit and use of that returned number are defined where the query consumes it.
        /// </summary>
        public ConditionalQueryExecutor<T> SetRetryWaitTimeProvider(Func<int, Exception, int> retryWaitTimeProvider)
        {
            Qex.InternalQuery.RetryWaitTimeProvider = retryWaitTimeProvider;
            return this;
        }

        /// <summary>
        /// The text is assigned to the query's Text property, not appended. A chain that calls
        /// WithText twice hands the query two assignments in order, and the later value is the one
        /// assigned last.
        /// </summary>
        public ConditionalQueryExecutor<T> WithText(string queryText)
        {
            Qex.InternalQuery.Text = queryText;
            return this;
        }

        /// <summary>
        /// The timeout is forwarded with no range check, so any int, including zero or a negative
        /// number, reaches CommandTimeout. The query's property decides what such values mean.
        /// </summary>
        public ConditionalQueryExecutor<T> WithTimeout(int timeout)
        {
            Qex.InternalQuery.CommandTimeout = timeout;
            return this;
        }
    }
}
