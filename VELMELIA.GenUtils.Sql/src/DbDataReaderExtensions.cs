/*
 * Extension methods that read typed column values from the current row of a DbDataReader and
 * decide how SQL NULL (DBNull) is handled. For most value types there are three forms. The strict
 * form throws SqlValueNullException on DBNull. The default form returns a caller-supplied
 * fallback. The Nullable form returns null. Each form works by column ordinal or by column name.
 * Every method calls IsDBNull before the reader's own typed getter, because those getters do not
 * accept DBNull. Name-based overloads resolve the name with GetOrdinal first, then either repeat
 * the null check or pass the ordinal to the ordinal overload.
 */
using System;
using System.Data.Common;


namespace VELMELIA.GenUtils.Sql
{
    /// <summary>
    /// There is no strict ordinal overload for types the reader already reads by ordinal, such as
    /// GetInt32(int). Calls with a lone int argument bind to the reader's instance method, because
    /// instance methods win over extension methods. The same rule keeps calls inside this class
    /// from recursing.
    /// </summary>
    public static class DbDataReaderExtensions
    {
        /// <summary>
        /// Strict read by name. For example, if column "IsActive" is at index 3 and holds NULL,
        /// this throws an exception whose message ends "ColumnName: IsActive, ColumnIndex: 3".
        /// </summary>
        public static bool GetBoolean(this DbDataReader reader, string columnName)
        {
            // GetOrdinal throws before any null check if no column has this name.
            int colIdx = reader.GetOrdinal(columnName);
            // Checking first means a NULL value produces the library's exception with the column
            // name, not a provider error that only gives the index.
            if (reader.IsDBNull(colIdx))
            {
                throw new SqlValueNullException($"Sql value was DBNull.  ColumnName: {columnName}, ColumnIndex: {colIdx}");
            }
            else
            {
                // Binds to DbDataReader.GetBoolean(int), not to an extension in this class.
                return reader.GetBoolean(colIdx);
            }
        }

        /// <summary>
        /// The fallback is returned only for DBNull. A stored false is still returned as false.
        /// </summary>
        public static bool GetBoolean(this DbDataReader reader, int ordinal, bool defaultValueIfNull)
        {
            if (reader.IsDBNull(ordinal))
            {
                return defaultValueIfNull;
            }
            else
            {
                return reader.GetBoolean(ordinal);
            }
        }

        /// <summary>
        /// Same as the ordinal form with a default, after the name has been resolved to an ordinal
        /// once.
        /// </summary>
        public static bool GetBoolean(this DbDataReader reader, string columnName, bool defaultValueIfNull)
        {
            int colIdx = reader.GetOrdinal(columnName);
            if (reader.IsDBNull(colIdx))
            {
                return defaultValueIfNull;
            }
            else
            {
                return reader.GetBoolean(colIdx);
            }
        }

        /// <summary>
        /// Maps DBNull to null, so a bool? can tell NULL apart from false.
        /// </summary>
        public static bool? GetBooleanNullable(this DbDataReader reader, int ordinal)
        {
            if (reader.IsDBNull(ordinal))
            {
                return null;
            }
            else
            {
                return reader.GetBoolean(ordinal);
            }
        }

        /// <summary>
        /// Passes the ordinal to the ordinal overload, so the null mapping is written once.
        /// </summary>
        public static bool? GetBooleanNullable(this DbDataReader reader, string columnName)
        {
            int colIdx = reader.GetOrdinal(columnName);
            return reader.GetBooleanNullable(colIdx);
        }

        /// <summary>
        /// Strict byte read by name. DBNull throws SqlValueNullException and never returns 0.
        /// </summary>
        public static byte GetByte(this DbDataReader reader, string columnName)
        {
            int colIdx = reader.GetOrdinal(columnName);
            if (reader.IsDBNull(colIdx))
            {
                throw new SqlValueNullException($"Sql value was DBNull.  ColumnName: {columnName}, ColumnIndex: {colIdx}");
            }
            else
            {
                return reader.GetByte(colIdx);
            }
        }

        /// <summary>
        /// Returns the fallback byte only for DBNull. A stored 0 is returned as 0.
        /// </summary>
        public static byte GetByte(this DbDataReader reader, int ordinal, byte defaultValueIfNull)
        {
            if (reader.IsDBNull(ordinal))
            {
                return defaultValueIfNull;
            }
            else
            {
                return reader.GetByte(ordinal);
            }
        }

