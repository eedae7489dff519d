using System;
using System.Collections.Generic;
using System.Linq;
using Moq;
using VELMELIA.WorkflowEngine.Common;
using VELMELIA.WorkflowEngine.Repository;

namespace VELMELIA.WorkflowEngine.Api.Tests
{
    /// <summary>
    /// Repositories kept in lists, standing where the SQL Server repositories of 051 would be.
    /// Workflow 1 runs task 10 (step 1), then child workflow 2 (step 2), which runs task 11.
    /// </summary>
    internal sealed class EngineFake
    {
        /// <summary>
        /// The lists stand in for tables. IDs are Count + 1, so the first row gets 1, because 0 is
        /// NoId and is rejected by the ID types.
        /// </summary>
        public readonly List<ActiveWorkflowData> Workflows = new List<ActiveWorkflowData>();
        public readonly List<ActiveTaskData> Tasks = new List<ActiveTaskData>();
        /// <summary>
        /// Task instances are kept as two dictionaries keyed by the int instance ID, one for status
        /// and one for the parent task.
        /// </summary>
        public readonly Dictionary<int, TaskWorkStatus> InstanceStatus = new Dictionary<int, TaskWorkStatus>();
        public readonly Dictionary<int, TaskId> InstanceParent = new Dictionary<int, TaskId>();
        public readonly Mock<IActiveWorkflowRepository> WorkflowRepo = new Mock<IActiveWorkflowRepository>();
        public readonly Mock<IRepositoryProvider> Provider = new Mock<IRepositoryProvider>();

        public static readonly WorkflowDefinitionId Root = new WorkflowDefinitionId(1);
        private static readonly WorkflowDefinitionId Child = new WorkflowDefinitionId(2);
        private static readonly AgentApplicationVersionData Version = new AgentApplicationVersionData(new AgentApplicationVersionId(5), "Agent", "1.0", true);

