using System;
using System.Linq;
using Moq;
using VELMELIA.WorkflowEngine.Api;
using VELMELIA.WorkflowEngine.Common;
using Xunit;

namespace VELMELIA.WorkflowEngine.Api.Tests
{
    public class JobsAndDevToolsTests
    {
        [Fact]
        public void ActiveJobsManagerWritesStatusesAndWrapsRepositoryFailures()
        {
            var engine = new EngineFake();
            var jobs = engine.Manager().GetActiveJobsManager();

            // A new workflow is Queued. Retry moves it to InProgress, and Cancel moves it to
            // Cancelled.
            var id = jobs.StartWorkflow(new ActiveWorkflowData(EngineFake.Root, "case-1", "{}"));
            Assert.Equal(WorkflowStatus.Queued, engine.Workflows.Single().Status);
            jobs.RetryWorkflow(id);
            Assert.Equal(WorkflowStatus.InProgress, engine.Workflows.Single().Status);
            jobs.CancelWorkflow(id);
            Assert.Equal(WorkflowStatus.Cancelled, engine.Workflows.Single().Status);

            // The setup is replaced after the manager exists, which works because it holds the
            // same mock.
            engine.WorkflowRepo.Setup(x => x.GetWorkspacesWithWork()).Throws(new InvalidOperationException("db down"));
            // The repository error is wrapped with a fixed message, and the original is kept as
            // InnerException.
            var failure = Assert.Throws<WorkflowRepositoryException>(() => jobs.GetWorkspacesWithWork());
            Assert.Equal("Error reading workspaces with work queued", failure.Message);
            Assert.Equal("db down", failure.InnerException.Message);
        }

        [Fact]
        public void DevExecutorStepsThroughTheWorkflowAndItsChildWorkflow()
        {
            var engine = new EngineFake();
            var manager = engine.Manager();
            var info = manager.GetEnvironmentManager().GetWorkflowInfo(EngineFake.Root);
            var executor = manager.GetDevTools().GetWorkflowExecutor(info);

            var rootId = executor.StartNewWorkflow("case-1", "{}");
            // The first step runs task 10 of the root workflow.
            var first = executor.StartNextStep();
            Assert.Equal(TaskWorkStatus.InProgress, first.Status);
            executor.CompleteCurrentTask();

            // Step 2 is a workflow step. Starting it adds child workflow 2 under the root, and
            // that child runs task 11.
            var second = executor.StartNextStep();
            var child = engine.Workflows.Single(x => x.Id != rootId);
            Assert.Equal(rootId, child.ParentWorkflowId);
            Assert.Equal(child.Id, engine.Tasks.Last().ParentWorkflowId);
            Assert.Equal(11, (int)engine.Tasks.Last().TaskDefinitionId);

            // Failing marks the current instance Failed. RetryCurrentStep then makes a new
            // instance for the same task.
            executor.FailCurrentTaskInstance();
            Assert.Equal(TaskWorkStatus.Failed, engine.InstanceStatus[(int)second.Id]);
            var retry = executor.RetryCurrentStep();
            executor.CompleteCurrentTask();

            Assert.Equal(TaskWorkStatus.Completed, engine.InstanceStatus[(int)retry.Id]);
            // Completing the child's only task completes the child and then the root.
            Assert.All(engine.Workflows, x => Assert.Equal(WorkflowStatus.Completed, x.Status));
            Assert.Null(executor.StartNextStep());
        }

        [Fact]
        public void DevExecutorPicksUpAWorkflowStartedEarlier()
        {
            var engine = new EngineFake();
            var manager = engine.Manager();
            var info = manager.GetEnvironmentManager().GetWorkflowInfo(EngineFake.Root);
            var earlier = manager.GetDevTools().GetWorkflowExecutor(info);
            var rootId = earlier.StartNewWorkflow("case-1", "{}");
            earlier.StartNextStep();
            earlier.CompleteCurrentTask();
            var running = earlier.StartNextStep();

            var executor = manager.GetDevTools().GetWorkflowExecutor(info);
            // A second executor rebuilds its position from the stored workflow, tasks and
            // instances.
            var statuses = executor.InitializeForExistingWorkflow(engine.Workflows.Single(x => x.Id == rootId));

            // The child's step is listed after the workflow step that started it.
            Assert.Equal(new[] { "Extract", "Indexing", "Index" }, statuses.Select(x => x.Activity));
            Assert.Equal(new[] { true, false, false }, statuses.Select(x => x.IsCompleted));
            // "Indexing" stays in progress while its child workflow runs.
            Assert.Equal(new[] { "Completed", "In Progress", "In Progress" }, statuses.Select(x => x.Status));
            Assert.Equal(rootId, executor.RootActiveWorkflowId);

            executor.CompleteCurrentTask();
            Assert.Equal(TaskWorkStatus.Completed, engine.InstanceStatus[(int)running.Id]);
            Assert.All(engine.Workflows, x => Assert.Equal(WorkflowStatus.Completed, x.Status));
            Assert.Null(executor.StartNextStep());
        }
    }
}
