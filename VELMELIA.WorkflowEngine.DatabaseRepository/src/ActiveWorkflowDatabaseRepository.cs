/*
 * Stores and reads workflow rows in the [dbo].[ActiveWorkflows] table through one shared
 * QueryExecutor. Each method builds a parameterised command and runs it once. Every query that
 * maps rows through ParseActiveWorkflowData selects ID plus the same twelve data columns; the
 * display query also adds the definition Name. Many operations have an async form plus a
 * synchronous wrapper that runs it through Task.Run and RunSync, while the others are synchronous
 * only. Creating a root workflow and setting a workflow to Cancel also write entries to the audit
 * log repository.
 */
namespace VELMELIA.WorkflowEngine.DatabaseRepository
{
    using VELMELIA.GenUtils.Extensions;
    using VELMELIA.GenUtils.Sql;
    using VELMELIA.WorkflowEngine.Common;
    using VELMELIA.WorkflowEngine.Repository;
    using System;
    using System.Collections.Generic;
    using System.Data.Common;
    using System.Linq;
    using System.Threading.Tasks;

    internal sealed class ActiveWorkflowDatabaseRepository : IActiveWorkflowRepository
    {
        /// <summary>
        /// Builds and runs every SQL command in this class; no connection or transaction is held
        /// here between calls.
        /// </summary>
        private readonly QueryExecutor Qex;
        /// <summary>
        /// Receives only two kinds of entry: root workflow creation in AddWorkflowAsync and status
        /// changes to Cancel in UpdateWorkflowStatusAsync.
        /// </summary>
        private readonly IAuditLogRepository AuditLog;

        /// <summary>
        /// Shared select list for the queries that reuse it. ParseActiveWorkflowData reads columns
        /// by name, so any query using this list must also select [ID] ahead of it.
        /// </summary>
        private const string ActiveWorkflowDataColumns = "[StartTime], [LastUpdate], [ParentWorkflowID], [WorkflowDefinitionID], [WorkflowStep], [Workspace], [Status], " +
            "[CurrentExecutingStep], [ProgressInfo], [Priority], [ApplicationVersions], [TaskInformation]";

        /// <summary>
        /// Renders the three statuses as their integer values joined by commas, for example
        /// "a,b,c", so they can be inlined into SQL IN clauses. It is built only from enum
        /// constants, not from caller input. Changing which statuses count as active changes every
        /// query that uses it.
        /// </summary>
        private static readonly string ActiveWorkflowStatusesString = $"{(int)WorkflowStatus.Queued},{(int)WorkflowStatus.InProgress},{(int)WorkflowStatus.Cancel}";

        /// <summary>
        /// Built once in the constructor because it depends only on constants and needs no
        /// parameters.
        /// </summary>
        private readonly string GetInProgressWorkflowsQueryText;
        private readonly string GetActiveAndChildWorkflowSql;

        private const string AuditLogPrefix = "[WorkflowJob] ";

        /// <summary>
        /// Only stores its dependencies and prepares the two fixed query strings; it runs no
        /// database work.
        /// </summary>
        internal ActiveWorkflowDatabaseRepository(
            QueryExecutor qex,
            IAuditLogRepository auditLogRepository)
        {
            this.Qex = qex;
            this.AuditLog = auditLogRepository;

            // Recursive CTE seeded from top-level workflows (ParentWorkflowID 0) whose status is
            // Queued, InProgress or Cancel. It then pulls in all of their descendants
            // whatever the descendants' own status is, so finished children of an active root are
            // still returned.
            this.GetActiveAndChildWorkflowSql = $@"
;WITH WfHier AS
(
    SELECT AWF.[Id]
    FROM [dbo].[ActiveWorkflows] AWF
    WHERE AWF.[Status] IN ({ActiveWorkflowStatusesString}) AND AWF.[ParentWorkflowID] = 0
    UNION ALL
    SELECT AWF.[Id]
    FROM [dbo].[ActiveWorkflows] AWF
    JOIN WfHier WFH ON AWF.[ParentWorkflowID] = WFH.[Id]
)
SELECT AWFF.[Id], AWFF.[StartTime], AWFF.[LastUpdate], AWFF.[ParentWorkflowID], AWFF.[WorkflowDefinitionID], AWFF.[WorkflowStep], AWFF.[Workspace], AWFF.[Status], AWFF.[CurrentExecutingStep], AWFF.[ProgressInfo], AWFF.[Priority], AWFF.[ApplicationVersions], AWFF.[TaskInformation]
FROM WfHier WFH
    JOIN [dbo].[ActiveWorkflows] AWFF ON WFH.[Id] = AWFF.[Id]
";
            // Selects InProgress rows at any depth in the hierarchy, not just roots. Queued and
            // Cancel rows are left out.
            this.GetInProgressWorkflowsQueryText = $"SELECT [ID], {ActiveWorkflowDataColumns} FROM [dbo].[ActiveWorkflows] WHERE [Status] = {(int)WorkflowStatus.InProgress}";
        }