        public EngineFake()
        {
            // Step 2 is a workflow step whose StepDefinitionId 2 equals the Child definition ID.
            // The child's own step follows in the same list with key "2-1".
            var steps = new List<WorkflowStepInfo>
            {
                new WorkflowStepInfo { ParentWorkflowDefinitionId = Root, Sequence = new StepSequence(1), StepDefinitionId = new StepDefinitionId(10), StepKey = "1", StepName = "Extract" },
                new WorkflowStepInfo { ParentWorkflowDefinitionId = Root, Sequence = new StepSequence(2), StepDefinitionId = new StepDefinitionId(2), StepKey = "2", StepName = "Indexing", IsWorkflowStep = true },
                new WorkflowStepInfo { ParentWorkflowDefinitionId = Child, Sequence = new StepSequence(1), StepDefinitionId = new StepDefinitionId(11), StepKey = "2-1", StepName = "Index" },
            };
            var definitions = new Mock<IDefinitionsRepository>();
            // Only Root is set up. Its list already carries the child workflow's step, so no
            // separate setup for Child is needed.
            definitions.Setup(x => x.GetAllStepsForWorkflowInOrder(Root)).Returns(steps);
            var taskDefinitions = new Mock<ITaskDefinitionRepository>();
            // Returns one definition per requested ID, named "Task" plus the ID, with fixed values
            // for everything else.
            taskDefinitions.Setup(x => x.GetTaskDefinitions(It.IsAny<IEnumerable<TaskDefinitionId>>()))
                           .Returns<IEnumerable<TaskDefinitionId>>(ids => ids.Select(id => new TaskDefinitionData(id, "Task" + (int)id, "", "Agent", false, BaseAgentLibraryPathId.EmptyPathId, "",
                                                                                                                    BaseAgentLibraryPathId.EmptyPathId, "task.dll", false, 1, 1, FailedTaskAction.Retry, false)).ToList());
            var workflowDefinitions = new Mock<IWorkflowDefinitionRepository>();
            // Distinct so a definition ID asked for twice still yields one definition.
            workflowDefinitions.Setup(x => x.GetWorkflowDefinitions(It.IsAny<IEnumerable<WorkflowDefinitionId>>()))
                               .Returns<IEnumerable<WorkflowDefinitionId>>(ids => ids.Distinct().Select(id => new WorkflowDefinitionData(id, "Flow" + (int)id, "", "1", 1, WorkflowType.UserInitiated, "", false)).ToList());
            definitions.Setup(x => x.TaskDefinitions).Returns(taskDefinitions.Object);
            definitions.Setup(x => x.WorkflowDefinitions).Returns(workflowDefinitions.Object);
            var versions = new Mock<IAgentApplicationVersionRepository>();
            versions.Setup(x => x.GetApplicationVersions()).Returns(new List<AgentApplicationVersionData> { Version });
            var configuration = new Mock<IConfigurationRepository>();
            configuration.Setup(x => x.DefinitionsRepository).Returns(definitions.Object);
            configuration.Setup(x => x.AgentApplicationVersionRepository).Returns(versions.Object);

            WorkflowRepo.Setup(x => x.AddWorkflow(It.IsAny<ActiveWorkflowData>())).Returns<ActiveWorkflowData>(w =>
            {
                var id = new WorkflowId(Workflows.Count + 1);
                // The incoming data has no ID yet, so it is rebuilt with the assigned one and all
                // other fields are kept.
                Workflows.Add(new ActiveWorkflowData(id, w.WorkflowDefinitionId, w.WorkflowStep, w.Workspace, w.Priority, w.TaskInformation, w.Status, w.CurrentExecutingStep,
                                                     w.ProgressInfo, w.ParentWorkflowId, w.StartTime, w.LastUpdate, w.ApplicationVersions));
                return id;
            });
            WorkflowRepo.Setup(x => x.GetWorkflow(It.IsAny<WorkflowId>())).Returns<WorkflowId>(id => Workflows.Single(x => x.Id == id));
            WorkflowRepo.Setup(x => x.UpdateWorkflowStatus(It.IsAny<WorkflowId>(), It.IsAny<WorkflowStatus>()))
                        .Callback<WorkflowId, WorkflowStatus>((id, status) => Workflows.Single(x => x.Id == id).Status = status);
            // Returns every workflow in insertion order regardless of the ID asked for. This only
            // holds because the fake ever holds a single root and its child.
            WorkflowRepo.Setup(x => x.GetDescendentWorkflowsInOrder(It.IsAny<WorkflowId>())).Returns(() => Workflows.ToList());

            var taskRepo = new Mock<IActiveTaskRepository>();
            taskRepo.Setup(x => x.AddTask(It.IsAny<ActiveTaskData>())).Returns<ActiveTaskData>(t =>
            {
                var id = new TaskId(Tasks.Count + 1);
                // Rebuilt with the assigned ID. Fields the engine does not set here get fixed
                // values.
                Tasks.Add(new ActiveTaskData(id, t.TaskDefinitionId, t.ParentWorkflowId, t.WorkflowStep, t.Workspace, "", t.StartTime, t.LastUpdate, t.Status, "", 1, 0, t.Priority, t.TaskInformation, t.VersionData));
                return id;
            });
            taskRepo.Setup(x => x.GetTaskData(It.IsAny<TaskId>())).Returns<TaskId>(id => Tasks.Single(x => x.Id == id));
            taskRepo.Setup(x => x.UpdateTaskStatus(It.IsAny<TaskId>(), It.IsAny<TaskWorkStatus>(), It.IsAny<string>()))
                    .Callback<TaskId, TaskWorkStatus, string>((id, status, comment) => Tasks.Single(x => x.Id == id).Status = status);
            // A task is a child when its parent workflow is any of the given workflows.
            taskRepo.Setup(x => x.GetChildTasks(It.IsAny<IEnumerable<ActiveWorkflowData>>()))
                    .Returns<IEnumerable<ActiveWorkflowData>>(wfs => Tasks.Where(t => wfs.Any(w => w.Id == t.ParentWorkflowId)).ToList());

            var instanceRepo = new Mock<IActiveTaskInstanceRepository>();
            instanceRepo.Setup(x => x.AddTaskInstance(It.IsAny<ActiveTaskInstanceData>())).Returns<ActiveTaskInstanceData>(ti =>
            {
                // Count + 1 stays unique only because entries are never removed.
                var id = InstanceStatus.Count + 1;
                InstanceStatus[id] = ti.Status;
                InstanceParent[id] = ti.ParentTaskId;
                return new TaskInstanceId(id);
            });
            instanceRepo.Setup(x => x.GetTaskInstanceData(It.IsAny<TaskInstanceId>()))
                        .Returns<TaskInstanceId>(id => new ActiveTaskInstanceData(InstanceParent[id]) { Id = id, Status = InstanceStatus[id] });
            instanceRepo.Setup(x => x.GetChildTaskInstances(It.IsAny<TaskId>()))
                        .Returns<TaskId>(taskId => InstanceParent.Where(x => x.Value == taskId).Select(x => new ActiveTaskInstanceData(taskId) { Id = new TaskInstanceId(x.Key) }).ToList());
            instanceRepo.Setup(x => x.UpdateTaskInstanceStatus(It.IsAny<TaskInstanceId>(), It.IsAny<TaskWorkStatus>(), It.IsAny<string>()))
                        .Callback<TaskInstanceId, TaskWorkStatus, string>((id, status, comment) => InstanceStatus[(int)id] = status);

            var jobs = new Mock<IJobsRepository>();
            jobs.Setup(x => x.Workflows).Returns(WorkflowRepo.Object);
            jobs.Setup(x => x.Tasks).Returns(taskRepo.Object);
            jobs.Setup(x => x.TaskInstances).Returns(instanceRepo.Object);
            Provider.Setup(x => x.JobsRepository).Returns(jobs.Object);
            Provider.Setup(x => x.ConfigurationRepository).Returns(configuration.Object);
        }

        /// <summary>
        /// Each call builds a new manager over the same repositories, so several managers see one
        /// shared state.
        /// </summary>
        public IWorkflowEngineManager Manager() => new WorkflowEngineManager(Provider.Object, new DependencyFactory());
    }
}
