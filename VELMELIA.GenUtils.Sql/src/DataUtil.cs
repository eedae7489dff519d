/*
 * Builds SqlParameter objects for ADO.NET commands, one factory per .NET type, each mapping to a
 * fixed SqlDbType. Nullable variants set IsNullable and turn a missing value into DBNull.Value so
 * the server receives NULL. List helpers pass a sequence through ConvertCollectionToDataTable to
 * get a one-column DataTable, then send it as a Structured (table-valued) parameter whose TypeName
 * names a user-defined table type. No state is shared besides the constants, and each call returns
 * a new parameter, so calls can come in any order.
 */
using System;
using System.Collections.Generic;
using System.Data;
using Microsoft.Data.SqlClient;

namespace VELMELIA.GenUtils.Sql
{
    /// <summary>
    /// Holds only constants and static factories, so callers use it without creating an instance.
    /// </summary>
    public static class DataUtil
    {
		/// <summary>
		/// Each list helper builds its DataTable column with one of these names. All three are
		/// "Value", and the matching table type name is sent as TypeName so the server knows which
		/// structured type to bind.
		/// </summary>
		public const string GuidListParameterColumnName = "Value";
		public const string GuidListParameterTableTypeName = "[dbo].[GuidList]";

		public const string IntListParameterColumnName = "Value";
        public const string IntListParameterTableTypeName = "[dbo].[IntList]";

		public const string StringListParameterColumnName = "Value";
        public const string StringListParameterTableTypeName = "[dbo].[StringList]";

		public static SqlParameter CreateBoolNullableSqlParameter(string parameterName, bool? parameterValue)
        {
            // IsNullable is set up front because this variant accepts a missing value.
            var result = new SqlParameter(parameterName, SqlDbType.Bit) { IsNullable = true };
            // The object cast is needed because a conditional's branches must share a type, and
            // bool and DBNull do not. Example: null becomes DBNull.Value, so SQL gets NULL; true
            // is boxed and sent as bit 1.
            result.Value = parameterValue.HasValue ? (object)parameterValue.Value : DBNull.Value;
            return result;
        }

        public static SqlParameter CreateBoolSqlParameter(string parameterName, bool parameterValue)
        {
            // Non-nullable variant: the value is boxed and assigned directly, with no DBNull
            // handling.
            return new SqlParameter(parameterName, SqlDbType.Bit) { Value = parameterValue };
        }

        public static SqlParameter CreateByteNullableSqlParameter(string parameterName, byte? parameterValue)
        {
            var result = new SqlParameter(parameterName, SqlDbType.TinyInt) { IsNullable = true };
            result.Value = parameterValue.HasValue ? (object)parameterValue.Value : DBNull.Value;
            return result;
        }

        public static SqlParameter CreateByteSqlParameter(string parameterName, byte parameterValue)
        {
            return new SqlParameter(parameterName, SqlDbType.TinyInt) { Value = parameterValue };
        }

        public static SqlParameter CreateDateTimeNullableSqlParameter(string parameterName, DateTime? parameterValue)
        {
            // SQL datetime starts at SqlDateTime.MinValue (see DbConstants.SqlMinDate), so earlier
            // DateTime values, such as DateTime.MinValue, fall outside this type's range.
            var result = new SqlParameter(parameterName, SqlDbType.DateTime) { IsNullable = true };
            result.Value = parameterValue.HasValue ? (object)parameterValue.Value : DBNull.Value;
            return result;
        }

        public static SqlParameter CreateDateTimeSqlParameter(string parameterName, DateTime parameterValue)
        {
            return new SqlParameter(parameterName, SqlDbType.DateTime) { Value = parameterValue };
        }

        public static SqlParameter CreateDecimalNullableSqlParameter(string parameterName, decimal? parameterValue)
        {
            var result = new SqlParameter(parameterName, SqlDbType.Decimal) { IsNullable = true };
            result.Value = parameterValue.HasValue ? (object)parameterValue.Value : DBNull.Value;
            return result;
        }

        public static SqlParameter CreateDecimalSqlParameter(string parameterName, decimal parameterValue)
        {
            return new SqlParameter(parameterName, SqlDbType.Decimal) { Value = parameterValue };
        }

        public static SqlParameter CreateDoubleNullableSqlParameter(string parameterName, double? parameterValue)
        {
            // A .NET double is sent as SQL float; the float helpers below use Real instead.
            var result = new SqlParameter(parameterName, SqlDbType.Float) { IsNullable = true };
            result.Value = parameterValue.HasValue ? (object)parameterValue.Value : DBNull.Value;
            return result;
        }

        public static SqlParameter CreateDoubleSqlParameter(string parameterName, double parameterValue)
        {
            return new SqlParameter(parameterName, SqlDbType.Float) { Value = parameterValue };
        }

