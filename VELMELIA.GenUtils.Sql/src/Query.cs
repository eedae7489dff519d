/*
 * Holds everything needed to run one database command: its text, command type, timeout,
 * transaction, cancellation token, retry delegates and a list of DbParameter objects. Process-wide
 * defaults live in static properties that the static constructor fills in. Each new instance
 * copies those defaults once, so later changes to them reach only queries built afterwards. The
 * typed Add methods build parameters through ParameterCreator and refuse a name already in the
 * list. The AddOrUpdate methods look the name up and fall back to the matching Add method when it
 * is absent; otherwise they check the stored type and overwrite only the value, so one query
 * object can be reused with different values.
 */
using VELMELIA.GenUtils.Sql.InternalUtility;
using VELMELIA.GenUtils.Sql.SqlServer;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;
using System.Text;
using System.Threading;

namespace VELMELIA.GenUtils.Sql
{
    public class Query
    {
        #region Private Fields

        /// <summary>
        /// Stays 0 until a positive value is assigned through EstimatedNumberOfItemsReturned,
        /// because the setter never stores zero or negatives.
        /// </summary>
        private int estimatedNumberOfItemsReturned;
        /// <summary>
        /// Backing list for Parameters; it may be null until the first read, when the getter
        /// creates an empty List.
        /// </summary>
        private IList<DbParameter> parameters;
        /// <summary>
        /// Never null once the constructor has run, because the RetryEvaluator setter swaps null
        /// for a delegate that always returns false.
        /// </summary>
        private Func<int, Exception, bool> retryEvaluator;
        /// <summary>
        /// Never null once the constructor has run, because the RetryWaitTimeProvider setter swaps
        /// null for a delegate that always returns 0.
        /// </summary>
        private Func<int, Exception, int> retryWaitTimeProvider;

        #endregion

        #region Constructor

        /// <summary>
        /// Runs once before Query is first used, so these values are what the instance constructor
        /// copies unless a caller assigns the static properties first.
        /// </summary>
        static Query()
        {
            // Becomes CommandTimeout for every query created while this default is left unchanged.
            DefaultCommandTimeout = -1;
            // Taken from Retryable, so new queries use its retry decision and wait time unless a
            // caller overrides them.
            DefaultRetryEvaluator = Retryable.DefaultRetryEvaluator;
            DefaultRetryWaitTimeProvider = Retryable.DefaultWaitTimeProvider;
            // There is no default logger, so new queries get a null RetryErrorLogger unless
            // DefaultRetryErrorLogger is set beforehand.
            DefaultRetryErrorLogger = null;
            // Every typed Add method builds its parameter through the instance's ParameterCreator,
            // so by default they all go through SqlServerParameterCreator.
            DefaultParameterCreator = new SqlServerParameterCreator();
        }

        /// <summary>
        /// Copies the current static defaults into this instance; later edits to the statics do not
        /// reach an object that already exists.
        /// </summary>
        public Query()
        {
            CommandType = CommandType.Text;
            CommandTimeout = DefaultCommandTimeout;
            // Assigning through the property setters means a null static default becomes the
            // never-retry or zero-wait delegate here, not a null field.
            RetryEvaluator = DefaultRetryEvaluator;
            RetryWaitTimeProvider = DefaultRetryWaitTimeProvider;
            RetryErrorLogger = DefaultRetryErrorLogger;
            ParameterCreator = DefaultParameterCreator;
            // Zero means no estimate has been given yet.
            estimatedNumberOfItemsReturned = 0;
        }

        /// <summary>
        /// Gets the same defaults as the parameterless constructor, plus the command text.
        /// </summary>
        public Query(string text) : this()
        {
            Text = text;
        }

        #endregion

        #region Properties

        public static int DefaultCommandTimeout { get; set; }

        public static IQueryParameterCreator DefaultParameterCreator { get; set; }

        /// <summary>
        /// Allows the user to specify the cancellation token to pass to an async method.
        /// </summary>
        public CancellationToken CancelAsyncToken { get; set; } = CancellationToken.None;

        public int CommandTimeout { get; set; }

        public CommandType CommandType { get; set; }

        /// <summary>
        /// Ignores zero and negative assignments and keeps the previous value: setting 100 and then
        /// -5 leaves 100.
        /// </summary>
        public int EstimatedNumberOfItemsReturned
        {
            get
            {
                return estimatedNumberOfItemsReturned;
            }
            set
            {
                if (value <= 0)
                {
                    return;
                }
                estimatedNumberOfItemsReturned = value;
            }
        }

