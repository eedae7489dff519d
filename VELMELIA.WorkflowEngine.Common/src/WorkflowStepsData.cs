namespace VELMELIA.WorkflowEngine.Common
{
    /// <summary>
    /// A record of the workflow step info
    /// </summary>
    [System.Diagnostics.DebuggerDisplay("{DebugWorkflowStep, nq}, WF Defn ID: {WorkflowDefinitionId}, Step Defn ID: {StepDefinitionId}, Seq: {Sequence}")] 
    public sealed class WorkflowStepsData
    {
        /// <summary>
        /// Sequence stays NotAStep and IsBlocking true until set.
        /// </summary>
        public WorkflowStepsData(WorkflowDefinitionId workflowDefinitionId, StepDefinitionId stepDefinitionId)
        {
            WorkflowDefinitionId = workflowDefinitionId;
            StepDefinitionId = stepDefinitionId;
        }

        public WorkflowStepsData(WorkflowDefinitionId workflowDefinitionId, StepSequence sequence, StepDefinitionId stepDefinitionId, bool isBlocking, bool isWorkflowStep)
            : this(workflowDefinitionId, stepDefinitionId)
        {
            IsWorkflowStep = isWorkflowStep;
            Sequence = sequence;
            IsBlocking = isBlocking;
        }

        /// <summary>
        /// Gets a value indicating whether or not this was a sub-workflow step or not.
        /// </summary>
        public bool IsWorkflowStep { get; init; }

        /// <summary>
        /// Gets or sets a value indicating whether or not the step is blocking or not.
        /// </summary>
        public bool IsBlocking { get; set; } = true;

        /// <summary>
        /// Gets the sequence of the step.
        /// </summary>
        public StepSequence Sequence { get; init; } = StepSequence.NotAStep;

        public StepDefinitionId StepDefinitionId { get; init; }

        public WorkflowDefinitionId WorkflowDefinitionId { get; init; }

        private string DebugWorkflowStep => IsWorkflowStep ? "WF  " : "Task";

        /// <summary>
        /// Matches on workflow, step definition and kind; sequence and blocking are ignored, so one
        /// step at two positions still counts as the same.
        /// </summary>
        public bool IsSameWorkflowStep(WorkflowStepsData workflowStep)
        {
            return workflowStep != null
                && WorkflowDefinitionId == workflowStep.WorkflowDefinitionId
                && StepDefinitionId == workflowStep.StepDefinitionId
                && IsWorkflowStep == workflowStep.IsWorkflowStep;
        }

        /// <summary>
        /// Returns a string descriptor for this instance.
        /// </summary>
        /// <returns>The string descriptor as a string.</returns>
        public override string ToString()
        {
            return $"WorkflowStep: Workflow Defn: {WorkflowDefinitionId}, Step Defn ID: {StepDefinitionId}, Sequence: {Sequence}, Is Blocking: {IsBlocking}, Is workflow step: {IsWorkflowStep}";
        }
    }
}
