namespace DiscoveryPortal.Jobs.EsiaDesktop.Configuration
{
    /// <summary>
    /// This class is a data container class that defines a set of control numbers to be used by ESI Jobs.
    /// </summary>
    public sealed record ControlNumberSettings
    {
        /// <summary>
        /// Gets a ConttrolNumber Instance
        /// </summary>
        public ControlNumber? ControlNumber { get; init; }

        /// <summary>
        /// Gets a mobile number iDs.
        /// </summary>
        public string? MobileNumber { get; init; }

        /// <summary>
        /// Gets UFDR path.
        /// </summary>
        public string? UFDRPath { get; init; }
    }
}