        public bool NonDatabaseQuery { get; set; }

        public IQueryParameterCreator ParameterCreator { get;set;}

        public IList<DbParameter> Parameters
        {
            get
            {
                if (parameters == null)
                {
                    parameters = new List<DbParameter>();
                }
                return parameters;
            }
            set
            {
                parameters = value;
            }
        }

        public static Func<int, Exception, bool> DefaultRetryEvaluator { get; set; }

        public static Func<int, Exception, int> DefaultRetryWaitTimeProvider { get; set; }

        /// <summary>
        /// A Default Logger that the Query uses if a new QueryRetryErrorLogger is not set in the Query.
        /// </summary>
        public static Action<string> DefaultRetryErrorLogger { get; set; }

        /// <summary>
        /// A reference to the logger the Query uses to log retries
        /// </summary>
        public Action<string> RetryErrorLogger { get; set; }

        /// <summary>
        /// Null is replaced by a delegate that returns false for any int and exception, so readers
        /// can always invoke the stored value without a null check.
        /// </summary>
        public Func<int, Exception, bool> RetryEvaluator
        {
            get
            {
                return retryEvaluator;
            }
            set
            {
                if (value == null)
                {
                    retryEvaluator = new Func<int, Exception, bool>((i, ex) => { return false;});
                    return;
                }
                retryEvaluator = value;
            }
        }

        /// <summary>
        /// Null is replaced by a delegate that returns 0 for any input, so the stored value can
        /// always be invoked.
        /// </summary>
        public Func<int, Exception,int> RetryWaitTimeProvider
        {
            get
            {
                return retryWaitTimeProvider;
            }
            set
            {
                if (value == null)
                {
                    retryWaitTimeProvider = new Func<int, Exception, int>((i, ex) => { return 0; });
                    return;
                }

                retryWaitTimeProvider = value;
            }
        }

        public string Text { get; set; }

        public DbTransaction Transaction { get; set; }

        #endregion

        #region Public Query Methods

        /// <summary>
        /// Appends without checking names, so it can add a duplicate that the typed Add methods
        /// would reject. It returns this so calls can be chained.
        /// </summary>
        public Query AddParameter(DbParameter newParameter)
        {
            Parameters.Add(newParameter);
            return this;
        }

        /// <summary>
        /// Adds the parameters in enumeration order, also without a duplicate-name check.
        /// </summary>
        public Query AddParameters(IEnumerable<DbParameter> newParameters)
        {
            foreach (var p in newParameters)
            {
                Parameters.Add(p);
            }
            return this;
        }

        /// <summary>
        /// The cast selects the IEnumerable overload; without it the call would resolve back to
        /// this params overload.
        /// </summary>
        public Query AddParameters(params DbParameter[] newParameters)
        {
            return AddParameters((IEnumerable<DbParameter>)newParameters);
        }

        public string ParametersString()
        {
            if (Parameters.Count == 0)
            {
                return string.Empty;
            }

            var result = new StringBuilder("Parameters: " + Environment.NewLine);
            foreach (var p in Parameters)
            {
               result.Append(p.ParameterName).Append(" (").Append(p.DbType.ToString()).AppendLine(")");
            }

            return result.ToString();
        }

        /// <summary>
        /// Builds a multi-line summary: command type, timeout, a 'Has Transaction' line only when
        /// Transaction is set, then the parameter lines, with the text last.
        /// </summary>
        public override string ToString()
        {
            var result = new StringBuilder("Query settings: " + Environment.NewLine);

            result.Append("Command Type: ").AppendLine(CommandType.ToString());
            result.Append("Command Timeout: ").AppendLine(CommandTimeout.ToString());

            if (Transaction != null)
            {
                result.AppendLine("Has Transaction");
            }

            result.Append(ParametersString());

            result.Append("Text: ").AppendLine(Text);

            return result.ToString();
        }

        #endregion

        #region Parameter Methods
                  
        // For each type of addition and update, create an "AddX&Parameter" variant and an "AddOrUpdate"
        // variant.
        // The AddX variant is primarily for easy adding of
        // new instances.
        // The "AddOrUpdateX" variant is for when a query needs to be re-used but has different parameter
        // values being passed to it. This method checks to see if the parameter being passed in already
        // exists and of so will update it's value. If the parameter does not already exist, then it is 
        // added.

