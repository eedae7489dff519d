namespace DiscoveryPortal.Ixvaro
{
    /// <summary>
    /// Provides information about the IXVARO Pre-Discovery version, including major and minor versions.
    /// </summary>
    [System.Serializable]
    public sealed record IxvaroVersion
    {
        /// <summary>
        /// Gets or initializes the major version.
        /// </summary>
        public int Major { get; init; }

        /// <summary>
        /// Gets or initializes the minor version.
        /// </summary>
        public int Minor { get; init; }
    }
}
