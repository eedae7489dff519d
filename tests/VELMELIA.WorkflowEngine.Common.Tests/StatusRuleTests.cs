using System;
using System.Collections.Generic;
using System.Linq;
using VELMELIA.WorkflowEngine.Common;
using Xunit;

namespace VELMELIA.WorkflowEngine.Common.Tests
{
    /// <summary>
    /// Tests of how the step walk and the status properties of the common data classes decide what
    /// runs next.
    /// </summary>
    public class StatusRuleTests
    {
        private static readonly WorkflowDefinitionId Flow = new WorkflowDefinitionId(1);

        // Steps of workflow 1: 1 blocking task, 2 and 3 concurrent tasks, 4 a child workflow, 5 a task.
        private static DefinitionConfiguration Definitions() => new DefinitionConfiguration(
            new List<WorkflowDefinitionData>(), new List<TaskDefinitionData>(),
            new List<WorkflowStepsData>
            {
                new WorkflowStepsData(Flow, new StepSequence(3), new StepDefinitionId(12), false, false),
                new WorkflowStepsData(Flow, new StepSequence(1), new StepDefinitionId(10), true, false),
                new WorkflowStepsData(Flow, new StepSequence(2), new StepDefinitionId(11), false, false),
                new WorkflowStepsData(Flow, new StepSequence(4), new StepDefinitionId(2), false, true),
                new WorkflowStepsData(Flow, new StepSequence(5), new StepDefinitionId(13), false, false),
                new WorkflowStepsData(new WorkflowDefinitionId(2), new StepSequence(1), new StepDefinitionId(14), false, false),
            },
            new List<BaseAgentLibraryPath>(), new List<AgentApplicationVersionData>());

        /// <summary>
        /// Builds a task of workflow 1 whose definition id is 10 + step - 1, matching the step
        /// table above (step 1 gives 10, step 3 gives 12). minutesAgo sets the later timestamp
        /// back, which is what the tests vary to make one task of a step newer than another.
        /// </summary>
        private static ActiveTaskData Task(int id, int step, TaskWorkStatus status, int minutesAgo) =>
            new ActiveTaskData(new TaskId(id), new TaskDefinitionId(10 + step - 1), new WorkflowId(1), new StepSequence(step), "ws", "", DateTime.UtcNow,
                               DateTime.UtcNow.AddMinutes(-minutesAgo), status, "", 1, 0, 1, "", Version);

        private static readonly AgentApplicationVersionData Version = new AgentApplicationVersionData(new AgentApplicationVersionId(1), "Agent", "1.0", true);

        [Fact]
        public void LatestUncompletedStepFollowsTheNewestTaskOfEachStep()
        {
            var definitions = Definitions();
            var none = new List<ActiveWorkflowData>();

            // With no tasks and no child workflows the walk starts at step 1.
            Assert.Equal(1, (int)definitions.GetLatestUncompletedWorkflowStep(Flow, none, new List<ActiveTaskData>()).Sequence);

            // Step 1 failed, then a retry completed: the walk moves on to step 2, which has no task yet.
            var tasks = new List<ActiveTaskData> { Task(1, 1, TaskWorkStatus.Failed, 10), Task(2, 1, TaskWorkStatus.Completed, 1) };
            Assert.Equal(2, (int)definitions.GetLatestUncompletedWorkflowStep(Flow, none, tasks).Sequence);

            // Newest task of step 1 failed: step 1 stays current.
            tasks = new List<ActiveTaskData> { Task(1, 1, TaskWorkStatus.Completed, 10), Task(2, 1, TaskWorkStatus.Failed, 1) };
            Assert.Equal(1, (int)definitions.GetLatestUncompletedWorkflowStep(Flow, none, tasks).Sequence);

            // Tasks 1-3 done; the child workflow of step 4 was cancelled, so step 4 stays current.
            tasks = new List<ActiveTaskData> { Task(1, 1, TaskWorkStatus.Completed, 3), Task(2, 2, TaskWorkStatus.Completed, 2), Task(3, 3, TaskWorkStatus.Completed, 1) };
            var cancelledChild = new ActiveWorkflowData(new WorkflowId(9), new WorkflowDefinitionId(2), new StepSequence(4), "ws", 1, "", WorkflowStatus.Cancelled,
                                                        StepSequence.NotAStep, "", new WorkflowId(1), DateTime.UtcNow, DateTime.UtcNow, null);
            Assert.Equal(4, (int)definitions.GetLatestUncompletedWorkflowStep(Flow, new List<ActiveWorkflowData> { cancelledChild }, tasks).Sequence);
        }