        public void AddBoolNullableParameter(string parameterName, bool? parameterValue)
        {
            // Like every typed Add method, this delegates to AddParameterInternal, which throws
            // DbParameterAlreadyExists if the name is already taken. The creator method passed in
            // decides the parameter's type.
            AddParameterInternal(parameterName, parameterValue, ParameterCreator.CreateBoolNullableDbParameter);
        }

        public void AddBoolParameter(string parameterName, bool parameterValue)
        {
            AddParameterInternal(parameterName, parameterValue, ParameterCreator.CreateBoolDbParameter);
        }

        public void AddByteNullableParameter(string parameterName, byte? parameterValue)
        {
            AddParameterInternal(parameterName, parameterValue, ParameterCreator.CreateByteNullableDbParameter);
        }

        public void AddByteParameter(string parameterName, byte parameterValue)
        {
            AddParameterInternal(parameterName, parameterValue, ParameterCreator.CreateByteDbParameter);
        }

        public void AddDateTimeNullableParameter(string parameterName, DateTime? parameterValue)
        {
            AddParameterInternal(parameterName, parameterValue, ParameterCreator.CreateDateTimeNullableDbParameter);
        }

        public void AddDateTimeParameter(string parameterName, DateTime parameterValue)
        {
            AddParameterInternal(parameterName, parameterValue, ParameterCreator.CreateDateTimeDbParameter);
        }

        public void AddDecimalNullableParameter(string parameterName, decimal? parameterValue)
        {
            AddParameterInternal(parameterName, parameterValue, ParameterCreator.CreateDecimalNullableDbParameter);
        }

        public void AddDecimalParameter(string parameterName, decimal parameterValue)
        {
            AddParameterInternal(parameterName, parameterValue, ParameterCreator.CreateDecimalDbParameter);
        }

        public void AddDoubleNullableParameter(string parameterName, double? parameterValue)
        {
            AddParameterInternal(parameterName, parameterValue, ParameterCreator.CreateDoubleNullableDbParameter);
        }

        public void AddDoubleParameter(string parameterName, double parameterValue)
        {
            AddParameterInternal(parameterName, parameterValue, ParameterCreator.CreateDoubleDbParameter);
        }

        public void AddFloatNullableParameter(string parameterName, float? parameterValue)
        {
            AddParameterInternal(parameterName, parameterValue, ParameterCreator.CreateFloatNullableDbParameter);
        }

        public void AddFloatParameter(string parameterName, float parameterValue)
        {
            AddParameterInternal(parameterName, parameterValue, ParameterCreator.CreateFloatDbParameter);
        }

        /// <summary>
        /// A list value goes to the IEnumerable overload of AddParameterInternal, where the creator
        /// turns the whole sequence into a single parameter.
        /// </summary>
        public void AddGuidListParameter(string parameterName, IEnumerable<Guid> list)
        {
            AddParameterInternal(parameterName, list, ParameterCreator.CreateGuidListParameter);
        }

        public void AddGuidNullableParameter(string parameterName, Guid? parameterValue)
        {
            AddParameterInternal(parameterName, parameterValue, ParameterCreator.CreateGuidNullableDbParameter);
        }

        public void AddGuidParameter(string parameterName, Guid parameterValue)
        {
            AddParameterInternal(parameterName, parameterValue, ParameterCreator.CreateGuidDbParameter);
        }

        public void AddIntListParameter(string parameterName, IEnumerable<int> list)
        {
            AddParameterInternal(parameterName, list, ParameterCreator.CreateIntListParameter);
        }

        public void AddIntNullableParameter(string parameterName, int? parameterValue)
        {
            AddParameterInternal(parameterName, parameterValue, ParameterCreator.CreateIntNullableDbParameter);
        }

        public void AddIntParameter(string parameterName, int parameterValue)
        {
            AddParameterInternal(parameterName, parameterValue, ParameterCreator.CreateIntDbParameter);
        }

        public void AddLongNullableParameter(string parameterName, long? parameterValue)
        {
            AddParameterInternal(parameterName, parameterValue, ParameterCreator.CreateLongNullableDbParameter);
        }

        public void AddLongParameter(string parameterName, long parameterValue)
        {
            AddParameterInternal(parameterName, parameterValue, ParameterCreator.CreateLongDbParameter);
        }

