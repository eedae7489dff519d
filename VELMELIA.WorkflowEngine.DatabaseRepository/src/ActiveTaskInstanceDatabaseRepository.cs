/*
 * Reads and writes rows of the ActiveTaskInstances table through the shared QueryExecutor, each
 * call building one parameterised SQL command with the fluent
 * Returns…/WithText/Add…Parameter/Execute chain. Most synchronous members start their async twin
 * with Task.Run and hand back the result through RunSync; the rest call Execute directly. Read
 * queries join each instance to its parent row in ActiveTasks and to AgentApplicationVersion.
 * ParseActiveTaskInstanceData builds the parent task from that same row, while
 * ParseOnlyActiveTaskInstanceData takes the parent from task objects the caller already holds.
 * Every write stamps LastUpdate with the current UTC time, and status writes pass through
 * ValidateStatus and GetValidStatusComment first.
 */
using System;

using System.Collections.Generic;

using System.Data.Common;

using System.Linq;

using System.Threading.Tasks;



using VELMELIA.GenUtils.Sql;

using VELMELIA.GenUtils.Extensions;



using Common = VELMELIA.WorkflowEngine.Common;

using Repository = VELMELIA.WorkflowEngine.Repository;



namespace VELMELIA.WorkflowEngine.DatabaseRepository

{

    /// <summary>
    /// Repository.IActiveTaskInstanceRepository implementation over SQL tables; its only instance
    /// state is the executor passed to the constructor, so each method call stands alone and shares
    /// nothing else between calls.
    /// </summary>
    internal sealed class ActiveTaskInstanceDatabaseRepository : Repository.IActiveTaskInstanceRepository

    {

        /// <summary>
        /// ActiveTasks column list under the AT alias, each line beginning with a comma so the text
        /// can follow another select list directly; ID, StartTime, LastUpdate, Status and
        /// StatusComment are renamed so they don't clash with the TI columns of the same names.
        /// </summary>
        private const string ActiveTaskSelect = @"

, AT.[ID] AS [TaskID]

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



        /// <summary>
        /// ActiveTaskInstances columns under the TI alias, leaving out ID and starting without a
        /// comma; it uses the same TaskInstance… aliases that the row parsers read by name.
        /// </summary>
        private const string ActiveTaskInstanceDataColumnsAliased = @"TI.[ParentTaskID]

, TI.[StartTime] AS TaskInstanceStartTime

, TI.[LastUpdate] AS TaskInstanceLastUpdate

, TI.[Status] AS TaskInstanceStatus

, TI.[StatusComment] AS TaskInstanceStatusComment

, TI.[TaskWorkComplete]

, TI.[ServerName]

, TI.[ProcessID]

, TI.[Progress]

";



        /// <summary>
        /// Full select used by the single-filter reads: callers append only a WHERE clause. The
        /// LEFT JOINs keep an instance row even when its parent task or application version row is
        /// missing, with those joined columns then NULL.
        /// </summary>
        private const string GetQueryBase = @"

SELECT TI.[ID] AS [TaskInstanceId]

, TI.[ParentTaskID]

, TI.[StartTime] AS TaskInstanceStartTime

, TI.[LastUpdate] AS TaskInstanceLastUpdate

, TI.[Status] AS TaskInstanceStatus

, TI.[StatusComment] AS TaskInstanceStatusComment

, TI.[TaskWorkComplete]

, TI.[ServerName]

, TI.[ProcessID]

, TI.[Progress]


, AAV.[ID] AS [AgentAppVersionId], AAV.[ApplicationName], AAV.[Version], AAV.[IsLatestVersion] 

, AT.[ID] AS [TaskID]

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
 
FROM [dbo].[ActiveTaskInstances] TI 
    LEFT JOIN [dbo].[ActiveTasks] AT ON TI.[ParentTaskID] = AT.[ID]
    LEFT JOIN [dbo].[AgentApplicationVersion] AAV ON AT.[ApplicationVersion] = AAV.[ID] 
";



        /// <summary>
        /// The TI and AAV part of GetQueryBase on its own, ending after IsLatestVersion with no
        /// trailing comma, so an AT list starting with a comma can be appended.
        /// </summary>
        private const string GetQueryBaseSelect = @"

SELECT TI.[ID] AS [TaskInstanceId]

, TI.[ParentTaskID]

, TI.[StartTime] AS TaskInstanceStartTime

, TI.[LastUpdate] AS TaskInstanceLastUpdate

, TI.[Status] AS TaskInstanceStatus

, TI.[StatusComment] AS TaskInstanceStatusComment

, TI.[TaskWorkComplete]

, TI.[ServerName]

, TI.[ProcessID]

, TI.[Progress]


, AAV.[ID] AS [AgentAppVersionId], AAV.[ApplicationName], AAV.[Version], AAV.[IsLatestVersion] ";



