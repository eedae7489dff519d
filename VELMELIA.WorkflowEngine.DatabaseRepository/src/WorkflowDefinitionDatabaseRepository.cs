/*
 * Stores, reads, changes and deletes workflow definitions in the dbo.WorkflowDefinitions table
 * through the fluent QueryExecutor builder, and writes an audit entry after each insert, update or
 * delete. Each synchronous public method passes its async counterpart to Task.Run and RunSync, so
 * the SQL exists only in the async methods. Every read selects ID plus the shared column list and
 * turns each row into WorkflowDefinitionData through one parser that looks columns up by name.
 * Writes run their statement first and log second, so a statement that throws leaves no audit
 * entry.
 */
using VELMELIA.GenUtils.Extensions;
using VELMELIA.GenUtils.Sql;
using VELMELIA.WorkflowEngine.Common;
using VELMELIA.WorkflowEngine.Repository;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using System.Threading.Tasks;

namespace VELMELIA.WorkflowEngine.DatabaseRepository
{
    /// <summary>
    /// The constructor is internal, so only code in this assembly can create instances; callers use
    /// them through IWorkflowDefinitionRepository.
    /// </summary>
    internal sealed class WorkflowDefinitionDatabaseRepository : IWorkflowDefinitionRepository
    {
        /// <summary>
        /// Prepended to every audit message; an insert that returns ID 7 logs "[WorkflowDefinition]
        /// Added Workflow definition, ID: 7".
        /// </summary>
        private const string AuditLogPrefix = "[WorkflowDefinition] ";

        /// <summary>
        /// Used by the INSERT and by every SELECT. The INSERT's VALUES list follows this exact
        /// order and the parser reads these names, so adding, renaming or reordering a column means
        /// changing all three places together.
        /// </summary>
        private const string WorkflowDefinitionColumns = "[Name], [Description], [WorkflowVersion], [MaxNumberOfWorkflowsPerWorkspace], [TypeOfWorkflow], [TypeConfiguration], [IsBlocking]";

        /// <summary>
        /// Gets one entry after each insert, update and delete; reads write nothing to it.
        /// </summary>
        private readonly IAuditLogRepository AuditLog;

        private readonly QueryExecutor Qex;

        internal WorkflowDefinitionDatabaseRepository(
            QueryExecutor qex,
            IAuditLogRepository auditLogRepository)
        {
            Qex = qex;
            AuditLog = auditLogRepository;
        }

        /// <summary>
        /// Like the other synchronous members, this holds no query logic of its own and returns
        /// whatever the async version produces.
        /// </summary>
        public WorkflowDefinitionId AddWorkflowDefinition(WorkflowDefinitionData workflowDefinitionData)
        {
            return Task.Run(() => AddWorkflowDefinitionAsync(workflowDefinitionData)).RunSync();
        }

