using VELMELIA.WorkflowEngine.Common;
using VELMELIA.WorkflowEngine.Repository;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;

namespace VELMELIA.WorkflowEngine.Api
{
    /// <summary>
    /// Read-only view over one workflow definition tree; all lookups derive from the step list of
    /// the root, which is fetched once and then cached together with the task and workflow
    /// definitions it references.
    /// </summary>
    [DebuggerDisplay("Root Workflow ID: {RootWorkflowDefinitionId}")]
    sealed class WorkflowInfo : IWorkflowInfo
    {
        /// <summary>
        /// Set once by the constructor and never null, so the lazy getters below can call the
        /// repository without a check.
        /// </summary>
        private readonly IDefinitionsRepository DefinitionsRepo;
        /// <summary>
        /// Null until first requested; afterwards reused for the life of the instance, so later
        /// repository changes are not seen here.
        /// </summary>
        private ICollection<TaskDefinitionData> tasks;
        private ICollection<WorkflowDefinitionData> workflows;
        private IList<WorkflowStepInfo> workflowStepsInOrder;

        /// <summary>
        /// The workflow id is taken without validation; a missing definition only shows up later as
        /// null results from the lookups.
        /// </summary>
        internal WorkflowInfo(IDefinitionsRepository definitionsRepository, WorkflowDefinitionId workflowDefinitionId)
        {
            if (definitionsRepository is null)
                throw new ArgumentNullException(nameof(definitionsRepository));

            this.DefinitionsRepo = definitionsRepository;
            this.RootWorkflowDefinitionId = workflowDefinitionId;
        }

        #region IWorkflowInfo Members        
        public WorkflowDefinitionId RootWorkflowDefinitionId { get; init; }

        public IList<WorkflowStepInfo> GetAllStepsForWorkflowInOrder()
        {
            // Caches the first result; the sync and async getters share this field, so whichever
            // runs first decides the cached list. Two threads may both miss the cache and query
            // twice.
            return workflowStepsInOrder ?? (workflowStepsInOrder = DefinitionsRepo.GetAllStepsForWorkflowInOrder(RootWorkflowDefinitionId));
        }

        public async Task<IList<WorkflowStepInfo>> GetAllStepsForWorkflowInOrderAsync()
        {
            // Same cache as the synchronous overload; a result loaded here is returned by the
            // synchronous call too.
            return workflowStepsInOrder ?? (workflowStepsInOrder = await DefinitionsRepo.GetAllStepsForWorkflowInOrderAsync(RootWorkflowDefinitionId).ConfigureAwait(false));
        }

        public WorkflowDefinitionData GetRootWorkflow()
        {
            return GetWorkflowDefinition(RootWorkflowDefinitionId);
        }

        public TaskDefinitionData GetTaskDefinition(TaskDefinitionId taskDefinitionId)
        {
            // SingleOrDefault returns null for an unknown id and throws if the repository returned
            // the same id twice.
            return GetTaskDefinitions().SingleOrDefault(x => x.Id == taskDefinitionId);
        }

        public async Task<TaskDefinitionData> GetTaskDefinitionAsync(TaskDefinitionId taskDefinitionId)
        {
            return (await GetTaskDefinitionsAsync().ConfigureAwait(false)).SingleOrDefault(x => x.Id == taskDefinitionId);
        }

        public ICollection<TaskDefinitionData> GetTaskDefinitions()
        {
            // Steps flagged as workflow steps are excluded, so only plain task ids reach the task
            // repository; duplicates are removed so each id is queried once.
            if (tasks == null)
            {
                // in order to perform task definition retrieval query only once, we must first collect all of the identifiers
                // and query for all of them in a single pass to the database (the "contains" SQL statement)
                IEnumerable<TaskDefinitionId> taskIds = GetAllStepsForWorkflowInOrder()
                    .Where(x => x.IsWorkflowStep == false).Select(x => x.StepDefinitionId)
                    .Select(x => (TaskDefinitionId)x)
                    .Distinct();

                // The id sequence is lazy and is enumerated by the repository call, after the step
                // list is already cached.
                tasks = DefinitionsRepo.TaskDefinitions.GetTaskDefinitions(taskIds);
            }

            return tasks;
        }