        /// <summary>
        /// The size is handed on to the creator through the three-argument AddParameterInternal
        /// overload.
        /// </summary>
        public void AddNVarCharNullableParameter(string parameterName, string parameterValue, int size)
        {
            AddParameterInternal(parameterName, parameterValue, size, ParameterCreator.CreateNVarCharNullableDbParameter);
        }

        public void AddNVarCharParameter(string parameterName, string parameterValue, int size)
        {
            AddParameterInternal(parameterName, parameterValue, size, ParameterCreator.CreateNVarCharDbParameter);
        }

        /// <summary>
        /// Each typed AddOrUpdate method names the DbType it expects and the Add method to fall
        /// back on. An existing parameter with a different DbType throws
        /// DbParameterTypeMismatchException instead of being overwritten.
        /// </summary>
        public void AddOrUpdateBoolNullableParameter(string parameterName, bool? parameterValue)
        {
            AddOrUpdateParameterInternal(parameterName, parameterValue, DbType.Boolean, 
                AddBoolNullableParameter);
        }

        public void AddOrUpdateBoolParameter(string parameterName, bool parameterValue)
        {
            AddOrUpdateParameterInternal(parameterName, parameterValue, DbType.Boolean, 
                AddBoolParameter);
        }

        public void AddOrUpdateByteNullableParameter(string parameterName, byte? parameterValue)
        {
            AddOrUpdateParameterInternal(parameterName, parameterValue, DbType.Byte, 
                AddByteNullableParameter);
        }

        public void AddOrUpdateByteParameter(string parameterName, byte parameterValue)
        {
            AddOrUpdateParameterInternal(parameterName, parameterValue, DbType.Byte, AddByteParameter);
        }

        public void AddOrUpdateDateTimeNullableParameter(string parameterName, DateTime? parameterValue)
        {
            AddOrUpdateParameterInternal(parameterName, parameterValue, DbType.DateTime, 
                AddDateTimeNullableParameter);
        }

        public void AddOrUpdateDateTimeParameter(string parameterName, DateTime parameterValue)
        {
            AddOrUpdateParameterInternal(parameterName, parameterValue, DbType.DateTime, 
                AddDateTimeParameter);
        }

        public void AddOrUpdateDecimalNullableParameter(string parameterName, decimal? parameterValue)
        {
            AddOrUpdateParameterInternal(parameterName, parameterValue, DbType.Decimal, 
                AddDecimalNullableParameter);
        }

        public void AddOrUpdateDecimalParameter(string parameterName, decimal parameterValue)
        {
            AddOrUpdateParameterInternal(parameterName, parameterValue, DbType.Decimal, 
                AddDecimalParameter);
        }

        public void AddOrUpdateDoubleNullableParameter(string parameterName, double? parameterValue)
        {
            AddOrUpdateParameterInternal(parameterName, parameterValue, DbType.Double, 
                AddDoubleNullableParameter);
        }

        public void AddOrUpdateDoubleParameter(string parameterName, double parameterValue)
        {
            AddOrUpdateParameterInternal(parameterName, parameterValue, DbType.Double, 
                AddDoubleParameter);
        }

        /// <summary>
        /// Float maps to DbType.Single, so an existing parameter must carry Single to be updated.
        /// </summary>
        public void AddOrUpdateFloatNullableParameter(string parameterName, float? parameterValue)
        {
            AddOrUpdateParameterInternal(parameterName, parameterValue, DbType.Single, 
                AddFloatNullableParameter);
        }

        public void AddOrUpdateFloatParameter(string parameterName, float parameterValue)
        {
            AddOrUpdateParameterInternal(parameterName, parameterValue, DbType.Single, 
                AddFloatParameter);
        }

        /// <summary>
        /// Uses the list overload of AddOrUpdateParameterInternal. A new name goes to
        /// AddGuidListParameter; an existing one gets its value rebuilt as a DataTable by
        /// DataUtil.GetGuidListValue.
        /// </summary>
        public void AddOrUpdateGuidListParameter(string parameterName, IEnumerable<Guid> list)
        {
            AddOrUpdateParameterInternal(parameterName, list, AddGuidListParameter, 
                DataUtil.GetGuidListValue);
        }

        public void AddOrUpdateGuidNullableParameter(string parameterName, Guid? parameterValue)
        {
            AddOrUpdateParameterInternal(parameterName, parameterValue, DbType.Guid, 
                AddGuidNullableParameter);
        }

