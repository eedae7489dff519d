namespace DiscoveryPortal.Jobs.EsiaDesktop.Configuration
{
    /// <summary>
    /// Represents a data structure that provides options around replacing missing data with default filler values.
    /// </summary>
    public sealed record MissingOptionDefineEmptyCommunications
    {
        /// <summary>Gets a value indicating whether this instance is body.</summary>
        /// <value><c>true</c> if this instance is body; otherwise, <c>false</c>.</value>
        public bool IsBody { get; init; }

        /// <summary>Gets a value indicating whether this instance is attachment.</summary>
        /// <value><c>true</c> if this instance is attachment; otherwise, <c>false</c>.</value>
        public bool IsAttachment { get; init; }

        /// <summary>Gets a value indicating whether this instance is sender.</summary>
        /// <value><c>true</c> if this instance is sender; otherwise, <c>false</c>.</value>
        public bool IsSender { get; init; }

        /// <summary>Gets a value indicating whether this instance is recipient.</summary>
        /// <value><c>true</c> if this instance is recipient; otherwise, <c>false</c>.</value>
        public bool IsRecipient { get; init; }
    }
}