        public async Task<ICollection<TaskDefinitionData>> GetTaskDefinitionsAsync()
        {
            if (tasks == null)
            {
                // in order to perform task definition retrieval query only once, we must first collect all of the identifiers
                // and query for all of them in a single pass to the database (the "contains" SQL statement)
                IEnumerable<TaskDefinitionId> taskIds = (await GetAllStepsForWorkflowInOrderAsync().ConfigureAwait(false))
                    .Where(x => x.IsWorkflowStep == false).Select(x => x.StepDefinitionId)
                    .Select(x => (TaskDefinitionId)x)
                    .Distinct();

                tasks = await DefinitionsRepo.TaskDefinitions.GetTaskDefinitionsAsync(taskIds).ConfigureAwait(false);
            }

            return tasks;
        }

        public IList<WorkflowStepInfo> GetTasksInOrderOfExecution()
        {
            // A new list is built on each call, so callers may modify it without touching the
            // cached steps.
            return GetAllStepsForWorkflowInOrder().Where(x => x.IsWorkflowStep == false).ToList();
        }

        public async Task<IList<WorkflowStepInfo>> GetTasksInOrderOfExecutionAsync()
        {
            return (await GetAllStepsForWorkflowInOrderAsync().ConfigureAwait(false)).Where(x => x.IsWorkflowStep == false).ToList();
        }

        public WorkflowDefinitionData GetWorkflowDefinition(WorkflowDefinitionId workflowDefinitionId)
        {
            // Returns null for an id that is neither the root nor an embedded workflow of this
            // tree.
            return GetWorkflowDefinitions().SingleOrDefault(x => x.Id == workflowDefinitionId);
        }

        public async Task<WorkflowDefinitionData> GetWorkflowDefinitionAsync(WorkflowDefinitionId workflowDefinitionId)
        {
            return (await GetWorkflowDefinitionsAsync().ConfigureAwait(false)).SingleOrDefault(x => x.Id == workflowDefinitionId);
        }

        public ICollection<WorkflowDefinitionData> GetWorkflowDefinitions()
        {
            if (workflows == null)
            {
                // in order to perform workflow definition retrieval query only once, we must first collect all of the identifiers
                // and query for all of them in a single pass to the database (the "contains" SQL statement)
                IEnumerable<WorkflowDefinitionId> workflowIds = GetAllStepsForWorkflowInOrder()
                    .Where(x => x.IsWorkflowStep == true).Select(x => x.StepDefinitionId)
                    .Select(x => (WorkflowDefinitionId)x)
                    .Distinct();
                // The root is prepended because the step list holds only its children; without it
                // GetRootWorkflow would return null. Distinct is applied before the concat, so if
                // a step refers back to the root its id appears twice in the query.
                var rootWorkflowIds = new WorkflowDefinitionId[] { RootWorkflowDefinitionId }; // include the root workflow
                IEnumerable<WorkflowDefinitionId> wfs = rootWorkflowIds.Concat(workflowIds);

                workflows = DefinitionsRepo.WorkflowDefinitions.GetWorkflowDefinitions(wfs);
            }

            return workflows;
        }

        public async Task<ICollection<WorkflowDefinitionData>> GetWorkflowDefinitionsAsync()
        {
            if (workflows == null)
            {
                // in order to perform workflow definition retrieval query only once, we must first collect all of the identifiers
                // and query for all of them in a single pass to the database (the "contains" SQL statement)
                IEnumerable<WorkflowDefinitionId> workflowIds = (await GetAllStepsForWorkflowInOrderAsync().ConfigureAwait(false))
                    .Where(x => x.IsWorkflowStep == true).Select(x => x.StepDefinitionId)
                    .Select(x => (WorkflowDefinitionId)x)
                    .Distinct();
                // Same as the synchronous path: the root id is added ahead of the embedded
                // workflow ids.
                var rootWorkflowIds = new WorkflowDefinitionId[] { RootWorkflowDefinitionId }; // include the root workflow
                IEnumerable<WorkflowDefinitionId> wfs = rootWorkflowIds.Concat(workflowIds);

                workflows = await DefinitionsRepo.WorkflowDefinitions.GetWorkflowDefinitionsAsync(wfs).ConfigureAwait(false);
            }

            return workflows;
        }
        #endregion
    }
}
