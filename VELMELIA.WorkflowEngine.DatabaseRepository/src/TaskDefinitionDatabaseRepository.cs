/*
 * Stores, reads, updates and deletes task definition rows in the TaskDefinitions table, building
 * each SQL statement through the shared QueryExecutor's fluent builder. Each blocking method hands
 * its async twin to the thread pool and waits for it through RunSync, except the lookup by task
 * instance, which executes synchronously. All read paths select the same set of columns and turn
 * each row into a TaskDefinitionData through one shared parser, so the column lists and the parser
 * must change together. Inserts, updates and deletes each write an audit entry after their SQL
 * statement has completed, while reads write none.
 */
using VELMELIA.GenUtils.Extensions;
using VELMELIA.GenUtils.Sql;
using VELMELIA.Logging;
using VELMELIA.WorkflowEngine.Common;
using VELMELIA.WorkflowEngine.Repository;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace VELMELIA.WorkflowEngine.DatabaseRepository
{
    /// <summary>
    /// Implements the task definition repository over SQL, with one blocking and one async entry
    /// point for most operations.
    /// </summary>
    internal sealed class TaskDefinitionDatabaseRepository : ITaskDefinitionRepository
    {
        /// <summary>
        /// Prepended to every audit message from this class, so its entries can be picked out in
        /// the shared audit log.
        /// </summary>
        private const string AuditLogPrefix = "[TaskDefinition] ";

        /// <summary>
        /// Every non-key column that ParseTaskDefinitionData reads by name; queries add [ID] in
        /// front. A column added here must also be added to the aliased list, the parser, the
        /// INSERT and the UPDATE.
        /// </summary>
        private const string TaskDefinitionColumns =
            "[Activity], " +
            "[Description], " +
            "[ApplicationName], " +
            "[Is32Bit], " +
            "[BaseExePath], " +
            "[AgentWrapperExePath], " +
            "[BaseLibraryPath], " +
            "[TaskLibraryFileLocation], " +
            "[QueryForNumberOfInstances], " +
            "[MaxNumberOfInstancesPerWorkspace], " +
            "[MaxNumberOfNewInstancesToSpawn], " +
            "[FailureAction], " +
            "[AvailableSlotChecksIgnoreOtherTaskTypes]";

        /// <summary>
        /// Same columns as TaskDefinitionColumns, but qualified with the td alias for queries that
        /// join other tables, where an unqualified name such as [ID] could also match a joined
        /// table.
        /// </summary>
        private const string TaskDefinitionColumnsAliased =
            "td.[Activity], " +
            "td.[Description], " +
            "td.[ApplicationName], " +
            "td.[Is32Bit], " +
            "td.[BaseExePath], " +
            "td.[AgentWrapperExePath], " +
            "td.[BaseLibraryPath], " +
            "td.[TaskLibraryFileLocation], " +
            "td.[QueryForNumberOfInstances], " +
            "td.[MaxNumberOfInstancesPerWorkspace], " +
            "td.[MaxNumberOfNewInstancesToSpawn], " +
            "td.[FailureAction], " +
            "td.[AvailableSlotChecksIgnoreOtherTaskTypes]";

        /// <summary>
        /// Single query executor shared by every method; each call starts a fresh builder from it.
        /// </summary>
        private readonly QueryExecutor Qex;
        private readonly IAuditLogRepository AuditLog;

        /// <summary>
        /// Internal, so instances are created only inside this assembly; both dependencies are
        /// stored as given.
        /// </summary>
        internal TaskDefinitionDatabaseRepository(QueryExecutor qex, IAuditLogRepository auditLogRepository) 
        {
            Qex = qex;
            AuditLog = auditLogRepository;
        }

        #region Add Task Definition
        /// <summary>
        /// Blocking form: runs the async insert on a thread-pool thread and waits for it, so the
        /// awaits inside do not resume on the caller's synchronization context.
        /// </summary>
        public TaskDefinitionId AddTaskDefinition(TaskDefinitionData taskDefinitionData)
        {
            return Task.Run(() => 
                AddTaskDefinitionAsync(taskDefinitionData)
            ).RunSync();
        }

        public async Task<TaskDefinitionId> AddTaskDefinitionAsync(TaskDefinitionData taskDefinitionData)
        {
            // OUTPUT Inserted.[ID] returns the identity value that the database assigned to the
            // new row, and ReturnsScalar<int> reads it as the method's result. The caller's Id on
            // taskDefinitionData is not sent.
            var id = await Qex.ReturnsScalar<int>()
                .WithText(
                    "\r\n" +
                    "INSERT INTO [dbo].[TaskDefinitions] ([Activity], [Description], [ApplicationName], [Is32Bit], [BaseExePath], [AgentWrapperExePath], [BaseLibraryPath], [TaskLibraryFileLocation], [QueryForNumberOfInstances], [MaxNumberOfInstancesPerWorkspace], [MaxNumberOfNewInstancesToSpawn], [FailureAction], [AvailableSlotChecksIgnoreOtherTaskTypes]) \r\n" +
                    "OUTPUT Inserted.[ID] \r\n" +
                    "VALUES (@activity, @description, @applicationName, @is32Bit, @baseExePath, @agentWrapperExePath, @baseLibraryPath, @taskLibraryFileLocation, @queryForNumberOfInstances, @maxNumberOfInstancesPerWorkspace, @maxNumberOfNewInstancesToSpawn, @failureAction, @availableSlotChecksIgnoreOtherTaskTypes)\r\n")
                .AddStringParameter("@activity", taskDefinitionData.Activity)
                .AddStringParameter("@description", taskDefinitionData.Description)
                .AddStringParameter("@applicationName", taskDefinitionData.ApplicationName)
                .AddBoolParameter("@is32Bit", taskDefinitionData.Is32Bit)
                .AddIntParameter("@baseExePath", taskDefinitionData.BaseExePathId)
                .AddStringParameter("@agentWrapperExePath", taskDefinitionData.AgentWrapperExePath)
                .AddIntParameter("@baseLibraryPath", taskDefinitionData.BaseLibraryPathId)
                .AddStringParameter("@taskLibraryFileLocation", taskDefinitionData.TaskLibraryFileLocation)
                .AddBoolParameter("@queryForNumberOfInstances", taskDefinitionData.QueryForNumberOfInstances)
                .AddIntParameter("@maxNumberOfInstancesPerWorkspace", taskDefinitionData.MaxNumberOfInstancesPerWorkspace)
                .AddIntParameter("@maxNumberOfNewInstancesToSpawn", taskDefinitionData.MaxNumberOfNewInstancesToSpawn)
                .AddByteParameter("@failureAction", (byte)taskDefinitionData.FailureAction)
                .AddBoolParameter("@availableSlotChecksIgnoreOtherTaskTypes", taskDefinitionData.AvailableSlotChecksIgnoreOtherTaskTypes)
                .ExecuteAsync().ConfigureAwait(false);

            // Logged only after the insert has returned its ID, so the entry can name the new row;
            // for example an insert that yields 42 logs "[TaskDefinition] Added Task definition,
            // ID: 42".
            await AuditLog.AddLogEntryAsync($"{AuditLogPrefix}Added Task definition, ID: {id}").ConfigureAwait(false);
            return new TaskDefinitionId(id);
        }
        #endregion

        #region Get Task Definitions

        /// <summary>
        /// Blocking wrapper over GetTaskDefinitionAsync, using the same thread-pool hand-off as the
        /// other wrappers.
        /// </summary>
        public TaskDefinitionData GetTaskDefinition(TaskDefinitionId taskDefinitionId)
        {
            return Task.Run(() =>
                GetTaskDefinitionAsync(taskDefinitionId)
            ).RunSync();
        }

        public async Task<TaskDefinitionData> GetTaskDefinitionAsync(TaskDefinitionId taskDefinitionId)
        {
            // Reads the single row whose key matches and maps it through the shared parser.
            return await Qex.ReturnsScalar<TaskDefinitionData>(ParseTaskDefinitionData)
                .WithText("SELECT [ID], " + TaskDefinitionColumns + " FROM [dbo].[TaskDefinitions] WHERE [ID] = @id")
                .AddIntParameter("@id", taskDefinitionId)
                .ExecuteAsync().ConfigureAwait(false);
        }

        /// <summary>
        /// Resolves the definition behind a running instance by following
        /// ActiveTaskInstances.ParentTaskID to ActiveTasks, then ActiveTasks.TaskDefinitionID to
        /// TaskDefinitions. Unlike the other reads it has no async version and executes directly.
        /// </summary>
        public TaskDefinitionData GetTaskDefinitionForTaskInstance(TaskInstanceId taskInstanceId)
        {
            return Qex.ReturnsScalar<TaskDefinitionData>(ParseTaskDefinitionData)
                .WithText(
                "\r\n" +
                "SELECT td.[ID], " + TaskDefinitionColumnsAliased + "\r\n" +
                "FROM [dbo].[TaskDefinitions] td\r\n" +
                "JOIN [dbo].[ActiveTasks] at ON at.[TaskDefinitionID] = td.[ID]\r\n" +
                "JOIN [dbo].[ActiveTaskInstances] ati ON ati.[ParentTaskID] = at.[ID]\r\n" +
                "WHERE ati.[ID] = @taskInstanceId\r\n")
                .AddIntParameter("@taskInstanceId", taskInstanceId)
                .Execute();
        }

        /// <summary>
        /// Blocking wrapper that returns every task definition.
        /// </summary>
        public ICollection<TaskDefinitionData> GetTaskDefinitions()
        {
            return Task.Run(() =>
                GetTaskDefinitionsAsync()
            ).RunSync();
        }

        /// <summary>
        /// Blocking wrapper that returns only the definitions whose IDs are listed.
        /// </summary>
        public ICollection<TaskDefinitionData> GetTaskDefinitions(IEnumerable<TaskDefinitionId> taskDefinitionIds)
        {
            return Task.Run(() =>
                GetTaskDefinitionsAsync(taskDefinitionIds)
            ).RunSync();
        }

        public async Task<ICollection<TaskDefinitionData>> GetTaskDefinitionsAsync()
        {
            // Unfiltered read of the whole table, one TaskDefinitionData per row.
            return await Qex.ReturnsCollection<TaskDefinitionData>(ParseTaskDefinitionData)
                .WithText("SELECT [ID], " + TaskDefinitionColumns + " FROM [dbo].[TaskDefinitions]")
                .ExecuteAsync().ConfigureAwait(false);
        }

        public async Task<ICollection<TaskDefinitionData>> GetTaskDefinitionsAsync(IEnumerable<TaskDefinitionId> taskDefinitionIds)
        {
            // Sends the IDs as a list parameter and joins on its Value column, so only IDs that
            // exist in the table yield rows; passing 3 IDs of which 1 is unknown returns 2
            // definitions. The taskDefinitionIds sequence is enumerated twice, once to build the
            // list and once by Count().
            return await Qex.ReturnsCollection<TaskDefinitionData>(ParseTaskDefinitionData)
                .WithText(
                "\r\n" +
                "SELECT td.[ID], " + TaskDefinitionColumnsAliased + "\r\n" +
                "FROM [dbo].[TaskDefinitions] td\r\n" +
                "JOIN @idList ids ON ids.[Value] = td.[ID]\r\n")
                .AddIntListParameter("@idList", taskDefinitionIds.Select(x => (int)x))
                .WithEstimatedNumberReturnedRows(taskDefinitionIds.Count())
                .ExecuteAsync().ConfigureAwait(false);
            }

        /// <summary>
        /// Shared row mapper for every read in this class; it looks columns up by name, so column
        /// order in the SELECT does not matter, but every name read here must be selected.
        /// </summary>
        private static TaskDefinitionData ParseTaskDefinitionData(System.Data.Common.DbDataReader reader)
        {
            var id = new TaskDefinitionId(reader.GetInt32("ID"));
            var activity = reader.GetString("Activity");
            var description = reader.GetString("Description");
            var applicationName = reader.GetString("ApplicationName");
            var is32Bit = reader.GetBoolean("Is32Bit");
            // BaseExePath and BaseLibraryPath columns hold IDs rather than paths, and both are
            // wrapped in BaseAgentLibraryPathId.
            var baseExePath = new BaseAgentLibraryPathId(reader.GetInt32("BaseExePath"));
            var agentWrapperExePath = reader.GetString("AgentWrapperExePath");
            var baseLibraryPath = new BaseAgentLibraryPathId(reader.GetInt32("BaseLibraryPath"));
            var taskLibraryFileLocation = reader.GetString("TaskLibraryFileLocation");
            var queryForNumberOfInstances = reader.GetBoolean("QueryForNumberOfInstances");
            var maxNumberOfInstancesPerWorkspace = reader.GetInt32("MaxNumberOfInstancesPerWorkspace");
            var maxNumberOfNewInstancesToSpawn = reader.GetInt32("MaxNumberOfNewInstancesToSpawn");
            // Reverses the byte cast made when the row was written.
            var failureAction = (FailedTaskAction)reader.GetByte("FailureAction");
            var availableSlotChecksIgnoreOtherTaskTypes = reader.GetBoolean("AvailableSlotChecksIgnoreOtherTaskTypes");
            return new TaskDefinitionData(id, activity, description, applicationName, is32Bit, baseExePath, agentWrapperExePath, baseLibraryPath, taskLibraryFileLocation, queryForNumberOfInstances, maxNumberOfInstancesPerWorkspace, maxNumberOfNewInstancesToSpawn, failureAction, availableSlotChecksIgnoreOtherTaskTypes);
        }
        #endregion

        #region Remove Task Definition

        /// <summary>
        /// Blocking wrapper over RemoveTaskDefinitionAsync.
        /// </summary>
        public void RemoveTaskDefinition(TaskDefinitionId taskDefinitionId)
        {
            Task.Run(() =>
                RemoveTaskDefinitionAsync(taskDefinitionId)
            ).RunSync();
        }

        public async Task RemoveTaskDefinitionAsync(TaskDefinitionId taskDefinitionId)
        {
            // Deletes by key alone; an ID with no row makes the DELETE match nothing.
            await Qex.ReturnsNothing()
                .WithText("DELETE FROM [dbo].[TaskDefinitions] WHERE [ID] = @id")
                .AddIntParameter("@id", taskDefinitionId)
                .ExecuteAsync().ConfigureAwait(false);

            // Written after the delete has completed, and records the ID that was requested.
            await AuditLog.AddLogEntryAsync($"{AuditLogPrefix}Removed Task definition ID: {taskDefinitionId}").ConfigureAwait(false);
        }
        #endregion

        #region Update an existing Task Definition
        /// <summary>
        /// Blocking wrapper over UpdateTaskDefinitionAsync.
        /// </summary>
        public void UpdateTaskDefinition(TaskDefinitionData taskDefinitionData)
        {
            Task.Run(() =>
                UpdateTaskDefinitionAsync(taskDefinitionData)
            ).RunSync();
        }

        public async Task UpdateTaskDefinitionAsync(TaskDefinitionData taskDefinitionData)
        {
            // Overwrites every stored column of the row matching taskDefinitionData.Id with the
            // supplied values, so callers must pass a fully populated object; the key itself is
            // never changed.
            await Qex.ReturnsNothing()
                .WithText(
                "\r\n" +
                "UPDATE [dbo].[TaskDefinitions] \r\n" +
                "SET [Activity] = @activity\r\n" +
                "    , [Description] = @description\r\n" +
                "    , [ApplicationName] = @applicationName\r\n" +
                "    , [Is32Bit] = @is32Bit\r\n" +
                "    , [BaseExePath] = @baseExePath\r\n" +
                "    , [AgentWrapperExePath] = @agentWrapperExePath\r\n" +
                "    , [BaseLibraryPath] = @baseLibraryPath\r\n" +
                "    , [TaskLibraryFileLocation] = @taskLibraryFileLocation\r\n" +
                "    , [QueryForNumberOfInstances] = @queryForNumberOfInstances\r\n" +
                "    , [MaxNumberOfInstancesPerWorkspace] = @maxNumberOfInstancesPerWorkspace\r\n" +
                "    , [MaxNumberOfNewInstancesToSpawn] = @maxNumberOfNewInstancesToSpawn \r\n" +
                "    , [FailureAction] = @failureAction\r\n" +
                "    , [AvailableSlotChecksIgnoreOtherTaskTypes] = @availableSlotChecksIgnoreOtherTaskTypes\r\n" +
                "WHERE [ID] = @id\r\n")
                .AddIntParameter("@id", taskDefinitionData.Id)
                .AddStringParameter("@activity", taskDefinitionData.Activity)
                .AddStringParameter("@description", taskDefinitionData.Description)
                .AddStringParameter("@applicationName", taskDefinitionData.ApplicationName)
                .AddBoolParameter("@is32Bit", taskDefinitionData.Is32Bit)
                .AddIntParameter("@baseExePath", taskDefinitionData.BaseExePathId)
                .AddStringParameter("@agentWrapperExePath", taskDefinitionData.AgentWrapperExePath)
                .AddIntParameter("@baseLibraryPath", taskDefinitionData.BaseLibraryPathId)
                .AddStringParameter("@taskLibraryFileLocation", taskDefinitionData.TaskLibraryFileLocation)
                .AddBoolParameter("@queryForNumberOfInstances", taskDefinitionData.QueryForNumberOfInstances)
                .AddIntParameter("@maxNumberOfInstancesPerWorkspace", taskDefinitionData.MaxNumberOfInstancesPerWorkspace)
                .AddIntParameter("@maxNumberOfNewInstancesToSpawn", taskDefinitionData.MaxNumberOfNewInstancesToSpawn)
                .AddByteParameter("@failureAction", (byte)taskDefinitionData.FailureAction)
                .AddBoolParameter("@availableSlotChecksIgnoreOtherTaskTypes", taskDefinitionData.AvailableSlotChecksIgnoreOtherTaskTypes)
                .ExecuteAsync().ConfigureAwait(false);

            // The audit entry embeds the whole object's ToString() output, so it reflects the
            // values that were sent to the database.
            await AuditLog.AddLogEntryAsync($"{AuditLogPrefix}Updated Task definition to: {taskDefinitionData.ToString()}").ConfigureAwait(false);
        }
        #endregion
    }
}
