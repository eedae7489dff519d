namespace DiscoveryPortal.Jobs.EsiaDesktop.Configuration
{
    /// <summary>
    /// Represents data that is used to configure a Relativity Integration Agent Import Job.
    /// </summary>
    public sealed record ImportSettings
    {
        #region Properties

        /// <summary>Gets the import data types.</summary>
        public ImportDataTypes? ImportDataTypes { get; init; }

        /// <summary>Gets the do not import settings.</summary>
        public DoNotImportSettings? DoNotImportSettings { get; init; }

        /// <summary>Gets the item definitions to populate when there are missing communications</summary>
        public MissingOptionDefineEmptyCommunications? MissingOptionDefineEmptyCommunications { get; init; }

        /// <summary>Gets the Processing options</summary>
        public ProcessingOptions? ProcessingOptions { get; init; }

        /// <summary>Gets the deduplication method enumeration value.</summary>
        public Deduplication Deduplication { get; init; }

        /// <summary>Gets the deduplication method as text.</summary>
        public string DeduplicationInTextFormat => Deduplication.ToString();

        /// <summary>Gets a value indicating whether [download files enabled].</summary>
        public bool DownloadFilesEnabled { get; init; }

        #endregion
    }
}
