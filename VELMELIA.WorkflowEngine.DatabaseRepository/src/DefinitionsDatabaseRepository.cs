/*
 * Gives access to the definition repositories and offers two reads. One is a recursive SQL query
 * that flattens a workflow's steps, including the steps of nested workflows, into a single ordered
 * list. The other loads all workflow and task definitions, steps, base library paths and agent
 * versions into one read-only configuration object. The agent version repository is passed in by
 * the caller rather than created here.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data.Common;
using System.Linq;
using System.Threading.Tasks;
using VELMELIA.GenUtils.Extensions;
using VELMELIA.GenUtils.Sql;
using VELMELIA.WorkflowEngine.Common;
using VELMELIA.WorkflowEngine.Repository;

namespace VELMELIA.WorkflowEngine.DatabaseRepository
{
    internal sealed class DefinitionsDatabaseRepository : IDefinitionsRepository
    {
        /// <summary>
        /// The anchor part selects the direct steps of the requested workflow and gives each a key
        /// made of its sequence padded to two digits. The recursive part treats each workflow-type
        /// step's StepDefinitionId as a workflow definition id and appends that workflow's steps,
        /// extending the parent key with "-" and the padded sequence. For example, sequence 3
        /// holding a sub-workflow with sequences 1 and 2 yields "03", "03-01", "03-02". Sorting
        /// these string keys puts children right after their parent. StepName is the task's
        /// Activity for task steps and the workflow's Name otherwise.
        /// </summary>
        private const string AllStepsForWorkflowSql =
@"
;WITH WfHier AS
(
    SELECT WFS.[WorkflowDefinitionId], WFS.[Sequence], WFS.[StepDefinitionId], WFS.[IsBlocking], WFS.[IsWorkflowStep]
        , CAST(FORMAT([Sequence], 'D2') as VARCHAR(100)) AS [StepOrder]
    FROM [dbo].[WorkflowSteps] WFS
        JOIN [dbo].[WorkflowDefinitions] WFD ON WFS.[WorkflowDefinitionId] = WFD.[ID] 
    WHERE WFD.[Id] = @workflowDefinitionId
    UNION ALL
    SELECT WFS.[WorkflowDefinitionId], WFS.[Sequence], WFS.[StepDefinitionId], WFS.[IsBlocking], WFS.[IsWorkflowStep]
        ,CAST(CONCAT(
            CAST(WFH.[StepOrder] as VARCHAR(20)), 
            '-', 
			FORMAT(WFS.[Sequence], 'D2')
            ) AS VARCHAR(100)) AS [StepOrder]
    FROM [dbo].[WorkflowSteps] WFS
    JOIN WfHier WFH ON WFS.[WorkflowDefinitionId] = WFH.[StepDefinitionId] AND WFH.[IsWorkflowStep]=1
)
SELECT WFH.[WorkflowDefinitionId], WFH.[Sequence], WFH.[StepDefinitionId], WFH.[IsBlocking], WFH.[IsWorkflowStep], WFH.[StepOrder],
    CASE WHEN WFH.[IsWorkflowStep] = 0 THEN TD.[Activity]
	     ELSE WFD.[Name]
    END AS [StepName]
FROM WfHier WFH
    LEFT JOIN [dbo].[TaskDefinitions] TD ON WFH.[StepDefinitionId] = TD.[ID]
	LEFT JOIN [dbo].[WorkflowDefinitions] WFD ON WFH.[StepDefinitionId] = WFD.[ID]
ORDER BY WFH.[StepOrder]
";

        /// <summary>
        /// Kept only for the step query below; the sub-repositories receive their own reference to
        /// the executor.
        /// </summary>
        private readonly QueryExecutor Qex;

        internal DefinitionsDatabaseRepository(QueryExecutor qex, IAgentApplicationVersionRepository agentApplicationVersionRepository, IAuditLogRepository auditLogRepository)
        {
            Qex = qex;

            BaseAgentLibraryPaths = new BaseAgentLibraryPathsDatabaseRepository(qex, auditLogRepository);
            TaskDefinitions = new TaskDefinitionDatabaseRepository(qex, auditLogRepository);
            WorkflowDefinitions = new WorkflowDefinitionDatabaseRepository(qex, auditLogRepository);
            WorkflowSteps = new WorkflowStepsDatabaseRepository(qex, auditLogRepository);
            AgentApplicationVersions = agentApplicationVersionRepository;
        }

        public IAgentApplicationVersionRepository AgentApplicationVersions { get; }

        public IBaseAgentLibraryPathsRepository BaseAgentLibraryPaths { get; }

        public ITaskDefinitionRepository TaskDefinitions { get; }

        public IWorkflowDefinitionRepository WorkflowDefinitions { get; }

        public IWorkflowStepsRepository WorkflowSteps { get; }

        public IList<WorkflowStepInfo> GetAllStepsForWorkflowInOrder(WorkflowDefinitionId workflowDefinitionId)
        {
            // The typed id is cast to int for the SQL parameter; each result row is mapped by
            // ParseWorkflowStepInfo.
            return Qex.ReturnsCollection(ParseWorkflowStepInfo).WithText(AllStepsForWorkflowSql)
                .AddIntParameter("@workflowDefinitionId", (int)workflowDefinitionId).Execute();
        }

        public async Task<IList<WorkflowStepInfo>> GetAllStepsForWorkflowInOrderAsync(WorkflowDefinitionId workflowDefinitionId)
        {
            // Runs the same query and row mapping as the synchronous version, but through
            // ExecuteAsync.
            return await Qex.ReturnsCollection(ParseWorkflowStepInfo).WithText(AllStepsForWorkflowSql)
                .AddIntParameter("@workflowDefinitionId", (int)workflowDefinitionId).ExecuteAsync();
        }

        public DefinitionConfiguration GetDefinitions()
        {
            // Runs the async load on a pool thread and blocks on the result through RunSync.
            return Task.Run(GetDefinitionsAsync).RunSync();
        }

        /// <summary>
        /// The five reads are awaited one after another, not in parallel. Each result is copied
        /// with ToList and wrapped in a ReadOnlyCollection, so the returned configuration does not
        /// change with the source collections and cannot be changed through these wrappers.
        /// </summary>
        public async Task<DefinitionConfiguration> GetDefinitionsAsync()
        {
            // Now get all the definitions into a DefinitionConnfiguration from the database.
            ICollection<WorkflowDefinitionData> allWorkflowDefinitions = await WorkflowDefinitions.GetWorkflowDefinitionsAsync().ConfigureAwait(false);
            ICollection<TaskDefinitionData> allTaskDefinitions = await TaskDefinitions.GetTaskDefinitionsAsync().ConfigureAwait(false);
            ICollection<WorkflowStepsData> allWorkflowSteps = await WorkflowSteps.GetAllWorkflowStepsAsync().ConfigureAwait(false);
            ICollection<BaseAgentLibraryPath> allBasePaths = await BaseAgentLibraryPaths.GetAllBasePathsAsync().ConfigureAwait(false);
            ICollection<AgentApplicationVersionData> agentApplicationVersions = await AgentApplicationVersions.GetApplicationVersionsAsync().ConfigureAwait(false);

            return new DefinitionConfiguration(
                new ReadOnlyCollection<WorkflowDefinitionData>(allWorkflowDefinitions.ToList()), new ReadOnlyCollection<TaskDefinitionData>(allTaskDefinitions.ToList()),
                new ReadOnlyCollection<WorkflowStepsData>(allWorkflowSteps.ToList()), new ReadOnlyCollection<BaseAgentLibraryPath>(allBasePaths.ToList()),
                new ReadOnlyCollection<AgentApplicationVersionData>(agentApplicationVersions.ToList()));
        }

        /// <summary>
        /// Reads columns by their aliases in the step query, so renaming a column there means
        /// changing it here too. StepKey carries the dotted-dash order path, such as "03-01".
        /// </summary>
        private static WorkflowStepInfo ParseWorkflowStepInfo(DbDataReader r)
        {
            return new WorkflowStepInfo()
            {
                ParentWorkflowDefinitionId = new WorkflowDefinitionId(r.GetInt32("WorkflowDefinitionId")),
                Sequence = new StepSequence(r.GetInt32("Sequence")),
                StepDefinitionId = new StepDefinitionId(r.GetInt32("StepDefinitionId")),
                IsBlocking = r.GetBoolean("IsBlocking"),
                IsWorkflowStep = r.GetBoolean("IsWorkflowStep"),
                StepKey = r.GetString("StepOrder"),
                StepName = r.GetString("StepName")
            };
        }
    }
}
