/*
 * Holds the loaded workflow definitions, task definitions, workflow steps, library paths and agent
 * application versions, and answers scheduling questions about them. Every step query starts from
 * GetWorkflowSteps, which filters one workflow's steps and sorts them by Sequence; the other
 * methods rely on that order. A step that is blocking or is itself a child workflow marks a
 * boundary: only consecutive non-blocking task steps are grouped to run together.
 * GetLatestUncompletedWorkflowStep finds where a running workflow stands from its child workflows
 * and tasks, and GetWorkflowStepsToRun then decides which steps from that point can start now.
 */
using System.Collections.Generic;
using System.Linq;

namespace VELMELIA.WorkflowEngine.Common
{
    public sealed class DefinitionConfiguration
    {
        public DefinitionConfiguration(IReadOnlyCollection<WorkflowDefinitionData> allWorkflowDefinitions,
            IReadOnlyCollection<TaskDefinitionData> allTaskDefinitions, IReadOnlyCollection<WorkflowStepsData> allWorkflowSteps,
            IReadOnlyCollection<BaseAgentLibraryPath> allBaseLibraryPaths, IReadOnlyCollection<AgentApplicationVersionData> allAgentApplicationVersions)
        {
            AllWorkflowDefinitions = allWorkflowDefinitions;
            AllTaskDefinitions = allTaskDefinitions;
            AllWorkflowsSteps = allWorkflowSteps;
            AllBaseLibraryPaths = allBaseLibraryPaths;
            AllAgentApplicationVersions = allAgentApplicationVersions;
        }

        public IReadOnlyCollection<AgentApplicationVersionData> AllAgentApplicationVersions { get; }
        public IReadOnlyCollection<BaseAgentLibraryPath> AllBaseLibraryPaths { get; }
        public IReadOnlyCollection<TaskDefinitionData> AllTaskDefinitions { get; }
        public IReadOnlyCollection<WorkflowDefinitionData> AllWorkflowDefinitions { get; }
        public IReadOnlyCollection<WorkflowStepsData> AllWorkflowsSteps { get; }

        /// <summary>
        /// The first step is always included, even when it is blocking or a workflow step; then
        /// following steps are added until the first blocking or workflow step. Example: with steps
        /// 1 task, 2 task, 3 blocking, 4 task the result is steps 1 and 2; if step 1 is blocking
        /// the result is step 1 alone. An empty list comes back when the workflow has no steps.
        /// </summary>
        public ICollection<WorkflowStepsData> GetFirstWorkflowSteps(WorkflowDefinitionId workflowDefinitionId)
        {
            var workflowSteps = GetWorkflowSteps(workflowDefinitionId);
            var firstSteps = new List<WorkflowStepsData>();
            if (workflowSteps.Count == 0)
            {
                return firstSteps;
            }

            var firstWorkflowStep = workflowSteps.First();
            firstSteps.Add(firstWorkflowStep);

            if (firstWorkflowStep.IsBlocking || firstWorkflowStep.IsWorkflowStep ||
                (workflowSteps.Count == 1))
            {
                return firstSteps;
            }

            foreach (var step in workflowSteps.Skip(1))
            {
                if (step.IsBlocking || step.IsWorkflowStep)
                {
                    return firstSteps;
                }

                firstSteps.Add(step);
            }

            return firstSteps;
        }

        /// <summary>
        /// Walks the steps in Sequence order and returns the first one not yet finished, or null if
        /// every step is done. A workflow step counts as unfinished when it has no child workflow,
        /// or any of its child workflows is active or interrupted. A task step counts as unfinished
        /// when it has no task, has an active task, or its most recently updated task is not
        /// Completed.
        /// </summary>
        public WorkflowStepsData GetLatestUncompletedWorkflowStep(WorkflowDefinitionId workflowDefinitionId,
            IList<ActiveWorkflowData> childWorkflows,
            IList<ActiveTaskData> childTasks)
        {
            foreach (var workflowStep in GetWorkflowSteps(workflowDefinitionId))
            {
                if (workflowStep.IsWorkflowStep)
                {
                    // A retried step may have more than one child workflow for the same step.
                    var correspondingworkflows = childWorkflows.Where(x => x.WorkflowStep == workflowStep.Sequence)
                        .ToList();
                    if (correspondingworkflows.Count == 0)
                    {
                        return workflowStep;
                    }

                    // Interrupted workflows (Cancelled, Failed, UnableToDequeueTask) keep the step
                    // current, so a failed child stops the walk here instead of letting a later
                    // step run.
                    if (correspondingworkflows.Any(IsActiveWorkflow))
                    {
                        return workflowStep;
                    }

                    if (correspondingworkflows.Any(IsInterruptedWorkflow))
                    {
                        return workflowStep;
                    }
                }
                else
                {
                    var correspondingTasks = childTasks.Where(x => x.WorkflowStep == workflowStep.Sequence).ToList();
                    if (correspondingTasks.Count == 0)
                    {
                        return workflowStep;
                    }

                    if (correspondingTasks.SingleOrDefault(IsActiveTask) != null)
                    {
                        return workflowStep;
                    }

                    // When a step has several task records, only the latest by LastUpdate decides
                    // it; example: an older Failed task and a newer Completed one let the walk
                    // move past the step.
                    var latestTask = correspondingTasks.OrderByDescending(x => x.LastUpdate).First();
                    if (latestTask.Status != TaskWorkStatus.Completed)
                    {
                        return workflowStep;
                    }
                }
            }

            return null;
        }

