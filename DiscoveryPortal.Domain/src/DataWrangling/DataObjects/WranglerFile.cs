namespace DiscoveryPortal.Domain.DataWrangling.DataObjects
{
    using System;
    using System.Linq;

    /// <summary>
    /// Describes one collected file. Value equality compares every property, so two entries for the
    /// same path with different sizes or dates are not equal.
    /// </summary>
    public sealed record WranglerFile
    {
        /// <summary>
        /// Custodian has no initializer, so it is set here to keep it non-null when no value is
        /// supplied.
        /// </summary>
        public WranglerFile()
        {
            this.Custodian = string.Empty;
        }

        public string Custodian { get; init; }

        public string Filetype { get; init; } = string.Empty;

        /// <summary>
        /// Gets or sets the filter engine supporting this file type.
        /// </summary>
        /// <remarks>
        /// This value is used to partition or consolidate files from the scanned paths so
        /// that file types supported by a single engine will be collapsed into a single
        /// output file, so multiple engines will result in multiple output files, e.g.,
        /// Word, Excel, PowerPoint will produce unique DOCX, XLSX, and PPTX files, but
        /// PDF, RTF, HTML, MHTML, and XML will all be dumped to a TXT file for IFilter.
        /// </remarks>
        public int Id { get; init; } = 0;

        /// <summary>
        /// Gets or sets if the file is handled by an extraction engine for searching or full-text analytics.
        /// </summary>
        public bool IsFilterable { get; init; } = false;

        /// <summary>
        /// Defaults to 1601-01-01, the Windows file-time epoch, rather than DateTime.MinValue, so
        /// an unset date stays within the file-time range.
        /// </summary>
        public DateTime LastModified { get; init; } = new DateTime(1601, 1, 1);
        public string Name { get; init; } = string.Empty;
        public string Path { get; init; } = string.Empty;
        public long Size { get; init; } = 0;
    }
}