        public static SqlParameter CreateFloatNullableSqlParameter(string parameterName, float? parameterValue)
        {
            // A .NET float is sent as SQL real, the single-precision type.
            var result = new SqlParameter(parameterName, SqlDbType.Real) { IsNullable = true };
            result.Value = parameterValue.HasValue ? (object)parameterValue.Value : DBNull.Value;
            return result;
        }

        public static SqlParameter CreateFloatSqlParameter(string parameterName, float parameterValue)
        {
            return new SqlParameter(parameterName, SqlDbType.Real) { Value = parameterValue };
        }

        public static SqlParameter CreateGuidListParameter(string paramName, IEnumerable<Guid> listValues)
        {
            // Delegates to the generic table-valued helper with the Guid column name and table
            // type name, so the column is typed as Guid.
            return CreateTableValuedQueryListParameter(paramName, GuidListParameterColumnName, GuidListParameterTableTypeName, listValues);
        }

        public static SqlParameter CreateGuidNullableSqlParameter(string parameterName, Guid? parameterValue)
        {
            var result = new SqlParameter(parameterName, SqlDbType.UniqueIdentifier) { IsNullable = true };
            result.Value = parameterValue.HasValue ? (object)parameterValue.Value : DBNull.Value;
            return result;
        }

        public static SqlParameter CreateGuidSqlParameter(string parameterName, Guid parameterValue)
        {
            return new SqlParameter(parameterName, SqlDbType.UniqueIdentifier) { Value = parameterValue };
        }

        public static SqlParameter CreateIntListParameter(string paramName, IEnumerable<int> listValues)
        {
            // Same path as the Guid list, with the column typed as int and the IntList type name.
            return CreateTableValuedQueryListParameter(paramName, IntListParameterColumnName, IntListParameterTableTypeName, listValues);
        }

        public static SqlParameter CreateIntNullableSqlParameter(string parameterName, int? parameterValue)
        {
            var result = new SqlParameter(parameterName, SqlDbType.Int) { IsNullable = true };
            result.Value = parameterValue.HasValue ? (object)parameterValue.Value : DBNull.Value;
            return result;
        }

        public static SqlParameter CreateIntSqlParameter(string parameterName, int parameterValue)
        {
            return new SqlParameter(parameterName, SqlDbType.Int) { Value = parameterValue };
        }

        public static SqlParameter CreateLongNullableSqlParameter(string parameterName, long? parameterValue)
        {
            var result = new SqlParameter(parameterName, SqlDbType.BigInt) { IsNullable = true };
            result.Value = parameterValue.HasValue ? (object)parameterValue.Value : DBNull.Value;
            return result;
        }

        public static SqlParameter CreateLongSqlParameter(string parameterName, long parameterValue)
        {
            return new SqlParameter(parameterName, SqlDbType.BigInt) { Value = parameterValue };
        }

        public static SqlParameter CreateNVarCharNullableSqlParameter(string parameterName, string parameterValue, int size)
        {
            // The size argument becomes the parameter's declared nvarchar length.
            var result = new SqlParameter(parameterName, SqlDbType.NVarChar, size) { IsNullable = true };
            // Here the cast sits on the DBNull branch because string and DBNull have no common
            // type; a null string becomes SQL NULL.
            result.Value = parameterValue == null ? (object)DBNull.Value : parameterValue;
            return result;
        }

        public static SqlParameter CreateNVarCharSqlParameter(string parameterName, string parameterValue, int size)
        {
            return new SqlParameter(parameterName, SqlDbType.NVarChar, size) { Value = parameterValue };
        }

        public static SqlParameter CreateShortNullableSqlParameter(string parameterName, short? parameterValue)
        {
            var result = new SqlParameter(parameterName, SqlDbType.SmallInt) { IsNullable = true };
            result.Value = parameterValue.HasValue ? (object)parameterValue.Value : DBNull.Value;
            return result;
        }

        public static SqlParameter CreateShortSqlParameter(string parameterName, short parameterValue)
        {
            return new SqlParameter(parameterName, SqlDbType.SmallInt) { Value = parameterValue };
        }

        /// <summary>
        /// Generic escape hatch: the caller picks the SqlDbType, and the value is assigned as
        /// given, with no null-to-DBNull conversion.
        /// </summary>
        public static SqlParameter CreateSqlParameter(string parameterName, object parameterValue, SqlDbType sqlType)
        {
            return new SqlParameter(parameterName, sqlType) { Value = parameterValue };
        }

        /// <summary>
        /// Same as the overload above, with an explicit size for length-bearing types.
        /// </summary>
        public static SqlParameter CreateSqlParameter(string parameterName, object parameterValue, SqlDbType sqlType, int size)
        {
            return new SqlParameter(parameterName, sqlType, size) { Value = parameterValue };
        }

