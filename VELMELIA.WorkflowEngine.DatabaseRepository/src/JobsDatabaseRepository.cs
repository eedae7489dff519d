/*
 * Groups the repositories for active workflows, tasks, task instances and workspace holds, plus
 * the history group, behind one object. All of them are created up front over a shared query
 * executor. Tasks, workflows and workspace holds get the audit log; task instances and history do
 * not.
 */
using VELMELIA.GenUtils.Sql;
using VELMELIA.WorkflowEngine.Repository;

namespace VELMELIA.WorkflowEngine.DatabaseRepository
{
    internal sealed class JobsDatabaseRepository : IJobsRepository
    {
        internal JobsDatabaseRepository(QueryExecutor qex, IAuditLogRepository auditLogRepository)
        {
            TaskInstances = new ActiveTaskInstanceDatabaseRepository(qex);
            Tasks = new ActiveTaskDatabaseRepository(qex, auditLogRepository);
            Workflows = new ActiveWorkflowDatabaseRepository(qex, auditLogRepository);
            WorkspaceHolds = new WorkspaceHoldDatabaseRepository(qex, auditLogRepository);
            // History builds its own three sub-repositories over the same executor.
            History = new HistoryDatabaseRepository(qex);
        }

        public IHistoryRepository History { get; }

        public IActiveTaskInstanceRepository TaskInstances { get; }

        public IActiveTaskRepository Tasks { get; }

        public IActiveWorkflowRepository Workflows { get; }

        public IWorkspaceHoldRepository WorkspaceHolds { get; }
    }
}
