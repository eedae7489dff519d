/*
 * Writes audit entries to the AuditLog table, each stamped with the current UTC time, and reads
 * them back for a time window. Both write methods catch and discard every exception, so a failed
 * log insert never reaches the caller. Reads come in day-count and explicit-range forms. The
 * day-count and synchronous forms all end in the async range query, which turns rows into
 * AuditLogEntry objects through ParseAuditLogData.
 */
using VELMELIA.GenUtils.Extensions;
using VELMELIA.GenUtils.Sql;
using VELMELIA.WorkflowEngine.Common;
using VELMELIA.WorkflowEngine.Repository;
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Threading.Tasks;

namespace VELMELIA.WorkflowEngine.DatabaseRepository
{
    internal sealed class AuditLogDatabaseRepository : IAuditLogRepository
    {
        private const string AddLogEntryQueryText = @"
INSERT INTO [dbo].[AuditLog] ([EntryTime], [EventDescription]) 
VALUES (@entryTime, @eventDescription)
";

        private const string AuditLogColumns = "[EntryTime], [EventDescription]";

        private readonly QueryExecutor Qex;

        internal AuditLogDatabaseRepository(QueryExecutor qex)
        {
            Qex = qex;
        }

        public void AddLogEntry(string eventDescription)
        {
            // Any exception from the insert is caught and discarded. Callers such as the version
            // repository can therefore log after a change without a logging failure being thrown
            // out of their own operation.
            try
            {
                Qex
                    .ReturnsNothing()
                    .WithText(AddLogEntryQueryText)
                    .AddDateTimeParameter("@entryTime", DateTime.UtcNow)
                    .AddStringParameter("@eventDescription", eventDescription)
                    .Execute();
            }
            catch
            {
            }
        }
        
        public async Task AddLogEntryAsync(string eventDescription)
        {
            try
            {
                await Qex
                    .ReturnsNothing()
                    .WithText(AddLogEntryQueryText)
                    .AddDateTimeParameter("@entryTime", DateTime.UtcNow)
                    .AddStringParameter("@eventDescription", eventDescription)
                    .ExecuteAsync()
                    .ConfigureAwait(false);
            }
            catch 
            { 
            }
        }
        
        public ICollection<AuditLogEntry> GetLogEntries(int numberOfDaysBack)
        {
            // The current time is read once so both bounds share the same instant. For example, 7
            // at noon gives a start of noon seven days earlier and an end of this noon. A negative
            // count puts the start after the end, so no rows match.
            var now = DateTime.UtcNow;
            return Task.Run(
                async () => await GetLogEntriesAsync(now.AddDays(-numberOfDaysBack), now))
                .RunSync();
        }
        
        public ICollection<AuditLogEntry> GetLogEntries(DateTime startDate, DateTime endDate)
            => Task.Run(() => GetLogEntriesAsync(startDate, endDate))
                .RunSync();

        public async Task<ICollection<AuditLogEntry>> GetLogEntriesAsync(
            int numberOfDaysBack)
        {
            // Same window calculation as the synchronous day-count form, awaited directly rather
            // than through RunSync.
            var now = DateTime.UtcNow;
            return await GetLogEntriesAsync(now.AddDays(-numberOfDaysBack), now);
        }

        public async Task<ICollection<AuditLogEntry>> GetLogEntriesAsync(
            DateTime startDate, 
            DateTime endDate)
        {
            // Both bounds are inclusive. Entries are stamped with DateTime.UtcNow, so explicit
            // bounds must be UTC values for the window to line up with stored times.
            return await Qex
                .ReturnsCollection(new ResultParser<AuditLogEntry>(ParseAuditLogData))
                .WithText("SELECT [ID], [EntryTime], [EventDescription] FROM [dbo].[AuditLog] " +
                    "WHERE [EntryTime] >= @startDate AND [EntryTime] <= @endDate")
                .AddDateTimeParameter("@startDate", startDate)
                .AddDateTimeParameter("@endDate", endDate)
                .ExecuteAsync()
                .ConfigureAwait(false);
        }

        /// <summary>
        /// Reads by column name, so the SELECT must include ID, EntryTime and EventDescription.
        /// </summary>
        private AuditLogEntry ParseAuditLogData(DbDataReader reader)
        {
            var id = reader.GetInt32("ID");
            var eventTime = reader.GetDateTime("EntryTime");
            var eventDesc = reader.GetString("EventDescription");
            return new AuditLogEntry(id, eventTime, eventDesc);
        }
    }
}
