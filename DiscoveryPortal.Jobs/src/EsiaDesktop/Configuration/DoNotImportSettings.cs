namespace DiscoveryPortal.Jobs.EsiaDesktop.Configuration
{
    /// <summary>
    /// Class Do Not Import Settings.
    /// </summary>
    public sealed record DoNotImportSettings
    {
        /// <summary>
        /// Gets a value indicating whether this <see cref="DoNotImportSettings" /> is enabled.
        /// </summary>
        /// <value>
        ///   <c>true</c> if enabled; otherwise, <c>false</c>.
        /// </value>
        public bool Enabled { get; init; }

        /// <summary>
        /// Gets the file attachment maximum size.
        /// </summary>
        /// <value>The file attachment maximum size.</value>
        public double FileAttachmentMaxSize { get; init; }
    }
}