        /// <summary>
        /// Two cancelled children on step 4 still leave that step current, just as one does.
        /// </summary>
        [Fact]
        public void AStepWhoseChildWorkflowFailedTwiceStaysCurrent()
        {
            var tasks = new List<ActiveTaskData> { Task(1, 1, TaskWorkStatus.Completed, 3), Task(2, 2, TaskWorkStatus.Completed, 2), Task(3, 3, TaskWorkStatus.Completed, 1) };
            ActiveWorkflowData Child(int id) => new ActiveWorkflowData(new WorkflowId(id), new WorkflowDefinitionId(2), new StepSequence(4), "ws", 1, "", WorkflowStatus.Cancelled,
                                                                       StepSequence.NotAStep, "", new WorkflowId(1), DateTime.UtcNow, DateTime.UtcNow, null);
            Assert.Equal(4, (int)Definitions().GetLatestUncompletedWorkflowStep(Flow, new List<ActiveWorkflowData> { Child(8), Child(9) }, tasks).Sequence);
        }

        [Fact]
        public void StepsRunTogetherUntilTheNextBlockingOrWorkflowStep()
        {
            var definitions = Definitions();
            // Step 1 is blocking, so the first set holds step 1 alone. A definition with no steps
            // (3) gives an empty set rather than an exception.
            Assert.Equal(new[] { 1 }, definitions.GetFirstWorkflowSteps(Flow).Select(x => (int)x.Sequence));
            Assert.Empty(definitions.GetFirstWorkflowSteps(new WorkflowDefinitionId(3)));

            var step2 = definitions.GetWorkflowSteps(Flow).Single(x => x.Sequence == 2);
            var noWorkflows = new List<ActiveWorkflowData>();
            // From step 2 the run set takes steps 2 and 3 and stops before step 4, a
            // child-workflow step. The step rows are listed out of order (3 before 1), so this
            // also checks ordering by sequence.
            Assert.Equal(new[] { 2, 3 }, definitions.GetWorkflowStepsToRun(Flow, noWorkflows, new List<ActiveTaskData>(), step2).Select(x => (int)x.Sequence));

            // A queued task holds back every task step for this pass.
            var busy = new List<ActiveTaskData> { Task(5, 2, TaskWorkStatus.Queued, 0) };
            Assert.Empty(definitions.GetWorkflowStepsToRun(Flow, noWorkflows, busy, step2));
        }

        [Fact]
        public void ActiveRecordsReportWhetherTheyCanStillRun()
        {
            // The three-argument constructor gives a record that can run but is not yet running.
            var workflow = new ActiveWorkflowData(new WorkflowDefinitionId(1), "ws", "");
            Assert.True(workflow.IsCurrentlyExecutableWorkflow);
            Assert.False(workflow.IsCurrentlyExecutingWorkflow);
            // Cancel, as distinct from Cancelled, still counts as executing.
            workflow.Status = WorkflowStatus.Cancel;
            Assert.True(workflow.IsCurrentlyExecutingWorkflow);
            workflow.Status = WorkflowStatus.Failed;
            Assert.False(workflow.IsCurrentlyExecutableWorkflow);

            // Progress text is "complete:total".
            var progress = new WorkflowProgress("3:7");
            Assert.Equal(3, progress.StepsComplete);
            Assert.Equal(7, progress.TotalSteps);
            // Blank text gives zero of zero rather than an error.
            Assert.Equal("0:0", new WorkflowProgress("  ").ProgressInfo);
            // A record built with null where other records pass an empty string still reports
            // "0:0".
            Assert.Equal("0:0", new ActiveWorkflowData(WorkflowId.NoId, Flow, StepSequence.NotAStep, "ws", 1, "", WorkflowStatus.Queued, StepSequence.NotAStep, null,
                                                      WorkflowId.NoId, DateTime.UtcNow, DateTime.UtcNow, null).ProgressInfo);
        }
    }
}
