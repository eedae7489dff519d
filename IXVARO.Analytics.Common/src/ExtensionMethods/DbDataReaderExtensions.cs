/*
 * Adds null-aware reads to DbDataReader. Each method checks the column with IsDBNull, then returns
 * null or a default, or calls the reader's typed getter. Callers get C# nullable values instead of
 * handling DBNull.
 */
using System;
using System.Data.Common;
using System.Diagnostics;

namespace IXVARO.Analytics.Common.ExtensionMethods
{
    /// <summary>
    /// Extension methods on DbDataReader and subclasses to 
    /// perform seamless null conversions.
    /// </summary>
    public static class DbDataReaderExtensions
    {
        /// <summary>
        /// DebuggerStepThrough makes the debugger step over these one-line wrappers instead of into
        /// them.
        /// </summary>
        [DebuggerStepThrough]
        public static string GetStringNullable(this DbDataReader self, int ordinal)
        {
            return self.IsDBNull(ordinal) ? null : self.GetString(ordinal);
        }

        [DebuggerStepThrough]
        public static DateTime? GetDateTimeNullable(this DbDataReader self, int ordinal)
        {
            return self.IsDBNull(ordinal) ? default(DateTime?) : self.GetDateTime(ordinal);
        }

        [DebuggerStepThrough]
        public static DateTime? GetDateTimeFromBigInt(this DbDataReader self, int ordinal)
        {
            // The 64-bit value is read as DateTime ticks counted from DateTime.MinValue, so 0
            // gives DateTime.MinValue. Values outside the DateTime range throw
            // ArgumentOutOfRangeException. There is no null check here.
            return new DateTime(self.GetInt64(ordinal));
        }

        [DebuggerStepThrough]
        public static DateTime? GetDateTimeFromBigIntNullable(this DbDataReader self, int ordinal)
        {
            // Null is tested first because the conversion reads the column with GetInt64.
            return self.IsDBNull(ordinal)
                       ? (default(DateTime?))
                       : GetDateTimeFromBigInt(self, ordinal);
        }

        [DebuggerStepThrough]
        public static int? GetInt32Nullable(this DbDataReader self, int ordinal)
        {
            return self.IsDBNull(ordinal) ? default(int?) : self.GetInt32(ordinal);
        }

        [DebuggerStepThrough]
        public static long? GetInt64Nullable(this DbDataReader self, int ordinal)
        {
            return self.IsDBNull(ordinal) ? default(long?) : self.GetInt64(ordinal);
        }

        [DebuggerStepThrough]
        public static bool? GetBooleanNullable(this DbDataReader self, int ordinal)
        {
            return self.IsDBNull(ordinal) ? default(bool?) : self.GetBoolean(ordinal);
        }

        [DebuggerStepThrough]
        public static decimal? GetDecimalNullable(this DbDataReader self, int ordinal)
        {
            return self.IsDBNull(ordinal) ? default(decimal?) : self.GetDecimal(ordinal);
        }

        [DebuggerStepThrough]
        public static float? GetFloatNullable(this DbDataReader self, int ordinal)
        {
            return self.IsDBNull(ordinal) ? default(float?) : self.GetFloat(ordinal);
        }

        [DebuggerStepThrough]
        public static double? GetDoubleNullable(this DbDataReader self, int ordinal)
        {
            return self.IsDBNull(ordinal) ? default(double?) : self.GetDouble(ordinal);
        }

        [DebuggerStepThrough]
        public static DateTime GetDateTimeOrDefault(this DbDataReader self, int ordinal)
        {
            // A null column gives default(DateTime), which equals DateTime.MinValue, so callers
            // cannot tell it apart from a stored minimum.
            return self.IsDBNull(ordinal) ? default(DateTime) : self.GetDateTime(ordinal);
        }

        [DebuggerStepThrough]
        public static byte[] GetBytes(this DbDataReader self, int ordinal)
        {
            // Reads the whole value through the indexer and casts it, so a column that is not
            // binary throws InvalidCastException. The two-argument signature does not clash with
            // the reader's own five-argument GetBytes.
            return self.IsDBNull(ordinal) ? null : ((byte[]) self[ordinal]);
        }

        [DebuggerStepThrough]
        public static byte? GetByteNullable(this DbDataReader self, int ordinal)
        {
            return self.IsDBNull(ordinal) ? default(byte?) : self.GetByte(ordinal);
        }
    }
}
