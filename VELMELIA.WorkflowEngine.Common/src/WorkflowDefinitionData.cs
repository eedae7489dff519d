namespace VELMELIA.WorkflowEngine.Common
{
    [System.Diagnostics.DebuggerDisplay("{Id}, {Name}")] 
    public sealed class WorkflowDefinitionData
    {
        /// <summary>
        /// int.MaxValue acts as no practical limit on concurrent workflows per workspace.
        /// </summary>
        private const int DefaultMaxWorkflowsPerWorkspace = int.MaxValue;

        /// <summary>
        /// A user-initiated, non-blocking definition with no Id, version or type configuration.
        /// </summary>
        public WorkflowDefinitionData(string name)
            : this(WorkflowDefinitionId.NoId, name, string.Empty, string.Empty, DefaultMaxWorkflowsPerWorkspace, WorkflowType.UserInitiated, string.Empty, false)
        {
        }

        public WorkflowDefinitionData(WorkflowDefinitionId id, string name, string description, string workflowVersion, int maxNumberOfWorkflowsPerWorkspace, WorkflowType typeOfWorkflow, string typeConfiguration, bool isBlocking)
        {
            // Name is the only required argument; null, empty or whitespace throws before any
            // field is set.
            if (string.IsNullOrWhiteSpace(name))
            {
                throw new System.ArgumentException("name is null, empty or whitespace.", nameof(name));
            }

            Id = id;
            Name = name;
            Description = description ?? string.Empty;
            // Not null-coalesced, so WorkflowVersion may be null.
            WorkflowVersion = workflowVersion;
            MaxNumberOfWorkflowsPerWorkspace = maxNumberOfWorkflowsPerWorkspace;
            TypeOfWorkflow = typeOfWorkflow;
            // Parses the configuration now, so a malformed time or period for a timed type throws
            // from this constructor.
            TypeConfiguration = new WorkflowTypeConfiguration(typeConfiguration, typeOfWorkflow);
            IsBlocking = isBlocking;
        }

        /// <summary>
        /// Gets the description of this workflow.
        /// </summary>
        public string Description { get; init; }

        /// <summary>
        /// Gets the ID of the workflow definition.
        /// </summary>
        public WorkflowDefinitionId Id { get; }

        public bool IsBlocking { get; }

        /// <summary>
        /// Gets or inits the maximum number of workflows of this workflow defnition that can be running in the Workspace.
        /// </summary>
        public int MaxNumberOfWorkflowsPerWorkspace { get; init; }

        /// <summary>
        /// Gets the name of the workflow definition.
        /// </summary>
        public string Name { get; }

        /// <summary>
        /// The configuration of this workflow type.
        /// </summary>
        public WorkflowTypeConfiguration TypeConfiguration { get; }

        /// <summary>
        /// Gets the type of this workflow.
        /// </summary>
        public WorkflowType TypeOfWorkflow { get; }

        /// <summary>
        /// Gets the company-defined version of this workflow.
        /// </summary>
        public string WorkflowVersion { get; }

        /// <summary>
        /// Returns a string descriptor for this instance.
        /// </summary>
        /// <returns>The string descriptor as a string.</returns>
        public override string ToString()
        {
            return $"WorkflowDefinition: ID: {Id}, Name: {Name}, Type: {TypeOfWorkflow}, Description: {Description}, Max instances for Workspace: {MaxNumberOfWorkflowsPerWorkspace}";
        }
    }
}
