/*
 * Stores and reads workflow task rows in the ActiveTasks table through a fluent QueryExecutor.
 * Each read joins the task row to its AgentApplicationVersion row and hands the reader to
 * ParseActiveTaskData, so every SELECT must emit the aliases that parser expects. Several
 * synchronous methods block on their async counterpart through Task.Run(...).RunSync(), while
 * others run their own synchronous query. Every write stamps LastUpdate with DateTime.UtcNow, and
 * only adding a standalone task writes an audit entry.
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
    /// <summary>
    /// Repository for active task rows, built with a shared QueryExecutor and an audit log; neither
    /// argument is checked for null.
    /// </summary>
    internal sealed class ActiveTaskDatabaseRepository : IActiveTaskRepository
    {
        /// <summary>
        /// Column list with the task ID aliased as TaskID; the aliases here are the exact names
        /// ParseActiveTaskData reads, so renaming one means changing both places.
        /// </summary>
        internal const string ActiveTaskDataColumnsAliasedWithId = @"AT.[ID] AS [TaskID]
, AT.[ParentWorkflowID]
, AT.[TaskDefinitionID]
, AT.[WorkflowStep]
, AT.[Workspace]
, AT.[ForcedAssignToServerName]
, AT.[StartTime] AS [TaskStartTime]
, AT.[LastUpdate] AS [TaskLastUpdate]
, AT.[Status] AS [TaskStatus]
, AT.[StatusComment] AS [TaskStatusComment]
, AT.[NumberOfDesiredTaskInstances]
, AT.[NumberRetries]
, AT.[Priority]
, AT.[TaskInformation]
, AT.[ApplicationVersion]
";

        private const string ActiveTaskDataColumnsAliased = @"AT.[ParentWorkflowID]
, AT.[TaskDefinitionID]
, AT.[WorkflowStep]
, AT.[Workspace]
, AT.[ForcedAssignToServerName]
, AT.[StartTime] AS [TaskStartTime]
, AT.[LastUpdate] AS [TaskLastUpdate]
, AT.[Status] AS [TaskStatus]
, AT.[StatusComment] AS [TaskStatusComment]
, AT.[NumberOfDesiredTaskInstances]
, AT.[NumberRetries]
, AT.[Priority]
, AT.[TaskInformation]
, AT.[ApplicationVersion]
";

        /// <summary>
        /// Agent version columns, with the version ID aliased as AgentAppVersionId;
        /// ParseActiveTaskData passes the same reader row to
        /// AgentApplicationVersionDatabaseRepository.ParseAgentApplicationVersionData, which reads
        /// these columns.
        /// </summary>
        private const string AGENTAPPLICATIONVERSIONDATAALIASED = "AAV.[ID] AS [AgentAppVersionId], AAV.[ApplicationName], AAV.[Version], AAV.[IsLatestVersion]";

        // Audit log messages default prefix
        private const string AuditLogPrefix = "[ActiveTask] ";

        /// <summary>
        /// Built once from the integer values of the three statuses, joined by commas, and spliced
        /// into the IN clause of GetAllActiveTasksSql.
        /// </summary>
        private static readonly string ActiveTaskStatusesString = $"{(int)TaskWorkStatus.Queued},{(int)TaskWorkStatus.InProgress},{(int)TaskWorkStatus.Cancelled}";

        private readonly QueryExecutor Qex;
        private readonly IAuditLogRepository AuditLog;
        private readonly string GetAllActiveTasksSql;
        private readonly IEnumerable<WorkflowId> StandaloneTaskParentWorkflowTaskId = new List<WorkflowId>() { WorkflowId.NotChildWorkflowId };

        /// <summary>
        /// The GetAllActiveTasks query text is composed once here and reused by both the sync and
        /// async versions.
        /// </summary>
        internal ActiveTaskDatabaseRepository(QueryExecutor qex, IAuditLogRepository auditLogRepository)
        {
            Qex = qex;
            AuditLog = auditLogRepository;

            // The filter keeps every task of a listed child workflow whatever its status, but
            // standalone tasks only while Queued, InProgress or Cancelled;
            // WorkflowId.NotChildWorkflowId is always in @workflowIds, so standalone rows join
            // even when no workflows are passed.
            GetAllActiveTasksSql = $@"
SELECT {ActiveTaskDataColumnsAliasedWithId}
, {AGENTAPPLICATIONVERSIONDATAALIASED}
FROM [dbo].[ActiveTasks] AT 
   JOIN [dbo].[AgentApplicationVersion] AAV ON AT.[ApplicationVersion] = AAV.[ID]
   JOIN @workflowIds WF ON WF.[Value] = AT.[ParentWorkflowID]
WHERE AT.[ParentWorkflowID] != {WorkflowId.NotChildWorkflowId}
    OR (AT.[ParentWorkflowID] = {WorkflowId.NotChildWorkflowId} AND AT.[Status] IN ({ActiveTaskStatusesString}))
";
        }

        /// <summary>
        /// Blocks the caller until AddTaskAsync completes; the async work runs on a thread-pool
        /// thread.
        /// </summary>
        public TaskId AddTask(ActiveTaskData newTask)
        {
            return Task.Run(() => AddTaskAsync(newTask)).RunSync();
        }

        /// <summary>
        /// Inserts a row and reads the new identity back through OUTPUT Inserted.[ID]. Only
        /// ParentWorkflowId, TaskDefinitionId, WorkflowStep, Workspace, Status, Priority,
        /// TaskInformation and VersionData.Id are taken from newTask; the forced server name and
        /// status comment are written empty, desired instances as 1 and retries as 0.
        /// </summary>
        public async Task<TaskId> AddTaskAsync(ActiveTaskData newTask)
        {
            // One timestamp is shared so StartTime and LastUpdate of a new row are equal.
            var currentTime = DateTime.UtcNow;
            var insertedTaskId = await Qex.ReturnsScalar<int>()
                .WithText(@"
INSERT INTO [dbo].[ActiveTasks] 
( 
  [ParentWorkflowID], [TaskDefinitionID], [WorkflowStep], [Workspace], [ForcedAssignToServerName], [StartTime], [LastUpdate], [Status], [StatusComment], 
  [NumberOfDesiredTaskInstances], [NumberRetries], [Priority], [TaskInformation], [ApplicationVersion]
)
OUTPUT Inserted.[ID] 
VALUES (
  @parentWorkflowID, @taskDefinitionID, @workflowStep, @workspace, @forcedAssignToServerName, @startTime, @lastUpdate, @status, @statusComment,
  @numberOfDesiredTaskInstances, @numberRetries, @priority, @taskInformation, @applicationVersion
)
")
                .AddIntParameter("@parentWorkflowID", (int)newTask.ParentWorkflowId)
                .AddIntParameter("@taskDefinitionID", (int)newTask.TaskDefinitionId)
                .AddIntParameter("@workflowStep", (int)newTask.WorkflowStep)
                .AddStringParameter("@workspace", newTask.Workspace)
                .AddStringParameter("@forcedAssignToServerName", string.Empty)
                .AddDateTimeParameter("@startTime", currentTime)
                .AddDateTimeParameter("@lastUpdate", currentTime)
                .AddByteParameter("@status", (byte)newTask.Status)
                .AddStringParameter("@statusComment", string.Empty)
                .AddIntParameter("@numberOfDesiredTaskInstances", 1)
                .AddIntParameter("@numberRetries", 0)
                .AddIntParameter("@priority", newTask.Priority)
                .AddStringParameter("@taskInformation", newTask.TaskInformation)
                .AddIntParameter("@applicationVersion", (int)newTask.VersionData.Id)
                .ExecuteAsync()
                .ConfigureAwait(false);

            // Only standalone tasks are audited; tasks added under a child workflow produce no log
            // entry.
            if (newTask.ParentWorkflowId == WorkflowId.NotChildWorkflowId)
                await AuditLog.AddLogEntryAsync($"{AuditLogPrefix} Added standalone Task ID: {insertedTaskId}");

            return new TaskId(insertedTaskId);
        }

        /// <summary>
        /// Null or empty input returns without touching the database. Only Status and LastUpdate
        /// change, so the previous StatusComment stays on the cancelled rows.
        /// </summary>
        public void CancelTasks(IEnumerable<TaskId> taskIds)
        {
            if (taskIds.IsNullOrEmpty())
                return;

            // The IDs arrive as an int list table parameter, so a duplicate ID just matches the
            // same row again.
            var sql = "UPDATE [dbo].[ActiveTasks] SET [Status] = @status, [LastUpdate] = @lastUpdate WHERE [ID] IN (SELECT [Value] FROM @taskIds)";

            Qex.ReturnsNothing()
            .WithText(sql)
            .AddByteParameter("@status", (byte)TaskWorkStatus.Cancelled)
            .AddDateTimeParameter("@lastUpdate", DateTime.UtcNow)
            .AddIntListParameter("@taskIds", taskIds.Select(x => (int)x))
            .Execute();
        }

        /// <summary>
        /// A null workflows collection queries standalone tasks only; for workflows with IDs 5 and
        /// 7 the list becomes 5, 7, NotChildWorkflowId. The inner join to AgentApplicationVersion
        /// drops any task whose ApplicationVersion has no matching row.
        /// </summary>
        public ICollection<ActiveTaskData> GetAllActiveTasks(ICollection<ActiveWorkflowData> workflows)
        {
            // Concat is lazy; the sequence is enumerated when AddIntListParameter projects it to
            // ints.
            var ids = workflows == null ? StandaloneTaskParentWorkflowTaskId : workflows.Select(x => x.Id).Concat(StandaloneTaskParentWorkflowTaskId);

            return Qex.ReturnsCollection(ParseActiveTaskData)
            .WithText(GetAllActiveTasksSql)
            .AddIntListParameter("@workflowIds", ids.Select(x => (int)x))
            .Execute();
        }

        /// <summary>
        /// Same query and ID list as GetAllActiveTasks, executed asynchronously.
        /// </summary>
        public async Task<ICollection<ActiveTaskData>> GetAllActiveTasksAsync(ICollection<ActiveWorkflowData> workflows)
        {
            var ids = workflows == null ? StandaloneTaskParentWorkflowTaskId : workflows.Select(x => x.Id).Concat(StandaloneTaskParentWorkflowTaskId);

            return await Qex.ReturnsCollection(ParseActiveTaskData)
            .WithText(GetAllActiveTasksSql)
            .AddIntListParameter("@workflowIds", ids.Select(x => (int)x))
            .ExecuteAsync()
            .ConfigureAwait(false);
        }

        /// <summary>
        /// Returns every task row regardless of status or parent workflow, still limited by the
        /// inner join to AgentApplicationVersion.
        /// </summary>
        public ICollection<ActiveTaskData> GetAllTasks()
        {
            return Qex.ReturnsCollection(ParseActiveTaskData)
            .WithText($@"
SELECT {ActiveTaskDataColumnsAliasedWithId}, {AGENTAPPLICATIONVERSIONDATAALIASED}
FROM [dbo].[ActiveTasks] AT 
   JOIN [dbo].[AgentApplicationVersion] AAV ON AT.[ApplicationVersion] = AAV.[ID]
")
            .Execute();
        }

        /// <summary>
        /// Blocks the caller until GetAllTasksDisplayDataAsync completes.
        /// </summary>
        public ICollection<ActiveTaskDisplayData> GetAllTasksDisplayData()
        {
            return Task.Run(() => GetAllTasksDisplayDataAsync()).RunSync();
        }

        /// <summary>
        /// Adds the task definition's Activity and the workflow definition's Name to each parsed
        /// row. All joins are inner joins, so a task whose ParentWorkflowID has no ActiveWorkflows
        /// row, or whose definitions are missing, is left out of the result.
        /// </summary>
        public async Task<ICollection<ActiveTaskDisplayData>> GetAllTasksDisplayDataAsync()
        {
            return await Qex.ReturnsCollection(r => new ActiveTaskDisplayData(
                ParseActiveTaskData(r),
                r.GetString("Name"),
                r.GetString("Activity")
            ))
            .WithText($@"
SELECT {ActiveTaskDataColumnsAliasedWithId}, TD.[Activity]
, {AGENTAPPLICATIONVERSIONDATAALIASED}, wfd.[Name]
FROM [dbo].[ActiveTasks] AT
   JOIN [dbo].[AgentApplicationVersion] AAV ON AT.[ApplicationVersion] = AAV.[ID]
   JOIN [dbo].[TaskDefinitions] TD ON TD.[ID] = AT.[TaskDefinitionID]
   JOIN [dbo].[ActiveWorkflows] awf ON awf.[ID] = AT.[ParentWorkflowID]
   JOIN [dbo].[WorkflowDefinitions] wfd ON wfd.[ID] = awf.[WorkflowDefinitionID]
")
            .ExecuteAsync()
            .ConfigureAwait(false);
        }

        /// <summary>
        /// Blocks the caller until the single-ID async overload completes.
        /// </summary>
        public ICollection<ActiveTaskData> GetChildTasks(WorkflowId workflowId)
        {
            return Task.Run(() => GetChildTasksAsync(workflowId)).RunSync();
        }

        /// <summary>
        /// Runs its own synchronous query instead of wrapping the async overload; null or empty
        /// input returns a new empty list without a query.
        /// </summary>
        public ICollection<ActiveTaskData> GetChildTasks(IEnumerable<ActiveWorkflowData> workflows)
        {
            if (workflows.IsNullOrEmpty())
                return new List<ActiveTaskData>();

            return Qex.ReturnsCollection(ParseActiveTaskData)
            .WithText($@"
SELECT {ActiveTaskDataColumnsAliasedWithId}
, {AGENTAPPLICATIONVERSIONDATAALIASED}
FROM [dbo].[ActiveTasks] AT 
   JOIN [dbo].[AgentApplicationVersion] AAV ON AT.[ApplicationVersion] = AAV.[ID]
INNER JOIN @wfIds ids ON ids.[Value] = AT.[ParentWorkflowID]
")
            .AddIntListParameter("@wfIds", workflows.Select(x => (int)x.Id))
            .Execute();
        }

        /// <summary>
        /// Blocks the caller until the ID-list async overload completes.
        /// </summary>
        public ICollection<ActiveTaskData> GetChildTasks(IEnumerable<WorkflowId> workflowIds)
        {
            return Task.Run(() => GetChildTasksAsync(workflowIds)).RunSync();
        }

        /// <summary>
        /// Wraps the single ID in a one-element array and reuses the list query.
        /// </summary>
        public async Task<ICollection<ActiveTaskData>> GetChildTasksAsync(WorkflowId workflowId)
        {
            return await GetChildTasksAsync(new[] { workflowId }).ConfigureAwait(false);
        }

        /// <summary>
        /// Projects each workflow to its ID and defers to the ID-list overload, where the empty
        /// check happens.
        /// </summary>
        public async Task<ICollection<ActiveTaskData>> GetChildTasksAsync(IEnumerable<ActiveWorkflowData> workflows)
        {
            return await GetChildTasksAsync(workflows.Select(x => x.Id)).ConfigureAwait(false);
        }

        /// <summary>
        /// Null or empty input returns a new empty list without a query. The filter is an INNER
        /// JOIN on the table parameter rather than IN, so a workflow ID passed twice returns each
        /// of its tasks twice.
        /// </summary>
        public async Task<ICollection<ActiveTaskData>> GetChildTasksAsync(IEnumerable<WorkflowId> workflowIds)
        {
            if (workflowIds.IsNullOrEmpty())
                return new List<ActiveTaskData>();

            return await Qex.ReturnsCollection(ParseActiveTaskData)
            .WithText($@"
SELECT {ActiveTaskDataColumnsAliasedWithId}
, {AGENTAPPLICATIONVERSIONDATAALIASED} 
FROM [dbo].[ActiveTasks] AT 
   JOIN [dbo].[AgentApplicationVersion] AAV ON AT.[ApplicationVersion] = AAV.[ID]
INNER JOIN @wfIds ids ON ids.[Value] = AT.[ParentWorkflowID]
")
            .AddIntListParameter("@wfIds", workflowIds.Select(x => (int)x))
            .ExecuteAsync()
            .ConfigureAwait(false);
        }

        /// <summary>
        /// Blocks the caller until GetTaskDataAsync completes.
        /// </summary>
        public ActiveTaskData GetTaskData(TaskId taskId)
        {
            return Task.Run(() => GetTaskDataAsync(taskId)).RunSync();
        }

        /// <summary>
        /// Reads one task by ID through the row parser, joined to its agent version like the other
        /// reads.
        /// </summary>
        public async Task<ActiveTaskData> GetTaskDataAsync(TaskId taskId)
        {
            return await Qex.ReturnsScalar(ParseActiveTaskData)
            .WithText($@"
SELECT {ActiveTaskDataColumnsAliasedWithId}
, {AGENTAPPLICATIONVERSIONDATAALIASED}
FROM [dbo].[ActiveTasks] AT 
   JOIN [dbo].[AgentApplicationVersion] AAV ON AT.[ApplicationVersion] = AAV.[ID]
WHERE AT.[ID] = @taskId
")
            .AddIntParameter("@taskId", (int)taskId)
            .ExecuteAsync()
            .ConfigureAwait(false);
        }

        /// <summary>
        /// Maps one reader row to ActiveTaskData by column alias, so it works only with queries
        /// that select both ActiveTaskDataColumnsAliasedWithId and the agent version columns.
        /// </summary>
        internal static ActiveTaskData ParseActiveTaskData(DbDataReader r)
        {
            var taskId = new TaskId(r.GetInt32("TaskID"));
            var parentWorkflowId = new WorkflowId(r.GetInt32("ParentWorkflowID"));
            var taskDefinitionId = new TaskDefinitionId(r.GetInt32("TaskDefinitionID"));
            var workflowStep = new StepSequence(r.GetInt32("WorkflowStep"));
            var workspace = r.GetString("Workspace");
            var forcedAssignToServerName = r.GetString("ForcedAssignToServerName");
            var startTime = r.GetDateTime("TaskStartTime");
            var lastUpdate = r.GetDateTime("TaskLastUpdate");
            // Status is stored as a byte, matching the AddByteParameter calls used when writing
            // it.
            var taskStatus = (TaskWorkStatus)r.GetByte("TaskStatus");
            var statusComment = r.GetString("TaskStatusComment");
            var numberOfDesiredTaskInstances = r.GetInt32("NumberOfDesiredTaskInstances");
            var numberRetries = r.GetInt32("NumberRetries");
            var priority = r.GetInt32("Priority");
            var taskInformation = r.GetString("TaskInformation");
            var appVersion = AgentApplicationVersionDatabaseRepository.ParseAgentApplicationVersionData(r);

            return new ActiveTaskData(
                taskId, taskDefinitionId, parentWorkflowId, workflowStep, workspace, forcedAssignToServerName, 
                startTime, lastUpdate, taskStatus, statusComment, numberOfDesiredTaskInstances, numberRetries, priority, 
                taskInformation, appVersion);
        }

        public ICollection<ActiveTaskDisplayData> GetTasks()
        {
            throw new NotSupportedException();
        }

        public Task<ICollection<ActiveTaskDisplayData>> GetTasksAsync()
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Null or empty input returns without a query; matching rows are deleted outright rather
        /// than given a status.
        /// </summary>
        public void RemoveTasks(IEnumerable<TaskId> activeTaskIds)
        {
            if (activeTaskIds.IsNullOrEmpty())
                return;

            Qex.ReturnsNothing()
            .WithText($"DELETE FROM [dbo].[ActiveTasks] WHERE [ID] IN (SELECT [Value] FROM @taskIds)")
            .AddIntListParameter("@taskIds", activeTaskIds.Select(x => (int)x))
            .Execute();
        }

        /// <summary>
        /// A requested count of zero returns without a query, while any other value, negative ones
        /// included, is written as given along with a new LastUpdate.
        /// </summary>
        public void UpdateNumberOfTaskInstancesDesired(TaskId taskId, int numberOfTaskInstances)
        {
            if (numberOfTaskInstances == 0)
                return;

            Qex.ReturnsNothing()
            .WithText(@"
UPDATE [dbo].[ActiveTasks] 
SET [NumberOfDesiredTaskInstances] = @numberOfDesiredTaskInstances, [LastUpdate] = @lastUpdate 
WHERE [ID] = @id
")
            .AddIntParameter("@numberOfDesiredTaskInstances", numberOfTaskInstances)
            .AddIntParameter("@id", (int)taskId)
            .AddDateTimeParameter("@lastUpdate", DateTime.UtcNow)
            .Execute();
        }

        /// <summary>
        /// Null or empty input returns without a query; every listed task receives the same status,
        /// comment and timestamp in one statement.
        /// </summary>
        public void UpdateTasksStatus(IEnumerable<TaskId> taskIds, TaskWorkStatus newStatus, string statusComment)
        {
            if (taskIds.IsNullOrEmpty())
                return;

            Qex.ReturnsNothing()
            .WithText(@"
UPDATE [dbo].[ActiveTasks] 
SET [Status] = @status, [StatusComment] = @statusComment, [LastUpdate] = @lastUpdate 
WHERE [ID] IN (SELECT [Value] FROM @ids)
")
            .AddByteParameter("@status", (byte)newStatus)
            .AddIntListParameter("@ids", taskIds.Select(x => (int)x))
            .AddStringParameter("@statusComment", statusComment)
            .AddDateTimeParameter("@lastUpdate", DateTime.UtcNow)
            .Execute();
        }

        /// <summary>
        /// Blocks the caller until UpdateTaskStatusAsync completes.
        /// </summary>
        public void UpdateTaskStatus(TaskId taskId, TaskWorkStatus newStatus, string statusComment)
        {
            Task.Run(() => UpdateTaskStatusAsync(taskId, newStatus, statusComment)).RunSync();
        }

        /// <summary>
        /// Updates a single row by ID, replacing Status, StatusComment and LastUpdate together.
        /// </summary>
        public async Task UpdateTaskStatusAsync(TaskId taskId, TaskWorkStatus newStatus, string statusComment)
        {
            await Qex.ReturnsNothing()
            .WithText(@"
UPDATE [dbo].[ActiveTasks] 
SET [Status] = @status, [StatusComment] = @statusComment, [LastUpdate] = @lastUpdate 
WHERE [ID] = @id
")
            .AddByteParameter("@status", (byte)newStatus)
            .AddIntParameter("@id", (int)taskId)
            .AddStringParameter("@statusComment", statusComment)
            .AddDateTimeParameter("@lastUpdate", DateTime.UtcNow)
            .ExecuteAsync()
            .ConfigureAwait(false);
        }
    }
}