        public async Task<WorkflowDefinitionId> AddWorkflowDefinitionAsync(WorkflowDefinitionData workflowDefinitionData)
        {
            // OUTPUT Inserted.[ID] makes the INSERT return the new row's ID as a single value,
            // which ReturnsScalar<int> reads. TypeOfWorkflow is stored as a byte, so its enum
            // values must fit in 0 to 255.
            var id = await Qex.ReturnsScalar<int>()
                .WithText(
                $@"
INSERT INTO [dbo].[WorkflowDefinitions] ({WorkflowDefinitionColumns}) 
OUTPUT Inserted.[ID] 
VALUES (@name, @description, @workflowVersion, @maxNumberOfWorkflowsPerWorkspace, @typeOfWorkflow, @typeConfiguration, @isBlocking)
")
               .AddStringParameter("@name", workflowDefinitionData.Name)
               .AddStringParameter("@description", workflowDefinitionData.Description)
               .AddStringParameter("@workflowVersion", workflowDefinitionData.WorkflowVersion)
               .AddIntParameter("@maxNumberOfWorkflowsPerWorkspace", workflowDefinitionData.MaxNumberOfWorkflowsPerWorkspace)
               .AddByteParameter("@typeOfWorkflow", (byte)workflowDefinitionData.TypeOfWorkflow)
               .AddStringParameter("@typeConfiguration", workflowDefinitionData.TypeConfiguration.RawConfiguration)
               .AddBoolParameter("@isBlocking", workflowDefinitionData.IsBlocking)
               .ExecuteAsync()
               .ConfigureAwait(false);
            // Runs only after the INSERT has returned an ID, so the log message can name the new
            // row.
            await AuditLog.AddLogEntryAsync($"{AuditLogPrefix}Added Workflow definition, ID: {id}").ConfigureAwait(false);

            // Wraps the database-assigned int; the incoming data's own Id is not used by the
            // INSERT.
            return new WorkflowDefinitionId(id);
        }

        public WorkflowDefinitionData GetWorkflowDefinitionByNameAndVersion(string workflowName, string workflowVersion)
        {
            return Task.Run(() => GetWorkflowDefinitionByNameAndVersionAsync(workflowName, workflowVersion)).RunSync();
        }

        public async Task<WorkflowDefinitionData> GetWorkflowDefinitionByNameAndVersionAsync(string workflowName, string workflowVersion)
        {
            // Filters on Name and WorkflowVersion together, so among several versions of one name
            // only the row with that version is parsed.
            return await Qex.ReturnsScalar<WorkflowDefinitionData>(ParseWorkflowDefinitionData)
                .WithText(
@$"
SELECT [ID], {WorkflowDefinitionColumns}
FROM [dbo].[WorkflowDefinitions] 
WHERE [Name] = @workflowName AND [WorkflowVersion] = @workflowVersion
")
               .AddStringParameter("@workflowName", workflowName)
               .AddStringParameter("@workflowVersion", workflowVersion)
               .ExecuteAsync()
               .ConfigureAwait(false);
        }

        public ICollection<WorkflowDefinitionData> GetWorkflowDefinitions()
        {
            return Task.Run(GetWorkflowDefinitionsAsync).RunSync();
        }

        public ICollection<WorkflowDefinitionData> GetWorkflowDefinitions(IEnumerable<WorkflowDefinitionId> workflowDefinitionIds)
        {
            return Task.Run(() => GetWorkflowDefinitionsAsync(workflowDefinitionIds)).RunSync();
        }

        public async Task<ICollection<WorkflowDefinitionData>> GetWorkflowDefinitionsAsync()
        {
            // No WHERE or ORDER BY, so this returns every definition in whatever order the
            // database produces.
            return await Qex.ReturnsCollection(ParseWorkflowDefinitionData)
                .WithText($"SELECT [ID], {WorkflowDefinitionColumns} FROM [dbo].[WorkflowDefinitions]")
               .ExecuteAsync()
               .ConfigureAwait(false);
        }

        public async Task<ICollection<WorkflowDefinitionData>> GetWorkflowDefinitionsAsync(IEnumerable<WorkflowDefinitionId> workflowDefinitionIds)
        {
            // The ID list goes in as a list parameter that the query joins on its Value column.
            // IDs with no matching row simply drop out, and an ID listed twice returns its row
            // twice. The sequence is enumerated twice: once for the parameter and once for the row
            // estimate.
            return await Qex.ReturnsCollection(ParseWorkflowDefinitionData)
                .WithText(
$@"
SELECT [ID], {WorkflowDefinitionColumns} 
FROM [dbo].[WorkflowDefinitions] wfd
JOIN @idList ids ON ids.[Value] = wfd.[ID]
")
               .AddIntListParameter("@idList", workflowDefinitionIds.Select(x => (int)x))
               .WithEstimatedNumberReturnedRows(workflowDefinitionIds.Count())
               .ExecuteAsync()
               .ConfigureAwait(false);
        }

        public ICollection<WorkflowDefinitionData> GetWorkflowDefinitionsByName(string workflowName)
        {
            return Task.Run(() => GetWorkflowDefinitionsByNameAsync(workflowName)).RunSync();
        }

        public async Task<ICollection<WorkflowDefinitionData>> GetWorkflowDefinitionsByNameAsync(string workflowName)
        {
            // Returns every version stored under the given name, in database order.
            return await Qex.ReturnsCollection<WorkflowDefinitionData>(ParseWorkflowDefinitionData)
                .WithText(
@$"
SELECT [ID], {WorkflowDefinitionColumns}
FROM [dbo].[WorkflowDefinitions] 
WHERE [Name] = @workflowName
")
               .AddStringParameter("@workflowName", workflowName)
               .ExecuteAsync()
               .ConfigureAwait(false);
        }

        public void RemoveWorkflowDefinition(WorkflowDefinitionId workflowDefinitionId)
        {
            Task.Run(() => RemoveWorkflowDefinitionAsync(workflowDefinitionId)).RunSync();
        }

        public async Task RemoveWorkflowDefinitionAsync(WorkflowDefinitionId workflowDefinitionId)
        {
            // A DELETE that matches no row does not fail, so the audit entry below is written even
            // when nothing was removed.
            await Qex.ReturnsNothing()
                .WithText("DELETE FROM [dbo].[WorkflowDefinitions] WHERE [ID] = @id")
               .AddIntParameter("@id", (int)workflowDefinitionId)
               .ExecuteAsync()
               .ConfigureAwait(false);
            // The ID is inserted into the message through its string conversion.
            await AuditLog.AddLogEntryAsync($"{AuditLogPrefix}Removed Workflow definition ID: {workflowDefinitionId}").ConfigureAwait(false);
        }

        public void UpdateWorkflowDefinition(WorkflowDefinitionData workflowDefinitionData)
        {
            Task.Run(() => UpdateWorkflowDefinitionAsync(workflowDefinitionData)).RunSync();
        }

        public async Task UpdateWorkflowDefinitionAsync(WorkflowDefinitionData workflowDefinitionData)
        {
            // Matches on the data's Id. WorkflowVersion is not in the SET list, so the stored
            // version stays the same whatever version the data object holds.
            await Qex.ReturnsNothing()
                .WithText(
@$"
UPDATE [dbo].[WorkflowDefinitions] 
SET [Name] = @name, [Description] = @description, [MaxNumberOfWorkflowsPerWorkspace] = @maxNumberOfWorkflowsPerWorkspace, [TypeOfWorkflow] = @typeOfWorkflow, [TypeConfiguration] = @typeConfiguration, [IsBlocking] = @isBlocking
WHERE [ID] = @id
")
               .AddIntParameter("@id", (int)workflowDefinitionData.Id)
               .AddStringParameter("@name", workflowDefinitionData.Name)
               .AddStringParameter("@description", workflowDefinitionData.Description)
               .AddIntParameter("@maxNumberOfWorkflowsPerWorkspace", workflowDefinitionData.MaxNumberOfWorkflowsPerWorkspace)
               .AddByteParameter("@typeOfWorkflow", (byte)workflowDefinitionData.TypeOfWorkflow)
               .AddStringParameter("@typeConfiguration", workflowDefinitionData.TypeConfiguration.RawConfiguration)
               .AddBoolParameter("@isBlocking", workflowDefinitionData.IsBlocking)
               .ExecuteAsync()
               .ConfigureAwait(false);
            // Logs the whole object through its string form, not only its ID.
            await AuditLog.AddLogEntryAsync($"{AuditLogPrefix}Updated Workflow definition to: {workflowDefinitionData}").ConfigureAwait(false);
        }

        /// <summary>
        /// Reads columns by name rather than position, so it works with any SELECT that includes ID
        /// and the names in WorkflowDefinitionColumns.
        /// </summary>
        private static WorkflowDefinitionData ParseWorkflowDefinitionData(DbDataReader r)
        {
            var id = new WorkflowDefinitionId(r.GetInt32("ID"));

            string name = r.GetString("Name");
            string description = r.GetString("Description");
            string workflowVersion = r.GetString("WorkflowVersion");
            int maxNumberOfWorkflowsPerWorkspace = r.GetInt32("MaxNumberOfWorkflowsPerWorkspace");
            // The byte is cast to the enum without a range check; a stored value with no matching
            // member still becomes that numeric enum value.
            WorkflowType typeOfWorkflow = (WorkflowType)r.GetByte("TypeOfWorkflow");
            // Reads the same raw text that the writes take from TypeConfiguration.RawConfiguration
            // and passes it to the constructor.
            string rawMachineConfiguration = r.GetString("TypeConfiguration");
            bool isBlocking = r.GetBoolean("IsBlocking");

            return new WorkflowDefinitionData(
                id,
                name,
                description,
                workflowVersion,
                maxNumberOfWorkflowsPerWorkspace,
                typeOfWorkflow,
                rawMachineConfiguration,
                isBlocking);
        }
    }
}