        public static byte GetByte(this DbDataReader reader, string columnName, byte defaultValueIfNull)
        {
            int colIdx = reader.GetOrdinal(columnName);
            if (reader.IsDBNull(colIdx))
            {
                return defaultValueIfNull;
            }
            else
            {
                return reader.GetByte(colIdx);
            }
        }

        /// <summary>
        /// DBNull becomes null. Other values come from the reader's own GetByte.
        /// </summary>
        public static byte? GetByteNullable(this DbDataReader reader, int ordinal)
        {
            if (reader.IsDBNull(ordinal))
            {
                return null;
            }
            else
            {
                return reader.GetByte(ordinal);
            }
        }

        /// <summary>
        /// Resolves the name and passes it to the ordinal overload.
        /// </summary>
        public static byte? GetByteNullable(this DbDataReader reader, string columnName)
        {
            int colIdx = reader.GetOrdinal(columnName);
            return reader.GetByteNullable(colIdx);
        }

        /// <summary>
        /// Reads a whole binary value in one call. DBNull becomes null instead of an exception.
        /// This method is not shadowed, because the reader's own GetBytes needs five arguments.
        /// </summary>
        public static byte[] GetBytes(this DbDataReader reader, int ordinal)
        {
            if (reader.IsDBNull(ordinal))
            {
                return null;
            }
            else
            {
                // The indexer returns object. The cast throws InvalidCastException if the provider
                // hands back anything other than byte[].
                return (byte[])reader[ordinal];
            }
        }

        /// <summary>
        /// Resolves the name, then reads by ordinal as above, so NULL gives null.
        /// </summary>
        public static byte[] GetBytes(this DbDataReader reader, string columnName)
        {
            int colIdx = reader.GetOrdinal(columnName);
            return reader.GetBytes(colIdx);
        }

        /// <summary>
        /// Strict DateTime read by name. It throws on DBNull, so callers never receive a made-up
        /// date.
        /// </summary>
        public static DateTime GetDateTime(this DbDataReader reader, string columnName)
        {
            int colIdx = reader.GetOrdinal(columnName);
            if (reader.IsDBNull(colIdx))
            {
                throw new SqlValueNullException($"Sql value was DBNull.  ColumnName: {columnName}, ColumnIndex: {colIdx}");
            }
            else
            {
                return reader.GetDateTime(colIdx);
            }
        }

        /// <summary>
        /// A caller can pass DateTime.MinValue or any other sentinel. It is returned untouched
        /// whenever the column is DBNull.
        /// </summary>
        public static DateTime GetDateTime(this DbDataReader reader, int ordinal, DateTime defaultValueIfNull)
        {
            if (reader.IsDBNull(ordinal))
            {
                return defaultValueIfNull;
            }
            else
            {
                return reader.GetDateTime(ordinal);
            }
        }

        public static DateTime GetDateTime(this DbDataReader reader, string columnName, DateTime defaultValueIfNull)
        {
            int colIdx = reader.GetOrdinal(columnName);
            if (reader.IsDBNull(colIdx))
            {
                return defaultValueIfNull;
            }
            else
            {
                return reader.GetDateTime(colIdx);
            }
        }

        /// <summary>
        /// DBNull becomes a null DateTime?.
        /// </summary>
        public static DateTime? GetDateTimeNullable(this DbDataReader reader, int ordinal)
        {
            if (reader.IsDBNull(ordinal))
            {
                return null;
            }
            else
            {
                return reader.GetDateTime(ordinal);
            }
        }

        /// <summary>
        /// Resolves the name and passes it to the ordinal overload.
        /// </summary>
        public static DateTime? GetDateTimeNullable(this DbDataReader reader, string columnName)
        {
            int colIdx = reader.GetOrdinal(columnName);
            return reader.GetDateTimeNullable(colIdx);
        }

        /// <summary>
        /// Strict decimal read by name. The value comes from the reader's GetDecimal with no
        /// conversion here.
        /// </summary>
        public static decimal GetDecimal(this DbDataReader reader, string columnName)
        {
            int colIdx = reader.GetOrdinal(columnName);
            if (reader.IsDBNull(colIdx))
            {
                throw new SqlValueNullException($"Sql value was DBNull.  ColumnName: {columnName}, ColumnIndex: {colIdx}");
            }
            else
            {
                return reader.GetDecimal(colIdx);
            }
        }

