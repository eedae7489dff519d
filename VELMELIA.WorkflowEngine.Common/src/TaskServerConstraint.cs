namespace VELMELIA.WorkflowEngine.Common
{
    /// <summary>
    /// Represents the allowed or disallowed status of a given task definition.
    /// </summary>
    [System.Diagnostics.DebuggerDisplay("Task Def'n: {TaskDefinitionId}, Server: {ServerName}")]
    public sealed class TaskServerConstraint
    {
        /// <summary>
        /// Marks whether a task definition may run on a server and whether that server is its only
        /// one.
        /// </summary>
        public TaskServerConstraint(TaskDefinitionId taskDefinitionId, string serverName, bool allowed, bool exclusive)
        {
            // Unlike TaskInstanceConstraint, a null server name is rejected rather than turned
            // into empty.
            if (serverName == null)
            {
                throw new System.ArgumentNullException(nameof(serverName));
            }

            ServerName = serverName;
            TaskDefinitionId = taskDefinitionId;
            Allowed = allowed;
            Exclusive = exclusive;
        }


        /// <summary>
        /// Gets an indication of whether or not the task is allowed to run on the server.
        /// </summary>
        public bool Allowed { get; init; }

        /// <summary>
        /// Gets an indication of whether or not the server can run this task only, or if this task is also allowed to run on its another server.
        /// </summary>
        public bool Exclusive { get; init; }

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
            return $"TaskServerConstraint: Task Defn ID: {TaskDefinitionId}, Servername: {ServerName}, Allowed: {Allowed}, Exclusive: {Exclusive}";
        }
    }
}
