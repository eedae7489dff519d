using System;
using System.Data.SqlTypes;

namespace VELMELIA.GenUtils.Sql
{
    public static class DbConstants
    {
        /// <summary>
        /// -1 indicates to use the ADO.NET default, this is the approach that this code base is currently using for almost all database operations.
        /// </summary>
        public const int DefaultDbTimeout = -1;

        /// <summary>
        /// Earliest value SQL datetime accepts; earlier DateTime values fail with
        /// SqlDbType.DateTime.
        /// </summary>
        public static readonly DateTime SqlMinDate = SqlDateTime.MinValue.Value;
        /// <summary>
        /// smalldatetime holds minute precision, so this is the largest DateTime that still falls
        /// within its range.
        /// </summary>
        public static readonly DateTime SqlSmallDateTimeMax = new DateTime(2079, 6, 6, 23, 59, 29, 998);
        public static readonly DateTime SqlSmallDateTimeMin = new DateTime(1900, 1, 1);
    }
}