        /// <summary>
        /// For example, GetDecimal(2, 0m) returns 0m when column 2 is NULL.
        /// </summary>
        public static decimal GetDecimal(this DbDataReader reader, int ordinal, decimal defaultValueIfNull)
        {
            if (reader.IsDBNull(ordinal))
            {
                return defaultValueIfNull;
            }
            else
            {
                return reader.GetDecimal(ordinal);
            }
        }

        public static decimal GetDecimal(this DbDataReader reader, string columnName, decimal defaultValueIfNull)
        {
            int colIdx = reader.GetOrdinal(columnName);
            if (reader.IsDBNull(colIdx))
            {
                return defaultValueIfNull;
            }
            else
            {
                return reader.GetDecimal(colIdx);
            }
        }

        /// <summary>
        /// DBNull becomes null. A stored 0 stays 0m.
        /// </summary>
        public static decimal? GetDecimalNullable(this DbDataReader reader, int ordinal)
        {
            if (reader.IsDBNull(ordinal))
            {
                return null;
            }
            else
            {
                return reader.GetDecimal(ordinal);
            }
        }

        public static decimal? GetDecimalNullable(this DbDataReader reader, string columnName)
        {
            int colIdx = reader.GetOrdinal(columnName);
            return reader.GetDecimalNullable(colIdx);
        }

        /// <summary>
        /// Strict double read by name. It throws SqlValueNullException with the name and index on
        /// DBNull.
        /// </summary>
        public static double GetDouble(this DbDataReader reader, string columnName)
        {
            int colIdx = reader.GetOrdinal(columnName);
            if (reader.IsDBNull(colIdx))
            {
                throw new SqlValueNullException($"Sql value was DBNull.  ColumnName: {columnName}, ColumnIndex: {colIdx}");
            }
            else
            {
                return reader.GetDouble(colIdx);
            }
        }

        /// <summary>
        /// Returns the fallback only for DBNull. A stored NaN or 0 is returned as it is.
        /// </summary>
        public static double GetDouble(this DbDataReader reader, int ordinal, double defaultValueIfNull)
        {
            if (reader.IsDBNull(ordinal))
            {
                return defaultValueIfNull;
            }
            else
            {
                return reader.GetDouble(ordinal);
            }
        }

        public static double GetDouble(this DbDataReader reader, string columnName, double defaultValueIfNull)
        {
            int colIdx = reader.GetOrdinal(columnName);
            if (reader.IsDBNull(colIdx))
            {
                return defaultValueIfNull;
            }
            else
            {
                return reader.GetDouble(colIdx);
            }
        }

        /// <summary>
        /// DBNull becomes a null double?.
        /// </summary>
        public static double? GetDoubleNullable(this DbDataReader reader, int ordinal)
        {
            if (reader.IsDBNull(ordinal))
            {
                return null;
            }
            else
            {
                return reader.GetDouble(ordinal);
            }
        }

        public static double? GetDoubleNullable(this DbDataReader reader, string columnName)
        {
            int colIdx = reader.GetOrdinal(columnName);
            return reader.GetDoubleNullable(colIdx);
        }

        /// <summary>
        /// Parses an enum from a text column. This has its own strict ordinal form because the
        /// reader has no such getter. The null message can only give the index.
        /// </summary>
        public static T GetEnumFromString<T>(this DbDataReader reader, int ordinal)
            where T : struct, Enum
        {
            if (reader.IsDBNull(ordinal))
            {
                throw new SqlValueNullException($"Sql value was DBNull.  ColumnIndex: {ordinal}");
            }
            else
            {
                // With ignoreCase true, the text "pending" matches a member named Pending. A
                // numeric string such as "2" gives the value 2 even if no member has it. Empty,
                // whitespace or unknown text throws ArgumentException from Enum.Parse. The cast
                // unboxes the parsed object to T.
                return (T)Enum.Parse(typeof(T), reader.GetString(ordinal), true);
            }
        }

        public static T GetEnumFromString<T>(this DbDataReader reader, string columnName)
            where T : struct, Enum
        {
            int colIdx = reader.GetOrdinal(columnName);
            // Passes on to the ordinal overload, so a NULL here throws a message with the index
            // but not the column name.
            return reader.GetEnumFromString<T>(colIdx);
        }