        /// <summary>
        /// The FROM clause and both LEFT JOINs of GetQueryBase on their own, to follow a select
        /// list built from the constants above.
        /// </summary>
        private const string GetQueryBaseFromAndJoins = @" 

FROM [dbo].[ActiveTaskInstances] TI 
    LEFT JOIN [dbo].[ActiveTasks] AT ON TI.[ParentTaskID] = AT.[ID]
    LEFT JOIN [dbo].[AgentApplicationVersion] AAV ON AT.[ApplicationVersion] = AAV.[ID] 
";



        /// <summary>
        /// Shared executor; each method starts a fresh builder from it through ReturnsScalar,
        /// ReturnsCollection or ReturnsNothing.
        /// </summary>
        private readonly QueryExecutor Qex;



        internal ActiveTaskInstanceDatabaseRepository(QueryExecutor qex)

        {

            Qex = qex;

        }



        /// <summary>
        /// Synchronous form of AddTaskInstanceAsync; Task.Run starts the async method on the thread
        /// pool so its awaits don't need the caller's synchronization context while this call
        /// waits.
        /// </summary>
        public Common.TaskInstanceId AddTaskInstance(Common.ActiveTaskInstanceData newTaskInstance)

        {

            return Task.Run(() => AddTaskInstanceAsync(newTaskInstance)).RunSync();

        }



        /// <summary>
        /// Inserts one instance row and returns the ID the database generated, read back through
        /// the OUTPUT clause as a single int.
        /// </summary>
        public async Task<Common.TaskInstanceId> AddTaskInstanceAsync(Common.ActiveTaskInstanceData newTaskInstance)

        {

            // One timestamp is taken so StartTime and LastUpdate are identical on the new row.
            var createdUtc = DateTime.UtcNow;

            const string query = @"

INSERT INTO [dbo].[ActiveTaskInstances] 

(

  [ParentTaskID], [StartTime], [LastUpdate], [Status], [StatusComment], [TaskWorkComplete], [ServerName], [ProcessID], [Progress]

) 

OUTPUT Inserted.[ID]

VALUES (

  @parentTaskID, @startTime, @lastUpdate, @status, @statusComment, @taskWorkComplete, @serverName, @processID, @progress

)

";

            // Only parent, status, completion flag, server and progress come from the argument;
            // StatusComment starts empty and ProcessID starts at 0 until
            // UpdateTaskInstanceDataFromAgent writes the real process.
            var id = await Qex.ReturnsScalar<int>()
                                .WithText(query)
                                .AddIntParameter("@parentTaskID", (int) newTaskInstance.ParentTaskId)
                                .AddDateTimeParameter("@startTime", createdUtc)
                                .AddDateTimeParameter("@lastUpdate", createdUtc)
                                .AddByteParameter("@status", (byte) newTaskInstance.Status)
                                .AddStringParameter("@statusComment", string.Empty)
                                .AddBoolParameter("@taskWorkComplete", newTaskInstance.TaskWorkComplete)
                                .AddStringParameter("@serverName", newTaskInstance.Servername)
                                .AddIntParameter("@processID", 0)
                                .AddStringParameter("@progress", newTaskInstance.Progress)
                                .ExecuteAsync().ConfigureAwait(false);

            // Wraps the raw int so callers get the typed TaskInstanceId.
            return new Common.TaskInstanceId(id);
        }



        /// <summary>
        /// Marks the given instances as Cancelled in one statement, also clearing TaskWorkComplete
        /// and stamping LastUpdate.
        /// </summary>
        public void CancelTaskInstances(IEnumerable<Common.TaskInstanceId> taskInstanceIds)

        {

            // Null or empty input returns without touching the database.
            if (taskInstanceIds.IsNullOrEmpty())

            {

                return;

            }



            // Uses the Cancelled status value directly and does not call ValidateStatus, which
            // rejects only the separate Cancel value.
            const string query = @"

UPDATE [dbo].[ActiveTaskInstances] 

SET [Status] = @status, [LastUpdate] = @lastUpdate, [TaskWorkComplete] = @taskWorkComplete 

WHERE [ID] IN (SELECT [Value] FROM @ids)

";



            // The IDs travel as one int-list parameter read as a table with a Value column, so any
            // number of IDs needs just one command.
            Qex.ReturnsNothing()

               .WithText(query)

               .AddByteParameter("@status", (byte) Common.TaskWorkStatus.Cancelled)

               .AddDateTimeParameter("@lastUpdate", DateTime.UtcNow)

               .AddBoolParameter("@taskWorkComplete ", false)

               .AddIntListParameter("@ids", taskInstanceIds.Select(x => (int) x))

               .Execute();
        }



