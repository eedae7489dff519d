namespace EdaIntegrationContract.EmailThreading
{
    using Case;
    using Document;
    using Import;
    using Tagging;

    /// <summary>
    /// Provides additional properties for exports.
    /// </summary>
    public interface IEmailThreadMetadata
    {
        /// <summary>
        /// Holds why a message counts as inclusive. It is meaningful alongside IsInclusive.
        /// </summary>
        string InclusiveReason { get; }

        int Level { get; }

        /// <summary>
        /// Indicates if an email is considered inclusive for the email thread.
        /// </summary>
        bool IsInclusive { get; }

        bool IsMessage { get; }

        /// <summary>
        /// These ids are nullable ints. Items that are not part of a thread may have none, so
        /// callers must handle null.
        /// </summary>
        int? MessageId { get; }

        int? ParentId { get; }

        int? ThreadId { get; }

        string ThreadIndex { get; }

        /// <summary>
        /// Number of items in the thread. ThreadSort gives the item's order within it.
        /// </summary>
        int ThreadSize { get; }

        int ThreadSort { get; }
    }

    /// <summary>
    /// Changes to Properties are local until UpdateProperties writes them to the case.
    /// </summary>
    public interface IEmailThreadingManager
    {
        /// <summary>
        /// Returns the properties for the service.
        /// </summary>
        IEmailThreadingProperties Properties { get; }

        /// <summary>
        /// Updates the case with the recent changes into the Properties property.
        /// </summary>
        void UpdateProperties();
    }

    /// <summary>
    /// Represents the properties of the feature.
    /// </summary>
    public interface IEmailThreadingProperties
    {
        /// <summary>
        /// Gets or sets a value indicating if email threading is enabled.
        /// </summary>
        bool EmailThreadingEnabled { get; set; }
    }
}