        /// <summary>
        /// DBNull returns the fallback member. Non-null text is parsed as in the strict form and
        /// can still throw.
        /// </summary>
        public static T GetEnumFromString<T>(this DbDataReader reader, int ordinal, T defaultValueIfNull)
            where T : struct, Enum
        {
            if (reader.IsDBNull(ordinal))
            {
                return defaultValueIfNull;
            }
            else
            {
                return (T)Enum.Parse(typeof(T), reader.GetString(ordinal), true);
            }
        }

        public static T GetEnumFromString<T>(this DbDataReader reader, string columnName, T defaultValueIfNull)
            where T : struct, Enum
        {
            int colIdx = reader.GetOrdinal(columnName);
            // Resolves the name, then applies the ordinal logic with the fallback.
            return reader.GetEnumFromString<T>(colIdx, defaultValueIfNull);
        }

        /// <summary>
        /// DBNull becomes null. Any other text is parsed case-insensitively into T.
        /// </summary>
        public static T? GetEnumFromStringNullable<T>(this DbDataReader reader, int ordinal)
            where T : struct, Enum
        {
            if (reader.IsDBNull(ordinal))
            {
                return null;
            }
            else
            {
                return (T)Enum.Parse(typeof(T), reader.GetString(ordinal), true);
            }
        }

        public static T? GetEnumFromStringNullable<T>(this DbDataReader reader, string columnName)
            where T : struct, Enum
        {
            int colIdx = reader.GetOrdinal(columnName);
            // Resolves the name and passes it to the ordinal overload.
            return reader.GetEnumFromStringNullable<T>(colIdx);
        }
        /// <summary>
        /// Strict float read by name. DBNull throws SqlValueNullException.
        /// </summary>
        public static float GetFloat(this DbDataReader reader, string columnName)
        {
            int colIdx = reader.GetOrdinal(columnName);
            if (reader.IsDBNull(colIdx))
            {
                throw new SqlValueNullException($"Sql value was DBNull.  ColumnName: {columnName}, ColumnIndex: {colIdx}");
            }
            else
            {
                return reader.GetFloat(colIdx);
            }
        }

        /// <summary>
        /// Returns the fallback float only for DBNull.
        /// </summary>
        public static float GetFloat(this DbDataReader reader, int ordinal, float defaultValueIfNull)
        {
            if (reader.IsDBNull(ordinal))
            {
                return defaultValueIfNull;
            }
            else
            {
                return reader.GetFloat(ordinal);
            }
        }

        public static float GetFloat(this DbDataReader reader, string columnName, float defaultValueIfNull)
        {
            int colIdx = reader.GetOrdinal(columnName);
            if (reader.IsDBNull(colIdx))
            {
                return defaultValueIfNull;
            }
            else
            {
                return reader.GetFloat(colIdx);
            }
        }

        /// <summary>
        /// DBNull becomes null, so a NULL column does not come back as 0f.
        /// </summary>
        public static float? GetFloatNullable(this DbDataReader reader, int ordinal)
        {
            if (reader.IsDBNull(ordinal))
            {
                return null;
            }
            else
            {
                return reader.GetFloat(ordinal);
            }
        }

        /// <summary>
        /// Resolves the name and passes it to the ordinal overload.
        /// </summary>
        public static float? GetFloatNullable(this DbDataReader reader, string columnName)
        {
            int colIdx = reader.GetOrdinal(columnName);
            return reader.GetFloatNullable(colIdx);
        }

        /// <summary>
        /// Strict Guid read by name. DBNull throws rather than returning Guid.Empty.
        /// </summary>
        public static Guid GetGuid(this DbDataReader reader, string columnName)
        {
            int colIdx = reader.GetOrdinal(columnName);
            if (reader.IsDBNull(colIdx))
            {
                throw new SqlValueNullException($"Sql value was DBNull.  ColumnName: {columnName}, ColumnIndex: {colIdx}");
            }
            else
            {
                return reader.GetGuid(colIdx);
            }
        }

        /// <summary>
        /// Guid.Empty is a common fallback. The caller must pick it, since nothing here supplies
        /// one.
        /// </summary>
        public static Guid GetGuid(this DbDataReader reader, int ordinal, Guid defaultValueIfNull)
        {
            if (reader.IsDBNull(ordinal))
            {
                return defaultValueIfNull;
            }
            else
            {
                return reader.GetGuid(ordinal);
            }
        }

        public static Guid GetGuid(this DbDataReader reader, string columnName, Guid defaultValueIfNull)
        {
            int colIdx = reader.GetOrdinal(columnName);
            if (reader.IsDBNull(colIdx))
            {
                return defaultValueIfNull;
            }
            else
            {
                return reader.GetGuid(colIdx);
            }
        }

