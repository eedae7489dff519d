/*
 * Stores and reads task instance history rows in the TaskInstanceHistory SQL table through the
 * QueryExecutor given to the constructor. Writes insert either one row or a multi-row INSERT whose
 * VALUES list is built from index-numbered parameters, and large inputs are split into batches by
 * recursion. Reads filter either by the age of LastUpdate or by a list of ids sent as an integer
 * list parameter, and each returned row is mapped by ParseTaskInstanceHistoryData. The synchronous
 * days-back read delegates to the async one, and deletion uses the same id-list parameter form as
 * the id read.
 */
using VELMELIA.GenUtils.Extensions;
using VELMELIA.GenUtils.Sql;
using VELMELIA.WorkflowEngine.Common;
using VELMELIA.WorkflowEngine.Repository;
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using System.Threading.Tasks;

namespace VELMELIA.WorkflowEngine.DatabaseRepository
{
    internal sealed class TaskInstanceHistoryDatabaseRepository : ITaskInstanceHistoryRepository
    {
        private const string TaskInstanceHistoryDataColumns = @"[ID], [ParentTaskID], [StartTime], [LastUpdate], [Status], [StatusComment], [TaskWorkComplete], [ServerName], [ProcessID], [Activity]";
        /// <summary>
        /// Each row binds ten parameters and a command allows at most 2100, so rows are inserted in batches of this size.
        /// </summary>
        private const int MaxRowsPerInsert = 200;
        /// <summary>
        /// Shared by every method, each of which starts a fresh query builder from it.
        /// </summary>
        private readonly QueryExecutor Qex;
        internal TaskInstanceHistoryDatabaseRepository(QueryExecutor qex)
        {
            Qex = qex;
        }

        #region ITaskInstanceHistoryRepository

        /// <inheritdoc />
        public void AddHistoryEntries(IEnumerable<TaskInstanceHistoryData> historyData)
        {
            // A null or empty input returns without running any command.
            if (historyData.IsNullOrEmpty())
                return;

            // Materialised once so that the count check, the batch ranges and the loop below all
            // see the same rows without enumerating the source again.
            var rows = historyData.ToList();
            if (rows.Count > MaxRowsPerInsert)
            {
                // For 450 rows this calls itself with ranges (0, 200), (200, 200) and (400, 50);
                // every recursive call has at most 200 rows, so it skips this branch and runs its
                // own INSERT.
                for (int start = 0; start < rows.Count; start += MaxRowsPerInsert)
                    AddHistoryEntries(rows.GetRange(start, Math.Min(MaxRowsPerInsert, rows.Count - start)));
                return;
            }

            // The index suffix keeps parameter names unique within the one command, so row 0 binds
            // @id0 and row 1 binds @id1.
            int i = 0;
            List<string> valuesToInsert = new List<string>();

            var Q = Qex.ReturnsNothing();

            foreach (var hd in rows)
            {
                Q.AddIntParameter($"@id{i}", hd.Id)
                .AddIntParameter($"@parentTaskID{i}", hd.ParentTaskId)
                .AddDateTimeParameter($"@startTime{i}", hd.StartTime)
                .AddDateTimeParameter($"@lastUpdate{i}", hd.LastUpdate)
                .AddByteParameter($"@status{i}", (Byte)hd.Status)
                .AddStringParameter($"@statusComment{i}", hd.StatusComment)
                .AddBoolParameter($"@taskWorkComplete{i}", hd.TaskWorkComplete)
                .AddStringParameter($"@serverName{i}", hd.Servername)
                .AddIntParameter($"@processID{i}", hd.ProcessId)
                .AddStringParameter($"@activity{i}", hd.Activity);
                   
                // This tuple names exactly the ten parameters just added with the same index, in
                // the column order of the INSERT below.
                valuesToInsert.Add($"(@id{i}, @parentTaskID{i}, @startTime{i}, @lastUpdate{i}, @status{i}, @statusComment{i}, @taskWorkComplete{i}, @serverName{i}, @processID{i}, @activity{i})");

                i ++;
            }

            // Two rows give "(@id0, ...)," then a newline and "(@id1, ...)", which forms a single
            // VALUES list.
            string allValues = string.Join("," + Environment.NewLine, valuesToInsert);

            string cmdText = @"
INSERT INTO [dbo].[TaskInstanceHistory] ([ID], [ParentTaskID], [StartTime], [LastUpdate], [Status], [StatusComment], [TaskWorkComplete], [ServerName], [ProcessID], [Activity]) 
VALUES 
" + allValues;

        // The text is set after the parameters here, while AddHistoryEntry sets it first, so the
        // builder accepts either order.
        Q.WithText(cmdText)
            .Execute();            
        }

