namespace VELMELIA.WorkflowEngine.Common
{
    /// <summary>
    /// Represents the number of task instances of a given type that can run on a given server.
    /// </summary>
    [System.Diagnostics.DebuggerDisplay("Task Def'n: {TaskDefinitionId}, Server: {ServerName}, Num Instances: {NumberOfAllowedInstances}")]
    public sealed class TaskInstanceConstraint
    {
        /// <summary>
        /// Leaves the task definition unset (NoId), so the limit is keyed by server alone.
        /// </summary>
        public TaskInstanceConstraint(string serverName, int numberOfAllowedInstances)
            : this(TaskDefinitionId.NoId, serverName, numberOfAllowedInstances)
        {
        }

        /// <summary>
        /// Uses an empty server name, so the limit is keyed by task definition alone.
        /// </summary>
        public TaskInstanceConstraint(TaskDefinitionId taskDefinitionId, int numberOfAllowedInstances) 
            : this(taskDefinitionId, string.Empty, numberOfAllowedInstances)
        {
        }

        public TaskInstanceConstraint(TaskDefinitionId taskDefinitionId, string serverName, int numberOfAllowedInstances)
        {
            // A null server name is stored as empty, so ServerName is never null after
            // construction.
            ServerName = serverName ?? string.Empty;
            TaskDefinitionId = taskDefinitionId;
            NumberOfAllowedInstances = numberOfAllowedInstances;
        }


        /// <summary>
        /// Gets the number of task instances allowed to run.
        /// </summary>
        public int NumberOfAllowedInstances { get; init; }

        /// <summary>
        /// Gets the name of the server to which this constraint applies.
        /// </summary>
        public string ServerName { get; init; }

        /// <summary>
        /// Gets the IDs of the task definition to which this constraint applies.
        /// </summary>
        public TaskDefinitionId TaskDefinitionId { get; init; }

        /// <summary>
        /// Returns a string descriptor for this instance.
        /// </summary>
        /// <returns>The string descriptor as a string.</returns>
        public override string ToString()
        {
            return $"TaskInstanceConstraint: Task Defn ID: {TaskDefinitionId}, ServerName: {ServerName}, Number of allowed instances: {NumberOfAllowedInstances}";
        }
    }
}
