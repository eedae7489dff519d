using System;
using Microsoft.Data.SqlClient;

namespace IXVARO.Eda
{
    /// <summary>
    /// Small helpers for values coming back from the case database.
    /// </summary>
    public static class EdaDbUtil
    {
        /// <summary>
        /// A scalar result as an int; null and DBNull give 0.
        /// </summary>
        public static int ScalarToInt(object value)
            => value == null || value == DBNull.Value ? 0 : Convert.ToInt32(value);

        /// <summary>
        /// A scalar result as text; null and DBNull give null.
        /// </summary>
        public static string ScalarToString(object value)
            => value == null || value == DBNull.Value ? null : Convert.ToString(value);

        /// <summary>
        /// Refreshes the query optimizer statistics of the database the connection string names
        /// (after large inserts or deletes).
        /// </summary>
        public static void UpdateDbStats(string connectionString, int commandTimeout)
        {
            using (var connection = new SqlConnection(connectionString))
            using (var command = new SqlCommand("EXEC sp_updatestats", connection) { CommandTimeout = commandTimeout })
            {
                connection.Open();
                command.ExecuteNonQuery();
            }
        }
    }
}
