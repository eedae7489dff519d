/*
 * Offers a fluent way to edit an existing Query. Each method forwards its arguments to the Query
 * member of the same name and returns this same editor, so calls chain, as in
 * editor.WithText(sql).AddIntParameter("id", 5).WithTimeout(30). Parameter helpers come in typed
 * pairs (plain and Nullable) in both Add and AddOrUpdate forms, plus list, table-valued,
 * DbParameter and raw DbType or SqlDbType forms. The With and Set methods assign single settings
 * on the Query. The editor holds no state besides the Query, so a setting assigned twice keeps its
 * last value.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Data.Common;
using System.Threading;

namespace VELMELIA.GenUtils.Sql
{
    public sealed class QueryEditor
    {
        #region Constructor
        /// <summary>
        /// The constructor is internal, so editors are created inside this assembly around a Query
        /// it already holds. The Query is stored without a null check, so a null one fails on the
        /// first edit.
        /// </summary>
        internal QueryEditor(Query queryData)
        {
            QueryData = queryData;
        }
        #endregion
        #region Internal Properties
        /// <summary>
        /// This field is readonly, so an editor always edits the one Query it was created with.
        /// </summary>
        readonly Query QueryData;
        #endregion
        #region Public Methods
        /// <summary>
        /// In the nullable form, the bool? goes to Query unchanged, null included; mapping a null
        /// to a database value is left to Query.
        /// </summary>
        public QueryEditor AddBoolNullableParameter(string parameterName, bool? parameterValue)
        {
            QueryData.AddBoolNullableParameter(parameterName, parameterValue);
            return this;
        }

        /// <summary>
        /// Every Add method returns this after forwarding. That is what lets AddBoolParameter("a",
        /// true).AddIntParameter("b", 2) keep editing the same Query.
        /// </summary>
        public QueryEditor AddBoolParameter(string parameterName, bool parameterValue)
        {
            QueryData.AddBoolParameter(parameterName, parameterValue);
            return this;
        }

        /// <summary>
        /// In the byte pair, the nullable method takes byte? and the plain one takes byte; each
        /// calls the Query method with the matching name.
        /// </summary>
        public QueryEditor AddByteNullableParameter(string parameterName, byte? parameterValue)
        {
            QueryData.AddByteNullableParameter(parameterName, parameterValue);
            return this;
        }

        public QueryEditor AddByteParameter(string parameterName, byte parameterValue)
        {
            QueryData.AddByteParameter(parameterName, parameterValue);
            return this;
        }

        /// <summary>
        /// The editor does no DateTime conversion; the value reaches Query exactly as given.
        /// </summary>
        public QueryEditor AddDateTimeNullableParameter(string parameterName, DateTime? parameterValue)
        {
            QueryData.AddDateTimeNullableParameter(parameterName, parameterValue);
            return this;
        }

        public QueryEditor AddDateTimeParameter(string parameterName, DateTime parameterValue)
        {
            QueryData.AddDateTimeParameter(parameterName, parameterValue);
            return this;
        }

        /// <summary>
        /// For the decimal pair, as elsewhere, the editor adds no checks on scale or precision.
        /// </summary>
        public QueryEditor AddDecimalNullableParameter(string parameterName, decimal? parameterValue)
        {
            QueryData.AddDecimalNullableParameter(parameterName, parameterValue);
            return this;
        }

        public QueryEditor AddDecimalParameter(string parameterName, decimal parameterValue)
        {
            QueryData.AddDecimalParameter(parameterName, parameterValue);
            return this;
        }

        /// <summary>
        /// double and float use distinct method names, so the caller picks the type explicitly
        /// rather than through overload resolution.
        /// </summary>
        public QueryEditor AddDoubleNullableParameter(string parameterName, double? parameterValue)
        {
            QueryData.AddDoubleNullableParameter(parameterName, parameterValue);
            return this;
        }

        public QueryEditor AddDoubleParameter(string parameterName, double parameterValue)
        {
            QueryData.AddDoubleParameter(parameterName, parameterValue);
            return this;
        }

        public QueryEditor AddFloatNullableParameter(string parameterName, float? parameterValue)
        {
            QueryData.AddFloatNullableParameter(parameterName, parameterValue);
            return this;
        }

        public QueryEditor AddFloatParameter(string parameterName, float parameterValue)
        {
            QueryData.AddFloatParameter(parameterName, parameterValue);
            return this;
        }

        /// <summary>
        /// The Guid sequence is handed on as the same IEnumerable&lt;Guid&gt; reference; the editor
        /// itself neither enumerates nor copies it.
        /// </summary>
        public QueryEditor AddGuidListParameter(string parameterName, IEnumerable<Guid> list)
        {
            QueryData.AddGuidListParameter(parameterName, list);
            return this;
        }

        public QueryEditor AddGuidNullableParameter(string parameterName, Guid? parameterValue)
        {
            QueryData.AddGuidNullableParameter(parameterName, parameterValue);
            return this;
        }

        public QueryEditor AddGuidParameter(string parameterName, Guid parameterValue)
        {
            QueryData.AddGuidParameter(parameterName, parameterValue);
            return this;
        }

        /// <summary>
        /// As with the Guid list, the int sequence is passed along without being enumerated or
        /// copied here.
        /// </summary>
        public QueryEditor AddIntListParameter(string parameterName, IEnumerable<int> list)
        {
            QueryData.AddIntListParameter(parameterName, list);
            return this;
        }

        public QueryEditor AddIntNullableParameter(string parameterName, int? parameterValue)
        {
            QueryData.AddIntNullableParameter(parameterName, parameterValue);
            return this;
        }

        public QueryEditor AddIntParameter(string parameterName, int parameterValue)
        {
            QueryData.AddIntParameter(parameterName, parameterValue);
            return this;
        }

        public QueryEditor AddLongNullableParameter(string parameterName, long? parameterValue)
        {
            QueryData.AddLongNullableParameter(parameterName, parameterValue);
            return this;
        }

        public QueryEditor AddLongParameter(string parameterName, long parameterValue)
        {
            QueryData.AddLongParameter(parameterName, parameterValue);
            return this;
        }

        /// <summary>
        /// size is forwarded next to the string; the editor never compares it with the string's
        /// length.
        /// </summary>
        public QueryEditor AddNVarCharNullableParameter(string parameterName, string parameterValue, int size)
        {
            QueryData.AddNVarCharNullableParameter(parameterName, parameterValue, size);
            return this;
        }

        public QueryEditor AddNVarCharParameter(string parameterName, string parameterValue, int size)
        {
            QueryData.AddNVarCharParameter(parameterName, parameterValue, size);
            return this;
        }

        /// <summary>
        /// The AddOrUpdate methods mirror the Add methods one for one, with the same arguments,
        /// each calling the Query method carrying the AddOrUpdate name.
        /// </summary>
        public QueryEditor AddOrUpdateBoolNullableParameter(string parameterName, bool? parameterValue)
        {
            QueryData.AddOrUpdateBoolNullableParameter(parameterName, parameterValue);
            return this;
        }

        public QueryEditor AddOrUpdateBoolParameter(string parameterName, bool parameterValue)
        {
            QueryData.AddOrUpdateBoolParameter(parameterName, parameterValue);
            return this;
        }

        public QueryEditor AddOrUpdateByteNullableParameter(string parameterName, byte? parameterValue)
        {
            QueryData.AddOrUpdateByteNullableParameter(parameterName, parameterValue);
            return this;
        }

        public QueryEditor AddOrUpdateByteParameter(string parameterName, byte parameterValue)
        {
            QueryData.AddOrUpdateByteParameter(parameterName, parameterValue);
            return this;
        }

        public QueryEditor AddOrUpdateDateTimeNullableParameter(string parameterName, DateTime? parameterValue)
        {
            QueryData.AddOrUpdateDateTimeNullableParameter(parameterName, parameterValue);
            return this;
        }

        public QueryEditor AddOrUpdateDateTimeParameter(string parameterName, DateTime parameterValue)
        {
            QueryData.AddOrUpdateDateTimeParameter(parameterName, parameterValue);
            return this;
        }

        public QueryEditor AddOrUpdateDecimalNullableParameter(string parameterName, decimal? parameterValue)
        {
            QueryData.AddOrUpdateDecimalNullableParameter(parameterName, parameterValue);
            return this;
        }

        public QueryEditor AddOrUpdateDecimalParameter(string parameterName, decimal parameterValue)
        {
            QueryData.AddOrUpdateDecimalParameter(parameterName, parameterValue);
            return this;
        }

        public QueryEditor AddOrUpdateDoubleNullableParameter(string parameterName, double? parameterValue)
        {
            QueryData.AddOrUpdateDoubleNullableParameter(parameterName, parameterValue);
            return this;
        }

        public QueryEditor AddOrUpdateDoubleParameter(string parameterName, double parameterValue)
        {
            QueryData.AddOrUpdateDoubleParameter(parameterName, parameterValue);
            return this;
        }

        public QueryEditor AddOrUpdateFloatNullableParameter(string parameterName, float? parameterValue)
        {
            QueryData.AddOrUpdateFloatNullableParameter(parameterName, parameterValue);
            return this;
        }

        public QueryEditor AddOrUpdateFloatParameter(string parameterName, float parameterValue)
        {
            QueryData.AddOrUpdateFloatParameter(parameterName, parameterValue);
            return this;
        }

        /// <summary>
        /// This is the AddOrUpdate list form for Guids; like the Add version, it passes the
        /// sequence by reference without enumerating it.
        /// </summary>
        public QueryEditor AddOrUpdateGuidListParameter(string parameterName, IEnumerable<Guid> list)
        {
            QueryData.AddOrUpdateGuidListParameter(parameterName, list);
            return this;
        }

        public QueryEditor AddOrUpdateGuidNullableParameter(string parameterName, Guid? parameterValue)
        {
            QueryData.AddOrUpdateGuidNullableParameter(parameterName, parameterValue);
            return this;
        }

        public QueryEditor AddOrUpdateGuidParameter(string parameterName, Guid parameterValue)
        {
            QueryData.AddOrUpdateGuidParameter(parameterName, parameterValue);
            return this;
        }

        public QueryEditor AddOrUpdateIntListParameter(string parameterName, IEnumerable<int> list)
        {
            QueryData.AddOrUpdateIntListParameter(parameterName, list);
            return this;
        }

        public QueryEditor AddOrUpdateIntNullableParameter(string parameterName, int? parameterValue)
        {
            QueryData.AddOrUpdateIntNullableParameter(parameterName, parameterValue);
            return this;
        }

        public QueryEditor AddOrUpdateIntParameter(string parameterName, int parameterValue)
        {
            QueryData.AddOrUpdateIntParameter(parameterName, parameterValue);
            return this;
        }

        public QueryEditor AddOrUpdateLongNullableParameter(string parameterName, long? parameterValue)
        {
            QueryData.AddOrUpdateLongNullableParameter(parameterName, parameterValue);
            return this;
        }

        public QueryEditor AddOrUpdateLongParameter(string parameterName, long parameterValue)
        {
            QueryData.AddOrUpdateLongParameter(parameterName, parameterValue);
            return this;
        }

        public QueryEditor AddOrUpdateNVarCharNullableParameter(string parameterName, string parameterValue, int size)
        {
            QueryData.AddOrUpdateNVarCharNullableParameter(parameterName, parameterValue, size);
            return this;
        }

        public QueryEditor AddOrUpdateNVarCharParameter(string parameterName, string parameterValue, int size)
        {
            QueryData.AddOrUpdateNVarCharParameter(parameterName, parameterValue, size);
            return this;
        }

        /// <summary>
        /// In the untyped forms, the value is an object and its type comes from either DbType, the
        /// provider-neutral enum, or SqlDbType, the SQL Server one. The compiler picks the overload
        /// from which enum is passed.
        /// </summary>
        public QueryEditor AddOrUpdateParameter(string parameterName, object parameterValue, DbType dbType)
        {
            QueryData.AddOrUpdateParameter(parameterName, parameterValue, dbType);
            return this;
        }

        public QueryEditor AddOrUpdateParameter(string parameterName, object parameterValue, SqlDbType sqlType)
        {
            QueryData.AddOrUpdateParameter(parameterName, parameterValue, sqlType);
            return this;
        }

        /// <summary>
        /// This is the same as above with an explicit size; four overloads cover each enum with and
        /// without a size.
        /// </summary>
        public QueryEditor AddOrUpdateParameter(string parameterName, object parameterValue, DbType dbType, int size)
        {
            QueryData.AddOrUpdateParameter(parameterName, parameterValue, dbType, size);
            return this;
        }

        public QueryEditor AddOrUpdateParameter(string parameterName, object parameterValue, SqlDbType sqlType, int size)
        {
            QueryData.AddOrUpdateParameter(parameterName, parameterValue, sqlType, size);
            return this;
        }

        public QueryEditor AddOrUpdateShortNullableParameter(string parameterName, short? parameterValue)
        {
            QueryData.AddOrUpdateShortNullableParameter(parameterName, parameterValue);
            return this;
        }

        public QueryEditor AddOrUpdateShortParameter(string parameterName, short parameterValue)
        {
            QueryData.AddOrUpdateShortParameter(parameterName, parameterValue);
            return this;
        }

        /// <param name="maxLength">Set to 4000 to use default NVarChar</param>
        public QueryEditor AddOrUpdateStringListParameter(string parameterName, IEnumerable<string> list, int maxLength = 4000)
        {
            // maxLength is forwarded as given, so 4000 applies only when the caller omits the
            // argument.
            QueryData.AddOrUpdateStringListParameter(parameterName, list, maxLength);
            return this;
        }

        /// <summary>
        /// Unlike the NVarChar and VarChar methods, the string methods take no size argument.
        /// </summary>
        public QueryEditor AddOrUpdateStringNullableParameter(string parameterName, string parameterValue)
        {
            QueryData.AddOrUpdateStringNullableParameter(parameterName, parameterValue);
            return this;
        }

        public QueryEditor AddOrUpdateStringParameter(string parameterName, string parameterValue)
        {
            QueryData.AddOrUpdateStringParameter(parameterName, parameterValue);
            return this;
        }

        /// <summary>
        /// The byte array reference is passed on without being copied here.
        /// </summary>
        public QueryEditor AddOrUpdateVarBlobNullableParameter(string parameterName, byte[] parameterValue)
        {
            QueryData.AddOrUpdateVarBlobNullableParameter(parameterName, parameterValue);
            return this;
        }

        public QueryEditor AddOrUpdateVarBlobParameter(string parameterName, byte[] parameterValue)
        {
            QueryData.AddOrUpdateVarBlobParameter(parameterName, parameterValue);
            return this;
        }

        /// <summary>
        /// VarChar and NVarChar helpers take the same string and size; they differ only in which
        /// Query method they call.
        /// </summary>
        public QueryEditor AddOrUpdateVarCharNullableParameter(string parameterName, string parameterValue, int size)
        {
            QueryData.AddOrUpdateVarCharNullableParameter(parameterName, parameterValue, size);
            return this;
        }

        public QueryEditor AddOrUpdateVarCharParameter(string parameterName, string parameterValue, int size)
        {
            QueryData.AddOrUpdateVarCharParameter(parameterName, parameterValue, size);
            return this;
        }

        /// <summary>
        /// These four AddParameter overloads mirror the four AddOrUpdateParameter ones: DbType or
        /// SqlDbType, each with or without a size.
        /// </summary>
        public QueryEditor AddParameter(string parameterName, object parameterValue, DbType dbType)
        {
            QueryData.AddParameter(parameterName, parameterValue, dbType);
            return this;
        }

        public QueryEditor AddParameter(string parameterName, object parameterValue, SqlDbType sqlType)
        {
            QueryData.AddParameter(parameterName, parameterValue, sqlType);
            return this;
        }

        public QueryEditor AddParameter(string parameterName, object parameterValue, DbType dbType, int size)
        {
            QueryData.AddParameter(parameterName, parameterValue, dbType, size);
            return this;
        }

        public QueryEditor AddParameter(string parameterName, object parameterValue, SqlDbType sqlType, int size)
        {
            QueryData.AddParameter(parameterName, parameterValue, sqlType, size);
            return this;
        }

        /// <summary>
        /// This takes DbParameter objects that are already built, for cases the typed helpers do
        /// not cover; the sequence goes to Query as given.
        /// </summary>
        public QueryEditor AddParameters(IEnumerable<DbParameter> parameters)
        {
            QueryData.AddParameters(parameters);
            return this;
        }

        /// <summary>
        /// This short pair takes short and short?, following the same pattern as the other numeric
        /// pairs.
        /// </summary>
        public QueryEditor AddShortNullableParameter(string parameterName, short? parameterValue)
        {
            QueryData.AddShortNullableParameter(parameterName, parameterValue);
            return this;
        }

        public QueryEditor AddShortParameter(string parameterName, short parameterValue)
        {
            QueryData.AddShortParameter(parameterName, parameterValue);
            return this;
        }

        /// <param name="maxLength">Set to 4000 to use default NVarChar</param>
        public QueryEditor AddStringListParameter(string parameterName, IEnumerable<string> list, int maxLength = 4000)
        {
            // It uses the same maxLength default of 4000 as the AddOrUpdate string list method.
            QueryData.AddStringListParameter(parameterName, list, maxLength);
            return this;
        }

        public QueryEditor AddStringNullableParameter(string parameterName, string parameterValue)
        {
            QueryData.AddStringNullableParameter(parameterName, parameterValue);
            return this;
        }

        public QueryEditor AddStringParameter(string parameterName, string parameterValue)
        {
            QueryData.AddStringParameter(parameterName, parameterValue);
            return this;
        }

        /// <summary>
        /// tableTypeName names the table type and valuesToUse supplies the rows as a DataTable; all
        /// three arguments go to Query unchanged.
        /// </summary>
        public QueryEditor AddTableValuedParameter(string paramName, string tableTypeName, DataTable valuesToUse)
        {
            QueryData.AddTableValuedParameter(paramName, tableTypeName, valuesToUse);
            return this;
        }

        public QueryEditor AddVarBlobNullableParameter(string parameterName, byte[] parameterValue)
        {
            QueryData.AddVarBlobNullableParameter(parameterName, parameterValue);
            return this;
        }

        /// <summary>
        /// Both VarBlob methods take byte[]; plain and nullable differ only in the Query method
        /// called.
        /// </summary>
        public QueryEditor AddVarBlobParameter(string parameterName, byte[] parameterValue)
        {
            QueryData.AddVarBlobParameter(parameterName, parameterValue);
            return this;
        }

        public QueryEditor AddVarCharNullableParameter(string parameterName, string parameterValue, int size)
        {
            QueryData.AddVarCharNullableParameter(parameterName, parameterValue, size);
            return this;
        }

        public QueryEditor AddVarCharParameter(string parameterName, string parameterValue, int size)
        {
            QueryData.AddVarCharParameter(parameterName, parameterValue, size);
            return this;
        }

        #endregion
        #region Inherited Methods Hider
        /// <inheritdoc />
        [EditorBrowsable(EditorBrowsableState.Never)]
        public override bool Equals(object obj)
        {
            // These overrides keep object's behaviour; EditorBrowsable(Never) hides them from
            // completion lists without changing what they do.
            return base.Equals(obj);
        }

        /// <inheritdoc />
        [EditorBrowsable(EditorBrowsableState.Never)]
        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        public QueryEditor SetRetryErrorLogger(Action<string> retryErrorLogger)
        {
            // This stores the logger delegate on the Query. Passing null assigns null, and a
            // second call replaces the first.
            QueryData.RetryErrorLogger = retryErrorLogger;
            return this;
        }

        public QueryEditor SetRetryEvaluator(Func<int, Exception, bool> retryEvaluator)
        {
            // The evaluator receives an int and the Exception and returns a bool; the editor only
            // assigns it and never calls it.
            QueryData.RetryEvaluator = retryEvaluator;
            return this;
        }

        public QueryEditor SetRetryWaitTimeProvider(Func<int, Exception, int> retryWaitTimeProvider)
        {
            // This delegate has the same inputs as the evaluator but returns an int, which the
            // editor never interprets.
            QueryData.RetryWaitTimeProvider = retryWaitTimeProvider;
            return this;
        }

        /// <inheritdoc />
        [EditorBrowsable(EditorBrowsableState.Never)]
        public override string ToString()
        {
            return base.ToString();
        }

        public QueryEditor WithCancellationToken(CancellationToken cancelAsyncToken)
        {
            // The ExecuteAsync methods of the executors in these files take no token parameter, so
            // the token is only recorded on the Query as CancelAsyncToken.
            QueryData.CancelAsyncToken = cancelAsyncToken;
            return this;
        }

        public QueryEditor WithCommandType(CommandType commandType)
        {
            // This assigns a System.Data CommandType such as Text or StoredProcedure, with no
            // check against the query text.
            QueryData.CommandType = commandType;
            return this;
        }

        public QueryEditor WithNonDatabaseQuery(bool nonDatabaseQuery)
        {
            // This only assigns the flag; the editor does nothing else with it.
            QueryData.NonDatabaseQuery = nonDatabaseQuery;
            return this;
        }

        public QueryEditor WithText(string queryText)
        {
            // This replaces the query text; null or empty strings are stored as given.
            QueryData.Text = queryText;
            return this;
        }

        public QueryEditor WithTimeout(int timeout)
        {
            // timeout goes to CommandTimeout without a range check, so negative values pass
            // through as well.
            QueryData.CommandTimeout = timeout;
            return this;
        }
        #endregion
    }
}