        public static SqlParameter CreateStringListParameter(string paramName, IEnumerable<string> listValues, int maxLength = 4000)
        {
            // Builds the table directly, not through CreateTableValuedQueryListParameter, so it
            // can also set Size from maxLength.
            var table = ConvertCollectionToDataTable(StringListParameterColumnName, listValues);
            // Example: ("@names", {"a","b"}) yields a two-row table in column "Value", sent as
            // StringList with Size 4000 by default.
            return new SqlParameter(paramName, SqlDbType.Structured) { TypeName = StringListParameterTableTypeName, Value = table, Size = maxLength };
        }

        public static SqlParameter CreateStringNullableSqlParameter(string parameterName, string parameterValue)
        {
            // Uses the (name, value) constructor, so no SqlDbType is given and the type is
            // inferred from the value.
            return new SqlParameter(parameterName, parameterValue == null ? (object)DBNull.Value : parameterValue) { IsNullable = true };
        }

        public static SqlParameter CreateStringSqlParameter(string parameterName, string parameterValue)
        {
            // The type is inferred from the string value here too, and IsNullable is left unset.
            return new SqlParameter(parameterName, parameterValue);
        }

        /// <summary>
        /// T fixes the column's data type. Example: an int sequence {3, 5} gives a table with two
        /// rows in one int column, sent under tableTypeName.
        /// </summary>
        public static SqlParameter CreateTableValuedQueryListParameter<T>(string paramName, string tableColumnName, string tableTypeName, IEnumerable<T> listValues)
        {
            var table = ConvertCollectionToDataTable(tableColumnName, listValues);
            // Structured plus TypeName is what makes SqlClient send the DataTable as a
            // table-valued parameter.
            return new SqlParameter(paramName, SqlDbType.Structured) { TypeName = tableTypeName, Value = table };
        }

        public static SqlParameter CreateTableValuedQueryParameter(string paramName, string tableTypeName, DataTable valuesToUse)
        {
            // The caller's DataTable is passed through unchanged, so its columns must already fit
            // the named table type.
            return new SqlParameter(paramName, SqlDbType.Structured) { TypeName = tableTypeName, Value = valuesToUse };
        }

        public static SqlParameter CreateVarBlobDbParameter(string parameterName, byte[] parameterValue)
        {
            // A byte array is sent as varbinary, with no size set here.
            return new SqlParameter(parameterName, SqlDbType.VarBinary) { Value = parameterValue };
        }

        /// <summary>
        /// Like the other nullable helpers, a null array is turned into DBNull.
        /// </summary>
        public static SqlParameter CreateVarBlobNullableDbParameter(string parameterName, byte[] parameterValue)
        {
            return new SqlParameter(parameterName, SqlDbType.VarBinary) { IsNullable = true, Value = parameterValue == null ? (object)DBNull.Value : parameterValue };
        }

        public static SqlParameter CreateVarCharNullableSqlParameter(string parameterName, string parameterValue, int size)
        {
            // Same as the nvarchar variant, but sent as non-Unicode varchar.
            var result = new SqlParameter(parameterName, SqlDbType.VarChar, size) { IsNullable = true };
            result.Value = parameterValue == null ? (object)DBNull.Value : parameterValue;
            return result;
        }

        public static SqlParameter CreateVarCharSqlParameter(string parameterName, string parameterValue, int size)
        {
            return new SqlParameter(parameterName, SqlDbType.VarChar, size) { Value = parameterValue };
        }

        internal static DataTable GetGuidListValue(IEnumerable<Guid> listValues)
        {
            // Returns only the DataTable, not a parameter, using the same column name as
            // CreateGuidListParameter.
            return ConvertCollectionToDataTable(GuidListParameterColumnName, listValues);
        }

        internal static DataTable GetIntListValue(IEnumerable<int> listValues)
        {
            // Int counterpart, yielding a one-column table named "Value" typed as int.
            return ConvertCollectionToDataTable(IntListParameterColumnName, listValues);
        }

        internal static DataTable GetStringListValue(IEnumerable<string> listValues)
        {
            // String counterpart; no length limit is applied because only the table is built.
            return ConvertCollectionToDataTable(StringListParameterColumnName, listValues);
        }

        /// <summary>
        /// Shared core of every list helper: one column, one row per element, in enumeration order.
        /// An empty sequence gives a table with its column and zero rows, and a null sequence makes
        /// the foreach throw.
        /// </summary>
        private static DataTable ConvertCollectionToDataTable<T>(string tableColumnName, IEnumerable<T> listValues)
        {
            var table = new DataTable();
            // typeof(T) sets the column type, for example Guid for the Guid list, so each row
            // holds that type.
            table.Columns.Add(tableColumnName, typeof(T));
            foreach (var id in listValues)
            {
                // Each element is passed as a single value, producing one single-cell row per
                // element.
                table.Rows.Add(id);
            }
            return table;
        }
    }
}
