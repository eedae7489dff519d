/*
 * Keeps named UTC-style timestamps in the case database's [dbo].[TimeStamps] table, keyed by the
 * enum member's name. Callers set a key after changing the data it tracks and read it back to
 * compare against their own cached time. Reads use the QueryStart builder, and writes run an
 * upsert through the base class's ExecuteNonQuery.
 */
using System;
using IXVARO.Eda.Data;
using IXVARO.Eda.Models;
using Microsoft.Data.SqlClient;
using VELMELIA.GenUtils.Sql;

namespace IXVARO.Eda.Repositories
{
    public class TimeStampRepository : DataManagerBase
    {
        public TimeStampRepository(IEdaCase edaCase) : base(edaCase)
        {
        }

        /// <summary>
        /// Each member's name is stored as the key text, so renaming a member orphans its stored
        /// rows.
        /// </summary>
        public enum TimeStampKeys
        {
            HACK_Inventory_LastUpdated,
            Filters_LastModified,
            Filters_LastResolved,
            PeopleMonikers_LastUpdated,
            Custodians_LastUpdated,
            ImportSessions_LastUpdated,
            Sources_LastUpdated
        }

        public DateTime GetTimeStamp(TimeStampKeys timeStampKey)
        {
            return GetTimeStamp(timeStampKey.ToString());
        }

        /// <summary>
        /// Stamps the key with the current UTC time.
        /// </summary>
        public void SetTimeStamp(TimeStampKeys timeStampKey)
        {
            SetTimeStamp(timeStampKey.ToString(), DateTime.UtcNow);
        }

        public void SetTimeStamp(TimeStampKeys timeStampKey, DateTime timeStamp)
        {
            SetTimeStamp(timeStampKey.ToString(), timeStamp);
        }

        #region Private Members

        /// <summary>
        /// MAX returns one value even if the key has several rows, and NULL when it has none.
        /// </summary>
        private DateTime GetTimeStamp(string key)
        {
            var result =
                QueryStart.WithDatabase(EdaCase.UnderlyingDb)
                    .ReturnsScalar<DateTime?>()
                    .WithText("SELECT MAX([Value]) FROM [dbo].[TimeStamps] WHERE [key]=@key")
                    .AddStringParameter("@key", key)
                    .Execute();

            // A key that was never set reads as DateTime.MinValue, so it compares earlier than any
            // real timestamp.
            return result ?? DateTime.MinValue;
        }

        private void SetTimeStamp(string key, DateTime value)
        {
            // Upsert: updates an existing key or inserts a new one. The INSERT gives no column
            // list, so it relies on the table's columns being key then value.
            using (var command = new SqlCommand(@"
            IF EXISTS(SELECT * FROM [dbo].[TimeStamps] WHERE [Key]=@key)
                UPDATE [dbo].[TimeStamps] SET [Value]=@val WHERE [Key]=@key
            ELSE
                INSERT INTO [dbo].[TimeStamps] VALUES (@key,@val)"))
            {
                command.Parameters.AddWithValue("@key", key);
                command.Parameters.AddWithValue("@val", value);
                ExecuteNonQuery(command, -1, false);
            }
        }

        #endregion
    }
}