        /// <inheritdoc />
        public void AddHistoryEntry(TaskInstanceHistoryData historyData)
        {
            // Single-row form of the batch insert: the same columns and the same parameter names,
            // but without an index suffix.
            Qex.ReturnsNothing()
                .WithText(@"
INSERT INTO [dbo].[TaskInstanceHistory] 
(
  [ID], [ParentTaskID], [StartTime], [LastUpdate], [Status], [StatusComment], [TaskWorkComplete], [ServerName], [ProcessID], [Activity]
) 
VALUES (
  @id, @parentTaskID, @startTime, @lastUpdate, @status, @statusComment, @taskWorkComplete, @serverName, @processID, @activity
)
")
                .AddIntParameter($"@id", historyData.Id)
                .AddIntParameter($"@parentTaskID", historyData.ParentTaskId)
                .AddDateTimeParameter($"@startTime", historyData.StartTime)
                .AddDateTimeParameter($"@lastUpdate", historyData.LastUpdate)
                .AddByteParameter($"@status", (Byte)historyData.Status)
                .AddStringParameter($"@statusComment", historyData.StatusComment)
                .AddBoolParameter($"@taskWorkComplete", historyData.TaskWorkComplete)
                .AddStringParameter($"@serverName", historyData.Servername)
                .AddIntParameter($"@processID", historyData.ProcessId)
                .AddStringParameter($"@activity", historyData.Activity)
            .Execute();
        }

        /// <inheritdoc />
        public ICollection<TaskInstanceHistoryData> GetHistoryData(int daysBack)
        {
            // Uses the same cut-off and row mapping as GetHistoryDataAsync, and RunSync waits on
            // that task to return its collection.
            return GetHistoryDataAsync(daysBack).RunSync();
        }

        /// <inheritdoc />
        public ICollection<TaskInstanceHistoryData> GetHistoryData(IEnumerable<TaskInstanceId> historyIds)
        {
            // Returns an empty list instead of querying with an empty id list.
            if (historyIds.IsNullOrEmpty())
                return new List<TaskInstanceHistoryData>();            

            // The join keeps only rows whose ID appears in the @historyIds list; ids with no
            // matching row add nothing to the result.
            return Qex.ReturnsCollection(ParseTaskInstanceHistoryData)
                .WithText(@"
SELECT [ID], [ParentTaskID], [StartTime], [LastUpdate], [Status], [StatusComment], [TaskWorkComplete], [ServerName], [ProcessID], [Activity]
FROM [dbo].[TaskInstanceHistory] tih
INNER JOIN @historyIds ids ON ids.[Value] = tih.[ID]
")
                .AddIntListParameter("@historyIds", historyIds.Select(x => (int)x))
                .Execute();
        }

        /// <inheritdoc />
        public async Task<ICollection<TaskInstanceHistoryData>> GetHistoryDataAsync(int daysBack)
        {
            // The cut-off is taken in UTC. With daysBack = 7 only rows updated strictly later than
            // seven days before now are returned, and a negative value moves the cut-off into the
            // future.
            var pastTime = DateTime.UtcNow.AddDays(-daysBack);

            return await Qex.ReturnsCollection(ParseTaskInstanceHistoryData)
                .WithText(@"
SELECT [ID], [ParentTaskID], [StartTime], [LastUpdate], [Status], [StatusComment], [TaskWorkComplete], [ServerName], [ProcessID], [Activity]
FROM [dbo].[TaskInstanceHistory] 
WHERE [LastUpdate] > @timeInPast
")
                .AddDateTimeParameter("@timeInPast", pastTime)
                .ExecuteAsync()
                .ConfigureAwait(false);
        }

        /// <inheritdoc />
        public void RemoveHistoryEntries(IEnumerable<TaskInstanceId> historyIds)
        {
            // A null or empty id list returns without running a DELETE.
            if (historyIds.IsNullOrEmpty())
                return;

            // Ids that have no row are simply not matched, so the delete does not fail on them.
            Qex.ReturnsNothing()
                .WithText("DELETE FROM [dbo].[TaskInstanceHistory] WHERE [ID] IN (SELECT [Value] FROM @historyIds)")
                .AddIntListParameter("@historyIds", historyIds.Select(x => (int)x))
                .Execute();
        }
        #endregion

        /// <summary>
        /// Columns are read by name, so the order of the SELECT list does not matter; Status comes
        /// back as a byte and is cast to TaskWorkStatus, which mirrors the byte cast applied when
        /// writing.
        /// </summary>
        private static TaskInstanceHistoryData ParseTaskInstanceHistoryData(DbDataReader r)
        {
            var id = new TaskInstanceId(r.GetInt32("ID"));
            var parentTaskId = new TaskId(r.GetInt32("ParentTaskID"));
            var startTime = r.GetDateTime("StartTime");
            var lastUpdate = r.GetDateTime("LastUpdate");
            var status = (TaskWorkStatus)r.GetByte("Status");
            var statusComment = r.GetString("StatusComment");
            var taskWorkComplete = r.GetBoolean("TaskWorkComplete");
            var servername = r.GetString("ServerName");
            var processId = r.GetInt32("ProcessID");
            var activity = r.GetString("Activity");

            var historyData = new TaskInstanceHistoryData(id, parentTaskId, startTime, lastUpdate, status, statusComment, taskWorkComplete, servername, processId, activity);

            return historyData;
        }
    }
}
