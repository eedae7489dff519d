using DiscoveryPortal.Domain.Messages;

namespace DiscoveryPortal.Domain.Jobs
{
    public sealed record JobWaitingExternalStatus
    {
        /// <summary>
        /// Null-forgiving initializer: a value is expected to be set when the record is built.
        /// </summary>
        public string WaitingMessage { get; set; } = null!;
        public int DocumentCount { get; set; }
    }

    /// <summary>
    /// Sent for every stored state change, carrying the full updated definition.
    /// </summary>
    public sealed record JobChanged(JobDefinition Job) : IMessage;
    public sealed record JobDeletedMessage(JobDefinition Job) : IMessage;

    /// <summary>
    /// A JobCreated message represents a job that has been initialized and is ready to be started.
    /// </summary>
    public sealed record JobCreated(JobDefinition Job, JobConfiguration Configuration) : IMessage;

    public sealed record JobStarted(JobDefinitionId Id) : IMessage;
    /// <summary>
    /// JobAborted is sent when jobs stop because of shutdown; JobCancelled is sent when a user
    /// cancels.
    /// </summary>
    public sealed record JobAborted(JobDefinitionId Id) : IMessage;

    public sealed record JobCancelled(JobDefinitionId Id) : IMessage;
}