        public void AddOrUpdateGuidParameter(string parameterName, Guid parameterValue)
        {
            AddOrUpdateParameterInternal(parameterName, parameterValue, DbType.Guid,
                AddGuidParameter);
        }

        public void AddOrUpdateIntListParameter(string parameterName, IEnumerable<int> list)
        {
            AddOrUpdateParameterInternal(parameterName, list, AddIntListParameter, 
                DataUtil.GetIntListValue);
        }

        public void AddOrUpdateIntNullableParameter(string parameterName, int? parameterValue)
        {
            AddOrUpdateParameterInternal(parameterName, parameterValue, DbType.Int32,
                AddIntNullableParameter);
        }

        public void AddOrUpdateIntParameter(string parameterName, int parameterValue)
        {
            AddOrUpdateParameterInternal(parameterName, parameterValue, DbType.Int32,
                AddIntParameter);
        }

        public void AddOrUpdateLongNullableParameter(string parameterName, long? parameterValue)
        {
            AddOrUpdateParameterInternal(parameterName, parameterValue, DbType.Int64,
                AddLongNullableParameter);
        }

        public void AddOrUpdateLongParameter(string parameterName, long parameterValue)
        {
            AddOrUpdateParameterInternal(parameterName, parameterValue, DbType.Int64,
                AddLongParameter);
        }

        /// <summary>
        /// The string variants compare both type and size before updating; see
        /// AddOrUpdateStringParameterInternal.
        /// </summary>
        public void AddOrUpdateNVarCharNullableParameter(string parameterName, string parameterValue,
            int size)
        {
            AddOrUpdateStringParameterInternal(parameterName, parameterValue, 
                System.Data.SqlDbType.NVarChar, DbType.String, size, AddNVarCharNullableParameter);
        }

        public void AddOrUpdateNVarCharParameter(string parameterName, string parameterValue, int size)
        {
            AddOrUpdateStringParameterInternal(parameterName, parameterValue, 
                System.Data.SqlDbType.NVarChar, DbType.String, size, AddNVarCharParameter);
        }

        /// <summary>
        /// Unlike the typed variants this does no type check: an existing parameter keeps its
        /// DbType and only its Value changes, with null stored as DBNull.Value.
        /// </summary>
        public void AddOrUpdateParameter(string parameterName, object parameterValue, DbType dbType)
        {
            var p = Parameters.FirstOrDefault(x => x.ParameterName == parameterName);
            if (p == null)
            {
                AddParameter(parameterName, parameterValue, dbType);
                return;
            }

            p.Value = parameterValue ?? DBNull.Value;
        }

        /// <summary>
        /// Behaves like the DbType overload; sqlType only matters when the parameter is new, and
        /// that path calls the obsolete SqlDbType AddParameter.
        /// </summary>
        public void AddOrUpdateParameter(string parameterName, object parameterValue, SqlDbType sqlType)
        {
            var p = Parameters.FirstOrDefault(x => x.ParameterName == parameterName);
            if (p == null)
            {
                AddParameter(parameterName, parameterValue, sqlType);
                return;
            }

            p.Value = parameterValue ?? DBNull.Value;
        }

        /// <summary>
        /// Like dbType, size is used only when the parameter is created; an existing parameter
        /// keeps its size.
        /// </summary>
        public void AddOrUpdateParameter(string parameterName, object parameterValue, DbType dbType, int size)
        {
            var p = Parameters.FirstOrDefault(x => x.ParameterName == parameterName);
            if (p == null)
            {
                AddParameter(parameterName, parameterValue, dbType, size);
                return;
            }

            p.Value = parameterValue ?? DBNull.Value;
        }

        public void AddOrUpdateParameter(string parameterName, object parameterValue, SqlDbType sqlType, 
            int size)
        {
            var p = Parameters.FirstOrDefault(x => x.ParameterName == parameterName);
            if (p == null)
            {
                AddParameter(parameterName, parameterValue, sqlType, size);
                return;
            }

            p.Value = parameterValue ?? DBNull.Value;
        }

        public void AddOrUpdateShortNullableParameter(string parameterName, short? parameterValue)
        {
            AddOrUpdateParameterInternal(parameterName, parameterValue, DbType.Int16,
                AddShortNullableParameter);
        }

