namespace VELMELIA.WorkflowEngine.Common
{
    /// <summary>
    /// Represents configuration of the workflow type.
    /// </summary>
    public sealed class WorkflowTypeConfiguration
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="WorkflowTypeConfiguration"/> class with given raw configuration value.
        /// </summary>
        /// <param name="rawConfiguration">The raw configuration value.</param>
        /// <param name="workflowType">The workflow type.</param>
        public WorkflowTypeConfiguration(string rawConfiguration, WorkflowType workflowType)
        {
            RawConfiguration = rawConfiguration ?? string.Empty;
            TimeOfDay = System.DateTime.MinValue;
            Periodicity = System.TimeSpan.Zero;

            // Null or empty configuration keeps the MinValue and Zero defaults for every workflow
            // type.
            if (string.IsNullOrEmpty(rawConfiguration))
            {
                return;
            }

            // Only the two time-initiated types are parsed; other types keep the raw text alone.
            if (workflowType == WorkflowType.AbsoluteTimeInitiated)
            {
                // Parsed with the current culture; text that does not parse throws
                // FormatException.
                TimeOfDay = System.DateTime.Parse(rawConfiguration);
            }
            else if (workflowType == WorkflowType.PeriodicTimeInitiated)
            {
                // For example "01:30:00" gives a period of one hour thirty minutes.
                Periodicity = System.TimeSpan.Parse(rawConfiguration);
            }
        }

        /// <summary>
        /// Gets the periodicity.
        /// </summary>
        public System.TimeSpan Periodicity { get; }

        /// <summary>
        /// Gets the raw configuration value.
        /// </summary>
        public string RawConfiguration { get; }

        /// <summary>
        /// Gets the time of day when the workflow will run.
        /// </summary>
        public System.DateTime TimeOfDay { get; }
    }
}
