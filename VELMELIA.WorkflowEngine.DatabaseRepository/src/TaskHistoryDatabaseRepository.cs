/*
 * Stores, reads and deletes task history rows in the [dbo].[TaskHistory] table through an injected
 * QueryExecutor, which builds each command from fluent parameter calls. Inserts go either one row
 * per command or as a batched multi-row INSERT that is split into chunks small enough for the
 * parameter limit. Reads fetch rows either by a time window or by a list of IDs, and both map each
 * row through ParseTaskHistoryData. The insert parameters and the parse step must keep the same
 * sixteen columns in step with TaskHistoryDataColumns.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using System.Threading.Tasks;

using VELMELIA.GenUtils.Extensions;
using VELMELIA.GenUtils.Sql;
using VELMELIA.WorkflowEngine.Common;
using VELMELIA.WorkflowEngine.Repository;

namespace VELMELIA.WorkflowEngine.DatabaseRepository
{
	internal sealed class TaskHistoryDatabaseRepository : ITaskHistoryRepository
	{
		/// <summary>
		/// Column list shared by the batched INSERT and both SELECT queries, so its order must
		/// match the order of the value tuples built in AddHistoryEntries.
		/// </summary>
		private const string TaskHistoryDataColumns = @"[ID]
, [ParentWorkflowID]
, [TaskDefinitionID]
, [WorkflowStep]
, [Workspace]
, [ApplicationVersion]
, [ForcedAssignToServerName]
, [StartTime]
, [LastUpdate]
, [Status] 
, [StatusComment]
, [NumberRetries]
, [Priority]
, [TaskInformation]
, [Activity]
, [WorkflowName]
";

		private readonly QueryExecutor Qex;

		// Rows per INSERT so that sixteen parameters per row stay within 2100 parameters per command.
		private const int MaxRowsPerInsert = 2100 / 16;

		internal TaskHistoryDatabaseRepository(QueryExecutor qex)
		{
			Qex = qex;
		}

		/// <summary>
		/// Null or empty input returns without touching the database.
		/// </summary>
		public void AddHistoryEntries(IEnumerable<TaskHistoryData> historyData)
		{
			if (historyData.IsNullOrEmpty())
				return;

			var rows = historyData.ToList();
			// Larger inputs are split and each chunk is passed back to this method; every chunk
			// has at most MaxRowsPerInsert (131) rows, so the recursion goes only one level deep.
			// For example, 300 rows become chunks starting at 0, 131 and 262, holding 131, 131 and
			// 38 rows.
			if (rows.Count > MaxRowsPerInsert)
			{
				for (int start = 0; start < rows.Count; start += MaxRowsPerInsert)
					AddHistoryEntries(rows.Skip(start).Take(MaxRowsPerInsert).ToList());
				return;
			}

			// The row index is appended to every parameter name, so row 0 uses @id0 and row 1 uses
			// @id1, and the names stay unique within the single command.
			int i = 0;
			var paramList = new List<String>();

			// One executor collects the parameters for every row, and its text is set only after
			// the loop, once all value tuples are known.
			var executor = Qex.ReturnsNothing();

			foreach (var item in rows)
			{
				string paramText = $@"(
@id{i}, @parentWorkflowID{i}, @taskDefinitionID{i}, @workflowStep{i}, @workspace{i}, @applicationVersion{i}, @forcedAssignToServerName{i}, @startTime{i}, @lastUpdate{i}, @status{i}, @statusComment{i},
@numberRetries{i}, @priority{i}, @taskInformation{i}, @activity{i}, @workflowName{i}
)
";
				// The strongly typed IDs and the step are cast to int, and Status is cast to byte
				// to match the column type that ParseTaskHistoryData reads back.
				executor.AddIntParameter($"@id{i}", (int)item.Id)
					.AddIntParameter($"@parentWorkflowID{i}", (int)item.ParentWorkflowId)
					.AddIntParameter($"@taskDefinitionID{i}", (int)item.TaskDefinitionId)
					.AddIntParameter($"@workflowStep{i}", (int)item.WorkflowStep)
					.AddStringParameter($"@workspace{i}", item.Workspace)
					.AddStringParameter($"@applicationVersion{i}", item.ApplicationVersion)
					.AddStringParameter($"@forcedAssignToServerName{i}", item.ForcedAssignToServerName)
					.AddDateTimeParameter($"@startTime{i}", item.StartTime)
					.AddDateTimeParameter($"@lastUpdate{i}", item.LastUpdate)
					.AddByteParameter($"@status{i}", (byte)item.Status)
					.AddStringParameter($"@statusComment{i}", item.StatusComment)
					.AddIntParameter($"@numberRetries{i}", item.NumberRetryAttempts)
					.AddIntParameter($"@priority{i}", item.Priority)
					.AddStringParameter($"@taskInformation{i}", item.TaskInformation)
					.AddStringParameter($"@activity{i}", item.Activity)
					.AddStringParameter($"@workflowName{i}", item.WorkflowName)
					;

				paramList.Add(paramText);

				i++;
			}

			// The tuples are joined with commas, which produces the VALUES list of one multi-row
			// INSERT.
			var valueRows = string.Join(",", paramList);

			var sql = $@"
INSERT INTO [dbo].[TaskHistory] ({TaskHistoryDataColumns}) 
VALUES 
{valueRows}";

			executor.WithText(sql)
				.Execute();
		}

		/// <summary>
		/// Single-row insert with fixed parameter names, which needs no batching.
		/// </summary>
		public void AddHistoryEntry(TaskHistoryData historyData)
		{
			Qex.ReturnsNothing().WithText(@"
INSERT INTO [dbo].[TaskHistory] 
( 
  [ID], [ParentWorkflowID], [TaskDefinitionID], [WorkflowStep], [Workspace], [ApplicationVersion], [ForcedAssignToServerName], [StartTime], [LastUpdate], [Status], [StatusComment], 
  [NumberRetries], [Priority], [TaskInformation], [Activity], [WorkflowName]
)
VALUES (
  @id, @parentWorkflowID, @taskDefinitionID, @workflowStep, @workspace, @applicationVersion, @forcedAssignToServerName, @startTime, @lastUpdate, @status, @statusComment,
  @numberRetries, @priority, @taskInformation, @activity, @workflowName
)
")
			.AddIntParameter("@id", (int)historyData.Id)
			.AddIntParameter("@parentWorkflowID", (int)historyData.ParentWorkflowId)
			.AddIntParameter("@taskDefinitionID", (int)historyData.TaskDefinitionId)
			.AddIntParameter("@workflowStep", (int)historyData.WorkflowStep)
			.AddStringParameter("@workspace", historyData.Workspace)
			.AddStringParameter("@applicationVersion", historyData.ApplicationVersion)
			.AddStringParameter("@forcedAssignToServerName", historyData.ForcedAssignToServerName)
			.AddDateTimeParameter("@startTime", historyData.StartTime)
			.AddDateTimeParameter("@lastUpdate", historyData.LastUpdate)
			.AddByteParameter("@status", (byte)historyData.Status)
			.AddStringParameter("@statusComment", historyData.StatusComment)
			.AddIntParameter("@numberRetries", historyData.NumberRetryAttempts)
			.AddIntParameter("@priority", historyData.Priority)
			.AddStringParameter("@taskInformation", historyData.TaskInformation)
			.AddStringParameter("@activity", historyData.Activity)
			.AddStringParameter("@workflowName", historyData.WorkflowName)
			.Execute();
		}

		/// <summary>
		/// Synchronous wrapper that blocks on the async query.
		/// </summary>
		public ICollection<TaskHistoryData> GetHistoryData(int daysBack) => GetHistoryDataAsync(daysBack).RunSync();

		/// <summary>
		/// Null or empty ID lists return an empty list without running a query.
		/// </summary>
		public ICollection<TaskHistoryData> GetHistoryData(IEnumerable<TaskId> historyIds)
		{
			if (historyIds.IsNullOrEmpty())
				return new List<TaskHistoryData>();

			// The IDs are passed as one list parameter, and the INNER JOIN keeps only the history
			// rows whose ID appears in it.
			return Qex.ReturnsCollection<TaskHistoryData>(ParseTaskHistoryData)
		.WithText(@"
SELECT " + TaskHistoryDataColumns + @", [Activity], [WorkflowName]
FROM [dbo].[TaskHistory] th
INNER JOIN @historyIds ids ON ids.[Value] = th.[ID]
")
		.AddIntListParameter("@historyIds", historyIds.Select(x => (int)x))
		.Execute();
		}

		/// <summary>
		/// The cutoff is UTC now minus daysBack days, and the comparison is strict: with daysBack
		/// 7, only rows whose LastUpdate is later than exactly seven days ago are returned. A
		/// daysBack of zero or less puts the cutoff at now or later.
		/// </summary>
		public async Task<ICollection<TaskHistoryData>> GetHistoryDataAsync(int daysBack)
		{
			DateTime timeInPast = DateTime.UtcNow.AddDays(-daysBack);

			return await Qex.ReturnsCollection<TaskHistoryData>(ParseTaskHistoryData)
			.WithText(@"
SELECT " + TaskHistoryDataColumns + @", [Activity], [WorkflowName]
FROM [dbo].[TaskHistory]
WHERE [LastUpdate] > @timeInPast
")
			.AddDateTimeParameter("@timeInPast", timeInPast)
			.ExecuteAsync().ConfigureAwait(false);
		}

		/// <summary>
		/// Null or empty ID lists skip the DELETE entirely. Because of the IN subquery, an ID that
		/// is repeated in the list still deletes its row only once.
		/// </summary>
		public void RemoveHistoryEntries(IEnumerable<TaskId> historyIds)
		{
			if (historyIds.IsNullOrEmpty())
				return;

			Qex.ReturnsNothing()
			.WithText($@"DELETE FROM [dbo].[TaskHistory] WHERE [ID] IN (SELECT [Value] FROM @historyIds)")
			.AddIntListParameter("@historyIds", historyIds.Select(x => (int)x))
			.Execute();
		}

		/// <summary>
		/// Reads each column by name, so the column order in the SELECT does not matter. The
		/// integers are wrapped back into their ID types and the stored byte is cast to
		/// TaskWorkStatus. The constructor arguments must follow the order that TaskHistoryData
		/// expects.
		/// </summary>
		private static TaskHistoryData ParseTaskHistoryData(DbDataReader r)
		{
			var id = new TaskId(r.GetInt32("ID"));
			var parentWorkflowId = new WorkflowId(r.GetInt32("ParentWorkflowID"));
			var taskDefinitionId = new TaskDefinitionId(r.GetInt32("TaskDefinitionID"));
			var workflowStep = new StepSequence(r.GetInt32("WorkflowStep"));
			var workspace = r.GetString("Workspace");
			var applicationVersion = r.GetString("ApplicationVersion");
			var forcedAssignToServerName = r.GetString("ForcedAssignToServerName");
			var startTime = r.GetDateTime("StartTime");
			var lastUpdate = r.GetDateTime("LastUpdate");
			var status = (TaskWorkStatus)r.GetByte("Status");
			var statusComment = r.GetString("StatusComment");
			var numberRetries = r.GetInt32("NumberRetries");
			var priority = r.GetInt32("Priority");
			var taskInformation = r.GetString("TaskInformation");
			var activity = r.GetString("Activity");
			var workflowName = r.GetString("WorkflowName");

			return new TaskHistoryData(id, parentWorkflowId, taskDefinitionId, workflowStep,
				workspace, applicationVersion, forcedAssignToServerName, startTime,
				lastUpdate, status, statusComment, numberRetries, priority, taskInformation,
				activity, workflowName);
		}
	}
}
