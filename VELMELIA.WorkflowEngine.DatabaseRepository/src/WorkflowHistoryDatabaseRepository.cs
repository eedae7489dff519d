/*
 * Writes, reads and deletes workflow history rows in the [dbo].[WorkflowHistory] table through a
 * QueryExecutor, always with parameterized SQL. Bulk inserts build one multi-row VALUES list per
 * batch, and each batch uses its own executor and index-suffixed parameter names. Reads filter
 * either by an id list, passed as an integer list parameter, or by a LastUpdate cutoff, and both
 * map rows through ParseWorkflowHistoryData. Application versions are stored as a string built by
 * ActiveWorkflowDatabaseRepository and are split on commas again when read back.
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
    internal sealed class WorkflowHistoryDatabaseRepository : IWorkflowHistoryRepository
    {
        #region Public methods

        /// <summary>
        /// The order of these 13 columns must match the order of the placeholders in each VALUES
        /// tuple built by AddHistoryEntries; the reader looks columns up by name, so it does not
        /// depend on this order.
        /// </summary>
        const string WorkflowHistoryDataColumns = "[ID], [StartTime], [LastUpdate], [ParentWorkflowID], [WorkflowDefinitionID], [WorkflowStep], " +
                                                  "[Workspace], [Status], [Priority], [ApplicationVersions], [TaskInformation], [Name], [ApplicationVersionsDescription]";
        /// <summary>
        /// Rows per insert statement, so that the 13 parameters per row stay under the server's
        /// 2100-parameter limit.
        /// </summary>
        private const int MaxRowsPerStatement = 2100 / 13;
        	/// <summary>
        	/// Shared by every method; each call starts a new statement from it through
        	/// ReturnsNothing or ReturnsCollection.
        	/// </summary>
        	private readonly QueryExecutor Qex;

		internal WorkflowHistoryDatabaseRepository(QueryExecutor qex) => Qex = qex;

        /// <summary>
        /// Inserts in batches of MaxRowsPerStatement, which is 2100 / 13 = 161 rows or 2093
        /// parameters. For example, 400 entries give statements of 161, 161 and 78 rows. Each batch
        /// runs on its own, so earlier batches are already inserted when a later one executes.
        /// </summary>
        public void AddHistoryEntries(IEnumerable<WorkflowHistoryData> historyData)
        {
            // Returning here also keeps the final INSERT from running with an empty VALUES list.
            if (historyData.IsNullOrEmpty()) return;

            int index = 0;
            var allValues = new List<string>();
            NonQueryExecutor exec = Qex.ReturnsNothing();
            foreach (WorkflowHistoryData data in historyData)
            {
                // The size check runs before a row is added, so a flush only happens when another
                // row still follows, and the last batch after the loop always holds at least one
                // row.
                if (index == MaxRowsPerStatement)
                {
                    exec.WithText($"INSERT INTO [dbo].[WorkflowHistory] ({WorkflowHistoryDataColumns}) VALUES {string.Join("," + System.Environment.NewLine, allValues)}").Execute();
                    allValues.Clear();
                    // A fresh executor is needed because the index restarts at 0, and the new
                    // batch reuses the parameter names @id0, @id1 and so on that the previous
                    // executor already holds.
                    exec = Qex.ReturnsNothing();
                    index = 0;
                }

                string applicationVersions = ActiveWorkflowDatabaseRepository.GetApplicationVersionsDatabaseString(data.ApplicationVersions);
                // Suffixing each placeholder with the row index keeps names unique within one
                // statement, for example (@id0, @startTime0, …), (@id1, @startTime1, …).
                string values =
                    $"(@id{index}" +
                    $", @startTime{index}" +
                    $", @lastUpdate{index}" +
                    $", @parentWorkflowID{index}" +
                    $", @workflowDefinitionID{index}" +
                    $", @workflowStep{index}" +
                    $", @workspace{index}" +
                    $", @status{index}" +
                    $", @priority{index}" +
                    $", @applicationVersions{index}" +
                    $", @taskInformation{index}" +
                    $", @name{index}" +
                    $", @applicationVersionsDescription{index}" +
                    $")";
                allValues.Add(values);

                // The builder result is assigned back to exec so that the parameters belong to the
                // executor that is later given the statement text.
                exec = exec
                    .AddIntParameter($"@id{index}", (int)data.Id)
                    .AddDateTimeParameter($"@startTime{index}", data.StartTime)
                    .AddDateTimeParameter($"@lastUpdate{index}", data.LastUpdate)
                    .AddIntParameter($"@parentWorkflowID{index}", (int)data.ParentWorkflowId)
                    .AddIntParameter($"@workflowDefinitionID{index}", (int)data.WorkflowDefinitionId)
                    .AddIntParameter($"@workflowStep{index}", (int)data.WorkflowStep)
                    .AddStringParameter($"@workspace{index}", data.Workspace)
                    .AddByteParameter($"@status{index}", (byte)data.Status)
                    .AddIntParameter($"@priority{index}", data.Priority)
                    .AddStringParameter($"@applicationVersions{index}", applicationVersions)
                    .AddStringParameter($"@taskInformation{index}", data.TaskInformation)
                    .AddStringParameter($"@name{index}", data.Name)
                    .AddStringParameter($"@applicationVersionsDescription{index}", data.ApplicationVersionsDescription);

                index++;
            }

            // Joins the rows of the last, partial or full, batch that were not flushed inside the
            // loop.
            string valuesString = string.Join(","+ System.Environment.NewLine, allValues);

            string statementText = $@"
INSERT INTO [dbo].[WorkflowHistory] ({WorkflowHistoryDataColumns}) 
VALUES 
{valuesString}";

            exec.WithText(statementText).Execute();
        }

        /// <summary>
        /// Single-row form of the insert with unsuffixed parameter names; its column list is
        /// written out and has to be kept in step with WorkflowHistoryDataColumns.
        /// </summary>
        public void AddHistoryEntry(WorkflowHistoryData historyData)
        {
            string applicationVersions = ActiveWorkflowDatabaseRepository.GetApplicationVersionsDatabaseString(historyData.ApplicationVersions);
            Qex.ReturnsNothing()
                .WithText(@"
INSERT INTO [dbo].[WorkflowHistory] ([ID], [StartTime], [LastUpdate], [ParentWorkflowID], [WorkflowDefinitionID], [WorkflowStep], [Workspace], [Status], [Priority], [ApplicationVersions], [TaskInformation], [Name], [ApplicationVersionsDescription]) 
VALUES (
    @id
    , @startTime
    , @lastUpdate
    , @parentWorkflowID
    , @workflowDefinitionID
    , @workflowStep
    , @workspace
    , @status
    , @priority
    , @applicationVersions
    , @taskInformation
    , @name
    , @applicationVersionsDescription
)
")
                .AddIntParameter("@id", (int) historyData.Id)
                .AddDateTimeParameter("@startTime", historyData.StartTime)
                .AddDateTimeParameter("@lastUpdate", historyData.LastUpdate)
                .AddIntParameter("@parentWorkflowID", (int) historyData.ParentWorkflowId)
                .AddIntParameter("@workflowDefinitionID", (int) historyData.WorkflowDefinitionId)
                .AddIntParameter("@workflowStep", (int) historyData.WorkflowStep)
                .AddStringParameter("@workspace", historyData.Workspace)
                .AddByteParameter("@status", (byte) historyData.Status)
                .AddIntParameter("@priority", historyData.Priority)
                .AddStringParameter("@applicationVersions", applicationVersions)
                .AddStringParameter("@taskInformation", historyData.TaskInformation)
                .AddStringParameter("@name", historyData.Name)
                .AddStringParameter("@applicationVersionsDescription", historyData.ApplicationVersionsDescription)
                .Execute();
        }

        /// <summary>
        /// Blocks on the async overload through RunSync.
        /// </summary>
        public ICollection<WorkflowHistoryData> GetHistoryData(int daysBack) => GetHistoryDataAsync(daysBack).RunSync();

        public ICollection<WorkflowHistoryData> GetHistoryData(IEnumerable<WorkflowId> historyIds)
        {
            // An empty or null list returns an empty collection without querying the database.
            if (historyIds.IsNullOrEmpty()) return new List<WorkflowHistoryData>();

            // The inner join against the integer list parameter, matched on its [Value] column,
            // returns only ids that exist; ids that are not found simply produce no row.
            return Qex.ReturnsCollection(ParseWorkflowHistoryData)
                .WithText($@"
SELECT {WorkflowHistoryDataColumns}
FROM [dbo].[WorkflowHistory] wfh
INNER JOIN @historyIds ids ON ids.[Value] = wfh.[ID]
")
                .AddIntListParameter("@historyIds", historyIds.Select(x => (int)x))
                .Execute();
        }

        public async Task<ICollection<WorkflowHistoryData>> GetHistoryDataAsync(int daysBack)
        {
            // The cutoff is computed in UTC. With daysBack = 7, only rows whose LastUpdate is
            // strictly later than seven days before now are returned.
            var timeInPast = DateTime.UtcNow.AddDays(-daysBack);

            return await Qex.ReturnsCollection(ParseWorkflowHistoryData) .WithText($@"
SELECT {WorkflowHistoryDataColumns}
FROM [dbo].[WorkflowHistory] 
WHERE [LastUpdate] > @timeInPast
")
                .AddDateTimeParameter("@timeInPast", timeInPast)
                .ExecuteAsync().ConfigureAwait(false);
        }

        /// <summary>
        /// Does nothing for an empty or null list; ids that have no row are ignored by the IN
        /// filter.
        /// </summary>
        public void RemoveHistoryEntries(IEnumerable<WorkflowId> historyIds)
        {
            if (historyIds.IsNullOrEmpty()) return;


            Qex.ReturnsNothing()
                .WithText("DELETE FROM [dbo].[WorkflowHistory] WHERE [ID] IN (SELECT [Value] FROM @historyIds)")
                .AddIntListParameter("@historyIds", historyIds.Select(x => (int)x))
                .Execute();
        }

        #endregion

        #region Private methods

        /// <summary>
        /// Reads each column by name, so the column order in the SELECT list does not matter here.
        /// </summary>
        private static WorkflowHistoryData ParseWorkflowHistoryData(DbDataReader r)
        {
            var id = new WorkflowId(r.GetInt32("ID"));
            var startTime = r.GetDateTime("StartTime");
            var lastUpdate = r.GetDateTime("LastUpdate");
            var parentWorkflowId = new WorkflowId(r.GetInt32("ParentWorkflowID"));
            var workflowDefinitionId = new WorkflowDefinitionId(r.GetInt32("WorkflowDefinitionID"));
            var workflowStep = new StepSequence(r.GetInt32("WorkflowStep"));
            string workspace = r.GetString("Workspace");
            // The stored byte is cast straight to WorkflowStatus, which mirrors the (byte) cast
            // used when writing.
            var status = (WorkflowStatus) r.GetByte("Status");
            int priority = r.GetInt32("Priority");
            string applicationVersionsString = r.GetString("ApplicationVersions");
            string taskInformation = r.GetString("TaskInformation");
            string name = r.GetString("Name");
            string applicationVersionsDescription = r.GetString("ApplicationVersionsDescription");

            // A null or whitespace string gives an empty list, and "3,7" gives the version ids 3
            // and 7. Any empty or non-numeric part, such as one left by a trailing comma, makes
            // int.Parse throw a FormatException.
            var applicationVersions = string.IsNullOrWhiteSpace(applicationVersionsString) ? new List<AgentApplicationVersionId>() : applicationVersionsString.Split(',').Select(x => new AgentApplicationVersionId(int.Parse(x))).ToList();

            // The constructor takes its arguments in a different order from the columns: the
            // definition id comes before the parent id, and the status comes before both times.
            var historyData = new WorkflowHistoryData(id, workflowDefinitionId, parentWorkflowId, workflowStep, workspace, status, startTime, lastUpdate, priority, applicationVersions, taskInformation, name, applicationVersionsDescription);

            return historyData;
        }

        #endregion
    }
}
