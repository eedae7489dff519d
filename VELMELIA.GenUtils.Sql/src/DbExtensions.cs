/*
 * Helpers for building SQL text and classifying database exceptions. Two escape routines prepare
 * strings for inlining into SQL, and DateTime converters limit dates to SQL Server's ranges.
 * ToSqlDateSqlString uses ToSqlDateTime and EscapeSqlString.
 */
using System;
using System.Data.SqlTypes;
using System.Data.Common;
using System.Globalization;
using Microsoft.Data.SqlClient;

namespace VELMELIA.GenUtils.Sql
{
    public static class DbExtensions
    {
        /// <summary>
        /// A SqlException with this Number counts as a deadlock.
        /// </summary>
        const int SqlDeadlockExceptionCode = 1205;

        /// <summary>
        /// Null, empty or whitespace input is returned unchanged. Backslashes are doubled first, so
        /// the backslashes added later for ', %, [, ] and _ are not doubled again.
        /// </summary>
        public static string EscapeSqlLikeString(this string s)
        {
            return !string.IsNullOrWhiteSpace(s) ? s.Replace("\\", "\\\\").Replace("'", "\\'")
                .Replace("%", "\\%").Replace("[", "\\[").Replace("]", "\\]").Replace("_", "\\_") : s;
        }
        public static string EscapeSqlString(this string s)
        {
            if (s == null) return s;

            // Doubles each apostrophe, so O'Brien becomes O''Brien. Null is returned as null.
            return s.Replace("'", "''");
        }
        
        public static bool IsSqlCancellationException(this DbException ex)
        {
            // A case-insensitive substring test on the message text.
            return ex.Message.ToUpper().Contains("Operation cancelled by user".ToUpper());
        }
        
        public static bool IsSqlDeadLockException(this Exception ex)
        {
            // SqlException is tested first. Since it is also a DbException, it never reaches
            // SqlExceptionHelper.
            if (ex is SqlException sqlEx)
            {
                return (sqlEx.Number == SqlDeadlockExceptionCode);
            }
            else if (ex is DbException dbEx)
            {
                return SqlExceptionHelper.Interpret(dbEx) == SqlErrorCode.TransactionDeadlocked;
            }
            else
            {
                return false;
            }
        }

        public static bool IsSqlException(this Exception ex)
        {
            return ex is SqlException;
        }

        public static string ToSqlDateSqlString(this DateTime d)
        {
            // An out-of-range date yields the unquoted literal NULL. Otherwise it yields a quoted
            // invariant-culture value to whole seconds, with fractional seconds dropped.
            return d.ToSqlDateTime().IsNull ? "NULL" :
                $"'{d.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture).EscapeSqlString()}'";
        }

        public static SqlDateTime ToSqlDateTime(this DateTime d)
        {
            // Bounds are inclusive. Outside them the result is SqlDateTime.Null, so
            // default(DateTime) maps to Null rather than throwing.
            return (d >= SqlDateTime.MinValue.Value && d <= SqlDateTime.MaxValue.Value) ?
                new SqlDateTime(d) : SqlDateTime.Null;
        }

        public static SqlDateTime ToSqlSmallDate(this DateTime d)
        {
            // Uses the smalldatetime bounds from DbConstants, but returns an ordinary SqlDateTime.
            return (d >= DbConstants.SqlSmallDateTimeMin && d <= DbConstants.SqlSmallDateTimeMax) ?
                new SqlDateTime(d) : SqlDateTime.Null;
        }
    }
}