        /// <summary>
        /// DBNull becomes null. Non-null values come from the reader's GetGuid.
        /// </summary>
        public static Guid? GetGuidNullable(this DbDataReader reader, int ordinal)
        {
            if (reader.IsDBNull(ordinal))
            {
                return null;
            }
            else
            {
                return reader.GetGuid(ordinal);
            }
        }

        /// <summary>
        /// Resolves the name and passes it to the ordinal overload.
        /// </summary>
        public static Guid? GetGuidNullable(this DbDataReader reader, string columnName)
        {
            int colIdx = reader.GetOrdinal(columnName);
            return reader.GetGuidNullable(colIdx);
        }
        /// <summary>
        /// Strict short read by name. DBNull throws SqlValueNullException.
        /// </summary>
        public static short GetInt16(this DbDataReader reader, string columnName)
        {
            int colIdx = reader.GetOrdinal(columnName);
            if (reader.IsDBNull(colIdx))
            {
                throw new SqlValueNullException($"Sql value was DBNull.  ColumnName: {columnName}, ColumnIndex: {colIdx}");
            }
            else
            {
                return reader.GetInt16(colIdx);
            }
        }

        /// <summary>
        /// Returns the fallback short only for DBNull.
        /// </summary>
        public static short GetInt16(this DbDataReader reader, int ordinal, short defaultValueIfNull)
        {
            if (reader.IsDBNull(ordinal))
            {
                return defaultValueIfNull;
            }
            else
            {
                return reader.GetInt16(ordinal);
            }
        }

        public static short GetInt16(this DbDataReader reader, string columnName, short defaultValueIfNull)
        {
            int colIdx = reader.GetOrdinal(columnName);
            if (reader.IsDBNull(colIdx))
            {
                return defaultValueIfNull;
            }
            else
            {
                return reader.GetInt16(colIdx);
            }
        }

        /// <summary>
        /// DBNull becomes a null short?.
        /// </summary>
        public static short? GetInt16Nullable(this DbDataReader reader, int ordinal)
        {
            if (reader.IsDBNull(ordinal))
            {
                return null;
            }
            else
            {
                return reader.GetInt16(ordinal);
            }
        }

        public static short? GetInt16Nullable(this DbDataReader reader, string columnName)
        {
            int colIdx = reader.GetOrdinal(columnName);
            return reader.GetInt16Nullable(colIdx);
        }

        /// <summary>
        /// Strict int read by name. A NULL throws instead of quietly becoming 0.
        /// </summary>
        public static int GetInt32(this DbDataReader reader, string columnName)
        {
            int colIdx = reader.GetOrdinal(columnName);
            if (reader.IsDBNull(colIdx))
            {
                throw new SqlValueNullException($"Sql value was DBNull.  ColumnName: {columnName}, ColumnIndex: {colIdx}");
            }
            else
            {
                return reader.GetInt32(colIdx);
            }
        }

        /// <summary>
        /// For example, GetInt32(1, -1) returns -1 when column 1 is NULL and otherwise returns the
        /// stored int.
        /// </summary>
        public static int GetInt32(this DbDataReader reader, int ordinal, int defaultValueIfNull)
        {
            if (reader.IsDBNull(ordinal))
            {
                return defaultValueIfNull;
            }
            else
            {
                return reader.GetInt32(ordinal);
            }
        }

        public static int GetInt32(this DbDataReader reader, string columnName, int defaultValueIfNull)
        {
            int colIdx = reader.GetOrdinal(columnName);
            if (reader.IsDBNull(colIdx))
            {
                return defaultValueIfNull;
            }
            else
            {
                return reader.GetInt32(colIdx);
            }
        }

        /// <summary>
        /// DBNull becomes a null int?.
        /// </summary>
        public static int? GetInt32Nullable(this DbDataReader reader, int ordinal)
        {
            if (reader.IsDBNull(ordinal))
            {
                return null;
            }
            else
            {
                return reader.GetInt32(ordinal);
            }
        }

        /// <summary>
        /// Resolves the name and passes it to the ordinal overload.
        /// </summary>
        public static int? GetInt32Nullable(this DbDataReader reader, string columnName)
        {
            int colIdx = reader.GetOrdinal(columnName);
            return reader.GetInt32Nullable(colIdx);
        }