        /// <summary>
        /// Synchronous form of GetActiveTaskInstancesOnServersAsync, run on the thread pool through
        /// Task.Run.
        /// </summary>
        public ICollection<Common.ActiveTaskInstanceData> GetActiveTaskInstancesOnServers(IEnumerable<string> servers)

        {

            return Task.Run(() => GetActiveTaskInstancesOnServersAsync(servers)).RunSync();

        }



        /// <summary>
        /// Returns Queued or Killed instances whose ServerName is one of the given names, each with
        /// its parent task and application version columns.
        /// </summary>
        public async Task<ICollection<Common.ActiveTaskInstanceData>> GetActiveTaskInstancesOnServersAsync(IEnumerable<string> servers)

        {

            // Besides saving a round trip, this keeps the query from being built with an empty IN
            // () list, which T-SQL rejects as a syntax error.
            if (servers.IsNullOrEmpty())

            {

                return new List<Common.ActiveTaskInstanceData>();

            }

            // Materialised once so the names can be counted, indexed and enumerated twice without
            // re-running the source sequence.
            var serverList = servers.ToList();

            // Builds one placeholder per server: for three names this gives
            // "@server0,@server1,@server2", which goes into the IN list.
            var serversIn = string.Join(",", serverList.Select((x, i) => $"@server{i}"));

            // The two status values are inlined as integer literals taken from the enum. Only
            // Queued or Killed instances on the given servers are returned.
            var query = $@"
SELECT TI.[ID] AS [TaskInstanceId]
, TI.[ParentTaskID]
, TI.[StartTime] AS TaskInstanceStartTime
, TI.[LastUpdate] AS TaskInstanceLastUpdate
, TI.[Status] AS TaskInstanceStatus
, TI.[StatusComment] AS TaskInstanceStatusComment
, TI.[TaskWorkComplete]
, TI.[ServerName]
, TI.[ProcessID]
, TI.[Progress]

, AAV.[ID] AS [AgentAppVersionId], AAV.[ApplicationName], AAV.[Version], AAV.[IsLatestVersion] 
, AT.[ID] AS [TaskID]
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
 
FROM [dbo].[ActiveTaskInstances] TI 
    LEFT JOIN [dbo].[ActiveTasks] AT ON TI.[ParentTaskID] = AT.[ID]
    LEFT JOIN [dbo].[AgentApplicationVersion] AAV ON AT.[ApplicationVersion] = AAV.[ID] 
WHERE (TI.[Status] = {(int) Common.TaskWorkStatus.Queued} OR TI.[Status] = {(int) Common.TaskWorkStatus.Killed}) AND TI.[ServerName] IN ({serversIn})";



            // Each Add… call returns a builder, so the variable is reassigned as parameters are
            // added in the loop.
            var executor = Qex.ReturnsCollection(ParseActiveTaskInstanceData)
                              .WithText(query);

            // Binds serverList[i] to @server{i}; the index must match the one used when building
            // the placeholders or a name would be bound to the wrong slot.
            for (var i = 0; i < serverList.Count; i++)

            {

                executor = executor.AddStringParameter($"@server{i}", serverList[i]);

            }

            return await executor.ExecuteAsync().ConfigureAwait(false);
        }



        /// <summary>
        /// Reads every instance row with no SQL filter and no joins;
        /// ParseOnlyActiveTaskInstanceData turns rows whose parent is not among the given tasks
        /// into null, and those are dropped, so an empty task list yields an empty result.
        /// </summary>
        public ICollection<Common.ActiveTaskInstanceData> GetAllTaskInstances(IEnumerable<Common.ActiveTaskData> tasks)