        public void AddOrUpdateShortParameter(string parameterName, short parameterValue)
        {
            AddOrUpdateParameterInternal(parameterName, parameterValue, DbType.Int16,
                AddShortParameter);
        }

        /// <summary>
        /// The as-cast yields null for any DbParameter that is not a SqlParameter, so such a
        /// parameter under the same name is treated as missing. AddStringListParameter then finds
        /// the name taken and throws DbParameterAlreadyExists. An existing SqlParameter must be
        /// Structured; its value becomes the DataTable from DataUtil.GetStringListValue, and
        /// maxLength only applies when adding.
        /// </summary>
        public void AddOrUpdateStringListParameter(string parameterName, IEnumerable<string> list,
            int maxLength = 4000)
        {
            var p = Parameters.FirstOrDefault(x => x.ParameterName == parameterName) as 
                Microsoft.Data.SqlClient.SqlParameter;
            if (p == null)
            {
                AddStringListParameter(parameterName, list, maxLength);
                return;
            }
            
            var type = p.SqlDbType;  
            if (type != SqlDbType.Structured)
            {
                throw new DbParameterTypeMismatchException(SqlDbType.Structured, type);
            }
            var value = DataUtil.GetStringListValue(list);
            p.Value = value;
        }

        public void AddOrUpdateStringNullableParameter(string parameterName, string parameterValue)
        {
            AddOrUpdateParameterInternal(parameterName, parameterValue, DbType.String,
                AddStringNullableParameter);
        }

        public void AddOrUpdateStringParameter(string parameterName, string parameterValue)
        {
            AddOrUpdateParameterInternal(parameterName, parameterValue, DbType.String,
                AddStringParameter);
        }

        /// <summary>
        /// On update, a null array is stored as DBNull.Value.
        /// </summary>
        public void AddOrUpdateVarBlobNullableParameter(string parameterName, byte[] parameterValue)
        {
            AddOrUpdateParameterInternal(parameterName, parameterValue, DbType.Binary,
                AddVarBlobNullableParameter);
        }

        public void AddOrUpdateVarBlobParameter(string parameterName, byte[] parameterValue)
        {
            AddOrUpdateParameterInternal(parameterName, parameterValue, DbType.Binary,
                AddVarBlobParameter);
        }

        public void AddOrUpdateVarCharNullableParameter(string parameterName, string parameterValue,
            int size)
        {
            AddOrUpdateStringParameterInternal(parameterName, parameterValue, SqlDbType.VarChar,
                DbType.AnsiString, size, AddVarCharNullableParameter);
        }

        public void AddOrUpdateVarCharParameter(string parameterName, string parameterValue, int size)
        {
            AddOrUpdateStringParameterInternal(parameterName, parameterValue, SqlDbType.VarChar,
                DbType.AnsiString, size, AddVarCharParameter);
        }

        /// <summary>
        /// Throws DbParameterAlreadyExists when the name is present; otherwise the creator builds
        /// the parameter from the raw object and the DbType.
        /// </summary>
        public void AddParameter(string parameterName, object parameterValue, DbType dbType)
        {
            if (Parameters.FirstOrDefault(x => x.ParameterName == parameterName) == null)
            {
                var p = ParameterCreator.CreateDbParameter(parameterName, parameterValue, dbType);
                AddParameter(p);
                return;
            }

            throw new DbParameterAlreadyExists(parameterName);
        }

        [Obsolete("This method should not really be used much anymore and will be REMOVED in an upcoming" +
            " release as it makes it too easy to make configuration mistakes.")]
        public void AddParameter(string parameterName, object parameterValue, SqlDbType sqlType)
        {
            // Follows the same duplicate-name rule as the DbType overload.
            if (Parameters.FirstOrDefault(x => x.ParameterName == parameterName) == null)
            {
                var p = ParameterCreator.CreateDbParameter(parameterName, parameterValue, sqlType);
                AddParameter(p);
                return;
            }

            throw new DbParameterAlreadyExists(parameterName);
        }

        public void AddParameter(string parameterName, object parameterValue, DbType dbType, int size)
        {
            if (Parameters.FirstOrDefault(x => x.ParameterName == parameterName) == null)
            {
                var p = ParameterCreator.CreateDbParameter(parameterName, parameterValue, dbType, size);
                AddParameter(p);
                return;
            }

            throw new DbParameterAlreadyExists(parameterName);
        }
        