        public TaskDefinitionData GetTaskDefinitionById(TaskDefinitionId taskDefinitionId)
        {
            // Returns null when no task definition has the id.
            return AllTaskDefinitions.SingleOrDefault(x => x.Id == taskDefinitionId);
        }

        public ICollection<WorkflowStepsData> GetWorkflowSteps(WorkflowDefinitionId workflowDefinitionId)
        {
            // Returns a new sorted list on each call; callers that use SkipWhile or First depend
            // on this ascending order.
            return AllWorkflowsSteps.Where(x => x.WorkflowDefinitionId == workflowDefinitionId)
                    .OrderBy(x => x.Sequence)
                    .ToList();
        }

        /// <summary>
        /// Starts from latestStep plus the non-blocking task steps that directly follow it. A
        /// workflow step is added only when none of the given child workflows is active, and a task
        /// step only when none of the given child tasks is active. Both counts cover every child
        /// passed in, not just the children of that step.
        /// </summary>
        public ICollection<WorkflowStepsData> GetWorkflowStepsToRun(WorkflowDefinitionId workflowDefinitionId,
            IList<ActiveWorkflowData> activeChildWorkflows,
            IList<ActiveTaskData> activeChildTasks,
            WorkflowStepsData latestStep)
        {
            var configuredWorkflowSteps = GetWorkflowSteps(workflowDefinitionId);
            var stepsThatCanBeRunTogether = GetWorkflowStepsThatCanBeRunTogether(latestStep,
                configuredWorkflowSteps);

            var newSteps = new List<WorkflowStepsData>();
            foreach (var workflowStep in stepsThatCanBeRunTogether)
            {
                if (workflowStep.IsWorkflowStep)
                {
                    if (activeChildWorkflows.Count(IsActiveWorkflow) == 0)
                    {
                        newSteps.Add(workflowStep);
                    }
                    //else new workflow steps will not be considered in this pass.
                }
                else if (activeChildTasks.Count(IsActiveTask) == 0)
                {
                    newSteps.Add(workflowStep);
                }
                //else new task steps will not be considered in this pass.
            }

            return newSteps;
        }

        /// <summary>
        /// latestStep is always the first entry; if it is blocking or a workflow step nothing else
        /// is added. Otherwise steps with a higher Sequence are added until the next blocking or
        /// workflow step.
        /// </summary>
        private static ICollection<WorkflowStepsData> GetWorkflowStepsThatCanBeRunTogether(WorkflowStepsData workflowStep,
            ICollection<WorkflowStepsData> configuredWorkflowSteps)
        {
            var nextSteps = new List<WorkflowStepsData>() { workflowStep };

            if (StepIsNotConcurrent(workflowStep))
            {
                return nextSteps;
            }

            // SkipWhile only works because configuredWorkflowSteps comes sorted by Sequence from
            // GetWorkflowSteps.
            foreach (var nextStep in configuredWorkflowSteps.SkipWhile(x => x.Sequence <= workflowStep.Sequence))
            {
                if (StepIsNotConcurrent(nextStep))
                {
                    return nextSteps;
                }

                nextSteps.Add(nextStep);
            }

            return nextSteps;
        }

        private static bool IsActiveTask(ActiveTaskData activeTask)
        {
            // Queued counts as active along with InProgress, so a task waiting in the queue also
            // holds back new task steps.
            return activeTask.Status == TaskWorkStatus.InProgress || activeTask.Status == TaskWorkStatus.Queued;
        }

        private static bool IsActiveWorkflow(ActiveWorkflowData activeWorkflow)
        {
            return activeWorkflow.Status == WorkflowStatus.InProgress || activeWorkflow.Status == WorkflowStatus.Queued;
        }

        private static bool IsInterruptedWorkflow(ActiveWorkflowData activeWorkflowData)
        {
            return activeWorkflowData.Status == WorkflowStatus.Cancelled ||
                   activeWorkflowData.Status == WorkflowStatus.Failed ||
                   activeWorkflowData.Status == WorkflowStatus.UnableToDequeueTask;
        }

        private static bool StepIsNotConcurrent(WorkflowStepsData stepData)
        {
            return stepData.IsBlocking || stepData.IsWorkflowStep;
        }
    }
}
