namespace CallaRo.Interfaces.Options
{
    /// <summary>
    /// Represents the set of options that can be set when running a throughput check.
    /// </summary>
    public class ThroughputCheckUploadDirectoryOptions : UploadDirectoryOptions
    {
        /// <summary>
        /// Gets or sets the size of the files (in bytes) used during upload. Default value (when not set) is 5MB.
        /// </summary>
        public int? FileSize { get; set; }

        /// <summary>
        /// Gets or sets the number of files used during upload. Default value (when not set) is 10.
        /// </summary>
        public int? FilesCount { get; set; }
    }
}