        [Obsolete("This method should not really be used much anymore and will be REMOVED in an upcoming" +
            " release as it makes it too easy to make configuration mistakes.")]
        public void AddParameter(string parameterName, object parameterValue, SqlDbType sqlType, int size)
        {
            if (Parameters.FirstOrDefault(x => x.ParameterName == parameterName) == null)
            {
                var p = ParameterCreator.CreateDbParameter(parameterName, parameterValue, sqlType, size);
                AddParameter(p);
                return;
            }

            throw new DbParameterAlreadyExists(parameterName);
        }

        public void AddShortNullableParameter(string parameterName, short? parameterValue)
        {
            AddParameterInternal(parameterName, parameterValue, ParameterCreator.CreateShortNullableDbParameter);
        }

        public void AddShortParameter(string parameterName, short parameterValue)
        {
            AddParameterInternal(parameterName, parameterValue, ParameterCreator.CreateShortDbParameter);
        }

        /// <summary>
        /// The creator receives maxLength, which is 4000 when the caller omits it.
        /// </summary>
        public void AddStringListParameter(string parameterName, IEnumerable<string> list, 
            int maxLength = 4000)
        {
            if (Parameters.FirstOrDefault(x => x.ParameterName == parameterName) == null)
            {
                var p = ParameterCreator.CreateStringListParameter(parameterName, list, maxLength);
                AddParameter(p);
                return;
            }

            throw new DbParameterAlreadyExists(parameterName);
        }

        public void AddStringNullableParameter(string parameterName, string parameterValue)
        {
            AddParameterInternal(parameterName, parameterValue, ParameterCreator.CreateStringNullableDbParameter);
        }

        public void AddStringParameter(string parameterName, string parameterValue)
        {
            AddParameterInternal(parameterName, parameterValue, ParameterCreator.CreateStringDbParameter);
        }

        /// <summary>
        /// Goes straight to AddParameter(DbParameter), so it skips the duplicate-name check that
        /// the other named Add methods make.
        /// </summary>
        public void AddTableValuedParameter(string paramName, string tableTypeName, DataTable valuesToUse)
        {
            AddParameter(ParameterCreator.CreateTableValuedQueryParameter(paramName, tableTypeName, 
                valuesToUse));
        }

        public void AddVarBlobNullableParameter(string parameterName, byte[] parameterValue)
        {
            AddParameterInternal(parameterName, parameterValue, ParameterCreator.CreateVarBlobNullableDbParameter);
        }

        public void AddVarBlobParameter(string parameterName, byte[] parameterValue)
        {
            AddParameterInternal(parameterName, parameterValue, ParameterCreator.CreateVarBlobDbParameter);
        }

        public void AddVarCharNullableParameter(string parameterName, string parameterValue, int size)
        {
            AddParameterInternal(parameterName, parameterValue, size, ParameterCreator.CreateVarCharNullableDbParameter);
        }

        public void AddVarCharParameter(string parameterName, string parameterValue, int size)
        {
            AddParameterInternal(parameterName, parameterValue, size, ParameterCreator.CreateVarCharDbParameter);
        }

        #endregion

        #region Private Methods


        /// <summary>
        /// Shared core of the scalar AddOrUpdate methods. The lookup takes the first parameter with
        /// an equal name. A missing one is created through the supplied Add method, so creation
        /// still passes through ParameterCreator and its duplicate check.
        /// </summary>
        private void AddOrUpdateParameterInternal<T>(string parameterName, T parameterValue,
            DbType expectedType, Action<string, T> addParameter)
        {
            var p = Parameters.FirstOrDefault(x => x.ParameterName == parameterName);
            if (p == null)
            {
                addParameter(parameterName, parameterValue);
                return;
            }

            // Check that the types are compatable if supplied - i.e. if someone adds a date parameter
            // server side but passes in a guid, that's actually not a good parameter override
            var type = p.DbType;
            // Only DbType is compared; the existing parameter's size, precision and direction are
            // left untouched.
            if (type != expectedType)
            {
                throw new DbParameterTypeMismatchException(expectedType, type);
            }

            // Casting to object lets both a null reference and an empty Nullable<T> compare equal
            // to null; either one is stored as DBNull.Value.
            p.Value = (object)parameterValue ?? DBNull.Value;
        }

