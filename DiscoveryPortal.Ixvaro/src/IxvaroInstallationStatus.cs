using System.Collections.Generic;

namespace DiscoveryPortal.Ixvaro
{
    /// <summary>
    /// Provides information about the status of the IXVARO Pre-Discovery installation.
    /// </summary>
    [System.Serializable]
    public sealed record IxvaroInstallationStatus
    {
        /// <summary>
        /// Gets or initializes a value indicating whether the IXVARO Pre-Discovery is installed and the current version
        /// is supported, thereby allowing the app to use it.
        /// </summary>
        public bool CanUseIxvaro { get; init; }

        /// <summary>
        /// Gets or initializes the current IXVARO Pre-Discovery version installed.
        /// </summary>
        public IxvaroVersion CurrentVersion { get; init; }

        /// <summary>
        /// Gets or initializes a value indicating whether IXVARO Pre-Discovery has been installed.
        /// </summary>
        public bool IsInstalled { get; init; }

        /// <summary>
        /// Gets or initializes the supported versions.
        /// </summary>
        public IEnumerable<IxvaroVersion> SupportedVersions { get; init; } = new List<IxvaroVersion>();
    }
}