        public WorkflowId AddWorkflow(ActiveWorkflowData newWorkflow)
        {
            // Runs the async version on the thread pool and waits for its result; the generated ID
            // is returned.
            return Task.Run(() => this.AddWorkflowAsync(newWorkflow)).RunSync();
        }

        public async Task<WorkflowId> AddWorkflowAsync(ActiveWorkflowData newWorkflow)
        {
            // Serialised before the insert so the comma-joined text matches what
            // ParseActiveWorkflowData splits on read.
            string applicationVersionString = GetApplicationVersionsDatabaseString(newWorkflow);

            // One timestamp is taken so StartTime and LastUpdate of a new row are equal.
            var now = DateTime.UtcNow;

            // OUTPUT Inserted.[ID] returns the ID the database generated for the new row as the
            // scalar result. [ID] is not in the insert column list.
            int id = await this.Qex.ReturnsScalar<int>()
                .WithText(@"
INSERT INTO [dbo].[ActiveWorkflows] ([StartTime], [LastUpdate], [ParentWorkflowID], [WorkflowDefinitionID], [WorkflowStep], [Workspace], [Status], [CurrentExecutingStep], [ProgressInfo], [Priority], [ApplicationVersions], [TaskInformation]) 
OUTPUT Inserted.[ID] 
VALUES (
    @startTime
    , @lastUpdate
    , @parentWorkflowID
    , @workflowDefinitionID
    , @workflowStep
    , @workspace
    , @status
    , @currentExecutingStep
    , @progressInfo
    , @priority
    , @applicationVersions
    , @taskInformation
)
")
                  .AddDateTimeParameter("@startTime", now)
                  .AddDateTimeParameter("@lastUpdate", now)
                  .AddIntParameter("@parentWorkflowID", (int)newWorkflow.ParentWorkflowId)
                  .AddIntParameter("@workflowDefinitionID", (int)newWorkflow.WorkflowDefinitionId)
                  .AddIntParameter("@workflowStep", (int)newWorkflow.WorkflowStep)
                  .AddStringParameter("@workspace", newWorkflow.Workspace ?? String.Empty)
                  .AddByteParameter("@status", (byte)WorkflowStatus.Queued)
                  .AddIntParameter("@currentExecutingStep", (int)newWorkflow.CurrentExecutingStep)
                  .AddStringParameter("@progressInfo", newWorkflow.ProgressInfo)
                  .AddIntParameter("@priority", newWorkflow.Priority)
                  .AddStringParameter("@applicationVersions", applicationVersionString)
                  .AddStringParameter("@taskInformation", newWorkflow.TaskInformation ?? String.Empty)
                  .ExecuteAsync().ConfigureAwait(false);

            var workflowId = new WorkflowId(id);

            // Only root workflows are audited, so creating a child writes no log entry. The audit
            // write happens after the insert, so a failed insert logs nothing.
            if (newWorkflow.ParentWorkflowId == WorkflowId.NotChildWorkflowId)
            {
                await this.AuditLog.AddLogEntryAsync($"{AuditLogPrefix}Added new workflow ID: {id}");
            }

            return workflowId;
        }

        /// <summary>
        /// Marks the given workflows Cancelled directly, without passing through
        /// Cancel, and writes no audit entry. A null or empty input returns without
        /// touching the database.
        /// </summary>
        public void CancelWorkflows(IEnumerable<WorkflowId> workflowIds)
        {
            if (workflowIds.IsNullOrEmpty())
            {
                return;
            }

            // @workflowIds is a list parameter read as a table with a [Value] column. Duplicate
            // IDs just match the same row again.
            string queryText = "UPDATE [dbo].[ActiveWorkflows] SET [Status] = @status, [LastUpdate] = @lastUpdate WHERE [ID] IN (SELECT [Value] FROM @workflowIds)";

            this.Qex.ReturnsNothing()
                .WithText(queryText)
                .AddIntListParameter("@workflowIds", workflowIds.Select(x => (int)x))
                .AddByteParameter("@status", (byte)WorkflowStatus.Cancelled)
                .AddDateTimeParameter("@lastUpdate", DateTime.UtcNow)
                .Execute();
        }

        /// <summary>
        /// Relies on the recursive CTE built in the constructor. The result is in whatever order
        /// the database returns, with no guarantee that parents come before children.
        /// </summary>
        public ICollection<ActiveWorkflowData> GetActiveAndChildWorkflows()
        {
            return this.Qex.ReturnsCollection(ParseActiveWorkflowData)
                .WithText(this.GetActiveAndChildWorkflowSql)
                .Execute();
        }

        /// <summary>
        /// Synchronous wrapper that blocks on the async query below.
        /// </summary>
        public ICollection<ActiveWorkflowData> GetActiveRootWorkflowsForWorkspace(string workspace)
        {
            return Task.Run(() => this.GetActiveRootWorkflowsForWorkspaceAsync(workspace)).RunSync();
        }

        /// <summary>
        /// Returns only top-level rows (parent ID 0) in the given workspace whose status is Queued,
        /// InProgress or Cancel. Children are not included.
        /// </summary>
        public async Task<ICollection<ActiveWorkflowData>> GetActiveRootWorkflowsForWorkspaceAsync(string workspace)
        {
            var queryText = $@"
SELECT [ID], {ActiveWorkflowDataColumns}
FROM [dbo].[ActiveWorkflows]
WHERE [ParentWorkflowID] = 0
    AND [Workspace] = @workspace
    AND [Status] IN ({ActiveWorkflowStatusesString})
";
            return await this.Qex.ReturnsCollection(ParseActiveWorkflowData)
                .WithText(queryText)
                .AddStringParameter("@workspace", workspace)
                .ExecuteAsync().ConfigureAwait(false);
        }

        /// <summary>
        /// Unlike the root-only query, this matches active rows at every level of the hierarchy in
        /// the workspace. It runs its own synchronous query rather than wrapping the async version.
        /// </summary>
        public ICollection<ActiveWorkflowData> GetActiveWorkflowsForWorkspace(string workspace)
        {
            var queryText = $@"
SELECT [ID], {ActiveWorkflowDataColumns}
FROM [dbo].[ActiveWorkflows]
WHERE [Workspace] = @workspace
    AND [Status] IN ({ActiveWorkflowStatusesString})
";

            return this.Qex.ReturnsCollection(ParseActiveWorkflowData)
                .WithText(queryText)
                .AddStringParameter("@workspace", workspace)
                .Execute();
        }

        /// <summary>
        /// Same query text as the synchronous version; the two must be kept in step if the filter
        /// changes.
        /// </summary>
        public async Task<ICollection<ActiveWorkflowData>> GetActiveWorkflowsForWorkspaceAsync(string workspace)
        {
            var queryText = $@"
SELECT [ID], {ActiveWorkflowDataColumns}
FROM [dbo].[ActiveWorkflows]
WHERE [Workspace] = @workspace
    AND [Status] IN ({ActiveWorkflowStatusesString})
";

            return await this.Qex.ReturnsCollection(ParseActiveWorkflowData)
                .WithText(queryText)
                .AddStringParameter("@workspace", workspace)
                .ExecuteAsync().ConfigureAwait(false);
        }

        /// <summary>
        /// Returns every row in the table, whatever its status or level.
        /// </summary>
        public ICollection<ActiveWorkflowData> GetAllWorkflows()
        {
            var queryText = @"
SELECT [ID], [StartTime], [LastUpdate], [ParentWorkflowID], [WorkflowDefinitionID], [WorkflowStep], [Workspace], [Status], [CurrentExecutingStep], [ProgressInfo], [Priority], [ApplicationVersions], [TaskInformation]
FROM [dbo].[ActiveWorkflows]
";
            return this.Qex
                .ReturnsCollection(ParseActiveWorkflowData)
                .WithText(queryText)
                .Execute();
        }

        public ICollection<ActiveWorkflowDisplayData> GetAllWorkflowsDisplayData()
        {
            return Task.Run(() => this.GetAllWorkflowsDisplayDataAsync()).RunSync();
        }

        /// <summary>
        /// The inner JOIN drops any workflow whose WorkflowDefinitionID has no row in
        /// [dbo].[WorkflowDefinitions].
        /// </summary>
        public async Task<ICollection<ActiveWorkflowDisplayData>> GetAllWorkflowsDisplayDataAsync()
        {
            var queryText = @"
SELECT aw.[ID], aw.[StartTime], aw.[LastUpdate], aw.[ParentWorkflowID], aw.[WorkflowDefinitionID], aw.[WorkflowStep], aw.[Workspace], aw.[Status], aw.[CurrentExecutingStep], aw.[ProgressInfo], aw.[Priority], aw.[ApplicationVersions], aw.[TaskInformation], wfd.[Name]
FROM [dbo].[ActiveWorkflows] aw
JOIN [dbo].[WorkflowDefinitions] wfd ON wfd.[ID] = aw.[WorkflowDefinitionID]
";
            // ParseActiveWorkflowDisplayData needs the Name column on top of the usual columns,
            // which is why this query spells out its full select list.
            return await this.Qex.ReturnsCollection(ParseActiveWorkflowDisplayData)
                .WithText(queryText)
                .ExecuteAsync().ConfigureAwait(false);
        }

        public ICollection<ActiveWorkflowData> GetChildWorkflows(WorkflowId parentWorkflowId)
        {
            return Task.Run(() => this.GetChildWorkflowsAsync(parentWorkflowId)).RunSync();
        }

        /// <summary>
        /// Returns direct children only, in any status; grandchildren are not followed.
        /// </summary>
        public async Task<ICollection<ActiveWorkflowData>> GetChildWorkflowsAsync(WorkflowId parentWorkflowId)
        {
            var queryText = @"
SELECT [ID], [StartTime], [LastUpdate], [ParentWorkflowID], [WorkflowDefinitionID], [WorkflowStep], [Workspace], [Status], [CurrentExecutingStep], [ProgressInfo], [Priority], [ApplicationVersions], [TaskInformation]
FROM [dbo].[ActiveWorkflows] 
WHERE [ParentWorkflowID] = @parentWorkflowId
";

            return await this.Qex.ReturnsCollection(ParseActiveWorkflowData)
                .WithText(queryText)
                .AddIntParameter("@parentWorkflowId", (int)parentWorkflowId)
                .ExecuteAsync().ConfigureAwait(false);
        }

        public ICollection<ActiveWorkflowData> GetDescendentWorkflowsInOrder(WorkflowId rootWorkflowId)
        {
            return Task.Run(() => this.GetDescendentWorkflowsInOrderAsync(rootWorkflowId)).RunSync();
        }

        /// <summary>
        /// Walks the tree below rootWorkflowId and orders it depth first, with each parent ahead of
        /// its children.
        /// </summary>
        public async Task<ICollection<ActiveWorkflowData>> GetDescendentWorkflowsInOrderAsync(WorkflowId rootWorkflowId)
        {
            // StepOrder is a path of two-digit step numbers. A root with step 1 gets "01", its
            // child with step 2 gets "01-02", and that child's child with step 3 gets "01-02-03".
            // "01" sorts before "01-02" because it is a prefix of it, and siblings sort by their
            // padded step numbers, so ORDER BY StepOrder lists each subtree right after its
            // parent. The root row itself is included whatever its status.
            var queryText = @"
;WITH WfHier AS
(
    SELECT AWF.[Id]
	    , CAST(FORMAT([WorkflowStep], 'D2') as VARCHAR(100)) AS [StepOrder]
    FROM [dbo].[ActiveWorkflows] AWF
    WHERE AWF.[ID] = @rootWorkflowId
    UNION ALL
    SELECT AWF.[Id]
	    ,CAST(CONCAT(
            CAST(WFH.[StepOrder] as VARCHAR(20)), 
            '-', 
			FORMAT(AWF.[WorkflowStep], 'D2')
            ) AS VARCHAR(100)) AS [StepOrder]
    FROM [dbo].[ActiveWorkflows] AWF
    JOIN WfHier WFH ON AWF.[ParentWorkflowID] = WFH.[Id]
)
SELECT AWFF.[Id], AWFF.[StartTime], AWFF.[LastUpdate], AWFF.[ParentWorkflowID], AWFF.[WorkflowDefinitionID], AWFF.[WorkflowStep], AWFF.[Workspace], AWFF.[Status], AWFF.[CurrentExecutingStep], AWFF.[ProgressInfo], AWFF.[Priority], AWFF.[ApplicationVersions], AWFF.[TaskInformation]
FROM WfHier WFH
    JOIN [dbo].[ActiveWorkflows] AWFF ON WFH.[Id] = AWFF.[Id]
ORDER BY WFH.[StepOrder]
";

            return await this.Qex.ReturnsCollection(ParseActiveWorkflowData)
                .WithText(queryText)
                .AddIntParameter("@rootWorkflowId", (int)rootWorkflowId)
                .ExecuteAsync().ConfigureAwait(false);
        }

        public ICollection<ActiveWorkflowData> GetInProgressWorkflows()
        {
            // Passes the method group directly because the async method takes no arguments.
            return Task.Run(this.GetInProgressWorkflowsAsync).RunSync();
        }

        public async Task<ICollection<ActiveWorkflowData>> GetInProgressWorkflowsAsync()
        {
            return await this.Qex.ReturnsCollection(ParseActiveWorkflowData)
                .WithText(this.GetInProgressWorkflowsQueryText)
                .ExecuteAsync().ConfigureAwait(false);
        }

        public ActiveWorkflowData GetWorkflow(WorkflowId workflowId)
        {
            return Task.Run(() => this.GetWorkflowAsync(workflowId)).RunSync();
        }

        /// <summary>
        /// Looks up one row by ID in any status. The ReturnsScalar overload with a parser maps a
        /// single row into ActiveWorkflowData.
        /// </summary>
        public async Task<ActiveWorkflowData> GetWorkflowAsync(WorkflowId workflowId)
        {
            const string queryText = @"SELECT [ID], [StartTime], [LastUpdate], [ParentWorkflowID], [WorkflowDefinitionID], [WorkflowStep], [Workspace], [Status], [CurrentExecutingStep], [ProgressInfo], [Priority], [ApplicationVersions], [TaskInformation] FROM [dbo].[ActiveWorkflows] WHERE [ID] = @id";

            var data = await this.Qex.ReturnsScalar<ActiveWorkflowData>(ParseActiveWorkflowData)
                .WithText(queryText)
                .AddIntParameter("@id", (int)workflowId)
                .ExecuteAsync().ConfigureAwait(false);

            return data;
        }

        public ICollection<string> GetWorkspacesWithWork()
        {
            return Task.Run(this.GetWorkspacesWithWorkAsync).RunSync();
        }

        /// <summary>
        /// Lists each workspace that has at least one Queued, InProgress or Cancel
        /// workflow at any level, once per distinct workspace value.
        /// </summary>
        public async Task<ICollection<string>> GetWorkspacesWithWorkAsync()
        {
            var queryText = $@"
SELECT DISTINCT [Workspace]
FROM [dbo].[ActiveWorkflows]
WHERE [Status] IN ({ActiveWorkflowStatusesString})
";

            // Reads the single selected column by ordinal. DISTINCT in the query means each
            // workspace value appears once.
            return await this.Qex.ReturnsCollection(r => r.GetString(0))
                .WithText(queryText)
                .ExecuteAsync().ConfigureAwait(false);
        }

        /// <summary>
        /// Deletes the rows outright; the rows' children are not touched by this statement. Null or
        /// empty input returns before any database call.
        /// </summary>
        public void RemoveWorkflows(IEnumerable<WorkflowId> workflowIds)
        {
            if (workflowIds.IsNullOrEmpty())
            {
                return;
            }

            this.Qex.ReturnsNothing()
                .WithText("DELETE FROM [dbo].[ActiveWorkflows] WHERE [ID] IN (SELECT [Value] FROM @workflowIds)")
                .AddIntListParameter("@workflowIds", workflowIds.Select(x => (int)x))
                .Execute();
        }

        /// <summary>
        /// LastUpdate is refreshed with the step change so timestamps reflect any write to the row.
        /// </summary>
        public void SetCurrentExecutingStep(WorkflowId workflowId, StepSequence newCurrentStep)
        {
            this.Qex.ReturnsNothing()
                .WithText("UPDATE [dbo].[ActiveWorkflows] SET [CurrentExecutingStep] = @currentExecutingStep, [LastUpdate] = @lastUpdate WHERE [ID] = @id")
                .AddIntParameter("@id", (int)workflowId)
                .AddIntParameter("@currentExecutingStep", (int)newCurrentStep)
                .AddDateTimeParameter("@lastUpdate", DateTime.UtcNow)
                .Execute();
        }

        /// <summary>
        /// Writes the progress text and current step together in one statement, so readers never
        /// see one updated without the other.
        /// </summary>
        public void UpdateWorkflowProgress(WorkflowId workflowId, string progressInfo, StepSequence currentWorkflowStepNumber)
        {
            this.Qex.ReturnsNothing()
                .WithText("UPDATE [dbo].[ActiveWorkflows] SET [ProgressInfo] = @progressInfo, [CurrentExecutingStep] = @currentStepNumber, [LastUpdate] = @lastUpdate WHERE [ID] = @id")
                .AddIntParameter("@id", (int)workflowId)
                .AddIntParameter("@currentStepNumber", (int)currentWorkflowStepNumber)
                .AddStringParameter("@progressInfo", progressInfo)
                .AddDateTimeParameter("@lastUpdate", DateTime.UtcNow)
                .Execute();
        }

        /// <summary>
        /// Only ProgressInfo is taken from the progress object; nothing else on it is stored.
        /// </summary>
        public void UpdateWorkflowProgress(WorkflowId workflowId, WorkflowProgress progress, StepSequence currentWorkflowStepNumber)
        {
            this.UpdateWorkflowProgress(workflowId, progress.ProgressInfo, currentWorkflowStepNumber);
        }

        /// <summary>
        /// Bulk status change for a set of IDs. It writes no audit entry, even when the new status
        /// is Cancel.
        /// </summary>
        public void UpdateWorkflowsStatus(IEnumerable<WorkflowId> workflowIds, WorkflowStatus newStatus)
        {
            if (workflowIds.IsNullOrEmpty())
            {
                return;
            }

            this.Qex.ReturnsNothing()
                .WithText("UPDATE [dbo].[ActiveWorkflows] SET [Status] = @status, [LastUpdate] = @lastUpdate WHERE [ID] IN (SELECT [Value] FROM @ids)")
                .AddIntListParameter("@ids", workflowIds.Select(x => (int)x))
                .AddByteParameter("@status", (byte)newStatus)
                .AddDateTimeParameter("@lastUpdate", DateTime.UtcNow)
                .Execute();
        }

        /// <summary>
        /// Synchronous wrapper, so callers get the same Cancel audit behaviour as the async form.
        /// </summary>
        public void UpdateWorkflowStatus(WorkflowId workflowId, WorkflowStatus newStatus)
        {
            Task.Run(() => this.UpdateWorkflowStatusAsync(workflowId, newStatus)).RunSync();
        }

        public async Task UpdateWorkflowStatusAsync(WorkflowId workflowId, WorkflowStatus newStatus)
        {
            await this.Qex.ReturnsNothing()
                .WithText("UPDATE [dbo].[ActiveWorkflows] SET [Status] = @status, [LastUpdate] = @lastUpdate WHERE [ID] = @id")
                .AddIntParameter("@id", (int)workflowId)
                .AddByteParameter("@status", (byte)newStatus)
                .AddDateTimeParameter("@lastUpdate", DateTime.UtcNow)
                .ExecuteAsync()
                .ConfigureAwait(false);

            // Only the Cancel status is audited here, and only after the update has run; Cancelled
            // and other statuses write nothing.
            if (newStatus == WorkflowStatus.Cancel)
            {
                await this.AuditLog.AddLogEntryAsync($"{AuditLogPrefix}Setting Workflow to Cancel: {workflowId.ToString()}");
            }
        }

        /// <summary>
        /// Same effect as UpdateWorkflowsStatus. Null or empty input skips the database entirely.
        /// </summary>
        public void UpdateWorkflowStatuses(IEnumerable<WorkflowId> workflowIds, WorkflowStatus newStatus)
        {
            if (workflowIds.IsNullOrEmpty())
            {
                return;
            }

            this.Qex.ReturnsNothing()
                .WithText("UPDATE [dbo].[ActiveWorkflows] SET [Status] = @status, [LastUpdate] = @lastUpdate WHERE [ID] IN (SELECT [Value] FROM @workflowIds)")
                .AddIntListParameter("@workflowIds", workflowIds.Select(x => (int)x))
                .AddByteParameter("@status", (byte)newStatus)
                .AddDateTimeParameter("@lastUpdate", DateTime.UtcNow)
                .Execute();
        }

        /// <summary>
        /// Joins the version IDs with commas, for example two IDs giving "3,7". An empty collection
        /// gives an empty string, which the parser reads back as an empty list.
        /// </summary>
        internal static string GetApplicationVersionsDatabaseString(ICollection<AgentApplicationVersionId> appVersions)
        {
            return String.Join(",", appVersions);
        }

        private static string GetApplicationVersionsDatabaseString(ActiveWorkflowData activeWorkflowData)
        {
            return GetApplicationVersionsDatabaseString(activeWorkflowData.ApplicationVersions);
        }

        /// <summary>
        /// Reads each column by name, so column order in the query does not matter, but every named
        /// column must be present.
        /// </summary>
        private static ActiveWorkflowData ParseActiveWorkflowData(DbDataReader r)
        {
            var id = new WorkflowId(r.GetInt32("ID"));
            var startTime = r.GetDateTime("StartTime");
            var lastUpdate = r.GetDateTime("LastUpdate");
            var parentId = new WorkflowId(r.GetInt32("ParentWorkflowID"));
            var workflowDefinitionId = new WorkflowDefinitionId(r.GetInt32("WorkflowDefinitionID"));
            var workflowStep = new StepSequence(r.GetInt32("WorkflowStep"));
            var workspace = r.GetString("Workspace");
            // Status is stored as a byte, matching the AddByteParameter casts used when writing
            // it.
            var status = (WorkflowStatus)r.GetByte("Status");
            var currentExecutingStep = new StepSequence(r.GetInt32("CurrentExecutingStep"));
            var progressInfo = r.GetString("ProgressInfo");
            var priority = r.GetInt32("Priority");
            var appVersionsString = r.GetString("ApplicationVersions");
            var taskInfo = r.GetString("TaskInformation");

            // A null, empty or whitespace string gives an empty list; otherwise each
            // comma-separated piece must parse as an Int32. For example, "3,7" gives IDs 3 and 7,
            // while a malformed piece makes Int32.Parse throw and fails the whole read.
            IList<AgentApplicationVersionId> appVersions = String.IsNullOrWhiteSpace(appVersionsString)
                ? new List<AgentApplicationVersionId>()
                : appVersionsString.Split(',').Select(x => new AgentApplicationVersionId(Int32.Parse(x))).ToList();

            var activeWorkflowData = new ActiveWorkflowData(
                id,
                workflowDefinitionId,
                workflowStep,
                workspace,
                priority,
                taskInfo,
                status,
                currentExecutingStep,
                progressInfo,
                parentId,
                startTime,
                lastUpdate,
                appVersions);

            return activeWorkflowData;
        }

        /// <summary>
        /// Parses the shared columns with the normal mapper on the same reader row, then adds the
        /// workflow definition Name taken from the join.
        /// </summary>
        internal static ActiveWorkflowDisplayData ParseActiveWorkflowDisplayData(DbDataReader r)
        {
            var data = ActiveWorkflowDatabaseRepository.ParseActiveWorkflowData(r);
            var name = r.GetString("Name");

            var displayData = new ActiveWorkflowDisplayData(data, name);

            return displayData;
        }
    }
}