        /// <summary>
        /// List counterpart of the scalar core: on update, the value written is a DataTable that
        /// getUpdatedValue builds from the sequence.
        /// </summary>
        private void AddOrUpdateParameterInternal<T>(string parameterName, IEnumerable<T> parameterValue,
            Action<string, IEnumerable<T>> addParameter, Func<IEnumerable<T>, DataTable> getUpdatedValue)
        {
            var p = Parameters.FirstOrDefault(x => x.ParameterName == parameterName);
            if (p == null)
            {
                addParameter(parameterName, parameterValue);
                return;
            }

            // Check that the types are compatable if supplied - i.e. if someone adds a date parameter
            // server side but passes in a guid, that's actually not a good parameter override
            var type = (p as Microsoft.Data.SqlClient.SqlParameter)?.SqlDbType;
            // The check only applies to a SqlParameter; any other DbParameter under the name has
            // its value replaced without a type check.
            if (type != null && type != SqlDbType.Structured)
            {
                throw new DbParameterTypeMismatchException(SqlDbType.Structured, type.Value);
            }
            p.Value = getUpdatedValue(parameterValue);
        }

        /// <summary>
        /// Used by the VarChar and NVarChar variants, which carry a size that must match as well as
        /// the type.
        /// </summary>
        private void AddOrUpdateStringParameterInternal(string parameterName, string parameterValue,
            SqlDbType expectedSqlType, DbType expectedDbType, int size, Action<string, string, int> addParameter)
        {
            var p = Parameters.FirstOrDefault(x => x.ParameterName == parameterName);
            if (p == null)
            {
                addParameter(parameterName, parameterValue, size);
                return;
            }
            
            // Check that the types are compatable if supplied - i.e. if someone adds a date parameter
            // server side but passes in a guid, that's actually not a good parameter override
            if (p is Microsoft.Data.SqlClient.SqlParameter sqlParameter)
            {
                var sqlType = sqlParameter.SqlDbType;
                // The size must match exactly. For example, a parameter added as NVarChar size 50
                // and then updated with size 100 throws, even though both types are NVarChar, and
                // the exception reports only the types.
                if ((sqlType != expectedSqlType) || (p.Size != size))
                {
                    throw new DbParameterTypeMismatchException(expectedSqlType, sqlType);
                }
            }
            else if ((p.DbType != expectedDbType) || (p.Size != size))
            {
                // Other providers are checked by DbType instead, String for the NVarChar variants
                // and AnsiString for the VarChar ones, again together with size.
                throw new DbParameterTypeMismatchException(expectedDbType, p.DbType);
            }

            // A null string is stored as DBNull.Value, while an empty string is kept as it is.
            p.Value = parameterValue as object ?? DBNull.Value;
                
        }

        /// <summary>
        /// Core of the scalar Add methods. The creator receives the name and value and returns the
        /// finished parameter, which is appended through AddParameter(DbParameter).
        /// </summary>
        private void AddParameterInternal<T>(string parameterName, T parameterValue,
            Func<string, T, DbParameter> createParameter)
        {
            // Disallowing adding a parameter that already exists
            if (Parameters.FirstOrDefault(x => x.ParameterName == parameterName) == null)
            {
                var newParameter = createParameter(parameterName, parameterValue);
                AddParameter(newParameter);
                return;
            }

            throw new DbParameterAlreadyExists(parameterName);
        }

        /// <summary>
        /// Overload for sequences, chosen by the Guid and int list Add methods.
        /// </summary>
        private void AddParameterInternal<T>(string parameterName, IEnumerable<T> parameterValue,
            Func<string, IEnumerable<T>, DbParameter> createParameter)
        {
            // Disallowing adding a parameter that already exists
            if (Parameters.FirstOrDefault(x => x.ParameterName == parameterName) == null)
            {
                var newParameter = createParameter(parameterName, parameterValue);
                AddParameter(newParameter);
                return;
            }

            throw new DbParameterAlreadyExists(parameterName);
        }

        /// <summary>
        /// Overload for sized values, used by the VarChar and NVarChar Add methods.
        /// </summary>
        private void AddParameterInternal<T>(string parameterName, T parameterValue, int size,
            Func<string, T, int, DbParameter> createParameter)
        {
            // Disallowing adding a parameter that already exists
            if (Parameters.FirstOrDefault(x => x.ParameterName == parameterName) == null)
            {
                var newParameter = createParameter(parameterName, parameterValue, size);
                AddParameter(newParameter);
                return;
            }

            throw new DbParameterAlreadyExists(parameterName);
        }

        #endregion
    }
}
