/*
 * Groups the workflow, task and task-instance history repositories behind one object, each built
 * over the same query executor. None of them receives the audit log repository.
 */
using VELMELIA.GenUtils.Sql;
using VELMELIA.WorkflowEngine.Repository;

namespace VELMELIA.WorkflowEngine.DatabaseRepository
{
    internal sealed class HistoryDatabaseRepository : IHistoryRepository
    {
        internal HistoryDatabaseRepository(QueryExecutor qex)
        {
            WorkflowHistory = new WorkflowHistoryDatabaseRepository(qex);
            TaskHistory = new TaskHistoryDatabaseRepository(qex);
            TaskInstanceHistory = new TaskInstanceHistoryDatabaseRepository(qex);
        }

        public ITaskHistoryRepository TaskHistory { get; }

        public ITaskInstanceHistoryRepository TaskInstanceHistory { get; }

        public IWorkflowHistoryRepository WorkflowHistory { get; }
    }
}
