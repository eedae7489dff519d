/*
 * Reads typed column values from a DbDataReader and inspects the shape of results. AtomicBindings
 * maps each supported CLR type to a getter that takes a reader and a column ordinal, GetFieldInfo
 * lists the visible columns as SqlFieldInfo, and IsGeneric finds the generic arguments of a type
 * or of one of its base classes.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Data.SqlClient;
using System.Linq;

namespace IXVARO.Analytics.Common.Database
{
    internal static class SqlMapping
    {
        /// <summary>
        /// Values are stored as object, so a caller must cast back to Func&lt;DbDataReader, int,
        /// T&gt; where T is the key. Lookup is by exact type, so a type such as short has no entry,
        /// and the long entry does not serve long?.
        /// </summary>
        internal static readonly Dictionary<Type, object> AtomicBindings =
            new Dictionary<Type, object> {
                {typeof(long), ((Func<DbDataReader, int, long>) GetInt64)},
                {typeof(bool), ((Func<DbDataReader, int, bool>) GetBoolean)},
                {typeof(DateTime), ((Func<DbDataReader, int, DateTime>) GetDateTime)},
                {typeof(decimal), ((Func<DbDataReader, int, decimal>) GetDecimal)},
                {typeof(float), ((Func<DbDataReader, int, float>) GetSingle)},
                {typeof(double), ((Func<DbDataReader, int, double>) GetDouble)},
                {typeof(int), ((Func<DbDataReader, int, int>) GetInt32)},
                {typeof(byte), ((Func<DbDataReader, int, byte>) GetByte)},
                {typeof(string), ((Func<DbDataReader, int, string>) GetString)},
                {typeof(byte[]), ((Func<DbDataReader, int, byte[]>) GetByteArray)},
                {typeof(long?), ((Func<DbDataReader, int, long?>) GetInt64Nullable)},
                {typeof(bool?), ((Func<DbDataReader, int, bool?>) GetBooleanNullable)},
                {typeof(DateTime?), ((Func<DbDataReader, int, DateTime?>) GetDateTimeNullable)},
                {typeof(decimal?), ((Func<DbDataReader, int, decimal?>) GetDecimalNullable)},
                {typeof(float?), ((Func<DbDataReader, int, float?>) GetSingleNullable)},
                {typeof(double?), ((Func<DbDataReader, int, double?>) GetDoubleNullable)},
                {typeof(int?), ((Func<DbDataReader, int, int?>) GetInt32Nullable)},
                {typeof(byte?), ((Func<DbDataReader, int, byte?>) GetByteNullable)},
            };

        /// <summary>
        /// The non-nullable getters do no DBNull check and leave a null column to the reader's
        /// typed getter; the nullable entries are for columns that can hold null.
        /// </summary>
        private static Int64 GetInt64(DbDataReader reader, Int32 ordinal) { return reader.GetInt64(ordinal); }
        private static Boolean GetBoolean(DbDataReader reader, Int32 ordinal) { return reader.GetBoolean(ordinal); }
        private static DateTime GetDateTime(DbDataReader reader, Int32 ordinal) { return reader.GetDateTime(ordinal); }
        private static Decimal GetDecimal(DbDataReader reader, Int32 ordinal) { return reader.GetDecimal(ordinal); }
        private static Single GetSingle(DbDataReader reader, Int32 ordinal) { return reader.GetFloat(ordinal); }
        private static Double GetDouble(DbDataReader reader, Int32 ordinal) { return reader.GetDouble(ordinal); }
        private static Int32 GetInt32(DbDataReader reader, Int32 ordinal) { return reader.GetInt32(ordinal); }
        private static Byte GetByte(DbDataReader reader, Int32 ordinal) { return reader.GetByte(ordinal); }
        /// <summary>
        /// Any column type is accepted here because the value is turned into text with ToString;
        /// DBNull gives null rather than an empty string.
        /// </summary>
        private static String GetString(DbDataReader reader, Int32 ordinal) { return reader.IsDBNull(ordinal) ? null : reader[ordinal].ToString(); }
        /// <summary>
        /// The cast requires the column value to be a byte array; DBNull gives null.
        /// </summary>
        private static Byte[] GetByteArray(DbDataReader reader, Int32 ordinal) { return reader.IsDBNull(ordinal) ? null : (Byte[]) reader[ordinal]; }
        /// <summary>
        /// Each nullable getter checks IsDBNull first and returns null in that case, so a NULL
        /// bigint column yields a long? with no value.
        /// </summary>
        private static Int64? GetInt64Nullable(DbDataReader reader, Int32 ordinal) { return reader.IsDBNull(ordinal) ? (Int64?) null : (Int64?) reader.GetInt64(ordinal); }
        private static Boolean? GetBooleanNullable(DbDataReader reader, Int32 ordinal) { return reader.IsDBNull(ordinal) ? (Boolean?) null : (Boolean?) reader.GetBoolean(ordinal); }
        private static DateTime? GetDateTimeNullable(DbDataReader reader, Int32 ordinal) { return reader.IsDBNull(ordinal) ? (DateTime?) null : (DateTime?) reader.GetDateTime(ordinal); }
        private static Decimal? GetDecimalNullable(DbDataReader reader, Int32 ordinal) { return reader.IsDBNull(ordinal) ? (Decimal?) null : (Decimal?) reader.GetDecimal(ordinal); }
        private static Single? GetSingleNullable(DbDataReader reader, Int32 ordinal) { return reader.IsDBNull(ordinal) ? (Single?) null : (Single?) reader.GetFloat(ordinal); }
        private static Double? GetDoubleNullable(DbDataReader reader, Int32 ordinal) { return reader.IsDBNull(ordinal) ? (Double?) null : (Double?) reader.GetDouble(ordinal); }
        private static Int32? GetInt32Nullable(DbDataReader reader, Int32 ordinal) { return reader.IsDBNull(ordinal) ? (Int32?) null : (Int32?) reader.GetInt32(ordinal); }
        private static Byte? GetByteNullable(DbDataReader reader, Int32 ordinal)  { return reader.IsDBNull(ordinal) ? (Byte?) null : (Byte?) reader.GetByte(ordinal); }

        internal static SqlFieldInfo[] GetFieldInfo(DbDataReader reader)
        {
            // VisibleFieldCount counts only the non-hidden columns, and one SqlFieldInfo is built
            // for each ordinal from zero up to that count.
            var fieldCount = reader.VisibleFieldCount;
            return Enumerable.Range(0, fieldCount)
                .Select(i => new {i, name = reader.GetName(i)})
                .Select(b => new {b, type = reader.GetFieldType(b.i)})
                .Select(b => new SqlFieldInfo(b.b.i, b.b.name, b.type))
                .ToArray();
        }

        /// <summary>
        /// Walks t and its base classes, but not its interfaces, and compares the full name of each
        /// generic definition with the generic's full name. For List&lt;&gt; and t =
        /// List&lt;int&gt;, the names match and typeArgs becomes [int], taken from the closed type
        /// rather than from its definition.
        /// </summary>
        internal static bool IsGeneric(Type generic, Type t, out Type[] typeArgs)
        {
            var genericName = generic.FullName;
            // The walk stops when the chain reaches object or ends in null, as it does for an
            // interface's base type.
            while (t != null && t != typeof(object))
            {
                var cur = t.IsGenericType ? t.GetGenericTypeDefinition() : t;
                // StartsWith is a prefix test, so any definition whose full name begins with the
                // generic's name also matches.
                if (cur.FullName.StartsWith(genericName))
                {
                    typeArgs = t.GetGenericArguments();
                    return true;
                }
                t = t.BaseType;
            }
            typeArgs = null;
            return false;
        }
    }
}