        /// <summary>
        /// Strict long read by name. DBNull throws SqlValueNullException.
        /// </summary>
        public static long GetInt64(this DbDataReader reader, string columnName)
        {
            int colIdx = reader.GetOrdinal(columnName);
            if (reader.IsDBNull(colIdx))
            {
                throw new SqlValueNullException($"Sql value was DBNull.  ColumnName: {columnName}, ColumnIndex: {colIdx}");
            }
            else
            {
                return reader.GetInt64(colIdx);
            }
        }

        /// <summary>
        /// Returns the fallback long only for DBNull.
        /// </summary>
        public static long GetInt64(this DbDataReader reader, int ordinal, long defaultValueIfNull)
        {
            if (reader.IsDBNull(ordinal))
            {
                return defaultValueIfNull;
            }
            else
            {
                return reader.GetInt64(ordinal);
            }
        }

        public static long GetInt64(this DbDataReader reader, string columnName, long defaultValueIfNull)
        {
            int colIdx = reader.GetOrdinal(columnName);
            if (reader.IsDBNull(colIdx))
            {
                return defaultValueIfNull;
            }
            else
            {
                return reader.GetInt64(colIdx);
            }
        }

        /// <summary>
        /// DBNull becomes a null long?.
        /// </summary>
        public static long? GetInt64Nullable(this DbDataReader reader, int ordinal)
        {
            if (reader.IsDBNull(ordinal))
            {
                return null;
            }
            else
            {
                return reader.GetInt64(ordinal);
            }
        }

        public static long? GetInt64Nullable(this DbDataReader reader, string columnName)
        {
            int colIdx = reader.GetOrdinal(columnName);
            return reader.GetInt64Nullable(colIdx);
        }

        /// <summary>
        /// Strict string read by name. An empty string is not DBNull, so it is returned as "" and
        /// does not throw.
        /// </summary>
        public static string GetString(this DbDataReader reader, string columnName)
        {
            int colIdx = reader.GetOrdinal(columnName);
            if (reader.IsDBNull(colIdx))
            {
                throw new SqlValueNullException($"Sql value was DBNull.  ColumnName: {columnName}, ColumnIndex: {colIdx}");
            }
            else
            {
                return reader.GetString(colIdx);
            }
        }

        /// <summary>
        /// The fallback may itself be null, which makes this behave like GetStringNullable.
        /// </summary>
        public static string GetString(this DbDataReader reader, int ordinal, string defaultValueIfNull)
        {
            if (reader.IsDBNull(ordinal))
            {
                return defaultValueIfNull;
            }
            else
            {
                return reader.GetString(ordinal);
            }
        }

        public static string GetString(this DbDataReader reader, string columnName, string defaultValueIfNull)
        {
            int colIdx = reader.GetOrdinal(columnName);
            if (reader.IsDBNull(colIdx))
            {
                return defaultValueIfNull;
            }
            else
            {
                return reader.GetString(colIdx);
            }
        }

        /// <summary>
        /// DBNull becomes null. Any stored text, including "", is returned as it is.
        /// </summary>
        public static string GetStringNullable(this DbDataReader reader, int ordinal)
        {
            if (reader.IsDBNull(ordinal))
            {
                return null;
            }
            else
            {
                return reader.GetString(ordinal);
            }
        }

        public static string GetStringNullable(this DbDataReader reader, string columnName)
        {
            int colIdx = reader.GetOrdinal(columnName);
            return reader.GetStringNullable(colIdx);
        }

        /// <summary>
        /// Unlike the reader's own GetValue(int), which hands back DBNull.Value, this returns a
        /// plain null for SQL NULL.
        /// </summary>
        public static object GetValue(this DbDataReader reader, string columnName)
        {
            int colIdx = reader.GetOrdinal(columnName);

            if (reader.IsDBNull(colIdx))
            {
                return null;
            }
            else
            {
                // Binds to the reader's instance GetValue(int), which returns the value boxed as
                // object.
                return reader.GetValue(colIdx);
            }
        }

        /// <summary>
        /// Returns the caller's object for DBNull, otherwise the boxed column value.
        /// </summary>
        public static object GetValue(this DbDataReader reader, string columnName, object defaultValueIfNull)
        {
            int colIdx = reader.GetOrdinal(columnName);
            if (reader.IsDBNull(colIdx))
            {
                return defaultValueIfNull;
            }
            else
            {
                return reader.GetValue(colIdx);
            }
        }
    }
}