        {

            return Qex.ReturnsCollection(r => ParseOnlyActiveTaskInstanceData(r, tasks))

                      .WithText($@"

SELECT TI.[ID] AS [TaskInstanceId], TI.[ParentTaskID]

, TI.[StartTime] AS TaskInstanceStartTime

, TI.[LastUpdate] AS TaskInstanceLastUpdate

, TI.[Status] AS TaskInstanceStatus

, TI.[StatusComment] AS TaskInstanceStatusComment

, TI.[TaskWorkComplete]

, TI.[ServerName]

, TI.[ProcessID]

, TI.[Progress]

FROM [dbo].[ActiveTaskInstances] TI

")

                      .Execute()

                      .Where(x => x != null)

                      .ToList();
        }



        /// <summary>
        /// Synchronous form of the single-parent GetChildTaskInstancesAsync, run on the thread pool
        /// through Task.Run.
        /// </summary>
        public ICollection<Common.ActiveTaskInstanceData> GetChildTaskInstances(Common.TaskId parentTaskId)

        {

            return Task.Run(() => GetChildTaskInstancesAsync(parentTaskId)).RunSync();

        }



        /// <summary>
        /// Synchronous query of instances belonging to the given task objects, each linked to the
        /// matching object rather than to a parent read from the database.
        /// </summary>
        public ICollection<Common.ActiveTaskInstanceData> GetChildTaskInstances(IEnumerable<Common.ActiveTaskData> tasks)

        {

            if (tasks.IsNullOrEmpty())

            {

                return new List<Common.ActiveTaskInstanceData>();

            }



            // The INNER JOIN against the @taskIds table keeps only rows whose ParentTaskID is in
            // the list; AT columns are not selected because the parent comes from the tasks
            // argument.
            return Qex.ReturnsCollection(r => ParseOnlyActiveTaskInstanceData(r, tasks))

                      .WithText($@"
SELECT TI.[ID] AS [TaskInstanceId]
, TI.[ParentTaskID]
, TI.[StartTime] AS TaskInstanceStartTime
, TI.[LastUpdate] AS TaskInstanceLastUpdate
, TI.[Status] AS TaskInstanceStatus
, TI.[StatusComment] AS TaskInstanceStatusComment
, TI.[TaskWorkComplete]
, TI.[ServerName]
, TI.[ProcessID]
, TI.[Progress]

, AAV.[ID] AS [AgentAppVersionId], AAV.[ApplicationName], AAV.[Version], AAV.[IsLatestVersion]  
FROM [dbo].[ActiveTaskInstances] TI 
    LEFT JOIN [dbo].[ActiveTasks] AT ON TI.[ParentTaskID] = AT.[ID]
    LEFT JOIN [dbo].[AgentApplicationVersion] AAV ON AT.[ApplicationVersion] = AAV.[ID] 
INNER JOIN @taskIds TID ON TID.[Value] = TI.[ParentTaskID]")
                      .AddIntListParameter("@taskIds", tasks.Select(x => (int) x.Id))
                      .Execute()
                      .Where(x => x != null)
                      .ToList();
        }



        /// <summary>
        /// Synchronous form of the TaskId-list GetChildTaskInstancesAsync, run on the thread pool
        /// through Task.Run.
        /// </summary>
        public ICollection<Common.ActiveTaskInstanceData> GetChildTaskInstances(IEnumerable<Common.TaskId> taskIds)

        {

            return Task.Run(() => GetChildTaskInstancesAsync(taskIds)).RunSync();
        }



        /// <summary>
        /// Returns all instances of one parent task, each with the parent task parsed from the
        /// joined row; an unknown ID gives an empty collection.
        /// </summary>
        public async Task<ICollection<Common.ActiveTaskInstanceData>> GetChildTaskInstancesAsync(Common.TaskId parentTaskId)

        {

            // GetQueryBase with the parent filter appended; both are constants, so the whole query
            // is a compile-time constant.
            const string query = GetQueryBase + @"
WHERE TI.[ParentTaskID] = @parentTaskId";



            return await Qex.ReturnsCollection(ParseActiveTaskInstanceData)
                            .WithText(query)
                            .AddIntParameter("@parentTaskID", (int) parentTaskId)
                            .ExecuteAsync().ConfigureAwait(false);
        }



        /// <summary>
        /// Async counterpart of the task-object overload: same SQL, with the parent of each row
        /// taken from the tasks argument and rows that match none of them dropped.
        /// </summary>
        public async Task<ICollection<Common.ActiveTaskInstanceData>> GetChildTaskInstancesAsync(IEnumerable<Common.ActiveTaskData> tasks)

        {

            if (tasks.IsNullOrEmpty())

            {

                return new List<Common.ActiveTaskInstanceData>();

            }



            // The awaited collection is filtered for nulls and copied to a new list before it is
            // returned.
            return (await Qex.ReturnsCollection(r => ParseOnlyActiveTaskInstanceData(r, tasks))

                            .WithText($@"
SELECT TI.[ID] AS [TaskInstanceId]
, TI.[ParentTaskID]
, TI.[StartTime] AS TaskInstanceStartTime
, TI.[LastUpdate] AS TaskInstanceLastUpdate
, TI.[Status] AS TaskInstanceStatus
, TI.[StatusComment] AS TaskInstanceStatusComment
, TI.[TaskWorkComplete]
, TI.[ServerName]
, TI.[ProcessID]
, TI.[Progress]

, AAV.[ID] AS [AgentAppVersionId], AAV.[ApplicationName], AAV.[Version], AAV.[IsLatestVersion]  
FROM [dbo].[ActiveTaskInstances] TI 
    LEFT JOIN [dbo].[ActiveTasks] AT ON TI.[ParentTaskID] = AT.[ID]
    LEFT JOIN [dbo].[AgentApplicationVersion] AAV ON AT.[ApplicationVersion] = AAV.[ID] 
INNER JOIN @taskIds TID ON TID.[Value] = TI.[ParentTaskID]")
                            .AddIntListParameter("@taskIds", tasks.Select(x => (int) x.Id))
                            .ExecuteAsync()).Where(x => x != null)
                                            .ToList();

        }



        /// <summary>
        /// Returns the instances of the given parent IDs, parsing each parent task from the joined
        /// AT columns because only IDs are supplied.
        /// </summary>
        public async Task<ICollection<Common.ActiveTaskInstanceData>> GetChildTaskInstancesAsync(IEnumerable<Common.TaskId> taskIds)

        {

            // Null or empty input returns a new empty list without a query.
            if (taskIds.IsNullOrEmpty())

            {

                return new List<Common.ActiveTaskInstanceData>();

            }



            // Same select as GetQueryBase, filtered with IN against the @taskIds table.
            const string query = @"
SELECT TI.[ID] AS [TaskInstanceId]
, TI.[ParentTaskID]
, TI.[StartTime] AS TaskInstanceStartTime
, TI.[LastUpdate] AS TaskInstanceLastUpdate
, TI.[Status] AS TaskInstanceStatus
, TI.[StatusComment] AS TaskInstanceStatusComment
, TI.[TaskWorkComplete]
, TI.[ServerName]
, TI.[ProcessID]
, TI.[Progress]

, AAV.[ID] AS [AgentAppVersionId], AAV.[ApplicationName], AAV.[Version], AAV.[IsLatestVersion] 
, AT.[ID] AS [TaskID]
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
 
FROM [dbo].[ActiveTaskInstances] TI 
    LEFT JOIN [dbo].[ActiveTasks] AT ON TI.[ParentTaskID] = AT.[ID]
    LEFT JOIN [dbo].[AgentApplicationVersion] AAV ON AT.[ApplicationVersion] = AAV.[ID] 
WHERE TI.[ParentTaskID] IN (SELECT [Value] FROM @taskIds)";



            return await Qex.ReturnsCollection(ParseActiveTaskInstanceData)

                            .WithText(query)

                            .AddIntListParameter("@taskIds", taskIds.Select(x => (int) x))

                            .ExecuteAsync().ConfigureAwait(false);

        }



        /// <summary>
        /// Synchronous form of GetTaskInstanceDataAsync, run on the thread pool through Task.Run.
        /// </summary>
        public Common.ActiveTaskInstanceData GetTaskInstanceData(Common.TaskInstanceId taskInstanceId)

        {

            return Task.Run(() => GetTaskInstanceDataAsync(taskInstanceId)).RunSync();

        }



        /// <summary>
        /// Fetches one instance by ID together with its parent task and application version
        /// columns.
        /// </summary>
        public async Task<Common.ActiveTaskInstanceData> GetTaskInstanceDataAsync(Common.TaskInstanceId taskInstanceId)

        {

            const string query = GetQueryBase + @"
WHERE TI.[ID] = @taskInstanceId";



            // A scalar executor is used with the row parser, so the result is one parsed instance
            // rather than a collection.
            return await Qex.ReturnsScalar(ParseActiveTaskInstanceData)
                            .WithText(query)
                            .AddIntParameter("@taskInstanceId", (int) taskInstanceId)
                            .ExecuteAsync().ConfigureAwait(false);

        }



        /// <summary>
        /// Synchronous form of GetTaskInstancesDisplayDataAsync, run on the thread pool through
        /// Task.Run.
        /// </summary>
        public ICollection<Common.ActiveTaskInstanceDisplayData> GetTaskInstancesDisplayData()

        {

            return Task.Run(() => GetTaskInstancesDisplayDataAsync()).RunSync();
        }



        /// <summary>
        /// Returns every instance paired with the Activity text of its task definition.
        /// </summary>
        public async Task<ICollection<Common.ActiveTaskInstanceDisplayData>> GetTaskInstancesDisplayDataAsync()

        {

            // The TaskDefinitions join is an inner join, so an instance with no parent task, or
            // whose task has no definition row, is left out of the result even though the earlier
            // joins are LEFT JOINs.
            const string query =

                @"

SELECT TI.[ID] AS [TaskInstanceId]

, TI.[ParentTaskID]

, TI.[StartTime] AS TaskInstanceStartTime

, TI.[LastUpdate] AS TaskInstanceLastUpdate

, TI.[Status] AS TaskInstanceStatus

, TI.[StatusComment] AS TaskInstanceStatusComment

, TI.[TaskWorkComplete]

, TI.[ServerName]

, TI.[ProcessID]

, TI.[Progress]


, AAV.[ID] AS [AgentAppVersionId], AAV.[ApplicationName], AAV.[Version], AAV.[IsLatestVersion] , TD.[Activity] 
, AT.[ID] AS [TaskID]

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


             
FROM [dbo].[ActiveTaskInstances] TI 
    LEFT JOIN [dbo].[ActiveTasks] AT ON TI.[ParentTaskID] = AT.[ID]
    LEFT JOIN [dbo].[AgentApplicationVersion] AAV ON AT.[ApplicationVersion] = AAV.[ID] 

JOIN [dbo].[TaskDefinitions] TD ON TD.[ID] = AT.[TaskDefinitionID]
";



            // Each row is parsed as a normal instance and then wrapped with the extra Activity
            // column from the same row.
            return await Qex.ReturnsCollection(r => new Common.ActiveTaskInstanceDisplayData(

                ParseActiveTaskInstanceData(r), r.GetString("Activity")))

                .WithText(query).ExecuteAsync().ConfigureAwait(false);

        }



        /// <summary>
        /// Synchronous form of GetTaskTypeInstancesOnServerAsync, run on the thread pool through
        /// Task.Run.
        /// </summary>
        public ICollection<Common.ActiveTaskInstanceData> GetTaskTypeInstancesOnServer(Common.TaskDefinitionId taskDefinitionId, string serverName, Common.TaskWorkStatus status)

        {

            return Task.Run(() => GetTaskTypeInstancesOnServerAsync(taskDefinitionId, serverName, status)).RunSync();

        }



        /// <summary>
        /// Returns instances on one server, in one status, whose parent task uses the given task
        /// definition.
        /// </summary>
        public async Task<ICollection<Common.ActiveTaskInstanceData>> GetTaskTypeInstancesOnServerAsync(Common.TaskDefinitionId taskDefinitionId, string serverName, Common.TaskWorkStatus status)

        {

            // Filtering on AT.[TaskDefinitionID] in WHERE discards rows where the LEFT JOIN found
            // no parent, so only instances with a parent task can match.
            const string query = GetQueryBase + @"
WHERE AT.[TaskDefinitionID] = @taskDefinitionID AND TI.[Status] = @status AND TI.[ServerName] = @serverName";



            // Status is stored as a byte, so the enum is cast to byte to match the column.
            return await Qex.ReturnsCollection(ParseActiveTaskInstanceData)
                            .WithText(query)
                            .AddIntParameter("@taskDefinitionID", (int) taskDefinitionId)
                            .AddByteParameter("@status", (byte) status)
                            .AddStringParameter("@serverName", serverName)
                            .ExecuteAsync().ConfigureAwait(false);

        }



        /// <summary>
        /// Deletes the given instance rows in one statement; null or empty input does nothing.
        /// </summary>
        public void RemoveTaskInstances(IEnumerable<Common.TaskInstanceId> taskInstanceIds)

        {

            if (taskInstanceIds.IsNullOrEmpty())

            {

                return;

            }



            // IDs are passed as an int-list table parameter and matched with IN against its Value
            // column.
            Qex.ReturnsNothing()

               .WithText(@"DELETE FROM [dbo].[ActiveTaskInstances] WHERE [ID] IN (SELECT [Value] FROM @taskInstanceIds)")

               .AddIntListParameter("@taskInstanceIds", taskInstanceIds.Select(x => (int) x)).Execute();

        }



        /// <summary>
        /// Records which server and process picked up the instance and touches LastUpdate; status,
        /// comment and progress are left unchanged.
        /// </summary>
        public void UpdateTaskInstanceDataFromAgent(Common.TaskInstanceId taskInstanceId, string serverName, int processId)

        {

            const string query = @"
UPDATE [dbo].[ActiveTaskInstances] 
SET [ProcessID] = @processID, [ServerName] = @serverName, [LastUpdate] = @lastUpdate 
WHERE [ID] = @id
";

            Qex.ReturnsNothing()
               .WithText(query)
               .AddIntParameter("@processID", processId)
               .AddIntParameter("@id", (int) taskInstanceId)
               .AddStringParameter("@serverName", serverName)
               .AddDateTimeParameter("@lastUpdate", DateTime.UtcNow).Execute();
        }



        /// <summary>
        /// Overwrites the progress text and touches LastUpdate; null progress is stored as an empty
        /// string.
        /// </summary>
        public void UpdateTaskInstanceProgress(Common.TaskInstanceId taskInstanceId, string progress)

        {

            const string query = @"
UPDATE [dbo].[ActiveTaskInstances] 
SET [Progress] = @progress, [LastUpdate] = @lastUpdate 
WHERE [ID] = @id
";

            Qex.ReturnsNothing()
               .WithText(query)
               .AddStringParameter("@progress", progress ?? string.Empty)
               .AddIntParameter("@id", (int) taskInstanceId)
               .AddDateTimeParameter("@lastUpdate", DateTime.UtcNow).Execute();
        }



        /// <summary>
        /// Sets one status and comment on several instances at once with one UPDATE.
        /// </summary>
        public void UpdateTaskInstancesStatus(IEnumerable<Common.TaskInstanceId> taskInstanceIds, Common.TaskWorkStatus newStatus, string statusComment)

        {

            // Runs before anything is sent, so a Cancel status throws without writing any row.
            ValidateStatus(newStatus);



            const string query = @"
UPDATE [dbo].[ActiveTaskInstances] 
SET [Status] = @status, [StatusComment] = @statusComment, [LastUpdate] = @lastUpdate 
WHERE [ID] IN (SELECT [Value] FROM @ids)
";

            // Comments longer than 255 characters are cut to 255; null passes through as null.
            var comment = GetValidStatusComment(statusComment);

            // All rows in the list get the same status, comment and LastUpdate timestamp.
            Qex.ReturnsNothing()

               .WithText(query)

               .AddByteParameter("@status", (byte) newStatus)

               .AddStringParameter("@statusComment", comment)

               .AddIntListParameter("@ids", taskInstanceIds.Select(x => (int) x)).AddDateTimeParameter("@lastUpdate", DateTime.UtcNow).Execute();
        }



        /// <summary>
        /// Single-row form of UpdateTaskInstancesStatus with the same validation and comment
        /// truncation.
        /// </summary>
        public void UpdateTaskInstanceStatus(Common.TaskInstanceId taskInstanceId, Common.TaskWorkStatus newStatus, string statusComment)

        {

            ValidateStatus(newStatus);



            const string query = @"
UPDATE [dbo].[ActiveTaskInstances] 
SET [Status] = @status, [StatusComment] = @statusComment, [LastUpdate] = @lastUpdate 
WHERE [ID] = @id
";

            var comment = GetValidStatusComment(statusComment);

            Qex.ReturnsNothing()

               .WithText(query)

               .AddByteParameter("@status", (byte) newStatus)

               .AddStringParameter("@statusComment", comment)

               .AddIntParameter("@id", (int) taskInstanceId)

               .AddDateTimeParameter("@lastUpdate", DateTime.UtcNow).Execute();
        }



        /// <summary>
        /// Async form of UpdateTaskInstanceStatus with the same validation, truncation and UPDATE.
        /// </summary>
        public async Task UpdateTaskInstanceStatusAsync(Common.TaskInstanceId taskInstanceId, Common.TaskWorkStatus newStatus, string statusComment)

        {

            ValidateStatus(newStatus);



            const string query = @"
UPDATE [dbo].[ActiveTaskInstances] 
SET [Status] = @status, [StatusComment] = @statusComment, [LastUpdate] = @lastUpdate 
WHERE [ID] = @id
";

            var comment = GetValidStatusComment(statusComment);

            await Qex.ReturnsNothing()

               .WithText(query)

               .AddByteParameter("@status", (byte) newStatus)

               .AddStringParameter("@statusComment", comment)

               .AddIntParameter("@id", (int) taskInstanceId)

               .AddDateTimeParameter("@lastUpdate", DateTime.UtcNow).ExecuteAsync().ConfigureAwait(false);
        }



        /// <summary>
        /// Final status write that also sets TaskWorkComplete, with the same Cancel check and
        /// comment truncation as the other status updates.
        /// </summary>
        public void UpdateTaskInstanceWhenCompleted(Common.TaskInstanceId taskInstanceId, Common.TaskWorkStatus newStatus, string statusComment, bool taskWorkComplete)

        {

            ValidateStatus(newStatus);



            const string query = @"
UPDATE [dbo].[ActiveTaskInstances] 
SET [Status] = @status, [StatusComment] = @statusComment, [LastUpdate] = @lastUpdate, [TaskWorkComplete] = @taskWorkComplete 
WHERE [ID] = @id
";

            var comment = GetValidStatusComment(statusComment);

            Qex.ReturnsNothing()

               .WithText(query)

               .AddByteParameter("@status", (byte) newStatus)

               .AddStringParameter("@statusComment", comment)

               .AddBoolParameter("@taskWorkComplete ", taskWorkComplete)

               .AddIntParameter("@id", (int) taskInstanceId)

               .AddDateTimeParameter("@lastUpdate", DateTime.UtcNow).Execute();
        }



        /// <summary>
        /// Caps a status comment at 255 characters.
        /// </summary>
        private static string GetValidStatusComment(string comment)

        {

            const int maxChar = 255;



            // The null-conditional makes a null comment compare as false and come back unchanged;
            // a 300-character comment returns its first 255 characters, and one of exactly 255 is
            // returned as is.
            var maxComment = comment?.Length > maxChar ? comment.Substring(0, maxChar) : comment;

            return maxComment;

        }



        /// <summary>
        /// Builds an instance from a row that carries both the TI columns and the AT columns; the
        /// queries here that use this parser all select both sets.
        /// </summary>
        private static Common.ActiveTaskInstanceData ParseActiveTaskInstanceData(DbDataReader r)

        {

            var taskInstanceId = new Common.TaskInstanceId(r.GetInt32("TaskInstanceId"));

            var parentTaskId = new Common.TaskId(r.GetInt32("ParentTaskID"));

            var startTime = r.GetDateTime("TaskInstanceStartTime");

            var lastUpdate = r.GetDateTime("TaskInstanceLastUpdate");

            var status = (Common.TaskWorkStatus) r.GetByte("TaskInstanceStatus");

            var statusComment = r.GetString("TaskInstanceStatusComment");

            var taskWorkComplete = r.GetBoolean("TaskWorkComplete");

            var serverName = r.GetString("ServerName");

            var processId = r.GetInt32("ProcessID");

            var progress = r.GetString("Progress");



            // The same reader row is handed on to build the parent task, so this parser depends on
            // the AT column aliases being in the select.
            var parentTask = ActiveTaskDatabaseRepository.ParseActiveTaskData(r);

            return new Common.ActiveTaskInstanceData(taskInstanceId, parentTaskId, parentTask, serverName, status, statusComment,

                taskWorkComplete, processId, lastUpdate, startTime, progress);

        }



        /// <summary>
        /// Builds an instance from the TI columns alone, attaching the matching object from tasks
        /// as its parent; returns null when no task in the list has that ID.
        /// </summary>
        private static Common.ActiveTaskInstanceData ParseOnlyActiveTaskInstanceData(DbDataReader r, IEnumerable<Common.ActiveTaskData> tasks)

        {

            var parentTaskID = new Common.TaskId(r.GetInt32("ParentTaskID"));

            // Linear search per row: with tasks of IDs 5 and 7, a row whose ParentTaskID is 7 gets
            // that task, while a row with 9 finds none.
            var parentTask = tasks.FirstOrDefault(x => x.Id == parentTaskID);

            if (parentTask == null)

            {

                // Callers filter out the null, so rows belonging to other tasks are dropped
                // instead of being returned without a parent.
                return null;

            }



            var taskInstanceId = new Common.TaskInstanceId(r.GetInt32("TaskInstanceId"));

            var startTime = r.GetDateTime("TaskInstanceStartTime");

            var lastUpdate = r.GetDateTime("TaskInstanceLastUpdate");

            var status = (Common.TaskWorkStatus) r.GetByte("TaskInstanceStatus");

            var statusComment = r.GetString("TaskInstanceStatusComment");

            var taskWorkComplete = r.GetBoolean("TaskWorkComplete");

            var serverName = r.GetString("ServerName");

            var processId = r.GetInt32("ProcessID");

            var progress = r.GetString("Progress");



            return new Common.ActiveTaskInstanceData(taskInstanceId, parentTaskID, parentTask, serverName, status, statusComment,

                taskWorkComplete, processId, lastUpdate, startTime, progress);

        }



        /// <summary>
        /// Guards every status-update method in this class against writing the Cancel value.
        /// </summary>
        private static void ValidateStatus(Common.TaskWorkStatus newStatus)

        {

            // Only Cancel is rejected; Cancelled, the value CancelTaskInstances writes, and all
            // other statuses pass.
            if (newStatus == Common.TaskWorkStatus.Cancel)

            {

                throw new Repository.InvalidValueException($"{nameof(newStatus)} cannot be set to {nameof(Common.TaskWorkStatus.Cancel)}.");

            }

        }

    }

}
