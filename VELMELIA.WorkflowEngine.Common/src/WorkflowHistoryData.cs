/*
 * Immutable history record of a workflow. It combines the state of an active workflow with a name
 * and a description of application versions. The first constructor copies from an
 * ActiveWorkflowData and the second takes every value separately. Both replace null strings with
 * empty ones and a null version collection with a new empty list, so the string and collection
 * properties are never null afterwards.
 */
using System;
using System.Collections.Generic;

namespace VELMELIA.WorkflowEngine.Common
{
    [System.Diagnostics.DebuggerDisplay("{Id}, Defn: {WorkflowDefinitionId}, {Workspace}, Parent WF: {ParentWorkflowId}, {Status}")]
    public sealed class WorkflowHistoryData
    {
        public WorkflowHistoryData(ActiveWorkflowData workflowData, string workflowName, string applicationVersions)
        {
            // A new empty list is created for each record when the source has none, so no two
            // records share the fallback.
            ApplicationVersions = workflowData.ApplicationVersions ?? new List<AgentApplicationVersionId>();
            Id = workflowData.Id;
            LastUpdate = workflowData.LastUpdate;
            ParentWorkflowId = workflowData.ParentWorkflowId;
            Priority = workflowData.Priority;
            StartTime = workflowData.StartTime;
            Status = workflowData.Status;
            TaskInformation = workflowData.TaskInformation ?? string.Empty;
            WorkflowDefinitionId = workflowData.WorkflowDefinitionId;
            WorkflowStep = workflowData.WorkflowStep;
            Workspace = workflowData.Workspace ?? string.Empty;
            // Name and ApplicationVersionsDescription come from the caller's arguments, not from
            // workflowData, and each defaults to empty when null.
            Name = workflowName ?? string.Empty;
            ApplicationVersionsDescription = applicationVersions ?? string.Empty;
        }

        /// <summary>
        /// Parameter order differs from the copy constructor's assignment order. workflowStep and
        /// workspace come before status, and the version collection comes before taskInformation,
        /// so positional arguments must follow this signature.
        /// </summary>
        public WorkflowHistoryData(WorkflowId id, WorkflowDefinitionId workflowDefinitionId, WorkflowId parentWorkflowId, StepSequence workflowStep, string workspace, WorkflowStatus status, DateTime startTime, DateTime lastUpdate, int priority, System.Collections.Generic.ICollection<AgentApplicationVersionId> applicationVersions, string taskInformation, string name, string applicationVersionsDescription)
        {
            ApplicationVersions = applicationVersions ?? new List<AgentApplicationVersionId>();
            Id = id;
            LastUpdate = lastUpdate;
            ParentWorkflowId = parentWorkflowId;
            Priority = priority;
            StartTime = startTime;
            Status = status;
            TaskInformation = taskInformation ?? string.Empty;
            WorkflowDefinitionId = workflowDefinitionId;
            WorkflowStep = workflowStep;
            Workspace = workspace ?? string.Empty;
            Name = name ?? string.Empty;
            ApplicationVersionsDescription = applicationVersionsDescription ?? string.Empty;
        }

        public System.Collections.Generic.ICollection<AgentApplicationVersionId> ApplicationVersions { get; }

        public string ApplicationVersionsDescription { get; }

        /// <summary>
        /// Gets the Workflow Id.
        /// </summary>
        public WorkflowId Id { get; }

        public DateTime LastUpdate { get; }

        /// <summary>
        /// Gets the name of the workflow.
        /// </summary>
        public string Name { get; }

        /// <summary>
        /// Gets the Workflow Id of the Parent of this workflow (if this is a child workflow).
        /// </summary>
        public WorkflowId ParentWorkflowId { get; }

        public int Priority { get; }

        public DateTime StartTime { get; }

        public WorkflowStatus Status { get; }

        public string TaskInformation { get; }

        /// <summary>
        /// Gets the Id of the definition of this workflow.
        /// </summary>
        public WorkflowDefinitionId WorkflowDefinitionId { get; }

        public StepSequence WorkflowStep { get; }

        public string Workspace { get; }
    }
}
